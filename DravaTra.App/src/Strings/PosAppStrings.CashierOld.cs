/*
 * Supplies the cashier screens' display text as static members of a partial class, each a one-line
 * lookup into Table keyed by a string literal equal to the member's own name. Plain properties
 * call Table.Get with that key. Members that take arguments call Table.Format with the same key
 * plus (placeholder, value) tuples, and leave the substitution and the text conversion of the
 * object values to Table. Nothing is cached or stored here, so every read repeats the lookup and
 * the class holds no state and needs no order of calls.
 */
using Garvora.UI.Localization;

namespace DravaTra.App.Strings;

/// <summary>
/// Cashier-facing UI copy of the POS app; each accessor reads its key
/// from <see cref="Table"/>.
/// </summary>
public static partial class PosAppStrings
{
    /// <summary>
    /// Expression-bodied, so Table.Get runs on every read rather than once when the type
    /// initializes; the caller shows whatever Table returns at that moment, and a caller that keeps
    /// the returned string keeps that text unchanged.
    /// </summary>
    public static string PosNewOrder => Table.Get("PosNewOrder");
    public static string PosAddItems => Table.Get("PosAddItems");
    /// <summary>
    /// The key is a plain string literal that repeats the member name, and every entry in this
    /// class follows that pattern; the compiler does not check it, so renaming the property without
    /// the literal, or the reverse, points the member at a different key.
    /// </summary>
    public static string PosCancel => Table.Get("PosCancel");
    public static string PosNoTable => Table.Get("PosNoTable");
    public static string PosMenuEmpty => Table.Get("PosMenuEmpty");
    public static string PosStoplist => Table.Get("PosStoplist");
    public static string PosHasOptions => Table.Get("PosHasOptions");
    public static string PosTicket => Table.Get("PosTicket");
    public static string PosTicketEmpty => Table.Get("PosTicketEmpty");
    public static string PosSendToKitchen => Table.Get("PosSendToKitchen");
    public static string PosTotal => Table.Get("PosTotal");
    public static string PosAddonsLabel => Table.Get("PosAddonsLabel");
    public static string PosQuantity => Table.Get("PosQuantity");
    public static string PosAddToTicket => Table.Get("PosAddToTicket");

    // ===== Оплата =====
    public static string PosPayment => Table.Get("PosPayment");
    public static string PosPaymentMethod => Table.Get("PosPaymentMethod");
    /// <summary>
    /// Cash, card and online are three separate keys rather than one formatted string, so each
    /// payment choice has its own entry, and adding a method means adding both a property here and
    /// text under its new key.
    /// </summary>
    public static string PosPaymentCash => Table.Get("PosPaymentCash");
    public static string PosPaymentCard => Table.Get("PosPaymentCard");
    public static string PosPaymentOnline => Table.Get("PosPaymentOnline");
    public static string PosTip => Table.Get("PosTip");
    public static string PosTipNone => Table.Get("PosTipNone");
    /// <summary>
    /// Only a label comes from here; any custom tip amount the cashier enters is not passed through
    /// this property, which takes no arguments.
    /// </summary>
    public static string PosTipCustom => Table.Get("PosTipCustom");
    public static string PosGrandTotal => Table.Get("PosGrandTotal");
    public static string PosMarkAsPaid => Table.Get("PosMarkAsPaid");

    // ===== Смена (кассовый день) =====
    public static string PosShiftNoOpenWarning => Table.Get("PosShiftNoOpenWarning");

    /// <summary>
    /// Full line for the single-shift case: the shift is auto-selected,
    /// no picking needed.
    /// </summary>
    public static string PosShiftAutoSelected(object name) =>
        Table.Format("PosShiftAutoSelected", ("name", name));
    /// <summary>
    /// Takes no arguments, unlike PosShiftAutoSelected just above, which sends the shift's name
    /// into its template under the placeholder "name".
    /// </summary>
    public static string PosShiftChoosePrompt => Table.Get("PosShiftChoosePrompt");
    public static string PosShiftCashierLabel => Table.Get("PosShiftCashierLabel");

