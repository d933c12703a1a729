namespace DravaTra.Money;

public sealed class ReceiptItem { }
