using System.Globalization;

namespace DravaTra.Taking;

/// <summary>
/// The grammar of the quantity keypad: its key rows and labels, how a key edits a numeric field or the scan buffer,
/// what a buffer means (an armed count or a code), and the number formatting the discount and quantity fields share.
/// </summary>
public static class PosNumpad
{
    /// <summary>Largest count the quantity key arms.</summary>
    public const int MaxArmedQty = 999;

    /// <summary>The keys in four rows of four, as the pad shows them.</summary>
    public static IReadOnlyList<IReadOnlyList<PosNumpadKey>> Rows { get; } =
    [
        [PosNumpadKey.D7, PosNumpadKey.D8, PosNumpadKey.D9, PosNumpadKey.Back],
        [PosNumpadKey.D4, PosNumpadKey.D5, PosNumpadKey.D6, PosNumpadKey.Clear],
        [PosNumpadKey.D1, PosNumpadKey.D2, PosNumpadKey.D3, PosNumpadKey.Qty],
        [PosNumpadKey.D0, PosNumpadKey.D00, PosNumpadKey.Decimal, PosNumpadKey.Enter],
    ];

    static int? DigitOf(PosNumpadKey k) => k is >= PosNumpadKey.D0 and <= PosNumpadKey.D9 ? k - PosNumpadKey.D0 : null;

    /// <summary>What a key shows; the decimal key shows the locale's separator.</summary>
    public static string Label(PosNumpadKey k, string sep) => DigitOf(k) is { } d ? d.ToString(CultureInfo.InvariantCulture) : k switch
    {
        PosNumpadKey.D00 => "00",
        PosNumpadKey.Decimal => sep,
        PosNumpadKey.Back => "⌫",
        PosNumpadKey.Clear => "C",
        PosNumpadKey.Qty => "×",
        _ => "↵",
    };

    /// <summary>The key's stable code for automation ids.</summary>
    public static string Code(PosNumpadKey k) => DigitOf(k) is { } d ? d.ToString(CultureInfo.InvariantCulture) : k switch
    {
        PosNumpadKey.D00 => "00",
        PosNumpadKey.Decimal => "sep",
        PosNumpadKey.Back => "back",
        PosNumpadKey.Clear => "clear",
        PosNumpadKey.Qty => "qty",
        _ => "enter",
    };

    /// <summary>The locale's decimal separator ("." when the locale is unknown).</summary>
    public static string DecimalSeparator(string? locale)
    {
        try { return CultureInfo.GetCultureInfo(string.IsNullOrWhiteSpace(locale) ? "en" : locale).NumberFormat.NumberDecimalSeparator; }
        catch (CultureNotFoundException) { return "."; }
    }

    /// <summary>
    /// The text after a key press. Digits append (or replace a fully selected text); a lone "0" is replaced by the next
    /// digit; the separator is added once and only to a decimal field ("0" before it when empty); backspace drops the last
    /// character and clear empties. A result longer than <paramref name="maxLength"/> leaves the text unchanged.
    /// </summary>
    public static string Edit(string text, PosNumpadKey k, bool isDecimal, string sep, bool replaceAll, int maxLength)
    {
        text ??= "";
        string next;
        if (k == PosNumpadKey.Clear) return "";
        if (k == PosNumpadKey.Back) return replaceAll ? "" : text.Length > 0 ? text[..^1] : "";
        if (k is PosNumpadKey.Qty or PosNumpadKey.Enter) return text;
        var basis = replaceAll ? "" : text;
        if (k == PosNumpadKey.Decimal)
        {
            if (!isDecimal || basis.Contains('.') || basis.Contains(',') || basis.Contains(sep)) return text;
            next = (basis.Length == 0 ? "0" : basis) + sep;
        }
        else
        {
            var digits = k == PosNumpadKey.D00 ? "00" : Label(k, sep);
            next = basis == "0" ? (digits == "00" ? "0" : digits) : basis + digits;
        }
        return next.Length > maxLength ? text : next;
    }

    /// <summary>A buffer of 1..<see cref="MaxArmedQty"/> as a count to arm; anything else is no count.</summary>
    public static int? BufferQty(string buffer) =>
        int.TryParse(buffer, NumberStyles.None, CultureInfo.InvariantCulture, out var q) && q is > 0 and <= MaxArmedQty ? q : null;

    /// <summary>The buffer as a code to look up; null when it is empty.</summary>
    public static string? BufferCode(string buffer) => string.IsNullOrWhiteSpace(buffer) ? null : buffer.Trim();

    /// <summary>The popup pad opens on its own when the view turns it on, or on a touch theme; never off a numeric field.</summary>
    public static bool AutoShow(bool viewAuto, bool touchTheme, bool numericField) => numericField && (viewAuto || touchTheme);

    /// <summary>A value for a numeric field: at most <paramref name="decimals"/> places, no trailing zeros, the current culture's separator.</summary>
    public static string NumberText(double value, int decimals) =>
        Math.Round(value, Math.Clamp(decimals, 0, 6), MidpointRounding.AwayFromZero)
            .ToString("0." + new string('#', Math.Clamp(decimals, 0, 6)), CultureInfo.CurrentCulture);

    /// <summary>The value kept in [min, max]; NaN counts as min.</summary>
    public static double Clamp(double value, double min, double max) => double.IsNaN(value) ? min : Math.Clamp(value, min, max);

    /// <summary>The value cut (not rounded) to <paramref name="decimals"/> places.</summary>
    public static double StripDecimals(double value, int decimals)
    {
        var f = Math.Pow(10, Math.Clamp(decimals, 0, 6));
        return Math.Truncate(value * f) / f;
    }
}
