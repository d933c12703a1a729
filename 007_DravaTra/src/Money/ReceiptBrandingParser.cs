namespace DravaTra.Money;

public static class ReceiptBrandingParser { }
