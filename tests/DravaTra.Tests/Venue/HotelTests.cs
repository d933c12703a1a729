/*
 * Covers the hotel rules for room charges, folio settlement, meal packages and card holds, mostly
 * as static calls on parsed JSON or PosFolio records. The Folio helper builds a folio with one
 * charge line, and tests vary its other fields with with-expressions. Only the card-hold test does
 * I/O. It runs a bridge on a local port, a terminal client aimed at that port and a file journal
 * in a fresh temp directory, so placing, journaling, recovering and releasing a hold all go
 * through real calls.
 */
using System.Text.Json.Nodes;
using DravaTra.Card;
using DravaTra.Hotel;
using DravaTra.Service.Parcels;
using DravaTra.Stubs.Bridge;
using Garvora.Core.Models;
using Garvora.Core.Signal;
using Garvora.Orders.Taking;

namespace DravaTra.Tests.Venue;

public sealed class HotelTests
{
    /// <summary>
    /// Builds a folio whose balance comes from one charge line on order-a, labelled "Guest " plus
    /// the id.
    /// </summary>
    private static PosFolio Folio(string id, string? room, double charged, double? limit = null, bool noPost = false) => new()
    {
        Id = id, RoomId = room, Label = "Guest " + id, Charges = [new PosFolioLine("order-a", charged)], ChargeLimit = limit, NoPost = noPost,
    };

    [Fact]
    public void A_room_charge_reads_the_open_folios_and_stops_at_the_folio_limits()
    {
        var file = JsonNode.Parse("""
            {"folios":[{"id":"f1","locationId":"loc-1","roomId":"r10","chargeLimit":100,"charges":[{"id":"order-a","amount":80}]},
             {"id":"f2","locationId":"loc-1","roomId":"r2","noPost":true},{"id":"f3","locationId":"loc-1","status":"closed"}]}
            """);
        // f3 is closed, so only f1 and f2 are expected as open, with open[0] being f1 and open[1]
        // being f2.
        var open = PosFoliosFile.OpenAt(file, "loc-1");
        var names = new Dictionary<string, string> { ["r10"] = "Room 10", ["r2"] = "Room 2" };
        // Room ids are shown by name through this dictionary lookup.
        string Name(string id) => RoomCharge.RoomName(names, id);

        // An empty query lists both open folios, and the expected order puts f2 before f1, the
        // reverse of file order; the query "10" matches only Room 10.
        Assert.Equal(["f2", "f1"], RoomCharge.Folios(open, Name, "").Select(f => f.Id));
        Assert.Equal(["f1"], RoomCharge.Folios(open, Name, "10").Select(f => f.Id));
        // f1 has a limit of 100 with 80 charged, leaving 20, so a 30 charge is blocked as
        // charge_limit.
        var row = RoomCharge.Row(open[0], 30, Name);
        Assert.Equal(("Room 10", 80d, "charge_limit", (double?)20), (row.RoomName, row.Balance, row.Blocked, row.LimitLeft));
        // A 20 charge uses the remaining limit exactly and is not blocked.
        Assert.Null(RoomCharge.Row(open[0], 20, Name).Blocked);
        // A no-post folio blocks even a charge of 1.
        Assert.Equal("no_post", open[1].ChargeBlock(1));

        var rejected = open[0] with { Rejections = [new("2024-05-01T10:00:00.000Z", "old"), new("2024-05-01T12:00:01.000Z", "room closed")] };
        // The attempt is one second before the later rejection, so that rejection is returned and
        // the older one two hours before the attempt is not.
        Assert.Equal("room closed", RoomCharge.ChargeRejection(rejected, RoomCharge.AttemptAt(new DateTimeOffset(2024, 5, 1, 12, 0, 0, TimeSpan.Zero))));
    }

    [Fact]
    public void Settling_a_folio_pays_only_while_the_guest_stays_and_checks_the_cash()
    {
        var stay = Folio("f1", "r1", 60) with { OpenedAt = "2024-05-01" };
        var newer = Folio("f2", "r1", 0) with { OpenedAt = "2024-05-03" };
        // The folio is the only one on r1 and r1 is occupied, so the stay counts as active.
        Assert.Equal(FolioStay.Active, FolioSettle.StayGate(stay, [stay], new HashSet<string> { "r1" }));
        // A later-opened folio on the same room turns the earlier stay into a departure, as does
        // an empty occupancy set on the next line.
        Assert.Equal(FolioStay.Departure, FolioSettle.StayGate(stay, [stay, newer], new HashSet<string> { "r1" }));
        Assert.Equal(FolioStay.Departure, FolioSettle.StayGate(stay, [stay], new HashSet<string>()));
        // With no occupancy data, null, the stay is Unknown rather than a departure.
        Assert.Equal(FolioStay.Unknown, FolioSettle.StayGate(stay, [stay], null));
        // A folio without a room gives ClosedFolio whatever the occupancy.
        Assert.Equal(FolioStay.ClosedFolio, FolioSettle.StayGate(Folio("tab", null, 5), [], null));
        // Only r1 is flagged occupied; r2 has only a free status and is left out.
        Assert.Equal(["r1"], FolioSettle.Occupants(JsonNode.Parse("""{"rooms":{"r1":{"occupied":true},"r2":{"status":"free"}}}"""), "loc-1"));

        // Cash tendered as "59,99", with a comma decimal, is below the 60 balance, so settlement
        // is blocked.
        Assert.True(FolioSettle.Blocked(false, false, 60, "cash", "59,99", false, null));
        Assert.True(FolioSettle.Blocked(false, true, 0, "cash", "", false, null));
        // With a split, a cash part equal to the whole 60 balance is expected to block.
        Assert.True(FolioSettle.Blocked(false, false, 60, "cash", "", true, "60"));
        // The quick-cash amounts are the exact balance followed by 100, 200 and 500.
        Assert.Equal([60d, 100, 200, 500], FolioSettle.QuickCash(60));
        var cash = FolioSettle.Plan(stay, FolioStay.Departure, "cash", "100", false, null);
        // The departure plan settles: 60 becomes 6000 minor units, and 100 in cash gives 40 in
        // change.
        Assert.Equal(("settle", false, 6000L, 40d), (cash.Op, cash.PayOnly, cash.BalanceMinor, cash.Change));
        var split = FolioSettle.Plan(stay, FolioStay.Active, "cash", null, true, "15.5");
        // The active stay gives a pay plan: 15.5 in cash is 1550 minor units, and the card covers
        // the remaining 6000 - 1550 = 4450.
        Assert.Equal(("pay", new FolioSettlePlan.Tender("cash", 1550), new FolioSettlePlan.Tender("card", 4450)), (split.Op, split.Tenders[0], split.Tenders[1]));
    }

