namespace DravaTra.Money;

public static class GuestBill { }
