using Garvora.Orders.Bill;

namespace Garvora.UI.Input;

/// <summary>Opening an appointment visit as a bill: the outcome, and the deposit (minor units) the guest still owes when one is needed.</summary>
public sealed record VisitOpenResult(VisitOpenOutcome Outcome, long DepositMinor = 0);
