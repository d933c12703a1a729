namespace DravaTra.Money;

public sealed class ReceiptBranding { }
