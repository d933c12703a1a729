namespace DravaTra.Money.PaymentAdjust;

public enum PaymentAdjustStage { }
