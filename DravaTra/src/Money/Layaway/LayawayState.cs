using Garvora.Core.Models;

namespace DravaTra.Money.Layaway;

/// <summary>
/// An order as the layaway window sees it: its total, the active layaway (null before one is made), the
/// payments made on it, whether the fiscal part can take a prepayment and whether it is already partly paid.
/// </summary>
public sealed record LayawayState(OrderSummary Order, string LocationId, string Currency, double Total,
    PosLayaway? Active, LayawayMoney Money, IReadOnlyList<LayawayPayment> Advances, bool FiscalReady, bool HasPartials);
