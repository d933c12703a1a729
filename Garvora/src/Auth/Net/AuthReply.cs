using System.Text.Json;
using System.Text.Json.Nodes;

namespace Garvora.Auth.Net;

/// <summary>A raw HTTP reply: status, body bytes and the response headers.</summary>
public sealed record AuthReply(int Status, byte[] Body, IReadOnlyDictionary<string, string> Headers)
{
    /// <summary>The value of a response header (case-insensitive name), or null when absent.</summary>
    public string? Header(string name) =>
        Headers.FirstOrDefault(h => string.Equals(h.Key, name, StringComparison.OrdinalIgnoreCase)).Value;

    /// <summary>True for a 2xx status.</summary>
    public bool IsSuccess => Status is >= 200 and <= 299;

    /// <summary>The body as a JSON object; null when it is empty or not an object.</summary>
    public JsonObject? Json
    {
        get
        {
            if (Body.Length == 0) return null;
            try { return JsonNode.Parse(Body) as JsonObject; }
            catch (JsonException) { return null; }
        }
    }
}
