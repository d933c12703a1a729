namespace DravaTra.Money;

public sealed class MoneyPost { }
