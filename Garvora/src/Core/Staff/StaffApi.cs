/*
 * Get, Post and Put all go through SendAsync, which asks for the base URL and the ID token on
 * every call, sends the request and reads the body as text. An error status becomes a
 * StaffApiException carrying the status and any code and message found in the body.
 */
using System.Net.Http.Headers;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;
using Garvora.Orders.Data;

namespace Garvora.Core.Staff;

/// <summary>
/// The staff/money REST API at <c>{ApiBase}</c> with the signed-in person's ID token as bearer.
/// Replies are JSON (null for an empty body); an error status throws <see cref="StaffApiException"/>.
/// </summary>
public sealed class StaffApi(HttpClient http, Func<CancellationToken, Task<string>> apiBase, Func<CancellationToken, Task<string>> idToken)
{
    /// <summary>Through the session's signed-in HTTP sender.</summary>
    public StaffApi(Garvora.Auth.Net.AuthHttp http, Func<CancellationToken, Task<string>> apiBase, Func<CancellationToken, Task<string>> idToken)
        : this(http.Client, apiBase, idToken) { }

    public Task<JsonNode?> GetAsync(string path, CancellationToken ct = default) => SendAsync(HttpMethod.Get, path, null, ct);

    public Task<JsonNode?> PostAsync(string path, JsonNode? body, CancellationToken ct = default) => SendAsync(HttpMethod.Post, path, body, ct);

    public Task<JsonNode?> PutAsync(string path, JsonNode? body, CancellationToken ct = default) => SendAsync(HttpMethod.Put, path, body, ct);

    private async Task<JsonNode?> SendAsync(HttpMethod method, string path, JsonNode? body, CancellationToken ct)
    {
        var url = (await apiBase(ct).ConfigureAwait(false)).TrimEnd('/') + "/" + path.TrimStart('/');
        using var req = new HttpRequestMessage(method, url);
        req.Headers.Authorization = new AuthenticationHeaderValue("Bearer", await idToken(ct).ConfigureAwait(false));
        if (body is not null) req.Content = new StringContent(body.ToJsonString(), Encoding.UTF8, "application/json");
        using var res = await http.SendAsync(req, ct).ConfigureAwait(false);
        // The body is read before the status check, so an error reply can still be parsed below.
        var text = await res.Content.ReadAsStringAsync(ct).ConfigureAwait(false);
        if (!res.IsSuccessStatusCode)
        {
            string? code = null, message = null;
            // A body that is not JSON leaves code and message null, and the exception is still
            // thrown.
            try
            {
                if (JsonNode.Parse(text) is JsonObject o)
                {
                    // The code comes from "code", else "error", and only when that value is a JSON
                    // string.
                    code = (o["code"] ?? o["error"]) is JsonValue c && c.TryGetValue<string>(out var s) ? s : null;
                    message = o["message"] is JsonValue m && m.TryGetValue<string>(out var ms) ? ms : null;
                }
            }
            catch (JsonException) { }
            // The message falls back to the code; when both are null, TrimEnd drops the trailing
            // space, giving "GET shifts: 500".
            throw new StaffApiException((int)res.StatusCode, code, $"{method} {path}: {(int)res.StatusCode} {message ?? code}".TrimEnd());
        }
        // A success body that is not JSON makes JsonNode.Parse throw.
        return string.IsNullOrWhiteSpace(text) ? null : JsonNode.Parse(text);
    }
}
