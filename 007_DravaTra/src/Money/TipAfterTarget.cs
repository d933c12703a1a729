namespace DravaTra.Money;

public sealed record TipAfterTarget;
