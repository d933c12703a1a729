using System.Globalization;

namespace DravaTra.Money.GiftCardLoad;

/// <summary>Reads a gift card number as it is typed into the balance check.</summary>
public static class PosGiftCardLoadParse
{
    /// <summary>A card number ready to look up.</summary>
    public sealed record Parsed(string CardNumber);

    /// <summary>
    /// The card number, or null with <paramref name="problem"/> saying what is wrong; a problem of null means
    /// the text is still too short to judge.
    /// </summary>
    public static Parsed? Check(string? text, out string? problem)
    {
        var code = PosGiftCardLoad.Normalize(text);
        problem = null;
        if (PosGiftCardLoad.IsCardNumber(code)) return new(code);
        if (code.Length > 24 || code.Any(c => !char.IsAsciiDigit(c) && c is not (>= 'A' and <= 'Z')))
            problem = PosGiftCardLoadTexts.ForLocale(CultureInfo.CurrentUICulture.Name).BlockedInvalid;
        return null;
    }
}
