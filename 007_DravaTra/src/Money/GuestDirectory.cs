namespace DravaTra.Money;

public sealed class GuestDirectory { }
