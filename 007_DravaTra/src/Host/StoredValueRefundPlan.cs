namespace DravaTra.Host;

/// <summary>What a stored-value refund takes back: the quantity per receipt line and the amount in major units.</summary>
public sealed record StoredValueRefundPlan(IReadOnlyDictionary<int, double> Lines, double AmountMajor);
