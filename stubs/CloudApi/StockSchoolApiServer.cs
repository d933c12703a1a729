// Stand-in for the cloud's network-stock and school paths, used by tests only: POST /inventory/availability,
// /inventory/reservations/list, /inventory/reservations/create (once per reservation id; refused when short) and
// /inventory/reservations/action (release, fulfil, sent); POST /school/pos/lookup and GET /school/pos/families
// (403 name_search_denied when NameSearchDenied). Stock, reservations and school accounts live in memory.
using System.Collections.Concurrent;
using System.Text.Json.Nodes;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Logging;

namespace DravaTra.Stubs.CloudApi;

/// <summary>The stock and school API on 127.0.0.1 with a free port.</summary>
public sealed class StockSchoolApiServer : IAsyncDisposable
{
    private readonly WebApplication _app;

    /// <summary>Stock by SKU: <c>{name, unit, tracked, qty: {locationId: n}}</c>.</summary>
    public ConcurrentDictionary<string, JsonObject> Stock { get; } = new();
    public Dictionary<string, string> LocationNames { get; } = [];
    /// <summary>Reservations by id, each with its <c>status</c> (open, released, fulfilled).</summary>
    public ConcurrentDictionary<string, JsonObject> Reservations { get; } = new();
    /// <summary>School accounts as the lookup answers them, each with <c>number</c> and <c>students</c>.</summary>
    public List<JsonObject> Accounts { get; } = [];
    public bool NameSearchDenied { get; set; }
    public string ApiBase { get; private set; } = "";

    private StockSchoolApiServer()
    {
        var builder = WebApplication.CreateSlimBuilder();
        builder.WebHost.UseUrls("http://127.0.0.1:0");
        builder.Logging.ClearProviders();
        _app = builder.Build();
        _app.MapPost("/inventory/availability", ctx => Answer(ctx, b => Availability(Str(b, "sku"))));
        _app.MapPost("/inventory/reservations/list", ctx => Answer(ctx, b => new JsonObject
        {
            ["reservations"] = new JsonArray([.. Reservations.Values.Where(r => Str(r, "status") == "open"
                && (Str(r, "atLocationId") == Str(b, "locationId") || Str(r, "fromLocationId") == Str(b, "locationId"))).Select(r => r.DeepClone())]),
        }));
        _app.MapPost("/inventory/reservations/create", ctx => Answer(ctx, Create));
        _app.MapPost("/inventory/reservations/action", ctx => Answer(ctx, b =>
        {
            var r = Reservations[Str(b, "reservationId")];
            if (Str(b, "action") == "sent") r["transfer"]!["sent"] = true;
            else r["status"] = Str(b, "action") == "fulfil" ? "fulfilled" : "released";
            return new JsonObject { ["ok"] = true };
        }));
        _app.MapPost("/school/pos/lookup", ctx => Answer(ctx, b => new JsonObject
        {
            ["accounts"] = new JsonArray([.. Accounts.Where(a => Str(a, "id") == Str(b, "accountId") || Str(a, "number") == Str(b, "number")
                || a["invoices"]!.AsArray().Any(i => Str(i!.AsObject(), "number") == Str(b, "number"))).Select(a => a.DeepClone())]),
        }));
        _app.MapGet("/school/pos/families", (HttpContext ctx, string q) => NameSearchDenied
            ? Write(ctx, 403, new JsonObject { ["code"] = "name_search_denied" })
            : Write(ctx, 200, new JsonObject
            {
                ["families"] = new JsonArray([.. Accounts.Where(a => a["students"]!.AsArray().Any(s => s!["name"]!.GetValue<string>().Contains(q, StringComparison.OrdinalIgnoreCase)))
                    .Select(a => (JsonNode)new JsonObject { ["accountId"] = Str(a, "id"), ["label"] = Str(a, "label"), ["debtMinor"] = Math.Max(0, -(a["balanceMinor"]?.GetValue<long>() ?? 0)), ["students"] = a["students"]!.DeepClone() })]),
            }));
    }

    public static async Task<StockSchoolApiServer> StartAsync()
    {
        var s = new StockSchoolApiServer();
        await s._app.StartAsync();
        s.ApiBase = s._app.Urls.First();
        return s;
    }

    private double Reserved(string sku, string loc) =>
        Reservations.Values.Where(r => Str(r, "status") == "open" && Str(r, "sku") == sku && Str(r, "fromLocationId") == loc).Sum(r => r["qty"]!.GetValue<double>());

    private JsonObject Availability(string sku)
    {
        var s = Stock[sku];
        return new JsonObject
        {
            ["name"] = Str(s, "name"), ["unit"] = Str(s, "unit"), ["tracked"] = s["tracked"]?.GetValue<bool>() ?? true,
            ["locations"] = new JsonArray([.. s["qty"]!.AsObject().Select(p => (JsonNode)new JsonObject
            {
                ["locationId"] = p.Key, ["locationName"] = LocationNames.GetValueOrDefault(p.Key, p.Key), ["qty"] = p.Value!.GetValue<double>(), ["reserved"] = Reserved(sku, p.Key),
            })]),
        };
    }

    private JsonObject Create(JsonObject b)
    {
        var id = Str(b, "reservationId");
        if (Reservations.TryGetValue(id, out var known)) return new JsonObject { ["reserved"] = true, ["reservation"] = known.DeepClone() };
        var sku = Str(b, "sku");
        var stock = Stock[sku];
        if (stock["tracked"]?.GetValue<bool>() == false) return new JsonObject { ["reserved"] = false, ["tracked"] = false };
        var at = Str(b, "atLocationId");
        var free = (stock["qty"]![at]?.GetValue<double>() ?? 0) - Reserved(sku, at);
        if (b["qty"]!.GetValue<double>() > free) return new JsonObject { ["reserved"] = false, ["tracked"] = true, ["available"] = free };
        var here = Str(b, "locationId");
        var transfer = b["transfer"]?.GetValue<bool>() == true;
        var r = new JsonObject
        {
            ["id"] = id, ["status"] = "open", ["sku"] = sku, ["itemId"] = Str(b, "itemId"), ["itemName"] = Str(b, "itemName"), ["qty"] = b["qty"]!.DeepClone(),
            ["atLocationId"] = transfer ? here : at, ["atLocationName"] = LocationNames.GetValueOrDefault(transfer ? here : at),
            ["fromLocationId"] = at, ["fromLocationName"] = LocationNames.GetValueOrDefault(at),
            ["until"] = Str(b, "until"), ["customerName"] = Str(b, "customerName"), ["byName"] = Str(b, "byName"),
            ["transfer"] = transfer ? new JsonObject { ["sourceLocationName"] = LocationNames.GetValueOrDefault(at), ["toLocationName"] = LocationNames.GetValueOrDefault(here), ["sent"] = false } : null,
        };
        Reservations[id] = r;
        return new JsonObject { ["reserved"] = true, ["tracked"] = true, ["reservation"] = r.DeepClone() };
    }

    private static string Str(JsonObject o, string key) => o[key]?.GetValue<string>() ?? "";

    private static async Task Answer(HttpContext ctx, Func<JsonObject, JsonObject> reply)
    {
        var body = JsonNode.Parse(await new StreamReader(ctx.Request.Body).ReadToEndAsync())!.AsObject();
        await Write(ctx, 200, reply(body));
    }

    private static Task Write(HttpContext ctx, int status, JsonObject body)
    {
        ctx.Response.StatusCode = status;
        ctx.Response.ContentType = "application/json";
        return ctx.Response.WriteAsync(body.ToJsonString());
    }

    public async ValueTask DisposeAsync() => await _app.DisposeAsync();
}