    [Fact]
    public void A_meal_package_covers_its_lines_by_the_hour_within_the_covers_left()
    {
        var packages = MealPackage.Parse(JsonNode.Parse("""{"day":"2024-05-01","guests":[{"folioId":"f1","meals":[{"meal":"breakfast","limit":2,"used":1},{"meal":"dinner","limit":0}]},{"folioId":"f2","meals":[]}]}"""))!;
        // f2 has no meals and is expected to be dropped, leaving only f1.
        var pkg = Assert.Single(packages.ByFolio).Value;
        Assert.Equal("breakfast", MealPackage.DefaultSlot(pkg, 8, null)!.Meal);
        Assert.Equal("dinner", MealPackage.DefaultSlot(pkg, 18, null)!.Meal);
        var today = new MealStamp(DateTime.Now.ToString("yyyy-MM-dd"), new Dictionary<string, int> { ["breakfast"] = 1 });
        // Breakfast has a limit of 2 with 1 used in the file, and today's stamp adds 1 more, so 0
        // covers are left.
        Assert.Equal(0, MealPackage.SlotLeft(pkg.Meals[0], today));
        // Dinner has a limit of 0, and SlotLeft is expected to return null for it instead of a
        // number.
        Assert.Null(MealPackage.SlotLeft(pkg.Meals[1], today));
        Assert.Equal(1, MealPackage.DefaultCovers(1, 3));

        TicketLine[] ticket = [new() { LineId = "l1", Name = "Omelette", Quantity = 1, ItemPrice = 9 }, new() { LineId = "l2", Name = "Wine", Quantity = 2, ItemPrice = 7 }];
        var lines = MealPackage.LinesOf(ticket, l => l.Name != "Wine");
        Assert.Equal(["l1"], MealPackage.EligibleLines(lines).Select(l => l.LineId));
        // The ticket totals 9 + 2 * 7 = 23; only the omelette is eligible, so selecting both lines
        // still leaves the wine's 14 to pay.
        Assert.Equal(14, MealPackage.Rest(23, lines, new HashSet<string> { "l1", "l2" }));
    }

    [Fact]
    public async Task A_card_hold_is_journaled_resumed_after_a_lost_answer_and_released_on_the_terminal()
    {
        using var bridge = new BridgeStandIn("loc-1");
        var terminal = new StandInTerminal(bridge.Port);
        // A unique temp directory per run keeps journal files from other runs apart.
        var journal = new FileJournalStorage(Path.Combine(Path.GetTempPath(), "holds-" + Guid.NewGuid().ToString("N")));
        // "150,5" becomes 15050 minor units, and the creation time 30 hours back makes the hold
        // stale further down.
        var pending = new PendingHold(BarPreauth.NewHoldOpId("f1"), "f1", BarPreauth.HoldAmountMinor("150,5"), "EUR",
            BarPreauth.IsoNow(DateTimeOffset.UtcNow.AddHours(-30)), null, "Ingenico");
        // The bridge drops its next answer, yet placement is still expected to end as Held.
        bridge.LoseNext = 1;

        var held = Assert.IsType<PlaceHoldResult.Held>(await BarPreauth.PlaceHoldAsync(terminal, pending, journal, "loc-1", "op-1")).Hold;
        Assert.Equal((15050L, "Visa •• 1111"), (held.AmountMinor, BarPreauth.CardLabel(held)));
        // The pending record remains in the journal after success until ClearPendingHold removes
        // it.
        Assert.Equal(pending, BarPreauth.ReadPendingHold(journal, "loc-1"));
        BarPreauth.ClearPendingHold(journal, "loc-1", pending.OpId);
        Assert.Null(BarPreauth.ReadPendingHold(journal, "loc-1"));

        var folio = Folio("f1", "r1", 10) with { Holds = BarPreauth.UpsertHold([], held) };
        Assert.Same(held, BarPreauth.ActiveTerminalHold(folio));
        Assert.True(BarPreauth.HoldIsStale(held, DateTimeOffset.UtcNow));
        var (ok, _, _) = await BarPreauth.ReleaseHoldAsync(terminal, held, null);
        Assert.True(ok);
        // The void is expected to reach the bridge under the pending operation id.
        Assert.Equal([pending.OpId], bridge.Voided);
        // Once its status is voided, the upserted hold no longer counts as the active terminal
        // hold.
        Assert.Null(BarPreauth.ActiveTerminalHold(folio with { Holds = BarPreauth.UpsertHold(folio.HoldList, held with { Status = "voided" }) }));
    }
}
