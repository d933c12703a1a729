using System.Text.Json.Nodes;
using Garvora.Core.Orders;

namespace DravaTra.Service.AdScreen;

/// <summary>The ad-screen console's operations (as JSON ops the cloud applies in order), durations and item search.</summary>
public static class AdScreenLogic
{
    /// <summary>An item found for taking off the screens.</summary>
    public sealed record Match(string SourceId, string Label);

    /// <summary>The test ids of the duration choices, in <see cref="AdDuration"/> order.</summary>
    public static IReadOnlyList<string> DurationIds { get; } =
        ["pos-ad-screen-duration-manual", "pos-ad-screen-duration-hour", "pos-ad-screen-duration-day"];

    /// <summary>When a duration ends from <paramref name="now"/>: null for manual, an hour on, or the next midnight of now's clock.</summary>
    public static DateTimeOffset? UntilFor(AdDuration duration, DateTimeOffset now) => duration switch
    {
        AdDuration.Hour => now.AddHours(1),
        AdDuration.Day => new DateTimeOffset(now.Date.AddDays(1), now.Offset),
        _ => null,
    };

    /// <summary>The screens' items and modifier options whose name holds the query (any case); nothing for a blank query.</summary>
    public static IReadOnlyList<Match> ExcludeMatch(IReadOnlyList<AdScreenState.Source> sources, IReadOnlyList<CdnModifierGroup> modifiers, string? query)
    {
        var q = (query ?? "").Trim();
        if (q.Length == 0) return [];
        return
        [
            .. sources.Select(s => new Match(s.Id, s.Name))
                .Concat(modifiers.SelectMany(g => g.Options.Select(o => new Match(o.Id, g.Name + ": " + o.Name))))
                .Where(m => m.Label.Contains(q, StringComparison.CurrentCultureIgnoreCase))
                .DistinctBy(m => m.SourceId),
        ];
    }

    public static JsonObject PauseLocationOp(DateTimeOffset? until, string? reason) => Op("pauseLocation", until, reason);

    public static JsonObject PauseLocationOp(AdPauseKind kind, DateTimeOffset? until, DateTimeOffset now) =>
        Op("pauseLocation", kind == AdPauseKind.Forever ? null : until, null, now);

    public static JsonObject PauseOp(string monitorId, DateTimeOffset? until, string? reason) =>
        With(Op("pause", until, reason), "monitorId", monitorId);

    public static JsonObject PauseOp(string monitorId, AdPauseKind kind, DateTimeOffset? until, DateTimeOffset now) =>
        With(Op("pause", kind == AdPauseKind.Forever ? null : until, null, now), "monitorId", monitorId);

    public static JsonObject ResumeLocationOp() => new() { ["op"] = "resumeLocation" };

    public static JsonObject ResumeOp(string monitorId) => new() { ["op"] = "resume", ["monitorId"] = monitorId };

    public static JsonObject SetEnabledOp(string monitorId, bool enabled) =>
        new() { ["op"] = "setEnabled", ["monitorId"] = monitorId, ["enabled"] = enabled };

    /// <summary>Takes an item off one screen (or all, <paramref name="monitorId"/> null) until a time (null: until put back).</summary>
    public static JsonObject ExcludeOp(string? itemId, string? monitorId, DateTimeOffset? until, string? reason) =>
        With(With(Op("exclude", until, reason), "itemId", itemId), "monitorId", monitorId);

    /// <summary>Takes an item off from <paramref name="now"/> until put back.</summary>
    public static JsonObject ExcludeOp(string? itemId, string? monitorId, DateTimeOffset now) =>
        With(With(Op("exclude", null, null, now), "itemId", itemId), "monitorId", monitorId);

    public static JsonObject IncludeOp(string itemId, string? monitorId) =>
        With(new JsonObject { ["op"] = "include", ["itemId"] = itemId }, "monitorId", monitorId);

    private static JsonObject Op(string op, DateTimeOffset? until, string? reason, DateTimeOffset? at = null)
    {
        var o = new JsonObject { ["op"] = op, ["until"] = until?.ToUniversalTime().ToString("O") };
        if (!string.IsNullOrWhiteSpace(reason)) o["reason"] = reason.Trim();
        if (at is { } a) o["at"] = a.ToUniversalTime().ToString("O");
        return o;
    }

    private static JsonObject With(JsonObject o, string key, string? value)
    {
        o[key] = value;
        return o;
    }
}
