namespace DravaTra.Money;

/// <summary>A supplier as the payables search returns it.</summary>
public sealed record SupplierCard(string Id, string Name);
