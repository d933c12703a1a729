namespace DravaTra.Money;

public static class Debts { }
