namespace DravaTra.Bridge;

/// <summary>A bridge registered on the account (<c>GET /bridge/account</c>): id, name, the computer it runs on, its location and whether it is online.</summary>
public sealed record BridgeAccountEntry(string Id, string? Name, string? DeviceName, string? LocationId, bool Online);
