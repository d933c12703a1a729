using System.Globalization;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace Garvora.Orders.KitchenPaper;

/// <summary>Kitchen routing: the stations, their printers and station sets from the KDS settings, and which lines go where.</summary>
public static class KitchenStations
{
    /// <summary>A station set: the stations that work while it is on (manually, or by its schedule) and stand-ins for the others.</summary>
    public sealed record StationSet(string Id, string? LocationId, bool Active, IReadOnlyList<string> StationIds,
        IReadOnlyList<(DayOfWeek? Day, TimeSpan From, TimeSpan To)> Schedule, IReadOnlyDictionary<string, string> Redirects);

    /// <summary>The KDS settings the register prints by.</summary>
    public sealed record Settings(IReadOnlyList<KitchenStation> Stations, IReadOnlyList<KitchenStationPrinter> StationPrinters,
        IReadOnlyList<StationSet> StationSets);

    /// <summary>Reads the KDS settings JSON; null, bad JSON or missing parts give empty lists.</summary>
    public static Settings ParseSettings(string? json)
    {
        JsonObject? root = null;
        try { root = string.IsNullOrWhiteSpace(json) ? null : JsonNode.Parse(json) as JsonObject; }
        catch (JsonException) { }
        IEnumerable<JsonObject> Arr(JsonObject? o, string key) => (o?[key] as JsonArray)?.OfType<JsonObject>() ?? [];
        var stations = Arr(root, "stations")
            .Where(s => Str(s, "id") is not null)
            .Select(s => new KitchenStation(Str(s, "id")!, Str(s, "name") ?? Str(s, "id")!, Strs(s, "categoryIds"), Str(s, "locationId")))
            .ToList();
        var printers = Arr(root, "stationPrinters")
            .Where(p => Str(p, "stationId") is not null)
            .Select(p => new KitchenStationPrinter(Str(p, "stationId")!, Str(p, "locationId"), Str(p, "deviceId"),
                Str(p, "backupDeviceId"), (int)(Num(p, "width") ?? 42), Str(p, "codepage"),
                p["otherStations"] is JsonValue v && v.TryGetValue(out bool b) ? b : null,
                Num(p, "untilMs") is { } u ? (long)u : null,
                !(p["enabled"] is JsonValue e && e.TryGetValue(out bool en) && !en)))
            .ToList();
        var sets = Arr(root, "stationSets")
            .Where(s => Str(s, "id") is not null)
            .Select(s => new StationSet(Str(s, "id")!, Str(s, "locationId"),
                s["active"] is JsonValue a && a.TryGetValue(out bool act) && act, Strs(s, "stationIds"),
                Arr(s, "schedule").Select(Window).Where(w => w is not null).Select(w => w!.Value).ToList(),
                (s["redirects"] as JsonObject)?.Where(kv => kv.Value is JsonValue).ToDictionary(kv => kv.Key, kv => kv.Value!.ToString())
                    ?? new Dictionary<string, string>()))
            .ToList();
        return new Settings(stations, printers, sets);
    }

    /// <summary>
    /// Which of the location's stations are off at <paramref name="localNow"/>: the location's set that is on
    /// (switched on by hand first, else the first whose schedule covers the time) keeps its stations working and
    /// turns the others off, each to its stand-in. Without such a set every station works.
    /// </summary>
    public static KitchenStationActivity Activity(IReadOnlyList<KitchenStation> stations, IReadOnlyList<StationSet> sets,
        string locationId, DateTime localNow)
    {
        var mine = sets.Where(s => string.IsNullOrEmpty(s.LocationId) || s.LocationId == locationId).ToList();
        var on = mine.FirstOrDefault(s => s.Active) ?? mine.FirstOrDefault(s => s.Schedule.Any(w => Covers(w, localNow)));
        if (on is null) return new KitchenStationActivity(new Dictionary<string, string?>());
        var working = new HashSet<string>(on.StationIds, StringComparer.Ordinal);
        var off = new Dictionary<string, string?>(StringComparer.Ordinal);
        foreach (var st in stations.Where(st => !working.Contains(st.Id)))
            off[st.Id] = on.Redirects.TryGetValue(st.Id, out var to) && working.Contains(to) ? to : null;
        return new KitchenStationActivity(off);
    }

