// Stand-in for the remote-support cloud, used by tests only: the coordinator's REST paths that
// Garvora.RemoteSession calls (offer, wait, extend, end, session log) and the relay WebSocket,
// where it plays the operator who acknowledges every frame and tree it receives.
using System.Collections.Concurrent;
using System.Net.WebSockets;
using System.Text;
using System.Text.Json.Nodes;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Logging;

namespace DravaTra.Stubs.RemoteCloud;

/// <summary>A coordinator and relay on 127.0.0.1 with a free port; one offer, one session.</summary>
public sealed class RemoteCloudServer : IAsyncDisposable
{
    private readonly WebApplication _app;
    private readonly string _token;
    private readonly string _waitId = Id("rw_"), _sessionId = Id("rs_"), _handle = Handle();
    private long _expiresAt = DateTimeOffset.UtcNow.AddMinutes(50).ToUnixTimeMilliseconds();
    private readonly long _capAt = DateTimeOffset.UtcNow.AddMinutes(120).ToUnixTimeMilliseconds();

    /// <summary>Every REST call, as "METHOD /path?query".</summary>
    public ConcurrentQueue<string> Calls { get; } = new();

    /// <summary>Every envelope the host sent through the relay, as JSON text.</summary>
    public ConcurrentQueue<string> Envelopes { get; } = new();

    public string ApiBase { get; private set; } = "";
    public string WsUrl { get; private set; } = "";
    public string SessionId => _sessionId;

    private RemoteCloudServer(string token)
    {
        _token = token;
        var builder = WebApplication.CreateSlimBuilder();
        builder.WebHost.UseUrls("http://127.0.0.1:0");
        builder.Logging.ClearProviders();
        _app = builder.Build();
        _app.UseWebSockets();
        _app.Use(async (ctx, next) =>
        {
            Calls.Enqueue(ctx.Request.Method + " " + ctx.Request.Path + ctx.Request.QueryString);
            await next(ctx);
        });
        _app.MapPost("/remote/offer", ctx => Reply(ctx, new JsonObject
        {
            ["status"] = "waiting", ["waitId"] = _waitId, ["expiresAt"] = Time(DateTimeOffset.UtcNow.AddMinutes(2).ToUnixTimeMilliseconds()),
        }));
        _app.MapGet("/remote/wait/{id}", (HttpContext ctx, string id) => id != _waitId
            ? Reply(ctx, new JsonObject { ["status"] = "expired" })
            : Reply(ctx, new JsonObject { ["status"] = "matched", ["session"] = Session(), ["handle"] = _handle }));
        _app.MapPost("/remote/extend", ctx =>
        {
            _expiresAt = Math.Min(_capAt, _expiresAt + 15 * 60_000);
            return Reply(ctx, new JsonObject { ["session"] = Session() });
        });
        _app.MapPost("/remote/end", ctx => Reply(ctx, new JsonObject { ["ok"] = true }));
        _app.MapPost("/remote/session/{id}/log", ctx => Reply(ctx, new JsonObject { ["ok"] = true }));
        _app.Map("/relay", RelayAsync);
    }

    public static async Task<RemoteCloudServer> StartAsync(string token)
    {
        var s = new RemoteCloudServer(token);
        await s._app.StartAsync();
        var url = s._app.Urls.First();
        s.ApiBase = url;
        s.WsUrl = "ws" + url["http".Length..] + "/relay";
        return s;
    }

    private Task Reply(HttpContext ctx, JsonObject body)
    {
        if (ctx.Request.Headers.Authorization != "Bearer " + _token)
        {
            ctx.Response.StatusCode = 401;
            return ctx.Response.WriteAsync("{\"error\":\"unauthorized\"}");
        }
        ctx.Response.ContentType = "application/json";
        return ctx.Response.WriteAsync(body.ToJsonString());
    }

    private JsonObject Session() => new()
    {
        ["id"] = _sessionId, ["state"] = "active", ["scope"] = "manage", ["relation"] = "root",
        ["operator"] = new JsonObject { ["name"] = "Support", ["kind"] = "partner", ["firm"] = "Garvora" },
        ["expiresAt"] = Time(_expiresAt), ["capAt"] = Time(_capAt),
    };

