namespace DravaTra.Card;

/// <summary>The card terminal the bridge reports: its device id, maker and model.</summary>
public sealed record TerminalInfo(string DeviceId, string? Vendor, string? Model);
