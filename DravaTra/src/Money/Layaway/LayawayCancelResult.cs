namespace DravaTra.Money.Layaway;

/// <summary>
/// How cancelling a layaway ended: cancelled or not (with the error), what was refunded (the card part
/// separately), and how many refund receipts, registry records and cash movements did not go through.
/// </summary>
public sealed record LayawayCancelResult(bool Cancelled, string? Error = null, long RefundedMinor = 0, long CardMinor = 0,
    bool FiscalUnsupported = false, int FiscalFailed = 0, int RegistryMissing = 0, int MovementFailed = 0);
