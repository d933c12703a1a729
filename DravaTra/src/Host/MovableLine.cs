namespace DravaTra.Host;

/// <summary>A line of the bill that can move to another bill: its id, name, quantity and whether it was already sent.</summary>
public sealed record MovableLine(string LineId, string Name, double Quantity, bool Sent);
