using Garvora.Core.Net;

namespace Garvora.Core.Session;

/// <summary>Session facts carried in the ID token.</summary>
public static class SessionClaims
{
    /// <summary>The owner (brand account) the person works for: <c>custom:ownerId</c>, else <c>custom:owner</c>; null when the token names none.</summary>
    public static string? OwnerId(string? idToken) =>
        Jwt.Claim(idToken, "custom:ownerId") is { Length: > 0 } o ? o
        : Jwt.Claim(idToken, "custom:owner") is { Length: > 0 } p ? p : null;
}
