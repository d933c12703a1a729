namespace DravaTra.Money;

public sealed class CashReport { }
