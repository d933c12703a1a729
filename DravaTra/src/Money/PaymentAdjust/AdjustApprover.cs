namespace DravaTra.Money.PaymentAdjust;

/// <summary>The manager who approved an adjust on the PIN pad, and whether they may.</summary>
public sealed record AdjustApprover(string Sub, bool CanAdjustPayment);
