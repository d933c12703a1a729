using System.Globalization;

namespace DravaTra.Money.GiftCardLoad;

/// <summary>Gift card load and activation: the card code, the typed amount, the quick amounts and the refusal texts.</summary>
public static class PosGiftCardLoad
{
    /// <summary>Amounts offered as one tap.</summary>
    public static IReadOnlyList<int> Quick { get; } = [500, 1000, 2000, 5000];

    /// <summary>The code as printed: spaces and dashes dropped, upper case.</summary>
    public static string Normalize(string? raw) =>
        new string((raw ?? "").Where(c => !char.IsWhiteSpace(c) && c != '-').ToArray()).ToUpperInvariant();

    /// <summary>A card code is 6 to 24 Latin letters and digits.</summary>
    public static bool IsCardNumber(string? code) =>
        code is { Length: >= 6 and <= 24 } && code.All(c => char.IsAsciiDigit(c) || c is >= 'A' and <= 'Z');

    /// <summary>The code with only its last four shown: "•••• 1234".</summary>
    public static string Mask(string code) => code.Length <= 4 ? code : "•••• " + code[^4..];

    /// <summary>The typed amount (comma or point) rounded to cents; 0 when it is not a positive number.</summary>
    public static double Amount(string? text) =>
        double.TryParse((text ?? "").Trim().Replace(" ", "").Replace(',', '.'), NumberStyles.Float, CultureInfo.InvariantCulture, out var v)
        && double.IsFinite(v) && v > 0 ? Math.Round(v, 2, MidpointRounding.AwayFromZero) : 0;

    /// <summary>What makes two attempts the same operation: kind, code, amount in minor units and method.</summary>
    public static string Fingerprint(string kind, string code, long amountMinor, string method) =>
        string.Join('|', kind, code, amountMinor.ToString(CultureInfo.InvariantCulture), method);

    public static string BlockedText(PosGiftCardLoadTexts t, string? reason) => reason switch
    {
        "invalid" => t.BlockedInvalid,
        "expired" => t.BlockedExpired,
        "blocked" or "frozen" => t.BlockedFrozen,
        "foreign" or "other_account" => t.BlockedForeign,
        "not_reloadable" => t.BlockedNotReloadable,
        _ => t.BlockedOther,
    };

    /// <summary>The cashier's text of a failed load: offline first, then the server's code.</summary>
    public static string ErrorText(PosGiftCardLoadTexts t, string? code, bool offline)
    {
        if (offline) return t.ErrOffline;
        return code switch
        {
            "code_taken" or "taken" => t.ErrCodeTaken,
            "limit" or "over_limit" or "max_balance" => t.ErrLimit,
            "forbidden" => t.ErrForbidden,
            "invalid" or "expired" or "blocked" or "frozen" or "foreign" or "not_reloadable" => BlockedText(t, code),
            { } c when c.StartsWith("network:", StringComparison.Ordinal) => t.ErrNetworkRetryText,
            _ => t.ErrFailed,
        };
    }
}
