namespace Garvora.Sync.Autonomy;

/// <summary>One order command in the location's LAN journal: the register it came from (origin), the order, the operation and when it was made.</summary>
public sealed record LanEntry(string Origin, string OrderId, string OperationId, long AtMs);
