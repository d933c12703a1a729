/*
 * Exposes the point-of-sale screens' user-visible strings as static members that forward to Table.
 * Plain labels are read-only properties that call Table.Get with a key. Strings with placeholders
 * are methods that call Table.Format with the key and one named tuple for each argument. Every
 * member is expression-bodied, so the lookup runs again on each read and this class stores
 * nothing. In every member here the key text equals the member name, so a rename must change both
 * to keep the lookup pointing at the same entry.
 */
using Garvora.UI.Localization;

namespace DravaTra.App.Strings;

/// <summary>
/// All user-visible UI copy in the POS app, looked up by key in the shared string
/// table. Strings with placeholders go through the Format overloads.
/// </summary>
public static partial class PosAppStrings
{
    // --- Window: toolbar ---
    public static string WinBridgeLocalCheck => Table.Get("WinBridgeLocalCheck");
    /// <summary>
    /// Like every property in this class, this has no backing field: each read of WinMenu calls
    /// Table.Get("WinMenu") again. Code that wants the text to stay fixed for a while must copy it
    /// into its own variable.
    /// </summary>
    public static string WinMenu => Table.Get("WinMenu");
    public static string WinScanManual => Table.Get("WinScanManual");
    public static string WinScanAdd => Table.Get("WinScanAdd");

    // --- Window: command menu ---
    public static string WinCmdMore => Table.Get("WinCmdMore");
    public static string WinCmdStatus => Table.Get("WinCmdStatus");
    public static string WinCmdOnline => Table.Get("WinCmdOnline");
    /// <summary>
    /// The argument is typed object, so callers can pass a count as an int or as preformatted text.
    /// It is sent under the placeholder name "n", so the table entry for WinCmdQueued must use that
    /// exact name, e.g. WinCmdQueued(3) passes ("n", 3).
    /// </summary>
    public static string WinCmdQueued(object n) => Table.Format("WinCmdQueued", ("n", n));

    // --- Window: station setup ---
    public static string WinStationSetTitle => Table.Get("WinStationSetTitle");
    public static string WinStationSetAll => Table.Get("WinStationSetAll");
    /// <summary>
    /// The whole value goes in as one placeholder argument named "names". This method neither joins
    /// nor formats a collection, so a caller that wants several names shown must build the combined
    /// value first.
    /// </summary>
    public static string WinStationSetClosed(object names) => Table.Format("WinStationSetClosed", ("names", names));
    /// <summary>
    /// Shares the name-style placeholder with WinStationSetClosed but is a separate key, so the two
    /// entries can word the single-station and closed-station cases differently.
    /// </summary>
    public static string WinStationSetOn(object name) => Table.Format("WinStationSetOn", ("name", name));
    public static string WinStationSetForbidden => Table.Get("WinStationSetForbidden");
    public static string WinStationSetFailed => Table.Get("WinStationSetFailed");
    public static string WinStationSetHint => Table.Get("WinStationSetHint");

    // --- Window: workspace picker ---
    public static string WinWorkspaceTitle => Table.Get("WinWorkspaceTitle");
    public static string WinWorkspaceChoose => Table.Get("WinWorkspaceChoose");
    /// <summary>
    /// WinDesignInBrowser and the auto-hint and auto-sign-in-failed strings below are independent
    /// keys, and no member here picks one of them for the caller. Which one appears depends
    /// entirely on the calling screen.
    /// </summary>
    public static string WinDesignInBrowser => Table.Get("WinDesignInBrowser");
    public static string WinDesignInBrowserAutoHint => Table.Get("WinDesignInBrowserAutoHint");
    public static string WinDesignAutoSignInFailed => Table.Get("WinDesignAutoSignInFailed");

    // --- Touch mode and customer screen ---
    public static string WinTouchAuto => Table.Get("WinTouchAuto");
    public static string WinCustomerScreenOff => Table.Get("WinCustomerScreenOff");

