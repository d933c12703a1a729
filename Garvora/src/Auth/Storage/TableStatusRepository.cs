/*
 * Reads a location's table-status file from the owner's files and turns it into a
 * table-id-to-status map. FetchAsync reads the file through OwnerFiles, which tries the cloud
 * first and falls back to the local copy. It then hands the text to Parse and logs how many
 * statuses it found.
 */
using System.Text.Json.Nodes;
using Garvora.Auth.Session;
using Garvora.Core.Storage;
using Garvora.Core.Support;

namespace Garvora.Auth.Storage;

/// <summary>
/// Statuses staff set on a location's tables by hand (<c>users/{owner}/locations/{loc}/table-status.json</c>:
/// table code id → <c>{"status":…}</c> or the status text), e.g. cleaning or closed.
/// </summary>
public sealed class TableStatusRepository(IS3Storing storage, SessionManager sessions, ICoreLog? log = null)
{
    public static string FileOf(string locationId) => "locations/" + locationId + "/table-status.json";

    public async Task<IReadOnlyDictionary<string, string>> FetchAsync(string locationId, CancellationToken ct = default)
    {
        // If the cloud has no file, the result is an empty map. If neither the cloud nor a local
        // copy is reachable, OwnerFiles throws IOException.
        var map = await OwnerFiles.ReadAsync(storage, sessions, FileOf(locationId), Parse, new Dictionary<string, string>(), ct)
            .ConfigureAwait(false);
        log?.Info("hall", $"table statuses of {locationId}: {map.Count}");
        return map;
    }

    public static IReadOnlyDictionary<string, string> Parse(string text)
    {
        var map = new Dictionary<string, string>(StringComparer.Ordinal);
        // A top-level array or scalar gives an empty map instead of an error.
        if (JsonNode.Parse(text) is not JsonObject o) return map;
        foreach (var (table, value) in o)
        {
            // Example: {"T1":{"status":"cleaning"},"T2":"closed"} gives T1→cleaning and T2→closed.
            // Numbers and empty text are skipped.
            var status = value is JsonObject s ? s["status"] as JsonValue : value as JsonValue;
            if (status is not null && status.TryGetValue<string>(out var text2) && text2.Length > 0) map[table] = text2;
        }
        return map;
    }
}
