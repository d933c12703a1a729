using Garvora.UI.Input;

namespace Garvora.UI.Theme;

/// <summary>Which keyboard layout a field gets from its input rules.</summary>
public static class TouchKeyboardRules
{
    /// <summary>Digit fields (with or without a decimal point) get the numeric layout; others the default one.</summary>
    public static TextEntryKind KindFor(bool digits, bool decimalInput) =>
        digits || decimalInput ? TextEntryKind.Numeric : TextEntryKind.Default;
}