    // --- Card terminal ---
    public static string WinPosCardTerminalUnreachable => Table.Get("WinPosCardTerminalUnreachable");
    /// <summary>
    /// The manual-entry label and its hint are separate keys, so a translation can change one
    /// without touching the other. Callers that show both must read both properties.
    /// </summary>
    public static string WinPosCardManual => Table.Get("WinPosCardManual");
    public static string WinPosCardManualHint => Table.Get("WinPosCardManualHint");

    // --- New order ---
    public static string PosNewOrder => Table.Get("PosNewOrder");
    /// <summary>
    /// The order-building labels from here to PosAddToTicket take no arguments. Any numbers shown
    /// beside them, such as totals or quantities, must be formatted by the caller and placed next
    /// to the text, not inside it.
    /// </summary>
    public static string PosAddItems => Table.Get("PosAddItems");
    public static string PosCancel => Table.Get("PosCancel");
    public static string PosNoTable => Table.Get("PosNoTable");
    public static string PosMenuEmpty => Table.Get("PosMenuEmpty");
    public static string PosStoplist => Table.Get("PosStoplist");
    public static string PosHasOptions => Table.Get("PosHasOptions");
    public static string PosTicket => Table.Get("PosTicket");
    public static string PosTicketEmpty => Table.Get("PosTicketEmpty");
    public static string PosSendToKitchen => Table.Get("PosSendToKitchen");
    /// <summary>
    /// PosTotal is a fixed label with no amount placeholder. Compare PosShiftOpenChip, which takes
    /// the amount as an argument.
    /// </summary>
    public static string PosTotal => Table.Get("PosTotal");
    public static string PosAddonsLabel => Table.Get("PosAddonsLabel");
    public static string PosQuantity => Table.Get("PosQuantity");
    public static string PosAddToTicket => Table.Get("PosAddToTicket");

    // --- Payment ---
    public static string PosPayment => Table.Get("PosPayment");
    public static string PosPaymentMethod => Table.Get("PosPaymentMethod");
    public static string PosPaymentMethodLabel => Table.Get("PosPaymentMethodLabel");
    public static string PosTerminalAwaiting => Table.Get("PosTerminalAwaiting");
    public static string PosPaymentCash => Table.Get("PosPaymentCash");
    public static string PosPaymentCard => Table.Get("PosPaymentCard");
    public static string PosPaymentOnline => Table.Get("PosPaymentOnline");
    public static string PosTip => Table.Get("PosTip");
    public static string PosTipNone => Table.Get("PosTipNone");
    public static string PosTipCustom => Table.Get("PosTipCustom");
    /// <summary>
    /// PosGrandTotal, like PosTotal, carries no value. The caller adds any tip to the total itself
    /// and shows the result next to this label.
    /// </summary>
    public static string PosGrandTotal => Table.Get("PosGrandTotal");
    public static string PosMarkAsPaid => Table.Get("PosMarkAsPaid");
    public static string PosShiftNoOpenWarning => Table.Get("PosShiftNoOpenWarning");
    public static string PosShiftChoosePrompt => Table.Get("PosShiftChoosePrompt");
    /// <summary>
    /// The only formatted string in the payment group. The shift's name goes in under the
    /// placeholder "name", and the matching table entry must use that exact name.
    /// </summary>
    public static string PosShiftAutoSelected(object name) => Table.Format("PosShiftAutoSelected", ("name", name));
    public static string PosShiftCashierLabel => Table.Get("PosShiftCashierLabel");
    public static string PosUncategorized => Table.Get("PosUncategorized");
    public static string PosErrorNoLocation => Table.Get("PosErrorNoLocation");
    public static string PosFlashActionFailed => Table.Get("PosFlashActionFailed");

    // --- Fiscal printing ---
    public static string PosFiscalPrinted => Table.Get("PosFiscalPrinted");
    public static string PosFiscalSkipped => Table.Get("PosFiscalSkipped");
    public static string PosFiscalFailed => Table.Get("PosFiscalFailed");

