namespace DravaTra.Hall.Waitlist;

/// <summary>
/// One party in the walk-in queue: ticket number, name, party size, phone, the wait quoted to them
/// (minutes), comment, status (<c>queued</c>, <c>invited</c>, <c>seated</c>, <c>no_show</c>,
/// <c>cancelled</c>), the table they got, who closed the entry (<c>auto</c> when the queue did),
/// and the ISO times it was added, invited and closed.
/// </summary>
public sealed record WaitlistEntry
{
    public string Id { get; init; } = "";
    public int TicketNo { get; init; }
    public string Name { get; init; } = "";
    public int PartySize { get; init; } = 2;
    public string? Phone { get; init; }
    public int QuotedWaitMin { get; init; }
    public string? Comment { get; init; }
    public string Status { get; init; } = "queued";
    public string? CodeId { get; init; }
    public string? TableLabel { get; init; }
    public string? ClosedBy { get; init; }
    public string? CreatedAt { get; init; }
    public string? InvitedAt { get; init; }
    public string? ClosedAt { get; init; }
}

/// <summary>The queue's rules: minutes an invited party has to show up, and a table's usual turn (minutes).</summary>
public sealed record WaitlistSettings(int NoShowMin = 10, int DefaultTurnMin = 90);

/// <summary>A location's queue file: its entries and settings.</summary>
public sealed record WaitlistFile
{
    public IReadOnlyList<WaitlistEntry> Entries { get; init; } = [];
    public WaitlistSettings Settings { get; init; } = new();
}

/// <summary>The queue in the command's label: how many parties wait.</summary>
public sealed record WaitlistSummary(int Count);

/// <summary>A table free for a party: its code id, name and seats (0: unknown).</summary>
public sealed record WaitlistFreeTable(string CodeId, string Label, int Seats);

/// <summary>A table's next reservation soon: its ISO start and Unix ms.</summary>
public sealed record WaitlistSoonReserved(string Start, long StartMs);

/// <summary>Why a queue action failed.</summary>
public enum WaitlistError { NameRequired, Offline, SaveFailed, SeatPartial }
