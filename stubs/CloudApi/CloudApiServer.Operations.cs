// Stand-in for the cloud paths of the register's operations, used by tests only: the offline station's registration,
// bundle and delegations, the walk-in queue, the shift task board, the staff time clock and the registers list's writes.
// State lives in memory.
using System.Text.Json.Nodes;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;

namespace DravaTra.Stubs.CloudApi;

public sealed partial class CloudApiServer
{
    /// <summary>The bundle the next <c>/autonomy/bundle</c> hands out; null answers the code <see cref="BundleCode"/>.</summary>
    public JsonObject? Bundle { get; set; }

    public string BundleCode { get; set; } = "no_bundle";

    /// <summary>The task board: <c>{"items":[…],"tags":[…]}</c>.</summary>
    public JsonObject TaskBoard { get; set; } = new() { ["items"] = new JsonArray(), ["tags"] = new JsonArray() };

    /// <summary>The day's shifts the time clock lists.</summary>
    public JsonArray ClockShifts { get; set; } = [];

    /// <summary>Open checks of whoever clocks out; a clock-out without <c>confirm</c> is refused while there are some.</summary>
    public int OpenChecks { get; set; }

    private void MapOperations()
    {
        _app.MapPost("/autonomy/stations", ctx => Json(ctx, new JsonObject { ["stationId"] = "st_1", ["now"] = DateTimeOffset.UtcNow.ToUnixTimeSeconds() }));
        _app.MapPost("/autonomy/bundle", ctx => Json(ctx, Bundle is { } b
            ? new JsonObject { ["bundle"] = b.DeepClone(), ["now"] = DateTimeOffset.UtcNow.ToUnixTimeSeconds() }
            : new JsonObject { ["code"] = BundleCode }));
        _app.MapPost("/autonomy/delegations", ctx => Json(ctx, new JsonObject { ["ok"] = true }));
        _app.MapPost("/waitlist", ctx => Json(ctx, new JsonObject { ["entry"] = Body(ctx)["entry"]?.DeepClone() }));
        _app.MapPost("/tasks/board", ctx => Json(ctx, (JsonObject)TaskBoard.DeepClone()));
        _app.MapPost("/tasks/toggle", ctx =>
        {
            var b = Body(ctx);
            var task = TaskBoard["items"]!.AsArray().OfType<JsonObject>().First(t => (string?)t["id"] == (string?)b["taskId"]);
            task["isDone"] = (bool?)b["done"];
            return Json(ctx, new JsonObject { ["task"] = task.DeepClone() });
        });
        _app.MapPost("/pos/registers/{action}", ctx => Json(ctx, new JsonObject { ["ok"] = true }));
        _app.MapGet("/staff/time-clock", ctx => Json(ctx, new JsonObject { ["shifts"] = ClockShifts.DeepClone() }));
        _app.MapPost("/staff/time-clock", ctx =>
        {
            var b = Body(ctx);
            if ((string?)b["pin"] == "0000")
            {
                ctx.Response.StatusCode = 403;
                return ctx.Response.WriteAsync("{\"code\":\"wrong_pin\"}");
            }
            if ((string?)b["action"] == "out" && OpenChecks > 0 && (bool?)b["confirm"] != true)
                return Json(ctx, new JsonObject { ["error"] = "open_checks", ["openChecks"] = OpenChecks, ["canConfirm"] = true });
            return Json(ctx, new JsonObject { ["shift"] = new JsonObject { ["id"] = "ws1", ["sub"] = (string?)b["sub"] }, ["review"] = "noted" });
        });
    }

    private JsonObject Body(HttpContext ctx) =>
        JsonNode.Parse(Calls.LastOrDefault(c => c.Call == ctx.Request.Method + " " + ctx.Request.Path).Body ?? "{}") as JsonObject ?? [];
}
