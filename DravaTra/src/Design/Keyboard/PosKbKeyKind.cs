namespace DravaTra.Design.Keyboard;

/// <summary>The kinds of keys on the design keyboard.</summary>
public enum PosKbKeyKind
{
    Char,
    Shift,
    Backspace,
    Space,
    Enter,
    NextLayout,
    Hide,
}
