using System.Text.Json.Nodes;
using DravaTra.App.Session;
using DravaTra.Controller;
using DravaTra.Data;
using DravaTra.Hotel;
using DravaTra.Money;
using DravaTra.OrderLifecycle;
using DravaTra.Service;
using DravaTra.Stubs.AuthCloud;
using DravaTra.Stubs.Bridge;
using DravaTra.Stubs.CloudApi;
using DravaTra.Tests.Controller;
using Garvora.Auth;
using Garvora.Auth.Net;
using Garvora.Auth.Orders;
using Garvora.Auth.Social;
using Garvora.Auth.Storage;
using Garvora.Core.Cache;
using Garvora.Core.Models;
using Garvora.Core.Staff;
using Garvora.Orders.Bill;
using Garvora.Orders.Hall;
using Garvora.Orders.Signals;
using Garvora.Orders.State;
using Garvora.Platform;
using Garvora.Print.Bridge;
using Garvora.Sync;

namespace DravaTra.Tests.Orders;

/// <summary>
/// The kitchen printing paths past a new ticket: a fired course, a cancelled order, a reprint, an order read in from the
/// cloud; and the folio settle's answer once the journal took its update.
/// </summary>
public sealed class KitchenPrintPathsTests : IDisposable
{
    /// <summary>
    /// xUnit creates a class instance per test, so each test gets its own directory.
    /// </summary>
    private readonly string _dir = Directory.CreateTempSubdirectory("kitchen-paths-").FullName;

    // A table order of two courses, the steak held for course 2, as the cloud's orders/get gives it.
    private static JsonObject Stored() => new()
    {
        ["orderId"] = "o_9", ["orderNumber"] = 9, ["status"] = "open", ["items"] = new JsonArray(
            new JsonObject { ["lineId"] = "l1", ["itemId"] = "soup", ["name"] = "Soup", ["quantity"] = 1, ["course"] = 1 },
            new JsonObject { ["lineId"] = "l2", ["itemId"] = "steak", ["name"] = "Steak", ["quantity"] = 1, ["course"] = 2, ["held"] = true }),
    };

    // The same order's file (with its number and table), as the storage and the register's local copy keep it.
    private static JsonObject OrderFile() => new()
    {
        ["orderId"] = "o_9", ["orderNumber"] = 9, ["tableName"] = "T5", ["locationId"] = "loc1", ["status"] = "open", ["items"] = new JsonArray(
            new JsonObject { ["lineId"] = "l1", ["itemId"] = "soup", ["itemName"] = "Soup", ["quantity"] = 1, ["course"] = 1 },
            new JsonObject { ["lineId"] = "l2", ["itemId"] = "steak", ["itemName"] = "Steak", ["quantity"] = 1, ["course"] = 2, ["held"] = true }),
    };

    /// <summary>
    /// A menu item priced at 10 that tests add to tickets.
    /// </summary>
    private static readonly CdnMenuItem Burger = new() { Id = "burger", Name = "Burger", Price = 10, Status = "active" };

    /// <summary>
    /// The open o_9 summary that tests pass to StartAddItems.
    /// </summary>
    private static readonly OrderSummary Order = new() { OrderId = "o_9", OrderNumber = 9, LocationId = "loc1", Status = "open" };

    /// <summary>A register as the session joins it: the controller's kitchen signals feed kitchen printing, which reads the order from <paramref name="localCanon"/>.</summary>
    private static (PosOrderController Ctl, PosKitchenPrint Print) Register(CloudApiServer cloud, BridgeStandIn bridge,
        Func<string, string, JsonObject?> localCanon, OrdersMonitorPosHost? orders = null)
    {
        // A money API over a staff API with a fixed base address and token.
        var money = MoneyApi.Of(new StaffApi(new HttpClient(), _ => Task.FromResult(cloud.ApiBase), _ => Task.FromResult("token")));
        var ctl = new PosOrderController(new PosControllerServices { Post = money, IsOnline = () => true, StationId = "st1", Orders = orders },
            new PosControllerOptions { Locale = "en" });
        // Station "hot" routes to printer kp-1. The cloud canon always returns null, so order
        // details come from LocalCanon. Claims always succeed. Print jobs go to the bridge over
        // loopback, and a missing answer becomes Failed. Zero quiet periods avoid print delays.
        var print = new PosKitchenPrint(new PosKitchenPrintPorts
        {
            KdsSettings = _ => Task.FromResult<string?>("""{"stations":[{"id":"hot","name":"Hot"}],"stationPrinters":[{"stationId":"hot","deviceId":"kp-1"}]}"""),
            Canon = (_, _, _) => Task.FromResult<JsonObject?>(null),
            LocalCanon = localCanon,
            Claim = (_, _, _, _) => Task.FromResult(true),
            LocalPrint = async (_, body, ct) => await new BridgePrintClient().PostPrintAsync(BridgeLink.Loopback(bridge.Port), body, ct)
                is BridgeHttpReply.Answered a ? LanPrintOutcome.FromHttp(a.Status, a.Body) : new LanPrintOutcome.Failed("no answer"),
            DeviceId = "pos-1", ManualRetry = true, QuietMs = 0, CreateQuietMs = 0, CloudOnline = () => false,
        });
        // The subscription must come before any order activity, or earlier signals would not reach
        // printing.
        ctl.KitchenSignal += print.Observe;
        return (ctl, print);
    }

