namespace DravaTra.Money;

public static class PosBillQr { }
