// Stand-in for the cloud orders API of the money service, used by tests only: it creates orders, adds rounds, saves
// drafts, takes order and line discounts, returns an order's lines, fires a held course, cancels an order, counts kitchen
// repeats and takes risk events. Orders live in memory.
using System.Collections.Concurrent;
using System.Text.Json.Nodes;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;

namespace DravaTra.Stubs.CloudApi;

public sealed partial class CloudApiServer
{
    private int _orderNumber;

    /// <summary>Orders by id, each with its lines as the register sent them.</summary>
    public ConcurrentDictionary<string, JsonObject> Orders { get; } = new();

    /// <summary>Status for the orders paths (set to an error status to refuse).</summary>
    public int OrdersStatus { get; set; } = 200;

    private void MapOrders()
    {
        _app.MapPost("/orders", ctx => OrderAsync(ctx, null));
        _app.MapPost("/orders/draft", ctx => OrderAsync(ctx, "draft"));
        _app.MapPost("/orders/round", ctx => OrderAsync(ctx, "open"));
        _app.MapPost("/orders/discount", ctx => Answer(ctx, _ => new JsonObject { ["ok"] = true }));
        _app.MapPost("/orders/line-discount", ctx => Answer(ctx, _ => new JsonObject { ["ok"] = true }));
        _app.MapPost("/orders/void-lines", ctx => Answer(ctx, _ => new JsonObject { ["ok"] = true }));
        _app.MapPost("/orders/move-targets", ctx => Answer(ctx, _ => new JsonObject { ["openBills"] = new JsonArray(), ["freeTables"] = new JsonArray() }));
        _app.MapPost("/orders/move-lines", ctx => Answer(ctx, _ => new JsonObject { ["ok"] = true }));
        _app.MapPost("/orders/get", ctx => Answer(ctx, b =>
            Orders.TryGetValue(b["orderId"]?.GetValue<string>() ?? "", out var o) ? o.DeepClone().AsObject() : new JsonObject()));
        _app.MapPost("/orders/fire-course", ctx => OrderChangeAsync(ctx, (order, body) =>
        {
            var fired = (body["lineIds"]?.AsArray() ?? []).Select(id => id?.GetValue<string>()).ToHashSet();
            foreach (var item in order["items"]!.AsArray().OfType<JsonObject>().Where(i => fired.Contains(i["lineId"]?.GetValue<string>())))
                item["held"] = false;
        }));
        _app.MapPost("/orders/cancel", ctx => OrderChangeAsync(ctx, (order, _) => order["status"] = "cancelled"));
        // An order sent to the kitchen again answers its count of repeats, the number of the latest.
        _app.MapPost("/orders/kitchen-repeat", ctx => OrderChangeAsync(ctx,
            (order, _) => order["kitchenRepeats"] = (order["kitchenRepeats"]?.GetValue<int>() ?? 0) + 1,
            order => new JsonObject { ["ok"] = true, ["reprint"] = order["kitchenRepeats"]!.DeepClone() }));
        _app.MapPost("/risk/events", ctx => Answer(ctx, _ => new JsonObject { ["ok"] = true }));
    }

    private Task OrderAsync(HttpContext ctx, string? status) => Answer(ctx, body =>
    {
        var id = body["orderId"]?.GetValue<string>() ?? "o_" + Interlocked.Increment(ref _orderNumber);
        var order = Orders.GetOrAdd(id, _ => new JsonObject { ["orderId"] = id, ["orderNumber"] = _orderNumber, ["items"] = new JsonArray() });
        var items = order["items"]!.AsArray();
        if (status == "draft" || order["status"]?.GetValue<string>() == "draft") items.Clear();      // a draft is saved or sent whole
        foreach (var item in body["items"]?.AsArray() ?? []) items.Add(item?.DeepClone());
        order["status"] = status ?? body["status"]?.GetValue<string>() ?? "open";
        return new JsonObject { ["orderId"] = id, ["orderNumber"] = order["orderNumber"]?.DeepClone() };
    });

    /// <summary>Changes a known order (an unknown one is refused with <c>not_found</c>) and answers ok, or what <paramref name="reply"/> makes of it.</summary>
    private Task OrderChangeAsync(HttpContext ctx, Action<JsonObject, JsonObject> change, Func<JsonObject, JsonObject>? reply = null) => Answer(ctx, body =>
    {
        if (!Orders.TryGetValue(body["orderId"]?.GetValue<string>() ?? "", out var order)) return new JsonObject { ["error"] = "not_found" };
        lock (order)
        {
            change(order, body);
            return reply?.Invoke(order) ?? new JsonObject { ["ok"] = true };
        }
    });

    private async Task Answer(HttpContext ctx, Func<JsonObject, JsonObject> reply)
    {
        if (OrdersStatus != 200)
        {
            ctx.Response.StatusCode = OrdersStatus;
            await ctx.Response.WriteAsync("{\"error\":\"refused\"}");
            return;
        }
        var body = Calls.LastOrDefault(c => c.Call == "POST " + ctx.Request.Path).Body;
        var parsed = string.IsNullOrEmpty(body) ? new JsonObject() : JsonNode.Parse(body) as JsonObject ?? new JsonObject();
        await Json(ctx, reply(parsed));
    }
}
