using Garvora.Core.Models;
using Garvora.Orders.Hall;

namespace DravaTra.Hall.Timeline;

/// <summary>What the timeline is built from: the day (<c>yyyy-MM-dd</c>, venue time), zone, tables, reservations, open bills, now (Unix ms) and the hours shown.</summary>
public sealed record ReservationTimelineInput(string Day, TimeZoneInfo Zone, IReadOnlyList<TableCode> Tables,
    IReadOnlyList<Reservation> Reservations, IReadOnlyList<OrderSummary> OpenOrders, long NowMs, int FromHour, int ToHour);

/// <summary>An hour mark: its label and its place as a fraction of the grid's width.</summary>
public sealed record TimelineHour(string Label, double At);

/// <summary>What a bar shows: a reservation or a bill seated now.</summary>
public enum TimelineBarKind { Reservation, Order }

/// <summary>
/// One bar of a table's row: its id, kind, lane, start (Unix ms), left edge and width as fractions
/// of the grid, status, whether it collides with another booking, and the reservation it shows.
/// </summary>
public sealed record TimelineBar(string Id, TimelineBarKind Kind, int Lane, long StartMs, double Left, double Width, string Status,
    bool Conflict, Reservation? Reservation);

/// <summary>A table's row (an empty <see cref="TableId"/>: bookings with no known table), with its lanes, bars and whether it is busy now.</summary>
public sealed record TimelineRow(string TableId, string Name, bool BusyNow, int Lanes, IReadOnlyList<TimelineBar> Bars);

/// <summary>The built timeline: the span shown (Unix ms), hour marks, now (a fraction; null off the span), the bookings counted and the rows.</summary>
public sealed record ReservationTimelineModel(long StartMs, long EndMs, IReadOnlyList<TimelineHour> Hours, double? Now,
    int ReservationCount, IReadOnlyList<TimelineRow> Rows);
