namespace Garvora.UI.Input;

/// <summary>What a text field takes, so the on-screen keyboard can bring the matching layout.</summary>
public enum TextEntryKind
{
    /// <summary>No preference: the keyboard's normal layout.</summary>
    Default,
    Text,
    Numeric,
    Phone,
    Email,
    /// <summary>A short staff or station code: digits only, masked.</summary>
    PosCode,
}
