/*
 * Tests for menu category trees and tile order, the category-order sync that flushes queued local
 * edits as a patch over the stored view file, checkout pay options (donation, foreign cash,
 * tenders), the favorites dock, table transfer rules, and floor building from a hall plan.
 * FileStore serves a fixed text or throws when none is given. The category-order test shares one
 * local edit store between two sync objects to show that edits survive a failed flush.
 */
using System.Text.Json.Nodes;
using DravaTra.Catalog;
using DravaTra.Service.Arrange;
using Garvora.Core.Models;
using Garvora.Core.Storage;
using Garvora.Orders.Bill;
using Garvora.Orders.Hall;
using Garvora.Orders.Logic;
using Garvora.Orders.Pay;
using Garvora.Orders.Taking;

namespace DravaTra.Tests.Orders;

public class HallMenuPayTests
{
    /// <summary>
    /// Builds a category named by the upper-cased id, with an optional parent and items.
    /// </summary>
    private static CdnCategory Cat(string id, string? parent = null, params CdnMenuItem[] items) =>
        new() { Id = id, Name = id.ToUpperInvariant(), ParentId = parent, Items = items };

    [Fact]
    public void CategoryTree_LoopsAndLostParentsHangUnderRoot_ChildrenKeepMenuOrder()
    {
        // x and y name each other as parents, which is a loop, and z's parent is absent from the
        // menu.
        var tree = CategoryTree.BuildIndex([Cat("a"), Cat("b", "a"), Cat("c", "a"), Cat("x", "y"), Cat("y", "x"), Cat("z", "gone")]);
        Assert.Equal("a", tree.ParentOrRoot("c"));
        // Categories in a loop hang under the root "", as does one with a lost parent.
        Assert.Equal("", tree.ParentOrRoot("x"));
        Assert.Equal("", tree.ParentOrRoot("z"));
        Assert.Equal(["b", "c"], tree.Children["a"]);
        // Root children keep menu order: a first, then the reattached x, y and z.
        Assert.Equal(["a", "x", "y", "z"], tree.Children[""]);
    }

    [Fact]
    public void TileOrder_MoveTakesTargetsPlace_ApplyKeepsUnlistedAfter()
    {
        IReadOnlyList<CdnCategory> menu = [Cat("a"), Cat("b"), Cat("c"), Cat("d")];
        // The saved order [c, gone, a] drops the unknown id, puts the listed ids first and appends
        // the rest in menu order.
        var all = PosTileOrder.OrderedAll(menu, ["c", "gone", "a"]);
        Assert.Equal(["c", "a", "b", "d"], all);
        // From [c, a, b, d], c goes to b's index 2 and the others close up, giving [a, b, c, d].
        Assert.Equal(["a", "b", "c", "d"], PosTileOrder.Move(all, "c", "b"));
        // Moving a tile onto itself returns null rather than an unchanged list.
        Assert.Null(PosTileOrder.Move(all, "c", "c"));
        // Apply puts the listed d first and keeps the unlisted categories after it in menu order.
        Assert.Equal(["d", "a", "b", "c"], PosTileOrder.Apply(menu, ["d"]).Select(c => c.Id));
    }

    /// <summary>
    /// A null text stands for a missing file: the download throws FileNotFoundException for the
    /// key.
    /// </summary>
    private sealed class FileStore(string? text) : IS3Storing
    {
        public Task<string> DownloadTextAsync(string bucket, string key, CancellationToken ct) =>
            text is null ? throw new FileNotFoundException(key) : Task.FromResult(text);
    }

