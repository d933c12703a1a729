using Garvora.Core.Models;

namespace Garvora.Scan;

/// <summary>What a scanned bill code asks the till to do.</summary>
public enum BillScanAction
{
    /// <summary>Open the scanned bill.</summary>
    Open,
    /// <summary>The scanned bill is the one already open.</summary>
    AlreadyOpen,
    /// <summary>Another bill is open: ask whether to merge the scanned one into it.</summary>
    AskMerge,
    /// <summary>The bill is closed (paid or cancelled) in the system.</summary>
    ClosedInSystem,
    /// <summary>No such bill among the location's orders.</summary>
    NotFound,
}

/// <summary>The classification of a scanned bill code against the orders the till knows.</summary>
public sealed record BillScanCheck(BillScanAction Action, OrderSummary? Found, OrderSummary? Current, bool Busy)
{
    private static readonly HashSet<string> ClosedStatuses = new(StringComparer.OrdinalIgnoreCase)
        { "closed", "paid", "completed", "cancelled", "canceled", "voided", "refunded" };

    /// <summary>
    /// Classifies <paramref name="code"/>: null when it is not a bill code (it goes on as an item
    /// scan); otherwise whether the bill is missing, closed, already open, to be merged into the
    /// open ticket <paramref name="current"/>, or simply to be opened. <paramref name="busy"/> is
    /// carried through: a busy ticket may not switch bills.
    /// </summary>
    public static BillScanCheck? Of(string code, IEnumerable<OrderSummary> orders, OrderSummary? current, bool busy)
    {
        var id = code.Trim();
        var found = orders.FirstOrDefault(o => string.Equals(o.OrderId, id, StringComparison.OrdinalIgnoreCase));
        if (found is null)
            return BillScanCode.IsBillCode(id) ? new BillScanCheck(BillScanAction.NotFound, null, current, busy) : null;
        var action = found.Status is { } s && ClosedStatuses.Contains(s) ? BillScanAction.ClosedInSystem
            : current is null ? BillScanAction.Open
            : string.Equals(current.OrderId, found.OrderId, StringComparison.OrdinalIgnoreCase) ? BillScanAction.AlreadyOpen
            : BillScanAction.AskMerge;
        return new BillScanCheck(action, found, current, busy);
    }
}
