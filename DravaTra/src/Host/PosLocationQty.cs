namespace DravaTra.Host;

/// <summary>An item's stock at one location: the quantity on hand and how much of it is reserved.</summary>
public sealed record PosLocationQty(string LocationId, string LocationName, double Qty, double Reserved);
