namespace DravaTra.Money;

public sealed class PayingState { }
