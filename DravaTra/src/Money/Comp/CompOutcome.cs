namespace DravaTra.Money.Comp;

/// <summary>How setting or taking off a line's comp (discount) ended.</summary>
public enum CompOutcome
{
    /// <summary>The comp is on the line.</summary>
    Done,

    /// <summary>The comp was taken off.</summary>
    Uncomped,

    /// <summary>A sent line changes only online.</summary>
    Offline,

    /// <summary>The change needs the network and the register cannot reach it.</summary>
    NeedsNetwork,

    /// <summary>The line is no longer on the ticket.</summary>
    Gone,

    /// <summary>The ticket has unsent lines that must go first.</summary>
    UnsentFirst,

    /// <summary>The order cannot take comps now (paid, out for delivery).</summary>
    Blocked,

    /// <summary>The comp itself is wrong (no value, more than the line).</summary>
    Invalid,

    /// <summary>The server refused or could not be reached.</summary>
    Failed,
}

/// <summary>
/// The outcome of a comp change, with the server's detail when it refused and, for
/// <see cref="CompOutcome.Blocked"/>, what blocks the order.
/// </summary>
public sealed record CompResult(CompOutcome Outcome, string? Detail = null, StaffMealBlock? Block = null)
{
    public bool Ok => Outcome is CompOutcome.Done or CompOutcome.Uncomped;
}
