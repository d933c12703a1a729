using System.Globalization;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace Garvora.Core.Canon;

/// <summary>A KDS station closed right now: its id and name.</summary>
public sealed record ClosedStation(string Id, string Name);

/// <summary>
/// Station sets of <c>kds-settings.json</c>. Shape: <c>stations</c> is a list of
/// <c>{id, name, locationId, closedUntil?}</c>; <c>stationSets.{locationId}</c> is
/// <c>{active, sets: [{id, name, switchable, closed: [stationId]}]}</c>. The active set's
/// <c>closed</c> stations are closed; so is a station whose <c>closedUntil</c> is still ahead.
/// </summary>
public static class KdsStationSetSwitch
{
    /// <summary>The settings root; null for empty text, anything but a JSON object, or broken JSON.</summary>
    public static JsonObject? ParseSettings(string? text)
    {
        if (string.IsNullOrWhiteSpace(text)) return null;
        try { return JsonNode.Parse(text) as JsonObject; }
        catch (JsonException) { return null; }
    }

    /// <summary>The location's sets marked switchable, with the active one flagged.</summary>
    public static IReadOnlyList<SwitchableStationSet> Switchable(JsonNode? stationSets, string locationId)
    {
        if (stationSets?[locationId] is not JsonObject loc || loc["sets"] is not JsonArray sets) return [];
        var active = Str(loc["active"]);
        return sets.OfType<JsonObject>()
            .Where(s => s["switchable"] is JsonValue v && v.TryGetValue<bool>(out var b) && b && Str(s["id"]) is { Length: > 0 })
            .Select(s => new SwitchableStationSet(Str(s["id"])!, Str(s["name"]) ?? Str(s["id"])!, Str(s["id"]) == active))
            .ToList();
    }

    /// <summary>
    /// The patch that makes <paramref name="setId"/> active at the location (null <paramref name="setId"/>:
    /// no set); null when the location has no sets or the set is not switchable there.
    /// </summary>
    public static JsonObject? Patch(JsonNode? stationSets, string locationId, string? setId)
    {
        if (stationSets?[locationId] is not JsonObject) return null;
        if (setId is not null && Switchable(stationSets, locationId).All(s => s.Id != setId)) return null;
        return new JsonObject { ["stationSets"] = new JsonObject { [locationId] = new JsonObject { ["active"] = setId } } };
    }

    /// <summary>The settings as the server has them after the patch: a copy of <paramref name="root"/> with the active set replaced.</summary>
    public static JsonObject ApplyLocally(JsonObject? root, string locationId, JsonObject patch)
    {
        var copy = root?.DeepClone() as JsonObject ?? new JsonObject();
        if (copy["stationSets"] is not JsonObject sets) copy["stationSets"] = sets = new JsonObject();
        if (sets[locationId] is not JsonObject loc) sets[locationId] = loc = new JsonObject();
        loc["active"] = patch["stationSets"]?[locationId]?["active"]?.DeepClone();
        return copy;
    }

    /// <summary>The location's stations closed at <paramref name="now"/> (local time).</summary>
    public static IReadOnlyList<ClosedStation> ClosedStations(JsonObject? root, string locationId, DateTime now)
    {
        if (root?["stations"] is not JsonArray stations) return [];
        var closedBySet = new HashSet<string>(StringComparer.Ordinal);
        if (root["stationSets"]?[locationId] is JsonObject loc && Str(loc["active"]) is { } active
            && loc["sets"] is JsonArray sets
            && sets.OfType<JsonObject>().FirstOrDefault(s => Str(s["id"]) == active)?["closed"] is JsonArray closed)
            closedBySet.UnionWith(closed.Select(Str).OfType<string>());
        return stations.OfType<JsonObject>()
            .Where(s => Str(s["locationId"]) == locationId && Str(s["id"]) is not null)
            .Where(s => closedBySet.Contains(Str(s["id"])!)
                || (DateTime.TryParse(Str(s["closedUntil"]), CultureInfo.InvariantCulture, DateTimeStyles.AssumeLocal, out var until) && until > now))
            .Select(s => new ClosedStation(Str(s["id"])!, Str(s["name"]) ?? Str(s["id"])!))
            .ToList();
    }

    private static string? Str(JsonNode? n) => n is JsonValue v && v.TryGetValue<string>(out var s) ? s : null;
}
