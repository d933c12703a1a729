// Stand-in for the cloud REST API, used by tests only. It serves the paths the telemetry queue,
// the device-log shipper and the support-diagnostic controller call, records every body it gets,
// and answers with the status the test sets.
using System.Collections.Concurrent;
using System.Text.Json.Nodes;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Logging;

namespace DravaTra.Stubs.CloudApi;

/// <summary>The cloud API on 127.0.0.1 with a free port.</summary>
public sealed partial class CloudApiServer : IAsyncDisposable
{
    private readonly WebApplication _app;

    /// <summary>Every request as ("METHOD /path", body).</summary>
    public ConcurrentQueue<(string Call, string Body)> Calls { get; } = new();

    /// <summary>Status for the telemetry paths.</summary>
    public int TelemetryStatus { get; set; } = 200;

    /// <summary>Whether a diagnostic upload offers the bridge a ticket.</summary>
    public bool OfferBridge { get; set; } = true;

    public string ApiBase { get; private set; } = "";

    private CloudApiServer()
    {
        var builder = WebApplication.CreateSlimBuilder();
        builder.WebHost.UseUrls("http://127.0.0.1:0");
        builder.Logging.ClearProviders();
        _app = builder.Build();
        _app.Use(async (ctx, next) =>
        {
            var body = await new StreamReader(ctx.Request.Body).ReadToEndAsync();
            Calls.Enqueue((ctx.Request.Method + " " + ctx.Request.Path, body));
            await next(ctx);
        });
        _app.MapPost("/telemetry/errors", ctx => Status(ctx, TelemetryStatus));
        _app.MapPost("/telemetry/device-logs", ctx => Status(ctx, TelemetryStatus));
        _app.MapPost("/remote/diag/self", ctx => Json(ctx, new JsonObject
        {
            ["request"] = new JsonObject { ["id"] = "dr_1", ["wantsBridge"] = true },
        }));
        _app.MapPost("/remote/diag/{id}/upload", (HttpContext ctx, string id) => Json(ctx, new JsonObject
        {
            ["ref"] = "R-" + id,
            ["bridge"] = OfferBridge ? new JsonObject { ["uploadUrl"] = "https://upload.invalid/" + id, ["ticket"] = "t1" } : null,
        }));
        _app.MapPost("/remote/diag/{id}/bridge", ctx => Json(ctx, new JsonObject { ["ok"] = true }));
        MapOrders();
        MapFeatures();
        MapCheckout();
        MapOperations();
        MapLoyalty();
        MapDelivery();
        MapSignals();
        MapHandOver();
        MapStaff();
    }

    public static async Task<CloudApiServer> StartAsync()
    {
        var s = new CloudApiServer();
        await s._app.StartAsync();
        s.ApiBase = s._app.Urls.First();
        return s;
    }

    private static Task Status(HttpContext ctx, int status)
    {
        ctx.Response.StatusCode = status;
        return Task.CompletedTask;
    }

    private static Task Json(HttpContext ctx, JsonObject body)
    {
        if (!ctx.Request.Headers.Authorization.ToString().StartsWith("Bearer ", StringComparison.Ordinal))
        {
            ctx.Response.StatusCode = 401;
            return ctx.Response.WriteAsync("{\"error\":\"unauthorized\"}");
        }
        ctx.Response.ContentType = "application/json";
        return ctx.Response.WriteAsync(body.ToJsonString());
    }

    public async ValueTask DisposeAsync() => await _app.DisposeAsync();
}
