namespace DravaTra.Money.PaymentAdjust;

/// <summary>The operator at the till and whether they may change a payment without a PIN.</summary>
public sealed record AdjustOperator(bool CanAdjustPayment, string? Sub);
