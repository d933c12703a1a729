using System.Globalization;
using Garvora.Core.Models;
using Garvora.Orders.Hall;

namespace DravaTra.Hall.Timeline;

/// <summary>
/// Builds the table timeline of a venue day: one row per table with reservations and seated bills
/// as bars on lanes (bars that overlap go to separate lanes, overlapping bookings are conflicts),
/// and converts between venue wall-clock times and Unix ms.
/// </summary>
public static class ReservationTimeline
{
    private const long Minute = 60_000, Quarter = 15 * Minute;

    /// <summary>The venue's time zone (the location's IANA zone), else this computer's.</summary>
    public static TimeZoneInfo ZoneOf(LocationInfo? location) =>
        location?.PointRules?.Timezone is { Length: > 0 } id && TimeZoneInfo.TryFindSystemTimeZoneById(id, out var zone) ? zone : TimeZoneInfo.Local;

    /// <summary>The venue day (<c>yyyy-MM-dd</c>) at <paramref name="nowMs"/>.</summary>
    public static string Today(long nowMs, TimeZoneInfo zone) =>
        TimeZoneInfo.ConvertTime(DateTimeOffset.FromUnixTimeMilliseconds(nowMs), zone).ToString("yyyy-MM-dd", CultureInfo.InvariantCulture);

    public static string ShiftDay(string day, int days) =>
        ParseDay(day).AddDays(days).ToString("yyyy-MM-dd", CultureInfo.InvariantCulture);

    /// <summary>Venue wall-clock time as Unix ms ("HH:mm").</summary>
    public static string Clock(long ms, TimeZoneInfo zone) =>
        TimeZoneInfo.ConvertTime(DateTimeOffset.FromUnixTimeMilliseconds(ms), zone).ToString("HH:mm", CultureInfo.InvariantCulture);

    /// <summary>The moment <paramref name="hour"/>:<paramref name="minute"/> on the venue day (hour 24 is the next midnight); a time the clocks skip counts an hour later.</summary>
    public static long VenueLocalToUtc(string day, int hour, int minute, TimeZoneInfo zone)
    {
        var local = DateTime.SpecifyKind(ParseDay(day).AddHours(hour).AddMinutes(minute), DateTimeKind.Unspecified);
        if (zone.IsInvalidTime(local)) local = local.AddHours(1);
        return new DateTimeOffset(TimeZoneInfo.ConvertTimeToUtc(local, zone)).ToUnixTimeMilliseconds();
    }

    /// <summary>The tables of the grid, each once, in list order.</summary>
    public static IReadOnlyList<TableCode> TablesOf(IReadOnlyList<TableCode> codes) => codes.DistinctBy(c => c.Id).ToList();

    /// <summary>Open bills of the location that sit at a table.</summary>
    public static IReadOnlyList<OrderSummary> OpenOrdersOf(IReadOnlyList<OrderSummary> orders, string? locationId) =>
        orders.Where(o => o.LocationId == locationId && HallLogic.IsOpenOrderStatus(o.Status) && !string.IsNullOrEmpty(o.QrCode)).ToList();

    public static ReservationTimelineModel Build(ReservationTimelineInput input)
    {
        var start = VenueLocalToUtc(input.Day, input.FromHour, 0, input.Zone);
        var end = VenueLocalToUtc(input.Day, input.ToHour, 0, input.Zone);
        double span = Math.Max(1, end - start);
        var hours = Enumerable.Range(input.FromHour, input.ToHour - input.FromHour + 1)
            .Select(h => new TimelineHour((h % 24).ToString("00", CultureInfo.InvariantCulture) + ":00",
                (VenueLocalToUtc(input.Day, h, 0, input.Zone) - start) / span)).ToList();
        var bookings = input.Reservations
            .Where(r => r.Status is not ("cancelled" or "canceled" or "no_show") && TimelineBooking.Window(r) is { } w && w.Start < end && w.End > start)
            .ToList();
        var known = input.Tables.Select(t => t.Id).ToHashSet();
        var rows = input.Tables.Select(t => Row(t.Id, t.Name,
                bookings.Where(r => r.CodeId == t.Id).ToList(), input.OpenOrders.Where(o => o.QrCode == t.Id).ToList(), start, end, input.NowMs))
            .ToList();
        var loose = bookings.Where(r => string.IsNullOrEmpty(r.CodeId) || !known.Contains(r.CodeId)).ToList();
        if (loose.Count > 0) rows.Add(Row("", "", loose, [], start, end, input.NowMs));
        double? now = input.NowMs >= start && input.NowMs <= end ? (input.NowMs - start) / span : null;
        return new ReservationTimelineModel(start, end, hours, now, bookings.Count, rows);
    }

