namespace DravaTra.Host;

/// <summary>
/// What a stored-value refund takes back: the quantity per receipt line and the amount in major units; full when it
/// takes the whole receipt (nothing of it was refunded before).
/// </summary>
public sealed record StoredValueRefundPlan(IReadOnlyDictionary<int, double> Lines, double AmountMajor)
{
    public bool Full { get; init; }
}
