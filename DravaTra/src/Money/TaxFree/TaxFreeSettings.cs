namespace DravaTra.Money.TaxFree;

/// <summary>
/// A location's tax-free settings: on or off, who makes the forms (<c>self</c>, <c>globalBlue</c>,
/// <c>planet</c>, <c>other</c> with its name), the merchant id and portal of the operator, and the location's own
/// minimum purchase (null follows the country's rule) with or without VAT.
/// </summary>
public sealed record TaxFreeSettings(bool Enabled, string Operator, string? OperatorName, string? MerchantId, string? PortalUrl,
    decimal? MinTotal, bool MinIncludesVat)
{
    public static TaxFreeSettings Default { get; } = new(false, "self", null, null, null, null, true);
}
