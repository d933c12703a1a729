namespace DravaTra.Money;

public static class StaffBadge { }
