using System.Net.Http.Headers;
using System.Text;
using System.Text.Json.Nodes;

namespace DravaTra.Card;

/// <summary>Withdraws a pairing the bridge granted under a certificate other than the one the cashier confirmed.</summary>
public static class LanPairAbandon
{
    /// <summary>
    /// Revokes the issued <paramref name="token"/> (<c>POST /pair/revoke</c>, authorised by the token itself) and reports the
    /// mismatch. With no token nothing was granted, so nothing needs withdrawing.
    /// </summary>
    public static async Task<LanPairOutcome<T>> MismatchAsync<T>(HttpClient http, string baseUrl, string presented, string? token, CancellationToken ct)
    {
        if (string.IsNullOrWhiteSpace(token)) return new LanPairOutcome<T>.FingerprintChanged(presented, true);
        try
        {
            using var req = new HttpRequestMessage(HttpMethod.Post, baseUrl + "/pair/revoke")
            {
                Content = new StringContent(new JsonObject { ["token"] = token }.ToJsonString(), Encoding.UTF8, "application/json"),
            };
            req.Headers.Authorization = new AuthenticationHeaderValue("Bearer", token);
            using var resp = await http.SendAsync(req, ct).ConfigureAwait(false);
            return new LanPairOutcome<T>.FingerprintChanged(presented, resp.IsSuccessStatusCode);
        }
        catch (Exception ex) when (ex is HttpRequestException or IOException or TaskCanceledException)
        {
            ct.ThrowIfCancellationRequested();
            return new LanPairOutcome<T>.FingerprintChanged(presented, false);
        }
    }
}
