namespace DravaTra.Money;

public sealed class ReceiptAudit { }
