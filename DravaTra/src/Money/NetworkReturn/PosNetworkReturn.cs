namespace DravaTra.Money.NetworkReturn;

/// <summary>Rules of refunding a sale made at another location of the network.</summary>
public static class PosNetworkReturn
{
    /// <summary>The locations to search: every one but this, named, sorted by name.</summary>
    public static IReadOnlyList<(string Id, string Name)> SearchLocations(IEnumerable<(string Id, string Name)> all, string? current) =>
        all.Where(l => !string.IsNullOrEmpty(l.Id) && l.Id != current)
            .DistinctBy(l => l.Id)
            .OrderBy(l => l.Name, StringComparer.CurrentCultureIgnoreCase).ToList();

    /// <summary>The origin's receipts for the refund form: the sale first, then its refunds.</summary>
    public static IReadOnlyList<Receipt> OriginReceipts(NetworkMatch m) => [m.Receipt, .. m.Refunds];

    /// <summary>True while some line of the sale is left to refund.</summary>
    public static bool HasRemaining(NetworkMatch m) =>
        ReceiptsMath.RefundStateOf(m.Receipt, m.Refunds) != RefundState.Complete
        && ReceiptsMath.RemainingByLine(m.Receipt, m.Refunds).Values.Any(q => q > 1e-9);

    /// <summary>
    /// Why the refund of <paramref name="target"/> cannot go now; null when it can: <c>offline</c> (the refund is
    /// booked at the sale's location through the server) or <c>currency</c> (the sale was in another currency than this
    /// location pays back in). The pay-back method does not limit it.
    /// </summary>
    public static string? Block(bool online, Receipt target, DravaTra.Sync.ReceiptPayMethod method, string currency) =>
        !online ? "offline"
        : !string.IsNullOrEmpty(target.Currency) && !string.IsNullOrEmpty(currency)
          && !string.Equals(target.Currency, currency, StringComparison.OrdinalIgnoreCase) ? "currency"
        : null;

    /// <summary>The cashier's text of a <see cref="Block"/> reason.</summary>
    public static string BlockText(PosNetworkReturnTexts t, string block) => block == "offline" ? t.ErrUnreachable : t.BlockCurrency;

    public static string LookupErrorText(PosNetworkReturnTexts t, NetworkLookupError e) => e switch
    {
        NetworkLookupError.NO_TARGET_SCOPE => t.ErrNoScope,
        NetworkLookupError.UNAVAILABLE => t.ErrUnavailable,
        _ => t.ErrUnreachable,
    };
}
