namespace DravaTra.Money.PayLink;

public static class PosPayLinkCommands { }
