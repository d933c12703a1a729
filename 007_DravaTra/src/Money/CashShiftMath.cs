namespace DravaTra.Money;

public static class CashShiftMath { }
