using System.Net;
using System.Net.Http.Headers;
using Garvora.Auth;
using Garvora.Core.Support;

namespace Garvora.Core.Net;

/// <summary>What the server says about one operation id: it applied it (with its answer), it never got it, or it could not be asked.</summary>
public enum OpsReceiptState { Found, Missing, Unknown }

/// <summary>The server's receipt of one operation: its state and, when found, the answer it gave.</summary>
public sealed record OpsReceipt(OpsReceiptState State, string? ReplyJson = null);

/// <summary>
/// Asks an RPC endpoint whether it applied an operation: <c>GET {endpoint}/ops/{operationId}</c>
/// with the session's ID token; 200 is the stored answer, 404 means the operation never arrived.
/// Used after a send whose answer was lost, so it is neither resent blindly nor dropped.
/// </summary>
public sealed class OpsReceiptHttp(SessionReceiptAuth auth, HttpClient? http, ICoreLog? log)
{
    private static readonly HttpClient Shared = new() { Timeout = TimeSpan.FromSeconds(20) };
    private readonly HttpClient _http = http ?? Shared;

    public async Task<OpsReceipt> FindAsync(string endpoint, string operationId, CancellationToken ct)
    {
        try
        {
            using var req = new HttpRequestMessage(HttpMethod.Get, endpoint.TrimEnd('/') + "/ops/" + Uri.EscapeDataString(operationId));
            req.Headers.Authorization = new AuthenticationHeaderValue("Bearer", await auth.TokenAsync(ct).ConfigureAwait(false));
            using var res = await _http.SendAsync(req, ct).ConfigureAwait(false);
            if (res.StatusCode == HttpStatusCode.NotFound) return new OpsReceipt(OpsReceiptState.Missing);
            if (res.IsSuccessStatusCode)
                return new OpsReceipt(OpsReceiptState.Found, await res.Content.ReadAsStringAsync(ct).ConfigureAwait(false));
            log?.Warn("rpc", $"квитанция операции {operationId}: HTTP {(int)res.StatusCode}");
            return new OpsReceipt(OpsReceiptState.Unknown);
        }
        catch (Exception ex) when (ex is HttpRequestException or IOException || ex is TaskCanceledException && !ct.IsCancellationRequested)
        {
            log?.Warn("rpc", $"квитанция операции {operationId} не получена", ex);
            return new OpsReceipt(OpsReceiptState.Unknown);
        }
    }
}
