namespace DravaTra.Money;

/// <summary>
/// The receipts page as the model last left it: the flat list (null before the first load), the
/// unfinished refunds, the open refund form and the banners.
/// </summary>
public sealed record ReceiptsUiState
{
    public bool Loading { get; set; }
    public bool Busy { get; set; }
    public string? Error { get; set; }
    public string? Message { get; set; }
    public string? Warning { get; set; }
    public IReadOnlyList<Receipt>? Receipts { get; set; }
    /// <summary>Refunds started but not finished, oldest first.</summary>
    public IReadOnlyList<RefundSaga> Unfinished { get; set; } = [];
    /// <summary>The sale the refund form is open for; null when the list shows.</summary>
    public Receipt? RefundTarget { get; set; }
    public RefundMode RefundMode { get; set; }
}
