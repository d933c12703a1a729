namespace DravaTra.Card;

/// <summary>Whether an amount can repay a customer's debt.</summary>
public enum RepayCheck
{
    Ok,
    /// <summary>No positive amount was entered.</summary>
    NoAmount,
    /// <summary>The amount is more than the debt.</summary>
    TooMuch,
}
