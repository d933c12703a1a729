using Garvora.Core.Cache;
using Garvora.Core.Net;
using Garvora.Core.Session;
using Garvora.Sync;
using Garvora.UI.Strings;

namespace Garvora.Orders.Signals;

/// <summary>Whose local copy the register reads: the cloud, the brand's domain, the account owner and the person.</summary>
public sealed record CacheIdentity(string Cloud, string Domain, string OwnerId, string Sub)
{
    /// <summary>The identity of the saved sign-in; null when the register has none to work under now.</summary>
    public static async Task<CacheIdentity?> CurrentAsync(PosSessionView view, CancellationToken ct = default)
    {
        if (!await view.IsSignedInAsync(ct).ConfigureAwait(false)) return null;
        var token = view.Sessions.LastKnownIdToken;
        var sub = Jwt.Claim(token, "sub");
        var owner = SessionClaims.OwnerId(token) ?? sub;
        if (string.IsNullOrEmpty(sub) || string.IsNullOrEmpty(owner)) return null;
        var brand = view.Sessions.Brand;
        return new CacheIdentity(SyncRuntime.CloudOf(brand), brand.Domain, owner, sub);
    }

    /// <summary>The person scope of the local copy: the account's hashed key and the person's sub.</summary>
    public string Key() => CacheScopes.Person(CacheScopes.Hash(Cloud + "|" + Domain + "|" + OwnerId), Sub);
}
