namespace DravaTra.Money;

public sealed class SupplierCard { }
