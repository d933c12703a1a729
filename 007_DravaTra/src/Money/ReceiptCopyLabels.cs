namespace DravaTra.Money;

public sealed class ReceiptCopyLabels { }
