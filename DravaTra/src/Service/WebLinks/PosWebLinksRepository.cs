/*
 * Reads and writes one JSON object per owner and location, keyed under the current owner's id on
 * each call. Reading runs the stored domains through PosWebLinks.ParseDomainsInput and filters
 * links against the result, up to MaxLinks. Saving checks the label, count and address rules and
 * throws rather than shortening the set.
 */
using System.Text.Json;
using System.Text.Json.Nodes;
using Garvora.Auth.Session;
using Garvora.Core.Storage;
using Garvora.Core.Support;

namespace DravaTra.Service.WebLinks;

/// <summary>
/// A location's web links in the account's data bucket, <c>users/{owner}/locations/{location}/web-links.json</c>:
/// <c>{domains: [..], links: [{id, label, url}]}</c>. A missing file is an empty set; a link the rules refuse is not
/// read. Saving needs writable storage and a set the rules accept.
/// </summary>
public sealed class PosWebLinksRepository(IS3Storing storage, SessionManager sessions, ICoreLog? log = null)
{
    public static string Key(string ownerId, string locationId) => $"users/{ownerId}/locations/{locationId}/web-links.json";

    public async Task<PosWebLinkSet> ReadAsync(string locationId, CancellationToken ct)
    {
        var key = Key(await sessions.CurrentOwnerIdAsync(ct).ConfigureAwait(false), locationId);
        string text;
        try { text = await storage.DownloadTextAsync(sessions.Brand.DataBucket, key, ct).ConfigureAwait(false); }
        catch (FileNotFoundException) { return PosWebLinkSet.Empty; }
        JsonObject? o;
        // Valid JSON whose root is not an object leaves o null, which yields no domains and no
        // links.
        try { o = JsonNode.Parse(text) as JsonObject; }
        catch (JsonException ex)
        {
            log?.Write(CoreLogLevel.Warn, "weblinks", "unreadable " + key, ex);
            return PosWebLinkSet.Empty;
        }
        var domains = PosWebLinks.ParseDomainsInput(string.Join('\n', Strings(o?["domains"]))).Domains;
        var links = (o?["links"] as JsonArray ?? []).OfType<JsonObject>()
            .Select(l => new PosWebLink(Str(l["id"]) ?? PosPaths.NewItemId(), Str(l["label"])?.Trim() ?? "", Str(l["url"])?.Trim() ?? ""))
            .Where(l => l.Label.Length > 0 && PosWebLinks.IsAllowed(l.Url, domains))
            .Take(PosWebLinks.MaxLinks).ToList();
        return new PosWebLinkSet(domains, links);
    }

    /// <summary>Writes the set; throws <see cref="InvalidOperationException"/> for read-only storage or a set the rules refuse.</summary>
    public async Task SaveAsync(string locationId, PosWebLinkSet set, CancellationToken ct)
    {
        // Read-only storage is refused before any validation or owner lookup.
        if (storage is not IS3Writing writer) throw new InvalidOperationException("web links: storage is read-only");
        if (set.Links.Count > PosWebLinks.MaxLinks || set.Links.Any(l => l.Label.Trim().Length == 0 || !PosWebLinks.IsAllowed(l.Url, set.Domains)))
            throw new InvalidOperationException("web links: the set breaks the link rules");
        var body = new JsonObject
        {
            ["domains"] = new JsonArray([.. set.Domains.Select(d => (JsonNode)d)]),
            ["links"] = new JsonArray([.. set.Links.Select(l => (JsonNode)new JsonObject { ["id"] = l.Id, ["label"] = l.Label.Trim(), ["url"] = l.Url.Trim() })]),
        };
        var key = Key(await sessions.CurrentOwnerIdAsync(ct).ConfigureAwait(false), locationId);
        await writer.UploadTextAsync(sessions.Brand.DataBucket, key, body.ToJsonString(), ct).ConfigureAwait(false);
    }

    private static IEnumerable<string> Strings(JsonNode? n) => (n as JsonArray ?? []).Select(Str).OfType<string>();

    private static string? Str(JsonNode? n) => n is JsonValue v && v.TryGetValue(out string? s) ? s : null;
}
