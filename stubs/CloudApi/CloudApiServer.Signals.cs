// Stand-in for the cloud's signal endpoints, used by tests only: POST /signals/{kind} takes a journaled signal
// command ({opId, type, entity, actor, payload, envelope}) of the register's sync journal and keeps it.
using System.Collections.Concurrent;
using System.Text.Json.Nodes;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;

namespace DravaTra.Stubs.CloudApi;

public sealed partial class CloudApiServer
{
    /// <summary>Signal commands taken, as (kind, body).</summary>
    public ConcurrentQueue<(string Kind, JsonObject Body)> Signals { get; } = new();

    private void MapSignals() =>
        _app.MapPost("/signals/{kind}", (HttpContext ctx, string kind) =>
        {
            var command = LastBody(ctx);
            if (command["opId"] is null) return Status(ctx, 400);
            Signals.Enqueue((kind, command));
            return Json(ctx, new JsonObject { ["ok"] = true, ["opId"] = command["opId"]!.DeepClone() });
        });
}
