namespace DravaTra.Money;

public sealed class ReceiptSendClient { }
