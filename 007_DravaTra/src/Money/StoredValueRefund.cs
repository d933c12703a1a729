namespace DravaTra.Money;

public static class StoredValueRefund { }
