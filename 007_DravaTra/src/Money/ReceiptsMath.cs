namespace DravaTra.Money;

public static class ReceiptsMath { }
