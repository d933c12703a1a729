using System.Net;
using System.Net.Http.Headers;
using System.Text;
using System.Text.Json.Nodes;

namespace Garvora.Core.Canon;

/// <summary>Result of a canonical write: the outcome and the HTTP status (0 when no answer came).</summary>
public sealed record LocationCanonWriteResult(LocationCanonOutcome Outcome, int Status);

/// <summary>
/// Writes a patch to one location's part of an owner's canonical settings document
/// (<c>POST {ApiBase}/canon/{document}</c>). The operation id makes a retry idempotent. The
/// client bounds each write by <see cref="Timeout"/> itself.
/// </summary>
public sealed class LocationCanonClient(HttpClient http)
{
    public TimeSpan Timeout { get; init; } = TimeSpan.FromSeconds(15);

    public static string NewOperationId() => Guid.NewGuid().ToString("N");

    public async Task<LocationCanonWriteResult> WriteAsync(string apiBase, string idToken, string document,
        string locationId, JsonNode patch, string operationId, CancellationToken ct = default)
    {
        using var cts = CancellationTokenSource.CreateLinkedTokenSource(ct);
        cts.CancelAfter(Timeout);
        var body = new JsonObject { ["locationId"] = locationId, ["operationId"] = operationId, ["patch"] = patch.DeepClone() };
        using var req = new HttpRequestMessage(HttpMethod.Post, apiBase.TrimEnd('/') + "/canon/" + Uri.EscapeDataString(document))
        {
            Content = new StringContent(body.ToJsonString(), Encoding.UTF8, "application/json"),
        };
        req.Headers.Authorization = new AuthenticationHeaderValue("Bearer", idToken);
        try
        {
            using var res = await http.SendAsync(req, cts.Token).ConfigureAwait(false);
            var outcome = res.IsSuccessStatusCode ? LocationCanonOutcome.Applied
                : res.StatusCode is HttpStatusCode.Forbidden or HttpStatusCode.Unauthorized ? LocationCanonOutcome.Denied
                : LocationCanonOutcome.WriteFailed;
            return new LocationCanonWriteResult(outcome, (int)res.StatusCode);
        }
        catch (Exception ex) when (!ct.IsCancellationRequested && ex is HttpRequestException or OperationCanceledException)
        {
            return new LocationCanonWriteResult(LocationCanonOutcome.WriteFailed, 0);
        }
    }
}
