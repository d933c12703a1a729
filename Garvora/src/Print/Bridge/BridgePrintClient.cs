using System.Net;
using System.Net.Http.Headers;
using System.Text;
using System.Text.Json.Nodes;
using Garvora.Device.Bridge;

namespace Garvora.Print.Bridge;

/// <summary>
/// Calls the bridge's HTTP API: receipt/kitchen/label print jobs (<c>POST /print</c>), the cash
/// drawer (<c>POST /drawer/open</c>) and any JSON command (fiscal, diagnostics), plus discovery
/// of the local bridge on 127.0.0.1 (<c>GET /health</c>). Failures are sorted for retry: a
/// request that never reached the bridge is <see cref="BridgeHttpReply.NotDelivered"/>, one that
/// was sent but not answered is <see cref="BridgeHttpReply.Broken"/>.
/// </summary>
public sealed class BridgePrintClient(TimeSpan? callTimeout = null, TimeSpan? timeout = null)
{
    /// <summary>Ports the local bridge listens on, tried in order.</summary>
    public static IReadOnlyList<int> CandidatePorts { get; set; } = [17625, 17626, 17627, 17628];

    private readonly TimeSpan _connect = callTimeout ?? TimeSpan.FromSeconds(3);
    private readonly TimeSpan _timeout = timeout ?? TimeSpan.FromSeconds(15);

    public Task<BridgeHttpReply> PostPrintAsync(BridgeLink link, JsonObject job, CancellationToken ct) =>
        PostJsonAsync(link, "/print", job, ct);

    public Task<BridgeHttpReply> OpenDrawerAsync(BridgeLink link, string locationId, CancellationToken ct) =>
        PostJsonAsync(link, "/drawer/open", new JsonObject { ["locationId"] = locationId }, ct);

    public async Task<BridgeHttpReply> PostJsonAsync(BridgeLink link, string path, JsonObject body, CancellationToken ct)
    {
        using var http = LanHttp.Client(link.Fingerprint, _timeout);
        using var req = new HttpRequestMessage(HttpMethod.Post, link.BaseUrl + path)
        {
            Content = new StringContent(body.ToJsonString(), Encoding.UTF8, "application/json"),
        };
        if (link.Token.Length > 0) req.Headers.Authorization = new AuthenticationHeaderValue("Bearer", link.Token);
        using var connect = CancellationTokenSource.CreateLinkedTokenSource(ct);
        connect.CancelAfter(_connect + _timeout);
        try
        {
            using var resp = await http.SendAsync(req, connect.Token).ConfigureAwait(false);
            var text = await resp.Content.ReadAsStringAsync(connect.Token).ConfigureAwait(false);
            return new BridgeHttpReply.Answered((int)resp.StatusCode, text);
        }
        catch (HttpRequestException ex) when (ex.HttpRequestError is HttpRequestError.ConnectionError
                                                  or HttpRequestError.NameResolutionError or HttpRequestError.SecureConnectionError)
        {
            return new BridgeHttpReply.NotDelivered(Reason(ex), ex);
        }
        catch (Exception ex) when (ex is HttpRequestException or IOException or OperationCanceledException)
        {
            ct.ThrowIfCancellationRequested();
            return new BridgeHttpReply.Broken(ex is OperationCanceledException ? "timeout" : Reason(ex));
        }
    }

    /// <summary>The port of the bridge on this computer, or null when none answers within the budget.</summary>
    public static async Task<int?> FindLocalBridgeAsync(int totalMs, CancellationToken ct)
    {
        using var budget = CancellationTokenSource.CreateLinkedTokenSource(ct);
        budget.CancelAfter(totalMs);
        var probes = CandidatePorts.Select(p => HealthAsync(p, budget.Token)).ToList();
        foreach (var probe in probes)
        {
            if (await probe.ConfigureAwait(false) is not null)
            {
                ct.ThrowIfCancellationRequested();
                return CandidatePorts[probes.IndexOf(probe)];
            }
        }
        ct.ThrowIfCancellationRequested();
        return null;
    }

    /// <summary>The locations the local bridge serves (empty when it cannot be asked in time).</summary>
    public static async Task<IReadOnlySet<string>> LocalBridgeLocationsAsync(int port, int timeoutMs, CancellationToken ct)
    {
        using var budget = CancellationTokenSource.CreateLinkedTokenSource(ct);
        budget.CancelAfter(timeoutMs);
        var health = await HealthAsync(port, budget.Token).ConfigureAwait(false);
        ct.ThrowIfCancellationRequested();
        return (health?["locations"] as JsonArray)?
            .Select(n => n is JsonValue v && v.TryGetValue<string>(out var s) ? s : null)
            .OfType<string>().ToHashSet() ?? new HashSet<string>();
    }

    private static async Task<JsonObject?> HealthAsync(int port, CancellationToken ct)
    {
        try
        {
            using var http = LanHttp.Client(null, Timeout.InfiniteTimeSpan);
            using var resp = await http.GetAsync($"http://{BridgeLink.LoopbackHost}:{port}/health", ct).ConfigureAwait(false);
            if (resp.StatusCode != HttpStatusCode.OK) return null;
            return JsonNode.Parse(await resp.Content.ReadAsStringAsync(ct).ConfigureAwait(false)) as JsonObject;
        }
        catch (Exception ex) when (ex is HttpRequestException or IOException or OperationCanceledException or System.Text.Json.JsonException)
        {
            return null;
        }
    }

    private static string Reason(Exception ex) => string.IsNullOrEmpty(ex.Message) ? "network error" : ex.Message;
}
