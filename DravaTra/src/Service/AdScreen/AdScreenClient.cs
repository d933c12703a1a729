using System.Globalization;
using System.Text.Json.Nodes;
using Garvora.Core.Staff;
using Garvora.Orders.Data;

namespace DravaTra.Service.AdScreen;

/// <summary>
/// The location's ad screens in the cloud: <c>POST {ApiBase}/ad-monitor/ops</c> (<c>{locationId, ops}</c>) applies the
/// console's operations in order and answers the new state; with no operations it only reads it.
/// </summary>
public sealed class AdScreenClient(StaffApi api)
{
    /// <summary>Sends the operations; a refusal keeps <paramref name="state"/> as it was.</summary>
    public async Task<(AdOpsOutcome, AdScreenState)> RunAsync(string locationId, AdScreenState state, IReadOnlyList<JsonObject> ops,
        CancellationToken ct)
    {
        JsonNode? reply;
        try
        {
            reply = await api.PostAsync("ad-monitor/ops", new JsonObject
            {
                ["locationId"] = locationId,
                ["ops"] = new JsonArray([.. ops.Select(o => (JsonNode?)o.DeepClone())]),
            }, ct).ConfigureAwait(false);
        }
        catch (StaffApiException e) { return (new AdOpsOutcome.Rejected(e.Status, e.ErrorCode), state); }
        return (new AdOpsOutcome.Done(), StateOf(reply?["state"] as JsonObject ?? reply as JsonObject) ?? state);
    }

    /// <summary>Reads the state JSON (<c>{monitors, locationPause, exclusions, sources}</c>); null when it is not one.</summary>
    public static AdScreenState? StateOf(JsonObject? o)
    {
        if (o is null) return null;
        IEnumerable<JsonObject> Arr(string key) => (o[key] as JsonArray)?.OfType<JsonObject>() ?? [];
        return new AdScreenState(
            [.. Arr("monitors").Where(m => Str(m["id"]) is not null).Select(m => new AdMonitorView(Str(m["id"])!, Str(m["name"]) ?? Str(m["id"])!,
                m["enabled"] is not JsonValue e || !e.TryGetValue(out bool on) || on, PauseOf(m["pause"]),
                m["slides"] is JsonValue s && s.TryGetValue(out double n) ? (int)n : 0))],
            PauseOf(o["locationPause"]),
            [.. Arr("exclusions").Where(x => Str(x["itemId"]) is not null)
                .Select(x => new AdExclusion(Str(x["itemId"])!, Str(x["monitorId"]), Time(x["until"]), Str(x["reason"])))],
            [.. Arr("sources").Where(x => Str(x["id"]) is not null).Select(x => new AdScreenState.Source(Str(x["id"])!, Str(x["name"]) ?? ""))]);
    }

    private static AdPause PauseOf(JsonNode? n) => n is JsonObject p ? new AdPause(true, Time(p["until"]), Str(p["reason"])) : AdPause.None;

    private static string? Str(JsonNode? n) => n is JsonValue v && v.TryGetValue(out string? s) && s.Length > 0 ? s : null;

    private static DateTimeOffset? Time(JsonNode? n) =>
        Str(n) is { } s && DateTimeOffset.TryParse(s, CultureInfo.InvariantCulture, DateTimeStyles.AssumeUniversal, out var t) ? t : null;
}