    /// <summary>The register's local copy of order files, as the session's kitchen printing reads it; this register has read none, the storage holds o_9's.</summary>
    private async Task<OrdersRepository> OrderFilesAsync(AuthCloudStandIn files)
    {
        files.Files["data/users/own-1/locations/loc1/orders/o_9.json"] = OrderFile().ToJsonString();
        var auth = new AuthServices(new AuthHttp(), new DpapiSecretStore(Path.Combine(_dir, "auth"), "test"),
            () => new BrandInfo { ApiBase = files.ApiBase, WsUrl = "", AdminWebBase = "", Circuit = default, DataBucket = "data" },
            new SocialAppConfig("win-pos", "dravatra"), dataDir: _dir);
        await auth.Gateway.SignInWithPasswordAsync("anna@example.com", "s3cret");
        // An orders repository over the signed-in storage and sessions, with stubbed readers for
        // the two extra inputs.
        return new OrdersRepository(auth.Storage, auth.Sessions, _ => Task.FromResult(""), _ => Task.FromResult<(string, long)?>(null));
    }

    /// <summary>A register whose kitchen printing reads the order files of <paramref name="copy"/>, read in through the orders feed's host.</summary>
    private static (PosOrderController Ctl, PosKitchenPrint Print) Register(CloudApiServer cloud, BridgeStandIn bridge, OrdersRepository copy) =>
        Register(cloud, bridge, copy.PeekOrderCanon, new OrdersMonitorPosHost(
            new OrdersMonitorController(copy, null!, null!, null!, null!, null!, null, (_, _) => Task.FromResult(true), () => false)));

    /// <summary>
    /// Each queued job becomes one string of its non-null row texts joined by "|", which tests
    /// split and index by position.
    /// </summary>
    private static List<string> Rows(BridgeStandIn bridge) => [.. bridge.PrinterQueue.Select(j => string.Join("|",
        j["document"]!["rows"]!.AsArray().Select(r => r!["text"]?.GetValue<string>()).Where(t => t is not null)))];

    [Fact]
    public async Task A_saved_orders_held_course_is_held_on_the_ticket_and_firing_it_prints_it_at_the_kitchen()
    {
        await using var cloud = await CloudApiServer.StartAsync();
        using var bridge = new BridgeStandIn("loc1");
        cloud.Orders["o_9"] = Stored();
        // Printing reads the full order file, with table and number.
        var (ctl, print) = Register(cloud, bridge, (_, _) => OrderFile());
        using var _ = print;
        ctl.StartAddItems(Order);
        // Loading is asynchronous, so the test waits until both stored lines show as sent.
        await OrderTakingTests.WaitAsync(() => ctl.Taking.Value.SentLines.Count == 2);

        var step = PosFireCourse.Next(PosFireCourse.OrderLines(ctl.Taking.Value));
        // The next course to fire is 2, which holds only the held steak line l2.
        Assert.Equal((2, "l2"), (step?.Course, step?.LineIds.Single()));
        Assert.True((await ctl.FireCourseAsync(step!, CancellationToken.None))!.Success);
        await print.IdleAsync();
        // Only the fired course prints, in a single job.
        Assert.Contains("1 × Steak", Assert.Single(Rows(bridge)));
    }

