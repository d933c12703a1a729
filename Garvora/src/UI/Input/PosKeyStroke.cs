namespace Garvora.UI.Input;

/// <summary>A key by its position name ("F5", "Enter", "ArrowUp") with its modifiers.</summary>
public sealed record PosKeyStroke(string Key, bool Ctrl, bool Shift, bool Alt)
{
    /// <summary>The key alone, no modifier held.</summary>
    public bool NoMods => !Ctrl && !Shift && !Alt;
}
