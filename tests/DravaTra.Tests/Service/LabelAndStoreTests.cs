/*
 * Covers shelf labels, their settings and stored state, tile ordering and folio settlement. A
 * price tag is traced from product and menu data through label fields to sheet blocks, HTML and a
 * thermal document. Label settings and item stops are saved to in-memory object storage, and a
 * tile order save is checked against the revision in storage and a socket that can go down. Folio
 * settlement runs against a fake terminal that only captures and voids.
 */
using System.Collections.Concurrent;
using System.Text.Json.Nodes;
using DravaTra.Card;
using DravaTra.Controller;
using DravaTra.Hotel;
using DravaTra.OrderKitchen;
using DravaTra.OrderLifecycle;
using DravaTra.Service;
using DravaTra.Service.LabelPrint;
using DravaTra.Taking;
using Garvora.Core.Models;
using Garvora.Core.Storage;
using Garvora.Orders.Hall;
using Garvora.Print.Label;
using Garvora.UI;

namespace DravaTra.Tests.Service;

public sealed class LabelAndStoreTests
{
    /// <summary>Object storage kept in memory; a missing key throws as the cloud's does.</summary>
    private sealed class MemoryStorage : IS3Writing
    {
        /// <summary>
        /// Entries are keyed as bucket + "/" + key, so bucket "data" with key "users/..." is stored
        /// as "data/users/...".
        /// </summary>
        public ConcurrentDictionary<string, string> Files { get; } = new();

        /// <summary>
        /// A missing key throws FileNotFoundException from the call itself, not through a faulted
        /// task.
        /// </summary>
        public Task<string> DownloadTextAsync(string bucket, string key, CancellationToken ct) =>
            Files.TryGetValue(bucket + "/" + key, out var t) ? Task.FromResult(t) : throw new FileNotFoundException(key);

        public Task UploadTextAsync(string bucket, string key, string text, CancellationToken ct)
        {
            Files[bucket + "/" + key] = text;
            return Task.CompletedTask;
        }
    }

    private static readonly PosLabelContext Ctx = new("en", "EUR", PosLabelPrintTexts.ForLocale("en"));

    [Fact]
    public void A_promo_price_tag_prints_the_old_price_the_unit_price_and_a_sheet()
    {
        var p = new LabelProduct("p1", "Cheese") { Barcode = "4006381333931", Unit = "g", UnitValue = 250, Price = 5, Category = "dairy" };
        var menu = new CdnMenuItem { Id = "m1", Name = "Gouda", Price = 6, PosCode = "G1" };
        // The menu price of 6 is chosen over the product's 5. Without a menu item the result is
        // marked stale.
        var shelf = PosLabelData.Resolve(p, menu);
        Assert.Equal(new ShelfPrice(6, false, false), shelf);
        Assert.True(PosLabelData.Resolve(p, null).IsStale);
        // This picks the price template with "SALE" as the offer text, then turns on the category
        // field, which is off by default.
        var s = PosLabelSettingsRules.ChooseKind(new PosLabelSettings(), LabelTemplate.Price, true, "SALE");
        s = s with { Fields = s.Fields with { Category = true } };
        // The promo price is 4.5, and the date is fixed so that the label output stays stable.
        var label = PosLabelData.Build(new PosLabelInput(p, shelf, 4.5, false, PosLabelData.FactsOf(p, menu), false), s, Ctx, new DateTime(2025, 3, 1));
        // The name comes from the menu item, "Gouda", not the product's "Cheese", and "dairy" is
        // capitalised.
        Assert.Equal(("Gouda", "SALE", "Dairy"), (label.Name, label.Offer, label.Category));
        Assert.Contains("4.5", label.Price);
        Assert.Contains("6", label.OldPrice);
        // A 250 g unit is converted to a price per kilogram.
        Assert.EndsWith("/ kg", label.PricePer);
        var blocks = PosLabelSheet.Blocks(label, s);
        Assert.Equal(LabelBlockKind.Offer, blocks[0].Kind);
        Assert.True(blocks.Single(b => b.Kind == LabelBlockKind.Price).Mark);
        Assert.Contains(blocks, b => b.Kind == LabelBlockKind.Ean);
        // The test expects four copies from the counts 3 and 0, so a zero count still produces one
        // label.
        var copies = PosLabelSheet.Expand([(label, 3), (label, 0)]);
        Assert.Equal(4, copies.Count);
        var html = PosLabelSheet.SheetHtml(copies, s, "Labels");
        Assert.Contains("<svg", html);
        // All four labels fit on a single sheet element.
        Assert.Equal(1, html.Split("class=\"sheet\"").Length - 1);
        var doc = PosLabelSheet.ThermalDocument(label, s);
        Assert.Contains(doc.Lines, l => l.Type == "barcode" && l.Code == "4006381333931");
    }

