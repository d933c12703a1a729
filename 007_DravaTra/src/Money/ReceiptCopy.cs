namespace DravaTra.Money;

public static class ReceiptCopy { }
