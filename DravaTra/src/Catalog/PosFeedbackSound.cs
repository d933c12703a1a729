namespace DravaTra.Catalog;

/// <summary>Which events the till sounds: scans (and errors), errors only, or nothing.</summary>
public enum PosFeedbackSound
{
    Scans,
    Errors,
    Off,

    /// <summary>The device menu's name for <see cref="Scans"/>.</summary>
    OnScans = Scans,

    /// <summary>The device menu's name for <see cref="Errors"/>.</summary>
    OnErrors = Errors,
}
