namespace DravaTra.Money.TaxFree;

/// <summary>
/// A tax-free issue or void the server refused: <see cref="Code"/> is its error (<c>already_issued</c>,
/// <c>not_issued</c>, <c>not_a_sale</c>, <c>eaeu_passport</c>, <c>line_refunded</c>,
/// <c>goods_total_exceeds_receipt</c>, <c>receipt_not_found</c>, <c>forbidden</c>, ...).
/// </summary>
public sealed class TaxFreeException(string code, Exception? inner = null) : Exception("tax-free: " + code, inner)
{
    public string Code { get; } = code;
}
