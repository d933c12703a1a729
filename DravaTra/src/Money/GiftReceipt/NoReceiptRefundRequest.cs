using DravaTra.Sync;

namespace DravaTra.Money.GiftReceipt;

/// <summary>
/// A refund without a receipt as it is sent: the location and shift, the operation id base (the same on a
/// resume, so no step runs twice), the lines, the refund method, restock, reason, currency and country,
/// who stands behind it, and how far an earlier attempt got.
/// </summary>
public sealed record NoReceiptRefundRequest(string LocationId, string ShiftId, string OpBase, IReadOnlyList<NoReceiptLine> Lines,
    ReceiptPayMethod Method, bool Restock, string? Reason, string Currency, string? Country, ReceiptAudit Audit,
    NoReceiptRefundProgress? Resume = null);
