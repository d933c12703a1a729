namespace DravaTra.Controller;

/// <summary>The rules of a loyalty claim after the sale: which receipts may still take a guest, and the guest's phone in international form.</summary>
public static class LoyaltyClaim
{
    /// <summary>
    /// A sale receipt of an order may take the guest while the location's loyalty is on and no more than its
    /// <see cref="DravaTra.Host.TakingLoyaltySettings.Days"/> have passed since it was issued.
    /// </summary>
    public static bool ReceiptClaimable(string type, string? orderId, string issuedAt, DravaTra.Host.TakingLoyaltySettings loyalty, long nowMs) =>
        type == "sale" && !string.IsNullOrEmpty(orderId) && loyalty.Enabled
        && DateTimeOffset.TryParse(issuedAt, System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.RoundtripKind, out var at)
        && nowMs - at.ToUnixTimeMilliseconds() <= loyalty.Days * 86_400_000L;

    private static readonly IReadOnlyDictionary<string, string> CallingCodes = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
    {
        ["RU"] = "7", ["KZ"] = "7", ["BY"] = "375", ["UA"] = "380", ["GE"] = "995", ["AM"] = "374", ["AZ"] = "994",
        ["UZ"] = "998", ["KG"] = "996", ["US"] = "1", ["CA"] = "1", ["GB"] = "44", ["DE"] = "49", ["FR"] = "33",
        ["ES"] = "34", ["IT"] = "39", ["PL"] = "48", ["TR"] = "90", ["IL"] = "972", ["AE"] = "971", ["RS"] = "381",
    };

    /// <summary>
    /// The typed phone as E.164 (<c>+79991234567</c>): a leading + keeps its country; a national number takes the
    /// location's country code (a Russian or Kazakh trunk 8 is dropped); null when it is no phone (fewer than 8 or more
    /// than 15 digits, or a national number without a known country).
    /// </summary>
    public static string? PhoneE164(string? text, string? country)
    {
        var raw = (text ?? "").Trim();
        var digits = new string([.. raw.Where(char.IsAsciiDigit)]);
        if (digits.Length == 0) return null;
        string full;
        if (raw.StartsWith('+')) full = digits;
        else if (raw.StartsWith("00", StringComparison.Ordinal)) full = digits[2..];
        else if (country is not null && CallingCodes.TryGetValue(country, out var cc))
        {
            if (cc == "7" && digits.Length == 11 && digits[0] is '8' or '7') digits = digits[1..];
            full = digits.StartsWith(cc, StringComparison.Ordinal) && digits.Length > 10 ? digits : cc + digits;
        }
        else return null;
        return full.Length is >= 8 and <= 15 ? "+" + full : null;
    }
}
