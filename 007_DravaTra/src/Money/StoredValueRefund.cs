using System.Globalization;
using Garvora.Orders.Bill;

namespace DravaTra.Money;

/// <summary>Stored value (gift card, membership) on receipts, and the amount entry in minor units.</summary>
public static class StoredValueRefund
{
    /// <summary>Item id prefixes of stored-value lines.</summary>
    public static readonly string[] GiftCardItems = ["giftcard", "gift-card", "gc-"];
    public static readonly string[] MembershipItems = ["membership", "mb-"];

    /// <summary>What stored value a receipt sold; null for an ordinary sale.</summary>
    public static StoredValueKind? KindOf(Receipt r)
    {
        bool Has(string[] prefixes) => r.Items.Any(i => i.ItemId is { } id && prefixes.Any(p => id.StartsWith(p, StringComparison.OrdinalIgnoreCase)));
        return Has(MembershipItems) ? new StoredValueKind.Membership() : Has(GiftCardItems) ? new StoredValueKind.GiftCard() : null;
    }

    /// <summary>The currency's decimal places (2 when unknown).</summary>
    public static int Decimals(string? currency) => BillMoney.Exponent(currency);

    /// <summary>Typed money to minor units (comma or dot, at most <paramref name="decimals"/> places); null when it does not parse or is negative.</summary>
    public static long? ParseAmount(string? text, int decimals)
    {
        var t = (text ?? "").Trim().Replace(" ", "").Replace(',', '.');
        if (t.Length == 0 || !decimal.TryParse(t, NumberStyles.AllowDecimalPoint, CultureInfo.InvariantCulture, out var v)) return null;
        var scaled = v * (decimal)Math.Pow(10, decimals);
        return scaled != decimal.Truncate(scaled) ? null : (long)scaled;
    }

    /// <summary>Minor units as plain text with the currency's decimals: 1250, 2 → "12.50".</summary>
    public static string FormatMinor(long minor, int decimals) =>
        (minor / (decimal)Math.Pow(10, decimals)).ToString("F" + decimals, CultureInfo.InvariantCulture);
}
