using System.Text.Json;
using System.Text.Json.Nodes;
using Garvora.Auth.Net;
using Garvora.Platform;

namespace Garvora.Auth;

/// <summary>
/// Tokens of a signed-in person: the ID token, the refresh token and when the ID token expires (Unix ms); the access
/// token when the cloud issues one, and whether the session was approved through a QR (device code) sign-in.
/// </summary>
public sealed record SignInTokens(string IdToken, string RefreshToken, long ExpiresAtMs, string? AccountId,
    string? AccessToken = null, bool ByQr = false);

/// <summary>A sign-in call the cloud refused: its HTTP status and error code.</summary>
public sealed class SignInException(int status, string code) : Exception($"sign-in refused: {status} {code}")
{
    public int Status { get; } = status;
    public string Code { get; } = code;
}

/// <summary>A device code to show the person: enter <see cref="UserCode"/> at <see cref="VerificationUrl"/>.</summary>
public sealed record DeviceCodeStart(string DeviceCode, string UserCode, string VerificationUrl, int IntervalSeconds, long ExpiresAtMs);

/// <summary>
/// Sign-in against the cloud (<c>{ApiBase}/auth/…</c>): password, social callback and device code,
/// token refresh and sign-out. The tokens are kept in the secret store, so a restart stays signed
/// in; <see cref="CurrentIdTokenAsync"/> refreshes the ID token a minute before it expires.
/// </summary>
public sealed class SignInGateway(AuthHttp http, Func<BrandInfo> brand, ISecretStore secrets, string clientId, Func<long>? clock = null)
{
    private const string Secret = "session";
    private readonly Func<long> _now = clock ?? (() => DateTimeOffset.UtcNow.ToUnixTimeMilliseconds());
    private readonly SemaphoreSlim _refresh = new(1, 1);
    private SignInTokens? _tokens = Load(secrets);

    public SignInTokens? Tokens => _tokens;

    public bool IsSignedIn => _tokens is not null;

    /// <summary>Raised after every sign-in and sign-out.</summary>
    public event Action? Changed;

    public Task<SignInTokens> SignInWithPasswordAsync(string email, string password, CancellationToken ct = default) =>
        TokenCallAsync("/auth/sign-in", new JsonObject { ["email"] = email.Trim(), ["password"] = password, ["client"] = clientId }, ct);

    /// <summary>
    /// Where the browser starts a social sign-in (<c>{ApiBase}/auth/social/start</c>); the cloud sends
    /// it back to <paramref name="redirectUri"/>, which <see cref="CompleteSocialAsync"/> completes.
    /// </summary>
    public string SocialStartUrl(string redirectUri, string? language) =>
        brand().ApiBase.TrimEnd('/') + "/auth/social/start?client=" + Uri.EscapeDataString(clientId)
        + "&redirect_uri=" + Uri.EscapeDataString(redirectUri) + (language is { Length: > 0 } l ? "&lang=" + Uri.EscapeDataString(l) : "");

    /// <summary>Completes a social sign-in from the browser's return URL (<c>scheme://auth/callback?code=…&amp;state=…</c>).</summary>
    public Task<SignInTokens> CompleteSocialAsync(string callbackUrl, CancellationToken ct = default)
    {
        var query = new Uri(callbackUrl).Query.TrimStart('?').Split('&', StringSplitOptions.RemoveEmptyEntries)
            .Select(p => p.Split('=', 2)).ToDictionary(p => Uri.UnescapeDataString(p[0]), p => p.Length > 1 ? Uri.UnescapeDataString(p[1]) : "");
        if (query.TryGetValue("error", out var error)) throw new SignInException(400, error);
        if (!query.TryGetValue("code", out var code) || code.Length == 0) throw new SignInException(400, "no_code");
        var body = new JsonObject { ["code"] = code, ["client"] = clientId };
        if (query.TryGetValue("state", out var state)) body["state"] = state;
        return TokenCallAsync("/auth/social/exchange", body, ct);
    }

    public async Task<DeviceCodeStart> StartDeviceCodeAsync(string platform, IReadOnlyList<string> roles, CancellationToken ct = default)
    {
        var body = new JsonObject { ["client"] = clientId, ["platform"] = platform, ["as"] = new JsonArray(roles.Select(r => (JsonNode)r!).ToArray()) };
        var o = await PostAsync("/auth/device-code", body, null, ct).ConfigureAwait(false);
        var interval = o["interval"]?.GetValue<int>() ?? 5;
        return new DeviceCodeStart(Str(o, "deviceCode"), Str(o, "userCode"), Str(o, "verificationUrl"), interval,
            _now() + (o["expiresIn"]?.GetValue<long>() ?? 600) * 1000);
    }

