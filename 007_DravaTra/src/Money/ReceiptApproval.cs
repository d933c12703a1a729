namespace DravaTra.Money;

public sealed class ReceiptApproval { }
