namespace Garvora.UI.Input;

/// <summary>One option of a chip row: its value, its label and whether it is the picked one.</summary>
public sealed record Choice<T>(T Value, string Label, bool Check = false);