    // --- Toolbar ---
    public static string PosCharge => Table.Get("PosCharge");
    /// <summary>
    /// The view and mode labels come in pairs, such as PosViewList and PosViewTiles, each with its
    /// own key. Adding a new option needs a new key in the table as well as a new property here.
    /// </summary>
    public static string PosSearch => Table.Get("PosSearch");
    public static string PosAllCategories => Table.Get("PosAllCategories");
    public static string PosViewLabel => Table.Get("PosViewLabel");
    public static string PosViewList => Table.Get("PosViewList");
    public static string PosViewTiles => Table.Get("PosViewTiles");
    public static string PosModeLabel => Table.Get("PosModeLabel");
    public static string PosModeTable => Table.Get("PosModeTable");
    public static string PosModeCounter => Table.Get("PosModeCounter");

    // --- Fiscal status line ---
    public static string PosFiscalViaLanSuffix => Table.Get("PosFiscalViaLanSuffix");

    // --- Cash-drawer shift management ---
    public static string PosShiftSection => Table.Get("PosShiftSection");
    /// <summary>
    /// The shift-management strings in this group are all argument-free except PosShiftOpenChip.
    /// Amounts such as the opening float or counted cash are shown by the caller next to these
    /// labels.
    /// </summary>
    public static string PosShiftManagement => Table.Get("PosShiftManagement");
    public static string PosOpenShift => Table.Get("PosOpenShift");
    public static string PosOpenShiftTitle => Table.Get("PosOpenShiftTitle");
    public static string PosCloseShift => Table.Get("PosCloseShift");
    public static string PosCloseShiftTitle => Table.Get("PosCloseShiftTitle");
    public static string PosConfirmClose => Table.Get("PosConfirmClose");
    public static string PosOpeningFloat => Table.Get("PosOpeningFloat");
    public static string PosOpeningFloatHint => Table.Get("PosOpeningFloatHint");
    public static string PosCountedCash => Table.Get("PosCountedCash");
    public static string PosCountedCashHint => Table.Get("PosCountedCashHint");
    public static string PosExpectedCash => Table.Get("PosExpectedCash");
    /// <summary>
    /// PosShortage, PosOverage and PosExactMatch are three fixed labels with no amount placeholder.
    /// The caller compares expected and counted cash and picks one, for example counted 95 against
    /// expected 100 leads to PosShortage.
    /// </summary>
    public static string PosShortage => Table.Get("PosShortage");
    public static string PosOverage => Table.Get("PosOverage");
    public static string PosExactMatch => Table.Get("PosExactMatch");
    public static string PosCashInOut => Table.Get("PosCashInOut");
    /// <summary>
    /// The three movement kinds have one key each, so a new kind of cash movement needs both a new
    /// property and a new table entry.
    /// </summary>
    public static string PosMovementPayIn => Table.Get("PosMovementPayIn");
    public static string PosMovementPayOut => Table.Get("PosMovementPayOut");
    public static string PosMovementDrop => Table.Get("PosMovementDrop");
    public static string PosAmount => Table.Get("PosAmount");
    public static string PosReasonOptional => Table.Get("PosReasonOptional");
    public static string PosNoteOptional => Table.Get("PosNoteOptional");
    public static string PosAddMovement => Table.Get("PosAddMovement");
    /// <summary>
    /// PosXReport and PosZReport are only the labels. Producing the report data is not done in this
    /// class.
    /// </summary>
    public static string PosXReport => Table.Get("PosXReport");
    public static string PosZReport => Table.Get("PosZReport");
    public static string PosShiftHistory => Table.Get("PosShiftHistory");
    public static string PosNoClosedShifts => Table.Get("PosNoClosedShifts");
    public static string PosSalesCash => Table.Get("PosSalesCash");
    public static string PosSalesCard => Table.Get("PosSalesCard");
    public static string PosSalesOther => Table.Get("PosSalesOther");
    public static string PosGrossSales => Table.Get("PosGrossSales");
    public static string PosPayInTotal => Table.Get("PosPayInTotal");
    public static string PosPayOutTotal => Table.Get("PosPayOutTotal");
    public static string PosDropsTotal => Table.Get("PosDropsTotal");
    public static string PosShiftOpenedAt => Table.Get("PosShiftOpenedAt");
    public static string PosShiftClosedAt => Table.Get("PosShiftClosedAt");
    public static string PosShiftLoadError => Table.Get("PosShiftLoadError");
    public static string PosShiftActionError => Table.Get("PosShiftActionError");
    public static string PosShiftNoLocation => Table.Get("PosShiftNoLocation");
    public static string PosShiftChooseLocation => Table.Get("PosShiftChooseLocation");
    public static string PosShiftLocationLabel => Table.Get("PosShiftLocationLabel");
    public static string PosShiftBusyToast => Table.Get("PosShiftBusyToast");
    public static string PosLoading => Table.Get("PosLoading");
    public static string PosBack => Table.Get("PosBack");
    /// <summary>
    /// The amount is passed through as an object under "amount". Any currency symbol or rounding
    /// has to come either from the caller's value or from the table entry's text, because this
    /// method adds none.
    /// </summary>
    public static string PosShiftOpenChip(object amount) => Table.Format("PosShiftOpenChip", ("amount", amount));
    public static string PosShiftClosedChip => Table.Get("PosShiftClosedChip");
    public static string PosShiftRequired => Table.Get("PosShiftRequired");

