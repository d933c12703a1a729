using DravaTra.Money;
using Garvora.Core.Models;
using Garvora.Orders.Signals;

namespace DravaTra.Taking.OrderOps;

/// <summary>Who signs order changes made on this register.</summary>
public static class PosOrderSigner
{
    /// <summary>The person a cancellation is recorded under: the PIN operator at the till, else the signed-in person.</summary>
    public static CancelledBy Canceller(StaffIdentity me, PinOperator? op) =>
        op is { Sub.Length: > 0 } ? new CancelledBy(op.Sub, op.Name) : new CancelledBy(me.Sub, me.Name);
}
