namespace DravaTra.Print;

/// <summary>The fiscal register a document prints on: its device id (null: the location's register), bridge and name.</summary>
public sealed record FiscalPrintTarget(string? DeviceId, string? BridgeId, string? Name);