    [Fact]
    public async Task CategoryOrder_FlushSendsMergedPatch_DropsOnlySentEdits_NoFileKeepsThem()
    {
        // A unique temp path keeps this store apart from other runs.
        var path = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"), "category-order-local.json");
        var local = new PosCategoryOrderLocal(path);
        // Add queues an edit to send: the root order [b, a].
        local.Add("loc", CategoryOrderChange.Set("", ["b", "a"]));
        // SetOwn records the register's own order for a, which the flush is expected to keep but
        // not send.
        local.SetOwn("loc", CategoryOrderChange.Set("a", ["y", "x"]));
        var frames = new List<string>();
        // The stored file is at rev 4, with an order for a and a tile order.
        var file = """{"rev":4,"appearance":{"categoryOrder":{"a":["x","y"]},"tileOrder":["t"]}}""";
        // The sender records each frame and reports success.
        var sync = new PosCategoryOrderSync(new PosCategoryOrderWriter(new FileStore(file), () => "data",
            (f, _) => { frames.Add(f); return Task.FromResult(true); }), local);

        var save = await sync.FlushAsync("users/o/view.json", "loc", default);
        // A successful save reports the next revision, 4 + 1 = 5.
        Assert.Equal((CategoryOrderSaveKind.Saved, 5), (save.Kind, save.Rev));
        var patch = JsonNode.Parse(frames.Single())!["data"]!["patch"]!["appearance"]!;
        // The patch keeps the file's [x, y] for a and adds the queued root edit. The own order [y,
        // x] is not in it.
        Assert.Equal("""{"a":["x","y"],"":["b","a"]}""", patch["categoryOrder"]!.ToJsonString());
        // tileOrder was not edited, so the patch leaves it out.
        Assert.Null(patch["tileOrder"]);
        // Sent edits are dropped from the queue, while the own order for a stays.
        Assert.Empty(local.Edits("loc"));
        Assert.Equal(["y", "x"], local.Own("loc")["a"]);
        // With nothing queued, a second flush reports Unchanged.
        Assert.Equal(CategoryOrderSaveKind.Unchanged, (await sync.FlushAsync("k", "loc", default)).Kind);

        local.Add("loc", CategoryOrderChange.ResetAll(true));
        var missing = new PosCategoryOrderSync(new PosCategoryOrderWriter(new FileStore(null), () => "data", (_, _) => Task.FromResult(true)), local);
        // When the file is missing the flush reports NoFile and the reset edit stays queued in the
        // shared local store.
        Assert.Equal(CategoryOrderSaveKind.NoFile, (await missing.FlushAsync("k", "loc", default)).Kind);
        Assert.Single(local.Edits("loc"));
        // The first sync, whose file exists, now sends the kept reset, which writes an empty
        // tileOrder.
        await sync.FlushAsync("k", "loc", default);
        Assert.Equal("[]", JsonNode.Parse(frames[^1])!["data"]!["patch"]!["appearance"]!["tileOrder"]!.ToJsonString());
    }

    [Fact]
    public void PayOptions_DonationRoundsUpPayable_ForeignCashMustCover()
    {
        // The donation rounds in steps of 10. USD has a rate of 90 per unit, and voucher v is a
        // tender of kind "other".
        var settings = new PayOptionsSettings
        {
            Donation = new DonationFund(true, "Kids", 10),
            Currencies = [new ForeignCashCurrency("USD", 90, "2026-01-01"), new ForeignCashCurrency("RUB", 1, null)],
            Tenders = [new PayTender("v", "Voucher", null, "other")],
        };
        PayOptionsContext Ctx(bool cardPaid = false) => new(settings, new HashSet<string>(), "cash", false, cardPaid, "RU", "RUB", false);
        var donate = new PaySheetOptions(null, null, true);
        // 42.5 rounded up to the next 10 is 50, so the donation is 7.5.
        Assert.Equal(7.5, CheckoutPayOptions.DonationQuote(Ctx(), donate, 42.5));
        Assert.Equal(50, CheckoutPayOptions.Payable(Ctx(), donate, 42.5));
        // When the card is already paid, no donation is added.
        Assert.Equal(42.5, CheckoutPayOptions.Payable(Ctx(cardPaid: true), donate, 42.5));
        // Only USD is offered; RUB, which the context also names as its currency, is not.
        Assert.Equal(["USD"], CheckoutPayOptions.Currencies(Ctx(), donate).Select(c => c.Code));

        var fx = donate with { FxCode = "USD" };
        Assert.Equal("cash", CheckoutPayOptions.PayMethod(Ctx(), fx));
        // The payable is 50. 0.5 USD at 90 is 45, short of it, while 1 USD is 90 and covers it.
        Assert.False(CheckoutPayOptions.FxEnough(Ctx(), fx, 42.5, "0.5"));
        Assert.True(CheckoutPayOptions.FxEnough(Ctx(), fx, 42.5, "1"));
        var extras = CheckoutPayOptions.Extras(Ctx(), fx, 42.5, "1")!;
        // 90 local minus the 50 payable leaves 40 change, with the 7.5 donation for the fund.
        Assert.Equal((90d, 40d, 7.5, "Kids"), (extras.Fx!.Local, extras.Fx.Change, extras.Donation, extras.Fund));
        Assert.Equal("other", CheckoutPayOptions.PayMethod(Ctx(), PaySheetOptions.None with { TenderId = "v" }));
        // With no option chosen there are no extras.
        Assert.Null(CheckoutPayOptions.Extras(Ctx(), PaySheetOptions.None, 42.5, null));
    }

