namespace DravaTra.Money;

/// <summary>The words printed on an X/Z report slip; <see cref="Hidden"/> stands in for amounts a blind report keeps back.</summary>
public sealed record CashReportPrintLabels(
    string XTitle, string ZTitle, string Cashier, string OpenedAt, string ClosedAt, string OpeningFloat,
    string SalesCash, string SalesCard, string SalesOther, string GrossSales, string Tips, string AddOnTax,
    string NetSales, string ServiceCharge, string CompanionFees, string PayIn, string PayOut, string Drops,
    string ExpectedCash, string CountedCash, string ExactMatch, string Shortage, string Overage, string Hidden)
{
    public string CashRounding { get; init; } = "Cash rounding";
    public string Donations { get; init; } = "Donations";
}
