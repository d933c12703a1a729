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
}
