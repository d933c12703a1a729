using Garvora.Core.Models;
using Garvora.Orders.Hall;

namespace DravaTra.Taking;

/// <summary>The table chips of the picker: the open bill a table holds, its label, and whether a tap opens the bill.</summary>
public static class PosTableChips
{
    private static readonly HashSet<string> Closed = new(StringComparer.OrdinalIgnoreCase)
        { "completed", "closed", "cancelled", "canceled", "rejected", "refunded", "paid" };

    /// <summary>The open bill at the table (ids compared without case); null when the table is free.</summary>
    public static OrderSummary? BusyBill(IReadOnlyList<OrderSummary> bills, TableCode table) =>
        bills.FirstOrDefault(o => string.Equals(o.QrCode, table.Id, StringComparison.OrdinalIgnoreCase)
            && !Closed.Contains(o.Status ?? "") && !Closed.Contains(o.PaymentStatus ?? ""));

    /// <summary>"T4", or "T4 · #12 · 35.00" for a busy table.</summary>
    public static string Label(TableCode table, OrderSummary? busy, Func<double, string> money) =>
        busy is null ? table.Name : $"{table.Name} · #{busy.OrderNumber} · {money(busy.TotalAmount)}";

    /// <summary>A busy table's tap opens its bill when the ticket is empty and not adding to another bill; otherwise the table is only picked.</summary>
    public static bool OpensBill(OrderSummary? busy, int ticketLines, bool appending) => busy is not null && ticketLines == 0 && !appending;
}
