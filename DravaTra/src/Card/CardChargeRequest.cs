namespace DravaTra.Card;

/// <summary>
/// A card charge an owner (checkout, a guest's share, a tip, a gift card …) asks for: where, for which order,
/// the amount in minor units and currency, the terminal as the cashier knows it, a device id (empty: the bridge's
/// terminal) and whether the reader asks for a tip (<see cref="ReaderTipRequest"/>).
/// </summary>
public sealed record CardChargeRequest(
    string LocationId, string? OrderId, string? OrderNumber, long AmountMinor, string Currency,
    string TerminalName, string Vendor, string DeviceId, string TipMode);
