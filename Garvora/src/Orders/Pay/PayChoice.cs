namespace Garvora.Orders.Pay;

/// <summary>The cashier's confirmed payment of a bill: tip, method, shift and cashier, cash received and the pay-option extras.</summary>
public sealed record PayChoice(double Tip, string Method, string? ShiftId, string? CashierSub, double? CashReceived = null,
    PosPayExtras? Extras = null);
