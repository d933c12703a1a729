using Garvora.Auth.Session;
using Garvora.Core.Json;
using Garvora.Core.Storage;
using Garvora.Core.Support;
using Garvora.Orders.Hall;

namespace Garvora.Auth.Storage;

/// <summary>
/// A location's published menu (<c>users/{owner}/locations/{loc}/menu.json</c>). Every good read is
/// kept in the account's disk cache, so <see cref="Peek"/> has the last menu at once on the next start,
/// before the network answers.
/// </summary>
public sealed class MenuRepository(IS3Storing storage, SessionManager sessions, SessionCache cache, ICoreLog? log = null)
{
    public static string FileOf(string locationId) => "locations/" + locationId + "/menu.json";

    /// <summary>The last menu kept on disk; null when none.</summary>
    public CdnMenu? Peek(string locationId) =>
        cache.Read("menu:" + locationId) is { } kept ? Parse(kept.Text) : null;

    /// <summary>The menu from the cloud (or the local copy when offline); null when the location has none published.</summary>
    public async Task<CdnMenu?> FetchAsync(string locationId, CancellationToken ct = default)
    {
        var text = await OwnerFiles.ReadAsync<string?>(storage, sessions, FileOf(locationId), t => t, null, ct).ConfigureAwait(false);
        if (text is null) return null;
        var menu = Parse(text);
        try { cache.Write("menu:" + locationId, text); }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException) { log?.Warn("menu", "menu not kept on disk", ex); }
        return menu;
    }

    private static CdnMenu? Parse(string text)
    {
        try { return GarvoraJson.Deserialize<CdnMenu>(text); }
        catch (System.Text.Json.JsonException) { return null; }
    }
}
