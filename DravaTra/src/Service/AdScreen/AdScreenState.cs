namespace DravaTra.Service.AdScreen;

/// <summary>
/// The location's ad screens as the cloud last told: the screens, the location-wide pause, the items taken off, and the
/// items the screens can show (<see cref="Sources"/>).
/// </summary>
public sealed record AdScreenState(IReadOnlyList<AdMonitorView> Monitors, AdPause LocationPause, IReadOnlyList<AdExclusion> Exclusions,
    IReadOnlyList<AdScreenState.Source> Sources)
{
    /// <summary>An item the ad screens can show.</summary>
    public sealed record Source(string Id, string Name);

    public static AdScreenState Empty { get; } = new([], AdPause.None, [], []);

    /// <summary>A pause is in force when it is set and its end has not passed.</summary>
    public static bool Active(AdPause pause, DateTimeOffset now) => pause.On && (pause.Until is not { } u || u > now);

    public bool LocationPaused(DateTimeOffset now) => Active(LocationPause, now);

    /// <summary>Off when switched off; paused by its own pause or the location's; else playing.</summary>
    public AdMonitorStatus StatusOf(AdMonitorView m, DateTimeOffset now) =>
        !m.Enabled ? AdMonitorStatus.Off
        : Active(m.Pause, now) || LocationPaused(now) ? AdMonitorStatus.Paused
        : AdMonitorStatus.Playing;

    /// <summary>The exclusions still in force, soonest to end first (open-ended last).</summary>
    public IReadOnlyList<AdExclusion> LiveExclusions(DateTimeOffset now) =>
        [.. Exclusions.Where(e => e.Until is not { } u || u > now).OrderBy(e => e.Until ?? DateTimeOffset.MaxValue)];
}