    [Fact]
    public void Label_settings_rules_fit_the_page_and_find_changed_prices()
    {
        // An a4-38x21 sheet holds 5 columns by 13 rows, which is 65 labels; a 15 mm margin brings
        // it to 4×12, or 48.
        var s = PosLabelSettingsRules.ChooseSize(new PosLabelSettings(), "a4-38x21");
        Assert.Equal((5, 13, 65), PosLabelSettingsRules.SheetCapacity(s));
        Assert.Equal((4, 12, 48), PosLabelSettingsRules.SheetCapacity(s with { MarginMm = 15 }));
        Assert.Equal((1, 1, 1), PosLabelSettingsRules.SheetCapacity(PosLabelSettingsRules.ChooseSize(s, "roll-58x40")));
        // An unknown size name leaves the settings as they were.
        Assert.Equal(s, PosLabelSettingsRules.ChooseSize(s, "nope"));
        // Text that is not a number gives the minimum, 1; 250 is clamped down to 99 and -3 up to
        // 1.
        Assert.Equal((1, 99, 1), (PosLabelSettingsRules.ClampInt("x", 1, 99), PosLabelSettingsRules.ClampInt("250", 1, 99), PosLabelSettingsRules.ClampInt("-3", 1, 99)));
        var printed = PosLabelSettingsRules.MarkPrinted(null, "loc1", new Dictionary<string, double> { ["a"] = 10, ["b"] = 5 });
        // 10.001 against a printed 10 counts as unchanged and 6 against 5 as changed. c was never
        // printed and so counts as changed, while d, which has no price, is left out.
        var changed = PosLabelSettingsRules.ChangedSincePrint(
            [new("a", 10.001), new("b", 6), new("c", 1), new("d", null)], printed["loc1"]);
        Assert.Equal(["b", "c"], changed.Order());
        // A barcode built from the product id must carry a valid check digit.
        Assert.True(Garvora.Print.Render.Barcodes.CheckDigitOk(PosLabelData.InternalBarcode("p-42")));
    }

    [Fact]
    public async Task Label_settings_keep_the_printed_prices_and_stops_are_written_to_storage()
    {
        var storage = new MemoryStorage();
        // The bucket "data" and the owner "own1" give paths under data/users/own1/.
        var store = new PosLabelStore(storage, () => "data", _ => Task.FromResult("own1"));
        var printed = PosLabelSettingsRules.MarkPrinted(null, "loc1", new Dictionary<string, double> { ["a"] = 1 });
        Assert.True(await store.SaveAsync(new PosLabelSettings(), printed, default));
        // Saving with null printed prices keeps the ones already stored: loc1.a is still 1 after
        // the second save.
        Assert.True(await store.SaveAsync(new PosLabelSettings { Copies = 2 }, null, default));
        var file = JsonNode.Parse(storage.Files["data/users/own1/pos/label-settings.json"])!;
        Assert.Equal((2, 1.0), ((int)file["settings"]!["copies"]!, (double)file["printed"]!["loc1"]!["a"]!));

        // The last callback returns false here and the writer is writable; when it returns true
        // the writer answers Unsupported.
        var writer = new PosItemStopWriter(storage, () => "data", _ => Task.FromResult("own1"), () => false);
        Assert.True(writer.Writable);
        // An unknown time zone still saves the stop but returns a warning.
        var (r, warn) = await writer.SetAsync("it1", "cat1", "loc1", PosStopMode.StopToday, "No/SuchZone", default);
        Assert.Equal(PosStopWrite.Saved, r);
        Assert.NotNull(warn);
        Assert.NotNull(JsonNode.Parse(storage.Files["data/users/own1/locations/loc1/stop-list.json"])!["items"]!["it1"]!["until"]);
        await writer.SetAsync("it1", null, "loc1", PosStopMode.Resume, null, default);
        // Resume removes the item's entry from the stop list altogether.
        Assert.Null(JsonNode.Parse(storage.Files["data/users/own1/locations/loc1/stop-list.json"])!["items"]!["it1"]);
        Assert.Equal(PosStopWrite.Unsupported, (await new PosItemStopWriter(storage, () => "data", _ => Task.FromResult("o"), () => true)
            .SetAsync("x", null, "loc1", PosStopMode.Indefinite, null, default)).Result);
    }

    [Fact]
    public async Task Tile_order_is_patched_once_and_kept_pending_when_the_socket_is_down()
    {
        var storage = new MemoryStorage();
        // The stored view is at revision 4 and its tile order is a, b.
        storage.Files["data/users/o/locations/loc1/view.json"] = """{"rev":4,"appearance":{"tileOrder":["a","b"]}}""";
        var frames = new List<string>();
        var up = true;
        // The socket send records each frame and reports success according to up.
        var writer = new PosTileOrderWriter(storage, () => "data", (f, _) => { frames.Add(f); return Task.FromResult(up); }, null, null);
        var path = "users/o/locations/loc1/view.json";
        // The order is unchanged, so nothing is sent and the current revision 4 is returned.
        Assert.Equal(new PosTileOrderSave(TileOrderSaveKind.Saved, 4), await writer.SaveAsync(path, "loc1", ["a", "b"], default));
        Assert.Empty(frames);
        // A new order sends one patch frame based on revision 4 and reports revision 5.
        Assert.Equal(new PosTileOrderSave(TileOrderSaveKind.Saved, 5), await writer.SaveAsync(path, "loc1", ["b", "a"], default));
        Assert.Equal(4, (int)JsonNode.Parse(frames.Single())!["data"]!["baseRev"]!);
        up = false;
        // When the socket send fails, the save reports Offline.
        Assert.Equal(TileOrderSaveKind.Offline, (await writer.SaveAsync(path, "loc1", ["a"], default)).Kind);

        // The pending store uses a temp file with a unique name so that test runs do not share
        // state.
        var pending = new PosTileOrderPending(Path.Combine(Path.GetTempPath(), "tile-" + Guid.NewGuid().ToString("N") + ".json"));
        pending.Put("loc1", ["b", "a"], false);
        Assert.Equal(["b", "a"], pending.Get("loc1"));
        // The order was put with the retry flag false, so Retry answers false.
        Assert.False(pending.Retry("loc1"));
        pending.Clear("loc1");
        Assert.Null(pending.Get("loc1"));
    }

