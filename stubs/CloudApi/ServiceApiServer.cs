// Stand-in for the cloud's order-screen service paths, used by tests only: the kitchen pause, the ad-screen
// operations, the guest directory by phone and call outcomes. It keeps the pause and the ad state in memory.
using System.Collections.Concurrent;
using System.Text.Json.Nodes;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Logging;

namespace DravaTra.Stubs.CloudApi;

/// <summary>The service API on 127.0.0.1 with a free port.</summary>
public sealed class ServiceApiServer : IAsyncDisposable
{
    private readonly WebApplication _app;
    private JsonObject _pause = new() { ["paused"] = false, ["extraPrepMinutes"] = 0 };

    /// <summary>Every request as ("METHOD /path?query", body).</summary>
    public ConcurrentQueue<(string Call, string Body)> Calls { get; } = new();

    /// <summary>Guests by phone for <c>GET /guests/by-phone</c>.</summary>
    public Dictionary<string, JsonObject> Guests { get; } = [];

    /// <summary>The ad state <c>POST /ad-monitor/ops</c> answers with.</summary>
    public JsonObject AdState { get; set; } = new();

    /// <summary>When set, the kitchen-pause and ad paths refuse with 403 "forbidden".</summary>
    public bool Forbidden { get; set; }

    public string ApiBase { get; private set; } = "";

    private ServiceApiServer()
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
        _app.MapGet("/kitchen-pause", ctx => Reply(ctx, 200, _pause));
        _app.MapPost("/kitchen-pause", ctx =>
        {
            if (Forbidden) return Reply(ctx, 403, new JsonObject { ["code"] = "forbidden" });
            _pause = JsonNode.Parse((string)ctx.Items["body"]!)!.AsObject();
            return Reply(ctx, 200, _pause);
        });
        _app.MapPost("/ad-monitor/ops", ctx => Forbidden
            ? Reply(ctx, 403, new JsonObject { ["code"] = "forbidden" })
            : Reply(ctx, 200, new JsonObject { ["state"] = AdState.DeepClone() }));
        _app.MapGet("/guests/by-phone", ctx => Guests.TryGetValue(ctx.Request.Query["phone"].ToString(), out var g)
            ? Reply(ctx, 200, new JsonObject { ["guest"] = g.DeepClone() })
            : Reply(ctx, 404, new JsonObject { ["code"] = "not_found" }));
        _app.MapPost("/calls/outcome", ctx => Reply(ctx, 200, new JsonObject { ["ok"] = true }));
    }

    public static async Task<ServiceApiServer> StartAsync()
    {
        var s = new ServiceApiServer();
        await s._app.StartAsync();
        s.ApiBase = s._app.Urls.First();
        return s;
    }

    private static Task Reply(HttpContext ctx, int status, JsonObject body)
    {
        ctx.Response.StatusCode = status;
        ctx.Response.ContentType = "application/json";
        return ctx.Response.WriteAsync(body.ToJsonString());
    }

    public async ValueTask DisposeAsync() => await _app.DisposeAsync();
}
