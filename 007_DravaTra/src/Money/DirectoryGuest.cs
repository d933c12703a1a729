namespace DravaTra.Money;

public sealed class DirectoryGuest { }
