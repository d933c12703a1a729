namespace DravaTra.Card;

/// <summary>What asking the bridge for its card terminal gave: a terminal, none, or no answer.</summary>
public abstract record TerminalAvailability
{
    private TerminalAvailability() { }

    /// <summary>A terminal answered.</summary>
    public sealed record Available(TerminalInfo Info) : TerminalAvailability;

    /// <summary>The bridge answered that it has no terminal.</summary>
    public sealed record NoTerminal : TerminalAvailability;

    /// <summary>No answer (no bridge, network error): the terminal may or may not be there.</summary>
    public sealed record Unknown(string Reason) : TerminalAvailability;
}
