namespace DravaTra.Money;

public static class ShiftHistoryFilters { }
