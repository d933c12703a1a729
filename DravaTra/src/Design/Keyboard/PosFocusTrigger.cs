namespace DravaTra.Design.Keyboard;

/// <summary>What brought focus to a text field: a touch (or pen), a mouse click, or anything else (keyboard, code).</summary>
public enum PosFocusTrigger
{
    Other,
    Touch,
    Mouse,
}
