using DravaTra.Money;
using Garvora.UI.Localization;

namespace DravaTra.App.Strings;

/// <summary>
/// The order copy of the POS app: open bills, bill scans, order statuses and refund kinds, looked up
/// by key in the orders string table (<c>DravaTra.App.Strings.OrdersStrings.{lang}.json</c>). The orders
/// monitor reads the same table for its own captions.
/// </summary>
public static class OrdersStrings
{
    /// <summary>The orders catalogue of this assembly.</summary>
    public static readonly GarvoraStringTable Table = new(typeof(OrdersStrings).Assembly, "DravaTra.App.Strings.OrdersStrings", "pos");

    // --- Open bills ---
    public static string OpenBillsTitle => Table.Get("OpenBillsTitle");
    public static string OpenBillsEmpty => Table.Get("OpenBillsEmpty");
    /// <summary>The menu entry with the number of open bills.</summary>
    public static string OpenBillsMenu(object n) => Table.Format("OpenBillsMenu", ("n", n));
    public static string BillKindLabel => Table.Get("BillKindLabel");
    public static string BillKindDineIn => Table.Get("BillKindDineIn");
    public static string BillKindTakeout => Table.Get("BillKindTakeout");
    public static string BillKindDelivery => Table.Get("BillKindDelivery");
    public static string BillKindOnline => Table.Get("BillKindOnline");

    // --- Bill scan ---
    public static string BillScanNotFound => Table.Get("BillScanNotFound");
    public static string BillScanClosed => Table.Get("BillScanClosed");
    public static string BillScanAlreadyOpen => Table.Get("BillScanAlreadyOpen");
    public static string BillScanTicketBusy => Table.Get("BillScanTicketBusy");
    public static string BillScanMergeOk => Table.Get("BillScanMergeOk");
    public static string BillScanOpened(object bill) => Table.Format("BillScanOpened", ("bill", bill));
    public static string BillScanMerged(object bill) => Table.Format("BillScanMerged", ("bill", bill));
    public static string BillScanOpenInstead(object bill) => Table.Format("BillScanOpenInstead", ("bill", bill));
    /// <summary>The question whether the scanned bill joins the one on the ticket.</summary>
    public static string BillScanMergeAsk(object bill, object current) =>
        Table.Format("BillScanMergeAsk", ("bill", bill), ("current", current));

    // --- Order status ---
    public static string StatusNew => Table.Get("StatusNew");
    public static string StatusInProgress => Table.Get("StatusInProgress");
    public static string StatusReady => Table.Get("StatusReady");
    public static string StatusAwaitingPickup => Table.Get("StatusAwaitingPickup");
    public static string StatusDelivering => Table.Get("StatusDelivering");
    public static string StatusCompleted => Table.Get("StatusCompleted");
    public static string StatusPaid => Table.Get("StatusPaid");
    public static string StatusCancelled => Table.Get("StatusCancelled");

    // --- Messages ---
    public static string NoStaffAccess => Table.Get("NoStaffAccess");
    public static string FlashSentToKitchen => Table.Get("FlashSentToKitchen");
    public static string NetIdNotLocal => Table.Get("NetIdNotLocal");

    /// <summary>The button name of a refund kind in the network return card.</summary>
    public static string KindName(RefundMode mode) => mode switch
    {
        RefundMode.Exchange => Table.Get("KindExchange"),
        RefundMode.Full => Table.Get("KindFull"),
        _ => Table.Get("KindRefund"),
    };
}
