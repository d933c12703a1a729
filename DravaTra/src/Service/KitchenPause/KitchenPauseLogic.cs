using System.Text.Json.Nodes;

namespace DravaTra.Service.KitchenPause;

/// <summary>Kitchen pause rules: the presets the manager taps, when a pause is in force, and the request that sets one.</summary>
public static class KitchenPauseLogic
{
    /// <summary>What the manager asks for: resume, slow down by extra minutes for an hour, stop 30 or 60 minutes, or stop for the day.</summary>
    public enum Preset { Resume, Busy, P30, P60, EndOfDay }

    /// <summary>How the pause reads now.</summary>
    public enum Look { Open, Paused, ExtraPrep, Slow = ExtraPrep }

    /// <summary>The extra preparation minutes offered for a busy kitchen; the first is the default.</summary>
    public static IReadOnlyList<int> BusyExtraOptions { get; } = [15, 20, 30, 45];

    /// <summary>How long a busy kitchen stays slowed down.</summary>
    public static readonly TimeSpan BusyFor = TimeSpan.FromHours(1);

    /// <summary>A pause is in force when it stops or slows orders and has not run out.</summary>
    public static bool Active(PauseState? state, DateTimeOffset now) =>
        state is { } s && (s.Paused || s.ExtraPrepMinutes > 0) && (s.UntilAt is not { } u || u > now);

    public static Look LookOf(PauseState? state, DateTimeOffset now) =>
        !Active(state, now) ? Look.Open : state!.Paused ? Look.Paused : Look.ExtraPrep;

    /// <summary>
    /// The request for a preset at <paramref name="localNow"/> (the location's clock: "end of day" is its next midnight):
    /// <c>{locationId, paused, extraPrepMinutes, until, reason}</c>; the reason is trimmed to 200 characters, blank drops it.
    /// </summary>
    public static JsonObject Body(string locationId, Preset preset, DateTimeOffset localNow, int busyExtra, string? reason)
    {
        DateTimeOffset? until = preset switch
        {
            Preset.Busy => localNow + BusyFor,
            Preset.P30 => localNow.AddMinutes(30),
            Preset.P60 => localNow.AddMinutes(60),
            Preset.EndOfDay => new DateTimeOffset(localNow.Date.AddDays(1), localNow.Offset),
            _ => null,
        };
        var why = (reason ?? "").Trim();
        return new JsonObject
        {
            ["locationId"] = locationId,
            ["paused"] = preset is Preset.P30 or Preset.P60 or Preset.EndOfDay,
            ["extraPrepMinutes"] = preset == Preset.Busy ? Math.Max(1, busyExtra) : 0,
            ["until"] = until?.ToUniversalTime().ToString("O"),
            ["reason"] = preset == Preset.Resume || why.Length == 0 ? null : why.Length > 200 ? why[..200] : why,
        };
    }
}
