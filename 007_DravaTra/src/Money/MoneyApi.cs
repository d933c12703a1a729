namespace DravaTra.Money;

public static class MoneyApi { }
