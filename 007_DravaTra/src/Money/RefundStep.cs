namespace DravaTra.Money;

public enum RefundStep { }
