namespace DravaTra.Money;

public sealed class PayOptionsTexts { }