    [Fact]
    public async Task Firing_a_course_of_a_parked_bill_prints_nothing_until_the_bill_is_sent_with_the_course_fired()
    {
        await using var cloud = await CloudApiServer.StartAsync();
        using var bridge = new BridgeStandIn("loc1");
        cloud.Orders["o_9"] = Stored();
        // In a draft the lines are saved, not sent.
        cloud.Orders["o_9"]["status"] = "draft";
        var (ctl, print) = Register(cloud, bridge, (_, _) => null);
        using var _ = print;
        ctl.StartAddItems(Order with { Status = "draft" });
        await OrderTakingTests.WaitAsync(() => ctl.Taking.Value.SavedLines.Count == 2);

        Assert.True((await ctl.FireCourseAsync(PosFireCourse.Next(PosFireCourse.OrderLines(ctl.Taking.Value))!, CancellationToken.None))!.Success);
        await print.IdleAsync();
        // Firing a parked bill prints nothing, and afterwards no further course is left to fire.
        Assert.Equal((0, null), (bridge.PrinterQueue.Count, PosFireCourse.Next(PosFireCourse.OrderLines(ctl.Taking.Value))));
        await ctl.SubmitTicketAsync(CancellationToken.None);
        await print.IdleAsync();
        // Submitting sends both lines in one job, the steak now fired.
        Assert.Equal(["1 × Soup", "1 × Steak"], Assert.Single(Rows(bridge)).Split('|').Where(r => r.Contains(" × ")));
    }

    [Fact]
    public async Task A_cancelled_order_goes_to_the_kitchen_as_a_void()
    {
        await using var cloud = await CloudApiServer.StartAsync();
        using var bridge = new BridgeStandIn("loc1");
        var (ctl, print) = Register(cloud, bridge, (_, _) => null);
        using var _ = print;
        ctl.StartNewOrder(locationId: "loc1");
        // Two burgers, which the void below shows as -2.
        ctl.AddLine(Burger, new Dictionary<string, string>(), [], 2, false, null, false, null, new Dictionary<string, IReadOnlyList<string>>());
        await ctl.SubmitTicketAsync(CancellationToken.None);
        await print.IdleAsync();

        Assert.Equal(LifecycleOutcome.Ok, (await ctl.CancelTicketOrderAsync("guest left", null)).Outcome);
        await print.IdleAsync();
        // The second job is the void, with "VOID" and the negative quantity at rows 3 and 4.
        Assert.Equal(["VOID", "-2 × Burger"], Rows(bridge)[1].Split('|')[3..5]);
    }

    [Fact]
    public async Task Each_reprint_of_an_order_has_its_own_op_id_after_a_restart_too()
    {
        await using var cloud = await CloudApiServer.StartAsync();
        using var bridge = new BridgeStandIn("loc1");
        cloud.Orders["o_9"] = Stored();
        // Two loops, each with a fresh controller and printer sharing the same bridge and cloud,
        // act as a restart.
        for (var start = 0; start < 2; start++)
        {
            var (ctl, print) = Register(cloud, bridge, (_, _) => OrderFile());
            using var _ = print;
            ctl.StartAddItems(Order);
            Assert.Equal(LifecycleOutcome.Done, (await ctl.RepeatTicketToKitchenAsync()).Outcome);
            await print.IdleAsync();
        }
        // The op ids count up across both registers, so the second reprint doesn't reuse the first
        // one's id.
        Assert.Equal(["kr:o_9:hot:1", "kr:o_9:hot:2"], bridge.PrinterQueue.Select(j => (string?)j["opId"]));
    }

    [Fact]
    public async Task A_reprint_prints_the_order_as_it_now_stands_when_this_registers_copy_is_older()
    {
        await using var cloud = await CloudApiServer.StartAsync();
        using var bridge = new BridgeStandIn("loc1");
        using var files = new AuthCloudStandIn("anna@example.com", "s3cret", expiresIn: 3600) { Owner = "own-1" };
        cloud.Orders["o_9"] = Stored();
        var copy = await OrderFilesAsync(files);
        // This read stores the two-line file in the repository's local copy.
        await copy.FetchOrderCanonAsync("users/own-1/locations/loc1/orders", "o_9");
        // Another register adds a round after this register read the order.
        var now = OrderFile();
        now["items"]!.AsArray().Add(new JsonObject { ["lineId"] = "l3", ["itemId"] = "burger", ["itemName"] = "Burger", ["quantity"] = 2, ["course"] = 1 });
        // The storage now holds a newer file with a third line.
        files.Files["data/users/own-1/locations/loc1/orders/o_9.json"] = now.ToJsonString();
        var (ctl, print) = Register(cloud, bridge, copy);
        using var _ = print;
        ctl.StartAddItems(Order);

        Assert.Equal(LifecycleOutcome.Done, (await ctl.RepeatTicketToKitchenAsync()).Outcome);
        await print.IdleAsync();
        // The reprint shows the added burgers, so printing used the current file and not the older
        // copy.
        Assert.Contains("2 × Burger", Assert.Single(Rows(bridge)));
    }

