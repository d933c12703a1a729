namespace DravaTra.Money;

public sealed class ReceiptRefundContext { }
