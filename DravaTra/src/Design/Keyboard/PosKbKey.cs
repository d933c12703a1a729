namespace DravaTra.Design.Keyboard;

/// <summary>A key: its id, kind, the character it types (and with Shift; null: the upper case of it) and its width in grid columns.</summary>
public sealed record PosKbKey(string Id, PosKbKeyKind Kind, string Char = "", string? ShiftChar = null, int Width = 2);
