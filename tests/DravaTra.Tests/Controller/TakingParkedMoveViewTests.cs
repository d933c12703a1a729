/*
 * Tests of the order controller for a parked (draft) bill reopened on the ticket, each run against
 * its own CloudApiServer. Sending it makes it an open order and signals the kitchen once with
 * every line, and a room charge also opens it. The class also covers moving lines, the menu tile's
 * minus, and a ticket at another location that shows the kept view settings before the fetched
 * ones. Most tests get their starting state from ReopenedParkedBillAsync or
 * TakingTapAndSendTests.LiveOrderAsync, so they rely on that class's Tea item and Controller
 * set-up.
 */
using System.Text.Json.Nodes;
using DravaTra.Catalog;
using DravaTra.Controller;
using DravaTra.Host;
using DravaTra.Stubs.CloudApi;
using DravaTra.Taking;
using Garvora.Core.Models;
using Garvora.Core.Signal;
using Garvora.Core.Support;
using Garvora.Orders.Hall;
using Garvora.Sync.SettingsSync;

namespace DravaTra.Tests.Controller;

public sealed class TakingParkedMoveViewTests
{
    [Fact]
    public async Task Send_on_a_parked_bill_makes_it_a_live_order_and_its_lines_go_to_the_kitchen()
    {
        await using var cloud = await CloudApiServer.StartAsync();
        var (ctl, parked) = await ReopenedParkedBillAsync(cloud);
        var signals = new List<SignalCommand>();
        // Subscribing before the send means only signals raised by this send are collected.
        ctl.KitchenSignal += (c, _) => signals.Add(c);
        // The reopened bill already holds one saved tea, so this second tea makes two items after
        // the send. That is why the order holds 2 items, the ticket 2 sent lines and 0 unsent.
        ctl.OpenItemOptions(TakingTapAndSendTests.Tea);

        // The send reuses the parked bill's order id instead of creating a new order.
        Assert.Equal(parked, (await ctl.SubmitTicketAsync(CancellationToken.None)).OrderId);       // the ticket's Send on a parked bill
        var order = cloud.Orders[parked];
        Assert.Equal(("open", 2), (order["status"]!.GetValue<string>(), order["items"]!.AsArray().Count));
        Assert.Equal((false, 2, 0), (ctl.Taking.Value.DraftMode, ctl.Taking.Value.SentLines.Count, ctl.Taking.Value.UnsentCount));
        // Exactly one signal with action "create" and both items: the whole bill goes to the
        // kitchen as its first round, not just the new line.
        var kitchen = Assert.Single(signals);
        Assert.Equal("create", Assert.IsType<SignalTarget.Order>(kitchen.Target).Action);
        Assert.Equal(2, kitchen.Payload["items"]!.AsArray().Count);
    }

    [Fact]
    public async Task A_parked_bill_opened_again_can_be_sent_with_no_new_lines()
    {
        await using var cloud = await CloudApiServer.StartAsync();
        var (ctl, _) = await ReopenedParkedBillAsync(cloud);

        // No line is added, yet CanSubmit holds, because sending is what turns the parked bill
        // into a live order.
        Assert.True(TakingScreen.CanSubmit(ctl.Taking.Value));                                 // the ticket's Send stands
    }

    [Fact]
    public async Task A_parked_bill_charged_to_a_room_is_made_a_live_order_first()
    {
        await using var cloud = await CloudApiServer.StartAsync();
        var (ctl, parked) = await ReopenedParkedBillAsync(cloud);

        // Charging to folio "f1" first turns the draft into an open order, and the single recorded
        // payment names the parked order's id.
        Assert.True((await ctl.ChargeToFolioAsync("f1", "Room 10", null, null, CancellationToken.None)).Ok);
        Assert.Equal("open", cloud.Orders[parked]["status"]!.GetValue<string>());
        Assert.Equal(parked, Assert.Single(cloud.Payments)["orderId"]!.GetValue<string>());
    }

