namespace Garvora.Orders.Hall;

/// <summary>A table (QR code) of a location: id, name, location, and the table's own service charge.</summary>
public sealed record TableCode(string Id, string Name, string LocationId, bool ServiceChargeEnabled,
    string ServiceChargeType, double ServiceChargeValue);
