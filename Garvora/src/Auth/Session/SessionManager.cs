using System.Text.Json;
using Garvora.Auth.Net;
using Garvora.Auth.Storage;
using Garvora.Core.Cache;
using Garvora.Core.Config;
using Garvora.Core.Net;
using Garvora.Core.Session;
using Garvora.Platform;

namespace Garvora.Auth.Session;

/// <summary>
/// The signed-in session over the sign-in gateway: the brand record, the account and person whose
/// local copies this device keeps, and the ID token (refreshed as it expires). When the cloud
/// refuses the session, it either ends (<see cref="SessionRevoked"/>: the person's caches go) or,
/// when <see cref="RetainIdentityOnRevoke"/> says so, goes dormant (<see cref="SessionDormant"/>):
/// the identity stays, remembered in the secret store, so the register can work on as a station.
/// </summary>
public sealed class SessionManager
{
    private const string DormantSecret = "session-dormant";
    private readonly SignInGateway _gateway;
    private readonly Func<BrandInfo> _brand;
    private readonly ISecretStore _secrets;
    private readonly CloudStorage _storage;
    private SignInTokens? _dormant;

    public SessionManager(SignInGateway gateway, Func<BrandInfo> brand, AuthHttp http, ISecretStore secrets)
    {
        _gateway = gateway;
        _brand = brand;
        _secrets = secrets;
        _storage = new CloudStorage(http, brand, CurrentIdTokenAsync);
        Tokens = new SessionTokens(() => gateway.Tokens);
        try { _dormant = secrets.Read(DormantSecret) is { } json ? JsonSerializer.Deserialize<SignInTokens>(json) : null; }
        catch (JsonException) { _dormant = null; }
        // A new sign-in or a sign-out ends a dormant identity; a refusal sets it again below.
        gateway.Changed += () => Park(null);
    }

    /// <summary>The signed-in brand record.</summary>
    public BrandInfo Brand => _brand();

    /// <summary>The signed-in brand record.</summary>
    public Task<BrandInfo> BrandAsync(CancellationToken ct = default)
    {
        ct.ThrowIfCancellationRequested();
        return Task.FromResult(_brand());
    }

    /// <summary>The brand's cloud WebSocket URL.</summary>
    public string WsUrl => Brand.WsUrl;

    public BrandCircuit CurrentCircuit => Brand.Circuit;

    /// <summary>True when the brand names a WebSocket (<c>ws://</c> or <c>wss://</c>) the register can hold open.</summary>
    public bool CloudWsEnabled => Uri.TryCreate(Brand.WsUrl, UriKind.Absolute, out var u) && u.Scheme is "ws" or "wss";

    /// <summary>The gateway's current tokens (<see cref="SessionTokens.Current"/> is null while signed out).</summary>
    public SessionTokens Tokens { get; }

    /// <summary>Key of the account whose local copies are kept: the signed-in or dormant account; null when none.</summary>
    public string? CacheAccountKey => (_gateway.Tokens ?? _dormant)?.AccountId;

    /// <summary>Key of the person on this register inside the account (<see cref="CacheScopes.Person"/>); null when none.</summary>
    public string? CachePersonKey =>
        CacheAccountKey is { } account ? CacheScopes.Person(account, Jwt.Claim(LastKnownIdToken, "sub")) : null;

    /// <summary>The last ID token known here, expired or not (the dormant one while the session is parked); for reading claims offline.</summary>
    public string? LastKnownIdToken => _gateway.Tokens?.IdToken ?? _dormant?.IdToken;

    /// <summary>Asked when the cloud refuses the session: true keeps the identity (dormant) instead of revoking it.</summary>
    public Func<bool>? RetainIdentityOnRevoke { get; set; }

    /// <summary>The cloud refused the session and the identity was kept.</summary>
    public event Action? SessionDormant;

    /// <summary>The cloud refused the session and the identity was dropped.</summary>
    public event EventHandler? SessionRevoked;

