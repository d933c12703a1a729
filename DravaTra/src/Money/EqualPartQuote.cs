namespace DravaTra.Money;

/// <summary>The server's answer to "pay the next equal part": a plan, the whole remainder as the last part, or why not.</summary>
public abstract record EqualPartQuote
{
    /// <summary>The part can be paid as planned.</summary>
    public sealed record Ready(EqualSplit.Share Share, PartPlan Plan) : EqualPartQuote;

    /// <summary>What is left is one part: pay it whole.</summary>
    public sealed record WholeRemainder(EqualSplit.Share Share) : EqualPartQuote;

    /// <summary>The bill cannot be split now (another payment runs, the bill is locked).</summary>
    public sealed record Blocked : EqualPartQuote;

    /// <summary>Nothing is left to pay.</summary>
    public sealed record Nothing : EqualPartQuote;

    /// <summary>Refused with the server's own text.</summary>
    public sealed record Refused(string Text) : EqualPartQuote;

    /// <summary>No answer (offline, timeout).</summary>
    public sealed record Unavailable : EqualPartQuote;

    /// <summary>The planned payment of a part: its id, the amount to charge (minor units) and the receipt total (major).</summary>
    public sealed record PartPlan(string PlanId, long AmountMinor, double Total);
}
