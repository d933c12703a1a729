using System.Net.Http.Headers;
using System.Text.Json.Nodes;
using Garvora.Device.Bridge;
using Garvora.Print.Bridge;

namespace DravaTra.Service.PrintQueue;

/// <summary>
/// Carries the print-queue calls to the bridge the link points at (the local one on 127.0.0.1 or a paired LAN one):
/// <c>GET /jobs</c> directly, <c>POST /jobs/cancel</c> through <see cref="BridgePrintClient"/>. No link means no bridge.
/// </summary>
public sealed class BridgeLinkJobsTransport(Func<CancellationToken, Task<BridgeLink?>> link)
{
    private static readonly TimeSpan Timeout = TimeSpan.FromSeconds(5);

    /// <summary>The answer to <c>GET {path}</c>; null when no bridge is linked.</summary>
    public async Task<BridgeHttpReply?> GetAsync(string path, CancellationToken ct)
    {
        if (await link(ct).ConfigureAwait(false) is not { } to) return null;
        using var http = LanHttp.Client(to.Fingerprint, Timeout);
        using var req = new HttpRequestMessage(HttpMethod.Get, to.BaseUrl + path);
        if (to.Token.Length > 0) req.Headers.Authorization = new AuthenticationHeaderValue("Bearer", to.Token);
        try
        {
            using var resp = await http.SendAsync(req, ct).ConfigureAwait(false);
            return new BridgeHttpReply.Answered((int)resp.StatusCode, await resp.Content.ReadAsStringAsync(ct).ConfigureAwait(false));
        }
        catch (Exception ex) when (ex is HttpRequestException or IOException or TaskCanceledException && !ct.IsCancellationRequested)
        {
            return new BridgeHttpReply.NotDelivered(ex.Message, ex);
        }
    }

    /// <summary>The answer to <c>POST {path}</c> with a JSON body; null when no bridge is linked.</summary>
    public async Task<BridgeHttpReply?> PostAsync(string path, JsonObject body, CancellationToken ct) =>
        await link(ct).ConfigureAwait(false) is { } to
            ? await new BridgePrintClient(timeout: Timeout).PostJsonAsync(to, path, body, ct).ConfigureAwait(false)
            : null;
}
