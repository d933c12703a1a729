namespace DravaTra.Money;

public sealed class RecordReceiptInput { }