    // ===== Flash-action status (last server action of the session) =====
    public static string PosUncategorized => Table.Get("PosUncategorized");
    public static string PosErrorNoLocation => Table.Get("PosErrorNoLocation");
    public static string PosFlashActionFailed => Table.Get("PosFlashActionFailed");
    /// <summary>
    /// The three fiscal outcomes, printed, skipped and failed, are separate keys; which one is
    /// shown is decided by the caller, since nothing here inspects any result.
    /// </summary>
    public static string PosFiscalPrinted => Table.Get("PosFiscalPrinted");
    public static string PosFiscalSkipped => Table.Get("PosFiscalSkipped");
    public static string PosFiscalFailed => Table.Get("PosFiscalFailed");

    // ===== Toolbar =====
    public static string PosCharge => Table.Get("PosCharge");
    public static string PosSearch => Table.Get("PosSearch");
    public static string PosAllCategories => Table.Get("PosAllCategories");
    public static string PosViewLabel => Table.Get("PosViewLabel");
    public static string PosViewList => Table.Get("PosViewList");
    public static string PosViewTiles => Table.Get("PosViewTiles");
    public static string PosModeLabel => Table.Get("PosModeLabel");
    public static string PosModeTable => Table.Get("PosModeTable");
    public static string PosModeCounter => Table.Get("PosModeCounter");
    public static string PosFiscalViaLanSuffix => Table.Get("PosFiscalViaLanSuffix");

    // ===== Смена — shift management (open / close / report) =====
    public static string PosShiftSection => Table.Get("PosShiftSection");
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
    /// Shortage, overage and exact match are three fixed labels with no amount passed in; this
    /// class compares no cash figures, so choosing the right one and showing the difference are
    /// left to the caller.
    /// </summary>
    public static string PosShortage => Table.Get("PosShortage");
    public static string PosOverage => Table.Get("PosOverage");
    public static string PosExactMatch => Table.Get("PosExactMatch");

    public static string PosCashInOut => Table.Get("PosCashInOut");
    public static string PosMovementPayIn => Table.Get("PosMovementPayIn");
    public static string PosMovementPayOut => Table.Get("PosMovementPayOut");
    public static string PosMovementDrop => Table.Get("PosMovementDrop");
    public static string PosAmount => Table.Get("PosAmount");
    public static string PosReasonOptional => Table.Get("PosReasonOptional");
    public static string PosNoteOptional => Table.Get("PosNoteOptional");
    public static string PosAddMovement => Table.Get("PosAddMovement");

    /// <summary>
    /// X and Z report labels are two independent keys; any difference in what each report contains
    /// is outside this class.
    /// </summary>
    public static string PosXReport => Table.Get("PosXReport");
    public static string PosZReport => Table.Get("PosZReport");

    public static string PosShiftHistory => Table.Get("PosShiftHistory");
    public static string PosNoClosedShifts => Table.Get("PosNoClosedShifts");

    /// <summary>
    /// The sales and movement totals below are captions only; the amounts shown beside them are not
    /// passed through these properties.
    /// </summary>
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

    // ===== Смена chip (sidebar) =====
    public static string PosShiftOpenChip(object amount) =>
        Table.Format("PosShiftOpenChip", ("amount", amount));
    /// <summary>
    /// A plain property, while the open-shift chip above is a method taking an amount, so only the
    /// open state puts a value into its text.
    /// </summary>
    public static string PosShiftClosedChip => Table.Get("PosShiftClosedChip");

    /// <summary>
    /// Takes no arguments; when this text appears is decided by the caller, not by this property.
    /// </summary>
    public static string PosShiftRequired => Table.Get("PosShiftRequired");

