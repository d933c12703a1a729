namespace DravaTra.Money;

public sealed class ReceiptSummary { }
