using System.Globalization;

namespace DravaTra.Money;

/// <summary>The receipts filter applied to a list: period by the local day of issue, then search and extras.</summary>
public static class ReceiptSearch
{
    /// <summary>The period chips in display order.</summary>
    public static IReadOnlyList<ReceiptPeriod> Periods { get; } =
        [ReceiptPeriod.All, ReceiptPeriod.Today, ReceiptPeriod.Yesterday, ReceiptPeriod.Week, ReceiptPeriod.Month, ReceiptPeriod.Custom];

    private static readonly string[] ModeOrder = ["cash", "card", "giftcard", "debt", "other"];

    /// <summary>The test-id part of a period: "all", "today", ...</summary>
    public static string Id(ReceiptPeriod p) => p.ToString().ToLowerInvariant();

    public static IReadOnlyList<Receipt> Filter(IReadOnlyList<Receipt> receipts, ReceiptFilter f) =>
        Filter(receipts, f, DateOnly.FromDateTime(DateTime.Now));

    /// <summary>The receipts that pass <paramref name="f"/>, in their order; <paramref name="today"/> anchors the periods.</summary>
    public static IReadOnlyList<Receipt> Filter(IReadOnlyList<Receipt> receipts, ReceiptFilter f, DateOnly today)
    {
        if (!f.Active) return receipts;
        var (from, to) = Range(f, today);
        var q = f.Query.Trim();
        var table = f.Table.Trim();
        var item = f.Item.Trim();
        var last4 = f.Last4.Trim();
        return receipts.Where(r =>
            (from is null && to is null || DayOf(r) is { } d && (from is null || d >= from) && (to is null || d <= to))
            && (q.Length == 0 || Matches(r, q))
            && (table.Length == 0 || (r.TableLabel ?? "").Contains(table, StringComparison.OrdinalIgnoreCase))
            && (item.Length == 0 || r.Items.Any(i => i.Name.Contains(item, StringComparison.OrdinalIgnoreCase)))
            && (last4.Length == 0 || r.Payments.Any(p => p.Last4 == last4))
            && (f.Pay.Length == 0 || r.PayModes().Contains(f.Pay))
            && (!f.Discount || Discounted(r))).ToList();
    }

    /// <summary>The pay modes present in <paramref name="receipts"/>, in chip order, the selected one always included.</summary>
    public static IReadOnlyList<string> PayModes(IEnumerable<Receipt> receipts, string selected)
    {
        var seen = new HashSet<string>(receipts.SelectMany(r => r.PayModes()), StringComparer.Ordinal);
        if (selected.Length > 0) seen.Add(selected);
        return ModeOrder.Where(seen.Contains).Concat(seen.Where(m => !ModeOrder.Contains(m)).Order(StringComparer.Ordinal)).ToList();
    }

    /// <summary>Inclusive day range of the filter's period; nulls are open ends.</summary>
    public static (DateOnly? From, DateOnly? To) Range(ReceiptFilter f, DateOnly today) => f.Period switch
    {
        ReceiptPeriod.Today => (today, today),
        ReceiptPeriod.Yesterday => (today.AddDays(-1), today.AddDays(-1)),
        ReceiptPeriod.Week => (today.AddDays(-6), today),
        ReceiptPeriod.Month => (today.AddDays(-29), today),
        ReceiptPeriod.Custom => (f.From, f.To),
        _ => (null, null),
    };

    private static DateOnly? DayOf(Receipt r) =>
        DateTimeOffset.TryParse(r.IssuedAt, CultureInfo.InvariantCulture, DateTimeStyles.AssumeUniversal, out var at)
            ? DateOnly.FromDateTime(at.LocalDateTime) : null;

    private static bool Matches(Receipt r, string q) =>
        r.Number.ToString(CultureInfo.InvariantCulture) == q.TrimStart('#')
        || (r.OrderNumber ?? "").Equals(q.TrimStart('#'), StringComparison.OrdinalIgnoreCase)
        || r.Id.StartsWith(q, StringComparison.OrdinalIgnoreCase)
        || (r.Cashier.Name ?? "").Contains(q, StringComparison.OrdinalIgnoreCase)
        || (r.TableLabel ?? "").Contains(q, StringComparison.OrdinalIgnoreCase);

    private static bool Discounted(Receipt r) =>
        r.Discount > 0.004 || r.Items.Any(i => Math.Abs(i.Qty) * i.UnitPrice - Math.Abs(i.LineTotal) > 0.004);
}
