namespace DravaTra.Money.Advance;

/// <summary>Why an advance (prepayment) cannot be taken for the order now.</summary>
public enum AdvanceBlock
{
    None,

    /// <summary>No saved order to take it for.</summary>
    NoOrder,

    /// <summary>The ticket has lines not sent yet; the order must be saved first.</summary>
    Unsent,

    /// <summary>The advance needs the server.</summary>
    Offline,

    /// <summary>No cash shift is open.</summary>
    Shift,

    /// <summary>The order owes nothing.</summary>
    NothingDue,

    /// <summary>The order changed or its receipt is being made; reopen it and try again.</summary>
    StaleState,
}
