namespace Garvora.Orders.Logic;

/// <summary>How moving lines between bills (a merge, a split, a scanned bill) ended.</summary>
public abstract record MoveLinesOutcome
{
    private MoveLinesOutcome() { }

    /// <summary>The lines were moved.</summary>
    public sealed record Moved : MoveLinesOutcome;
    /// <summary>The person may not change these bills.</summary>
    public sealed record Forbidden : MoveLinesOutcome;
    /// <summary>Not moved; <paramref name="Error"/> is the server's text, null when unknown.</summary>
    public sealed record Failed(string? Error = null) : MoveLinesOutcome;
    /// <summary>The cashier stopped it (an approval was declined).</summary>
    public sealed record Cancelled : MoveLinesOutcome;
    /// <summary>A bill changed meanwhile; it must be opened again.</summary>
    public sealed record Stale : MoveLinesOutcome;
    /// <summary>The same move was already done.</summary>
    public sealed record Duplicate : MoveLinesOutcome;
    /// <summary>No connection: lines move only online.</summary>
    public sealed record Offline : MoveLinesOutcome;
    /// <summary>A rule refused: <c>terminal</c>, <c>aggregator</c>, <c>partials</c>, <c>advances</c>, <c>corporate</c>, <c>loyalty</c>, <c>family</c>, <c>online</c>, <c>empty</c>.</summary>
    public sealed record Refused(string Code) : MoveLinesOutcome;
}
