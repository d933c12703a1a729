// Stand-in for the money service's tax-free and new-item-by-barcode paths, used by tests only: it lists the
// receipts the test set, issues and voids tax-free marks, and creates an item for an unknown barcode.
using System.Text.Json.Nodes;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;

namespace DravaTra.Stubs.CloudApi;

public sealed partial class CloudApiServer
{
    private int _formNumber;

    /// <summary>What <c>POST /pos/tax-free/receipts</c> lists.</summary>
    public JsonArray TaxFreeReceipts { get; set; } = [];

    /// <summary>An error code the tax-free issue and void refuse with (409); null lets them through.</summary>
    public string? TaxFreeRefusal { get; set; }

    /// <summary>Status and code the new-item path refuses with; null creates the item.</summary>
    public (int Status, string Code)? NewItemRefusal { get; set; }

    private void MapFeatures()
    {
        _app.MapPost("/pos/tax-free/receipts", ctx => Json(ctx, new JsonObject { ["receipts"] = TaxFreeReceipts.DeepClone() }));
        _app.MapPost("/pos/tax-free/issue", ctx => Refusable(ctx, TaxFreeRefusal, b => new JsonObject
        {
            ["mark"] = new JsonObject
            {
                ["issued"] = true, ["kind"] = b["kind"]?.DeepClone(), ["operator"] = b["operator"]?.DeepClone(),
                ["formNumber"] = b["formNumber"]?.DeepClone() ?? "TF-" + Interlocked.Increment(ref _formNumber),
                ["issuedAt"] = "2025-03-01T10:00:00Z", ["goodsTotal"] = b["goodsTotal"]?.DeepClone(), ["vatTotal"] = b["vatTotal"]?.DeepClone(),
                ["passportCountry"] = b["tourist"]?["passportCountry"]?.DeepClone(),
                ["passportLast4"] = b["tourist"]?["passport"]?.ToString()[^4..], ["lines"] = b["lines"]?.DeepClone(),
            },
        }));
        _app.MapPost("/pos/tax-free/void", ctx => Refusable(ctx, TaxFreeRefusal, b => new JsonObject
        {
            ["mark"] = new JsonObject { ["issued"] = false, ["voidedAt"] = "2025-03-02T10:00:00Z", ["voidReason"] = b["reason"]?.DeepClone() },
        }));
        _app.MapPost("/pos/catalog/barcodes/new-item", ctx => NewItemRefusal is { } r
            ? Refused(ctx, r.Status, r.Code)
            : Refusable(ctx, null, b => new JsonObject
            {
                ["result"] = "created",
                ["item"] = new JsonObject
                {
                    ["id"] = "it_" + b["item"]?["barcodes"]?[0], ["name"] = b["item"]?["name"]?.DeepClone(),
                    ["price"] = b["item"]?["price"]?.DeepClone(), ["itemType"] = b["item"]?["itemType"]?.DeepClone(),
                },
            }));
    }

    private Task Refusable(HttpContext ctx, string? refusal, Func<JsonObject, JsonObject> reply)
    {
        if (refusal is not null) return Refused(ctx, 409, refusal);
        var body = Calls.LastOrDefault(c => c.Call == "POST " + ctx.Request.Path).Body;
        return Json(ctx, reply(string.IsNullOrEmpty(body) ? new JsonObject() : JsonNode.Parse(body) as JsonObject ?? new JsonObject()));
    }

    private static Task Refused(HttpContext ctx, int status, string code)
    {
        ctx.Response.StatusCode = status;
        return ctx.Response.WriteAsync(new JsonObject { ["code"] = code }.ToJsonString());
    }
}
