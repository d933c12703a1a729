using System.Globalization;

namespace DravaTra.Money.GiftCardLoad;

/// <summary>The limits of one load: from 1.00 to 100 000.00, in whole cents.</summary>
public static class GiftCardLoadRule
{
    public const long MinMinor = 100;
    public const long MaxMinor = 10_000_000;

    /// <summary>The card a typed or scanned text names, with its last four; null when it is no card code.</summary>
    public static (string Number, string Last4)? TryIdentity(string? text)
    {
        var code = PosGiftCardLoad.Normalize(text);
        return PosGiftCardLoad.IsCardNumber(code) ? (code, code[^4..]) : null;
    }

    /// <summary>The typed amount in minor units when it lies within the limits and has at most two decimals.</summary>
    public static bool TryAmount(string? text, out long minor)
    {
        minor = 0;
        if (!decimal.TryParse((text ?? "").Trim().Replace(" ", "").Replace(',', '.'), NumberStyles.Number,
                CultureInfo.InvariantCulture, out var v) || v is < 0 or > 1_000_000_000m || v * 100 != decimal.Truncate(v * 100)) return false;
        minor = (long)(v * 100);
        return minor is >= MinMinor and <= MaxMinor;
    }
}
