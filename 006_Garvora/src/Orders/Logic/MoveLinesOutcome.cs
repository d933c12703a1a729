namespace Garvora.Orders.Logic;

/// <summary>
/// How moving lines (or merging bills) ended: done, cancelled by the cashier, refused because a bill changed
/// meanwhile, already done, offline, not allowed for this staff member, refused by a rule (its code), or failed.
/// </summary>
public abstract record MoveLinesOutcome
{
    private MoveLinesOutcome() { }

    public sealed record Done : MoveLinesOutcome;
    public sealed record Cancelled : MoveLinesOutcome;
    public sealed record Stale : MoveLinesOutcome;
    public sealed record Duplicate : MoveLinesOutcome;
    public sealed record Offline : MoveLinesOutcome;
    public sealed record NoAccess : MoveLinesOutcome;

    /// <summary>A rule refused: <c>terminal</c>, <c>aggregator</c>, <c>partials</c>, <c>advances</c>, <c>corporate</c>, <c>loyalty</c>, <c>family</c>, <c>online</c>, <c>empty</c>.</summary>
    public sealed record Refused(string Code) : MoveLinesOutcome;
    public sealed record Failed : MoveLinesOutcome;
}
