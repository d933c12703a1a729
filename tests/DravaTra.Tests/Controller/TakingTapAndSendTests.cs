/*
 * Tests of the controller's tap, add, send, void, park and move flows, over four catalogue items
 * that each take a different path on a tap. Controller wires the money API to the given base with
 * a fixed token, starts a new order at "loc1" and installs one category with all four items. Tests
 * that send start a CloudApiServer and check its recorded calls and stored orders, while the
 * others pass a base with no CloudApiServer behind it. Tea, Controller and LiveOrderAsync are
 * internal because TakingParkedMoveViewTests builds on them.
 */
using System.Text.Json.Nodes;
using DravaTra.Controller;
using DravaTra.Host;
using DravaTra.Money;
using DravaTra.Orders.Tracking;
using DravaTra.Scale;
using DravaTra.Taking;
using DravaTra.Stubs.CloudApi;
using Garvora.Core.Models;
using Garvora.Core.Orders;
using Garvora.Core.Staff;
using Garvora.Core.Support;
using Garvora.Orders.Hall;
using Garvora.Orders.Taking;

namespace DravaTra.Tests.Controller;

public sealed class TakingTapAndSendTests
{
    /// <summary>
    /// A plain item with no variants, slots or weighing, so a tap adds a line straight away.
    /// </summary>
    internal static readonly CdnMenuItem Tea = new() { Id = "tea", Name = "Tea", Price = 3, Status = "active" };

    /// <summary>
    /// Has a size group with default M and XL at extra price, so a tap opens the options sheet
    /// instead of adding a line.
    /// </summary>
    private static readonly CdnMenuItem Pizza = new()
    {
        Id = "pizza", Name = "Pizza", Price = 9, Status = "active",
        VariantGroups = [new CdnVariantGroup { Id = "size", Name = "Size", Variants = [
            new CdnVariant { Id = "m", Name = "M", IsDefault = true }, new CdnVariant { Id = "xl", Name = "XL", Price = 4 }] }],
    };

    /// <summary>
    /// Has one required slot whose only choice is tea at no extra, so a tap raises
    /// ComboAddRequested instead of adding a line.
    /// </summary>
    private static readonly CdnMenuItem Combo = new()
    {
        Id = "combo", Name = "Lunch", Price = 12, Status = "active",
        ComboSlots = JsonNode.Parse("""[{"id":"main","required":true,"choices":[{"itemId":"tea","delta":0}]}]""")!.AsArray(),
    };

    /// <summary>
    /// Sold by weight, so a tap raises WeighRequested instead of adding a line.
    /// </summary>
    private static readonly CdnMenuItem Cheese = new() { Id = "cheese", Name = "Cheese", Price = 20, Status = "active", SoldByWeight = true };

    internal static PosOrderController Controller(string apiBase)
    {
        // The base-URL and token delegates return constants, which makes the given base the only
        // thing that ties the controller to a server.
        var money = MoneyApi.Of(new StaffApi(new HttpClient(), _ => Task.FromResult(apiBase), _ => Task.FromResult("token")));
        var ctl = new PosOrderController(new PosControllerServices { Post = money, IsOnline = () => true, StationId = "st1" },
            new PosControllerOptions { Locale = "en" });
        ctl.StartNewOrder(locationId: "loc1");
        // The categories are set after StartNewOrder through a with-copy of the new ticket's
        // state.
        ctl.Taking.Value = ctl.Taking.Value with { Categories = [new CdnCategory { Id = "all", Name = "All", Items = [Tea, Pizza, Combo, Cheese] }] };
        return ctl;
    }

    [Fact]
    public void A_new_ticket_carries_the_session_s_location_record()
    {
        var shop = new LocationInfo { Id = "shop1", BusinessType = "retail", Currency = "EUR", S3Prefix = "p/shop1" };
        var ctl = new PosOrderController(new PosControllerServices { StationId = "st1" },
            new PosControllerOptions { Locale = "en", LocationOf = id => id == shop.Id ? shop : null });
        ctl.StartNewOrder(locationId: "shop1");
        // The new ticket takes the whole record, its currency and the "pickup" order type.
        Assert.Equal((shop, "EUR", "pickup"), (ctl.Taking.Value.Location, ctl.Taking.Value.Currency, ctl.Taking.Value.OrderType));
    }

