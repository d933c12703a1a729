using System.Text.Json.Nodes;
using DravaTra.Service.School;
using DravaTra.Service.StockReserve;
using DravaTra.Service.StockTools;
using DravaTra.Service.Upsell;
using DravaTra.Service.WebLinks;
using DravaTra.Stubs.AuthCloud;
using DravaTra.Stubs.CloudApi;
using DravaTra.Taking;
using Garvora.Auth;
using Garvora.Auth.Net;
using Garvora.Auth.Social;
using Garvora.Core.Staff;
using Garvora.Platform;

namespace DravaTra.Tests.Service;

/// <summary>Network stock reservations, school payments, web links, co-purchases and tile stock against cloud stand-ins.</summary>
public sealed class ServiceBCloudTests : IAsyncLifetime
{
    /// <summary>
    /// Holds the auth secret store and the data folder, and is deleted recursively in DisposeAsync.
    /// </summary>
    private readonly string _dir = Directory.CreateTempSubdirectory("svcbc-").FullName;
    private readonly AuthCloudStandIn _auth = new("anna@example.com", "s3cret", expiresIn: 3600) { Owner = "own-1" };
    private StockSchoolApiServer _cloud = null!;
    private StaffApi _api = null!;

    /// <summary>
    /// xUnit makes a new instance for each test, so each test gets its own server.
    /// </summary>
    public async Task InitializeAsync()
    {
        _cloud = await StockSchoolApiServer.StartAsync();
        _api = new StaffApi(new HttpClient(), _ => Task.FromResult(_cloud.ApiBase), _ => Task.FromResult("id-token"));
    }

    public async Task DisposeAsync()
    {
        await _cloud.DisposeAsync();
        _auth.Dispose();
        Directory.Delete(_dir, true);
    }

    private async Task<AuthServices> SignedInAsync()
    {
        var auth = new AuthServices(new AuthHttp(), new DpapiSecretStore(Path.Combine(_dir, "auth"), "test"),
            () => new BrandInfo { ApiBase = _auth.ApiBase, WsUrl = "", AdminWebBase = "", Circuit = default, DataBucket = "data" },
            new SocialAppConfig("win-pos", "dravatra"), dataDir: _dir);
        await auth.Gateway.SignInWithPasswordAsync("anna@example.com", "s3cret");
        return auth;
    }

    [Fact]
    public async Task A_reservation_holds_stock_once_per_attempt_and_a_sale_of_held_goods_asks_then_fulfils_it()
    {
        // Item i1 has 1 in stock at L1 and 3 at L2.
        _cloud.Stock["i1"] = JsonNode.Parse("""{"name":"Boots","unit":"pcs","qty":{"L1":1,"L2":3}}""")!.AsObject();
        (_cloud.LocationNames["L1"], _cloud.LocationNames["L2"]) = ("Centre", "Mall");
        var client = new PosStockReserveClient((path, body, ct) => _api.PostAsync(path, body, ct));
        var stock = await client.AvailabilityAsync("own-1", "i1", default);
        // The current location, L1, is sorted first; for a location with no stock, L3, L2 is
        // chosen as the place.
        Assert.Equal(["L1", "L2"], PosStockReserve.SortLocations(stock.Locations, "L1").Select(l => l.LocationId));
        Assert.Equal("L2", PosStockReserve.DefaultPlace(stock.Locations, "L3"));

        var input = new PosReserveInput("own-1", "L1", "rsv_1", "L1", "i1", null, "Boots", 1, "Kim", null, "2025-03-04", null, false, "Ann");
        Assert.True((await client.ReserveAsync(input, default)).Reserved);
        // Repeating a reservation with the same id does not hold stock twice: only one reservation
        // exists.
        Assert.True((await client.ReserveAsync(input, default)).Reserved);
        Assert.Single(_cloud.Reservations);
        var short_ = await client.ReserveAsync(input with { ReservationId = "rsv_2" }, default);
        // A second id finds L1's single unit already held, so it is tracked but not reserved, with
        // 0 available.
        Assert.Equal((false, true, 0d), (short_.Reserved, short_.Tracked, short_.Available));

        // The error handler rethrows, so any failure inside the guard surfaces in the test.
        var guard = new PosStockReserveGuard(client, _ => Task.FromResult("own-1"), (_, e) => throw e);
        var asked = new List<string>();
        // The confirm prompt records its message and declines the first time, then accepts every
        // time after.
        var ui = new PosReserveGuardUi((_, msg, _, _) => { asked.Add(msg); return Task.FromResult(asked.Count > 1); }, (_, msg) => { asked.Add(msg); return Task.CompletedTask; });
        var texts = PosStockReserveTexts.En;
        PosReserveGuardLine[] sale = [new("i1", null, 1, "Boots")];
        // The first sale is refused because the prompt declined; the second goes ahead, and the
        // prompt named the holder Kim.
        Assert.False(await guard.GuardAsync("L1", sale, null, ui, texts, q => q.ToString(), d => d, default));
        Assert.True(await guard.GuardAsync("L1", sale, null, ui, texts, q => q.ToString(), d => d, default));
        Assert.Contains("Kim", asked[0]);
        Assert.True(guard.IsLinked("rsv_1"));
        // Paying for i1 fulfils the linked reservation and then unlinks it.
        Assert.True(await guard.OnPaidAsync("L1", new HashSet<string> { "i1" }, default));
        Assert.Equal("fulfilled", _cloud.Reservations["rsv_1"]["status"]!.GetValue<string>());
        Assert.False(guard.IsLinked("rsv_1"));
    }