    // --- Barcode scanning ---
    public static string PosScanTitle => Table.Get("PosScanTitle");
    /// <summary>
    /// Scanner strings up to PosScanTicketClosed mix fixed messages and single-argument formats.
    /// Each format sends exactly one named value, so a table entry for one of these keys can use
    /// only that one placeholder name.
    /// </summary>
    public static string PosScanCameraPermNeeded => Table.Get("PosScanCameraPermNeeded");
    public static string PosScanGrantPermission => Table.Get("PosScanGrantPermission");
    public static string PosScanHint => Table.Get("PosScanHint");
    public static string PosScanNothingYet => Table.Get("PosScanNothingYet");
    public static string PosScanDone => Table.Get("PosScanDone");
    /// <summary>
    /// PosScanAdded and PosScanAddedMarked take the same "name" argument under different keys. That
    /// lets the table word a marked item differently without any branching in this class.
    /// </summary>
    public static string PosScanAdded(object name) => Table.Format("PosScanAdded", ("name", name));
    public static string PosScanAddedMarked(object name) => Table.Format("PosScanAddedMarked", ("name", name));
    /// <summary>
    /// The scanned code is passed as "code" exactly as given. This method does not trim it or check
    /// it, so the text shows whatever value the caller passes.
    /// </summary>
    public static string PosScanNotFound(object code) => Table.Format("PosScanNotFound", ("code", code));
    public static string PosScanUnavailable(object name) => Table.Format("PosScanUnavailable", ("name", name));
    public static string PosScanAlcoholCurfew(object name) => Table.Format("PosScanAlcoholCurfew", ("name", name));
    public static string PosScanMarkingRequired(object name) => Table.Format("PosScanMarkingRequired", ("name", name));
    /// <summary>
    /// PosScanZeroWeight has no placeholder, unlike PosScanAddedWeighed, which sends both "name"
    /// and "qty". So the item name cannot appear in the zero-weight message.
    /// </summary>
    public static string PosScanZeroWeight => Table.Get("PosScanZeroWeight");
    /// <summary>
    /// Uses the same "code" placeholder as PosScanNotFound but a different key, so the two failure
    /// cases can be worded separately.
    /// </summary>
    public static string PosScanUndecodable(object code) => Table.Format("PosScanUndecodable", ("code", code));
    public static string PosScanTicketClosed => Table.Get("PosScanTicketClosed");

    // --- Weighed items ---
    public static string PosScanAddedWeighed(object name, object qty) =>
        Table.Format("PosScanAddedWeighed", ("name", name), ("qty", qty));

