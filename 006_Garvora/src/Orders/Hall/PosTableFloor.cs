using System.Globalization;
using Garvora.Core.Models;

namespace Garvora.Orders.Hall;

/// <summary>Rules of the table sheet: what a tap on a table, a place or a bill plate picks.</summary>
public static class PosTableFloor
{
    /// <summary>
    /// A tap on a table: a busy table opens its bill while the ticket is empty and nothing is being appended;
    /// otherwise (a free table, or a ticket with lines that should go to this table) the table is picked.
    /// </summary>
    public static PosTablePick Tap(TableCode table, OrderSummary? busy, int ticketLines, bool appending) =>
        busy is not null && ticketLines == 0 && !appending
            ? new PosTablePick(PosTablePickKind.Busy, table, busy)
            : new PosTablePick(PosTablePickKind.Table, table);

    /// <summary>A tap on a place's bill plate: the bill when the table has exactly one; null when there is none or a choice is needed.</summary>
    public static PosTablePick? TapOrders(PosTableFloorSpot spot) =>
        spot.Orders.Count == 1 ? PickOrder(spot, spot.Orders[0]) : null;

    /// <summary>One of the table's bills, picked from the chooser.</summary>
    public static PosTablePick PickOrder(PosTableFloorSpot spot, OrderSummary order) =>
        new(PosTablePickKind.Busy, spot.Table, order);

    /// <summary>"#42", or the first six characters of the id when the bill has no number yet.</summary>
    public static string OrderLabel(int orderNumber, string orderId) =>
        orderNumber != 0 ? "#" + orderNumber.ToString(CultureInfo.InvariantCulture) : orderId[..Math.Min(6, orderId.Length)];
}
