using Garvora.Auth.Session;
using Garvora.Sync;

namespace Garvora.UI.Strings;

/// <summary>
/// The till's identity as sync and the local copy see it: a person signed in, or — in station mode —
/// the account a dormant session still names, so the station keeps syncing between cashiers.
/// </summary>
public sealed class PosSessionView(SessionManager sessions, Func<bool> stationMode) : ISyncIdentity
{
    /// <summary>The session the view reads (for the local copy's identity).</summary>
    internal SessionManager Sessions => sessions;

    /// <summary>Whether the device has an identity to sync under now.</summary>
    public async Task<bool> IsSignedInAsync(CancellationToken ct = default)
    {
        if (await sessions.IsSignedInAsync().WaitAsync(ct).ConfigureAwait(false)) return true;
        return stationMode() && sessions.CacheAccountKey is not null;
    }
}