    // --- Receipts history, refund and exchange ---
    public static string PosReceiptsHistory => Table.Get("PosReceiptsHistory");
    /// <summary>
    /// The receipt history strings from here to PosExchangeInProgress are all fixed text. Receipt
    /// numbers and refund sums are shown by the caller next to labels such as PosReceiptNumberLabel
    /// and PosRefundTotal.
    /// </summary>
    public static string PosNoReceipts => Table.Get("PosNoReceipts");
    public static string PosReceiptNumberLabel => Table.Get("PosReceiptNumberLabel");
    /// <summary>
    /// PosPartiallyRefunded and PosFullyRefunded are two separate badges. This class does not
    /// compare refunded and paid sums, so the caller has to decide which one applies.
    /// </summary>
    public static string PosPartiallyRefunded => Table.Get("PosPartiallyRefunded");
    public static string PosFullyRefunded => Table.Get("PosFullyRefunded");
    public static string PosRefund => Table.Get("PosRefund");
    public static string PosExchange => Table.Get("PosExchange");
    public static string PosRefundHint => Table.Get("PosRefundHint");
    public static string PosExchangeHint => Table.Get("PosExchangeHint");
    public static string PosRefundFull => Table.Get("PosRefundFull");
    public static string PosRefundRemaining => Table.Get("PosRefundRemaining");
    public static string PosRefundMethod => Table.Get("PosRefundMethod");
    public static string PosRefundReasonPlaceholder => Table.Get("PosRefundReasonPlaceholder");
    public static string PosRefundTotal => Table.Get("PosRefundTotal");
    public static string PosRefundForReceipt => Table.Get("PosRefundForReceipt");
    public static string PosRefundConfirm => Table.Get("PosRefundConfirm");
    public static string PosExchangeProceed => Table.Get("PosExchangeProceed");
    public static string PosRefundDone => Table.Get("PosRefundDone");
    public static string PosExchangeStartNew => Table.Get("PosExchangeStartNew");
    public static string PosRefundNothing => Table.Get("PosRefundNothing");
    /// <summary>
    /// PosRefundExceeds and PosRefundNothing are fixed messages with no amounts in them. The caller
    /// supplies any numbers in separate text.
    /// </summary>
    public static string PosRefundExceeds => Table.Get("PosRefundExceeds");
    public static string PosReceiptsLoadError => Table.Get("PosReceiptsLoadError");
    public static string PosSaveError => Table.Get("PosSaveError");
    public static string PosExchangeInProgress => Table.Get("PosExchangeInProgress");

    // --- PIN switch ---
    public static string PosOperatorChipLabel(object name) => Table.Format("PosOperatorChipLabel", ("name", name));
    public static string PosPinSwitchTitle => Table.Get("PosPinSwitchTitle");
    public static string PosPinSwitchHint => Table.Get("PosPinSwitchHint");
    public static string PosPinApproveTitle => Table.Get("PosPinApproveTitle");
    /// <summary>
    /// PosPinApproveHintDiscount and PosPinApproveHintRefund each take one "detail" value, while
    /// PosPinApproveHintVoid takes none. The void entry therefore cannot show any detail.
    /// </summary>
    public static string PosPinApproveHintDiscount(object detail) => Table.Format("PosPinApproveHintDiscount", ("detail", detail));
    public static string PosPinApproveHintVoid => Table.Get("PosPinApproveHintVoid");
    public static string PosPinApproveHintRefund(object detail) => Table.Format("PosPinApproveHintRefund", ("detail", detail));
    public static string PosPinInputPlaceholder => Table.Get("PosPinInputPlaceholder");
    public static string PosPinInvalid => Table.Get("PosPinInvalid");
    public static string PosPinNoApproveRights => Table.Get("PosPinNoApproveRights");
    public static string PosPinSubmit => Table.Get("PosPinSubmit");
    public static string PosPinNetworkError => Table.Get("PosPinNetworkError");
    public static string PosOperatorReset => Table.Get("PosOperatorReset");

