namespace DravaTra.TimeClock;

/// <summary>Where the time clock puts a route: one's own clock, or the hall's list of everyone.</summary>
public enum PosClockRoute { Self, Hall }

/// <summary>A time clock punch.</summary>
public enum ClockAction { In, Out, BreakStart, BreakEnd }

/// <summary>
/// Where a person stands today: on shift, on a break, still clocked in since an earlier day (left
/// in the hall), planned or not started, or done for the day.
/// </summary>
public enum ClockBucket { Active, Break, Hall, Planned, Done }

/// <summary>A person the clock lists: id (<c>sub</c>), name and role.</summary>
public sealed record ClockPerson(string Sub, string Name, string? Role);

/// <summary>
/// A work shift as the time clock reads it: planned start and end ("HH:mm" or ISO), when it started
/// and ended, and when the current break started (ISO; null when none).
/// </summary>
public sealed record ClockShift
{
    public string Id { get; init; } = "";
    public string? Sub { get; init; }
    public string? Date { get; init; }
    public string? PlannedStart { get; init; }
    public string? PlannedEnd { get; init; }
    public string? StartedAt { get; init; }
    public string? ActualEnd { get; init; }
    public string? BreakStartedAt { get; init; }
}

/// <summary>One person's line: who, the bucket, the punches offered, since when (on shift or done), since when on a break, and the shift.</summary>
public sealed record ClockRow(string Sub, string Name, ClockBucket Bucket, IReadOnlyList<ClockAction> Actions,
    DateTimeOffset? Since, DateTimeOffset? BreakSince, ClockShift? Shift);

/// <summary>A punch that went through: whose and which.</summary>
public sealed record ClockDone(string Name, ClockAction Action);

/// <summary>Why a punch failed.</summary>
public abstract record ClockError
{
    private ClockError() { }

    /// <summary>The person still has open checks; <paramref name="CanConfirm"/>: they may leave anyway.</summary>
    public sealed record OpenChecks(int Count, bool CanConfirm) : ClockError;

    public sealed record WrongPin : ClockError;

    public sealed record Offline : ClockError;

    public sealed record Forbidden : ClockError;

    /// <summary>The server refused with <paramref name="Code"/>.</summary>
    public sealed record Failed(string? Code) : ClockError;
}

/// <summary>
/// The time clock sheet's state: route, rows, loading and failure, offline, the last error and whose
/// it was, whose punch is in flight, whose PIN is asked for, the last punch done and its review
/// status (<c>pending</c>, <c>noted</c>), and the location's zone.
/// </summary>
public sealed record TimeClockUi
{
    public PosClockRoute Route { get; init; }
    public IReadOnlyList<ClockRow> Rows { get; init; } = [];
    public bool Loading { get; init; }
    public bool LoadFailed { get; init; }
    public bool Offline { get; init; }
    public ClockError? Error { get; init; }
    public string? ErrorName { get; init; }
    public string? BusySub { get; init; }
    public ClockRow? PinFor { get; init; }
    public ClockDone? Done { get; init; }
    public string? DoneReview { get; init; }
    public TimeZoneInfo Zone { get; init; } = TimeZoneInfo.Local;
}
