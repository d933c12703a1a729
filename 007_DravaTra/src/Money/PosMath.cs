namespace DravaTra.Money;

public static class PosMath { }
