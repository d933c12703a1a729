namespace DravaTra.Money;

public static class PosPermissions { }
