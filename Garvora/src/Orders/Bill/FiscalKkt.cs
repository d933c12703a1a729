namespace Garvora.Orders.Bill;

/// <summary>A fiscal register (KKT) a bridge of the location reports: device, name, its bridge and whether it is offline.</summary>
public sealed record FiscalKkt(string DeviceId, string Name, string? BridgeId, bool Offline);
