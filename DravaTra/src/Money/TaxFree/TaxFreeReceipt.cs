namespace DravaTra.Money.TaxFree;

/// <summary>
/// A receipt of the location's registry as the tax-free window reads it: a sale or a refund (of
/// <see cref="OriginalReceiptId"/>), its lines with VAT, the seller's details and the tax-free mark when one
/// was issued. <see cref="Pending"/> while the receipt is not registered yet.
/// </summary>
public sealed record TaxFreeReceipt
{
    public string Id { get; init; } = "";
    public string Type { get; init; } = "sale";
    public int Number { get; init; }
    public string IssuedAt { get; init; } = "";
    public string? LocationId { get; init; }
    public string Currency { get; init; } = "";
    public decimal Total { get; init; }
    public bool Pending { get; init; }
    public string? OriginalReceiptId { get; init; }
    public string? SellerName { get; init; }
    public string? SellerTaxId { get; init; }
    public string? SellerAddress { get; init; }
    public IReadOnlyList<TaxFreeItem> Items { get; init; } = [];
    public TaxFreeMark? Mark { get; init; }
}

/// <summary>
/// A receipt line: quantity, total, VAT rate and amount as the fiscal data gave them (null when not given),
/// its kind (<c>goods</c>, <c>service</c>, <c>excise</c>) and article.
/// </summary>
public sealed record TaxFreeItem(int Idx, string Name, decimal Qty, decimal Total, int? VatRatePct = null, decimal? Vat = null,
    string? Kind = null, string? Article = null);
