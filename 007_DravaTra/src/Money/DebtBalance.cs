namespace DravaTra.Money;

public sealed class DebtBalance { }
