using Garvora.Orders.Pay;

namespace DravaTra.Money.Advance;

/// <summary>
/// How taking an advance ended: refused by the server (with its error), signalled (recorded, with the
/// prepayment receipt), or neither — the answer was lost and the same attempt may be sent again.
/// </summary>
public sealed record AdvanceResult(bool Refused, bool Signalled, string? Error = null, AdvanceReceipt? Receipt = null);

/// <summary>The prepayment receipt an advance made, and how its fiscal print went (null when none was asked).</summary>
public sealed record AdvanceReceipt(string Id, int Number, FiscalOutcome? Fiscal);
