namespace DravaTra.Money;

public enum CashMovementType { }
