namespace DravaTra.Money;

public sealed class ReceiptOperator { }
