namespace Garvora.Auth.Net;

/// <summary>A raw HTTP reply: status, body bytes and the response headers.</summary>
public sealed record AuthReply(int Status, byte[] Body, IReadOnlyDictionary<string, string> Headers)
{
    /// <summary>The value of a response header (case-insensitive name), or null when absent.</summary>
    public string? Header(string name) =>
        Headers.FirstOrDefault(h => string.Equals(h.Key, name, StringComparison.OrdinalIgnoreCase)).Value;
}