    // --- Hall panel ---
    public static string PosHallChipLabel => Table.Get("PosHallChipLabel");
    /// <summary>
    /// The hall panel title and its three tab labels are separate keys, so tabs can be renamed one
    /// at a time in the table.
    /// </summary>
    public static string PosHallPanelTitle => Table.Get("PosHallPanelTitle");
    public static string PosHallTabScheme => Table.Get("PosHallTabScheme");
    public static string PosHallTabReservations => Table.Get("PosHallTabReservations");
    public static string PosHallTabCalls => Table.Get("PosHallTabCalls");
    public static string PosHallSchemeEmpty => Table.Get("PosHallSchemeEmpty");
    public static string PosHallSchemeStartOrder => Table.Get("PosHallSchemeStartOrder");
    /// <summary>
    /// The five legend labels from Free to Ready have one key each. How table states map to these
    /// labels is decided by the calling screen.
    /// </summary>
    public static string PosHallSchemeLegendFree => Table.Get("PosHallSchemeLegendFree");
    public static string PosHallSchemeLegendOccupied => Table.Get("PosHallSchemeLegendOccupied");
    public static string PosHallSchemeLegendReserved => Table.Get("PosHallSchemeLegendReserved");
    public static string PosHallSchemeLegendCall => Table.Get("PosHallSchemeLegendCall");
    public static string PosHallSchemeLegendReady => Table.Get("PosHallSchemeLegendReady");
    public static string PosHallRsvNew => Table.Get("PosHallRsvNew");
    public static string PosHallRsvShowPast => Table.Get("PosHallRsvShowPast");
    public static string PosHallRsvEmpty => Table.Get("PosHallRsvEmpty");
    public static string PosHallRsvToday => Table.Get("PosHallRsvToday");
    public static string PosHallRsvGuests => Table.Get("PosHallRsvGuests");
    public static string PosHallRsvSourceAdmin => Table.Get("PosHallRsvSourceAdmin");
    public static string PosHallRsvSourceGuest => Table.Get("PosHallRsvSourceGuest");
    public static string PosHallRsvTable => Table.Get("PosHallRsvTable");
    public static string PosHallRsvAnyTable => Table.Get("PosHallRsvAnyTable");
    /// <summary>
    /// The reservation status labels run from Pending to NoShow, one key each, and nothing here
    /// turns a status value into a property. A status added to the caller's data needs a new
    /// property and a new entry here.
    /// </summary>
    public static string PosHallRsvStatusPending => Table.Get("PosHallRsvStatusPending");
    public static string PosHallRsvStatusConfirmed => Table.Get("PosHallRsvStatusConfirmed");
    public static string PosHallRsvStatusSeated => Table.Get("PosHallRsvStatusSeated");
    public static string PosHallRsvStatusCompleted => Table.Get("PosHallRsvStatusCompleted");
    public static string PosHallRsvStatusCancelled => Table.Get("PosHallRsvStatusCancelled");
    public static string PosHallRsvStatusNoShow => Table.Get("PosHallRsvStatusNoShow");
    public static string PosHallRsvActionConfirm => Table.Get("PosHallRsvActionConfirm");
    public static string PosHallRsvActionSeat => Table.Get("PosHallRsvActionSeat");
    public static string PosHallRsvActionComplete => Table.Get("PosHallRsvActionComplete");
    public static string PosHallRsvActionNoShow => Table.Get("PosHallRsvActionNoShow");
    public static string PosHallRsvActionCancel => Table.Get("PosHallRsvActionCancel");
    public static string PosHallRsvOpenTicket => Table.Get("PosHallRsvOpenTicket");
    /// <summary>
    /// PosHallRsvOverlapWarning is fixed text. Any conflicting times or tables have to be shown
    /// outside it, because it takes no arguments.
    /// </summary>
    public static string PosHallRsvOverlapWarning => Table.Get("PosHallRsvOverlapWarning");
    public static string PosHallRsvCreated => Table.Get("PosHallRsvCreated");
    public static string PosHallRsvCreateError => Table.Get("PosHallRsvCreateError");
    public static string PosHallRsvDate => Table.Get("PosHallRsvDate");
    public static string PosHallRsvTime => Table.Get("PosHallRsvTime");
    public static string PosHallRsvDuration => Table.Get("PosHallRsvDuration");
    /// <summary>
    /// PosHallRsvMinutes is a standalone unit label. The duration number is placed next to it by
    /// the caller, not put into the string.
    /// </summary>
    public static string PosHallRsvMinutes => Table.Get("PosHallRsvMinutes");
    public static string PosHallRsvPartySize => Table.Get("PosHallRsvPartySize");
    public static string PosHallRsvGuestName => Table.Get("PosHallRsvGuestName");
    public static string PosHallRsvGuestNameRequired => Table.Get("PosHallRsvGuestNameRequired");
    public static string PosHallRsvPhone => Table.Get("PosHallRsvPhone");
    public static string PosHallRsvComment => Table.Get("PosHallRsvComment");
    public static string PosHallRsvSubmit => Table.Get("PosHallRsvSubmit");
    public static string PosHallCallEmpty => Table.Get("PosHallCallEmpty");
    public static string PosHallCallAcknowledge => Table.Get("PosHallCallAcknowledge");
    public static string PosHallCallJustNow => Table.Get("PosHallCallJustNow");
    /// <summary>
    /// The "m" placeholder receives the minute count. For example, PosHallCallMinAgo(5) sends ("m",
    /// 5). Showing PosHallCallJustNow instead, when the count is small, is up to the caller.
    /// </summary>
    public static string PosHallCallMinAgo(object m) => Table.Format("PosHallCallMinAgo", ("m", m));
    public static string PosHallCallTableFallback => Table.Get("PosHallCallTableFallback");
    public static string PosHallLoadError => Table.Get("PosHallLoadError");

