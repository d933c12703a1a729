namespace DravaTra.Hotel;

/// <summary>The terminal a card hold is placed on: its device id (empty: the bridge's terminal), name and maker.</summary>
public sealed record HoldTerminalRef(string Id, string Name, string? Vendor);
