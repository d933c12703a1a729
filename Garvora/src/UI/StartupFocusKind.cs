namespace Garvora.UI;

/// <summary>Where keyboard focus goes when a dialog opens.</summary>
public enum StartupFocusKind
{
    /// <summary>The first text field, else the primary button.</summary>
    Default,
    /// <summary>The primary button.</summary>
    Primary,
    /// <summary>Nothing inside; the dialog itself holds focus.</summary>
    None,
}
