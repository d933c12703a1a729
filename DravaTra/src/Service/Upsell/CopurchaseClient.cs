using System.Text.Json;
using System.Text.Json.Nodes;
using Garvora.Auth.Session;
using Garvora.Core.Storage;

namespace DravaTra.Service.Upsell;

/// <summary>
/// The co-purchase table of a location's storage prefix (<c>{prefix}/analytics/copurchase.json</c> in the account's data
/// bucket: <c>{itemId: [{itemId, orders}]}</c>), read once and kept for the session. A table that cannot be read is
/// empty and is asked again on the next load after <see cref="RetryAfter"/>.
/// </summary>
public sealed class CopurchaseClient(IS3Storing storage, SessionManager sessions)
{
    public static readonly TimeSpan RetryAfter = TimeSpan.FromMinutes(5);

    private readonly Dictionary<string, IReadOnlyDictionary<string, IReadOnlyList<CopurchaseEntry>>> _tables = new(StringComparer.Ordinal);
    private readonly Dictionary<string, DateTime> _failedAt = new(StringComparer.Ordinal);

    public static string Key(string prefix) => prefix.TrimEnd('/') + "/analytics/copurchase.json";

    /// <summary>The table already loaded for the prefix; null before the first successful load.</summary>
    public IReadOnlyDictionary<string, IReadOnlyList<CopurchaseEntry>>? Peek(string prefix)
    {
        lock (_tables) return _tables.GetValueOrDefault(prefix);
    }

    public async Task<IReadOnlyDictionary<string, IReadOnlyList<CopurchaseEntry>>> LoadAsync(string prefix, CancellationToken ct)
    {
        lock (_tables)
        {
            if (_tables.TryGetValue(prefix, out var known)) return known;
            if (_failedAt.TryGetValue(prefix, out var at) && DateTime.UtcNow - at < RetryAfter) return Empty;
        }
        try
        {
            var table = Parse(await storage.DownloadTextAsync(sessions.Brand.DataBucket, Key(prefix), ct).ConfigureAwait(false));
            lock (_tables) _tables[prefix] = table;
            return table;
        }
        catch (Exception ex) when (ex is HttpRequestException or IOException or JsonException or InvalidOperationException)
        {
            lock (_tables) _failedAt[prefix] = DateTime.UtcNow;
            return Empty;
        }
    }

    private static readonly IReadOnlyDictionary<string, IReadOnlyList<CopurchaseEntry>> Empty =
        new Dictionary<string, IReadOnlyList<CopurchaseEntry>>();

    internal static IReadOnlyDictionary<string, IReadOnlyList<CopurchaseEntry>> Parse(string text)
    {
        var table = new Dictionary<string, IReadOnlyList<CopurchaseEntry>>(StringComparer.Ordinal);
        if (JsonNode.Parse(text) is not JsonObject o) return table;
        foreach (var (id, list) in o)
        {
            table[id] = [.. (list as JsonArray ?? []).OfType<JsonObject>()
                .Select(e => (Id: e["itemId"] is JsonValue v && v.TryGetValue(out string? s) ? s : null,
                              Orders: e["orders"] is JsonValue n && n.TryGetValue(out int c) ? c : 0))
                .Where(e => !string.IsNullOrEmpty(e.Id) && e.Id != id && e.Orders > 0)
                .Select(e => new CopurchaseEntry(e.Id!, e.Orders))];
        }
        return table;
    }
}
