using System.Collections.Concurrent;
using System.Globalization;
using System.Text.Json.Nodes;
using Garvora.Core.Staff;
using Garvora.Orders.Data;

namespace DravaTra.Service.KitchenPause;

/// <summary>
/// The kitchen pause in the cloud: <c>GET {ApiBase}/kitchen-pause?locationId=…</c> reads it, <c>POST {ApiBase}/kitchen-pause</c>
/// sets it; both answer <c>{paused, extraPrepMinutes, until, reason}</c>. The last answer per location is kept for labels
/// and for the offline dialog.
/// </summary>
public sealed class KitchenPauseClient
{
    private readonly StaffApi _api;
    private readonly ConcurrentDictionary<string, (PauseState State, DateTimeOffset At)> _last = new(StringComparer.Ordinal);

    private KitchenPauseClient(StaffApi api) => _api = api;

    public static KitchenPauseClient Of(StaffApi api) => new(api);

    /// <summary>The location's last known pause and when it was read; null before the first answer.</summary>
    public (PauseState State, DateTimeOffset At)? Last(string locationId) =>
        _last.TryGetValue(locationId, out var v) ? v : null;

    public Task<PauseOutcome> ReadAsync(string locationId, DateTimeOffset now, CancellationToken ct) =>
        CallAsync(locationId, now, () => _api.GetAsync("kitchen-pause?locationId=" + Uri.EscapeDataString(locationId), ct));

    /// <summary>Sends a pause request (<see cref="KitchenPauseLogic.Body"/>).</summary>
    public Task<PauseOutcome> SetAsync(JsonObject body, DateTimeOffset now, CancellationToken ct) =>
        CallAsync(body["locationId"]?.GetValue<string>() ?? "", now, () => _api.PostAsync("kitchen-pause", body, ct));

    private async Task<PauseOutcome> CallAsync(string locationId, DateTimeOffset now, Func<Task<JsonNode?>> call)
    {
        JsonNode? reply;
        try { reply = await call().ConfigureAwait(false); }
        catch (StaffApiException e) { return new PauseOutcome.Rejected(e.Status, e.ErrorCode); }
        var state = StateOf(reply as JsonObject);
        _last[locationId] = (state, now);
        return new PauseOutcome.Done(state);
    }

    private static PauseState StateOf(JsonObject? o)
    {
        var s = o?["state"] as JsonObject ?? o;
        bool paused = s?["paused"] is JsonValue p && p.TryGetValue(out bool b) && b;
        int extra = s?["extraPrepMinutes"] is JsonValue m && m.TryGetValue(out double d) ? (int)Math.Max(0, d) : 0;
        DateTimeOffset? until = s?["until"] is JsonValue u && u.TryGetValue(out string? us)
            && DateTimeOffset.TryParse(us, CultureInfo.InvariantCulture, DateTimeStyles.AssumeUniversal, out var at) ? at : null;
        string? reason = s?["reason"] is JsonValue r && r.TryGetValue(out string? rs) && rs.Length > 0 ? rs : null;
        return new PauseState(paused, extra, until, reason);
    }
}
