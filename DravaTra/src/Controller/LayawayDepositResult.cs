namespace DravaTra.Controller;

/// <summary>
/// A layaway deposit: refused by the server (with its error), whether the order's signal went out, whether the cash
/// movement that goes with a cash deposit failed, and the layaway as it stands after the deposit.
/// </summary>
public sealed record LayawayDepositResult(bool Refused, bool Signalled, bool MovementFailed, string? Error = null,
    DravaTra.Money.Layaway.PosLayaway? Layaway = null);
