using Garvora.Auth.Net;
using Garvora.Auth.Session;
using Garvora.Auth.Social;
using Garvora.Auth.Storage;
using Garvora.Platform;

namespace Garvora.Auth;

/// <summary>
/// What an app signs in with: the HTTP sender, the secret store, the sign-in gateway, the session
/// over it (one for the app's life, always reading the signed-in account), the account's object
/// storage and disk cache, the declared staff access and the brand contour. Files go under
/// <c>dataDir</c> (the app's data root; a temp folder when none is given).
/// </summary>
public sealed class AuthServices
{
    public AuthServices(AuthHttp http, ISecretStore secrets, Func<BrandInfo> brand, SocialAppConfig social, Func<long>? clock = null,
        string? dataDir = null)
    {
        Http = http;
        Secrets = secrets;
        Social = social;
        Gateway = new SignInGateway(http, brand, secrets, social.ClientId, clock);
        Sessions = new SessionManager(Gateway, brand, http, secrets);
        var root = dataDir ?? Path.Combine(Path.GetTempPath(), "garvora-auth");
        Cache = new SessionCache(Path.Combine(root, "cache", "auth"), () => Sessions.CacheAccountKey, clock);
        Contour = new BrandContour(Path.Combine(root, "contour.json"), brand);
        Gateway.Changed += () =>
        {
            if (Gateway.IsSignedIn) Contour.Stick();
        };
    }

    public AuthHttp Http { get; }
    public ISecretStore Secrets { get; }
    public SocialAppConfig Social { get; }
    public SignInGateway Gateway { get; }
    public SessionManager Sessions { get; }

    /// <summary>The account's object storage (same as <see cref="SessionManager.Storage"/>).</summary>
    public CloudStorage Storage => Sessions.Storage();

    public SessionCache Cache { get; }
    public BrandContour Contour { get; }
    public StaffScope StaffScope { get; } = new();

    /// <summary>Local copies are kept per signed-in account (the session's cache key is the account id).</summary>
    public bool PerAccountCache { get; private set; }

    public void UsePerAccountCache() => PerAccountCache = true;
}
