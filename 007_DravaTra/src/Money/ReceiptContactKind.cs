namespace DravaTra.Money;

public enum ReceiptContactKind { }
