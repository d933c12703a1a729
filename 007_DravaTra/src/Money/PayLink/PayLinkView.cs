namespace DravaTra.Money.PayLink;

public sealed class PayLinkView { }
