namespace DravaTra.Money;

public sealed class ReceiptsPager { }
