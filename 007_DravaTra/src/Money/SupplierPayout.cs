namespace DravaTra.Money;

public sealed class SupplierPayout { }