    // --- Cash discount and reasons ---
    public static string PosCashDiscount => Table.Get("PosCashDiscount");
    /// <summary>
    /// PosCashDiscount and PosCashPrice are labels only. Any discount arithmetic and the resulting
    /// prices come from elsewhere.
    /// </summary>
    public static string PosCashPrice => Table.Get("PosCashPrice");
    /// <summary>
    /// The reason labels up to PosReasonTestTraining are fixed strings, one per reason. The set of
    /// reasons offered is whatever the caller lists from these properties.
    /// </summary>
    public static string PosReasonCashierError => Table.Get("PosReasonCashierError");
    public static string PosReasonGuestDecline => Table.Get("PosReasonGuestDecline");
    public static string PosReasonDishDefect => Table.Get("PosReasonDishDefect");
    public static string PosReasonLongWait => Table.Get("PosReasonLongWait");
    public static string PosReasonTestTraining => Table.Get("PosReasonTestTraining");

    // --- Online hand-over ---
    public static string PosOnlineOrders => Table.Get("PosOnlineOrders");
    /// <summary>
    /// The online-order list strings are argument-free. The search term and result counts are not
    /// inserted into them by this class.
    /// </summary>
    public static string PosOnlineSearchHint => Table.Get("PosOnlineSearchHint");
    public static string PosOnlineFilterHandoff => Table.Get("PosOnlineFilterHandoff");
    public static string PosOnlineFilterAll => Table.Get("PosOnlineFilterAll");
    public static string PosOnlineNoResults => Table.Get("PosOnlineNoResults");
    public static string PosOnlineRefreshFailed => Table.Get("PosOnlineRefreshFailed");
    public static string PosOnlineRetry => Table.Get("PosOnlineRetry");
    public static string PosHandOver => Table.Get("PosHandOver");
    public static string PosHandedOverBadge => Table.Get("PosHandedOverBadge");
    public static string PosHandedOverToast => Table.Get("PosHandedOverToast");
    /// <summary>
    /// PosHandOverLoadedPay, like the badges below it, is fixed text with no order reference
    /// placeholder.
    /// </summary>
    public static string PosHandOverLoadedPay => Table.Get("PosHandOverLoadedPay");
    public static string PosPaidBadge => Table.Get("PosPaidBadge");
    public static string PosUnpaidBadge => Table.Get("PosUnpaidBadge");
    public static string PosRefundedBadge => Table.Get("PosRefundedBadge");
    public static string PosRefundOrderPrepFailed => Table.Get("PosRefundOrderPrepFailed");
    public static string PosFiscalServiceLine => Table.Get("PosFiscalServiceLine");
    public static string PosCategoryNavBack => Table.Get("PosCategoryNavBack");
    public static string PosCategoryNavAll => Table.Get("PosCategoryNavAll");
    /// <summary>
    /// PosCategoryItemCount and PosCategorySubCount both send their count as "n" under different
    /// keys, so the two counts can be worded differently even though the argument name is the same.
    /// </summary>
    public static string PosCategoryItemCount(object n) => Table.Format("PosCategoryItemCount", ("n", n));
    public static string PosCategorySubCount(object n) => Table.Format("PosCategorySubCount", ("n", n));
    public static string PosCategoryNavLabel => Table.Get("PosCategoryNavLabel");
    public static string PosCategoryNavStrip => Table.Get("PosCategoryNavStrip");
    public static string PosCategoryNavDrill => Table.Get("PosCategoryNavDrill");

