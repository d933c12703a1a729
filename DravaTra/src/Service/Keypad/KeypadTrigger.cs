namespace DravaTra.Service.Keypad;

/// <summary>What sets a binding off: a key press (<see cref="Stroke"/>) or a text burst from a programmable keypad or scanner (<see cref="Macro"/>).</summary>
public sealed record KeypadTrigger(KeypadStroke? Stroke, string? Macro)
{
    public static KeypadTrigger Key(KeypadStroke stroke) => new(stroke, null);

    public static KeypadTrigger Text(string macro) => new(null, macro);
}
