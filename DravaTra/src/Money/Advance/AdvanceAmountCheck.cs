namespace DravaTra.Money.Advance;

/// <summary>How a typed advance amount compares with what the order still owes.</summary>
public enum AdvanceAmountCheck
{
    Ok,

    /// <summary>Zero, negative or not a number.</summary>
    Invalid,

    /// <summary>More than the order still owes.</summary>
    TooMuch,
}
