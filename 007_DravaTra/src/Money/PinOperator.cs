namespace DravaTra.Money;

public sealed class PinOperator { }