    [Fact]
    public async Task Moving_lines_is_refused_while_lines_are_unsent_and_the_reopened_bill_keeps_its_table()
    {
        await using var cloud = await CloudApiServer.StartAsync();
        var ctl = await TakingTapAndSendTests.LiveOrderAsync(cloud);
        // The table sits at "loc1", the location LiveOrderAsync uses, so StartAddItems can seat
        // the reopened order at "t1".
        ctl.SetTableCodes([new TableCode("t1", "Table 1", "loc1", false, "", 0)]);
        ctl.StartAddItems(ctl.Taking.Value.TargetOrder!, "t1");
        await OrderTakingTests.WaitAsync(() => ctl.Taking.Value.Lines.Count == 1);
        var flashes = new List<string>();
        // Refusals reach the test through flashes.Add; the access text and the last callback play
        // no part here.
        var move = TakingMoveLines.For(ctl, MoveLinesTexts.From(PosText.En), () => "no access", flashes.Add, _ => { });

        // An unsent tea on the ticket makes OpenAsync refuse with the flash and leave State null.
        ctl.OpenItemOptions(TakingTapAndSendTests.Tea);
        await move.OpenAsync();
        Assert.Equal(["Send all items to the kitchen first"], flashes);
        Assert.Null(move.State.Value);

        // Discarding the ticket drops the unsent tea, so the move can open.
        ctl.DiscardTicket();
        await move.OpenAsync();
        // The one sent line is moved to table "t2", but the reopened ticket still shows "t1".
        await move.ConfirmAsync([new LineMoveRef(ctl.Taking.Value.Lines[0].LineId, 1)], new MoveTarget.Table("t2", "Table 2"), CancellationToken.None);
        Assert.Equal("t1", ctl.Taking.Value.Table?.Id);
    }

    [Fact]
    public async Task The_menu_tile_s_minus_takes_only_an_unsent_line()
    {
        await using var cloud = await CloudApiServer.StartAsync();
        var ctl = await TakingTapAndSendTests.LiveOrderAsync(cloud);
        Assert.Null(TakingScreen.MinusLineId(ctl.Taking.Value.Lines, "tea"));                 // the sent line's void stays on the ticket row
        ctl.OpenItemOptions(TakingTapAndSendTests.Tea);
        // KitchenLocked marks sent lines, so the one unlocked line is the tea just tapped.
        var unsent = ctl.Taking.Value.Lines.Single(l => !l.KitchenLocked).LineId;
        Assert.Equal(unsent, TakingScreen.MinusLineId(ctl.Taking.Value.Lines, "tea"));
    }

    [Fact]
    public async Task A_ticket_at_another_location_shows_that_location_s_kept_view_then_the_fresh_one()
    {
        // Builds settings whose only workspace has the given id. Replace swaps every "ws" in the
        // JSON, so the workspace key and defaultWorkspaceId both become that id.
        static PosViewSettings View(string workspace) => PosViewSettings.Compose(JsonNode.Parse(
            """{"workspaces":{"ws":{"name":"W","layout":{"base":{"zones":{}}}}},"workspaceRouting":{"defaultWorkspaceId":"ws"}}""".Replace("ws", workspace))!.AsObject(),
            null, null, null);
        // The fetch stays pending until SetResult, which lets the test see the kept view first.
        var fresh = new TaskCompletionSource<PosViewSettings?>();
        var ctl = new PosOrderController(new PosControllerServices { StationId = "st1", ViewSettings = new Views(View("hall"), fresh.Task) },
            new PosControllerOptions { Locale = "en" });
        ctl.StartNewOrder(locationId: "loc2");
        // While the fetch is pending the kept "hall" view shows; after SetResult the fetched "bar"
        // view replaces it.
        await OrderTakingTests.WaitAsync(() => ctl.Taking.Value.View.Workspace.Workspace?.Id == "hall");
        fresh.SetResult(View("bar"));
        await OrderTakingTests.WaitAsync(() => ctl.Taking.Value.View.Workspace.Workspace?.Id == "bar");
    }

    /// <summary>A tea parked as a bill, then opened again on the ticket with its saved line read.</summary>
    private static async Task<(PosOrderController Ctl, string OrderId)> ReopenedParkedBillAsync(CloudApiServer cloud)
    {
        var ctl = TakingTapAndSendTests.Controller(cloud.ApiBase);
        ctl.OpenItemOptions(TakingTapAndSendTests.Tea);
        // The tea is parked as a draft bill, and its order id is what the tests later look up in
        // cloud.Orders.
        var parked = await ctl.ParkTicketAsync(CancellationToken.None);
        ctl.StartAddItems(new OrderSummary { OrderId = parked.OrderId!, LocationId = "loc1", Status = "draft" });
        // StartAddItems loads the order's lines in the background, so the helper waits until the
        // one saved tea has arrived.
        await OrderTakingTests.WaitAsync(() => ctl.Taking.Value.SavedLines.Count == 1);
        return (ctl, parked.OrderId!);
    }

    /// <summary>The session's view source: the kept copy at hand, the cloud's when it answers.</summary>
    private sealed class Views(PosViewSettings kept, Task<PosViewSettings?> fresh) : IPosViewSettingsSource
    {
        /// <summary>
        /// Ignores the location and answers at once with the kept copy.
        /// </summary>
        public Task<PosViewSettings?> PeekAsync(string locationId, CancellationToken ct = default) => Task.FromResult<PosViewSettings?>(kept);
        /// <summary>
        /// Every call returns the same task, so all fetches complete together once the test sets
        /// it.
        /// </summary>
        public Task<PosViewSettings?> FetchAsync(string locationId, CancellationToken ct = default) => fresh;
    }
}
