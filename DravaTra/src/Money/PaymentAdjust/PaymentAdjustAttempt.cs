namespace DravaTra.Money.PaymentAdjust;

/// <summary>
/// One run of an adjust: the operation id tying documents and the order change together, the
/// verdict, the reason, which shift it counts in, the physical confirmation, the correction pair;
/// and, as it runs, which documents printed and where it stopped.
/// </summary>
public sealed class PaymentAdjustAttempt(string opId, string orderId, AdjustVerdict verdict, string reason,
    string countIn, bool terminalVoided, AdjustPair? pair)
{
    public string OpId { get; } = opId;
    public string OrderId { get; } = orderId;
    public AdjustVerdict Verdict { get; } = verdict;
    public string Reason { get; } = reason.Trim();
    /// <summary>"original" (the sale's shift is open) or "current".</summary>
    public string CountIn { get; } = countIn;
    public bool TerminalVoided { get; } = terminalVoided;
    public AdjustPair? Pair { get; } = pair;

    /// <summary>Indexes of the correction documents that printed.</summary>
    public List<int> DocsDone { get; } = [];
    public PaymentAdjustStage Stage { get; set; } = PaymentAdjustStage.Pending;
    /// <summary>False while some step's outcome is unknown.</summary>
    public bool Definite { get; set; } = true;
    public string? Error { get; set; }
}
