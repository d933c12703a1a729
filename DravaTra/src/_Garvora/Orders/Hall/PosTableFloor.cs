using System.Globalization;
using DravaTra.Catalog;
using Garvora.Core.Models;

namespace Garvora.Orders.Hall;

/// <summary>
/// Rules of the table sheet: the floor it shows (halls, places with their bills and reservations, tables on no
/// scheme) and what a tap on a table, a place or a bill plate picks.
/// </summary>
public static class PosTableFloor
{
    /// <summary>A reservation starting within this time marks its table <see cref="TableFloorStatus.Soon"/>.</summary>
    public static readonly TimeSpan SoonWindow = TimeSpan.FromMinutes(60);

    private static readonly HashSet<string> Closed = new(StringComparer.OrdinalIgnoreCase)
        { "completed", "closed", "cancelled", "canceled", "rejected", "refunded", "paid" };
    private static readonly HashSet<string> Gone = new(StringComparer.OrdinalIgnoreCase)
        { "cancelled", "canceled", "no_show", "completed", "seated" };

    /// <summary>
    /// The floor of a location: each hall of <paramref name="plan"/> with its places bound to the location's tables,
    /// the tables no scheme places, the hall holding the selected table (else the first) and the start view
    /// (<paramref name="view"/> when given and a scheme exists, else the scheme when there is one, else the list).
    /// </summary>
    public static PosTableFloorModel Build(LocationFloorPlan? plan, IReadOnlyList<TableCode> tables,
        IReadOnlyList<OrderSummary> openBills, IReadOnlyList<Reservation> reservations, long nowMs,
        string? selectedTableId, PosTablePickView? view)
    {
        var byId = new Dictionary<string, TableCode>(StringComparer.OrdinalIgnoreCase);
        foreach (var t in tables) byId.TryAdd(t.Id, t);
        var placed = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        var halls = new List<PosTableFloorHall>();
        foreach (var hall in plan?.Halls ?? [])
        {
            var spots = new Dictionary<string, PosTableFloorSpot>(StringComparer.Ordinal);
            foreach (var el in hall.Elements)
            {
                if (!el.IsBoundPlace || !byId.TryGetValue(el.CodeId!, out var table)) continue;
                placed.Add(table.Id);
                spots[el.Id] = Spot(el.Id, table, openBills, reservations, nowMs, selectedTableId);
            }
            halls.Add(new PosTableFloorHall(hall, spots));
        }
        var start = selectedTableId is null ? -1
            : halls.FindIndex(h => h.Spots.Values.Any(s => string.Equals(s.Table.Id, selectedTableId, StringComparison.OrdinalIgnoreCase)));
        var shown = halls.Count == 0 ? PosTablePickView.List : view ?? PosTablePickView.Scheme;
        return new PosTableFloorModel(halls, [.. tables.Where(t => !placed.Contains(t.Id))], Math.Max(0, start), shown);
    }

    /// <summary>
    /// A tap on a table: a busy table opens its bill while the ticket is empty and nothing is being appended;
    /// otherwise (a free table, or a ticket with lines that should go to this table) the table is picked.
    /// </summary>
    public static PosTablePick Tap(TableCode table, OrderSummary? busy, int ticketLines, bool appending) =>
        busy is not null && ticketLines == 0 && !appending
            ? new PosTablePick(PosTablePickKind.Busy, table, busy)
            : new PosTablePick(PosTablePickKind.Table, table);

    /// <summary>A tap on a scheme element: as <see cref="Tap"/> for a bound place; null for decor or an unbound place.</summary>
    public static PosTablePick? TapElement(PosTableFloorModel floor, string elementId, int ticketLines, bool appending) =>
        floor.SpotOf(elementId) is { } spot ? Tap(spot.Table, spot.Busy, ticketLines, appending) : null;

    /// <summary>A tap on a place's bill plate: the bill when the table has exactly one; null when there is none or a choice is needed.</summary>
    public static PosTablePick? TapOrders(PosTableFloorSpot spot) =>
        spot.Orders.Count == 1 ? PickOrder(spot, spot.Orders[0]) : null;

    /// <summary>One of the table's bills, picked from the chooser.</summary>
    public static PosTablePick PickOrder(PosTableFloorSpot spot, OrderSummary order) =>
        new(PosTablePickKind.Busy, spot.Table, order);

    /// <summary>"#42", or the first six characters of the id when the bill has no number yet.</summary>
    public static string OrderLabel(int orderNumber, string orderId) =>
        orderNumber != 0 ? "#" + orderNumber.ToString(CultureInfo.InvariantCulture) : orderId[..Math.Min(6, orderId.Length)];

    /// <summary>
    /// One place: the table's open bills (oldest first; the first is the one a tap opens), its status (a bill makes
    /// it occupied, else a reservation holding it now makes it reserved, else one starting within
    /// <see cref="SoonWindow"/> makes it soon) and the bill count as its badge.
    /// </summary>
    private static PosTableFloorSpot Spot(string elementId, TableCode table, IReadOnlyList<OrderSummary> bills,
        IReadOnlyList<Reservation> reservations, long nowMs, string? selectedTableId)
    {
        List<OrderSummary> orders = [.. bills
            .Where(o => string.Equals(o.QrCode, table.Id, StringComparison.OrdinalIgnoreCase) && !Closed.Contains(o.Status ?? ""))
            .OrderBy(o => o.CreatedAt ?? "", StringComparer.Ordinal)];
        var badges = new List<TableFloorBadge>();
        var status = orders.Count > 0 ? TableFloorStatus.Occupied : TableFloorStatus.Free;
        foreach (var r in reservations)
        {
            if (!string.Equals(r.CodeId, table.Id, StringComparison.OrdinalIgnoreCase) || Gone.Contains(r.Status ?? "")
                || !DateTimeOffset.TryParse(r.Start, CultureInfo.InvariantCulture, DateTimeStyles.AssumeUniversal, out var at)) continue;
            long from = at.ToUnixTimeMilliseconds(), to = from + Math.Max(1, r.DurationMinutes) * 60_000L;
            var arrived = string.Equals(r.Status, "arrived", StringComparison.OrdinalIgnoreCase);
            if (from <= nowMs && nowMs < to || arrived)
            {
                badges.Add(TableFloorBadge.Reserved);
                if (arrived) badges.Add(TableFloorBadge.Arriving);
                if (status == TableFloorStatus.Free) status = arrived ? TableFloorStatus.Arriving : TableFloorStatus.Reserved;
            }
            else if (from > nowMs && from - nowMs <= (long)SoonWindow.TotalMilliseconds)
            {
                badges.Add(TableFloorBadge.ReservationSoon);
                if (status == TableFloorStatus.Free) status = TableFloorStatus.Soon;
            }
        }
        return new PosTableFloorSpot(elementId, table, new TableFloorView(status, badges.Distinct().ToList()), orders,
            orders.FirstOrDefault(), orders.Count > 0 ? orders.Count.ToString(CultureInfo.InvariantCulture) : null,
            string.Equals(table.Id, selectedTableId, StringComparison.OrdinalIgnoreCase));
    }
}
