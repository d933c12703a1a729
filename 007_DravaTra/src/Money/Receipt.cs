namespace DravaTra.Money;

public sealed record Receipt;
