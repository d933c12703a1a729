using System.Text.Json.Nodes;
using Garvora.Auth.Session;
using Garvora.Core.Storage;
using Garvora.Core.Support;

namespace Garvora.Auth.Storage;

/// <summary>
/// The account's product catalogue (<c>users/{owner}/products.json</c>: an array, or
/// <c>{"products":[…]}</c>), as JSON objects by id. A failed read keeps the last good catalogue.
/// </summary>
public sealed class ProductsRepository(IS3Storing storage, SessionManager sessions, ICoreLog? log = null)
{
    public const string File = "products.json";
    private IReadOnlyDictionary<string, JsonObject>? _last;

    /// <summary>The catalogue read last; null before the first read.</summary>
    public IReadOnlyDictionary<string, JsonObject>? Peek() => _last ?? OwnerFiles.Peek(storage, sessions, File, Parse);

    public async Task<IReadOnlyDictionary<string, JsonObject>> FetchAsync(CancellationToken ct = default)
    {
        try { return _last = await OwnerFiles.ReadAsync(storage, sessions, File, Parse, new Dictionary<string, JsonObject>(), ct).ConfigureAwait(false); }
        catch (IOException ex) when (_last is { } last)
        {
            log?.Warn("products", "catalogue read failed, the last one is kept", ex);
            return last;
        }
    }

    public static IReadOnlyDictionary<string, JsonObject> Parse(string text)
    {
        var node = JsonNode.Parse(text);
        var list = node as JsonArray ?? (node as JsonObject)?["products"] as JsonArray ?? [];
        var map = new Dictionary<string, JsonObject>(StringComparer.Ordinal);
        foreach (var p in list.OfType<JsonObject>())
            if (p["id"] is JsonValue v && v.TryGetValue<string>(out var id) && id.Length > 0) map.TryAdd(id, p);
        return map;
    }
}
