namespace DravaTra.Money;

/// <summary>
/// A line of a receipt. <see cref="Idx"/> is the line's position on its sale; a refund's lines
/// carry the index of the sale line they return.
/// </summary>
public sealed record ReceiptItem(int Idx, string Name, double Qty, double UnitPrice, double LineTotal)
{
    public string? ItemId { get; init; }
    /// <summary>Variants and add-ons as printed under the name.</summary>
    public string? Options { get; init; }
    /// <summary>"service" for a service line (an appointment); anything else is goods.</summary>
    public string? Kind { get; init; }
    /// <summary>Who performed the line (the master of a service), when the receipt names one.</summary>
    public Garvora.Core.Models.StaffIdentity? Staff { get; init; }
}
