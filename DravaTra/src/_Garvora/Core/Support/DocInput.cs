using DravaTra.Money.TaxFree;

namespace Garvora.Core.Support;

/// <summary>
/// What a tax-free sheet prints: its kind (<c>document</c>, <c>operator</c>), the words, language, form number
/// and time, the receipt, the seller, the operator and merchant id, the tourist, the goods with their totals,
/// whether VAT is approximate, the barcode image (a data URL; null for none) and the money format.
/// </summary>
public sealed record DocInput(string Kind, DocLabels Labels, string Locale, string? Number, string At, TaxFreeReceipt Receipt,
    string? SellerName, string? SellerTaxId, string? SellerAddress, string OperatorName, string? MerchantId, TaxFreeTourist Tourist,
    IReadOnlyList<TaxFreeLine> Goods, decimal GoodsTotal, decimal VatTotal, bool Approx, string? BarcodeUrl, Func<decimal, string> Money);
