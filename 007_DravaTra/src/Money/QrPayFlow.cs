namespace DravaTra.Money;

public static class QrPayFlow { }
