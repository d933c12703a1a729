using DravaTra.OrderLifecycle;
using Garvora.Core.Models;
using Garvora.Orders.Bill;
using Garvora.Orders.Hall;

namespace Garvora.Orders.Logic;

/// <summary>The bill-to-table move: the tables offered and the text key of a refusal.</summary>
public static class TransferLogic
{
    private static readonly HashSet<string> Closed = new(StringComparer.OrdinalIgnoreCase)
        { "completed", "closed", "cancelled", "canceled", "rejected", "refunded", "paid" };

    /// <summary>
    /// The tables of the bill's location other than its own, in the location's order; a table holding another open
    /// bill is offered as busy (shown, not pickable).
    /// </summary>
    public static IReadOnlyList<TransferCandidate> Candidates(OrderSummary order, IReadOnlyList<TableCode> tables,
        IReadOnlyList<OrderSummary> orders) =>
        [.. tables
            .Where(t => t.LocationId == order.LocationId && !string.Equals(t.Id, order.QrCode, StringComparison.OrdinalIgnoreCase))
            .Select(t => new TransferCandidate(t.Id, t.Name, orders.Any(o => o.OrderId != order.OrderId
                && string.Equals(o.QrCode, t.Id, StringComparison.OrdinalIgnoreCase) && !Closed.Contains(o.Status ?? "")
                && !Closed.Contains(o.PaymentStatus ?? ""))))];

    /// <summary>The text key of a refusal, after the "Bill" prefix: <c>BlockPaid</c>, <c>BlockSameTable</c>, …</summary>
    public static string BlockKey(TransferBlock block) => "Block" + block;
}
