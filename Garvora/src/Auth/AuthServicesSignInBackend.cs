namespace Garvora.Auth;

/// <summary>The sign-in screen's link to <see cref="AuthServices"/>: the platform and organisation it signs in as.</summary>
public sealed class AuthServicesSignInBackend(AuthServices auth, string platform, string? org = null)
{
    public AuthServices Auth => auth;
    public string Platform => platform;
    public string? Org => org;
}