    // The relay: join with the session's handle, then ping/pong, and every rs.send is recorded
    // and, for frames and trees, acknowledged as the operator would.
    private async Task RelayAsync(HttpContext ctx)
    {
        if (!ctx.WebSockets.IsWebSocketRequest || ctx.Request.Query["type"] != "remote" || ctx.Request.Query["token"] != _token)
        {
            ctx.Response.StatusCode = 401;
            return;
        }
        using var ws = await ctx.WebSockets.AcceptWebSocketAsync();
        string? snap = null;
        while (await ReceiveAsync(ws) is { } text)
        {
            var msg = JsonNode.Parse(text)!.AsObject();
            switch ((string?)msg["action"])
            {
                case "rs.join" when (string?)msg["handle"] == _handle:
                    await SendAsync(ws, new JsonObject { ["type"] = "rs.joined", ["role"] = "host", ["peer"] = true });
                    await SendAsync(ws, new JsonObject { ["type"] = "rs.lease", ["ttlMs"] = 90_000 });
                    break;
                case "rs.join":
                    await SendAsync(ws, new JsonObject { ["type"] = "rs.error", ["code"] = "join_denied" });
                    break;
                case "rs.ping":
                    await SendAsync(ws, new JsonObject { ["type"] = "rs.pong", ["ts"] = msg["ts"]?.DeepClone() });
                    break;
                case "rs.send":
                    var env = msg["env"]!.AsObject();
                    Envelopes.Enqueue(env.ToJsonString());
                    var kind = (string?)env["kind"];
                    if (kind == "px.meta") snap = (string?)env["body"]!["snap"];
                    if (kind is "px.frame" or "ui.tree" && snap is not null)
                        await SendAsync(ws, new JsonObject { ["type"] = "rs.env", ["env"] = new JsonObject
                        {
                            ["version"] = 2, ["sessionId"] = _sessionId, ["epoch"] = env["epoch"]!.DeepClone(), ["kind"] = "ack",
                            ["body"] = new JsonObject
                            {
                                ["snap"] = snap, ["lastSeq"] = env["seq"]!.DeepClone(), ["rcv"] = env["seq"]!.DeepClone(),
                                ["queue"] = 0, ["bytes"] = 0, ["age"] = 0, ["visible"] = true,
                            },
                        } });
                    break;
                case "rs.leave":
                    await ws.CloseAsync(WebSocketCloseStatus.NormalClosure, "leave", CancellationToken.None);
                    return;
            }
        }
    }

    private static async Task<string?> ReceiveAsync(WebSocket ws)
    {
        var buf = new byte[64 * 1024];
        using var all = new MemoryStream();
        try
        {
            while (true)
            {
                var r = await ws.ReceiveAsync(buf, CancellationToken.None);
                if (r.MessageType == WebSocketMessageType.Close) return null;
                all.Write(buf, 0, r.Count);
                if (r.EndOfMessage) return Encoding.UTF8.GetString(all.ToArray());
            }
        }
        catch (WebSocketException) { return null; }
    }

    private static Task SendAsync(WebSocket ws, JsonObject frame) =>
        ws.SendAsync(Encoding.UTF8.GetBytes(frame.ToJsonString()), WebSocketMessageType.Text, true, CancellationToken.None);

    private static string Time(long ms) => DateTimeOffset.FromUnixTimeMilliseconds(ms).UtcDateTime.ToString("yyyy-MM-dd'T'HH:mm:ss.fff'Z'");

    private static string Id(string prefix) => prefix + string.Concat(Enumerable.Range(0, 24).Select(_ => "0123456789abcdefghijklmnopqrstuvwxyz"[Random.Shared.Next(36)]));

    private static string Handle() => Convert.ToBase64String(Guid.NewGuid().ToByteArray().Concat(Guid.NewGuid().ToByteArray()).ToArray())
        .TrimEnd('=').Replace('+', '-').Replace('/', '_')[..43];

    public async ValueTask DisposeAsync()
    {
        await _app.StopAsync();
        await _app.DisposeAsync();
    }
}
