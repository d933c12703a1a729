namespace DravaTra.Bridge;

/// <summary>One device of the bridge's roster: its name, role, model, health and the bridge's note on it.</summary>
public sealed record BridgeRosterDevice(string Name, BridgeDeviceRole Role, string? Model, BridgeDeviceHealth Health, string? Message);
