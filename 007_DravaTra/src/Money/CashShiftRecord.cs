namespace DravaTra.Money;

public sealed class CashShiftRecord { }
