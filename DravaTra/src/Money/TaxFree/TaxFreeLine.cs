namespace DravaTra.Money.TaxFree;

/// <summary>
/// A receipt line as the tax-free form counts it: quantity, total and VAT (at its rate when known), and why
/// it is left out (<c>service</c>, <c>excise</c>, <c>refunded</c>, <c>noVat</c>; null when it counts).
/// </summary>
public sealed record TaxFreeLine(int Idx, string Name, decimal Qty, decimal Total, decimal Vat, int? VatRatePct, string? Excluded, string? Article = null);
