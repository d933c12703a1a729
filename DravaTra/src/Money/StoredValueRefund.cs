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

    /// <summary>Why the refund of stored value cannot start; null when it can: an exchange (stored value is only paid back), or no cloud (the card or membership is closed there first).</summary>
    public static DravaTra.Host.StoredValueRefundBlock? Block(StoredValueKind kind, bool online, bool exchange) =>
        exchange ? DravaTra.Host.StoredValueRefundBlock.Exchange
        : !online ? DravaTra.Host.StoredValueRefundBlock.Offline
        : null;

    /// <summary>
    /// The refund of what is left of the receipt: every line's remaining quantity and the amount the server quoted in
    /// minor units; full when nothing of the receipt was refunded before. Null when nothing is left or nothing is paid back.
    /// </summary>
    public static DravaTra.Host.StoredValueRefundPlan? Plan(Receipt target, IReadOnlyDictionary<int, double> remaining, long refundMinor)
    {
        var lines = remaining.Where(kv => kv.Value > 1e-9).ToDictionary(kv => kv.Key, kv => kv.Value);
        if (lines.Count == 0 || refundMinor <= 0) return null;
        var full = target.Items.All(i => Math.Abs(lines.GetValueOrDefault(i.Idx) - i.Qty) <= 1e-9);
        return new DravaTra.Host.StoredValueRefundPlan(lines, BillMoney.FromMinor(refundMinor, target.Currency)) { Full = full };
    }

    /// <summary>The plan pays back less than the receipt's total (part of the value was used or refunded).</summary>
    public static bool Partial(DravaTra.Host.StoredValueRefundPlan plan, Receipt target) => plan.AmountMajor < target.Total - 0.004;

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
