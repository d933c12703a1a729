namespace DravaTra.Hall.Waitlist;

/// <summary>
/// The queue panel's state: the location, its queue file, loading, errors (with the table a partial
/// seating concerns), the table just seated, when the file shown is a local copy (Unix ms), and the
/// entries and form with a request in flight.
/// </summary>
public sealed record WaitlistUiState
{
    public string? LocationId { get; init; }
    public WaitlistFile File { get; init; } = new();
    public bool Loading { get; init; }
    public bool LoadFailed { get; init; }
    public long? LoadedAtMs { get; init; }
    public long? CopyAtMs { get; init; }
    public WaitlistError? Error { get; init; }
    public string? ErrorTable { get; init; }
    public string? SeatedTable { get; init; }
    public bool Adding { get; init; }
    public IReadOnlySet<string> BusyIds { get; init; } = new HashSet<string>();
}
