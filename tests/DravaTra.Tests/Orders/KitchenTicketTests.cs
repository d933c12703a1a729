/*
 * Checks the kitchen paper building blocks. It turns canonical order items into ticket lines and
 * routes lines to stations, including stations switched off by schedule. It also builds addition
 * and void tickets, checks `JsMap` key order and three-place rounding, and confirms the print
 * ledger survives a JSON round trip. `Lines()` is the shared five-line fixture, and tests index it
 * in input order.
 */
using Garvora.Orders.KitchenPaper;

namespace DravaTra.Tests.Orders;

public class KitchenTicketTests
{
    private static readonly KitchenStation Hot = new("hot", "Hot", ["mains"]);
    private static readonly KitchenStation Bar = new("bar", "Bar", ["drinks"]);

    /// <summary>
    /// The fixture holds a steak, a sauce that is its child, a cola for the bar, a cancelled soup,
    /// and a held bread with no line id and quantity 0.
    /// </summary>
    private static List<KitchenTicketLine> Lines() =>
        KitchenCanonLines.From(
        [
            new KitchenCanonItem { LineId = "l1", ItemName = "Steak", Quantity = 1, CategoryId = "mains", OptionNames = ["medium"] },
            new KitchenCanonItem { LineId = "l2", ParentLineId = "l1", ItemName = "Pepper sauce", Quantity = 1, CategoryId = "sauces" },
            new KitchenCanonItem { LineId = "l3", ItemName = "Cola", Quantity = 2, CategoryId = "drinks" },
            new KitchenCanonItem { LineId = "l4", ItemName = "Soup", Quantity = 1, CategoryId = "mains", WorkflowStatus = "cancelled" },
            new KitchenCanonItem { ItemName = "Bread", Quantity = 0, CategoryId = "mains", Held = true },
        ], "en");

    [Fact]
    public void CanonLines_VoidsHeldAndUnstableIds()
    {
        var lines = Lines();
        Assert.True(lines[3].Cancelled);
        // The held bread with no id becomes a no-print line flagged as having an unstable id, with
        // its quantity of 0 read as 1.
        Assert.True(lines[4] is { NoPrint: true, UnstableId: true, Qty: 1 });
        Assert.Equal(["medium"], lines[0].Options!);
    }

    [Fact]
    public void Routing_ChildFollowsParent_OffStationGoesToStandIn()
    {
        var lines = Lines();
        var none = KitchenStations.Activity([Hot, Bar], [], "loc", DateTime.Now);
        // With no station sets, nothing is off. Hot takes its mains, the sauce that follows its
        // parent steak despite category "sauces", the cancelled soup, and the bread under an id
        // built from index 4 and its name. The cola goes to Bar.
        Assert.Equal(["l1", "l2", "l4", "~4:Bread"], KitchenStations.PrintLines(Hot, [Hot, Bar], none, lines).Select(l => l.LineId));

        // A set that maps station "bar" to "hot", so Bar counts as off and its lines move to Hot.
        var set = new KitchenStations.StationSet("night", null, true, ["hot"], [], new Dictionary<string, string> { ["bar"] = "hot" });
        var night = KitchenStations.Activity([Hot, Bar], [set], "loc", DateTime.Now);
        Assert.Equal("hot", night.Off["bar"]);
        // Bar, being off, prints nothing, and its Cola appears on Hot's ticket instead.
        Assert.Empty(KitchenStations.PrintLines(Bar, [Hot, Bar], night, lines));
        Assert.Contains(KitchenStations.PrintLines(Hot, [Hot, Bar], night, lines), l => l.LineId == "l3");
    }

