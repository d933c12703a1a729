using System.Text.Json;
using System.Text.Json.Nodes;
using Garvora.Auth.Session;
using Garvora.Core.Storage;
using Garvora.Platform.Paths;

namespace DravaTra.Catalog;

/// <summary>
/// Where a location's view settings live in the account's data bucket, and reading them: the file's text with its ETag
/// (so an unchanged file is not read again) and the settings composed from it.
/// </summary>
public sealed class PosViewSettingsRepository(IS3Storing storage, SessionManager sessions)
{
    /// <summary>The key of the account's kitchen (KDS and kitchen print) settings.</summary>
    public static string KdsPath(string ownerId) => $"users/{ownerId}/kds-settings.json";

    /// <summary>The key of a location's view and screen-design settings.</summary>
    public static string LocationPath(string ownerId, string locationId) => $"users/{ownerId}/locations/{locationId}/view.location.json";

    /// <summary>
    /// Reads the location's file: its text and ETag, or (null, same ETag) when the ETag is still <paramref name="ifNoneMatch"/>.
    /// A missing file throws <see cref="FileNotFoundException"/> as the storage does.
    /// </summary>
    public async Task<(string? Text, string? ETag)> ReadLiveAsync(string locationId, string? ifNoneMatch, CancellationToken ct)
    {
        var owner = await sessions.CurrentOwnerIdAsync(ct).ConfigureAwait(false);
        var key = LocationPath(owner, locationId);
        var bucket = sessions.Brand.DataBucket;
        if (storage is IS3ConditionalStoring conditional)
        {
            var (text, etag) = await conditional.DownloadTextWithEtagAsync(bucket, key, ct).ConfigureAwait(false);
            return etag is not null && etag == ifNoneMatch ? (null, etag) : (text, etag);
        }
        return (await storage.DownloadTextAsync(bucket, key, ct).ConfigureAwait(false), null);
    }

    /// <summary>The location's file as the local copy keeps it, without the network; null when none is kept or nobody is known.</summary>
    public string? PeekText(string locationId)
    {
        var token = sessions.LastKnownIdToken;
        var owner = Garvora.Core.Session.SessionClaims.OwnerId(token) ?? Garvora.Core.Net.Jwt.Claim(token, "sub");
        return owner is { Length: > 0 } ? storage.PeekText(sessions.Brand.DataBucket, LocationPath(owner, locationId)) : null;
    }

    /// <summary>The settings a file's text describes (not yet resolved for a device); null when the text is not a JSON object.</summary>
    public Task<PosViewSettings?> ComposeLiveAsync(string fileText, CancellationToken ct)
    {
        ct.ThrowIfCancellationRequested();
        JsonObject? file;
        try { file = JsonNode.Parse(fileText) as JsonObject; }
        catch (JsonException) { file = null; }
        return Task.FromResult(file is null ? null : PosViewSettings.Compose(file, null, null, null));
    }
}
