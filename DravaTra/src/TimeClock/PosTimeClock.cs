using System.Globalization;
using DravaTra.DaySummary;

namespace DravaTra.TimeClock;

/// <summary>Rules of the time clock: which route a till offers, when a PIN is needed, and how a day's shifts become rows.</summary>
public static class PosTimeClock
{
    private static readonly HashSet<string> SharedRoles = new(StringComparer.OrdinalIgnoreCase) { "device", "terminal", "station", "kiosk" };

    /// <summary>The order buckets are listed in.</summary>
    public static IReadOnlyList<ClockBucket> BucketOrder { get; } =
        [ClockBucket.Active, ClockBucket.Break, ClockBucket.Hall, ClockBucket.Planned, ClockBucket.Done];

    /// <summary>
    /// The clock route: a hall admin, or a till without a named person (a shared or device login),
    /// clocks everyone on the hall list; a named person clocks themselves. A break is one's own:
    /// only with a named person signed in; otherwise none.
    /// </summary>
    public static PosClockRoute? Route(bool canHallAdmin, bool personalLogin, string? role, bool forBreak)
    {
        var named = personalLogin && !SharedRoles.Contains(role ?? "");
        if (forBreak) return named ? PosClockRoute.Self : null;
        return canHallAdmin || !named ? PosClockRoute.Hall : PosClockRoute.Self;
    }

    /// <summary>On the hall list each person confirms with their PIN, unless a manager is at the till.</summary>
    public static bool PinRequired(string? signedInRole, string? operatorRole) =>
        !DaySummaryCalc.IsManagerRole(signedInRole) && !DaySummaryCalc.IsManagerRole(operatorRole);

    private static DateTimeOffset? At(string? iso) =>
        DateTimeOffset.TryParse(iso, CultureInfo.InvariantCulture, DateTimeStyles.AssumeUniversal, out var t) ? t : null;

    /// <summary>
    /// A person's row from their shifts: an open shift (a break running, or started on an earlier
    /// day) wins; else today's finished one; else a planned one; else nothing planned.
    /// </summary>
    public static ClockRow RowOf(ClockPerson p, IReadOnlyList<ClockShift> shifts, DateOnly today, TimeZoneInfo zone)
    {
        var mine = shifts.Where(s => s.Sub == p.Sub).OrderByDescending(s => At(s.StartedAt) ?? DateTimeOffset.MinValue).ToList();
        if (mine.FirstOrDefault(s => s.StartedAt is not null && s.ActualEnd is null) is { } open)
        {
            var since = At(open.StartedAt)!.Value;
            if (At(open.BreakStartedAt) is { } onBreak) return new(p.Sub, p.Name, ClockBucket.Break, [ClockAction.BreakEnd], since, onBreak, open);
            var earlier = DateOnly.FromDateTime(TimeZoneInfo.ConvertTime(since, zone).DateTime) < today;
            return earlier
                ? new(p.Sub, p.Name, ClockBucket.Hall, [ClockAction.Out], since, null, open)
                : new(p.Sub, p.Name, ClockBucket.Active, [ClockAction.BreakStart, ClockAction.Out], since, null, open);
        }
        if (mine.FirstOrDefault(s => s.ActualEnd is not null) is { } done)
            return new(p.Sub, p.Name, ClockBucket.Done, [ClockAction.In], At(done.StartedAt), null, done);
        return new(p.Sub, p.Name, ClockBucket.Planned, [ClockAction.In], null, null, mine.FirstOrDefault(s => s.PlannedStart is not null));
    }
}
