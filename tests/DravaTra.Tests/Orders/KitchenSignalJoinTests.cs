/*
 * Connects a `PosOrderController` to `PosKitchenPrint` the way a session does, by subscribing
 * `Observe` to the controller's `KitchenSignal`. The first test checks that submitting an order
 * and then a second round each print one kitchen ticket through the bridge, the second with only
 * the new line. The second test checks that live KDS drafts begin once the draft channel's config
 * load first returns settings. It finds no config on the first load and an enabled config on the
 * next.
 */
using System.Text.Json.Nodes;
using DravaTra.App.Session;
using DravaTra.Controller;
using DravaTra.Money;
using DravaTra.Stubs.Bridge;
using DravaTra.Stubs.CloudApi;
using Garvora.Core.Staff;
using Garvora.Orders.Hall;
using Garvora.Orders.Signals;
using Garvora.Orders.Bill;
using Garvora.Print.Bridge;

namespace DravaTra.Tests.Orders;

public sealed class KitchenSignalJoinTests
{
    private static readonly CdnMenuItem Burger = new() { Id = "burger", Name = "Burger", Price = 10, Status = "active" };
    private static readonly CdnMenuItem Fries = new() { Id = "fries", Name = "Fries", Price = 4, Status = "active" };

    [Fact]
    public async Task A_sent_order_and_its_next_round_print_kitchen_tickets_on_the_bridge()
    {
        // An in-process cloud API that the staff API client reaches through the base address given
        // below, with a fixed token.
        await using var cloud = await CloudApiServer.StartAsync();
        using var bridge = new BridgeStandIn("loc1");
        var money = MoneyApi.Of(new StaffApi(new HttpClient(), _ => Task.FromResult(cloud.ApiBase), _ => Task.FromResult("token")));
        var ctl = new PosOrderController(new PosControllerServices { Post = money, IsOnline = () => true, StationId = "st1" },
            new PosControllerOptions { Locale = "en" });
        // Station "hot" prints to kp-1. `Canon` gives no cloud order, and `Claim` always succeeds,
        // so printing never waits on the cloud. `LocalPrint` posts to the bridge and turns a
        // missing answer into `Failed`.
        using var print = new PosKitchenPrint(new PosKitchenPrintPorts
        {
            KdsSettings = _ => Task.FromResult<string?>("""{"stations":[{"id":"hot","name":"Hot"}],"stationPrinters":[{"stationId":"hot","deviceId":"kp-1"}]}"""),
            Canon = (_, _, _) => Task.FromResult<JsonObject?>(null),
            Claim = (_, _, _, _) => Task.FromResult(true),
            LocalPrint = async (_, body, ct) => await new BridgePrintClient().PostPrintAsync(BridgeLink.Loopback(bridge.Port), body, ct)
                is BridgeHttpReply.Answered a ? LanPrintOutcome.FromHttp(a.Status, a.Body) : new LanPrintOutcome.Failed("no answer"),
            DeviceId = "pos-1", ManualRetry = true, QuietMs = 0, CreateQuietMs = 0, CloudOnline = () => false,
        });
        // As the session joins them: the controller's kitchen signals feed kitchen printing.
        ctl.KitchenSignal += print.Observe;
        ctl.StartNewOrder(locationId: "loc1");

        ctl.AddLine(Burger, new Dictionary<string, string>(), [], 2, false, null, false, null, new Dictionary<string, IReadOnlyList<string>>());
        Assert.NotNull((await ctl.SubmitTicketAsync(CancellationToken.None)).OrderId);
        // Waits until printing for the first submit is finished before adding the next line, so
        // the two submits produce two separate tickets.
        await print.IdleAsync();
        ctl.AddLine(Fries, new Dictionary<string, string>(), [], 1, false, null, false, null, new Dictionary<string, IReadOnlyList<string>>());
        await ctl.SubmitTicketAsync(CancellationToken.None);
        await print.IdleAsync();

        // The first ticket has the order's lines; the round's ticket only the new line.
        Assert.Equal(["2 × Burger", "1 × Fries"], bridge.PrinterQueue.Select(j => string.Join("|",
            j["document"]!["rows"]!.AsArray().Select(r => r!["text"]?.GetValue<string>()).Where(t => t is not null && t.Contains(" × ")))));
    }

    [Fact]
    public async Task Live_kds_drafts_start_once_the_settings_file_appears()
    {
        // `loads` counts config loads, and `sent` completes with the first draft handed to `Send`.
        var loads = 0;
        var sent = new TaskCompletionSource<JsonObject>();
        var ctl = new PosOrderController(new PosControllerServices
        {
            StationId = "st1",
            KdsDraft = new PosKdsDraftChannel
            {
                Send = (draft, _) => { sent.TrySetResult(draft); return Task.CompletedTask; },
                Online = () => true,
                // The first send finds no settings file; the account turns drafts on later.
                LoadConfig = _ => Task.FromResult(Interlocked.Increment(ref loads) == 1 ? null : new KdsDraftConfig(true, 0)),
            },
        }, new PosControllerOptions { Locale = "en" });
        ctl.StartNewOrder(locationId: "loc1");
        while (Volatile.Read(ref loads) == 0) await Task.Delay(5);

        // The kick loads config again, now enabled with no delay, so a draft goes out carrying the
        // order's location. The five-second wait keeps a missing send from hanging the test.
        ctl.KickKdsDraft();
        Assert.Equal("loc1", (string?)(await sent.Task.WaitAsync(TimeSpan.FromSeconds(5)))["locationId"]);
    }
}
