namespace DravaTra.Money;

/// <summary>How much of a sale its refunds have returned.</summary>
public enum RefundState
{
    None,
    Partial,
    Complete,
}
