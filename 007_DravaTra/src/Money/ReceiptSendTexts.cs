namespace DravaTra.Money;

public sealed class ReceiptSendTexts { }
