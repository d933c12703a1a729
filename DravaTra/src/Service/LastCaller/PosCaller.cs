namespace DravaTra.Service.LastCaller;

/// <summary>Rules of the "last caller" list: which calls to offer, how long ago they were, and the ways to start a ticket.</summary>
public static class PosCaller
{
    /// <summary>A call not ended after this long is taken as ended (the journal missed the hang-up).</summary>
    public static readonly TimeSpan LiveLimit = TimeSpan.FromHours(1);

    /// <summary>
    /// The latest call of each number, newest first, at most <paramref name="limit"/>; hidden numbers are left out, and
    /// with <paramref name="line"/> only calls on that line count.
    /// </summary>
    public static IReadOnlyList<CallerCandidate> Candidates(IReadOnlyList<CallerCall> calls, DateTimeOffset now, int limit, string? line) =>
    [
        .. calls
            .Where(c => !string.IsNullOrWhiteSpace(c.Phone) && (line is null || c.Line == line))
            .OrderByDescending(c => c.StartedAt)
            .DistinctBy(c => c.Phone.Trim())
            .Take(Math.Max(0, limit))
            .Select(c => new CallerCandidate(c.Id, c.Phone.Trim(), c.StartedAt,
                c.EndedAt is null && now - c.StartedAt < LiveLimit, c.Line, c.ClaimedByName, c.OrderId is not null)),
    ];

    /// <summary>Whole minutes since the call started; 0 for a call in the future (clock skew).</summary>
    public static int MinutesAgo(DateTimeOffset startedAt, DateTimeOffset now) => (int)Math.Max(0, (now - startedAt).TotalMinutes);

    /// <summary>
    /// The ways to start a ticket, the first being the main one: a pickup when the register switches order types (else the
    /// caller is attached to a plain ticket), then delivery when the location delivers.
    /// </summary>
    public static IReadOnlyList<CallerTicketMode> Modes(bool orderTypes, bool delivery) =>
        delivery ? [orderTypes ? CallerTicketMode.PickUp : CallerTicketMode.Attach, CallerTicketMode.Delivery]
            : [orderTypes ? CallerTicketMode.PickUp : CallerTicketMode.Attach];
}
