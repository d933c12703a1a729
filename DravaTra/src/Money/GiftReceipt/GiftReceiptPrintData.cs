namespace DravaTra.Money.GiftReceipt;

/// <summary>
/// What a gift receipt prints: its kind, the location, the sale and the lines given, the exchange days,
/// the words, the issue time as printed (null leaves it off) and the paper width in characters.
/// </summary>
public sealed record GiftReceiptPrintData(GiftReceiptKind Kind, string? LocationName, Receipt Receipt,
    IReadOnlyList<GiftReceiptLine> Lines, int? ExchangeDays, GiftReceiptPrintLabels Labels, string? Issued, int Width);
