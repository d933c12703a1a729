namespace Garvora.Print.Label;

/// <summary>
/// What one product label prints, already formatted for its language and currency; a field the
/// settings switch off (<see cref="LabelFields"/>) is null.
/// </summary>
public sealed record LabelData
{
    public string? Name { get; init; }
    /// <summary>The price as printed, and the crossed-out old price of a promo tag.</summary>
    public string? Price { get; init; }
    public string? OldPrice { get; init; }
    /// <summary>The price per unit of measure (per kg, per l).</summary>
    public string? PricePer { get; init; }
    public string? Offer { get; init; }
    /// <summary>The code the barcode encodes, and the article code printed as text.</summary>
    public string? Barcode { get; init; }
    public string? Code { get; init; }
    public string? Qr { get; init; }
    public string? Unit { get; init; }
    public string? Category { get; init; }
    public string? Storage { get; init; }
    public string? Expiry { get; init; }
    public string? PackedDate { get; init; }
    public string? Supplier { get; init; }
}
