namespace Garvora.Orders.Signals;

/// <summary>The staff member acting at the register, stamped on cancellations the register sends.</summary>
public sealed record CancelledBy(string Sub, string? Name);
