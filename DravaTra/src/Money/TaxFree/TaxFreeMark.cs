namespace DravaTra.Money.TaxFree;

/// <summary>
/// The tax-free form on a receipt: issued (or voided, then with the void time and reason), its kind
/// (<c>document</c> made by the seller, <c>operator</c>'s form), the operator, form number and time, the sums
/// and receipt lines it covers, and the tourist's passport country and last four characters.
/// </summary>
public sealed record TaxFreeMark
{
    public bool Issued { get; init; }
    public string Kind { get; init; } = "document";
    public string Operator { get; init; } = "self";
    public string FormNumber { get; init; } = "";
    public string IssuedAt { get; init; } = "";
    public decimal GoodsTotal { get; init; }
    public decimal VatTotal { get; init; }
    public string PassportCountry { get; init; } = "";
    public string? PassportLast4 { get; init; }
    public IReadOnlyList<int> Lines { get; init; } = [];
    public string? VoidedAt { get; init; }
    public string? VoidReason { get; init; }
}