    /// <summary>This register's printer for a station at the location: the first enabled one whose assignment has not run out.</summary>
    public static KitchenStationPrinter? PosPrinter(IReadOnlyList<KitchenStationPrinter> printers, string stationId,
        string locationId, long nowMs) =>
        printers.FirstOrDefault(p => p.Enabled && p.StationId == stationId
            && (string.IsNullOrEmpty(p.LocationId) || p.LocationId == locationId)
            && (p.UntilMs is null || p.UntilMs > nowMs));

    /// <summary>
    /// The lines a station prints: its own (by category; all lines for a station without categories) unless it is
    /// off, plus the lines of off stations it stands in for. Child lines (modifiers, combo parts) follow their parent.
    /// </summary>
    public static List<KitchenTicketLine> PrintLines(KitchenStation station, IReadOnlyList<KitchenStation> all,
        KitchenStationActivity activity, IReadOnlyList<KitchenTicketLine> lines)
    {
        bool Owns(KitchenStation st, KitchenTicketLine l) =>
            st.CategoryIds.Count == 0 || (l.CategoryId is { } c && st.CategoryIds.Contains(c));
        var sources = new List<KitchenStation>();
        if (!activity.Off.ContainsKey(station.Id)) sources.Add(station);
        sources.AddRange(all.Where(st => st.Id != station.Id && activity.Off.TryGetValue(st.Id, out var to) && to == station.Id));
        var byId = lines.GroupBy(l => l.LineId).ToDictionary(g => g.Key, g => g.First());
        KitchenTicketLine Root(KitchenTicketLine l)
        {
            var seen = new HashSet<string>();
            while (l.ParentLineId is { } p && byId.TryGetValue(p, out var parent) && seen.Add(p)) l = parent;
            return l;
        }
        return lines.Where(l => sources.Any(st => Owns(st, Root(l)))).ToList();
    }

    private static bool Covers((DayOfWeek? Day, TimeSpan From, TimeSpan To) w, DateTime now)
    {
        var t = now.TimeOfDay;
        if (w.From <= w.To) return (w.Day is null || w.Day == now.DayOfWeek) && t >= w.From && t < w.To;
        // An overnight window (22:00–02:00) belongs to the day it starts on.
        return (w.Day is null || w.Day == now.DayOfWeek) && t >= w.From
            || (w.Day is null || w.Day == now.AddDays(-1).DayOfWeek) && t < w.To;
    }

    private static (DayOfWeek? Day, TimeSpan From, TimeSpan To)? Window(JsonObject o)
    {
        if (!TimeSpan.TryParseExact(Str(o, "from") ?? "", @"hh\:mm", CultureInfo.InvariantCulture, out var from)
            || !TimeSpan.TryParseExact(Str(o, "to") ?? "", @"hh\:mm", CultureInfo.InvariantCulture, out var to)) return null;
        // Days are 1 (Monday) … 7 (Sunday); none means every day.
        DayOfWeek? day = Num(o, "day") is { } d && d is >= 1 and <= 7 ? (DayOfWeek)((int)d % 7) : null;
        return (day, from, to);
    }

    private static string? Str(JsonObject o, string key) =>
        o[key] is JsonValue v && v.TryGetValue(out string? s) && !string.IsNullOrWhiteSpace(s) ? s : null;

    private static double? Num(JsonObject o, string key) => OrdersJson.Num(o[key]);

    private static List<string> Strs(JsonObject o, string key) =>
        (o[key] as JsonArray)?.OfType<JsonValue>().Select(v => v.TryGetValue(out string? s) ? s : null)
            .Where(s => !string.IsNullOrEmpty(s)).Select(s => s!).ToList() ?? [];
}
