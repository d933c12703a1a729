namespace DravaTra.Money;

public static class GuestCheck { }
