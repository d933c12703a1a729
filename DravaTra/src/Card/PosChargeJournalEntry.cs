namespace DravaTra.Card;

/// <summary>
/// A card charge written to the journal before the terminal is asked, so a charge whose answer was lost (crash,
/// network) is found and settled later. <see cref="Approved"/> is set once the terminal approved it; the entry
/// leaves the journal when the payment is recorded or the charge is known not to have happened.
/// </summary>
public sealed record PosChargeJournalEntry(
    string OpId, string LocationId, string? OrderId, string? OrderNumber, long AmountMinor, string Currency,
    string TerminalName, string Vendor, string DeviceId, string TipMode, string At)
{
    public bool Approved { get; init; }
    public string? TransactionId { get; init; }
    /// <summary>The tip the reader reported, in minor units; null when unknown or none was asked.</summary>
    public long? TipMinor { get; init; }

    public static PosChargeJournalEntry Of(CardChargeRequest r, string opId, DateTimeOffset at) => new(
        opId, r.LocationId, r.OrderId, r.OrderNumber, r.AmountMinor, r.Currency, r.TerminalName, r.Vendor, r.DeviceId,
        r.TipMode, at.UtcDateTime.ToString("yyyy-MM-dd'T'HH:mm:ss.fff'Z'", System.Globalization.CultureInfo.InvariantCulture));

    [System.Text.Json.Serialization.JsonIgnore]
    public CardChargeRequest Request => new(LocationId, OrderId, OrderNumber, AmountMinor, Currency, TerminalName, Vendor, DeviceId, TipMode);
}
