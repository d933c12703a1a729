namespace DravaTra.Design.Keyboard;

/// <summary>What a key press asks of the keyboard beyond the text: nothing, commit the field (Enter), or go away.</summary>
public enum PosKbAction
{
    None,
    Commit,
    Dismiss,
}
