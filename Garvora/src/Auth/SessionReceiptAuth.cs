using Garvora.Auth.Session;

namespace Garvora.Auth;

/// <summary>The credentials of receipt lookups: the signed-in session's ID token.</summary>
public sealed class SessionReceiptAuth(SessionManager sessions)
{
    public Task<string> TokenAsync(CancellationToken ct) => sessions.CurrentIdTokenAsync(ct);
}
