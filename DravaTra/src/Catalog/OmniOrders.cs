using Garvora.Core.Models;

namespace DravaTra.Catalog;

/// <summary>
/// Orders that come from outside the register (web, app, aggregators): which belong to a location, which wait for the
/// hand-over, which are paid or refunded, and the search over them.
/// </summary>
public static class OmniOrders
{
    private static readonly HashSet<string> Closed = new(StringComparer.OrdinalIgnoreCase) { "completed", "cancelled", "canceled", "rejected" };
    private static readonly HashSet<string> Paid = new(StringComparer.OrdinalIgnoreCase) { "paid", "succeeded", "captured", "refunded", "partially_refunded" };

    /// <summary>Taken outside the register: any source other than the register itself.</summary>
    public static bool IsOnline(OrderSummary o) => !string.IsNullOrEmpty(o.Source) && !o.Source.Equals("pos", StringComparison.OrdinalIgnoreCase);

    /// <summary>The money is taken (a refunded order was paid first).</summary>
    public static bool IsPaid(OrderSummary o) => o.PaymentStatus is { } s && Paid.Contains(s);

    public static bool IsRefunded(OrderSummary o) =>
        o.PaymentStatus is { } s && s.Equals("refunded", StringComparison.OrdinalIgnoreCase);

    /// <summary>Not handed over yet and not closed.</summary>
    public static bool CanHandOver(OrderSummary o) => !o.HandedOver && !(o.Status is { } s && Closed.Contains(s));

    /// <summary>The location's online orders, newest first; a null location gives all of them.</summary>
    public static IReadOnlyList<OrderSummary> OrdersForLocation(IEnumerable<OrderSummary> orders, string? locationId) =>
        [.. orders.Where(o => IsOnline(o) && (locationId is null || o.LocationId == locationId))
            .OrderByDescending(o => o.CreatedAt ?? "", StringComparer.Ordinal)];

    /// <summary>The location's online orders waiting to be handed over, oldest (or earliest scheduled) first.</summary>
    public static IReadOnlyList<OrderSummary> HandoffQueue(IEnumerable<OrderSummary> orders, string? locationId) =>
        [.. OrdersForLocation(orders, locationId).Where(CanHandOver)
            .OrderBy(o => o.ScheduledFor ?? o.CreatedAt ?? "", StringComparer.Ordinal)];

    /// <summary>Orders whose number (with or without #), customer, tab or id contains the query; a blank query keeps all.</summary>
    public static IEnumerable<OrderSummary> Search(IEnumerable<OrderSummary> orders, string? query)
    {
        var q = (query ?? "").Trim().TrimStart('#');
        if (q.Length == 0) return orders;
        return orders.Where(o =>
            o.OrderNumber.ToString(System.Globalization.CultureInfo.InvariantCulture).Contains(q, StringComparison.Ordinal)
            || (o.CustomerName?.Contains(q, StringComparison.CurrentCultureIgnoreCase) ?? false)
            || (o.TabName?.Contains(q, StringComparison.CurrentCultureIgnoreCase) ?? false)
            || o.OrderId.StartsWith(q, StringComparison.OrdinalIgnoreCase));
    }
}
