namespace DravaTra.ShiftTasks;

/// <summary>Who marked a task done.</summary>
public sealed record ShiftTaskPerson(string? Sub, string Name);

/// <summary>A label of the task board.</summary>
public sealed record ShiftTaskTag(string Id, string Name);

/// <summary>
/// A task of the site's board: its title, note, due day (<c>yyyy-MM-dd</c>), done / in progress /
/// high priority, why it is blocked (null: not blocked), whether it was done but needs more, who
/// did it and when (ISO), and its tags.
/// </summary>
public sealed record ShiftTaskItem
{
    public string Id { get; init; } = "";
    public string Title { get; init; } = "";
    public string? Note { get; init; }
    public string? DueDate { get; init; }
    public bool IsDone { get; init; }
    public bool IsDoing { get; init; }
    public bool IsHigh { get; init; }
    public string? BlockedNote { get; init; }
    public bool DoneNeedsMore { get; init; }
    public ShiftTaskPerson? DoneBy { get; init; }
    public string? DoneAt { get; init; }
    public IReadOnlyList<string> TagIds { get; init; } = [];
}

/// <summary>A location's task board: its tasks and tags.</summary>
public sealed record ShiftTaskBoard(IReadOnlyList<ShiftTaskItem> Items, IReadOnlyList<ShiftTaskTag> Tags);

/// <summary>Why the board is not current: offline, a load that failed, or the server refused.</summary>
public enum ShiftTasksFailure { None, Offline, CouldNotLoad, Rejected }

/// <summary>
/// The checklist's state: the board shown (null before any load), loading, the board kept from an
/// earlier load while offline (stale), the last failure with the server's code, the task being
/// toggled, and which location and when it loaded (Unix ms).
/// </summary>
public sealed record ShiftTasksUi
{
    public ShiftTaskBoard? Board { get; init; }
    public bool Loading { get; init; }
    public bool Stale { get; init; }
    public ShiftTasksFailure Failure { get; init; }
    public string? ErrorCode { get; init; }
    public string? BusyTaskId { get; init; }
    public string? LocationId { get; init; }
    public long? LoadedAtMs { get; init; }
}
