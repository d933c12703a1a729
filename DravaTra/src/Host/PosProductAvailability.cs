namespace DravaTra.Host;

/// <summary>An item's stock across the network: its name and unit, whether stock is tracked, and the quantity per location.</summary>
public sealed record PosProductAvailability(string? Name, string? Unit, bool Tracked, IReadOnlyList<PosLocationQty> Locations);
