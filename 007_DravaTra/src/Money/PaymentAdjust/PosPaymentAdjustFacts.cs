namespace DravaTra.Money.PaymentAdjust;

public sealed class PosPaymentAdjustFacts { }
