namespace DravaTra.Money;

public static class ShiftTips { }
