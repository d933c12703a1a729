namespace DravaTra.Money;

public static class CashSlips { }
