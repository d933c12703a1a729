using System.Collections.Concurrent;
using System.Text.Json.Nodes;
using DravaTra.Catalog;
using DravaTra.Controller;
using DravaTra.Service.PrintQueue;
using DravaTra.Service.QuickMenu;
using DravaTra.Service.Training;
using DravaTra.Service.Upsell;
using DravaTra.Stubs.Bridge;
using Garvora.Core.Orders;
using Garvora.Core.Storage;
using Garvora.Orders.Bill;
using Garvora.Orders.Hall;
using Garvora.Orders.Taking;
using Garvora.Print.Bridge;

namespace DravaTra.Tests.Service;

/// <summary>The print queue, the quick menu, training mode and upsell choice.</summary>
public sealed class ServiceBTests : IDisposable
{
    /// <summary>
    /// xUnit builds a fresh class instance for every test, so each test gets its own empty
    /// directory and training state never leaks between tests.
    /// </summary>
    private readonly string _dir = Directory.CreateTempSubdirectory("svcb-").FullName;
    /// <summary>
    /// Fixed instant, so tile data built in the quick-menu test does not depend on the real clock.
    /// </summary>
    private static readonly DateTimeOffset Now = new(2025, 3, 1, 12, 0, 0, TimeSpan.Zero);
    /// <summary>
    /// Localized precheck strings. The twelfth entry, "no printer", is the failure reason the first
    /// test expects when a dismissed op is retried, so the argument order matters.
    /// </summary>
    private static readonly PrecheckText Text = new("Bill", "Order", "Table", "Date", "Subtotal", "Discount", "Service", "Delivery",
        "Tip", "Total", "Not fiscal", "no printer", "no text", "no bridge", "offline", "Packaging");

    /// <summary>
    /// Recursive delete also removes the files that PosTrainingMode.Bind writes under the
    /// directory.
    /// </summary>
    public void Dispose() => Directory.Delete(_dir, true);

    /// <summary>Object storage kept in memory; a missing key throws as the cloud's does.</summary>
    private sealed class MemoryStorage : IS3Storing
    {
        /// <summary>
        /// Keys are "bucket/key", as DownloadTextAsync composes them. The quick-menu test seeds
        /// "data/view.json" because its writer's bucket delegate returns "data".
        /// </summary>
        public ConcurrentDictionary<string, string> Files { get; } = new();

        /// <summary>
        /// A missing key throws FileNotFoundException directly from the call rather than returning
        /// a faulted task.
        /// </summary>
        public Task<string> DownloadTextAsync(string bucket, string key, CancellationToken ct) =>
            Files.TryGetValue(bucket + "/" + key, out var t) ? Task.FromResult(t) : throw new FileNotFoundException(key);
    }

    [Fact]
    public async Task A_failed_paper_is_listed_newest_first_and_a_retry_prints_it_once_under_its_op_id()
    {
        using var bridge = new BridgeStandIn("L1") { FailPrints = 2 };
        var client = new BridgePrintClient();
        // Maps the bridge reply to a LAN outcome. An answered 200 is Printed, any other answered
        // status is Failed with the "error" field of the JSON body, and any non-answer is
        // Unreachable with its text.
        var printer = new PrecheckPrinter(async (job, ct) => await client.PostPrintAsync(BridgeLink.Loopback(bridge.Port), job, ct) switch
        {
            BridgeHttpReply.Answered { Status: 200 } => new LanPrintOutcome.Printed(),
            BridgeHttpReply.Answered a => new LanPrintOutcome.Failed(JsonNode.Parse(a.Body)?["error"]?.GetValue<string>()),
            var other => new LanPrintOutcome.Unreachable(other.ToString()),
        }, null, () => false);
        var log = new PrintFailureLog();
        // Counts Changed events. The total of 4 at the end is two failures added, one entry
        // removed by the retry and one dismissed.
        var changes = 0;
        log.Changed += () => changes++;
        var slips = new TrackedSlipPrinter(printer, log);
        // The caption is padded with spaces; the log entry asserted below holds it trimmed as
        // "Pre-check 12".
        var doc = new PrintDocument([new PrintLine { Type = "text", Text = " Pre-check 12 " }]);

        // The trailing "precheck" marks the paper kind. The next call omits it and its entry is
        // recorded as ShiftSlip.
        Assert.IsType<PrecheckOutcome.Failed>(await slips.PrintAsync("L1", doc, "pc_1", Text, default, "precheck"));
        Assert.IsType<PrecheckOutcome.Failed>(await slips.PrintAsync("L1", doc, "slip-2", Text, default));
        // Newest first: slip-2 was logged after pc_1, so it comes first.
        Assert.Equal(["slip-2", "pc_1"], log.Items.Select(f => f.OpId));
        var first = log.Items[1];
        // The first print attempt counts as attempt 1, and a precheck entry is not marked
        // RetrySafe.
        Assert.Equal((PrintPaperKind.Precheck, "Pre-check 12", 1, false), (first.Kind, first.Caption, first.Attempts, first.RetrySafe));
        Assert.Equal(PrintPaperKind.ShiftSlip, log.Items[0].Kind);

        // Retrying by op id prints the stored document and removes its entry, leaving only slip-2.
        Assert.IsType<PrecheckOutcome.Printed>(await slips.RetryAsync("pc_1", Text, default));
        Assert.Equal("slip-2", Assert.Single(log.Items).OpId);
        // The bridge received exactly one job, carrying the original op id pc_1, so a retry reuses
        // the id instead of minting a new one.
        Assert.Equal("pc_1", Assert.Single(bridge.PrinterQueue)["opId"]!.GetValue<string>());
        // Dismiss drops the entry without printing, which empties the log.
        log.Dismiss("slip-2");
        Assert.Equal((0, 4), (log.Count, changes));
        // Once dismissed, slip-2 can no longer be retried, and the reason comes from the Text
        // strings.
        Assert.Equal("no printer", Assert.IsType<PrecheckOutcome.Failed>(await slips.RetryAsync("slip-2", Text, default)).Reason);
    }