    // ===== Барный ШК-сканер =====
    public static string PosScanTitle => Table.Get("PosScanTitle");
    public static string PosScanCameraPermNeeded => Table.Get("PosScanCameraPermNeeded");
    public static string PosScanGrantPermission => Table.Get("PosScanGrantPermission");
    public static string PosScanHint => Table.Get("PosScanHint");
    public static string PosScanNothingYet => Table.Get("PosScanNothingYet");
    public static string PosScanDone => Table.Get("PosScanDone");

    /// <summary>
    /// The object parameter lets a caller pass any value it holds for the item; it goes unchanged
    /// to Table.Format under "name", so its conversion to text happens there rather than here.
    /// </summary>
    public static string PosScanAdded(object name) =>
        Table.Format("PosScanAdded", ("name", name));

    /// <summary>
    /// Uses the same "name" placeholder as PosScanAdded but a separate key, so the two scan-added
    /// messages can have different wording while sharing one argument.
    /// </summary>
    public static string PosScanAddedMarked(object name) =>
        Table.Format("PosScanAddedMarked", ("name", name));

    /// <summary>
    /// Receives the scanned code itself rather than an item name, under the placeholder "code";
    /// PosScanUndecodable below uses the same placeholder string with its own key.
    /// </summary>
    public static string PosScanNotFound(object code) =>
        Table.Format("PosScanNotFound", ("code", code));

    public static string PosScanUnavailable(object name) =>
        Table.Format("PosScanUnavailable", ("name", name));

    public static string PosScanAlcoholCurfew(object name) =>
        Table.Format("PosScanAlcoholCurfew", ("name", name));

    public static string PosScanMarkingRequired(object name) =>
        Table.Format("PosScanMarkingRequired", ("name", name));

    /// <summary>
    /// No argument is passed, so the message cannot name the item concerned, unlike most scanner
    /// messages around it.
    /// </summary>
    public static string PosScanZeroWeight => Table.Get("PosScanZeroWeight");

    public static string PosScanUndecodable(object code) =>
        Table.Format("PosScanUndecodable", ("code", code));

    public static string PosScanTicketClosed => Table.Get("PosScanTicketClosed");

    /// <summary>
    /// The only scanner message with two values: the method pairs its first parameter with "name"
    /// and its second with "qty" by position, so a call site that swaps its arguments puts the item
    /// text under the quantity placeholder.
    /// </summary>
    public static string PosScanAddedWeighed(object name, object qty) =>
        Table.Format("PosScanAddedWeighed", ("name", name), ("qty", qty));

    // ===== Истории чеков / refund-exchange shift UI =====
    public static string PosReceiptsHistory => Table.Get("PosReceiptsHistory");
    public static string PosNoReceipts => Table.Get("PosNoReceipts");
    public static string PosReceiptNumberLabel => Table.Get("PosReceiptNumberLabel");
    /// <summary>
    /// Partial and full refund labels are separate keys; which state a receipt is in is decided by
    /// the caller.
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
    /// Only the message text lives here; whatever check decides that a refund is too large is
    /// performed elsewhere.
    /// </summary>
    public static string PosRefundExceeds => Table.Get("PosRefundExceeds");
    public static string PosReceiptsLoadError => Table.Get("PosReceiptsLoadError");
    public static string PosSaveError => Table.Get("PosSaveError");
    public static string PosExchangeInProgress => Table.Get("PosExchangeInProgress");
    // ===== Identities — approval =====
    public static string PosOperatorChipLabel(object name) =>
        Table.Format("PosOperatorChipLabel", ("name", name));
    public static string PosPinSwitchTitle => Table.Get("PosPinSwitchTitle");
    public static string PosPinSwitchHint => Table.Get("PosPinSwitchHint");
    public static string PosPinApproveTitle => Table.Get("PosPinApproveTitle");

