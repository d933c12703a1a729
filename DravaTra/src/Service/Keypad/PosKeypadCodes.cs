namespace DravaTra.Service.Keypad;

/// <summary>
/// Key codes of keypad bindings, named as the web and tablet registers name them (<c>KeyA</c>, <c>Digit1</c>,
/// <c>Numpad1</c>, <c>F5</c>, <c>Enter</c>…), so a binding file moves between registers unchanged.
/// </summary>
public static class PosKeypadCodes
{
    private static readonly Dictionary<string, string> Named = new(StringComparer.Ordinal)
    {
        ["Return"] = "Enter", ["Enter"] = "Enter", ["Escape"] = "Escape", ["Space"] = "Space", ["Tab"] = "Tab",
        ["Back"] = "Backspace", ["Delete"] = "Delete", ["Insert"] = "Insert", ["Home"] = "Home", ["End"] = "End",
        ["PageUp"] = "PageUp", ["Prior"] = "PageUp", ["PageDown"] = "PageDown", ["Next"] = "PageDown",
        ["Up"] = "ArrowUp", ["Down"] = "ArrowDown", ["Left"] = "ArrowLeft", ["Right"] = "ArrowRight",
        ["Add"] = "NumpadAdd", ["Subtract"] = "NumpadSubtract", ["Multiply"] = "NumpadMultiply",
        ["Divide"] = "NumpadDivide", ["Decimal"] = "NumpadDecimal",
        ["OemPlus"] = "Equal", ["OemMinus"] = "Minus", ["OemComma"] = "Comma", ["OemPeriod"] = "Period",
        ["LeftCtrl"] = "ControlLeft", ["RightCtrl"] = "ControlRight", ["LeftAlt"] = "AltLeft", ["RightAlt"] = "AltRight",
        ["LeftShift"] = "ShiftLeft", ["RightShift"] = "ShiftRight", ["LWin"] = "MetaLeft", ["RWin"] = "MetaRight",
    };

    /// <summary>The code of a key by its desktop name ("A", "D1", "NumPad1", "F5", "Return"); null for keys a binding cannot use.</summary>
    public static string? FromKeyName(string name)
    {
        if (Named.TryGetValue(name, out var code)) return code;
        if (name.Length == 1 && name[0] is >= 'A' and <= 'Z') return "Key" + name;
        if (name.Length == 2 && name[0] == 'D' && char.IsAsciiDigit(name[1])) return "Digit" + name[1];
        if (name.Length == 7 && name.StartsWith("NumPad", StringComparison.Ordinal) && char.IsAsciiDigit(name[6])) return "Numpad" + name[6];
        if (name.Length is 2 or 3 && name[0] == 'F' && int.TryParse(name.AsSpan(1), out var f) && f is >= 1 and <= 24) return name;
        return null;
    }

    /// <summary>Ctrl, Alt, Shift and the system key alone make no binding.</summary>
    public static bool IsModifier(string code) =>
        code is "ControlLeft" or "ControlRight" or "AltLeft" or "AltRight" or "ShiftLeft" or "ShiftRight" or "MetaLeft" or "MetaRight";

    /// <summary>Keys that type a character (letters, digits, the number pad, space, punctuation).</summary>
    public static bool IsPrintable(string code) =>
        code.StartsWith("Key", StringComparison.Ordinal) || code.StartsWith("Digit", StringComparison.Ordinal)
        || code is "Space" or "Equal" or "Minus" or "Comma" or "Period"
        || code.StartsWith("Numpad", StringComparison.Ordinal);
}
