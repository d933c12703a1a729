namespace DravaTra.Money;

public static class CashMovementCategories { }