    [Fact]
    public void A_tap_adds_a_plain_item_asks_a_combo_its_slots_weighs_a_weighed_item_and_opens_the_sheet_for_choices()
    {
        var ctl = Controller("http://127.0.0.1:9");
        CdnMenuItem? combo = null;
        PosWeighRequest? weigh = null;
        ctl.ComboAddRequested += i => combo = i;
        ctl.WeighRequested += r => weigh = r;
        // The weigh screen stays attached for the whole test and is disposed at its end.
        using var scale = ctl.AttachWeighScreen();

        ctl.OpenItemOptions(Tea);
        Assert.Equal("tea", Assert.Single(ctl.Taking.Value.Lines).ItemId);
        ctl.OpenItemOptions(Combo);
        Assert.Same(Combo, combo);
        ctl.OpenItemOptions(Cheese);
        Assert.Equal("Cheese", weigh?.Name);
        // Weighing the cheese left the options sheet closed.
        Assert.Null(ctl.Taking.Value.Editing);
        ctl.OpenItemOptions(Pizza);
        Assert.Same(Pizza, ctl.Taking.Value.Editing);
        // Still only the tea line: the combo, cheese and pizza taps added none.
        Assert.Single(ctl.Taking.Value.Lines);
    }

    [Fact]
    public void An_armed_quantity_ends_the_tapped_line_at_that_count_new_or_stacked()
    {
        var ctl = Controller("http://127.0.0.1:9");
        var arm = new Garvora.UI.Input.PosQtyArm();
        // The armed count is what the tap contributes. Arming 3 with no lines gives a new line of
        // 3; arming 2 on the stacked tea of 3 gives 5.
        foreach (var expected in new[] { 3.0, 5.0 })
        {
            arm.Arm(expected == 3 ? 3 : 2, ctl.Taking.Value.Lines);
            ctl.OpenItemOptions(Tea);                                                     // a new line, then the same line stacked
            // OnLines takes the lines after the tap (Arm took those before it) and yields the line
            // and quantity change, which the test applies the way the screen does.
            var (lineId, change) = arm.OnLines(ctl.Taking.Value.Lines)!.Value;
            ctl.ChangeLineQty(lineId, change);                                            // as the screen applies it
            Assert.Equal(expected, Assert.Single(ctl.Taking.Value.Lines).Quantity);
        }
    }

    [Fact]
    public void An_armed_size_opens_the_options_sheet_picked_over_the_default()
    {
        var ctl = Controller("http://127.0.0.1:9");
        ctl.ArmSticky([new PosStickyChoice("XL")]);
        ctl.OpenItemOptions(Pizza);
        // The sheet's preset picks "xl" for size over the default "m".
        Assert.Equal("xl", ctl.Taking.Value.EditingPreset!.Variants["size"]);
    }

    [Fact]
    public async Task Send_of_a_new_ticket_goes_to_the_kitchen_and_the_next_send_is_its_round()
    {
        await using var cloud = await CloudApiServer.StartAsync();
        var ctl = Controller(cloud.ApiBase);
        // The host's delegates are inert; only its save path is used.
        var host = new TakingHost(ctl, () => false, () => [], _ => "", (_, _) => { });
        ctl.OpenItemOptions(Tea);

        // The first save of a new ticket sends it to the kitchen, and the order is open with draft
        // mode off.
        var first = await host.SaveBillAsync(CancellationToken.None);
        Assert.Equal(BillSaveKind.SentToKitchen, first.Kind);
        var order = cloud.Orders[first.Bill!.OrderId];
        Assert.Equal("open", order["status"]!.GetValue<string>());
        Assert.False(ctl.Taking.Value.DraftMode);

        ctl.OpenItemOptions(Tea);
        // A second tea saved on the same ticket goes out as a round on the same order: a round
        // call is made, no draft call, and the order now has 2 items.
        var next = await host.SaveBillAsync(CancellationToken.None);
        Assert.Equal((BillSaveKind.SentToKitchen, first.Bill.OrderId), (next.Kind, next.Bill!.OrderId));
        Assert.Contains(cloud.Calls, c => c.Call == "POST /orders/round");
        Assert.DoesNotContain(cloud.Calls, c => c.Call == "POST /orders/draft");
        Assert.Equal(2, order["items"]!.AsArray().Count);
        Assert.All(ctl.Taking.Value.Lines, l => Assert.Equal(l.LineId, l.Id));              // sent: the saved order's line id (a guest's "unsent" reads it)
    }

