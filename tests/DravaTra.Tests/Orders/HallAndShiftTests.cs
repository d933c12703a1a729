/*
 * Tests for table taps on the floor, the list of stale open bills for a location, and the shift
 * clock's time zone lookup.
 */
using Garvora.Core.Models;
using Garvora.Orders.Hall;
using Garvora.Orders.Shift;
using Garvora.Orders.State;

namespace DravaTra.Tests.Orders;

public class HallAndShiftTests
{
    /// <summary>
    /// Table t5 named "5" at location "loc".
    /// </summary>
    private static readonly TableCode T5 = new("t5", "5", "loc", false, "percentage", 0);

    [Fact]
    public void TableTap_BusyOpensBillOnlyOnEmptyTicket()
    {
        var bill = new OrderSummary { OrderId = "o1", LocationId = "loc" };
        // A table with a bill and an empty ticket (0 lines) yields Busy.
        Assert.Equal(PosTablePickKind.Busy, PosTableFloor.Tap(T5, bill, 0, false).Kind);
        // With 2 lines already on the ticket, or with no bill (next line), the tap picks the
        // table.
        Assert.Equal(PosTablePickKind.Table, PosTableFloor.Tap(T5, bill, 2, false).Kind);
        Assert.Equal(PosTablePickKind.Table, PosTableFloor.Tap(T5, null, 0, false).Kind);
        var two = new PosTableFloorSpot("e1", T5, new TableFloorView(TableFloorStatus.Ordered, []), [bill, bill], bill, "2", false);
        // A spot holding two bills gives no single order to open.
        Assert.Null(PosTableFloor.TapOrders(two));
    }

    [Fact]
    public void StaleBills_OpenUnpaidAtLocationOldestFirst_HiddenPerSet()
    {
        long now = DateTimeOffset.Parse("2026-01-01T12:00:00Z").ToUnixTimeMilliseconds();
        OrderSummary Bill(string id, string created, string? status = null, string loc = "loc") =>
            new() { OrderId = id, LocationId = loc, CreatedAt = created, Status = status, OrderNumber = 7 };
        // At 12:00 with a 4-hour threshold: a is 6 h old and b 11 h, both kept. c is only 1 h old.
        // d is completed and e is at another location. cur is excluded as the current bill. The
        // rest are sorted oldest first.
        var bills = PosStaleBills.ForLocation(
        [
            Bill("a", "2026-01-01T06:00:00Z"), Bill("b", "2026-01-01T01:00:00Z"), Bill("c", "2026-01-01T11:00:00Z"),
            Bill("d", "2026-01-01T00:00:00Z", "completed"), Bill("e", "2026-01-01T00:00:00Z", loc: "other"),
            Bill("cur", "2026-01-01T00:00:00Z"),
        ], "loc", 4, now, "cur");
        Assert.Equal([("b", 11), ("a", 6)], bills.Select(b => (b.Order.OrderId, b.Hours)));
        // The key doesn't depend on id order: a key for [a, b] hides the set [b, a], but a key for
        // [a] alone does not.
        Assert.True(PosStaleBills.Hidden(PosStaleBills.Key(["a", "b"]), ["b", "a"]));
        Assert.False(PosStaleBills.Hidden(PosStaleBills.Key(["a"]), ["b", "a"]));
    }

    [Fact]
    public void ShiftClock_UsesLocationZoneWithFallback()
    {
        var at = DateTimeOffset.Parse("2026-06-01T06:30:00Z");
        // Moscow is UTC+3, giving 09:30. An unknown zone id falls back to the given UTC zone.
        Assert.Equal("09:30", ShiftLogic.ClockTime(at, ShiftLogic.ZoneOf("Europe/Moscow", TimeZoneInfo.Utc)));
        Assert.Equal("06:30", ShiftLogic.ClockTime(at, ShiftLogic.ZoneOf("Nowhere/City", TimeZoneInfo.Utc)));
    }
}