    // Dialog hints per attribution kind.
    public static string PosPinApproveHintDiscount(object detail) =>
        Table.Format("PosPinApproveHintDiscount", ("detail", detail));
    /// <summary>
    /// Takes no detail argument, unlike the discount and refund hints on either side, which each
    /// pass one value under the placeholder "detail".
    /// </summary>
    public static string PosPinApproveHintVoid => Table.Get("PosPinApproveHintVoid");
    /// <summary>
    /// Shares the "detail" placeholder name with PosPinApproveHintDiscount but reads a different
    /// key, so the same kind of argument can sit in differently worded sentences.
    /// </summary>
    public static string PosPinApproveHintRefund(object detail) =>
        Table.Format("PosPinApproveHintRefund", ("detail", detail));

    public static string PosPinInputPlaceholder => Table.Get("PosPinInputPlaceholder");
    /// <summary>
    /// Invalid PIN, missing approval rights and network error are three keys for three distinct
    /// failures, so the caller has to tell them apart before choosing which to show.
    /// </summary>
    public static string PosPinInvalid => Table.Get("PosPinInvalid");
    public static string PosPinNoApproveRights => Table.Get("PosPinNoApproveRights");
    public static string PosPinSubmit => Table.Get("PosPinSubmit");
    public static string PosPinNetworkError => Table.Get("PosPinNetworkError");
    public static string PosOperatorReset => Table.Get("PosOperatorReset");

    // ===== Зал / брони =====
    public static string PosHallChipLabel => Table.Get("PosHallChipLabel");
    public static string PosHallPanelTitle => Table.Get("PosHallPanelTitle");
    public static string PosHallTabScheme => Table.Get("PosHallTabScheme");
    public static string PosHallTabReservations => Table.Get("PosHallTabReservations");
    public static string PosHallTabCalls => Table.Get("PosHallTabCalls");
    public static string PosHallSchemeEmpty => Table.Get("PosHallSchemeEmpty");
    public static string PosHallSchemeStartOrder => Table.Get("PosHallSchemeStartOrder");
    /// <summary>
    /// The five legend keys are read one by one; the colours or markers they describe are not
    /// defined in this class.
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
    /// Six status labels, one per key; this class holds no mapping from a reservation's status
    /// value to its key, so that lookup is the caller's.
    /// </summary>
    public static string PosHallRsvStatusPending => Table.Get("PosHallRsvStatusPending");
    public static string PosHallRsvStatusConfirmed => Table.Get("PosHallRsvStatusConfirmed");
    public static string PosHallRsvStatusSeated => Table.Get("PosHallRsvStatusSeated");
    public static string PosHallRsvStatusCompleted => Table.Get("PosHallRsvStatusCompleted");
    public static string PosHallRsvStatusCancelled => Table.Get("PosHallRsvStatusCancelled");
    public static string PosHallRsvStatusNoShow => Table.Get("PosHallRsvStatusNoShow");
    /// <summary>
    /// Action labels are separate from the status labels above, so a button's wording can differ
    /// from the status it leads to.
    /// </summary>
    public static string PosHallRsvActionConfirm => Table.Get("PosHallRsvActionConfirm");
    public static string PosHallRsvActionSeat => Table.Get("PosHallRsvActionSeat");
    public static string PosHallRsvActionComplete => Table.Get("PosHallRsvActionComplete");
    public static string PosHallRsvActionNoShow => Table.Get("PosHallRsvActionNoShow");
    public static string PosHallRsvActionCancel => Table.Get("PosHallRsvActionCancel");
    public static string PosHallRsvOpenTicket => Table.Get("PosHallRsvOpenTicket");
    public static string PosHallRsvOverlapWarning => Table.Get("PosHallRsvOverlapWarning");
    public static string PosHallRsvCreated => Table.Get("PosHallRsvCreated");
    public static string PosHallRsvCreateError => Table.Get("PosHallRsvCreateError");
    public static string PosHallRsvDate => Table.Get("PosHallRsvDate");
    public static string PosHallRsvTime => Table.Get("PosHallRsvTime");
    public static string PosHallRsvDuration => Table.Get("PosHallRsvDuration");
    public static string PosHallRsvMinutes => Table.Get("PosHallRsvMinutes");
    public static string PosHallRsvPartySize => Table.Get("PosHallRsvPartySize");
    public static string PosHallRsvGuestName => Table.Get("PosHallRsvGuestName");
    /// <summary>
    /// Only the validation message is here; the requirement that a guest name be present is
    /// enforced wherever this text is shown.
    /// </summary>
    public static string PosHallRsvGuestNameRequired => Table.Get("PosHallRsvGuestNameRequired");
    public static string PosHallRsvPhone => Table.Get("PosHallRsvPhone");
    public static string PosHallRsvComment => Table.Get("PosHallRsvComment");
    public static string PosHallRsvSubmit => Table.Get("PosHallRsvSubmit");
    public static string PosHallCallEmpty => Table.Get("PosHallCallEmpty");
    public static string PosHallCallAcknowledge => Table.Get("PosHallCallAcknowledge");
    public static string PosHallCallJustNow => Table.Get("PosHallCallJustNow");
    /// <summary>
    /// The parameter is passed as-is under the placeholder "m", and turning it into text is left to
    /// Table.Format; PosHallCallJustNow is a separate plain key with no value.
    /// </summary>
    public static string PosHallCallMinAgo(object m) => Table.Format("PosHallCallMinAgo", ("m", m));
    public static string PosHallCallTableFallback => Table.Get("PosHallCallTableFallback");
    public static string PosHallLoadError => Table.Get("PosHallLoadError");

