namespace Garvora.Orders.KitchenPaper;

/// <summary>A line as the kitchen ledger remembers it: printed quantity, name, and whether its id is unstable (made up on this device).</summary>
public sealed record KitchenLedgerLine(double Q, string Nm, bool U);
