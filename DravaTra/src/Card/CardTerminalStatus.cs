namespace DravaTra.Card;

/// <summary>The card terminal as the payment sheet shows it.</summary>
public enum CardTerminalStatus
{
    /// <summary>No terminal on this register.</summary>
    None,
    /// <summary>A terminal is there and idle.</summary>
    Ready,
    /// <summary>A charge waits on the terminal.</summary>
    Waiting,
}
