namespace Garvora.UI.Input;

/// <summary>Which keyboard a text field gets.</summary>
public enum PosTextInputMode
{
    /// <summary>No on-screen keyboard (a physical one is there).</summary>
    None,
    /// <summary>Windows' touch keyboard.</summary>
    System,
    /// <summary>The till's own full keyboard.</summary>
    Register,
    /// <summary>The till's numeric pad.</summary>
    Numpad,
}

/// <summary>The keyboard picked for a field and why (for the diagnostics log).</summary>
public sealed record PosTextInputDecision(PosTextInputMode Mode, string Reason);
