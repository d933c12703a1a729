using DravaTra.Hall.Timeline;
using Garvora.Core.Models;
using Garvora.Orders.Hall;

namespace DravaTra.Hall.Waitlist;

/// <summary>
/// Rules of the walk-in queue: its order, the history, waited and no-show minutes, which tables
/// are free, which have a reservation soon, and the table to suggest for a party.
/// </summary>
public static class WaitlistLogic
{
    private static readonly HashSet<string> Blocking = new(StringComparer.OrdinalIgnoreCase)
        { "closed", "cleaning", "dirty", "occupied", "reserved", "blocked", "out_of_service" };

    /// <summary>Waiting parties in queue order: first come (added time, then ticket) first.</summary>
    public static IReadOnlyList<WaitlistEntry> Active(IReadOnlyList<WaitlistEntry> entries) =>
        entries.Where(e => WaitlistStatus.IsActive(e.Status))
            .OrderBy(e => WaitlistCodec.Ms(e.CreatedAt) ?? long.MaxValue).ThenBy(e => e.TicketNo).ToList();

    /// <summary>Closed entries, the latest closed first.</summary>
    public static IReadOnlyList<WaitlistEntry> History(IReadOnlyList<WaitlistEntry> entries) =>
        entries.Where(e => !WaitlistStatus.IsActive(e.Status))
            .OrderByDescending(e => WaitlistCodec.Ms(e.ClosedAt) ?? WaitlistCodec.Ms(e.CreatedAt) ?? 0).ToList();

    /// <summary>Whole minutes from joining the queue to now (or to closing).</summary>
    public static int WaitedMinutes(WaitlistEntry e, long nowMs) =>
        WaitlistCodec.Ms(e.CreatedAt) is { } from ? (int)Math.Max(0, ((WaitlistCodec.Ms(e.ClosedAt) ?? nowMs) - from) / 60_000) : 0;

    /// <summary>For an invited party: minutes left to show up (0 or less: due); null otherwise.</summary>
    public static int? NoShowMinutesLeft(WaitlistEntry e, long nowMs, int noShowMin) =>
        e.Status == "invited" && WaitlistCodec.Ms(e.InvitedAt) is { } invited ? noShowMin - (int)((nowMs - invited) / 60_000) : null;

    /// <summary>
    /// Tables free now: no open bill, no seated booking or booking running now, and no manual
    /// status that blocks it. Seats come from the floor plan (a bar seat holds one; 0: unknown).
    /// </summary>
    public static IReadOnlyList<WaitlistFreeTable> FreeTables(LocationFloorPlan? floorplan, IEnumerable<OrderSummary> openOrders,
        IReadOnlyList<Reservation> reservations, IReadOnlyList<TableCode> codes, IReadOnlyDictionary<string, string> statuses, long nowMs)
    {
        var busy = openOrders.Select(o => o.QrCode).OfType<string>().ToHashSet();
        foreach (var r in reservations)
            if (r.CodeId is { } id && (r.Status == "seated" || TimelineBooking.Editable(r) && r.Status != "seated"
                    && TimelineBooking.Window(r) is { } w && w.Start <= nowMs && nowMs < w.End))
                busy.Add(id);
        var seats = (floorplan?.Halls ?? []).SelectMany(h => h.Elements).Where(el => el.IsBoundPlace)
            .GroupBy(el => el.CodeId!).ToDictionary(g => g.Key, g => g.Count(el => el.ResolvedKind == "bar-seat"));
        return codes.Where(c => !busy.Contains(c.Id) && !(statuses.TryGetValue(c.Id, out var st) && Blocking.Contains(st)))
            .Select(c => new WaitlistFreeTable(c.Id, c.Name, seats.GetValueOrDefault(c.Id))).ToList();
    }

    /// <summary>
    /// Tables whose next live booking starts within a table turn (at most <paramref name="horizonMin"/>)
    /// or started up to a turn ago without being seated: a party seated there now would collide.
    /// </summary>
    public static IReadOnlyDictionary<string, WaitlistSoonReserved> SoonReserved(IReadOnlyList<Reservation> reservations,
        int turnMin, long nowMs, int horizonMin)
    {
        var ahead = Math.Min(horizonMin, turnMin) * 60_000L;
        return reservations
            .Where(r => r.CodeId is { Length: > 0 } && r.Status is not "seated" && TimelineBooking.Editable(r))
            .Select(r => (r, Start: HallLogic.ParseIsoMillis(r.Start)))
            .Where(x => x.Start is { } s && s < nowMs + ahead && s >= nowMs - turnMin * 60_000L)
            .GroupBy(x => x.r.CodeId!)
            .ToDictionary(g => g.Key, g => g.OrderBy(x => x.Start).Select(x => new WaitlistSoonReserved(x.r.Start!, x.Start!.Value)).First());
    }

    /// <summary>The smallest known table that fits the party and has no booking soon; else the first such table of unknown size.</summary>
    public static WaitlistFreeTable? SuggestTable(IReadOnlyList<WaitlistFreeTable> free, int partySize,
        IReadOnlyDictionary<string, WaitlistSoonReserved> soon)
    {
        var open = free.Where(t => !soon.ContainsKey(t.CodeId)).ToList();
        return open.Where(t => t.Seats >= partySize).OrderBy(t => t.Seats).FirstOrDefault()
            ?? open.FirstOrDefault(t => t.Seats <= 0);
    }
}
