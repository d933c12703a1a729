namespace DravaTra.Money;

public sealed class QrPayLink { }
