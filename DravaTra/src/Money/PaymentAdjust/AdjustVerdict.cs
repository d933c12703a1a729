namespace DravaTra.Money.PaymentAdjust;

/// <summary>
/// The verdict on an adjust: allowed (<see cref="Ok"/>), allowed after a manager's PIN
/// (<see cref="NeedsPin"/>), or refused with a stable code. Carries what will be done: the move,
/// the tenders after it and the fiscal mode ("none" or "correctionPair").
/// </summary>
public sealed record AdjustVerdict(string FromMethod, string ToMethod, double Amount, string? ReasonCode)
{
    public string? Refusal { get; init; }
    public bool NeedsPin { get; init; }
    public string FiscalMode { get; init; } = "none";
    public IReadOnlyList<AdjustTender> TendersAfter { get; init; } = [];

    public bool Ok => Refusal is null && !NeedsPin;
}
