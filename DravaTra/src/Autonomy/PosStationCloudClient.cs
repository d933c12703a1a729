using System.Net.Http.Headers;
using System.Text;
using System.Text.Json.Nodes;
using Garvora.Core.Support;

namespace DravaTra.Autonomy;

/// <summary>
/// The station part of the cloud API at <c>{ApiBase}/autonomy/…</c>, with the signed-in person's
/// ID token as bearer. An error status throws <see cref="StationCloudException"/> carrying the
/// server's code; no token is a 401 without asking.
/// </summary>
public sealed class PosStationCloudClient(HttpClient http, Func<ValueTask<string>> apiBase, Func<string> domain, Func<Task<string?>> idToken)
{
    /// <summary>The brand's domain: the audience of the station's signed requests.</summary>
    public string Domain => domain();

    public async Task<JsonObject> PostAsync(string path, JsonObject body, CancellationToken ct = default)
    {
        var token = await idToken().ConfigureAwait(false);
        if (string.IsNullOrEmpty(token)) throw new StationCloudException(401, "not_signed_in");
        var url = (await apiBase().ConfigureAwait(false)).TrimEnd('/') + "/" + path.TrimStart('/');
        using var req = new HttpRequestMessage(HttpMethod.Post, url)
        {
            Content = new StringContent(body.ToJsonString(), Encoding.UTF8, "application/json"),
        };
        req.Headers.Authorization = new AuthenticationHeaderValue("Bearer", token);
        using var res = await http.SendAsync(req, ct).ConfigureAwait(false);
        var text = await res.Content.ReadAsStringAsync(ct).ConfigureAwait(false);
        JsonObject? reply = null;
        try { reply = string.IsNullOrWhiteSpace(text) ? null : JsonNode.Parse(text) as JsonObject; }
        catch (System.Text.Json.JsonException) { }
        if (!res.IsSuccessStatusCode)
            throw new StationCloudException((int)res.StatusCode,
                (string?)reply?["code"] ?? (string?)reply?["error"] ?? "http_" + (int)res.StatusCode);
        return reply ?? [];
    }
}
