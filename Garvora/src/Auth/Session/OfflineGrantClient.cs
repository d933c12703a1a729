using System.Text.Json.Nodes;
using Garvora.Auth.Net;

namespace Garvora.Auth.Session;

/// <summary>A grant the cloud signs for one installation to keep working with the location's LAN while the cloud is away: the signed token and when it expires (Unix ms).</summary>
public sealed record OfflineGrant(string Token, long ExpiresAtMs);

/// <summary>
/// Keeps this installation's offline grant: the stored one while it is valid, renewed at
/// <c>POST {ApiBase}/lan/offline-grant</c> once less than <see cref="RenewBefore"/> is left. An
/// unreachable cloud (or a person not signed in now) leaves the stored grant in use until it expires;
/// 403 or 410 means the grant was revoked: it is dropped and <c>revoked</c> runs.
/// </summary>
public sealed class OfflineGrantClient(
    SecretOfflineGrantStore store,
    Func<ValueTask<string>> apiBase,
    Func<Task<string>> idToken,
    Func<string> installationId,
    Func<Task> revoked,
    AuthHttp? http = null,
    Func<long>? clock = null)
{
    public static readonly TimeSpan RenewBefore = TimeSpan.FromHours(12);
    private readonly AuthHttp _http = http ?? new AuthHttp();
    private readonly Func<long> _now = clock ?? (() => DateTimeOffset.UtcNow.ToUnixTimeMilliseconds());
    private readonly SemaphoreSlim _gate = new(1, 1);

    /// <summary>A valid grant, renewed first when due; null when there is none to use.</summary>
    public async Task<OfflineGrant?> CurrentAsync(CancellationToken ct = default)
    {
        await _gate.WaitAsync(ct).ConfigureAwait(false);
        try
        {
            var held = store.Load() is { } g && g.ExpiresAtMs > _now() ? g : null;
            if (held is not null && held.ExpiresAtMs - _now() > RenewBefore.TotalMilliseconds) return held;
            AuthReply reply;
            try
            {
                reply = await _http.PostJsonAsync((await apiBase().ConfigureAwait(false)).TrimEnd('/') + "/lan/offline-grant",
                    new JsonObject { ["installationId"] = installationId() }, await idToken().ConfigureAwait(false), ct).ConfigureAwait(false);
            }
            catch (Exception ex) when (AuthHttp.IsNetwork(ex) || ex is SignInException) { return held; }
            if (reply.Status is 403 or 410)
            {
                store.Clear();
                await revoked().ConfigureAwait(false);
                return null;
            }
            if (!reply.IsSuccess || reply.Json is not { } o || o["grant"] is not JsonValue g2 || !g2.TryGetValue<string>(out var token)
                || token.Length == 0) return held;
            var expires = o["expiresAt"] is JsonValue e && e.TryGetValue<long>(out var at) ? at : _now() + (long)TimeSpan.FromDays(3).TotalMilliseconds;
            var grant = new OfflineGrant(token, expires);
            store.Save(grant);
            return grant;
        }
        finally { _gate.Release(); }
    }
}
