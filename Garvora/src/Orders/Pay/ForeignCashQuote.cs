namespace Garvora.Orders.Pay;

/// <summary>
/// Foreign cash against a bill: <see cref="Received"/> in the foreign currency, <see cref="Change"/> in local
/// money, <see cref="ShortForeign"/> what is still missing in the foreign currency (0 when covered).
/// </summary>
public sealed record ForeignCashQuote(double Received, double ReceivedLocal, double Change, double ShortForeign);
