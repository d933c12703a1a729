// Stand-in for the cloud money and staff API paths, used by tests only: receipt sending, the
// staff shift lookup and tips declaration, the schedule and shift-change requests. It records every
// call and answers from what the test set.
using System.Collections.Concurrent;
using System.Text.Json.Nodes;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Logging;

namespace DravaTra.Stubs.CloudApi;

/// <summary>The money/staff API on 127.0.0.1 with a free port.</summary>
public sealed class MoneyApiServer : IAsyncDisposable
{
    private readonly WebApplication _app;

    /// <summary>Every request as ("METHOD /path?query", body).</summary>
    public ConcurrentQueue<(string Call, string Body)> Calls { get; } = new();

    /// <summary>Status and error code for <c>POST /receipts/send</c>; 200 answers with a sent copy.</summary>
    public (int Status, string? Code) SendReply { get; set; } = (200, null);

    /// <summary>What <c>GET /staff/shifts</c> and <c>GET /staff/schedule</c> return.</summary>
    public JsonArray Shifts { get; set; } = [];

    /// <summary>Shift-change idempotency keys already taken: a repeat answers 409 "duplicate".</summary>
    public HashSet<string> SeenKeys { get; } = [];

    public string ApiBase { get; private set; } = "";

    private MoneyApiServer()
    {
        var builder = WebApplication.CreateSlimBuilder();
        builder.WebHost.UseUrls("http://127.0.0.1:0");
        builder.Logging.ClearProviders();
        _app = builder.Build();
        _app.Use(async (ctx, next) =>
        {
            var body = await new StreamReader(ctx.Request.Body).ReadToEndAsync();
            Calls.Enqueue((ctx.Request.Method + " " + ctx.Request.Path + ctx.Request.QueryString, body));
            ctx.Items["body"] = body;
            await next(ctx);
        });
        _app.MapPost("/receipts/send", ctx =>
        {
            if (SendReply.Status != 200) return Reply(ctx, SendReply.Status, new JsonObject { ["code"] = SendReply.Code });
            var req = JsonNode.Parse((string)ctx.Items["body"]!)!;
            var to = req["to"]?.ToString();
            return Reply(ctx, 200, new JsonObject
            {
                ["sent"] = 1,
                ["toMasked"] = to is null ? null : to[..1] + "***",
                ["link"] = "https://r.example/" + req["receiptId"],
            });
        });
        _app.MapGet("/staff/shifts", ctx => Reply(ctx, 200, new JsonObject { ["shifts"] = Shifts.DeepClone() }));
        _app.MapGet("/staff/schedule", ctx => Reply(ctx, 200, new JsonObject { ["shifts"] = Shifts.DeepClone() }));
        _app.MapPost("/staff/shifts/{id}/tips", ctx => Reply(ctx, 200, new JsonObject { ["ok"] = true }));
        _app.MapPost("/staff/shift-changes", ctx =>
        {
            var key = JsonNode.Parse((string)ctx.Items["body"]!)?["idempotencyKey"]?.ToString() ?? "";
            return SeenKeys.Add(key)
                ? Reply(ctx, 200, new JsonObject { ["id"] = "sc_1" })
                : Reply(ctx, 409, new JsonObject { ["code"] = "duplicate" });
        });
    }

    public static async Task<MoneyApiServer> StartAsync()
    {
        var s = new MoneyApiServer();
        await s._app.StartAsync();
        s.ApiBase = s._app.Urls.First();
        return s;
    }

    private static Task Reply(HttpContext ctx, int status, JsonObject body)
    {
        if (!ctx.Request.Headers.Authorization.ToString().StartsWith("Bearer ", StringComparison.Ordinal)) status = 401;
        ctx.Response.StatusCode = status;
        ctx.Response.ContentType = "application/json";
        return ctx.Response.WriteAsync(body.ToJsonString());
    }

    public async ValueTask DisposeAsync() => await _app.DisposeAsync();
}
