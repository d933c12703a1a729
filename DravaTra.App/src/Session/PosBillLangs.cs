using Garvora.Core.Models;
using Garvora.Orders.Bill;

namespace DravaTra.App.Session;

/// <summary>
/// Session-lookup wrapper over <see cref="ReceiptLang"/>: the pure decisions
/// live there; these resolve the location/order document from the session
/// for the XAML views, which have no other way to ask.
/// </summary>
internal static class PosBillLangs
{
    /// <summary>Receipt languages for an order's bill.</summary>
    public static ReceiptLang.Langs For(PosSession s, OrderSummary order) => ReceiptLang.ForBill(
        ReceiptLang.GuestPrimary(s.Location(order.LocationId)),
        Guest(s, order),
        s.Controller.ViewFor(order.LocationId)?.ReceiptSecondLanguage,
        s.Locale);

    /// <summary>Guest receipt language: the cashier's choice, else the order's interface language.</summary>
    public static string? Guest(PosSession s, OrderSummary order) =>
        s.Controller.GuestLangFor(order.OrderId) ?? order.InterfaceLanguage;
}
