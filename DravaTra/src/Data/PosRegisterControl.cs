using System.Text.Json.Nodes;
using DravaTra.Design.Draft;

namespace DravaTra.Data;

/// <summary>Reading the location's registers list.</summary>
public static class PosRegisterControl
{
    /// <summary>How often the register looks at the list.</summary>
    public static TimeSpan PollEvery { get; } = TimeSpan.FromSeconds(60);

    /// <summary>The registers document; null when the text is not a JSON object.</summary>
    public static JsonObject? Parse(string doc)
    {
        try { return JsonNode.Parse(doc) as JsonObject; }
        catch (System.Text.Json.JsonException) { return null; }
    }

    /// <summary>The ids of the workspaces the register keeps (none known: empty).</summary>
    public static IReadOnlyCollection<string> KeepIdsOf(PosWorkspaceSet? set) =>
        set?.Workspaces.Select(w => w.Id).Distinct(StringComparer.Ordinal).Order(StringComparer.Ordinal).ToList() ?? [];

    /// <summary>This register's entry of the document; null when it is not listed.</summary>
    public static JsonObject? EntryOf(JsonObject? doc, string deviceId) => doc?["registers"]?[deviceId] as JsonObject;

    /// <summary>
    /// The register's screen from its entry: retired (<c>status</c> "retired" or <c>retired</c>) with
    /// when and by whom; else a remote lock not yet acknowledged; else in service.
    /// </summary>
    public static PosRegisterScreen ScreenOf(JsonObject? entry)
    {
        static string? S(JsonNode? n) => n is JsonValue v && v.TryGetValue<string>(out var s) && s.Length > 0 ? s : null;
        if (entry is null) return PosRegisterScreen.None;
        var retired = S(entry["status"]) == "retired" || entry["retired"] is JsonValue r && r.TryGetValue<bool>(out var b) && b;
        if (retired)
            return new(PosRegisterState.Retired, new(S(entry["retiredAt"]), S(entry["retiredBy"]?["name"]) ?? S(entry["retiredBy"]), S(entry["retiredReason"])));
        if (entry["lock"] is JsonObject l && S(l["ackAt"]) is null)
            return new(PosRegisterState.Active, new(S(l["at"]), S(l["by"]?["name"]) ?? S(l["byName"]), S(l["reason"])));
        return PosRegisterScreen.None;
    }
}
