namespace Garvora.Auth.Social;

/// <summary>
/// The app's registration for social sign-in: its client id at the cloud and the URL scheme the
/// browser returns to (<c>&lt;Scheme&gt;://auth/callback?code=…</c>).
/// </summary>
public sealed record SocialAppConfig(string ClientId, string Scheme)
{
    public string RedirectUri => Scheme + "://auth/callback";
}