    [Fact]
    public async Task The_bridge_queue_lists_oldest_first_and_only_a_waiting_job_cancels()
    {
        using var queue = new BridgeQueueStandIn();
        // k1 was queued one minute ago with no attempts. k2 was queued five minutes ago with three
        // attempts and an error.
        queue.Jobs["k1"] = new JsonObject { ["opId"] = "k1", ["role"] = "receipt_printer", ["queuedAt"] = DateTimeOffset.UtcNow.AddMinutes(-1).ToString("O") };
        queue.Jobs["k2"] = new JsonObject
        {
            ["opId"] = "k2", ["deviceId"] = "kitchen", ["attempts"] = 3, ["lastErr"] = "paper out", ["queuedAt"] = DateTimeOffset.UtcNow.AddMinutes(-5).ToString("O"),
        };
        // The transport gets the link from a delegate on each call. A null link models an
        // unreachable bridge, as the `none` client below shows.
        var jobs = new BridgeJobsClient(new BridgeLinkJobsTransport(_ => Task.FromResult<BridgeLink?>(BridgeLink.Loopback(queue.Port))));
        var read = await jobs.ListAsync(default);
        // Listed oldest first: k2 (five minutes) comes before k1 (one minute).
        Assert.Equal(["k2", "k1"], read.Jobs.Select(j => j.OpId));
        Assert.Equal((3, "paper out"), (read.Jobs[0].Attempts, read.Jobs[0].LastErr));
        // IsStuck judges each job against the current time: true for the older, failing k2 and
        // false for the fresh k1.
        Assert.Equal([true, false], read.Jobs.Select(j => BridgePrintJobs.IsStuck(j, DateTimeOffset.UtcNow)));

        queue.Printing = "k1";
        Assert.Equal(BridgeJobCancel.Printing, await jobs.CancelAsync("k1", default));
        // A waiting job cancels once; a second cancel finds it Gone.
        Assert.Equal(BridgeJobCancel.Cancelled, await jobs.CancelAsync("k2", default));
        Assert.Equal(BridgeJobCancel.Gone, await jobs.CancelAsync("k2", default));
        queue.Old = true;
        Assert.True((await jobs.ListAsync(default)).Unsupported);
        // A transport with no link reports Reachable false on list and Failed on cancel.
        var none = new BridgeJobsClient(new BridgeLinkJobsTransport(_ => Task.FromResult<BridgeLink?>(null)));
        Assert.False((await none.ListAsync(default)).Reachable);
        Assert.Equal(BridgeJobCancel.Failed, await none.CancelAsync("k1", default));
    }

