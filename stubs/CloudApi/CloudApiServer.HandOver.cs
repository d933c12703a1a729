// Stand-in for the money service's order log path, used by tests only: it keeps each log entry and applies its patch
// (e.g. handedOver) to the order it holds.
using System.Collections.Concurrent;
using System.Text.Json.Nodes;
using Microsoft.AspNetCore.Builder;

namespace DravaTra.Stubs.CloudApi;

public sealed partial class CloudApiServer
{
    /// <summary>Every <c>POST /orders/pos-log</c> body the register sent.</summary>
    public ConcurrentQueue<JsonObject> PosLogs { get; } = new();

    private void MapHandOver() =>
        _app.MapPost("/orders/pos-log", ctx => Answer(ctx, b =>
        {
            PosLogs.Enqueue(b);
            if (Orders.TryGetValue(b["orderId"]?.GetValue<string>() ?? "", out var o) && b["patch"] is JsonObject patch)
                foreach (var (key, value) in patch) o[key] = value?.DeepClone();
            return new JsonObject { ["ok"] = true };
        }));
}
