namespace DravaTra.Money;

public static class PosMoney { }