    /// <summary>True while the gateway holds a session (a dormant identity is not signed in).</summary>
    public Task<bool> IsSignedInAsync() => Task.FromResult(_gateway.IsSignedIn);

    /// <summary>A currently valid ID token of the signed-in person; a refusal ends or parks the session and rethrows.</summary>
    public async Task<string> CurrentIdTokenAsync(CancellationToken ct = default)
    {
        var before = _gateway.Tokens;
        try { return await _gateway.CurrentIdTokenAsync(ct).ConfigureAwait(false); }
        catch (SignInException) when (before is not null && _gateway.Tokens is null)
        {
            if (RetainIdentityOnRevoke?.Invoke() == true)
            {
                Park(before);
                SessionDormant?.Invoke();
            }
            else SessionRevoked?.Invoke(this, EventArgs.Empty);
            throw;
        }
    }

    /// <summary>
    /// The access token of the signed-in person (the token some circuits' handoffs carry), renewed with the ID token;
    /// the ID token stands in when the cloud issued no access token.
    /// </summary>
    public async Task<string> CurrentAccessTokenAsync(CancellationToken ct = default)
    {
        var idToken = await CurrentIdTokenAsync(ct).ConfigureAwait(false);
        return _gateway.Tokens?.AccessToken is { Length: > 0 } access ? access : idToken;
    }

    /// <summary>The current session's tokens when it was approved through a QR (device code) sign-in; null otherwise or signed out.</summary>
    public Task<SignInTokens?> CurrentQrSessionAsync(CancellationToken ct = default) =>
        Task.FromResult(_gateway.Tokens is { ByQr: true } t ? t : null);

    /// <summary>
    /// The owner account the person works for (<c>custom:ownerId</c>, else the person's own sub);
    /// while dormant, read from the kept token without the cloud.
    /// </summary>
    public async Task<string> CurrentOwnerIdAsync(CancellationToken ct = default)
    {
        var token = _gateway.Tokens is null && _dormant is { } d ? d.IdToken : await CurrentIdTokenAsync(ct).ConfigureAwait(false);
        return SessionClaims.OwnerId(token) ?? Jwt.Claim(token, "sub") ?? "";
    }

    /// <summary>
    /// Whether the cloud takes this session's writes: false while signed out or dormant. With
    /// <paramref name="refresh"/> the token is renewed first, and a refusal answers false; an
    /// unreachable cloud leaves the session as it is.
    /// </summary>
    public async Task<bool> WriterTrustAsync(bool refresh, CancellationToken ct = default)
    {
        if (!_gateway.IsSignedIn || !refresh) return _gateway.IsSignedIn;
        try
        {
            await CurrentIdTokenAsync(ct).ConfigureAwait(false);
            return true;
        }
        catch (SignInException) { return false; }
        catch (Exception ex) when (AuthHttp.IsNetwork(ex)) { return _gateway.IsSignedIn; }
    }

    /// <summary>
    /// At start: a saved session renews its token. A refusal ends or parks it; an unreachable
    /// cloud keeps it, so the register starts offline.
    /// </summary>
    public async Task RestoreAsync(CancellationToken ct = default)
    {
        if (!_gateway.IsSignedIn) return;
        try { await CurrentIdTokenAsync(ct).ConfigureAwait(false); }
        catch (SignInException) { }
        catch (Exception ex) when (AuthHttp.IsNetwork(ex)) { }
    }

    /// <summary>The session's object storage (the account's buckets, read with the ID token).</summary>
    public CloudStorage Storage() => _storage;

    private void Park(SignInTokens? tokens)
    {
        if (tokens is null && _dormant is null) return;
        _dormant = tokens;
        _secrets.Write(DormantSecret, tokens is null ? null : JsonSerializer.Serialize(tokens));
    }
}

/// <summary>The session's tokens as they stand: <see cref="Current"/> is null while signed out.</summary>
public sealed class SessionTokens(Func<SignInTokens?> current)
{
    public SignInTokens? Current => current();
}
