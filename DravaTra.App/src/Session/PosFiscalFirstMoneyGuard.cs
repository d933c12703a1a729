using DravaTra.App.Session;

namespace DravaTra.Money.FiscalFirst;

/// <summary>
/// After a fiscal-first payment is switched to the other method, the till goes where an ordinary
/// payment would take it: on to a new ticket when the location's "next after pay" preference is on.
/// </summary>
public static class PosFiscalFirstMoneyGuard
{
    /// <summary>True when a new ticket follows the switched payment, false when the till stays on the order.</summary>
    public static bool NextView(PosSession session) => session.Prefs.AutoNextAfterPay;
}
