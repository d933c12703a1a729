namespace DravaTra.Money.FiscalFirst;

/// <summary>
/// A fiscal-first payment the till is waiting to have confirmed: the receipt was printed first
/// (<see cref="FiscalNo"/>) and the money — <see cref="Amount"/> by <see cref="Method"/> (<c>cash</c> or
/// <c>card</c>) — is still to be received for the order.
/// </summary>
public sealed record FiscalFirstPending(string OrderId, string LocationId, double Amount, string Method, string? FiscalNo = null);
