namespace DravaTra.Money.PaymentAdjust;

public sealed class AdjustApprover { }
