namespace DravaTra.Money;

public enum RefundState { }