    [Fact]
    public async Task A_line_saved_as_a_quick_tile_is_patched_into_the_settings_once_and_a_full_tab_refuses()
    {
        var storage = new MemoryStorage();
        // Stored settings at revision 4, with one tab holding item i9 and no tiles.
        storage.Files["data/view.json"] = """{"rev":4,"appearance":{"quickMenuTabs":[["i9"]],"quickTiles":{}}}""";
        var frames = new List<JsonObject>();
        var applied = new List<(string, int)>();
        // The arguments are storage, a bucket delegate returning "data", a frame sender that
        // records the parsed frame and reports success, and an applied callback that records the
        // location and new revision.
        var writer = new PosQuickMenuWriter(storage, () => "data",
            (f, _) => { frames.Add(JsonNode.Parse(f)!.AsObject()); return Task.FromResult(true); }, (l, r) => applied.Add((l, r)));
        var item = new CdnMenuItem
        {
            Id = "i1", Name = "Latte", Price = 3,
            VariantGroups = [new CdnVariantGroup { Id = "size", Variants = [new CdnVariant { Id = "s", Name = "Small" }, new CdnVariant { Id = "l", Name = "Large" }] }],
        };
        // The line carries the chosen option "Large" and a note, so HasMarks is true below.
        var line = new TicketLine { LineId = "ln1", ItemId = "i1", Name = "Latte", Quantity = 2, Item = item, OptionNames = ["Large"], Note = "hot" };
        // With a null selection and a single line, that line is the target.
        Assert.Same(line, PosQuickTileSave.TargetLine([line], null));
        Assert.True(PosQuickTileSave.HasMarks(line));
        // The option name "Large" is resolved to variant id "l" in group "size" through the item's
        // variant groups, and the line quantity 2 is copied.
        var tile = PosQuickTileSave.FromLine(line, "drinks", "Big latte", PosQuickTileSave.LabelTranslations("Big latte", "en", ["Latte"]), 2, Now)!;
        Assert.Equal(("l", 2), (tile.Variants["size"], tile.Quantity));
        // Local edit callback. On success it returns the placed tabs and tiles; on refusal it
        // keeps the incoming tabs, passes no tiles and carries the reason.
        QuickMenuEdit Edit(IReadOnlyList<IReadOnlyList<string>> tabs, IReadOnlyDictionary<string, PosQuickTile> tiles)
        {
            var p = PosQuickTileSave.Place(tabs, tiles, 0, tile, 2, null);
            return p.Ok ? new QuickMenuEdit(p.Tabs, p.Tiles, null, p) : new QuickMenuEdit(tabs, null, p.Reason, p);
        }

        // The first save places a new tile, bumping the revision from 4 to 5 with Replaced false.
        var saved = await writer.SaveAsync("view.json", "L1", Edit, default);
        Assert.Equal((QuickMenuSaveKind.Saved, 5, false), (saved.Kind, saved.Rev, saved.Placed!.Replaced));
        Assert.Equal(["quickMenuTabs", "quickTiles"], saved.Sections);
        // The pushed frame names baseRev 4, the revision that was read before editing.
        Assert.Equal(4, frames[0]["data"]!["baseRev"]!.GetValue<int>());
        Assert.Equal([("L1", 5)], applied);
        // Composing the saved text shows the tile appended to tab 0 as "tile:" plus its id, after
        // i9.
        var view = PosViewSettings.Compose(JsonNode.Parse(saved.Text!)!.AsObject(), null, null, null);
        Assert.Equal(["i9", "tile:" + saved.Placed.TileId], view.QuickMenuTabs[0]);
        Assert.Equal("Big latte", PosQuickTiles.Title(view.QuickTiles[saved.Placed.TileId!], "Latte", "en"));

        // Feeding the saved text back means the next save starts from revision 5 with the tile
        // already present.
        storage.Files["data/view.json"] = saved.Text!;
        // Saving the same tile again counts as a replacement and still reports Saved.
        var again = await writer.SaveAsync("view.json", "L1", Edit, default);
        Assert.True(again.Placed!.Replaced);
        Assert.Equal(QuickMenuSaveKind.Saved, again.Kind);
        // No second frame was sent for the identical save.
        Assert.Single(frames);
        // With quantity 3 the tile is no longer treated as the existing one, and the save is
        // refused as TabFull without sending a frame.
        tile = tile with { Quantity = 3 };
        var full = await writer.SaveAsync("view.json", "L1", Edit, default);
        Assert.Equal((QuickMenuSaveKind.Refused, PosQuickTileSaveResult.TabFull), (full.Kind, full.Refused));
        Assert.Single(frames);
        // The tab already holds 24 entries (a, b plus 22), and Toggle returns null instead of
        // adding "c".
        Assert.Null(PosQuickMenuTabs.Toggle([["a", "b", .. Enumerable.Range(0, 22).Select(i => "x" + i)]], 0, "c"));
        Assert.Equal(PosQuickChipsPlace.Strip, PosQuickTabs.Place(2, false, ["categoryStrip", "quickMenu"], true, false));
    }