    [Fact]
    public void A_reservation_form_needs_a_place_a_free_quantity_a_name_and_a_day_within_the_hold()
    {
        // Builds a draft for L1 whose defaults are valid when 2 units are free and today is
        // 2025-03-01.
        PosReserveDraft D(double q = 1, string name = "Kim", string until = "2025-03-04") => new("L1", q, name, until);
        Assert.Null(PosStockReserve.Validate(D(), "2025-03-01", 2));
        Assert.Equal(PosReserveProblem.MoreThanFree, PosStockReserve.Validate(D(q: 3), "2025-03-01", 2));
        // Text that cannot be parsed yields a quantity that is refused.
        Assert.Equal(PosReserveProblem.Quantity, PosStockReserve.Validate(D(q: PosStockReserve.ParseQty("abc")), "2025-03-01", 2));
        // A blank name is refused even when the free quantity is unknown, which is passed as null.
        Assert.Equal(PosReserveProblem.Name, PosStockReserve.Validate(D(name: " "), "2025-03-01", null));
        Assert.Equal(PosReserveProblem.Until, PosStockReserve.Validate(D(until: "2025-02-28"), "2025-03-01", null));
        // A date 31 days ahead is longer than the allowed hold.
        Assert.Equal(PosReserveProblem.TooLong, PosStockReserve.Validate(D(until: PosStockReserve.AddDaysIso("2025-03-01", 31)), "2025-03-01", null));
        var t = PosStockReserveTexts.En;
        // A past date is overdue and shown as danger, today is a warning, and three days ahead is
        // info.
        Assert.Equal([(t.DueOverdue, "danger"), (t.DueToday, "warning"), ("3 days left", "info")],
            new[] { "2025-02-28", "2025-03-01", "2025-03-04" }.Select(u => PosStockReserve.Due(t, "2025-03-01", u)));
        // A comma is read as the decimal separator.
        Assert.Equal("2.5 kg", PosStockReserve.FormatQty(PosStockReserve.ParseQty("2,5"), "kg", "en", PosStockUnitTexts.En));
        // The trailing slash is not doubled, and the locale becomes a path segment.
        Assert.Equal("https://admin.example/ru/inventory", PosStockTools.Url("https://admin.example/", "ru"));
    }

    [Fact]
    public async Task A_school_search_opens_an_account_by_number_lists_families_by_name_and_reports_a_refused_name_search()
    {
        _cloud.Accounts.Add(JsonNode.Parse("""
            {"id":"a1","number":"F-17","label":"Ivanov","balanceMinor":-1500,"students":[{"name":"Masha Ivanova"}],
             "invoices":[{"id":"v1","number":"INV-9","remainingMinor":1500,"kind":"tuition"}],
             "payments":[{"entryId":"e1","orderId":"school-lessons-x","at":"2025-02-01T10:00:00Z","amountMinor":3000,"refundableMinor":3000}]}
            """)!.AsObject());
        var client = new PosSchoolClient(_api.GetAsync, _api.PostAsync);
        var hit = await PosSchoolWire.SearchAsync("INV-9", client.Deps("L1", false), default);
        Assert.Equal(("a1", 1500L), (hit.Account!.Id, hit.Account.Invoices[0].RemainingMinor));
        Assert.Equal("e1", hit.Account.Payments![0].Target.EntryId);
        var byName = await PosSchoolWire.SearchAsync("masha", client.Deps("L1", false), default);
        // A search by a student's name lists the family, and the balance of -1500 is shown as a
        // debt of 1500.
        Assert.Equal(("Ivanov", 1500L), (byName.Families.Single().Label, byName.Families[0].DebtMinor));
        // With the second Deps argument set to true, the name search returns no families.
        Assert.Empty((await PosSchoolWire.SearchAsync("masha", client.Deps("L1", true), default)).Families);
        _cloud.NameSearchDenied = true;
        // When the server refuses the name search, a flag is set instead of an exception being
        // thrown.
        Assert.True((await PosSchoolWire.SearchAsync("masha", client.Deps("L1", false), default)).NameSearchDenied);

        // A split of 500 out of 1500 leaves 1000; a split of the whole amount gives null.
        Assert.Equal(new SchoolPosSplit(500, 1000), PosSchoolPay.Split(new SchoolPosTender("split", 500), 1500));
        Assert.Null(PosSchoolPay.Split(new SchoolPosTender("split", 1500), 1500));
        // "12,50" becomes 1250 minor units; "1.005" has three decimals and gives null.
        Assert.Equal((1250L, (long?)null), (PosSchoolPay.ToMinor("12,50")!.Value, PosSchoolPay.ToMinor("1.005")));
        var opId = PosSchoolPay.NewOpId(PosSchoolPay.Sign(hit.Account.Invoices[0].Ref, 1500));
        // The op id keeps its sign: an invoice reference gives lessons and no reference gives
        // advance, and the id is recognised as a school receipt.
        Assert.Equal(("lessons", "advance", true), (PosSchoolPay.SignOfOpId(opId), PosSchoolPay.Sign(null, 1500), PosSchoolPay.IsSchoolReceipt(opId)));
        Assert.Equal("Tuition, invoice INV-9", PosSchoolPay.LineName(PosSchoolPayTexts.En.ReceiptLessons, "", "lessons", "INV-9"));
    }

