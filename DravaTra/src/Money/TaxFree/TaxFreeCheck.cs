namespace DravaTra.Money.TaxFree;

/// <summary>
/// A receipt checked for tax-free: every line with why it is left out, the goods that count with their totals
/// and VAT, whether VAT was worked out from rates (<see cref="Approx"/>), the minimum that applies (amount and
/// whether it includes VAT) and what blocks the form (<c>not_sale</c>, <c>pending</c>, <c>no_lines</c>,
/// <c>below_min</c>; null when it can be issued).
/// </summary>
public sealed record TaxFreeCheck(IReadOnlyList<TaxFreeLine> Lines, IReadOnlyList<TaxFreeLine> Goods, decimal GoodsTotal, decimal VatTotal,
    bool Approx, (decimal, bool)? Threshold, string? Block)
{
    public bool Ok => Block is null;
}
