namespace DravaTra.Money;

public static class ReceiptSearch { }
