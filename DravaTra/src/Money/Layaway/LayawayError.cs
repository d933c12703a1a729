namespace DravaTra.Money.Layaway;

/// <summary>What is wrong with a layaway draft, a payment or a new date.</summary>
public enum LayawayError
{
    None,
    NameMissing,
    UntilInvalid,
    UntilPast,
    UntilTooFar,
    DepositTooLow,
    DepositTooHigh,
    AmountInvalid,
    AmountTooHigh,
}
