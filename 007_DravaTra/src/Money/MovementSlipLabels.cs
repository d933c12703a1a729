namespace DravaTra.Money;

public sealed class MovementSlipLabels { }