    // ===== Cash price / reason presets =====
    public static string PosCashDiscount => Table.Get("PosCashDiscount");

    /// <summary>
    /// Cash discount and cash price are two independent captions read from two keys; neither takes
    /// an amount.
    /// </summary>
    public static string PosCashPrice => Table.Get("PosCashPrice");

    /// <summary>
    /// The reason presets that follow are fixed strings with no argument, so each preset reads the
    /// same way wherever it is shown.
    /// </summary>
    public static string PosReasonCashierError => Table.Get("PosReasonCashierError");

    public static string PosReasonGuestDecline => Table.Get("PosReasonGuestDecline");
    public static string PosReasonDishDefect => Table.Get("PosReasonDishDefect");
    public static string PosReasonLongWait => Table.Get("PosReasonLongWait");
    public static string PosReasonTestTraining => Table.Get("PosReasonTestTraining");

    // ===== Онлайн-заказы =====
    public static string PosOnlineOrders => Table.Get("PosOnlineOrders");
    public static string PosOnlineSearchHint => Table.Get("PosOnlineSearchHint");
    /// <summary>
    /// The handoff filter and the all filter are two labels only; the filtering itself is not done
    /// in this class.
    /// </summary>
    public static string PosOnlineFilterHandoff => Table.Get("PosOnlineFilterHandoff");
    public static string PosOnlineFilterAll => Table.Get("PosOnlineFilterAll");
    public static string PosOnlineNoResults => Table.Get("PosOnlineNoResults");
    public static string PosOnlineRefreshFailed => Table.Get("PosOnlineRefreshFailed");
    public static string PosOnlineRetry => Table.Get("PosOnlineRetry");
    public static string PosHandOver => Table.Get("PosHandOver");
    /// <summary>
    /// Badge and toast for the same handover event read different keys, so the short badge and the
    /// longer notice can be worded separately.
    /// </summary>
    public static string PosHandedOverBadge => Table.Get("PosHandedOverBadge");
    public static string PosHandedOverToast => Table.Get("PosHandedOverToast");
    public static string PosHandOverLoadedPay => Table.Get("PosHandOverLoadedPay");
    public static string PosPaidBadge => Table.Get("PosPaidBadge");
    public static string PosUnpaidBadge => Table.Get("PosUnpaidBadge");
    public static string PosRefundedBadge => Table.Get("PosRefundedBadge");
    public static string PosRefundOrderPrepFailed => Table.Get("PosRefundOrderPrepFailed");

