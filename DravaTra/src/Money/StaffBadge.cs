namespace DravaTra.Money;

/// <summary>
/// The PIN pad's entry rules: up to six ASCII letters or digits; four to six digits are a PIN,
/// four to six characters with a letter are a badge code.
/// </summary>
public static class StaffBadge
{
    public const int MinLength = 4;
    public const int MaxLength = 6;

    public static bool AcceptsKey(char c) => char.IsAsciiLetterOrDigit(c);

    /// <summary>The leading run of ASCII letters and digits, cut at six; anything after a stray character is dropped.</summary>
    public static string InputValue(string raw)
    {
        var run = new string(raw.TakeWhile(char.IsAsciiLetterOrDigit).ToArray());
        return run.Length > MaxLength ? run[..MaxLength] : run;
    }

    /// <summary>True when the entry has a letter, so the pad masks it as a badge.</summary>
    public static bool LooksLikeBadge(string value) => value.Any(char.IsAsciiLetter);

    /// <summary>The entry as a PIN or a badge; null while it is neither (too short, too long, stray characters).</summary>
    public static PinPadEntry? Classify(string value)
    {
        if (value.Length is < MinLength or > MaxLength || !value.All(char.IsAsciiLetterOrDigit)) return null;
        return LooksLikeBadge(value)
            ? new PinPadEntry(PinPadEntryKind.Badge, value.ToUpperInvariant())
            : new PinPadEntry(PinPadEntryKind.Pin, value);
    }
}
