namespace DravaTra.Money;

public sealed class ReceiptSendResult { }
