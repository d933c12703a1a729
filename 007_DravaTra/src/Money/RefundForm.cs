namespace DravaTra.Money;

public sealed class RefundForm { }
