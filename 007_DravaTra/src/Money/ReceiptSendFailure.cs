namespace DravaTra.Money;

public sealed class ReceiptSendFailure { }