    [Fact]
    public void Favorites_DockTakesFirstTabTheMenuStillHas()
    {
        var tea = new CdnMenuItem { Id = "tea", Name = "Tea", Status = "active" };
        // Cake is on the stop list, so it is shown as unavailable.
        var cake = new CdnMenuItem { Id = "cake", Name = "Cake", Stoplist = true };
        var tiles = new Dictionary<string, PosQuickTile>
        {
            ["t1"] = new("tea", "Big tea", 2, new Dictionary<string, string>(), [], new Dictionary<string, IReadOnlyList<string>>(), new Dictionary<string, string>()),
        };
        // The first tab resolves to nothing the menu still has, so the dock takes tab 1. The
        // unknown tile:nope is dropped from it.
        var (tab, items) = PosFavorites.Dock([["gone"], ["tile:t1", "cake", "tile:nope"]],
            PosFavorites.Resolver([Cat("c", null, tea, cake)]), 6, tiles, "en");
        Assert.Equal(1, tab);
        // The tile shows its own title with the item name as subtitle. A plain item has an empty
        // subtitle and no tile id.
        Assert.Equal([("Big tea", "Tea", true, "t1"), ("Cake", "", false, null)],
            items.Select(i => (i.Title, i.Subtitle, i.Available, i.TileId)));
        // When no tab resolves, the dock's tab is -1.
        Assert.Equal(-1, PosFavorites.Dock([["gone"]], _ => null, 6, tiles, "en").Tab);
    }

    [Fact]
    public void Transfer_BlocksAndBusyTables()
    {
        OrderSummary Bill(string id, string? table, string? status = null, string? source = null) =>
            new() { OrderId = id, LocationId = "L", QrCode = table, Status = status, Source = source };
        var bill = Bill("o1", "t1");
        Assert.Null(TableTransfer.Block(bill, "t2", "L"));
        // Table ids are compared without case: T1 counts as the bill's own t1.
        Assert.Equal(TransferBlock.SameTable, TableTransfer.Block(bill, "T1", "L"));
        Assert.Equal(TransferBlock.Terminal, TableTransfer.Block(Bill("o2", "t1", "completed"), "t2", "L"));
        // A bill with no table that came from that source is blocked as an aggregator order.
        Assert.Equal(TransferBlock.Aggregator, TableTransfer.Block(Bill("o3", null, null, "wolt"), "t2", "L"));
        Assert.Equal("BlockSameTable", TransferLogic.BlockKey(TransferBlock.SameTable));

        TableCode T(string id, string loc = "L") => new(id, id, loc, false, "", 0);
        // Among the candidate tables, t1 is the bill's own and t9 is at another location, so both
        // are excluded.
        var c = TransferLogic.Candidates(bill, [T("t1"), T("t2"), T("t3"), T("t9", "M")], [bill, Bill("o4", "t3"), Bill("o5", "t2", "cancelled")]);
        // t3 is busy because of o4. t2 is free because its only bill is cancelled.
        Assert.Equal([("t2", false), ("t3", true)], c.Select(x => (x.CodeId, x.Busy)));
    }

    [Fact]
    public void TableFloor_BillsReservationsAndUnplacedTables()
    {
        var now = DateTimeOffset.Parse("2026-01-01T12:00:00Z");
        // One hall with two table elements and a wall, which has no code id. t3 has no element.
        var plan = new LocationFloorPlan
        {
            Halls = [new HallPlan { Id = "h", Name = "Hall", Elements =
            [
                new FloorElement { Id = "e1", Kind = "round", CodeId = "t1", W = 1, H = 1 },
                new FloorElement { Id = "e2", Kind = "table", CodeId = "t2", W = 1, H = 1 },
                new FloorElement { Id = "w", Kind = "wall", W = 5, H = 1 },
            ] }],
        };
        TableCode T(string id) => new(id, id, "L", false, "", 0);
        // A confirmed reservation on t2 starting 30 minutes from now.
        var soon = new Reservation { Id = "r", CodeId = "t2", Start = now.AddMinutes(30).ToString("O"), DurationMinutes = 90, Status = "confirmed" };
        var m = PosTableFloor.Build(plan, [T("t1"), T("t2"), T("t3")],
            [new OrderSummary { OrderId = "o1", LocationId = "L", QrCode = "t1" }], [soon], now.ToUnixTimeMilliseconds(), "t2", null);
        Assert.Equal(PosTablePickView.Scheme, m.DefaultView);
        // t3 has no element on the plan, so it is listed as unplaced.
        Assert.Equal(["t3"], m.Unplaced.Select(t => t.Id));
        // e1 carries t1's open bill and is Occupied, with a badge of "1".
        Assert.Equal((TableFloorStatus.Occupied, "1"), (m.SpotOf("e1")!.View.Status, m.SpotOf("e1")!.Badge));
        // t2's upcoming reservation marks e2 as Soon, and t2 is passed in as the selected table.
        Assert.Equal(TableFloorStatus.Soon, m.SpotOf("e2")!.View.Status);
        Assert.True(m.SpotOf("e2")!.Selected);
        Assert.Equal(PosTablePickKind.Busy, PosTableFloor.TapElement(m, "e1", 0, false)!.Kind);
        // A wall has no table, so tapping it gives null.
        Assert.Null(PosTableFloor.TapElement(m, "w", 0, false));
    }
}
