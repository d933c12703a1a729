namespace DravaTra.Scale;

/// <summary>An item sold by weight waiting for its weight: its name and price per kilogram.</summary>
public sealed record PosWeighRequest(string Name, double PricePerKg);
