using System.Text.Encodings.Web;
using System.Text.Json;

namespace Garvora.RemoteSession.Contract;

public static class RsJson
{
    /// <summary>
    /// Relaxed escaping writes non-ASCII and HTML-sensitive characters as they are, and the output
    /// is compact.
    /// </summary>
    public static readonly JsonSerializerOptions Options = new()
    {
        Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping,
        WriteIndented = false,
    };

    public static string Text(System.Text.Json.Nodes.JsonNode node)
    {
        return node.ToJsonString(Options);
    }

    public static JsonElement El(System.Text.Json.Nodes.JsonNode node)
    {
        using var doc = JsonDocument.Parse(Text(node));
        // Clone keeps the element usable after the document is disposed.
        return doc.RootElement.Clone();
    }

    // JSON.parse equivalent: null on any parse failure. The default 64-depth
    // ceiling is raised to 128: well past any legit contract object, still
    // far from any stack risk.
    public static JsonElement? Parse(string text)
    {
        try
        {
            // Input nested deeper than 128 also fails parsing and gives null.
            using var doc = JsonDocument.Parse(text, new JsonDocumentOptions { MaxDepth = 128 });
            return doc.RootElement.Clone();
        }
        catch (JsonException)
        {
            return null;
        }
    }
}
