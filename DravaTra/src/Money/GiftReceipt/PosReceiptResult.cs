namespace DravaTra.Money.GiftReceipt;

/// <summary>
/// How recording a receipt ended: refused (with the server's error), or recorded — the receipt when the
/// registry answered, <see cref="ReceiptPending"/> when it waits in the sync journal.
/// </summary>
public sealed record PosReceiptResult(Receipt? Receipt, bool ReceiptPending, bool Refused, string? Error = null);