    [Fact]
    public async Task A_live_order_opens_with_its_lines_locked_in_the_ticket_and_a_sent_line_is_voided_through_the_gate()
    {
        await using var cloud = await CloudApiServer.StartAsync();
        var ctl = await LiveOrderAsync(cloud);
        var line = Assert.Single(ctl.Taking.Value.Lines);
        Assert.True(line.KitchenLocked);
        Assert.Equal(line.LineId, Assert.Single(ctl.Taking.Value.SavedLines).LineId);  // the order's saved lines: staff meal, room-charge slip
        // One tea line of quantity 2 at price 3 gives a total of 6, nothing is unsent, and
        // ScheduledFor comes from the summary passed in LiveOrderAsync.
        Assert.Equal((6, 0, "2026-12-13T19:30:00Z"), (ctl.Taking.Value.Total, ctl.Taking.Value.UnsentCount, ctl.Taking.Value.ScheduledFor));
        // Adding 1 to a locked line is ignored, so it stays at 2.
        ctl.ChangeLineQty(line.LineId, 1);                                            // a line the kitchen has does not grow
        Assert.Equal(2, Assert.Single(ctl.Taking.Value.Lines).Quantity);

        // The gate approves with a reason. Taking 1 off then posts a void-lines call carrying that
        // reason, and the quantity drops from 2 to 1 asynchronously.
        ctl.VoidGate = _ => Task.FromResult<VoidVerdict?>(new VoidVerdict("guest left", null, null));
        ctl.ChangeLineQty(line.LineId, -1);
        await OrderTakingTests.WaitAsync(() => ctl.Taking.Value.Lines[0].Quantity == 1);
        Assert.Contains(cloud.Calls, c => c.Call == "POST /orders/void-lines" && c.Body.Contains("guest left"));
        ctl.RemoveLine(line.LineId);                                                  // voided whole: the screen's undo cannot bring it back
        await OrderTakingTests.WaitAsync(() => ctl.Taking.Value.Lines.Count == 0);
        // Restoring the wholly voided line puts nothing back on the ticket.
        ctl.RestoreLine(line, 0);
        Assert.Empty(ctl.Taking.Value.Lines);
    }

    [Fact]
    public async Task Parking_a_live_bill_saves_its_sent_lines_with_the_new_ones()
    {
        await using var cloud = await CloudApiServer.StartAsync();
        var ctl = await LiveOrderAsync(cloud);
        // Pizza is added unsent next to the sent tea before parking.
        ctl.AddLine(Pizza, new Dictionary<string, string>(), [], 1, false, null, false, null);
        var parked = await ctl.ParkTicketAsync(CancellationToken.None);
        // The parked bill's items keep order: the sent tea first, then the new pizza.
        Assert.Equal(["tea", "pizza"], cloud.Orders[parked.OrderId!]["items"]!.AsArray().Select(i => i!["itemId"]!.GetValue<string>()));
        ctl.StartAddItems(new OrderSummary { OrderId = parked.OrderId!, LocationId = "loc1", Status = "draft" });
        // Reopened as a draft, both lines come back as sent lines.
        await OrderTakingTests.WaitAsync(() => ctl.Taking.Value.SentLines.Count == 2);                    // reopened: the screen's "sent" block of the parked bill
    }

