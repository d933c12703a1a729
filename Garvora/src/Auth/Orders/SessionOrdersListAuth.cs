using Garvora.Auth.Session;

namespace Garvora.Auth.Orders;

/// <summary>Where and as whom the orders list is read: the session's API base and ID token.</summary>
public sealed class SessionOrdersListAuth(SessionManager sessions)
{
    public async Task<string> ApiBaseAsync(CancellationToken ct) => (await sessions.BrandAsync(ct).ConfigureAwait(false)).ApiBase;

    public Task<string> TokenAsync(CancellationToken ct) => sessions.CurrentIdTokenAsync(ct);
}
