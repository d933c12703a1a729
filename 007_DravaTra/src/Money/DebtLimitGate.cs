namespace DravaTra.Money;

public enum DebtLimitGate { }
