namespace DravaTra.Card;

/// <summary>What a button of the card charge sheet does.</summary>
public enum CardChargeAction
{
    Retry,
    OtherMethod,
    /// <summary>The live charge: the terminal's slip shows it paid.</summary>
    OperatorResolvesTerminal,
    /// <summary>The live charge: the terminal shows no payment.</summary>
    OperatorDeclared,
    /// <summary>A charge from the journal: the cashier found it paid.</summary>
    OperatorResolvedTerminal,
    /// <summary>A charge from the journal: the cashier found it not paid.</summary>
    OperatorDidNotResolve,
    /// <summary>An unrecorded approval the terminal confirmed was taken note of.</summary>
    RecoveryAcknowledged,
    /// <summary>Later: hides the sheet, the charge stays for the next check.</summary>
    Dismiss,
    SetAsideCorruptJournal,
}