    // --- Card payment progress dialog ---
    public static string PosPaySending => Table.Get("PosPaySending");
    /// <summary>
    /// Sends three named values: amount, method and tip. Each is passed as an object, so the caller
    /// decides how each one is formatted before it reaches the table, e.g. an already localised
    /// method name from PosPaymentCash.
    /// </summary>
    public static string PosPaidSummary(object amount, object method, object tip) =>
        Table.Format("PosPaidSummary", ("amount", amount), ("method", method), ("tip", tip));
    public static string PosPayFailedTitle => Table.Get("PosPayFailedTitle");
    public static string PosPayRetry => Table.Get("PosPayRetry");
    public static string PosPayClose => Table.Get("PosPayClose");
    public static string PosPayToTables => Table.Get("PosPayToTables");
    /// <summary>
    /// PosPayCanonPending, PosPayCanonConfirmed and PosPayCanonUnconfirmed are three fixed keys.
    /// The caller picks one, and this class keeps no state that tracks which applies.
    /// </summary>
    public static string PosPayCanonPending => Table.Get("PosPayCanonPending");
    public static string PosPayCanonConfirmed => Table.Get("PosPayCanonConfirmed");
    public static string PosPayCanonUnconfirmed => Table.Get("PosPayCanonUnconfirmed");
    public static string PosPayReceiptNotRecorded => Table.Get("PosPayReceiptNotRecorded");
    public static string PosPayNoDetailsNoReceipt => Table.Get("PosPayNoDetailsNoReceipt");

    // --- Offline mode ---
    public static string PosOfflineBadge => Table.Get("PosOfflineBadge");
    /// <summary>
    /// PosOfflineQueued and PosOfflineQuarantined each send one count under "n". They are still
    /// separate entries, so the table can word them differently.
    /// </summary>
    public static string PosOfflineQueued(object n) => Table.Format("PosOfflineQueued", ("n", n));
    public static string PosWeakWifiBadge => Table.Get("PosWeakWifiBadge");
    public static string PosWeakWifiHint => Table.Get("PosWeakWifiHint");
    public static string PosOfflineOrderQueued(object @ref) =>
        Table.Format("PosOfflineOrderQueued", ("ref", @ref));
    public static string PosOfflineQuarantined(object n) => Table.Format("PosOfflineQuarantined", ("n", n));
    public static string PosFiscalOfflineNoBridge => Table.Get("PosFiscalOfflineNoBridge");

    // --- Register name ---
    public static string PosRegisterNameLabel => Table.Get("PosRegisterNameLabel");
    /// <summary>
    /// The device value is passed under "device" without any change, so whatever the caller
    /// supplies appears as is inside the hint.
    /// </summary>
    public static string PosRegisterNameHint(object device) => Table.Format("PosRegisterNameHint", ("device", device));
    public static string PosRegisterNamePlaceholder => Table.Get("PosRegisterNamePlaceholder");
    public static string PosRegisterNameSaved => Table.Get("PosRegisterNameSaved");

    // --- Remote-lock overlay ---
    public static string PosRemoteLockTitle => Table.Get("PosRemoteLockTitle");
    /// <summary>
    /// PosRemoteLockHint, like the title before it, is fixed text. The overlay that shows these
    /// strings is driven from outside this class.
    /// </summary>
    public static string PosRemoteLockHint => Table.Get("PosRemoteLockHint");
}
