namespace DravaTra.Money;

public enum ReceiptPeriod { }