    [Fact]
    public void Settings_ScheduleAndPrinterAssignment()
    {
        var s = KitchenStations.ParseSettings("""
            {"stations":[{"id":"hot","name":"Hot","categoryIds":["mains"]},{"id":"bar","name":"Bar"}],
             "stationPrinters":[{"stationId":"hot","deviceId":"p1","untilMs":1000},{"stationId":"hot","deviceId":"p2"}],
             "stationSets":[{"id":"late","stationIds":["bar"],"schedule":[{"from":"22:00","to":"02:00"}]}]}
            """);
        // `untilMs` 1000 keeps p1 for times up to 999. At 1000 the assignment ends and the
        // open-ended p2 applies.
        Assert.Equal("p1", KitchenStations.PosPrinter(s.StationPrinters, "hot", "loc", 999)!.DeviceId);
        Assert.Equal("p2", KitchenStations.PosPrinter(s.StationPrinters, "hot", "loc", 1000)!.DeviceId);
        // At 01:00 the "late" window 22:00–02:00, which crosses midnight, is active. It holds only
        // bar, so hot counts as off. At noon no set is active and nothing is off.
        Assert.True(KitchenStations.Activity(s.Stations, s.StationSets, "loc", new DateTime(2026, 1, 2, 1, 0, 0)).Off.ContainsKey("hot"));
        Assert.Empty(KitchenStations.Activity(s.Stations, s.StationSets, "loc", new DateTime(2026, 1, 2, 12, 0, 0)).Off);
    }

    [Fact]
    public void Ticket_AdditionVoidsAndAlsoInOrder()
    {
        var lines = Lines();
        // The other stations' lines as Bar sees them: the steak appears indented, and the
        // cancelled soup is left out.
        var also = KitchenTicket.AlsoInOrderLines(lines.Select(l => new KitchenTicket.AlsoSource(l.Name, l.Qty, l.CategoryId, l.Cancelled)), Bar, [Hot, Bar]);
        var doc = KitchenTicket.Build(new KitchenTicketData
        {
            OrderNumber = "42", StationName = "Bar", BatchNo = 2, Lines = [lines[2]], Voids = [lines[3]], AlsoInOrder = also,
        });
        var text = doc.Rows.Select(r => r.Text).ToList();
        // Batch 2 is marked as an addition, and the void prints with a negative quantity.
        Assert.Contains("ADDITION", text);
        Assert.Contains("2 × Cola", text);
        Assert.Contains("-1 × Soup", text);
        Assert.Contains("  1 × Steak", text);
        Assert.DoesNotContain("  1 × Soup", text);
        // Only a cancelled line and a no-print line leave nothing to reprint, so no document is
        // built.
        Assert.Null(KitchenTicket.BuildReprint(new KitchenTicketData(), [lines[3], lines[4]]));
    }

    [Fact]
    public void JsMap_IndexKeysFirstThenInsertionOrder()
    {
        // Keys are ordered as in a JavaScript object. Integer-like keys ("2", "10") come first in
        // numeric order, then the rest in insertion order, and a removed key drops out.
        JsMap<KitchenLedgerLine> m = [];
        m["b"] = new(1, "B", false);
        m["10"] = new(1, "ten", false);
        m["a"] = new(1, "A", false);
        m["2"] = new(1, "two", false);
        m.Remove("a");
        Assert.Equal(["2", "10", "b"], m.Select(kv => kv.Key));
        // 0.1 + 0.2 is 0.30000000000000004 in double arithmetic, and rounding to three places
        // gives 0.3.
        Assert.Equal(0.3, KitchenJs.Round3(0.1 + 0.2));
    }

    [Fact]
    public void Ledger_SurvivesRestart_DropsOldEntries()
    {
        var ledger = new KitchenPrintLedger();
        JsMap<KitchenLedgerLine> lines = [];
        lines["l1"] = new(1.5, "Steak", true);
        ledger.Set("o1", "hot", new KitchenLedgerEntry(1_000, lines, 2));
        ledger.Set("o0", "hot", new KitchenLedgerEntry(0, [], 1));
        // Reading back at `KeepMs + 500` drops the entry stamped 0, which is older than `KeepMs`.
        // The entry stamped 1000 is `KeepMs − 500` old and keeps its line intact.
        var back = KitchenPrintLedger.FromJson(ledger.ToJson(), KitchenPrintLedger.KeepMs + 500);
        Assert.Equal(new KitchenLedgerLine(1.5, "Steak", true), back.Get("o1", "hot")!.L["l1"]);
        Assert.Null(back.Get("o0", "hot"));
    }
}
