namespace Garvora.Orders.Hall;

/// <summary>What a fixed combo includes: a dish and how many.</summary>
public sealed record CdnComboInclude(string Name, double Quantity);