    private static TimelineRow Row(string tableId, string name, IReadOnlyList<Reservation> bookings, IReadOnlyList<OrderSummary> orders,
        long start, long end, long now)
    {
        double span = Math.Max(1, end - start);
        var items = bookings.Select(r => (Id: r.Id, Kind: TimelineBarKind.Reservation, Window: TimelineBooking.Window(r)!.Value, Status: r.Status ?? "", Res: (Reservation?)r))
            .Concat(orders.Select(o =>
            {
                var s = HallLogic.ParseIsoMillis(o.SessionStart ?? o.CreatedAt) ?? now;
                return (Id: "order-" + o.OrderId, Kind: TimelineBarKind.Order, Window: (Start: s, End: Math.Max(now, s + Quarter)), Status: o.Status ?? "", Res: (Reservation?)null);
            }))
            .Where(i => i.Window.Start < end && i.Window.End > start)
            .OrderBy(i => i.Window.Start).ThenBy(i => i.Id, StringComparer.Ordinal).ToList();
        var laneEnds = new List<long>();
        var bars = new List<TimelineBar>();
        foreach (var i in items)
        {
            var lane = laneEnds.FindIndex(e => e <= i.Window.Start);
            if (lane < 0) { lane = laneEnds.Count; laneEnds.Add(0); }
            laneEnds[lane] = i.Window.End;
            var conflict = i.Kind == TimelineBarKind.Reservation && items.Any(o => o.Id != i.Id && o.Kind == TimelineBarKind.Reservation
                && TimelineBooking.Overlap(i.Window.Start, i.Window.End, o.Window.Start, o.Window.End));
            var left = Math.Max(i.Window.Start, start);
            bars.Add(new TimelineBar(i.Id, i.Kind, lane, i.Window.Start, (left - start) / span, (Math.Min(i.Window.End, end) - left) / span,
                i.Status, tableId.Length > 0 && conflict, i.Res));
        }
        var busy = orders.Count > 0 || bookings.Any(r => r.Status == "seated");
        return new TimelineRow(tableId, name, busy, Math.Max(1, laneEnds.Count), bars);
    }

    /// <summary>Where a new booking starts by default: the next quarter hour while today is shown, else mid-span on the hour.</summary>
    public static long DefaultSlot(ReservationTimelineModel model, long nowMs) =>
        model.Now is not null
            ? Math.Min((nowMs + Quarter - 1) / Quarter * Quarter, model.EndMs - Quarter)
            : model.StartMs + (model.EndMs - model.StartMs) / 2 / (60 * Minute) * (60 * Minute);

    /// <summary>The start a tap at fraction <paramref name="at"/> of the grid picks: the quarter hour under it.</summary>
    public static long SlotStart(ReservationTimelineModel model, double at)
    {
        var ms = model.StartMs + (long)(Math.Clamp(at, 0, 1) * (model.EndMs - model.StartMs));
        return Math.Clamp(model.StartMs + (ms - model.StartMs) / Quarter * Quarter, model.StartMs, model.EndMs - Quarter);
    }

    private static DateTime ParseDay(string day) => DateTime.ParseExact(day, "yyyy-MM-dd", CultureInfo.InvariantCulture);
}
