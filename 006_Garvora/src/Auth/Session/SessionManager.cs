using Garvora.Core.Config;

namespace Garvora.Auth.Session;

/// <summary>
/// The signed-in session: the brand record, the account whose local copies this device keeps, and
/// the ID token source of the sign-in (which refreshes the token as it expires).
/// </summary>
public sealed class SessionManager(BrandInfo brand, string? accountKey, Func<CancellationToken, Task<string>> idToken)
{
    /// <summary>The signed-in brand record.</summary>
    public Task<BrandInfo> BrandAsync(CancellationToken ct = default)
    {
        ct.ThrowIfCancellationRequested();
        return Task.FromResult(brand);
    }

    /// <summary>The brand's cloud WebSocket URL.</summary>
    public string WsUrl => brand.WsUrl;

    public BrandCircuit CurrentCircuit => brand.Circuit;

    /// <summary>Key of the account whose local copies are kept; null when none is signed in.</summary>
    public string? CacheAccountKey => accountKey;

    /// <summary>A currently valid ID token of the signed-in person.</summary>
    public Task<string> CurrentIdTokenAsync(CancellationToken ct = default) => idToken(ct);
}
