using System.Text.Json.Nodes;
using Garvora.Auth;
using Garvora.Auth.Net;
using Garvora.Core.Config;

namespace DravaTra.App.Companions;

/// <summary>
/// The production <see cref="IPhoneLoginApprover"/>. It looks up and approves device-login codes at the brand's API with this station's signed-in identity: the access token on a vendor circuit, otherwise the ID token.
/// No token means not_authenticated, and a transport failure means network_error. An HTTP error carries the reply's code or error; without one it is "unavailable" (404/501) or http_&lt;status&gt;.
/// </summary>
public sealed class CloudPhoneLoginApprover(AuthHttp http, Func<CancellationToken, Task<BrandInfo>> brand,
    Func<CancellationToken, Task<string?>> idToken, Func<CancellationToken, Task<string?>> accessToken) : IPhoneLoginApprover
{
    public async Task<HandoffCard> LookupAsync(string userCode, CancellationToken ct = default)
        => PhoneHandoffRules.ParseCard(await CallAsync("lookup", new() { ["userCode"] = userCode }, ct).ConfigureAwait(false));

    public async Task ApproveAsync(string userCode, string @as, string? locationId, string? workspaceId, CancellationToken ct = default)
    {
        var body = new JsonObject { ["userCode"] = userCode, ["as"] = @as };
        // The location goes only with a device approval, and only when it is non-empty.
        if (@as == PhoneHandoffRules.AsDevice && !string.IsNullOrEmpty(locationId)) body["locationId"] = locationId;
        // A workspace id is only sent when it matches the workspace grammar.
        if (@as == PhoneHandoffRules.AsDevice && workspaceId is { } ws && PhoneHandoffRules.WorkspaceIdRe.IsMatch(ws)) body["workspaceId"] = ws;
        await CallAsync("approve", body, ct).ConfigureAwait(false);
    }

    private async Task<JsonObject> CallAsync(string op, JsonObject body, CancellationToken ct)
    {
        // Any failure getting the brand or a token, other than cancellation, is reported as
        // not_authenticated with status 401.
        BrandInfo b; string? token;
        try
        {
            b = await brand(ct).ConfigureAwait(false);
            token = b.Circuit == BrandCircuit.Vendor ? await accessToken(ct).ConfigureAwait(false) : await idToken(ct).ConfigureAwait(false);
        }
        catch (Exception e) when (e is not OperationCanceledException) { throw new PhoneLoginException("not_authenticated", 401); }
        // A null or empty token is treated the same way.
        if (string.IsNullOrEmpty(token)) throw new PhoneLoginException("not_authenticated", 401);
        AuthReply reply;
        try { reply = await http.PostJsonAsync(b.ApiBase.TrimEnd('/') + "/auth/device-code/" + op, body, token, ct, ClientIdentity.Headers()).ConfigureAwait(false); }
        catch (Exception e) when (e is not OperationCanceledException || !ct.IsCancellationRequested) { throw new PhoneLoginException("network_error", 0); }
        // A reply with no JSON body is read as empty, so the code falls back to the status.
        var o = reply.Json ?? new JsonObject();
        if (reply.IsSuccess) return o;
        // Example: a 500 with no code or error gives "http_500", and a 404 gives "unavailable".
        string code = PhoneHandoffRules.S(o, "code") ?? PhoneHandoffRules.S(o, "error")
            ?? (reply.Status is 404 or 501 ? "unavailable" : "http_" + reply.Status);
        throw new PhoneLoginException(code, reply.Status);
    }
}
