namespace DravaTra.Money.PaymentAdjust;

public static class PosPaymentAdjust { }
