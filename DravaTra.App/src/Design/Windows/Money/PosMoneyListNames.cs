using DravaTra.App.Strings;

namespace DravaTra.App.Design.Windows.Money;

/// <summary>
/// Caption and sort words of the money list windows, in one language each.
/// </summary>
public static class PosMoneyListNames
{
    /// <summary>The caption of <paramref name="field"/> in <paramref name="listId"/>, language chosen per call.</summary>
    public static string? Field(string listId, string field) => (listId, field) switch
    {
        ("openBills", "kind") => PosAppStrings.PrintDocsBlockOrderType,
        ("openBills" or "receipts", "total") => PosAppStrings.PosTotal,
        ("receipts", "number") => PosAppStrings.PosReceiptNumberLabel,
        ("receipts", "issuedAt") => PosAppStrings.BillPaperDate,
        ("receipts", "cashier") => PosAppStrings.PosShiftCashierLabel,
        ("receipts", "table") => PosAppStrings.PosHallRsvTable,
        ("receipts", "refundState") => PosAppStrings.PosRefund,
        _ => PosMoneyListOwnNames.Field(listId, field, Garvora.UI.Localization.GarvoraLanguage.Current),
    };

    /// <summary>The caption of a sort <paramref name="sort"/> in <paramref name="listId"/>, language chosen per call.</summary>
    public static string? Sort(string listId, string sort) => sort switch
    {
        "opened" when listId == "openBills" => PosAppStrings.PosShiftOpenedAt,
        "total" when listId is "openBills" or "receipts" => PosAppStrings.PosTotal,
        _ => PosMoneyListOwnNames.Sort(listId, sort, Garvora.UI.Localization.GarvoraLanguage.Current),
    };
}
