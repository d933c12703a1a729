using System.Text;
using System.Text.Json;

namespace Garvora.Sync.Autonomy;

/// <summary>
/// Reads JSON that is about to be re-signed, refusing anything ambiguous: comments, trailing
/// commas, duplicate member names, trailing data. Objects come back as
/// <c>Dictionary&lt;string, object?&gt;</c>, arrays as <c>List&lt;object?&gt;</c>, whole
/// numbers as <see cref="long"/>, other numbers as <see cref="double"/>.
/// </summary>
public static class StrictJson
{
    /// <summary>The parsed value; null for null, and for text that is not strict JSON.</summary>
    public static object? Parse(string? json)
    {
        if (string.IsNullOrEmpty(json)) return null;
        var reader = new Utf8JsonReader(Encoding.UTF8.GetBytes(json),
            new JsonReaderOptions { CommentHandling = JsonCommentHandling.Disallow, AllowTrailingCommas = false });
        try
        {
            if (!reader.Read()) return null;
            var value = Read(ref reader);
            return reader.Read() ? null : value;
        }
        catch (Exception e) when (e is JsonException or FormatException or InvalidOperationException) { return null; }
    }

    private static object? Read(ref Utf8JsonReader r)
    {
        switch (r.TokenType)
        {
            case JsonTokenType.StartObject:
                var map = new Dictionary<string, object?>(StringComparer.Ordinal);
                while (r.Read() && r.TokenType != JsonTokenType.EndObject)
                {
                    var name = r.GetString()!;
                    r.Read();
                    if (!map.TryAdd(name, Read(ref r))) throw new FormatException($"duplicate member \"{name}\"");
                }
                return map;
            case JsonTokenType.StartArray:
                var list = new List<object?>();
                while (r.Read() && r.TokenType != JsonTokenType.EndArray) list.Add(Read(ref r));
                return list;
            case JsonTokenType.String: return r.GetString();
            case JsonTokenType.Number: return r.TryGetInt64(out var l) ? (object)l : r.GetDouble();
            case JsonTokenType.True: return true;
            case JsonTokenType.False: return false;
            case JsonTokenType.Null: return null;
            default: throw new FormatException($"unexpected {r.TokenType}");
        }
    }
}
