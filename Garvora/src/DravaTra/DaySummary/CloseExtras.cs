using Garvora.Core.Support;

namespace DravaTra.DaySummary;

/// <summary>
/// What a shift close carries besides the counted sum: the count by denomination (null when typed
/// as one sum), whether the cloud is reachable (else the close goes through the journal), and the
/// discrepancy reason the location's recount policy asked for.
/// </summary>
public sealed record CloseExtras(CashCount? Count, bool CloudReachable, string? Reason);