    /// <summary>One poll of a device code: the tokens once approved, null while still waiting.</summary>
    public async Task<(SignInTokens Tokens, JsonObject? Device)?> PollDeviceCodeAsync(string deviceCode, CancellationToken ct = default)
    {
        var reply = await SendAsync("/auth/device-code/token", new JsonObject { ["deviceCode"] = deviceCode }, null, ct).ConfigureAwait(false);
        if (reply.Status is 428 || reply.Status == 400 && ErrorOf(reply) == "authorization_pending") return null;
        var o = Ok(reply);
        return (Keep(o, byQr: true), o["device"] as JsonObject);
    }

    /// <summary>A valid ID token, refreshed first when it expires within a minute.</summary>
    public async Task<string> CurrentIdTokenAsync(CancellationToken ct = default)
    {
        var t = _tokens ?? throw new SignInException(401, "signed_out");
        if (t.ExpiresAtMs - 60_000 > _now()) return t.IdToken;
        await _refresh.WaitAsync(ct).ConfigureAwait(false);
        try
        {
            t = _tokens ?? throw new SignInException(401, "signed_out");
            if (t.ExpiresAtMs - 60_000 > _now()) return t.IdToken;
            var reply = await SendAsync("/auth/refresh", new JsonObject { ["refreshToken"] = t.RefreshToken }, null, ct).ConfigureAwait(false);
            if (reply.Status is 400 or 401 or 403)
            {
                Clear();
                throw new SignInException(reply.Status, ErrorOf(reply) ?? "refresh_refused");
            }
            var o = Ok(reply);
            if (o["refreshToken"] is null) o["refreshToken"] = t.RefreshToken;
            if (o["accountId"] is null && t.AccountId is not null) o["accountId"] = t.AccountId;
            return Keep(o, t.ByQr).IdToken;
        }
        finally { _refresh.Release(); }
    }

    /// <summary>Ends the session at the cloud (best effort) and forgets the tokens here.</summary>
    public async Task SignOutAsync(CancellationToken ct = default)
    {
        if (_tokens is { } t)
        {
            try { await SendAsync("/auth/sign-out", new JsonObject { ["refreshToken"] = t.RefreshToken }, t.IdToken, ct).ConfigureAwait(false); }
            catch (Exception ex) when (ex is HttpRequestException or IOException or TaskCanceledException) { }
        }
        Clear();
    }

    private async Task<SignInTokens> TokenCallAsync(string path, JsonObject body, CancellationToken ct) =>
        Keep(await PostAsync(path, body, null, ct).ConfigureAwait(false));

    private async Task<JsonObject> PostAsync(string path, JsonObject body, string? bearer, CancellationToken ct) =>
        Ok(await SendAsync(path, body, bearer, ct).ConfigureAwait(false));

    private Task<AuthReply> SendAsync(string path, JsonObject body, string? bearer, CancellationToken ct) =>
        http.PostJsonAsync(brand().ApiBase.TrimEnd('/') + path, body, bearer, ct);

    private static JsonObject Ok(AuthReply reply)
    {
        if (reply.Status is < 200 or > 299) throw new SignInException(reply.Status, ErrorOf(reply) ?? "http_" + reply.Status);
        return JsonNode.Parse(reply.Body) as JsonObject ?? throw new SignInException(reply.Status, "bad_reply");
    }

    private static string? ErrorOf(AuthReply reply) => reply.Json?["error"]?.GetValue<string>();

    private SignInTokens Keep(JsonObject o, bool byQr = false)
    {
        var t = new SignInTokens(Str(o, "idToken"), Str(o, "refreshToken"),
            _now() + (o["expiresIn"]?.GetValue<long>() ?? 3600) * 1000, o["accountId"]?.GetValue<string>(),
            o["accessToken"]?.GetValue<string>(), byQr);
        _tokens = t;
        secrets.Write(Secret, JsonSerializer.Serialize(t));
        Changed?.Invoke();
        return t;
    }

    private void Clear()
    {
        _tokens = null;
        secrets.Write(Secret, null);
        Changed?.Invoke();
    }

    private static string Str(JsonObject o, string name) =>
        o[name]?.GetValue<string>() is { Length: > 0 } s ? s : throw new SignInException(200, "missing_" + name);

    private static SignInTokens? Load(ISecretStore secrets)
    {
        try { return secrets.Read(Secret) is { } json ? JsonSerializer.Deserialize<SignInTokens>(json) : null; }
        catch (JsonException) { return null; }
    }
}