    // ===== Набор в зале =====
    public static string PosFiscalServiceLine => Table.Get("PosFiscalServiceLine");

    public static string PosCategoryNavBack => Table.Get("PosCategoryNavBack");
    public static string PosCategoryNavAll => Table.Get("PosCategoryNavAll");
    /// <summary>
    /// Item and subcategory counts use the same placeholder "n" but different keys, so the wording
    /// around the count can differ between the two.
    /// </summary>
    public static string PosCategoryItemCount(object n) => Table.Format("PosCategoryItemCount", ("n", n));
    public static string PosCategorySubCount(object n) => Table.Format("PosCategorySubCount", ("n", n));
    public static string PosCategoryNavLabel => Table.Get("PosCategoryNavLabel");
    public static string PosCategoryNavStrip => Table.Get("PosCategoryNavStrip");
    public static string PosCategoryNavDrill => Table.Get("PosCategoryNavDrill");
    /// <summary>
    /// A label for the in-progress state of a payment; it takes no value.
    /// </summary>
    public static string PosPaySending => Table.Get("PosPaySending");

    // ===== Pay panel =====
    public static string PosPaidSummary(object amount, object method, object tip) =>
        Table.Format("PosPaidSummary", ("amount", amount), ("method", method), ("tip", tip));

    // ===== Pay failure =====
    public static string PosPayFailedTitle => Table.Get("PosPayFailedTitle");
    public static string PosPayRetry => Table.Get("PosPayRetry");
    public static string PosPayClose => Table.Get("PosPayClose");
    public static string PosPayToTables => Table.Get("PosPayToTables");
    /// <summary>
    /// Three Canon states, pending, confirmed and unconfirmed, map to three keys; which one applies
    /// is up to the caller.
    /// </summary>
    public static string PosPayCanonPending => Table.Get("PosPayCanonPending");
    public static string PosPayCanonConfirmed => Table.Get("PosPayCanonConfirmed");
    public static string PosPayCanonUnconfirmed => Table.Get("PosPayCanonUnconfirmed");
    public static string PosPayReceiptNotRecorded => Table.Get("PosPayReceiptNotRecorded");
    public static string PosPayNoDetailsNoReceipt => Table.Get("PosPayNoDetailsNoReceipt");
    public static string PosOfflineBadge => Table.Get("PosOfflineBadge");
    /// <summary>
    /// The count goes in under "n" and is not checked or converted here; any plural form would have
    /// to come from the template or from Table.Format.
    /// </summary>
    public static string PosOfflineQueued(object n) =>
        Table.Format("PosOfflineQueued", ("n", n));

    public static string PosWeakWifiBadge => Table.Get("PosWeakWifiBadge");
    public static string PosWeakWifiHint => Table.Get("PosWeakWifiHint");

    public static string PosOfflineOrderQueued(object @ref) =>
        Table.Format("PosOfflineOrderQueued", ("ref", @ref));

    /// <summary>
    /// Same "n" placeholder as PosOfflineQueued but a separate key, so queued and quarantined
    /// counts are reported in different sentences.
    /// </summary>
    public static string PosOfflineQuarantined(object n) =>
        Table.Format("PosOfflineQuarantined", ("n", n));

    public static string PosFiscalOfflineNoBridge => Table.Get("PosFiscalOfflineNoBridge");

