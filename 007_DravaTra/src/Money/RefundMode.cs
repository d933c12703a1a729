namespace DravaTra.Money;

public enum RefundMode { }