    [Fact]
    public async Task Web_links_read_only_what_the_rules_allow_and_a_read_only_storage_refuses_a_save()
    {
        // The stored domain is in mixed case; one link uses http and another points outside the
        // allowed domains.
        _auth.Files["data/users/own-1/locations/L1/web-links.json"] = """
            {"domains":["Example.com"],"links":[{"id":"a","label":"Shop","url":"https://shop.example.com/x"},
             {"id":"b","label":"Old","url":"http://example.com"},{"id":"c","label":"Evil","url":"https://evil.com"}]}
            """;
        var auth = await SignedInAsync();
        var repo = new PosWebLinksRepository(auth.Storage, auth.Sessions);
        var set = await repo.ReadAsync("L1", default);
        // The domain is lowercased, and only the https link on an allowed host is kept.
        Assert.Equal(["example.com"], set.Domains);
        Assert.Equal("a", set.Links.Single().Id);
        // A location with no file gets the shared Empty instance.
        Assert.Same(PosWebLinkSet.Empty, await repo.ReadAsync("L2", default));
        // The storage is read-only, so the save throws InvalidOperationException.
        await Assert.ThrowsAsync<InvalidOperationException>(() => repo.SaveAsync("L1", set, default));

        // Each URL is matched to its rejection in turn: a subdomain passes, http is refused,
        // embedded credentials are refused, a lookalike host is refused, and text that is not a
        // URL is invalid.
        Assert.Equal([null, PosLinkReject.NotHttps, PosLinkReject.Credentials, PosLinkReject.DomainNotAllowed, PosLinkReject.Invalid],
            new[] { "https://a.example.com", "http://example.com", "https://u:p@example.com", "https://notexample.com", "shop" }
                .Select(u => PosWebLinks.Reject(u, set.Domains)));
        // Input may be split by commas, newlines, spaces and semicolons. A URL is cut down to its
        // host, the leading "*." is dropped and non-ASCII names come back in punycode, while words
        // and an IP address are rejected.
        var (domains, bad) = PosWebLinks.ParseDomainsInput("https://Shop.Example.com/path, *.кафе.рф\nnot a domain;1.2.3.4");
        Assert.Equal(["shop.example.com", "xn--80akn5b.xn--p1ai"], domains);
        Assert.Equal(["not", "a", "domain", "1.2.3.4"], bad);
    }

    [Fact]
    public async Task Co_purchases_load_once_and_an_unchanged_stock_file_gives_the_same_snapshot()
    {
        // latte's list includes latte itself, and the load drops that entry.
        _auth.Files["data/pfx/analytics/copurchase.json"] = """{"latte":[{"itemId":"cake","orders":9},{"itemId":"latte","orders":99}]}""";
        _auth.Files["data/users/own-1/locations/L1/stock.json"] = """{"takenAt":5,"items":{"inv1":{"qty":2,"low":3},"inv2":{"qty":0}}}""";
        var auth = await SignedInAsync();
        var copurchase = new CopurchaseClient(auth.Storage, auth.Sessions);
        // Peek answers only from the cache, so it is null before the first load and filled after
        // it.
        Assert.Null(copurchase.Peek("pfx"));
        Assert.Equal(["cake"], (await copurchase.LoadAsync("pfx", default))["latte"].Select(e => e.ItemId));
        Assert.NotNull(copurchase.Peek("pfx"));
        // A prefix with no file loads as an empty map.
        Assert.Empty(await copurchase.LoadAsync("none", default));

        var repo = new PosStockSnapshotRepository(auth.Storage, auth.Sessions);
        var first = await repo.LoadAsync("L1", false);
        // A qty of 2 below the low mark of 3 is Low, a qty of 0 is Out, and an item not in the
        // file has no level.
        Assert.Equal([PosStockLevel.Low, PosStockLevel.Out, null], new[] { "inv1", "inv2", "inv3" }.Select(id => first.Snapshot!.Level(id)));
        // Reloading an unchanged file gives a result equal to the first.
        Assert.Equal(first, await repo.LoadAsync("L1", true));
        _auth.Files["data/users/own-1/locations/L1/stock.json"] = "not json";
        var broken = await repo.LoadAsync("L1", true);
        // A file that cannot be parsed marks the load as failed but keeps the last good snapshot.
        Assert.Equal((true, first.Snapshot), (broken.Failed, broken.Snapshot));
    }
}