    // ===== Tablet attribution (admission + remote lock) =====
    public static string PosRegisterNameLabel => Table.Get("PosRegisterNameLabel");
    /// <summary>
    /// The device value is inserted under "device"; the label and placeholder text around it are
    /// plain keys that take no value.
    /// </summary>
    public static string PosRegisterNameHint(object device) =>
        Table.Format("PosRegisterNameHint", ("device", device));
    public static string PosRegisterNamePlaceholder => Table.Get("PosRegisterNamePlaceholder");
    public static string PosRegisterNameSaved => Table.Get("PosRegisterNameSaved");
    public static string PosRemoteLockTitle => Table.Get("PosRemoteLockTitle");
    public static string PosRemoteLockHint => Table.Get("PosRemoteLockHint");
    /// <summary>
    /// Shows the lock reason through its own template, separate from PosRemoteLockHint, which is
    /// static text with no value.
    /// </summary>
    public static string PosRemoteLockReason(object reason) =>
        Table.Format("PosRemoteLockReason", ("reason", reason));
    /// <summary>
    /// Takes (name, when), while PosRetiredBy below takes (when, name); the placeholder strings are
    /// the same, but callers must follow each method's own parameter order or the values land in
    /// the wrong slots.
    /// </summary>
    public static string PosLockedBy(object name, object when) =>
        Table.Format("PosLockedBy", ("name", name), ("when", when));
    public static string PosRetiredTitle => Table.Get("PosRetiredTitle");
    public static string PosRetiredHint => Table.Get("PosRetiredHint");
    /// <summary>
    /// The parameter order is the reverse of PosLockedBy; each argument is still sent under its own
    /// placeholder string, "when" and "name".
    /// </summary>
    public static string PosRetiredBy(object when, object name) =>
        Table.Format("PosRetiredBy", ("when", when), ("name", name));
    public static string PosUnlockButton => Table.Get("PosUnlockButton");
    public static string PosReturnButton => Table.Get("PosReturnButton");
    public static string PosUnlockError => Table.Get("PosUnlockError");
    public static string PosRegisterPinHint => Table.Get("PosRegisterPinHint");

    // ===== Menu loading =====
    public static string PosTakingMenuFromCache(object time) =>
        Table.Format("PosTakingMenuFromCache", ("time", time));
    /// <summary>
    /// The no-time variant exists next to PosTakingMenuFromCache(time), so a caller without a
    /// timestamp shows this fixed text instead of passing an empty value into the formatted one.
    /// </summary>
    public static string PosTakingMenuFromCacheNoTime => Table.Get("PosTakingMenuFromCacheNoTime");
    public static string PosTakingMenuLoadFailed => Table.Get("PosTakingMenuLoadFailed");
    public static string PosTakingRetry => Table.Get("PosTakingRetry");

    // ===== Draft-first UI (take layer) =====
    public static string PosTakingDraftAppendTitle(object num) =>
        Table.Format("PosTakingDraftAppendTitle", ("num", num));
    /// <summary>
    /// The count goes under "n" into the send-button text; PosTakingSending is a separate plain key
    /// for the state while sending is under way.
    /// </summary>
    public static string PosTakingSendNew(object n) =>
        Table.Format("PosTakingSendNew", ("n", n));
    public static string PosTakingSending => Table.Get("PosTakingSending");

    /// <summary>
    /// The new block heading takes no value, while the sent block heading below takes a value under
    /// "n".
    /// </summary>
    public static string PosTakingDraftNewBlock => Table.Get("PosTakingDraftNewBlock");

    /// <summary>
    /// Uses the "n" placeholder like PosTakingSendNew but a different key, so counts of sent and
    /// unsent items each read their own wording.
    /// </summary>
    public static string PosTakingDraftSentBlock(object n) =>
        Table.Format("PosTakingDraftSentBlock", ("n", n));

    /// <summary>
    /// Last entry of the partial class; like the other formatted members it only forwards its value
    /// under "n" to Table.Format and returns the result without further processing.
    /// </summary>
    public static string PosTakingDraftUnsent(object n) =>
        Table.Format("PosTakingDraftUnsent", ("n", n));
}
