using Garvora.Auth.Net;
using Garvora.Auth.Session;
using Garvora.Auth.Social;
using Garvora.Platform;

namespace Garvora.Auth;

/// <summary>
/// What an app signs in with: the HTTP sender, the secret store, the sign-in gateway and the
/// current session (rebuilt at each sign-in so it always carries the signed-in account).
/// </summary>
public sealed class AuthServices
{
    private readonly Func<BrandInfo> _brand;

    public AuthServices(AuthHttp http, ISecretStore secrets, Func<BrandInfo> brand, SocialAppConfig social, Func<long>? clock = null)
    {
        Http = http;
        Secrets = secrets;
        Social = social;
        _brand = brand;
        Gateway = new SignInGateway(http, brand, secrets, social.ClientId, clock);
        Sessions = NewSession();
        Gateway.Changed += () => Sessions = NewSession();
    }

    public AuthHttp Http { get; }
    public ISecretStore Secrets { get; }
    public SocialAppConfig Social { get; }
    public SignInGateway Gateway { get; }
    public SessionManager Sessions { get; private set; }

    /// <summary>Local copies are kept per signed-in account (the session's cache key is the account id).</summary>
    public bool PerAccountCache { get; private set; }

    public void UsePerAccountCache() => PerAccountCache = true;

    private SessionManager NewSession() =>
        new(_brand(), Gateway.Tokens?.AccountId, ct => Gateway.CurrentIdTokenAsync(ct));
}
