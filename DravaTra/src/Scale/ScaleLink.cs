namespace DravaTra.Scale;

/// <summary>Whether the weigh sheet hears a scale.</summary>
public enum ScaleLink
{
    /// <summary>No answer yet.</summary>
    Waiting,
    /// <summary>A scale is sending weights.</summary>
    Connected,
    /// <summary>No bridge, or the bridge has no scale: the weight is typed by hand.</summary>
    NoScale,
}
