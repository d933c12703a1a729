using System.Text.Json;

namespace Garvora.Core.Cache;

/// <summary>The saved choice memory: its scope, the shift it belongs to, and the remembered values by choice id.</summary>
public sealed record PosChoiceMemoryState(PosChoiceScope Scope, string? ShiftId, IReadOnlyDictionary<string, string> Values);

/// <summary>JSON form of the choice memory kept in the register prefs.</summary>
public static class PosChoiceMemory
{
    private static readonly JsonSerializerOptions Json = new(JsonSerializerDefaults.Web);

    /// <summary>The saved memory; null when nothing is saved or the text is not a memory document.</summary>
    public static PosChoiceMemoryState? FromJson(string? json)
    {
        if (string.IsNullOrWhiteSpace(json)) return null;
        try
        {
            var s = JsonSerializer.Deserialize<PosChoiceMemoryState>(json, Json);
            return s?.Scope?.AccountId is null || s.Scope.LocationId is null ? null
                : s with { Values = s.Values ?? new Dictionary<string, string>() };
        }
        catch (JsonException) { return null; }
    }

    public static string ToJson(PosChoiceMemoryState state) => JsonSerializer.Serialize(state, Json);
}
