using System.Text.Json;
using System.Text.Json.Serialization;

namespace Garvora.Core.Json;

/// <summary>The JSON settings of the cloud files: camelCase names, case-insensitive reading, numbers as strings accepted, nulls not written.</summary>
public static class GarvoraJson
{
    public static JsonSerializerOptions Options { get; } = new(JsonSerializerDefaults.Web)
    {
        DefaultIgnoreCondition = JsonIgnoreCondition.WhenWritingNull,
        NumberHandling = JsonNumberHandling.AllowReadingFromString,
    };

    public static T? Deserialize<T>(string json) => JsonSerializer.Deserialize<T>(json, Options);
}
