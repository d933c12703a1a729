namespace DravaTra.Money;

public sealed class DebtGuest { }
