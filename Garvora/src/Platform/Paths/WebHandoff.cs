using System.Text.Json.Nodes;
using Garvora.Auth.Net;

namespace Garvora.Platform.Paths;

/// <summary>The result of asking for a web handoff code: the code, or the reason there is none.</summary>
public sealed record WebHandoffIssue(bool Ok, string? Code, string? Error);

/// <summary>
/// Auto-login into the back-office web from the register: the cloud issues a one-time code for
/// the signed-in owner (<c>POST {ApiBase}/auth/web-handoff</c>), and the web page opened with it
/// in the fragment trades it for a session.
/// </summary>
public static class WebHandoff
{
    public static async Task<WebHandoffIssue> IssueAsync(AuthHttp http, string apiBase, string? ownerToken,
        string adminWebBase, CancellationToken ct)
    {
        if (string.IsNullOrEmpty(ownerToken)) return new(false, null, "no_token");
        var reply = await http.PostJsonAsync(apiBase.TrimEnd('/') + "/auth/web-handoff",
            new JsonObject { ["origin"] = adminWebBase.TrimEnd('/') }, ownerToken, ct).ConfigureAwait(false);
        var obj = reply.Json;
        var code = obj?["code"] is JsonValue v && v.TryGetValue<string>(out var c) && c.Length > 0 ? c : null;
        if (reply.Status is >= 200 and < 300 && code is not null) return new(true, code, null);
        var error = obj?["error"] is JsonValue e && e.TryGetValue<string>(out var s) ? s : null;
        return new(false, null, error ?? $"http {reply.Status}");
    }

    /// <summary>
    /// The screen designer's address with the handoff code in the fragment (never sent to a
    /// server by the browser): <c>{admin}/{locale}/pos/?design=1&amp;device=..&amp;platform=..[&amp;location=..]#handoff={code}</c>.
    /// </summary>
    public static string PosDesignUrl(string adminWebBase, string locale, string? code, string deviceId, string platform,
        string? location)
    {
        var url = $"{adminWebBase.TrimEnd('/')}/{locale}/pos/?design=1&device={Uri.EscapeDataString(deviceId)}&platform={Uri.EscapeDataString(platform)}";
        if (!string.IsNullOrEmpty(location)) url += "&location=" + Uri.EscapeDataString(location);
        return string.IsNullOrEmpty(code) ? url : url + "#handoff=" + Uri.EscapeDataString(code);
    }
}