    /// <summary>
    /// Capture approves or declines depending on approve and echoes the requested amount; void
    /// always succeeds. Preauth and reconcile throw, so these settle runs must not reach them.
    /// </summary>
    private sealed class Terminal(bool approve) : IHoldBridge
    {
        public Task<TerminalOutcome<TerminalChargeResult>> PreauthAsync(TerminalPreauthRequest req, CancellationToken ct = default) => throw new NotSupportedException();
        public Task<TerminalOutcome<TerminalTransactionStatus>> ReconcileAsync(string opId, string deviceId, CancellationToken ct = default) => throw new NotSupportedException();
        public Task<TerminalOutcome<TerminalCaptureResult>> CaptureAsync(TerminalCaptureRequest req, CancellationToken ct = default) =>
            Task.FromResult(new TerminalOutcome<TerminalCaptureResult>(true, false, new TerminalCaptureResult(approve, req.AmountMinor, "rrn", approve ? null : "declined"), null));
        public Task<TerminalOutcome<TerminalVoidResult>> VoidAsync(string deviceId, string opId, string transactionId, CancellationToken ct = default) =>
            Task.FromResult(new TerminalOutcome<TerminalVoidResult>(true, false, new TerminalVoidResult(true, null), null));
        public Task<bool?> PreauthSupportedAsync(string? deviceId, CancellationToken ct = default) => Task.FromResult<bool?>(true);
    }

    [Fact]
    public async Task Folio_settle_takes_the_card_part_from_the_hold_and_refuses_more_than_it()
    {
        // A hold of 10000 minor units, which the card part must not exceed.
        var hold = new PosFolioHold { AmountMinor = 10000, OpId = "h1", TransactionId = "t1", At = "2025-03-01T10:00:00Z" };
        var folio = new PosFolio { Id = "f1", Holds = [hold] };
        var saved = new List<PosFolioHold>();
        var updates = new List<JsonObject>();
        // The receipt service always answers r1. Updates and saved holds are recorded for the
        // assertions, and the clock is fixed at the Unix epoch.
        FolioSettleDeps Deps(bool approve) => new(new Terminal(approve), (_, _) => Task.FromResult(new FolioReceiptOutcome(true, "r1", false)),
            (u, _) => { updates.Add(u); return Task.FromResult(new SignalResult(true, "delivered")); },
            (h, _) => { saved.Add(h); return Task.CompletedTask; }, () => DateTimeOffset.UnixEpoch, "sh1", "EUR");
        // A card part of 12000 is more than the 10000 hold, so the settle stops with Exceeds and
        // carries the amount that was asked for.
        var over = await FolioSettleRun.RunAsync(folio, new FolioSettlePlan("settle", false, 12000, 0, [new("card", 12000)]), Deps(true), default);
        Assert.Equal(FolioSettleStatus.Exceeds, over.Status);
        Assert.Equal(12000, Assert.IsType<HoldSettlePlan.Exceeds>(over.HoldPlan).AmountMinor);
        var refused = await FolioSettleRun.RunAsync(folio, new FolioSettlePlan("settle", false, 8000, 0, [new("card", 8000)]), Deps(false), default);
        // When the terminal declines the capture, no folio update is sent.
        Assert.Equal((FolioSettleStatus.CaptureRefused, 0), (refused.Status, updates.Count));
        // Card 6000 is taken from the hold and cash 2000 is added. The hold is saved as captured,
        // and the payments come out in major units, 60 and 20.
        var done = await FolioSettleRun.RunAsync(folio, new FolioSettlePlan("settle", false, 8000, 0, [new("card", 6000), new("cash", 2000)]), Deps(true), default);
        Assert.Equal((FolioSettleStatus.Settled, true, "captured"), (done.Status, done.Delivered, saved.Single().Status));
        Assert.Equal([60.0, 20.0], done.Payments!.Select(p => (double)p["amount"]!));
        // The receipt id is written onto the first payment of the update.
        Assert.Equal("r1", (string?)updates.Single()["payments"]![0]!["receiptId"]);
    }
}