    [Fact]
    public void A_scanned_size_is_the_line_s_variant_even_where_the_item_has_no_default()
    {
        var ctl = Controller("http://127.0.0.1:9");
        var shirt = new CdnMenuItem
        {
            Id = "shirt", Name = "Shirt", Price = 20, Status = "active",
            VariantGroups = [new CdnVariantGroup { Id = "size", Name = "Size", Variants = [
                new CdnVariant { Id = "s", Name = "S" }, new CdnVariant { Id = "xl", Name = "XL" }] }],
        };
        // Both lines take the scanned "xl" variant, even though the shirt's size group has no
        // default.
        Assert.NotNull(ctl.AddLine(shirt, new Dictionary<string, string>(), [], 1, false, null, false, new ScanSku("xl", null, 24)));
        Assert.NotNull(ctl.AddLine(Pizza, new Dictionary<string, string>(), [], 1, false, null, false, new ScanSku("xl", null, 13)));
        // Each line stores the variant id and its name XL as its first option name.
        Assert.Equal([("xl", "XL"), ("xl", "XL")], ctl.Taking.Value.Lines.Select(l => (l.VariantId, l.OptionNames![0])));
    }

    [Fact]
    public async Task Moving_lines_asks_a_manager_when_the_person_may_not_void_and_a_new_ticket_says_why_it_cannot()
    {
        await using var cloud = await CloudApiServer.StartAsync();
        var flashes = new List<string>();
        var ctl = Controller(cloud.ApiBase);
        var move = TakingMoveLines.For(ctl, MoveLinesTexts.From(PosText.En), () => "no access", flashes.Add, _ => { });
        // With nothing saved yet, OpenAsync flashes why lines cannot move.
        await move.OpenAsync();
        Assert.Equal(["Lines move from a saved bill: send the ticket first."], flashes);

        ctl = await LiveOrderAsync(cloud);
        move = TakingMoveLines.For(ctl, MoveLinesTexts.From(PosText.En), () => "no access", flashes.Add, _ => { });
        // The person may not void, so a move needs an approval from MoveApproval.
        ctl.VoidPermissions = () => new RolePermissions { CanVoid = false };
        ReceiptApproval? answer = null;
        // The closure reads answer on each call, so setting answer later changes what the next
        // confirm gets.
        ctl.MoveApproval = _ => Task.FromResult(answer);
        await move.OpenAsync();
        var pick = new LineMoveRef(ctl.Taking.Value.Lines[0].LineId, 1);
        // The approval is null, so no move-lines call is made.
        await move.ConfirmAsync([pick], new MoveTarget.Table("t2", "Table 2"), CancellationToken.None);
        Assert.DoesNotContain(cloud.Calls, c => c.Call == "POST /orders/move-lines");
        answer = new ReceiptApproval { BySub = "boss" };
        await move.ConfirmAsync([pick], new MoveTarget.Table("t2", "Table 2"), CancellationToken.None);
        // With an approval from "boss", the move-lines call is made and carries that approver.
        Assert.Contains(cloud.Calls, c => c.Call == "POST /orders/move-lines" && c.Body.Contains("boss"));
    }

    [Fact]
    public void A_new_ticket_at_another_location_gets_that_location_s_tables()
    {
        var ctl = Controller("http://127.0.0.1:9");
        ctl.SetTableCodes([new TableCode("t1", "Table 1", "loc1", false, "", 0), new TableCode("t9", "Terrace", "loc2", false, "", 0)]);
        // Starting a ticket at "loc2" keeps only that location's tables, so "t9" is the single
        // one.
        ctl.StartNewOrder(locationId: "loc2");
        Assert.Equal("t9", Assert.Single(ctl.Taking.Value.AvailableTables).Id);
    }

    /// <summary>Two teas sent to the kitchen, then the order opened again on a fresh ticket.</summary>
    internal static async Task<PosOrderController> LiveOrderAsync(CloudApiServer cloud)
    {
        var ctl = Controller(cloud.ApiBase);
        // Two teas go on one line, so the live order holds a single line of quantity 2.
        ctl.AddLine(Tea, new Dictionary<string, string>(), [], 2, false, null, false, null);
        var sent = await ctl.SubmitTicketAsync(CancellationToken.None);
        // A fresh ticket is started so that StartAddItems opens the sent order on a clean ticket.
        ctl.StartNewOrder();
        ctl.StartAddItems(new OrderSummary { OrderId = sent.OrderId!, LocationId = "loc1", Status = "open", ScheduledFor = "2026-12-13T19:30:00Z" });
        // The order's lines load in the background, so the helper waits for the one line before
        // returning.
        await OrderTakingTests.WaitAsync(() => ctl.Taking.Value.Lines.Count == 1);
        return ctl;
    }
}
