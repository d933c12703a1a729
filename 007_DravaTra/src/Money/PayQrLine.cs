namespace DravaTra.Money;

public sealed class PayQrLine { }
