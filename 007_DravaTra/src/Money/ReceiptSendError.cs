namespace DravaTra.Money;

public enum ReceiptSendError { }
