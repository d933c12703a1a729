// Stand-in for the local bridge agent, used by tests only: GET /health (id and locations),
// POST /print (the job lands in PrinterQueue; FailPrints makes the next jobs fail as an offline printer) and
// POST /drawer/open, on 127.0.0.1 with a free port. The card terminal and scale routes are in BridgeStandIn.Devices.cs.
using System.Collections.Concurrent;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.Json.Nodes;

namespace DravaTra.Stubs.Bridge;

public sealed partial class BridgeStandIn : IDisposable
{
    private readonly HttpListener _http = new();
    private readonly string[] _locations;

    public BridgeStandIn(params string[] locations)
    {
        _locations = locations;
        var probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        Port = ((IPEndPoint)probe.LocalEndpoint).Port;
        probe.Stop();
        _http.Prefixes.Add($"http://127.0.0.1:{Port}/");
        _http.Start();
        _ = Task.Run(LoopAsync);
    }

    public int Port { get; }
    public ConcurrentQueue<JsonObject> PrinterQueue { get; } = new();
    /// <summary>How many of the next print jobs fail with 503 <c>printer_offline</c>.</summary>
    public int FailPrints { get; set; }
    public ConcurrentQueue<string> DrawerKicks { get; } = new();

    private async Task LoopAsync()
    {
        while (_http.IsListening)
        {
            HttpListenerContext ctx;
            try { ctx = await _http.GetContextAsync(); }
            catch (Exception) { return; }
            var path = ctx.Request.Url!.AbsolutePath;
            var body = ctx.Request.HasEntityBody ? JsonNode.Parse(ctx.Request.InputStream) as JsonObject : null;
            var (status, reply) = (ctx.Request.HttpMethod, path) switch
            {
                ("GET", "/health") => (200, new JsonObject { ["deviceId"] = "bridge-1", ["locations"] = new JsonArray(_locations.Select(l => (JsonNode)l!).ToArray()) }),
                ("POST", "/print") when body is not null => Print(body),
                ("POST", "/drawer/open") when body?["locationId"] is not null => Kick(body),
                ("POST", "/display") when body is not null => Show(body),
                _ => Device(ctx.Request.HttpMethod, path, body),
            };
            var bytes = Encoding.UTF8.GetBytes(reply.ToJsonString());
            ctx.Response.StatusCode = status;
            ctx.Response.ContentType = "application/json";
            await ctx.Response.OutputStream.WriteAsync(bytes);
            ctx.Response.Close();
        }
    }

    private (int, JsonObject) Print(JsonObject job)
    {
        if (FailPrints > 0)
        {
            FailPrints--;
            return (503, new JsonObject { ["error"] = "printer_offline" });
        }
        PrinterQueue.Enqueue(job);
        return (200, new JsonObject { ["ok"] = true, ["jobId"] = "job-" + PrinterQueue.Count });
    }

    private (int, JsonObject) Kick(JsonObject body)
    {
        DrawerKicks.Enqueue(body["locationId"]!.GetValue<string>());
        return (200, new JsonObject { ["ok"] = true });
    }

    public void Dispose() => _http.Close();
}
