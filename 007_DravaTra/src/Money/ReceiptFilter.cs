namespace DravaTra.Money;

public sealed record ReceiptFilter;
