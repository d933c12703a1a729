namespace Garvora.Orders.Pay;

/// <summary>Foreign cash taken for a bill: the currency and rate, the amount received, its local value and the local change.</summary>
public sealed record PosPayFx(string Code, double Rate, double Received, double Local, double Change);

/// <summary>
/// What the pay options add to a payment: the tender shortcut it was taken by, the foreign cash, and the donation
/// round-up with its fund.
/// </summary>
public sealed record PosPayExtras(PayTender? Custom, PosPayFx? Fx, double Donation, string? Fund);