    [Fact]
    public void Training_sales_are_counted_apart_and_the_mode_survives_a_restart()
    {
        var mode = new PosTrainingMode();
        // With only the third flag set, the blocker is TicketLines.
        Assert.Equal(PosTrainingBlocker.TicketLines, PosTrainingRules.Blocker(false, false, true));
        mode.Bind(_dir, "L1");
        // Before Enable, RecordSale returns false and the sale is not counted.
        Assert.False(mode.RecordSale(10));
        var audits = 0;
        // The first Enable returns true and runs the audit callback. A second Enable while already
        // active returns false, and the audit count stays 1.
        Assert.True(mode.Enable(new PosTrainingBy("u1", "Ann"), () => audits++));
        Assert.False(mode.Enable(null, () => audits++));
        // Two counted sales: 12.5 + 7.5 = 20.
        Assert.True(mode.RecordSale(12.5) && mode.RecordSale(7.5));

        // A fresh instance bound to the same directory and location reads back the persisted
        // state: enabled by u1, 2 sales totalling 20.
        var restarted = new PosTrainingMode();
        restarted.Bind(_dir, "L1");
        var state = restarted.State!;
        Assert.Equal(("Ann", new PosTrainingSummary(2, 20)), (state.By?.Name, PosTrainingRules.Summary(state)));
        // FillSales substitutes {n} with the count and {sum} with the formatter's output, giving
        // "2 sales, 20.00".
        Assert.Equal("2 sales, 20.00", PosTrainingRules.FillSales("{n} sales, {sum}", PosTrainingRules.Summary(state), v => v.ToString("0.00")));
        // State is kept per location: L2 shows inactive, and binding L1 again brings its state
        // back.
        restarted.Bind(_dir, "L2");
        Assert.False(restarted.Active);
        restarted.Bind(_dir, "L1");
        string? detail = null;
        // Disable hands the final state to the callback. OffDetail renders it, and audits stays 1
        // because Enable's callback is not called again.
        restarted.Disable(s => detail = PosTrainingRules.OffDetail(s));
        Assert.Equal(("off sales=2 total=20", 1), (detail, audits));
        Assert.False(restarted.Active);
    }

    [Fact]
    public void Upsell_offers_the_most_bought_together_items_the_ticket_lacks_and_drops_them_with_their_anchor()
    {
        // Helper item: upper-cased name, price 2, and the stop flag sets Stoplist.
        CdnMenuItem I(string id, bool stop = false) => new() { Id = id, Name = id.ToUpperInvariant(), Price = 2, Stoplist = stop };
        var latte = new TicketLine { LineId = "l1", ItemId = "latte", Quantity = 1 };
        var ui = new TakingUi
        {
            Categories = [new CdnCategory { Items = [I("latte"), I("cake"), I("cookie"), I("water", true), I("tea"), I("bun")] }],
            Lines = [latte, new TicketLine { LineId = "l2", ItemId = "tea", Quantity = 1 }],
        };
        // Snapshot holds only the tea line, so JustAdded picks latte as the new line. A null
        // snapshot yields no just-added item.
        var seen = PosUpsell.Snapshot([ui.Lines[1]]);
        Assert.Equal("latte", PosUpsell.JustAdded(seen, ui.Lines));
        Assert.Null(PosUpsell.JustAdded(null, ui.Lines));
        // Co-purchase counts for latte: cookie 5, water 40, tea 30, cake 9, gone 50, bun 1.
        var table = new Dictionary<string, IReadOnlyList<CopurchaseEntry>>
        {
            ["latte"] = [new("cookie", 5), new("water", 40), new("tea", 30), new("cake", 9), new("gone", 50), new("bun", 1)],
        };
        // With a limit of 2 the offer is cake (9) then cookie (5). Gone (50) is not on the menu,
        // water (40) is stoplisted, tea (30) is already on the ticket, and bun (1) falls past the
        // limit.
        var offer = PosUpsell.ForAdded(ui, "latte", table, 2);
        Assert.Equal(["cake", "cookie"], offer.Select(s => s.ItemId));
        var anchor = new UpsellAnchor("latte", null);
        // Once cake is on the ticket it drops out of the offer, and the anchor stays because latte
        // is still present.
        var (kept, stays) = PosUpsell.Reconcile(offer, anchor, [.. ui.Lines, new TicketLine { LineId = "l3", ItemId = "cake" }]);
        Assert.Equal(["cookie"], kept.Select(s => s.ItemId));
        Assert.Same(anchor, stays);
        // Without the latte line the whole offer is dropped and the anchor becomes null.
        var (gone, none) = PosUpsell.Reconcile(offer, anchor, [ui.Lines[1]]);
        Assert.True(gone.Count == 0 && none is null);
    }
}
