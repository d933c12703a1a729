namespace DravaTra.Money;

public sealed class ReceiptContact { }
