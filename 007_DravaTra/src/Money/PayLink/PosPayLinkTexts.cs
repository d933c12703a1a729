namespace DravaTra.Money.PayLink;

public sealed class PosPayLinkTexts { }
