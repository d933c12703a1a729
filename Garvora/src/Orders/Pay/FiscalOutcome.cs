namespace Garvora.Orders.Pay;

/// <summary>The fiscal part of a recorded receipt: done, skipped (no register for the location) or failed with an error.</summary>
public sealed record FiscalOutcome(bool Ok, bool Skipped, string? Error);
