namespace DravaTra.Money;

public enum ReceiptSendChannel { }
