using System.Net.Http;
using System.Text.Json;
using System.Text.Json.Nodes;
using Garvora.Device.Bridge;
using Garvora.Print.Bridge;

namespace DravaTra.App.Session;

/// Bridge /devices discovery for the station paper printers: the bridge's
/// device list is best-effort — any transport failure, unparsable body or
/// non-OK status is a null answer.
public static class PosKitchenPrintPaper
{
    public static async Task<JsonNode?> DevicesAsync(PosSession s, CancellationToken ct)
    {
        try
        {
            // No device link means no device list.
            if (await s.Bridge.DeviceLinkAsync(ct, true).ConfigureAwait(false) is not { } link) return null;
            // A timeout surfaces as TaskCanceledException and is caught below.
            using var http = LanHttp.Client(link.Fingerprint, TimeSpan.FromSeconds(4));
            using var req = new HttpRequestMessage(HttpMethod.Get, link.BaseUrl + "/devices");
            // The Authorization header is sent only when a token exists.
            if (link.Token.Length > 0) req.Headers.Authorization = new("Bearer", link.Token);
            using var resp = await http.SendAsync(req, ct).ConfigureAwait(false);
            if (!resp.IsSuccessStatusCode) return null;
            return JsonNode.Parse(await resp.Content.ReadAsStringAsync(ct).ConfigureAwait(false));
        }
        catch (Exception e) when (e is HttpRequestException or IOException or TaskCanceledException or JsonException)
        {
            // If the caller's token caused the cancellation, OperationCanceledException is
            // rethrown. A timeout with the token still live returns null.
            ct.ThrowIfCancellationRequested(); // cancellation propagates
            return null;
        }
    }
}