    [Fact]
    public async Task A_round_on_an_order_taken_on_another_register_prints_with_the_orders_number_and_table()
    {
        await using var cloud = await CloudApiServer.StartAsync();
        using var bridge = new BridgeStandIn("loc1");
        using var files = new AuthCloudStandIn("anna@example.com", "s3cret", expiresIn: 3600) { Owner = "own-1" };
        cloud.Orders["o_9"] = Stored();
        var copy = await OrderFilesAsync(files);
        var (ctl, print) = Register(cloud, bridge, copy);
        using var _ = print;
        ctl.StartAddItems(Order);
        await OrderTakingTests.WaitAsync(() => ctl.Taking.Value.SentLines.Count == 2);

        ctl.AddLine(Burger, new Dictionary<string, string>(), [], 1, false, null, false, null, new Dictionary<string, IReadOnlyList<string>>());
        await ctl.SubmitTicketAsync(CancellationToken.None);
        await print.IdleAsync();
        // Rows 2 to 4 carry the order number and table from the order file, followed by the new
        // line.
        Assert.Equal(["#9", "Table: T5", "1 × Burger"], Assert.Single(Rows(bridge)).Split('|')[2..5]);
    }

    [Fact]
    public async Task A_round_is_sent_and_printed_when_the_order_file_read_hangs()
    {
        await using var cloud = await CloudApiServer.StartAsync();
        using var bridge = new BridgeStandIn("loc1");
        using var files = new AuthCloudStandIn("anna@example.com", "s3cret", expiresIn: 3600) { Owner = "own-1" };
        cloud.Orders["o_9"] = Stored();
        var copy = await OrderFilesAsync(files);
        // The order file is read from a peer that never answers.
        copy.DocReader = async (_, _, ct) => { await Task.Delay(Timeout.Infinite, ct); return ""; };
        var (ctl, print) = Register(cloud, bridge, copy);
        using var _ = print;
        ctl.StartAddItems(Order);
        await OrderTakingTests.WaitAsync(() => ctl.Taking.Value.SentLines.Count == 2);

        ctl.AddLine(Burger, new Dictionary<string, string>(), [], 1, false, null, false, null, new Dictionary<string, IReadOnlyList<string>>());
        // The 15 s limit keeps the test from hanging if the submit waits on the stuck read.
        Assert.Equal("o_9", (await ctl.SubmitTicketAsync(CancellationToken.None).WaitAsync(TimeSpan.FromSeconds(15))).OrderId);
        await print.IdleAsync();
        Assert.Contains("1 × Burger", Assert.Single(Rows(bridge)));
    }

    [Fact]
    public async Task A_folio_settle_whose_update_the_journal_took_counts_as_delivered()
    {
        // A journal database in the test's temp directory, read through a journal for account
        // acc-1.
        using var store = new SqliteCommandStore(Path.Combine(_dir, "j.db"));
        var folios = new FolioRepository(null!, null!, new SyncSignals(() => new CommandJournal(store, "acc-1")));
        // The receipt call succeeds with r1. The folio update is written through the repository
        // into the journal. The clock is fixed at the Unix epoch, with shift sh1 in EUR.
        var deps = new FolioSettleDeps(null!, (_, _) => Task.FromResult(new FolioReceiptOutcome(true, "r1", false)),
            (update, ct) => folios.WriteUpdateAsync(null, "loc1", "f1", update, ct), (_, _) => Task.CompletedTask,
            () => DateTimeOffset.UnixEpoch, "sh1", "EUR");

        // Settling 2000 paid entirely in cash.
        var settled = await FolioSettleRun.RunAsync(new PosFolio { Id = "f1" },
            new FolioSettlePlan("settle", false, 2000, 0, [new("cash", 2000)]), deps, default);
        // The settle counts as delivered even with null services, its update held only by the
        // journal.
        Assert.Equal((FolioSettleStatus.Settled, true), (settled.Status, settled.Delivered));
    }

    public void Dispose()
    {
        // Pooled SQLite connections can keep the database file open. They are cleared first so
        // that deleting the directory can succeed, and a remaining IOException is ignored.
        Microsoft.Data.Sqlite.SqliteConnection.ClearAllPools();
        try { Directory.Delete(_dir, true); } catch (IOException) { }
    }
}
