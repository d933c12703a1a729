namespace DravaTra.Money;

public static class ShiftChange { }
