using System.Globalization;

namespace DravaTra.Design.Keyboard;

/// <summary>The design keyboard's key model: what a key shows and is called, and what a press does to a field's text.</summary>
public static class PosDesignKeyboard
{
    /// <summary>A press's outcome: the text and caret after it, whether the text changed, the keyboard's state and the action asked.</summary>
    public sealed record Result(string Text, int Caret, bool Changed, PosKbState State, PosKbAction Action);

    public static string KeyId(PosKbKey key) => "pos-dm-kb-" + key.Id;

    /// <summary>Whether holding the key repeats it (erasing and spacing).</summary>
    public static bool Repeats(PosKbKey key) => key.Kind is PosKbKeyKind.Backspace or PosKbKeyKind.Space;

    /// <summary>What the key shows: its character (upper case with Shift) or the sign of a special key.</summary>
    public static string Label(PosKbKey key, PosKbState state, PosDesignKeyboardTexts texts) => key.Kind switch
    {
        PosKbKeyKind.Char => Typed(key, state, null),
        PosKbKeyKind.Shift => "⇧",
        PosKbKeyKind.Backspace => "⌫",
        PosKbKeyKind.Space => texts.Space,
        PosKbKeyKind.Enter => texts.Done,
        PosKbKeyKind.NextLayout => Next(state).Current.Id switch { "cyrillic" => "АБВ", "latin" => "ABC", _ => "?123" },
        _ => "⌄",
    };

    /// <summary>The key's name for a screen reader.</summary>
    public static string Name(PosKbKey key, PosKbState state, PosDesignKeyboardTexts texts) => key.Kind switch
    {
        PosKbKeyKind.Char => Typed(key, state, null),
        PosKbKeyKind.Shift => texts.Shift,
        PosKbKeyKind.Backspace => texts.Backspace,
        PosKbKeyKind.Space => texts.Space,
        PosKbKeyKind.Enter => texts.Done,
        PosKbKeyKind.NextLayout => texts.NextLayout,
        _ => texts.Hide,
    };

    /// <summary>
    /// A press on a field holding <paramref name="text"/> with the caret at <paramref name="caret"/> and a selection
    /// (<paramref name="selStart"/>, <paramref name="selLength"/>): a character or a space replaces the selection
    /// (never past <paramref name="maxLength"/>; 0 is no limit) and Shift falls back after it; Backspace erases the
    /// selection or the character before the caret (a surrogate pair whole); Shift toggles; the layout key moves on
    /// to the next layout; Enter commits; the hide key dismisses.
    /// </summary>
    public static Result Press(string text, int caret, int selStart, int selLength, PosKbKey key, PosKbState state, int maxLength, string? locale)
    {
        caret = Math.Clamp(caret, 0, text.Length);
        var (from, length) = selStart >= 0 && selLength > 0 && selStart + selLength <= text.Length ? (selStart, selLength) : (caret, 0);
        switch (key.Kind)
        {
            case PosKbKeyKind.Char or PosKbKeyKind.Space:
                var typed = key.Kind == PosKbKeyKind.Space ? " " : Typed(key, state, locale);
                if (maxLength > 0 && text.Length - length + typed.Length > maxLength) return new(text, caret, false, state, PosKbAction.None);
                var inserted = text.Remove(from, length).Insert(from, typed);
                return new(inserted, from + typed.Length, true, key.Kind == PosKbKeyKind.Char ? state with { Shift = false } : state, PosKbAction.None);
            case PosKbKeyKind.Backspace:
                if (length > 0) return new(text.Remove(from, length), from, true, state, PosKbAction.None);
                if (caret == 0) return new(text, 0, false, state, PosKbAction.None);
                var width = caret >= 2 && char.IsLowSurrogate(text[caret - 1]) && char.IsHighSurrogate(text[caret - 2]) ? 2 : 1;
                return new(text.Remove(caret - width, width), caret - width, true, state, PosKbAction.None);
            case PosKbKeyKind.Shift:
                return new(text, caret, false, state with { Shift = !state.Shift }, PosKbAction.None);
            case PosKbKeyKind.NextLayout:
                return new(text, caret, false, Next(state), PosKbAction.None);
            case PosKbKeyKind.Enter:
                return new(text, caret, false, state, PosKbAction.Commit);
            default:
                return new(text, caret, false, state, PosKbAction.Dismiss);
        }
    }

    private static PosKbState Next(PosKbState state) => state with { Index = (state.Index + 1) % state.Layouts.Count, Shift = false };

    private static string Typed(PosKbKey key, PosKbState state, string? locale)
    {
        if (!state.Shift) return key.Char;
        if (key.ShiftChar is { } shifted) return shifted;
        CultureInfo culture;
        try { culture = string.IsNullOrEmpty(locale) ? CultureInfo.InvariantCulture : CultureInfo.GetCultureInfo(locale); }
        catch (CultureNotFoundException) { culture = CultureInfo.InvariantCulture; }
        return culture.TextInfo.ToUpper(key.Char);
    }
}
