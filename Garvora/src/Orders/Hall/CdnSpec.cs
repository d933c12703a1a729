namespace Garvora.Orders.Hall;

/// <summary>A specification of an item (volume, strength) with its unit.</summary>
public sealed record CdnSpec(string Name, string? Value, string? Unit);
