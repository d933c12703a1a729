namespace DravaTra.Money.PayLink;

/// <summary>An order on the call board: still being prepared, or ready to be called.</summary>
public enum PosCallState
{
    Preparing,
    Ready,
}
