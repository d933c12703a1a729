using DravaTra.Sync;

namespace DravaTra.Money.GiftReceipt;

/// <summary>
/// The open form of a refund without a receipt: the search, the menu it picks from, the lines, the method,
/// restock and reason, whether a manager must approve, and the submit's state (busy, error, progress).
/// </summary>
public sealed record NoReceiptRefundForm(string Currency, IReadOnlyList<NoReceiptCatalogItem> Catalog, bool NeedsSenior)
{
    public string Query { get; init; } = "";
    public IReadOnlyList<NoReceiptLine> Lines { get; init; } = [];
    public ReceiptPayMethod Method { get; init; } = ReceiptPayMethod.Cash;
    public bool Restock { get; init; }
    public string Reason { get; init; } = "";
    public bool Busy { get; init; }
    public string? Error { get; init; }
    /// <summary>Set once the refund receipt is recorded; from then on the form only resumes.</summary>
    public NoReceiptRefundProgress? Progress { get; init; }
}
