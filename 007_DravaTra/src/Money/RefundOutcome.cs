namespace DravaTra.Money;

public sealed class RefundOutcome { }
