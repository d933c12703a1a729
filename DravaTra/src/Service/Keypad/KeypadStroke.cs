namespace DravaTra.Service.Keypad;

/// <summary>One key press with its modifiers; <see cref="Code"/> is the key's code (<see cref="PosKeypadCodes"/>).</summary>
public sealed record KeypadStroke(string Code, bool Ctrl, bool Alt, bool Shift, bool Win);
