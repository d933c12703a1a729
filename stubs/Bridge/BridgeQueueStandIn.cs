// Stand-in for the bridge's print queue, used by tests only: GET /jobs lists Jobs, POST /jobs/cancel takes one off
// (404 not_found when it is gone, 409 printing when it is printing). With Old set the bridge knows no queue (404 on both).
// On 127.0.0.1 with a free port.
using System.Collections.Concurrent;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.Json.Nodes;

namespace DravaTra.Stubs.Bridge;

public sealed class BridgeQueueStandIn : IDisposable
{
    private readonly HttpListener _http = new();

    public BridgeQueueStandIn()
    {
        var probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        Port = ((IPEndPoint)probe.LocalEndpoint).Port;
        probe.Stop();
        _http.Prefixes.Add($"http://127.0.0.1:{Port}/");
        _http.Start();
        _ = Task.Run(LoopAsync);
    }

    public int Port { get; }
    /// <summary>The waiting jobs by op id, as the bridge lists them.</summary>
    public ConcurrentDictionary<string, JsonObject> Jobs { get; } = new();
    /// <summary>The op id the printer is printing now.</summary>
    public string? Printing { get; set; }
    public bool Old { get; set; }

    private async Task LoopAsync()
    {
        while (_http.IsListening)
        {
            HttpListenerContext ctx;
            try { ctx = await _http.GetContextAsync(); }
            catch (Exception) { return; }
            var body = ctx.Request.HasEntityBody ? JsonNode.Parse(ctx.Request.InputStream) as JsonObject : null;
            var (status, reply) = Old ? (404, Error("not_found")) : (ctx.Request.HttpMethod, ctx.Request.Url!.AbsolutePath) switch
            {
                ("GET", "/jobs") => (200, new JsonObject { ["jobs"] = new JsonArray([.. Jobs.Values.Select(j => j.DeepClone())]) }),
                ("POST", "/jobs/cancel") when body?["opId"]?.GetValue<string>() is { } id =>
                    id == Printing ? (409, Error("printing")) : Jobs.TryRemove(id, out _) ? (200, new JsonObject { ["ok"] = true }) : (404, Error("not_found")),
                _ => (404, Error("not_found")),
            };
            var bytes = Encoding.UTF8.GetBytes(reply.ToJsonString());
            ctx.Response.StatusCode = status;
            ctx.Response.ContentType = "application/json";
            await ctx.Response.OutputStream.WriteAsync(bytes);
            ctx.Response.Close();
        }
    }

    private static JsonObject Error(string code) => new() { ["error"] = code };

    public void Dispose() => _http.Close();
}
