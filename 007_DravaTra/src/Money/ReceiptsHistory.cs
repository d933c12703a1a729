namespace DravaTra.Money;

public sealed class ReceiptsHistory { }
