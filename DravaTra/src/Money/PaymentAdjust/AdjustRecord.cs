namespace DravaTra.Money.PaymentAdjust;

/// <summary>
/// A payment-method change already made on an order or receipt: <see cref="ToAmount"/> moved from
/// <see cref="FromMethod"/> to <see cref="ToMethod"/>, counted in the sale's own shift ("original")
/// or in the shift it was made in ("current").
/// </summary>
public sealed record AdjustRecord(string FromMethod, string ToMethod, double ToAmount, string Session = "original")
{
    public string Kind { get; init; } = "adjust";
    public string? OpId { get; init; }
    public string? At { get; init; }
    /// <summary>The method money went to, as the history row shows it.</summary>
    public string Method => ToMethod;
    public double Amount => ToAmount;
}
