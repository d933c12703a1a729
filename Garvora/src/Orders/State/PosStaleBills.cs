using System.Globalization;
using Garvora.Core.Models;

namespace Garvora.Orders.State;

/// <summary>Bills left open past the location's threshold: found, labelled, and hidden per set until the set changes.</summary>
public static class PosStaleBills
{
    /// <summary>A stale bill and how many whole hours it has been open.</summary>
    public sealed record StaleBill(OrderSummary Order, int Hours);

    private static readonly HashSet<string> Closed = new(StringComparer.OrdinalIgnoreCase)
        { "completed", "closed", "cancelled", "canceled", "rejected", "refunded", "paid" };

    /// <summary>
    /// The location's unpaid, unclosed bills opened at least <paramref name="hours"/> ago (session start, else
    /// creation, else last update), oldest first; the bill on the register now is left out.
    /// </summary>
    public static IReadOnlyList<StaleBill> ForLocation(IReadOnlyList<OrderSummary> orders, string? locationId,
        double hours, long nowMs, string? currentOrderId)
    {
        if (string.IsNullOrEmpty(locationId) || hours <= 0) return [];
        var limitMs = hours * 3_600_000;
        return orders
            .Where(o => o.LocationId == locationId && o.OrderId != currentOrderId
                && !Closed.Contains(o.Status ?? "") && !string.Equals(o.PaymentStatus, "paid", StringComparison.OrdinalIgnoreCase))
            .Select(o => (Order: o, Opened: OpenedMs(o)))
            .Where(x => x.Opened is { } at && nowMs - at >= limitMs)
            .OrderBy(x => x.Opened)
            .Select(x => new StaleBill(x.Order, (int)((nowMs - x.Opened!.Value) / 3_600_000)))
            .ToList();
    }

    /// <summary>The key of a set of bills: their ids sorted, so the same set gives the same key in any order.</summary>
    public static string Key(IEnumerable<string> ids) => string.Join("|", ids.Order(StringComparer.Ordinal));

    /// <summary>The banner stays hidden only while the stale set is exactly the set that was hidden.</summary>
    public static bool Hidden(string? hiddenKey, IEnumerable<string> ids) => hiddenKey is not null && hiddenKey == Key(ids);

    /// <summary>"Table 5 · #42": the table or tab with the number; the first six id characters when there is no number.</summary>
    public static string Label(OrderSummary o)
    {
        var number = o.OrderNumber != 0 ? "#" + o.OrderNumber.ToString(CultureInfo.InvariantCulture) : o.OrderId[..Math.Min(6, o.OrderId.Length)];
        var place = !string.IsNullOrWhiteSpace(o.QrCodeName) ? o.QrCodeName : !string.IsNullOrWhiteSpace(o.TabName) ? o.TabName : null;
        return place is null ? number : place.Trim() + " · " + number;
    }

    /// <summary>Unix milliseconds of an ISO time; null when missing or unreadable.</summary>
    public static long? ParseMs(string? iso) =>
        DateTimeOffset.TryParse(iso, CultureInfo.InvariantCulture, DateTimeStyles.AssumeUniversal, out var at)
            ? at.ToUnixTimeMilliseconds() : null;

    private static long? OpenedMs(OrderSummary o) => ParseMs(o.SessionStart) ?? ParseMs(o.CreatedAt) ?? ParseMs(o.UpdatedAt);
}
