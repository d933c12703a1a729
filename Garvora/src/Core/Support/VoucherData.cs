using DravaTra.Catalog;
using DravaTra.Print;

namespace Garvora.Core.Support;

/// <summary>
/// Данные чека продажи подарочного сертификата: точка, валюта, номер заказа (null — без него),
/// строки, подытог и итог, способ оплаты, купон с кодом и подписи на языке гостя.
/// </summary>
public sealed record VoucherData(
    string LocationName, string Currency, string? OrderNumber, IReadOnlyList<VoucherItem> Items,
    double Subtotal, double Total, string PayMethod, VoucherCoupon Coupon, VoucherLabels Labels)
{
    /// <summary>Дата и время продажи, как их печатать (в поясе точки); null — не печатать.</summary>
    public string? DateText { get; init; }
}
