namespace DravaTra.Money;

public sealed class DebtRecord { }
