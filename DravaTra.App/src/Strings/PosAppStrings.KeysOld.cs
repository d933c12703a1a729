/*
 * Defines string keys as compile-time constants, reached as PosAppStrings.Keys.Name, with no
 * state, methods or runtime logic. Each value repeats its own identifier, so
 * nameof(Keys.PosNewOrder) and Keys.PosNewOrder both give "PosNewOrder", and a misspelt key
 * becomes a compile error instead of a silent mismatch. Declaration order and the blank lines and
 * headings between groups mean nothing to the compiler; they only aid reading. Because the members
 * are const, C# copies each value into every assembly that references it, so after a value
 * changes, those assemblies must be rebuilt to see the new text.
 */
namespace DravaTra.App.Strings;

/// <summary>
/// Ключи локализованных строк POS-приложения.
/// </summary>
public static partial class PosAppStrings
{
    /// <summary>
    /// Being static, Keys cannot be instantiated or inherited. The compiler rejects two members
    /// with the same identifier, and every value here equals its identifier, so no two keys share
    /// the same text. The compiler does not check for duplicate constant values, so a new key whose
    /// text differs from its name could collide with another key without any warning.
    /// </summary>
    public static class Keys
    {
        /// <summary>
        /// The spaces before the equals sign vary from line to line and have no effect; only the
        /// quoted text is the key. Renaming the identifier while keeping the text leaves every
        /// match on the text working, but it breaks the rule that name and value agree. Changing
        /// the text makes any lookup that stores or compares the old text stop matching.
        /// </summary>
        public const string PosNewOrder  = "PosNewOrder";
        public const string PosAddItems  = "PosAddItems";
        public const string PosCancel    = "PosCancel";
        public const string PosNoTable   = "PosNoTable";
        public const string PosMenuEmpty = "PosMenuEmpty";
        public const string PosStoplist  = "PosStoplist";
        public const string PosHasOptions = "PosHasOptions";
        /// <summary>
        /// "PosTicket" is also the start of "PosTicketEmpty". Only comparison of the whole string
        /// keeps the two apart, and the same overlap appears in many later groups.
        /// </summary>
        public const string PosTicket = "PosTicket";
        public const string PosTicketEmpty = "PosTicketEmpty";
        public const string PosSendToKitchen = "PosSendToKitchen";
        public const string PosTotal = "PosTotal";
        public const string PosAddonsLabel = "PosAddonsLabel";
        public const string PosQuantity = "PosQuantity";
        public const string PosAddToTicket = "PosAddToTicket";
        /// <summary>
        /// "PosPayment" begins "PosPaymentMethod", "PosPaymentCash", "PosPaymentCard" and
        /// "PosPaymentOnline", and "PosTip" below begins "PosTipNone" and "PosTipCustom". Any code
        /// that groups keys by how they start would put the shorter key together with its longer
        /// relatives.
        /// </summary>
        public const string PosPayment            = "PosPayment";
        public const string PosPaymentMethod      = "PosPaymentMethod";
        public const string PosPaymentCash        = "PosPaymentCash";
        public const string PosPaymentCard        = "PosPaymentCard";
        public const string PosPaymentOnline      = "PosPaymentOnline";
        public const string PosTip                = "PosTip";
        public const string PosTipNone            = "PosTipNone";
        public const string PosTipCustom          = "PosTipCustom";
        /// <summary>
        /// PosGrandTotal and PosTotal are separate keys with different text. Neither key's text is
        /// a leading part of the other, so a check on how a key starts cannot mix them up.
        /// </summary>
        public const string PosGrandTotal         = "PosGrandTotal";
        public const string PosMarkAsPaid         = "PosMarkAsPaid";
        public const string PosShiftNoOpenWarning = "PosShiftNoOpenWarning";
        // Выбор смены при нескольких открытых: подсказка и чип «чужой» смены.
        public const string PosShiftChoosePrompt  = "PosShiftChoosePrompt";
        /// <summary>
        /// These two keys come under the heading above, but the heading only groups them for the
        /// reader. Moving them to another spot in the class changes neither their values nor how
        /// code that references them compiles.
        /// </summary>
        public const string PosShiftAutoSelected  = "PosShiftAutoSelected";
        public const string PosShiftCashierLabel  = "PosShiftCashierLabel";
        public const string PosUncategorized      = "PosUncategorized";
        public const string PosErrorNoLocation    = "PosErrorNoLocation";
        public const string PosFlashActionFailed  = "PosFlashActionFailed";
        public const string PosFiscalPrinted      = "PosFiscalPrinted";
        public const string PosFiscalSkipped      = "PosFiscalSkipped";
        public const string PosFiscalFailed       = "PosFiscalFailed";
        public const string PosCharge             = "PosCharge";
        public const string PosSearch             = "PosSearch";
        public const string PosAllCategories      = "PosAllCategories";
        // Представление меню: список vs плитки.
        public const string PosViewLabel          = "PosViewLabel";
        public const string PosViewList           = "PosViewList";
        public const string PosViewTiles          = "PosViewTiles";
        // Режим точки: стол или выдача.
        public const string PosModeLabel          = "PosModeLabel";
        public const string PosModeTable          = "PosModeTable";
        public const string PosModeCounter        = "PosModeCounter";
        /// <summary>
        /// PosFiscalViaLanSuffix comes right after the mode keys without a heading of its own. Its
        /// place in the list has no meaning, and its text only has to match whatever uses it.
        /// </summary>
        public const string PosFiscalViaLanSuffix = "PosFiscalViaLanSuffix";
        // Открытие/закрытие смены из POS.
        public const string PosShiftSection      = "PosShiftSection";
        public const string PosShiftManagement   = "PosShiftManagement";
        public const string PosOpenShift         = "PosOpenShift";
        public const string PosOpenShiftTitle    = "PosOpenShiftTitle";
        public const string PosCloseShift        = "PosCloseShift";
        public const string PosCloseShiftTitle   = "PosCloseShiftTitle";
        public const string PosConfirmClose      = "PosConfirmClose";
        public const string PosOpeningFloat      = "PosOpeningFloat";
        public const string PosOpeningFloatHint  = "PosOpeningFloatHint";
        public const string PosCountedCash       = "PosCountedCash";
        public const string PosCountedCashHint   = "PosCountedCashHint";
        public const string PosExpectedCash      = "PosExpectedCash";
        public const string PosShortage          = "PosShortage";
        public const string PosOverage           = "PosOverage";
        public const string PosExactMatch        = "PosExactMatch";
        public const string PosCashInOut         = "PosCashInOut";
        public const string PosMovementPayIn     = "PosMovementPayIn";
        public const string PosMovementPayOut    = "PosMovementPayOut";
        public const string PosMovementDrop      = "PosMovementDrop";
        public const string PosAmount            = "PosAmount";
        public const string PosReasonOptional    = "PosReasonOptional";
        public const string PosNoteOptional      = "PosNoteOptional";
        public const string PosAddMovement       = "PosAddMovement";
        /// <summary>
        /// PosXReport and PosZReport differ in one character of both name and text. When one
        /// declaration is copied to make the other, both the identifier and the quoted text must be
        /// changed; otherwise two different identifiers end up with the same value.
        /// </summary>
        public const string PosXReport           = "PosXReport";
        public const string PosZReport           = "PosZReport";
        public const string PosShiftHistory      = "PosShiftHistory";
        public const string PosNoClosedShifts    = "PosNoClosedShifts";
        public const string PosSalesCash         = "PosSalesCash";
        public const string PosSalesCard         = "PosSalesCard";
        public const string PosSalesOther        = "PosSalesOther";
        public const string PosGrossSales        = "PosGrossSales";
        public const string PosPayInTotal        = "PosPayInTotal";
        public const string PosPayOutTotal       = "PosPayOutTotal";
        public const string PosDropsTotal        = "PosDropsTotal";
        public const string PosShiftOpenedAt     = "PosShiftOpenedAt";
        public const string PosShiftClosedAt     = "PosShiftClosedAt";
        public const string PosShiftLoadError    = "PosShiftLoadError";
        public const string PosShiftActionError    = "PosShiftActionError";
        public const string PosShiftNoLocation     = "PosShiftNoLocation";
        // Открытие смены: выбор заведения.
        public const string PosShiftChooseLocation = "PosShiftChooseLocation";
        public const string PosShiftLocationLabel  = "PosShiftLocationLabel";
        /// <summary>
        /// These keys go on with the PosShift and Pos prefixes after the location keys and sit
        /// under no heading. Only the quoted text matters to lookups, so the keys can be regrouped
        /// freely.
        /// </summary>
        public const string PosShiftBusyToast     = "PosShiftBusyToast";
        public const string PosLoading           = "PosLoading";
        public const string PosBack              = "PosBack";
        public const string PosShiftOpenChip     = "PosShiftOpenChip";
        public const string PosShiftClosedChip   = "PosShiftClosedChip";
        public const string PosShiftRequired     = "PosShiftRequired";
        /// <summary>
        /// The PosScan keys run on past the heading that follows PosScanMarkingRequired, and
        /// PosScanZeroWeight through PosScanAddedWeighed share the same prefix. A search for the
        /// prefix finds the whole run no matter which heading each key sits under.
        /// </summary>
        public const string PosScanTitle           = "PosScanTitle";
        public const string PosScanCameraPermNeeded = "PosScanCameraPermNeeded";
        public const string PosScanGrantPermission  = "PosScanGrantPermission";
        public const string PosScanHint            = "PosScanHint";
        public const string PosScanNothingYet      = "PosScanNothingYet";
        public const string PosScanDone            = "PosScanDone";
        public const string PosScanAdded           = "PosScanAdded";
        /// <summary>
        /// PosScanAdded is the leading part of PosScanAddedMarked and of PosScanAddedWeighed
        /// further down. A check on how a key starts would treat all three as one.
        /// </summary>
        public const string PosScanAddedMarked     = "PosScanAddedMarked";
        public const string PosScanNotFound        = "PosScanNotFound";
        public const string PosScanUnavailable     = "PosScanUnavailable";
        public const string PosScanAlcoholCurfew   = "PosScanAlcoholCurfew";
        public const string PosScanMarkingRequired   = "PosScanMarkingRequired";
        // Весовой штрихкод.
        public const string PosScanZeroWeight        = "PosScanZeroWeight";
        public const string PosScanUndecodable       = "PosScanUndecodable";
        public const string PosScanTicketClosed      = "PosScanTicketClosed";
        public const string PosScanAddedWeighed      = "PosScanAddedWeighed";
        // История чеков и возвраты.
        public const string PosReceiptsHistory   = "PosReceiptsHistory";
        public const string PosNoReceipts        = "PosNoReceipts";
        public const string PosReceiptNumberLabel = "PosReceiptNumberLabel";
        public const string PosPartiallyRefunded = "PosPartiallyRefunded";
        public const string PosFullyRefunded     = "PosFullyRefunded";
        /// <summary>
        /// "PosRefund" begins most of the refund keys that follow (PosRefundHint, PosRefundFull,
        /// PosRefundDone and more), and "PosExchange" begins its own group. Any code that compares
        /// keys has to use the whole text.
        /// </summary>
        public const string PosRefund            = "PosRefund";
        public const string PosExchange          = "PosExchange";
        public const string PosRefundHint        = "PosRefundHint";
        public const string PosExchangeHint      = "PosExchangeHint";
        public const string PosRefundFull        = "PosRefundFull";
        public const string PosRefundRemaining   = "PosRefundRemaining";
        public const string PosRefundMethod      = "PosRefundMethod";
        public const string PosRefundReasonPlaceholder = "PosRefundReasonPlaceholder";
        public const string PosRefundTotal       = "PosRefundTotal";
        public const string PosRefundForReceipt  = "PosRefundForReceipt";
        public const string PosRefundConfirm     = "PosRefundConfirm";
        public const string PosExchangeProceed   = "PosExchangeProceed";
        public const string PosRefundDone        = "PosRefundDone";
        public const string PosExchangeStartNew  = "PosExchangeStartNew";
        public const string PosRefundNothing     = "PosRefundNothing";
        public const string PosRefundExceeds     = "PosRefundExceeds";
        public const string PosReceiptsLoadError = "PosReceiptsLoadError";
        public const string PosSaveError         = "PosSaveError";
        public const string PosExchangeInProgress = "PosExchangeInProgress";
        // Идентификация кассира и подтверждение привилегированных действий по PIN.
        public const string PosOperatorChipLabel    = "PosOperatorChipLabel";
        /// <summary>
        /// The PosPin keys for switching and for approval are separate constants even where their
        /// text is close. PosPinApproveHintDiscount, PosPinApproveHintVoid and
        /// PosPinApproveHintRefund differ only in their last word, so each has to be spelt out in
        /// full.
        /// </summary>
        public const string PosPinSwitchTitle       = "PosPinSwitchTitle";
        public const string PosPinSwitchHint        = "PosPinSwitchHint";
        public const string PosPinApproveTitle      = "PosPinApproveTitle";
        public const string PosPinApproveHintDiscount = "PosPinApproveHintDiscount";
        public const string PosPinApproveHintVoid     = "PosPinApproveHintVoid";
        public const string PosPinApproveHintRefund   = "PosPinApproveHintRefund";
        public const string PosPinInputPlaceholder  = "PosPinInputPlaceholder";
        public const string PosPinInvalid           = "PosPinInvalid";
        public const string PosPinNoApproveRights  = "PosPinNoApproveRights";
        public const string PosPinSubmit            = "PosPinSubmit";
        public const string PosPinNetworkError      = "PosPinNetworkError";
        public const string PosOperatorReset        = "PosOperatorReset";
        // Зал: схема, брони, вызовы.
        public const string PosHallChipLabel                     = "PosHallChipLabel";
        public const string PosHallPanelTitle                    = "PosHallPanelTitle";
        public const string PosHallTabScheme                     = "PosHallTabScheme";
        public const string PosHallTabReservations                = "PosHallTabReservations";
        public const string PosHallTabCalls                       = "PosHallTabCalls";
        public const string PosHallSchemeEmpty                   = "PosHallSchemeEmpty";
        public const string PosHallSchemeStartOrder              = "PosHallSchemeStartOrder";
        public const string PosHallSchemeLegendFree              = "PosHallSchemeLegendFree";
        public const string PosHallSchemeLegendOccupied          = "PosHallSchemeLegendOccupied";
        public const string PosHallSchemeLegendReserved          = "PosHallSchemeLegendReserved";
        public const string PosHallSchemeLegendCall              = "PosHallSchemeLegendCall";
        public const string PosHallSchemeLegendReady             = "PosHallSchemeLegendReady";
        /// <summary>
        /// The PosHallRsv keys carry the whole prefix in their text, so the reservation keys (Rsv)
        /// and the call keys (PosHallCall) differ from the first character after "PosHall".
        /// </summary>
        public const string PosHallRsvNew                        = "PosHallRsvNew";
        public const string PosHallRsvShowPast                   = "PosHallRsvShowPast";
        public const string PosHallRsvEmpty                      = "PosHallRsvEmpty";
        public const string PosHallRsvToday                      = "PosHallRsvToday";
        public const string PosHallRsvGuests                     = "PosHallRsvGuests";
        public const string PosHallRsvSourceAdmin                 = "PosHallRsvSourceAdmin";
        public const string PosHallRsvSourceGuest                 = "PosHallRsvSourceGuest";
        public const string PosHallRsvTable                       = "PosHallRsvTable";
        public const string PosHallRsvAnyTable                   = "PosHallRsvAnyTable";
        /// <summary>
        /// The status keys (Pending, Confirmed, Seated, Completed, Cancelled, NoShow) and the
        /// action keys after them (Confirm, Seat, Complete, NoShow, Cancel) are not a one-to-one
        /// set. There is no action key matching Pending, so code that builds one key from the other
        /// by editing text would yield a key that is not declared here.
        /// </summary>
        public const string PosHallRsvStatusPending              = "PosHallRsvStatusPending";
        public const string PosHallRsvStatusConfirmed            = "PosHallRsvStatusConfirmed";
        public const string PosHallRsvStatusSeated               = "PosHallRsvStatusSeated";
        public const string PosHallRsvStatusCompleted            = "PosHallRsvStatusCompleted";
        public const string PosHallRsvStatusCancelled            = "PosHallRsvStatusCancelled";
        public const string PosHallRsvStatusNoShow               = "PosHallRsvStatusNoShow";
        public const string PosHallRsvActionConfirm              = "PosHallRsvActionConfirm";
        public const string PosHallRsvActionSeat                 = "PosHallRsvActionSeat";
        public const string PosHallRsvActionComplete             = "PosHallRsvActionComplete";
        public const string PosHallRsvActionNoShow               = "PosHallRsvActionNoShow";
        public const string PosHallRsvActionCancel               = "PosHallRsvActionCancel";
        public const string PosHallRsvOpenTicket                = "PosHallRsvOpenTicket";
        public const string PosHallRsvOverlapWarning             = "PosHallRsvOverlapWarning";
        public const string PosHallRsvCreated                     = "PosHallRsvCreated";
        public const string PosHallRsvCreateError                 = "PosHallRsvCreateError";
        public const string PosHallRsvDate                       = "PosHallRsvDate";
        public const string PosHallRsvTime                       = "PosHallRsvTime";
        public const string PosHallRsvDuration                    = "PosHallRsvDuration";
        public const string PosHallRsvMinutes                     = "PosHallRsvMinutes";
        public const string PosHallRsvPartySize                  = "PosHallRsvPartySize";
        public const string PosHallRsvGuestName                  = "PosHallRsvGuestName";
        public const string PosHallRsvGuestNameRequired           = "PosHallRsvGuestNameRequired";
        public const string PosHallRsvPhone                       = "PosHallRsvPhone";
        public const string PosHallRsvComment                     = "PosHallRsvComment";
        public const string PosHallRsvSubmit                      = "PosHallRsvSubmit";
        public const string PosHallCallEmpty                      = "PosHallCallEmpty";
        public const string PosHallCallAcknowledge               = "PosHallCallAcknowledge";
        public const string PosHallCallJustNow                    = "PosHallCallJustNow";
        public const string PosHallCallMinAgo                     = "PosHallCallMinAgo";
        public const string PosHallCallTableFallback             = "PosHallCallTableFallback";
        public const string PosHallLoadError                     = "PosHallLoadError";
        // Сценарии оплаты наличными.
        public const string PosCashDiscount       = "PosCashDiscount";
        public const string PosCashPrice          = "PosCashPrice";
        // Причины корректировок.
        public const string PosReasonCashierError  = "PosReasonCashierError";
        public const string PosReasonGuestDecline  = "PosReasonGuestDecline";
        public const string PosReasonDishDefect    = "PosReasonDishDefect";
        public const string PosReasonLongWait      = "PosReasonLongWait";
        public const string PosReasonTestTraining  = "PosReasonTestTraining";
        // Онлайн-заказы и их выдача.
        public const string PosOnlineOrders              = "PosOnlineOrders";
        public const string PosOnlineSearchHint         = "PosOnlineSearchHint";
        public const string PosOnlineFilterHandoff      = "PosOnlineFilterHandoff";
        public const string PosOnlineFilterAll          = "PosOnlineFilterAll";
        public const string PosOnlineNoResults          = "PosOnlineNoResults";
        public const string PosOnlineRefreshFailed      = "PosOnlineRefreshFailed";
        public const string PosOnlineRetry              = "PosOnlineRetry";
        public const string PosHandOver                 = "PosHandOver";
        public const string PosHandedOverBadge          = "PosHandedOverBadge";
        public const string PosHandedOverToast          = "PosHandedOverToast";
        public const string PosHandOverLoadedPay        = "PosHandOverLoadedPay";
        // Статус оплаты.
        public const string PosPaidBadge                = "PosPaidBadge";
        public const string PosUnpaidBadge              = "PosUnpaidBadge";
        public const string PosRefundedBadge            = "PosRefundedBadge";
        /// <summary>
        /// PosRefundOrderPrepFailed sits under the payment-status heading but starts with
        /// "PosRefund", like the refund keys above. Only its text ties it to either group.
        /// </summary>
        public const string PosRefundOrderPrepFailed    = "PosRefundOrderPrepFailed";
        // Офлайн-режим.
        public const string PosOfflineBadge             = "PosOfflineBadge";
        public const string PosOfflineQueued            = "PosOfflineQueued";
        // Слабый канал связи.
        public const string PosWeakWifiBadge            = "PosWeakWifiBadge";
        public const string PosWeakWifiHint             = "PosWeakWifiHint";
        /// <summary>
        /// PosOfflineOrderQueued and PosOfflineQuarantined come under the weak-link heading, yet
        /// their text starts with "PosOffline", like PosOfflineBadge and PosOfflineQueued just
        /// above. PosOfflineQueued is also the leading part of neither of them, because
        /// "PosOfflineOrderQueued" puts "Order" in the middle.
        /// </summary>
        public const string PosOfflineOrderQueued       = "PosOfflineOrderQueued";
        public const string PosOfflineQuarantined       = "PosOfflineQuarantined";
        // Фискализация офлайн без локального моста.
        public const string PosFiscalOfflineNoBridge    = "PosFiscalOfflineNoBridge";
        /// <summary>
        /// PosFiscalServiceLine and the PosCategory keys after it have no heading.
        /// PosCategoryNavBack, PosCategoryNavAll, PosCategoryNavLabel, PosCategoryNavStrip and
        /// PosCategoryNavDrill share "PosCategoryNav", while PosCategoryItemCount and
        /// PosCategorySubCount stand outside that prefix.
        /// </summary>
        public const string PosFiscalServiceLine  = "PosFiscalServiceLine";
        public const string PosCategoryNavBack    = "PosCategoryNavBack";
        public const string PosCategoryNavAll     = "PosCategoryNavAll";
        public const string PosCategoryItemCount  = "PosCategoryItemCount";
        public const string PosCategorySubCount   = "PosCategorySubCount";
        public const string PosCategoryNavLabel   = "PosCategoryNavLabel";
        public const string PosCategoryNavStrip   = "PosCategoryNavStrip";
        public const string PosCategoryNavDrill   = "PosCategoryNavDrill";
        /// <summary>
        /// The PosPay keys start with "PosPay" but not with "PosPayment", so a filter on
        /// "PosPayment" leaves them out. The three PosPayCanon keys differ only in their last word.
        /// </summary>
        public const string PosPaySending              = "PosPaySending";
        public const string PosPaidSummary             = "PosPaidSummary";
        public const string PosPayFailedTitle          = "PosPayFailedTitle";
        public const string PosPayRetry                = "PosPayRetry";
        public const string PosPayClose                = "PosPayClose";
        public const string PosPayToTables             = "PosPayToTables";
        public const string PosPayCanonPending         = "PosPayCanonPending";
        public const string PosPayCanonConfirmed       = "PosPayCanonConfirmed";
        public const string PosPayCanonUnconfirmed     = "PosPayCanonUnconfirmed";
        public const string PosPayReceiptNotRecorded   = "PosPayReceiptNotRecorded";
        public const string PosPayNoDetailsNoReceipt   = "PosPayNoDetailsNoReceipt";
        // Название кассы.
        public const string PosRegisterNameLabel        = "PosRegisterNameLabel";
        public const string PosRegisterNameHint         = "PosRegisterNameHint";
        public const string PosRegisterNamePlaceholder  = "PosRegisterNamePlaceholder";
        public const string PosRegisterNameSaved        = "PosRegisterNameSaved";
        // Дистанционная блокировка кассы.
        public const string PosRemoteLockTitle          = "PosRemoteLockTitle";
        public const string PosRemoteLockHint           = "PosRemoteLockHint";
        public const string PosRemoteLockReason         = "PosRemoteLockReason";
        public const string PosLockedBy                 = "PosLockedBy";
        public const string PosRetiredTitle             = "PosRetiredTitle";
        public const string PosRetiredHint              = "PosRetiredHint";
        public const string PosRetiredBy                = "PosRetiredBy";
        public const string PosUnlockButton             = "PosUnlockButton";
        public const string PosReturnButton             = "PosReturnButton";
        public const string PosUnlockError              = "PosUnlockError";
        public const string PosRegisterPinHint          = "PosRegisterPinHint";
        // Экран приёма заказа: состояния, черновик, строки, гости.
        public const string PosTakingMenuFromCache         = "PosTakingMenuFromCache";
        public const string PosTakingMenuFromCacheNoTime   = "PosTakingMenuFromCacheNoTime";
        public const string PosTakingMenuLoadFailed        = "PosTakingMenuLoadFailed";
        public const string PosTakingRetry                 = "PosTakingRetry";
        public const string PosTakingDraftAppendTitle       = "PosTakingDraftAppendTitle";
        public const string PosTakingSendNew                = "PosTakingSendNew";
        public const string PosTakingSending                = "PosTakingSending";
        public const string PosTakingDraftNewBlock          = "PosTakingDraftNewBlock";
        public const string PosTakingDraftSentBlock         = "PosTakingDraftSentBlock";
        public const string PosTakingDraftUnsent            = "PosTakingDraftUnsent";
        /// <summary>
        /// The five PosTakingLineStatus keys end in New, Preparing, Ready, Served and Cancelled.
        /// These words are not the same as the PosHallRsvStatus words above, so the two sets cannot
        /// be swapped by changing only the prefix.
        /// </summary>
        public const string PosTakingLineStatusNew          = "PosTakingLineStatusNew";
        public const string PosTakingLineStatusPreparing    = "PosTakingLineStatusPreparing";
        public const string PosTakingLineStatusReady        = "PosTakingLineStatusReady";
        public const string PosTakingLineStatusServed       = "PosTakingLineStatusServed";
        public const string PosTakingLineStatusCancelled    = "PosTakingLineStatusCancelled";
        public const string PosTakingDraftDeleteAction      = "PosTakingDraftDeleteAction";
        public const string PosTakingDraftDeleteConfirmTitle = "PosTakingDraftDeleteConfirmTitle";
        public const string PosTakingDraftDeleteConfirmText  = "PosTakingDraftDeleteConfirmText";
        public const string PosTakingLineRemoved            = "PosTakingLineRemoved";
        public const string PosTakingUndo                   = "PosTakingUndo";
        public const string PosTakingLineNoteTitle          = "PosTakingLineNoteTitle";
        public const string PosTakingLineNoteAdd            = "PosTakingLineNoteAdd";
        public const string PosTakingLineNoteHint           = "PosTakingLineNoteHint";
        public const string PosTakingLineNoteApply          = "PosTakingLineNoteApply";
        public const string PosTakingLineNoteClear          = "PosTakingLineNoteClear";
        public const string PosTakingOrderNotesLabel        = "PosTakingOrderNotesLabel";
        /// <summary>
        /// Each preset is its own constant. Adding a preset means adding a new key here with
        /// matching text, and the compiler checks nothing beyond the identifier being unique.
        /// </summary>
        public const string PosTakingNotePresetNoOnion      = "PosTakingNotePresetNoOnion";
        public const string PosTakingNotePresetNoGarlic     = "PosTakingNotePresetNoGarlic";
        public const string PosTakingNotePresetSpicier      = "PosTakingNotePresetSpicier";
        public const string PosTakingNotePresetNotSpicy     = "PosTakingNotePresetNotSpicy";
        public const string PosTakingNotePresetSauceAside   = "PosTakingNotePresetSauceAside";
        public const string PosTakingNotePresetTakeaway     = "PosTakingNotePresetTakeaway";
        public const string PosTakingGuestsLabel            = "PosTakingGuestsLabel";
        public const string PosTakingGuestsFewer            = "PosTakingGuestsFewer";
        public const string PosTakingGuestsMore             = "PosTakingGuestsMore";
        public const string PosTakingGuestAll               = "PosTakingGuestAll";
        public const string PosTakingGuestChip              = "PosTakingGuestChip";
        public const string PosTakingGuestNone              = "PosTakingGuestNone";
        public const string PosTakingCourseLabel            = "PosTakingCourseLabel";
        public const string PosTakingCourseHeld             = "PosTakingCourseHeld";
        public const string PosTakingDishInfo               = "PosTakingDishInfo";
        public const string PosTakingDishAdd                = "PosTakingDishAdd";
        public const string PosTakingDishAllergens          = "PosTakingDishAllergens";
        public const string PosTakingDishNutrition          = "PosTakingDishNutrition";
        public const string PosTakingDishKcal               = "PosTakingDishKcal";
        public const string PosTakingDishProteins           = "PosTakingDishProteins";
        public const string PosTakingDishFats               = "PosTakingDishFats";
        public const string PosTakingDishCarbs              = "PosTakingDishCarbs";
        public const string PosTakingDishCookingTime        = "PosTakingDishCookingTime";
        public const string PosTakingDishSpecs              = "PosTakingDishSpecs";
        public const string PosTakingDishIncludes           = "PosTakingDishIncludes";
        /// <summary>
        /// The four refusal keys end in "Refused" and sit under no heading.
        /// PosTakingEgaisSaleRefused and PosTakingMarkingSaleRefused share the "SaleRefused"
        /// ending, so a check on the ending would also catch PosTakingBillMergedRefused and
        /// PosTakingAlcoholRemoteRefused.
        /// </summary>
        public const string PosTakingEgaisSaleRefused      = "PosTakingEgaisSaleRefused";
        public const string PosTakingBillMergedRefused     = "PosTakingBillMergedRefused";
        public const string PosTakingMarkingSaleRefused    = "PosTakingMarkingSaleRefused";
        public const string PosTakingAlcoholRemoteRefused  = "PosTakingAlcoholRemoteRefused";
        // Приём наличных: калькулятор сдачи.
        public const string CashTenderReceived     = "CashTenderReceived";
        public const string CashTenderReceivedHint = "CashTenderReceivedHint";
        public const string CashTenderExact        = "CashTenderExact";
        public const string CashTenderChange       = "CashTenderChange";
        public const string CashTenderNotEnough    = "CashTenderNotEnough";
        /// <summary>
        /// CashShiftTips stands under the cash-tender heading, but its text begins with
        /// "CashShift", like the z-report keys that follow. Only its prefix links it to them.
        /// </summary>
        public const string CashShiftTips = "CashShiftTips";
        // Детализация z-отчёта.
        public const string CashShiftAddOnTax      = "CashShiftAddOnTax";
        public const string CashShiftNetSales      = "CashShiftNetSales";
        public const string CashShiftServiceCharge = "CashShiftServiceCharge";
        public const string CashShiftCompanionFees = "CashShiftCompanionFees";
        public const string CashShiftSupplierPayout = "CashShiftSupplierPayout";
        public const string CashShiftSupplier = "CashShiftSupplier";
        public const string CashShiftSupplierDoc = "CashShiftSupplierDoc";
        /// <summary>
        /// The CashShiftHistoryPeriod keys share the "CashShiftHistoryPeriod" prefix, and
        /// CashShiftHistoryPeriod itself is the leading part of all six period variants, from
        /// Recent to Month.
        /// </summary>
        public const string CashShiftHistoryCashier     = "CashShiftHistoryCashier";
        public const string CashShiftHistoryAllCashiers = "CashShiftHistoryAllCashiers";
        public const string CashShiftHistoryPeriod      = "CashShiftHistoryPeriod";
        public const string CashShiftHistoryPeriodRecent    = "CashShiftHistoryPeriodRecent";
        public const string CashShiftHistoryPeriodToday     = "CashShiftHistoryPeriodToday";
        public const string CashShiftHistoryPeriodYesterday = "CashShiftHistoryPeriodYesterday";
        public const string CashShiftHistoryPeriodWeek      = "CashShiftHistoryPeriodWeek";
        public const string CashShiftHistoryPeriodLastWeek  = "CashShiftHistoryPeriodLastWeek";
        public const string CashShiftHistoryPeriodMonth     = "CashShiftHistoryPeriodMonth";
        public const string CashShiftHistoryNoMatches  = "CashShiftHistoryNoMatches";
        public const string CashShiftHistoryReset      = "CashShiftHistoryReset";
        public const string CashShiftHistoryCount      = "CashShiftHistoryCount";
        /// <summary>
        /// "CashShiftCategory" begins "CashShiftCategoryRequired", while the category values use
        /// the shorter "CashShiftCat" prefix, so a search for "CashShiftCategory" does not find
        /// CashShiftCatBankDeposit and the other values.
        /// </summary>
        public const string CashShiftCategory            = "CashShiftCategory";
        public const string CashShiftCategoryRequired    = "CashShiftCategoryRequired";
        public const string CashShiftCommentRequired     = "CashShiftCommentRequired";
        public const string CashShiftCatBankDeposit      = "CashShiftCatBankDeposit";
        public const string CashShiftCatOwnerDraw        = "CashShiftCatOwnerDraw";
        public const string CashShiftCatOwnerContribution = "CashShiftCatOwnerContribution";
        public const string CashShiftCatChange           = "CashShiftCatChange";
        public const string CashShiftCatGuestRefund      = "CashShiftCatGuestRefund";
        public const string CashShiftCatReceiptRefund    = "CashShiftCatReceiptRefund";
        public const string CashShiftCatOther            = "CashShiftCatOther";
        public const string CashShiftDepositDoc          = "CashShiftDepositDoc";
        public const string CashShiftSupplierHint        = "CashShiftSupplierHint";
        public const string CashShiftSupplierLinked      = "CashShiftSupplierLinked";
        public const string CashShiftSupplierUnlink      = "CashShiftSupplierUnlink";
        /// <summary>
        /// The CashShiftPayable and CashShiftSlip keys each share a prefix, and CashShiftPrintSlip,
        /// CashShiftPrintReport, CashShiftPrintedOk and CashShiftPrintQueued share
        /// "CashShiftPrint". CashShiftPrintedOk starts with "CashShiftPrint" as well, so a filter
        /// on that text catches it too.
        /// </summary>
        public const string CashShiftPrintSlip           = "CashShiftPrintSlip";
        public const string CashShiftPayablePosted       = "CashShiftPayablePosted";
        public const string CashShiftPayableNoRights     = "CashShiftPayableNoRights";
        public const string CashShiftPayableNotSupplier  = "CashShiftPayableNotSupplier";
        public const string CashShiftPayableOffline      = "CashShiftPayableOffline";
        public const string CashShiftPayableFailed       = "CashShiftPayableFailed";
        public const string CashShiftPayableNote         = "CashShiftPayableNote";
        public const string CashShiftSlipTitle           = "CashShiftSlipTitle";
        public const string CashShiftSlipType            = "CashShiftSlipType";
        public const string CashShiftSlipCounterparty    = "CashShiftSlipCounterparty";
        public const string CashShiftSlipDocNumber       = "CashShiftSlipDocNumber";
        public const string CashShiftSlipComment         = "CashShiftSlipComment";
        public const string CashShiftSlipSignGave        = "CashShiftSlipSignGave";
        public const string CashShiftSlipSignGot         = "CashShiftSlipSignGot";
        public const string CashShiftPrintReport      = "CashShiftPrintReport";
        public const string CashShiftPrintedOk        = "CashShiftPrintedOk";
        public const string CashShiftPrintQueued      = "CashShiftPrintQueued";
        // Оплата сертификатом.
        public const string StoredValueGcPayMethod        = "StoredValueGcPayMethod";
        public const string StoredValueGcCodePlaceholder  = "StoredValueGcCodePlaceholder";
        public const string StoredValueGcLookupBtn        = "StoredValueGcLookupBtn";
        public const string StoredValueGcCardLabel        = "StoredValueGcCardLabel";
        public const string StoredValueGcBalanceLabel     = "StoredValueGcBalanceLabel";
        public const string StoredValueGcExpiresLabel     = "StoredValueGcExpiresLabel";
        public const string StoredValueGcAmountLabel      = "StoredValueGcAmountLabel";
        public const string StoredValueGcConfirm          = "StoredValueGcConfirm";
        /// <summary>
        /// The alignment here differs from the lines around it, and the same holds for the spacing
        /// before the equals sign in StoredValueGcCouponAmount below. Neither has any effect on the
        /// values.
        /// </summary>
        public const string StoredValueGcTicketLabel      = "StoredValueGcTicketLabel";
        public const string StoredValueGcApplied          = "StoredValueGcApplied";
        public const string StoredValueGcRemaining        = "StoredValueGcRemaining";
        public const string StoredValueGcNothingDue       = "StoredValueGcNothingDue";
        public const string StoredValueGcErrNotFound      = "StoredValueGcErrNotFound";
        public const string StoredValueGcErrDisabled      = "StoredValueGcErrDisabled";
        public const string StoredValueGcErrExpired       = "StoredValueGcErrExpired";
        public const string StoredValueGcErrEmpty         = "StoredValueGcErrEmpty";
        public const string StoredValueGcErrCurrency      = "StoredValueGcErrCurrency";
        public const string StoredValueGcErrGeneric       = "StoredValueGcErrGeneric";
        // Оплата в долг.
        public const string StoredValueDebtPayMethod              = "StoredValueDebtPayMethod";
        public const string StoredValueDebtTitle                  = "StoredValueDebtTitle";
        public const string StoredValueDebtSearchPlaceholder      = "StoredValueDebtSearchPlaceholder";
        public const string StoredValueDebtNoMatches              = "StoredValueDebtNoMatches";
        public const string StoredValueDebtNoName                 = "StoredValueDebtNoName";
        public const string StoredValueDebtNewGuest               = "StoredValueDebtNewGuest";
        public const string StoredValueDebtPhonePlaceholder       = "StoredValueDebtPhonePlaceholder";
        public const string StoredValueDebtNamePlaceholder        = "StoredValueDebtNamePlaceholder";
        public const string StoredValueDebtCreateGuest            = "StoredValueDebtCreateGuest";
        public const string StoredValueDebtPhoneInvalid           = "StoredValueDebtPhoneInvalid";
        public const string StoredValueDebtChangeGuest            = "StoredValueDebtChangeGuest";
        public const string StoredValueDebtBalanceLabel           = "StoredValueDebtBalanceLabel";
        public const string StoredValueDebtLimitLabel             = "StoredValueDebtLimitLabel";
        public const string StoredValueDebtAmountLabel            = "StoredValueDebtAmountLabel";
        public const string StoredValueDebtLimitExceeded          = "StoredValueDebtLimitExceeded";
        public const string StoredValueDebtLimitExceededSelf      = "StoredValueDebtLimitExceededSelf";
        public const string StoredValueDebtHint                  = "StoredValueDebtHint";
        public const string StoredValueDebtConfirm               = "StoredValueDebtConfirm";
        public const string StoredValueDebtApplied              = "StoredValueDebtApplied";
        public const string StoredValueDebtError                = "StoredValueDebtError";
        public const string StoredValueDebtNothingDue           = "StoredValueDebtNothingDue";
        /// <summary>
        /// StoredValuePinApproveHintDebt follows the naming of PosPinApproveHintDiscount,
        /// PosPinApproveHintVoid and PosPinApproveHintRefund but starts with "StoredValue". A
        /// search for "PosPinApproveHint" does not find it.
        /// </summary>
        public const string StoredValuePinApproveHintDebt       = "StoredValuePinApproveHintDebt";
        // Погашение долга.
        public const string StoredValueDebtRepayAction          = "StoredValueDebtRepayAction";
        public const string StoredValueDebtRepayTitle           = "StoredValueDebtRepayTitle";
        public const string StoredValueDebtNoDebtors            = "StoredValueDebtNoDebtors";
        public const string StoredValueDebtRepayAmountLabel     = "StoredValueDebtRepayAmountLabel";
        public const string StoredValueDebtRepayAmountRequired  = "StoredValueDebtRepayAmountRequired";
        public const string StoredValueDebtRepayTooMuch         = "StoredValueDebtRepayTooMuch";
        public const string StoredValueDebtRepayConfirm         = "StoredValueDebtRepayConfirm";
        public const string StoredValueDebtRepayDone            = "StoredValueDebtRepayDone";
        public const string StoredValueDebtRepayReceiptLine     = "StoredValueDebtRepayReceiptLine";
        // Продажа сертификата.
        public const string StoredValueGcSellAction             = "StoredValueGcSellAction";
        public const string StoredValueGcSellTitle              = "StoredValueGcSellTitle";
        public const string StoredValueGcSaleAmountLabel        = "StoredValueGcSaleAmountLabel";
        public const string StoredValueGcSaleAmountRequired     = "StoredValueGcSaleAmountRequired";
        public const string StoredValueGcSaleEmailLabel         = "StoredValueGcSaleEmailLabel";
        public const string StoredValueGcSaleEmailHint          = "StoredValueGcSaleEmailHint";
        public const string StoredValueGcSaleLiabilityHint      = "StoredValueGcSaleLiabilityHint";
        public const string StoredValueGcSaleConfirm            = "StoredValueGcSaleConfirm";
        public const string StoredValueGcSaleIssued             = "StoredValueGcSaleIssued";
        public const string StoredValueGcSaleIssuedEmailed      = "StoredValueGcSaleIssuedEmailed";
        public const string StoredValueGcSaleError              = "StoredValueGcSaleError";
        public const string StoredValueGcSaleDone               = "StoredValueGcSaleDone";
        public const string StoredValueGcSaleReceiptLine        = "StoredValueGcSaleReceiptLine";
        public const string StoredValueGcCodeOnceWarning        = "StoredValueGcCodeOnceWarning";
        public const string StoredValueGcCouponCode             = "StoredValueGcCouponCode";
        public const string StoredValueGcCouponAmount=  "StoredValueGcCouponAmount";
        // Корпоративный счёт.
        public const string StoredValueCorpPayMethod              = "StoredValueCorpPayMethod";
        public const string StoredValueCorpCodePlaceholder        = "StoredValueCorpCodePlaceholder";
        public const string StoredValueCorpLookupBtn              = "StoredValueCorpLookupBtn";
        public const string StoredValueCorpEmployeeLabel          = "StoredValueCorpEmployeeLabel";
        public const string StoredValueCorpCompanyLabel           = "StoredValueCorpCompanyLabel";
        public const string StoredValueCorpBalanceLabel           = "StoredValueCorpBalanceLabel";
        public const string StoredValueCorpSpendableToday         = "StoredValueCorpSpendableToday";
        public const string StoredValueCorpAmountLabel           = "StoredValueCorpAmountLabel";
        public const string StoredValueCorpConfirm               = "StoredValueCorpConfirm";
        public const string StoredValueCorpTicketLabel           = "StoredValueCorpTicketLabel";
        public const string StoredValueCorpAlreadyApplied        = "StoredValueCorpAlreadyApplied";
        public const string StoredValueCorpNothingDue            = "StoredValueCorpNothingDue";
        public const string StoredValueCorpErrNotFound           = "StoredValueCorpErrNotFound";
        public const string StoredValueCorpErrInactive           = "StoredValueCorpErrInactive";
        public const string StoredValueCorpErrInsufficient       = "StoredValueCorpErrInsufficient";
        public const string StoredValueCorpErrOverAllowance      = "StoredValueCorpErrOverAllowance";
        public const string StoredValueCorpErrOverCreditLimit    = "StoredValueCorpErrOverCreditLimit";
        public const string StoredValueCorpErrGeneric            = "StoredValueCorpErrGeneric";
        /// <summary>
        /// StoredValueShiftRequired and PosShiftRequired are two separate keys whose text ends the
        /// same way. Code that picks one of them by the ending alone cannot tell them apart.
        /// </summary>
        public const string StoredValueShiftRequired             = "StoredValueShiftRequired";
        public const string StoredValueOrderLoading              = "StoredValueOrderLoading";
        // Синхронизация.
        public const string SyncPaymentUncertain     = "SyncPaymentUncertain";
        public const string SyncJournalWriteFailed   = "SyncJournalWriteFailed";
        public const string SyncCheckingPayment     = "SyncCheckingPayment";
        public const string SyncFailed              = "SyncFailed";
        public const string SyncAcknowledge         = "SyncAcknowledge";
        public const string SyncDiscard             = "SyncDiscard";
        public const string SyncDiscardConfirm      = "SyncDiscardConfirm";
        public const string SyncKeep                = "SyncKeep";
        public const string SyncEditPending         = "SyncEditPending";
        public const string SyncCopyFrom            = "SyncCopyFrom";
        public const string SyncLoadFailed          = "SyncLoadFailed";
        public const string SyncShiftPendingSync    = "SyncShiftPendingSync";
        public const string SyncShiftCloseOffline   = "SyncShiftCloseOffline";
        public const string SyncShiftClosedPendingZ = "SyncShiftClosedPendingZ";
        // Диагностика очереди синхронизации.
        public const string SyncHealthQueue         = "SyncHealthQueue";
        public const string SyncHealthMoney         = "SyncHealthMoney";
        public const string SyncHealthMoneyUnknown  = "SyncHealthMoneyUnknown";
        public const string SyncHealthUncertain     = "SyncHealthUncertain";
        public const string SyncHealthBridge        = "SyncHealthBridge";
        public const string SyncHealthWindow        = "SyncHealthWindow";
        public const string SyncHealthWindowUnknown = "SyncHealthWindowUnknown";
        public const string SyncHealthWindowClosed  = "SyncHealthWindowClosed";
        public const string SyncHealthRenew         = "SyncHealthRenew";
        public const string SyncHealthStorageLow    = "SyncHealthStorageLow";
        public const string SyncHealthIncomplete    = "SyncHealthIncomplete";
        public const string SyncHealthLastCloud      = "SyncHealthLastCloud";
        public const string SyncHealthLastCloudUnknown = "SyncHealthLastCloudUnknown";
        // Возврат на склад при возврате.
        public const string RefundRestockLabel = "RefundRestockLabel";
        public const string RefundRestockHint  = "RefundRestockHint";
        // Счёт до оплаты (предчек) и действия с ним.
        public const string BillBillAction              = "BillBillAction";
        public const string BillTransferAction          = "BillTransferAction";
        public const string BillPrecheckPrintedAt       = "BillPrecheckPrintedAt";
        public const string BillBillTitle               = "BillBillTitle";
        public const string BillOrderLabel              = "BillOrderLabel";
        public const string BillTableLabel              = "BillTableLabel";
        public const string BillWaiterLabel             = "BillWaiterLabel";
        public const string BillSubtotal                = "BillSubtotal";
        public const string BillDiscount                = "BillDiscount";
        public const string BillServiceFee              = "BillServiceFee";
        public const string BillDeliveryFee             = "BillDeliveryFee";
        public const string BillPackagingFee            = "BillPackagingFee";
        public const string BillTip                     = "BillTip";
        public const string BillTotal                   = "BillTotal";
        public const string BillPaid                    = "BillPaid";
        public const string BillRemaining               = "BillRemaining";
        public const string BillPaidProgress            = "BillPaidProgress";
        public const string BillFullyPaid               = "BillFullyPaid";
        public const string BillEmptyBill               = "BillEmptyBill";
        public const string BillLoading                 = "BillLoading";
        public const string BillLoadFailed              = "BillLoadFailed";
        public const string BillClose                   = "BillClose";
        public const string BillPayAction               = "BillPayAction";
        public const string BillPrintAction             = "BillPrintAction";
        public const string BillPrinting                = "BillPrinting";
        public const string BillPrintedOk               = "BillPrintedOk";
        public const string BillPrintedOnRegister       = "BillPrintedOnRegister";
        public const string BillPrintQueued             = "BillPrintQueued";
        public const string BillPrintFailed             = "BillPrintFailed";
        public const string BillRetry                   = "BillRetry";
        public const string BillReasonNoPrinter         = "BillReasonNoPrinter";
        public const string BillReasonNoBridge          = "BillReasonNoBridge";
        public const string BillReasonRegisterNoText    = "BillReasonRegisterNoText";
        public const string BillReasonOffline           = "BillReasonOffline";
        public const string BillPrecheckMarkFailed      = "BillPrecheckMarkFailed";
        // Бумажный счёт.
        public const string BillPaperTitle              = "BillPaperTitle";
        public const string BillPaperDate               = "BillPaperDate";
        public const string BillPaperNotFiscal          = "BillPaperNotFiscal";
        public const string BillPrintLangAction         = "BillPrintLangAction";
        public const string BillPrintLangTitle          = "BillPrintLangTitle";
        public const string BillPrintLangBoth           = "BillPrintLangBoth";
        // QR счёта для гостя.
        public const string BillQrAction                = "BillQrAction";
        public const string BillQrTitle                 = "BillQrTitle";
        public const string BillQrHint                  = "BillQrHint";
        public const string BillQrProviderUnknown       = "BillQrProviderUnknown";
        public const string BillQrProviderOff           = "BillQrProviderOff";
        public const string BillQrNoTable               = "BillQrNoTable";
        // Расхождения суммы для гостя и суммы к оплате.
        public const string BillGuestAmountMayDiffer    = "BillGuestAmountMayDiffer";
        public const string BillGuestDiffTax            = "BillGuestDiffTax";
        public const string BillGuestDiffManualDiscount = "BillGuestDiffManualDiscount";
        public const string BillGuestDiffCoupon         = "BillGuestDiffCoupon";
        public const string BillGuestDiffDelivery       = "BillGuestDiffDelivery";
        /// <summary>
        /// The BillTransfer keys stand under the guest-amount heading. They share their prefix with
        /// BillTransferAction, declared near the start of the Bill group, and that prefix alone
        /// links them.
        /// </summary>
        public const string BillTransferTitle           = "BillTransferTitle";
        public const string BillTransferFrom            = "BillTransferFrom";
        public const string BillTransferFree            = "BillTransferFree";
        public const string BillTransferBusy            = "BillTransferBusy";
        public const string BillTransferBusyHint        = "BillTransferBusyHint";
        public const string BillTransferNone            = "BillTransferNone";
        public const string BillTransferConfirm         = "BillTransferConfirm";
        public const string BillTransferConfirmAction   = "BillTransferConfirmAction";
        public const string BillCancel                  = "BillCancel";
        public const string BillTransferDone            = "BillTransferDone";
        public const string BillTransferUnconfirmed     = "BillTransferUnconfirmed";
        // Отказы переноса счёта.
        public const string BillBlockTerminal           = "BillBlockTerminal";
        public const string BillBlockPaid               = "BillBlockPaid";
        public const string BillBlockAggregator         = "BillBlockAggregator";
        public const string BillBlockNoTable            = "BillBlockNoTable";
        public const string BillBlockSameTable          = "BillBlockSameTable";
        public const string BillBlockOtherLocation      = "BillBlockOtherLocation";
        // Ожидание оплаты картой.
        public const string CardChargeTitle              = "CardChargeTitle";
        public const string CardChargeViaTerminal        = "CardChargeViaTerminal";
        public const string CardChargeCharging           = "CardChargeCharging";
        public const string CardChargeChargingHint       = "CardChargeChargingHint";
        public const string CardChargeReconciling        = "CardChargeReconciling";
        public const string CardChargeDeclined           = "CardChargeDeclined";
        public const string CardChargeUnavailable        = "CardChargeUnavailable";
        public const string CardChargeReasonPrefix       = "CardChargeReasonPrefix";
        public const string CardChargeRetry              = "CardChargeRetry";
        public const string CardChargeOtherMethod        = "CardChargeOtherMethod";
        public const string CardChargeUnknownTitle       = "CardChargeUnknownTitle";
        public const string CardChargeUnknownBody        = "CardChargeUnknownBody";
        public const string CardChargeManualBody         = "CardChargeManualBody";
        public const string CardChargePaid               = "CardChargePaid";
        public const string CardChargeNotPaid            = "CardChargeNotPaid";
        // Выяснение неизвестного исхода оплаты картой.
        public const string CardChargeRecoveryChecking   = "CardChargeRecoveryChecking";
        public const string CardChargeRecoveryApproved   = "CardChargeRecoveryApproved";
        public const string CardChargeRecoveryUnknown    = "CardChargeRecoveryUnknown";
        public const string CardChargeRecoveryDeclined   = "CardChargeRecoveryDeclined";
        public const string CardChargeRecoveryDismiss    = "CardChargeRecoveryDismiss";
        public const string CardChargeRecoveryDismissHint = "CardChargeRecoveryDismissHint";
        public const string CardChargeRecoveryTipIncluded = "CardChargeRecoveryTipIncluded";
        public const string CardChargeRecoveryTipUnknown  = "CardChargeRecoveryTipUnknown";
        public const string CardChargeLater              = "CardChargeLater";
        public const string CardChargeClose              = "CardChargeClose";
        public const string CardChargeReused             = "CardChargeReused";
        public const string CardChargeReaderTipUnrecorded = "CardChargeReaderTipUnrecorded";
        // Перенос и разделение строк счёта.
        public const string MoveLinesOpen                = "MoveLinesOpen";
        public const string MoveLinesTitle               = "MoveLinesTitle";
        public const string MoveLinesHint                = "MoveLinesHint";
        public const string MoveLinesLines               = "MoveLinesLines";
        public const string MoveLinesTarget              = "MoveLinesTarget";
        public const string MoveLinesOpenBills           = "MoveLinesOpenBills";
        public const string MoveLinesFreeTables          = "MoveLinesFreeTables";
        public const string MoveLinesNoTargets           = "MoveLinesNoTargets";
        public const string MoveLinesSentTag             = "MoveLinesSentTag";
        public const string MoveLinesConfirm             = "MoveLinesConfirm";
        public const string MoveLinesCancel              = "MoveLinesCancel";
        public const string MoveLinesStale               = "MoveLinesStale";
        public const string MoveLinesDone                = "MoveLinesDone";
        public const string MoveLinesDuplicate           = "MoveLinesDuplicate";
        public const string MoveLinesGeneric             = "MoveLinesGeneric";
        public const string MoveLinesOffline             = "MoveLinesOffline";
        public const string MoveLinesErrTerminal         = "MoveLinesErrTerminal";
        public const string MoveLinesErrAggregator       = "MoveLinesErrAggregator";
        public const string MoveLinesErrPartials         = "MoveLinesErrPartials";
        public const string MoveLinesErrAdvances         = "MoveLinesErrAdvances";
        public const string MoveLinesErrCorporate        = "MoveLinesErrCorporate";
        public const string MoveLinesErrLoyalty          = "MoveLinesErrLoyalty";
        public const string MoveLinesErrFamily           = "MoveLinesErrFamily";
        public const string MoveLinesErrOnline           = "MoveLinesErrOnline";
        public const string MoveLinesErrEmpty            = "MoveLinesErrEmpty";
        // Тип заказа.
        public const string OrderTypeDineIn   = "OrderTypeDineIn";
        public const string OrderTypePickup   = "OrderTypePickup";
        public const string OrderTypeDelivery = "OrderTypeDelivery";
        // Схема зала: состояния стола, ручные команды, ошибки.
        public const string TableStatusCleaning          = "TableStatusCleaning";
        public const string TableStatusClosed            = "TableStatusClosed";
        public const string TableStatusFree              = "TableStatusFree";
        public const string TableStatusMarkFree          = "TableStatusMarkFree";
        public const string TableStatusMarkCleaning      = "TableStatusMarkCleaning";
        public const string TableStatusMarkClosed        = "TableStatusMarkClosed";
        public const string TableStatusReopen            = "TableStatusReopen";
        public const string TableStatusAutoHint          = "TableStatusAutoHint";
        public const string TableStatusSaveError         = "TableStatusSaveError";
        public const string TableStatusLoadError         = "TableStatusLoadError";
        // Посадка на закрытый стол.
        public const string TableStatusSeatAnywayClosed  = "TableStatusSeatAnywayClosed";
        public const string TableStatusSeatAnyway        = "TableStatusSeatAnyway";
        // Аннулирование позиции.
        public const string VoidTitle              = "VoidTitle";
        public const string VoidReasonLabel        = "VoidReasonLabel";
        public const string VoidWasteOption        = "VoidWasteOption";
        public const string VoidWasteHint          = "VoidWasteHint";
        public const string VoidReturnOption       = "VoidReturnOption";
        public const string VoidReturnHint         = "VoidReturnHint";
        public const string VoidConfirm            = "VoidConfirm";
        // Чаевые после оплаты.
        public const string TipAfterOpen           = "TipAfterOpen";
        public const string TipAfterTitle          = "TipAfterTitle";
        public const string TipAfterHint           = "TipAfterHint";
        public const string TipAfterCustom         = "TipAfterCustom";
        public const string TipAfterMethod         = "TipAfterMethod";
        public const string TipAfterConfirm        = "TipAfterConfirm";
        public const string TipAfterDone           = "TipAfterDone";
        public const string TipAfterLine           = "TipAfterLine";
        public const string TipAfterOtherShift     = "TipAfterOtherShift";
        public const string TipAfterNotPaid        = "TipAfterNotPaid";
        /// <summary>
        /// ServiceBadgeHint and ServiceBadgeInvalid sit under no heading. A search for
        /// "ServiceBadge" finds only these two, since the badge keys further down start with
        /// "ServiceManageBadge" and "ServiceErrBadge".
        /// </summary>
        public const string ServiceBadgeHint                = "ServiceBadgeHint";
        public const string ServiceBadgeInvalid             = "ServiceBadgeInvalid";
        // Повтор раунда и обновление данных.
        public const string ServiceRepeatRound                = "ServiceRepeatRound";
        public const string ServiceRepeatNothingSent          = "ServiceRepeatNothingSent";
        public const string ServiceRepeatNothingToCopy        = "ServiceRepeatNothingToCopy";
        public const string ServiceRepeatConfirmTitle         = "ServiceRepeatConfirmTitle";
        public const string ServiceRepeatConfirmHint          = "ServiceRepeatConfirmHint";
        public const string ServiceRepeatConfirmOk            = "ServiceRepeatConfirmOk";
        public const string ServiceRepeatSkippedHead          = "ServiceRepeatSkippedHead";
        public const string ServiceRepeatGuest                = "ServiceRepeatGuest";
        public const string ServiceRepeatReasonWeight         = "ServiceRepeatReasonWeight";
        public const string ServiceRepeatReasonMark           = "ServiceRepeatReasonMark";
        public const string ServiceRepeatReasonVariant        = "ServiceRepeatReasonVariant";
        public const string ServiceRepeatReasonUnavailable    = "ServiceRepeatReasonUnavailable";
        public const string ServiceRepeatAdded                = "ServiceRepeatAdded";
        public const string ServiceRefreshData                = "ServiceRefreshData";
        public const string ServiceRefreshOffline             = "ServiceRefreshOffline";
        public const string ServiceRefreshFailed              = "ServiceRefreshFailed";
        public const string ServiceRefreshDone                = "ServiceRefreshDone";
        public const string ServiceRefreshDonePending         = "ServiceRefreshDonePending";
        /// <summary>
        /// ServiceCodeEntryTitle and ServiceCodeEntryHint come before the item-edit heading but
        /// have a prefix of their own, so moving them under any heading changes nothing.
        /// </summary>
        public const string ServiceCodeEntryTitle             = "ServiceCodeEntryTitle";
        public const string ServiceCodeEntryHint              = "ServiceCodeEntryHint";
        // Исправление карточки позиции меню.
        public const string ServiceItemEditTitle              = "ServiceItemEditTitle";
        public const string ServiceItemEditName               = "ServiceItemEditName";
        public const string ServiceItemEditNameTranslation     = "ServiceItemEditNameTranslation";
        public const string ServiceItemEditPriceHere           = "ServiceItemEditPriceHere";
        public const string ServiceItemEditPriceAll            = "ServiceItemEditPriceAll";
        public const string ServiceItemEditHintAll             = "ServiceItemEditHintAll";
        public const string ServiceItemEditHintHere            = "ServiceItemEditHintHere";
        public const string ServiceItemEditReset               = "ServiceItemEditReset";
        public const string ServiceItemEditOverride            = "ServiceItemEditOverride";
        public const string ServiceItemEditSave                = "ServiceItemEditSave";
        public const string ServiceItemEditCancel              = "ServiceItemEditCancel";
        public const string ServiceItemEditEmptyName           = "ServiceItemEditEmptyName";
        public const string ServiceItemEditBadPrice            = "ServiceItemEditBadPrice";
        public const string ServiceItemEditNoChange            = "ServiceItemEditNoChange";
        public const string ServiceItemEditSaved               = "ServiceItemEditSaved";
        public const string ServiceItemEditFailed              = "ServiceItemEditFailed";
        public const string ServiceItemEditNoRight             = "ServiceItemEditNoRight";
        public const string ServiceItemEditOffline             = "ServiceItemEditOffline";
        public const string ServiceItemEditNotFound            = "ServiceItemEditNotFound";
        public const string ServiceItemEditPinHint             = "ServiceItemEditPinHint";
        public const string ServiceItemEditPinNoRight          = "ServiceItemEditPinNoRight";
        // Сезонное меню.
        public const string ServiceMenuPeriodTitle          = "ServiceMenuPeriodTitle";
        public const string ServiceMenuPeriodHint           = "ServiceMenuPeriodHint";
        public const string ServiceMenuPeriodActive         = "ServiceMenuPeriodActive";
        public const string ServiceMenuPeriodRevert         = "ServiceMenuPeriodRevert";
        public const string ServiceMenuPeriodStarts         = "ServiceMenuPeriodStarts";
        public const string ServiceMenuPeriodEmpty          = "ServiceMenuPeriodEmpty";
        public const string ServiceMenuPeriodOffline        = "ServiceMenuPeriodOffline";
        public const string ServiceMenuPeriodFailed         = "ServiceMenuPeriodFailed";
        public const string ServiceMenuPeriodStale          = "ServiceMenuPeriodStale";
        public const string ServiceMenuPeriodSaved          = "ServiceMenuPeriodSaved";
        public const string ServiceMenuPeriodReverted       = "ServiceMenuPeriodReverted";
        public const string ServiceMenuPeriodPinHint        = "ServiceMenuPeriodPinHint";
        public const string ServiceMenuPeriodOffSchedule    = "ServiceMenuPeriodOffSchedule";
        // Скидка по расписанию.
        public const string ServiceScheduledDiscountLine     = "ServiceScheduledDiscountLine";
        public const string ServiceScheduledDiscountRemove   = "ServiceScheduledDiscountRemove";
        // Подсказка комбо.
        public const string ServiceComboSuggestTitle         = "ServiceComboSuggestTitle";
        public const string ServiceComboSuggestHint          = "ServiceComboSuggestHint";
        public const string ServiceComboSuggestApply         = "ServiceComboSuggestApply";
        public const string ServiceComboSuggestDismiss       = "ServiceComboSuggestDismiss";
        /// <summary>
        /// The ServiceReceiptCopy and ServiceCopy keys come after the combo heading, and
        /// "ServiceReceiptCopy" does not start with "ServiceCopy". A search for either prefix finds
        /// only its own keys.
        /// </summary>
        public const string ServiceReceiptCopy                = "ServiceReceiptCopy";
        public const string ServiceCopyTitle                  = "ServiceCopyTitle";
        public const string ServiceCopyPayOther               = "ServiceCopyPayOther";
        public const string ServiceCopyChange                 = "ServiceCopyChange";
        public const string ServiceCopyReason                 = "ServiceCopyReason";
        public const string ServiceCopyReprintHint            = "ServiceCopyReprintHint";
        // Чаевые смены.
        public const string ServiceTipsBtn               = "ServiceTipsBtn";
        public const string ServiceTipsTitle             = "ServiceTipsTitle";
        public const string ServiceTipsHint              = "ServiceTipsHint";
        // Напоминание о давно открытых заказах и имя вкладки заказа.
        public const string ServiceStaleOne              = "ServiceStaleOne";
        public const string ServiceStaleMany             = "ServiceStaleMany";
        public const string ServiceStaleOldest           = "ServiceStaleOldest";
        public const string ServiceStaleHint             = "ServiceStaleHint";
        public const string ServiceStaleOpen             = "ServiceStaleOpen";
        public const string ServiceStaleHide             = "ServiceStaleHide";
        public const string ServiceTabNamePlaceholder    = "ServiceTabNamePlaceholder";
        // Управление сотрудниками с устройства: PIN-код и бейдж.
        public const string ServiceManageBtn          = "ServiceManageBtn";
        public const string ServiceManageTitle        = "ServiceManageTitle";
        public const string ServiceManageAuthHint     = "ServiceManageAuthHint";
        public const string ServiceManageAuthNoRights = "ServiceManageAuthNoRights";
        public const string ServiceManageConfirm      = "ServiceManageConfirm";
        public const string ServiceManageDone         = "ServiceManageDone";
        public const string ServiceManageEmployee     = "ServiceManageEmployee";
        public const string ServiceManageNoEmployees  = "ServiceManageNoEmployees";
        public const string ServiceManageNewPin       = "ServiceManageNewPin";
        public const string ServiceManageSetPin       = "ServiceManageSetPin";
        public const string ServiceManagePinSaved     = "ServiceManagePinSaved";
        public const string ServiceManageBadgeTitle       = "ServiceManageBadgeTitle";
        public const string ServiceManageBadgePlaceholder = "ServiceManageBadgePlaceholder";
        public const string ServiceManageBadgeSave        = "ServiceManageBadgeSave";
        public const string ServiceManageBadgeClear       = "ServiceManageBadgeClear";
        public const string ServiceManageBadgeSaved       = "ServiceManageBadgeSaved";
        public const string ServiceManageBadgeCleared     = "ServiceManageBadgeCleared";
        public const string ServiceErrPinTaken        = "ServiceErrPinTaken";
        public const string ServiceErrPinInvalid      = "ServiceErrPinInvalid";
        public const string ServiceErrBadgeTaken        = "ServiceErrBadgeTaken";
        public const string ServiceErrBadgeInvalid      = "ServiceErrBadgeInvalid";
        public const string ServiceErrBadgeUnavailable  = "ServiceErrBadgeUnavailable";
        public const string ServiceErrNoRights        = "ServiceErrNoRights";
        public const string ServiceErrOutOfScope      = "ServiceErrOutOfScope";
        public const string ServiceErrGeneric         = "ServiceErrGeneric";
        // Последний чек.
        public const string ServiceLastReceipt            = "ServiceLastReceipt";
        public const string ServiceLastReceiptNone        = "ServiceLastReceiptNone";
        public const string ServiceLastReceiptLoadFailed  = "ServiceLastReceiptLoadFailed";
        // Копия документа ККТ.
        public const string ServiceKktCopy              = "ServiceKktCopy";
        public const string ServiceKktCopyDone          = "ServiceKktCopyDone";
        public const string ServiceKktCopyFallback      = "ServiceKktCopyFallback";
        public const string ServiceKktCopyFailed        = "ServiceKktCopyFailed";
        // Правка времени смены.
        public const string ServiceShiftChangeBtn          = "ServiceShiftChangeBtn";
        public const string ServiceShiftChangeTitle        = "ServiceShiftChangeTitle";
        public const string ServiceShiftChangeHint         = "ServiceShiftChangeHint";
        public const string ServiceShiftChangeLoading      = "ServiceShiftChangeLoading";
        public const string ServiceShiftChangeFor          = "ServiceShiftChangeFor";
        public const string ServiceShiftChangeStart        = "ServiceShiftChangeStart";
        public const string ServiceShiftChangeEnd          = "ServiceShiftChangeEnd";
        public const string ServiceShiftChangeReason       = "ServiceShiftChangeReason";
        public const string ServiceShiftChangeSend         = "ServiceShiftChangeSend";
        public const string ServiceShiftChangeSent         = "ServiceShiftChangeSent";
        public const string ServiceShiftChangeDuplicate    = "ServiceShiftChangeDuplicate";
        public const string ServiceShiftChangeSame         = "ServiceShiftChangeSame";
        public const string ServiceShiftChangeStarted      = "ServiceShiftChangeStarted";
        public const string ServiceShiftChangeNotYours     = "ServiceShiftChangeNotYours";
        public const string ServiceShiftChangeNotFound     = "ServiceShiftChangeNotFound";
        public const string ServiceShiftChangeInvalidTime  = "ServiceShiftChangeInvalidTime";
        public const string ServiceShiftChangeForbidden    = "ServiceShiftChangeForbidden";
        public const string ServiceShiftChangeError        = "ServiceShiftChangeError";
        public const string ServiceShiftChangeLoadError    = "ServiceShiftChangeLoadError";
        public const string ServiceShiftChangeNoShifts     = "ServiceShiftChangeNoShifts";
        public const string ServiceShiftChangeNoShiftsOther = "ServiceShiftChangeNoShiftsOther";
        // Чаевые смены: фиксация суммы.
        public const string ServiceTipsShiftOf             = "ServiceTipsShiftOf";
        public const string ServiceTipsDeclared            = "ServiceTipsDeclared";
        public const string ServiceTipsAmount              = "ServiceTipsAmount";
        public const string ServiceTipsSave                = "ServiceTipsSave";
        public const string ServiceTipsClear               = "ServiceTipsClear";
        public const string ServiceTipsSaved               = "ServiceTipsSaved";
        public const string ServiceTipsInvalid             = "ServiceTipsInvalid";
        public const string ServiceTipsError               = "ServiceTipsError";
        public const string ServiceTipsLocked              = "ServiceTipsLocked";
        public const string ServiceTipsLoading             = "ServiceTipsLoading";
        public const string ServiceTipsNoShift             = "ServiceTipsNoShift";
        public const string ServiceTipsNoCashier           = "ServiceTipsNoCashier";
        public const string ServiceTipsForbidden           = "ServiceTipsForbidden";
        // Счёт и оплата по гостю.
        public const string ServiceGuestBill               = "ServiceGuestBill";
        public const string ServiceGuestBillBanner         = "ServiceGuestBillBanner";
        public const string ServiceGuestBillEmpty          = "ServiceGuestBillEmpty";
        public const string ServiceGuestBillAll            = "ServiceGuestBillAll";
        public const string ServiceGuestBillHint           = "ServiceGuestBillHint";
        public const string ServiceGuestPrecheck           = "ServiceGuestPrecheck";
        public const string ServiceGuestPay                = "ServiceGuestPay";
        public const string ServiceGuestPaperLabel         = "ServiceGuestPaperLabel";
        public const string ServiceGuestPayTitle           = "ServiceGuestPayTitle";
        public const string ServiceGuestPayHint            = "ServiceGuestPayHint";
        public const string ServiceGuestPayDone            = "ServiceGuestPayDone";
        public const string ServiceGuestPayWhole           = "ServiceGuestPayWhole";
        public const string ServiceGuestPayUnsent          = "ServiceGuestPayUnsent";
        public const string ServiceGuestPayBlocked         = "ServiceGuestPayBlocked";
        public const string ServiceGuestPayNothing         = "ServiceGuestPayNothing";
        public const string ServiceGuestPayNoShift         = "ServiceGuestPayNoShift";
        public const string ServiceGuestPayFailed          = "ServiceGuestPayFailed";
        // История чеков: поиск и фильтры.
        public const string ServiceReceiptsSearch        = "ServiceReceiptsSearch";
        public const string ServiceReceiptsPeriodAll     = "ServiceReceiptsPeriodAll";
        public const string ServiceReceiptsPeriodToday   = "ServiceReceiptsPeriodToday";
        public const string ServiceReceiptsPeriodYesterday = "ServiceReceiptsPeriodYesterday";
        public const string ServiceReceiptsPeriodWeek    = "ServiceReceiptsPeriodWeek";
        public const string ServiceReceiptsPeriodMonth   = "ServiceReceiptsPeriodMonth";
        public const string ServiceReceiptsPeriodCustom  = "ServiceReceiptsPeriodCustom";
        public const string ServiceReceiptsFrom          = "ServiceReceiptsFrom";
        public const string ServiceReceiptsTo            = "ServiceReceiptsTo";
        public const string ServiceReceiptsMore          = "ServiceReceiptsMore";
        public const string ServiceReceiptsMoreCount     = "ServiceReceiptsMoreCount";
        public const string ServiceReceiptsPayment       = "ServiceReceiptsPayment";
        public const string ServiceReceiptsAnyPayment    = "ServiceReceiptsAnyPayment";
        public const string ServiceReceiptsPayCash       = "ServiceReceiptsPayCash";
        public const string ServiceReceiptsPayCard       = "ServiceReceiptsPayCard";
        public const string ServiceReceiptsPayOther      = "ServiceReceiptsPayOther";
        public const string ServiceReceiptsPayGiftcard   = "ServiceReceiptsPayGiftcard";
        public const string ServiceReceiptsPayDebt       = "ServiceReceiptsPayDebt";
        public const string ServiceReceiptsTable         = "ServiceReceiptsTable";
        public const string ServiceReceiptsTablePlaceholder = "ServiceReceiptsTablePlaceholder";
        public const string ServiceReceiptsItem          = "ServiceReceiptsItem";
        public const string ServiceReceiptsItemPlaceholder = "ServiceReceiptsItemPlaceholder";
        public const string ServiceReceiptsLast4         = "ServiceReceiptsLast4";
        public const string ServiceReceiptsLast4Hint     = "ServiceReceiptsLast4Hint";
        public const string ServiceReceiptsDiscount      = "ServiceReceiptsDiscount";
        public const string ServiceReceiptsShownOf       = "ServiceReceiptsShownOf";
        public const string ServiceReceiptsNoMatches     = "ServiceReceiptsNoMatches";
        public const string ServiceReceiptsReset         = "ServiceReceiptsReset";
        // Привязка штрихкода к позиции меню.
        public const string BarcodeBindTitle             = "BarcodeBindTitle";
        public const string BarcodeBindNotFound          = "BarcodeBindNotFound";
        public const string BarcodeBindHint              = "BarcodeBindHint";
        public const string BarcodeBindSearchPlaceholder = "BarcodeBindSearchPlaceholder";
        public const string BarcodeBindNoMatches         = "BarcodeBindNoMatches";
        public const string BarcodeBindCodeChip          = "BarcodeBindCodeChip";
        public const string BarcodeBindConfirm           = "BarcodeBindConfirm";
        public const string BarcodeBindBind              = "BarcodeBindBind";
        public const string BarcodeBindBack              = "BarcodeBindBack";
        public const string BarcodeBindDone              = "BarcodeBindDone";
        public const string BarcodeBindAddToTicket       = "BarcodeBindAddToTicket";
        public const string BarcodeBindUndo              = "BarcodeBindUndo";
        public const string BarcodeBindUndone            = "BarcodeBindUndone";
        public const string BarcodeBindClose             = "BarcodeBindClose";
        public const string BarcodeBindVariants          = "BarcodeBindVariants";
        public const string BarcodeBindTaken             = "BarcodeBindTaken";
        public const string BarcodeBindNotBindable       = "BarcodeBindNotBindable";
        public const string BarcodeBindItemNotFound      = "BarcodeBindItemNotFound";
        public const string BarcodeBindNoRight           = "BarcodeBindNoRight";
        public const string BarcodeBindFailed            = "BarcodeBindFailed";
        public const string BarcodeBindPinHint           = "BarcodeBindPinHint";
        public const string BarcodeBindPinNoRight        = "BarcodeBindPinNoRight";
        // Списание без продажи.
        public const string WriteoffCommand         = "WriteoffCommand";
        public const string WriteoffBlockedOrder    = "WriteoffBlockedOrder";
        public const string WriteoffBlockedEmpty    = "WriteoffBlockedEmpty";
        public const string WriteoffTitle           = "WriteoffTitle";
        public const string WriteoffIntro           = "WriteoffIntro";
        public const string WriteoffLinesTitle      = "WriteoffLinesTitle";
        public const string WriteoffReasonLabel     = "WriteoffReasonLabel";
        public const string WriteoffReasonSpoilage  = "WriteoffReasonSpoilage";
        public const string WriteoffReasonWaste     = "WriteoffReasonWaste";
        public const string WriteoffReasonBreakage  = "WriteoffReasonBreakage";
        public const string WriteoffReasonStaffMeal = "WriteoffReasonStaffMeal";
        public const string WriteoffReasonTasting   = "WriteoffReasonTasting";
        public const string WriteoffReasonShortage  = "WriteoffReasonShortage";
        public const string WriteoffReasonOther     = "WriteoffReasonOther";
        public const string WriteoffNoteLabel       = "WriteoffNoteLabel";
        public const string WriteoffNotePlaceholder = "WriteoffNotePlaceholder";
        public const string WriteoffPrintBlank         = "WriteoffPrintBlank";
        public const string WriteoffNeedsApproval      = "WriteoffNeedsApproval";
        public const string WriteoffConfirm            = "WriteoffConfirm";
        public const string WriteoffCancel             = "WriteoffCancel";
        public const string WriteoffDone               = "WriteoffDone";
        public const string WriteoffSaveError          = "WriteoffSaveError";
        public const string WriteoffNoRight            = "WriteoffNoRight";
        public const string WriteoffOffline            = "WriteoffOffline";
        public const string WriteoffBlankTitle         = "WriteoffBlankTitle";
        public const string WriteoffBlankReason        = "WriteoffBlankReason";
        public const string WriteoffBlankEmployee      = "WriteoffBlankEmployee";
        public const string WriteoffBlankApprovedBy    = "WriteoffBlankApprovedBy";
        public const string WriteoffBlankNote          = "WriteoffBlankNote";
        public const string WriteoffBlankNotFiscal     = "WriteoffBlankNotFiscal";
        public const string WriteoffApprovalDetail     = "WriteoffApprovalDetail";
        // Предзаказ.
        public const string PreorderRsvButton          = "PreorderRsvButton";
        public const string PreorderBanner             = "PreorderBanner";
        public const string PreorderBannerNoTime       = "PreorderBannerNoTime";
        public const string PreorderRelease            = "PreorderRelease";
        public const string PreorderSave               = "PreorderSave";
        public const string PreorderSaved              = "PreorderSaved";
        public const string PreorderReleased           = "PreorderReleased";
        public const string PreorderReleasedOnArrival  = "PreorderReleasedOnArrival";
        public const string PreorderNothingToRelease   = "PreorderNothingToRelease";
        public const string PreorderReleaseFailed      = "PreorderReleaseFailed";
        public const string PreorderAlreadyPaid        = "PreorderAlreadyPaid";
        public const string PreorderOpenFailed         = "PreorderOpenFailed";
        // Начисление по программе лояльности за чек.
        public const string LoyaltyClaimButton       = "LoyaltyClaimButton";
        public const string LoyaltyClaimTitle        = "LoyaltyClaimTitle";
        public const string LoyaltyClaimReceiptLine  = "LoyaltyClaimReceiptLine";
        public const string LoyaltyClaimPhoneLabel   = "LoyaltyClaimPhoneLabel";
        public const string LoyaltyClaimPhoneFormat  = "LoyaltyClaimPhoneFormat";
        public const string LoyaltyClaimHint         = "LoyaltyClaimHint";
        public const string LoyaltyClaimSubmit       = "LoyaltyClaimSubmit";
        public const string LoyaltyClaimCancel       = "LoyaltyClaimCancel";
        public const string LoyaltyClaimClose        = "LoyaltyClaimClose";
        public const string LoyaltyClaimDoneTitle    = "LoyaltyClaimDoneTitle";
        public const string LoyaltyClaimEarned       = "LoyaltyClaimEarned";
        public const string LoyaltyClaimEarnedStamps = "LoyaltyClaimEarnedStamps";
        public const string LoyaltyClaimEarnedPoints = "LoyaltyClaimEarnedPoints";
        public const string LoyaltyClaimPending      = "LoyaltyClaimPending";
        public const string LoyaltyClaimQrCaption    = "LoyaltyClaimQrCaption";
        public const string LoyaltyClaimErrAlreadyClaimed = "LoyaltyClaimErrAlreadyClaimed";
        public const string LoyaltyClaimErrGuestBound     = "LoyaltyClaimErrGuestBound";
        public const string LoyaltyClaimErrTooOld         = "LoyaltyClaimErrTooOld";
        public const string LoyaltyClaimErrProgramOff     = "LoyaltyClaimErrProgramOff";
        public const string LoyaltyClaimErrClaimOff       = "LoyaltyClaimErrClaimOff";
        public const string LoyaltyClaimErrNotRealized    = "LoyaltyClaimErrNotRealized";
        public const string LoyaltyClaimErrReversed       = "LoyaltyClaimErrReversed";
        public const string LoyaltyClaimErrAggregator     = "LoyaltyClaimErrAggregator";
        public const string LoyaltyClaimErrNoItems        = "LoyaltyClaimErrNoItems";
        public const string LoyaltyClaimErrNotFound       = "LoyaltyClaimErrNotFound";
        public const string LoyaltyClaimErrPhoneRequired  = "LoyaltyClaimErrPhoneRequired";
        public const string LoyaltyClaimErrForbidden      = "LoyaltyClaimErrForbidden";
        public const string LoyaltyClaimErrFailed         = "LoyaltyClaimErrFailed";
        // Автономная работа: состояние, делегирование, локальный вход по PIN.
        public const string AutonomyMenuEntry                 = "AutonomyMenuEntry";
        public const string AutonomySetupTitle                = "AutonomySetupTitle";
        public const string AutonomySetupHint                 = "AutonomySetupHint";
        public const string AutonomyLocation                  = "AutonomyLocation";
        public const string AutonomyNoLocation                = "AutonomyNoLocation";
        public const string AutonomyRegister                  = "AutonomyRegister";
        public const string AutonomyRegisterAgain             = "AutonomyRegisterAgain";
        public const string AutonomyDelegationKey             = "AutonomyDelegationKey";
        public const string AutonomyRefreshBundle             = "AutonomyRefreshBundle";
        public const string AutonomyRegistered                = "AutonomyRegistered";
        public const string AutonomyDelegationDone            = "AutonomyDelegationDone";
        public const string AutonomyBundleDone                = "AutonomyBundleDone";
        public const string AutonomyBundleUnchanged           = "AutonomyBundleUnchanged";
        public const string AutonomyClose                     = "AutonomyClose";
        public const string AutonomyReadinessTitle            = "AutonomyReadinessTitle";
        /// <summary>
        /// The AutonomyLevel keys end in Strongbox, Tee, Software and Unknown. The WinAutonomyLevel
        /// keys near the end of the class use a different prefix, so a search for "AutonomyLevel"
        /// finds them only as text inside a longer key, not at its start.
        /// </summary>
        public const string AutonomyKeyLevel                  = "AutonomyKeyLevel";
        public const string AutonomyLevelStrongbox            = "AutonomyLevelStrongbox";
        public const string AutonomyLevelTee                  = "AutonomyLevelTee";
        public const string AutonomyLevelSoftware             = "AutonomyLevelSoftware";
        public const string AutonomyLevelUnknown              = "AutonomyLevelUnknown";
        public const string AutonomyKeyMissing                = "AutonomyKeyMissing";
        public const string AutonomyKeyLost                   = "AutonomyKeyLost";
        public const string AutonomyProvisionedYes            = "AutonomyProvisionedYes";
        public const string AutonomyProvisionedNo             = "AutonomyProvisionedNo";
        public const string AutonomyBundleNone                = "AutonomyBundleNone";
        public const string AutonomyBundleUntil               = "AutonomyBundleUntil";
        public const string AutonomyBundleExpired             = "AutonomyBundleExpired";
        public const string AutonomyAutonomyDays              = "AutonomyAutonomyDays";
        public const string AutonomyAutonomyLeft              = "AutonomyAutonomyLeft";
        public const string AutonomyStorageDays               = "AutonomyStorageDays";
        public const string AutonomyPeopleCount               = "AutonomyPeopleCount";
        public const string AutonomyNeedsPin                  = "AutonomyNeedsPin";
        public const string AutonomyAllPinsReady              = "AutonomyAllPinsReady";
        public const string AutonomyCanDelegate               = "AutonomyCanDelegate";
        public const string AutonomyDelegationMissing         = "AutonomyDelegationMissing";
        public const string AutonomyClockDistrust             = "AutonomyClockDistrust";
        public const string AutonomyDeviceRevoked             = "AutonomyDeviceRevoked";
        public const string AutonomyErrAutonomyDisabled       = "AutonomyErrAutonomyDisabled";
        public const string AutonomyErrProvisionRequired      = "AutonomyErrProvisionRequired";
        public const string AutonomyErrDelegationRight        = "AutonomyErrDelegationRight";
        public const string AutonomyErrUnavailable            = "AutonomyErrUnavailable";
        public const string AutonomyErrNotSignedIn            = "AutonomyErrNotSignedIn";
        public const string AutonomyErrNetwork                = "AutonomyErrNetwork";
        public const string AutonomyErrChallenge              = "AutonomyErrChallenge";
        public const string AutonomyErrKeyInUse               = "AutonomyErrKeyInUse";
        public const string AutonomyErrNotProvisioned         = "AutonomyErrNotProvisioned";
        public const string AutonomyErrRetired                = "AutonomyErrRetired";
        public const string AutonomyErrBundle                 = "AutonomyErrBundle";
        public const string AutonomyErrGeneric                = "AutonomyErrGeneric";
        public const string AutonomyPickTitle                 = "AutonomyPickTitle";
        public const string AutonomyPickHint                  = "AutonomyPickHint";
        public const string AutonomyPickEmpty                 = "AutonomyPickEmpty";
        public const string AutonomyLocalBadge                = "AutonomyLocalBadge";
        public const string AutonomyNoPinBadge                = "AutonomyNoPinBadge";
        public const string AutonomyPinFor                    = "AutonomyPinFor";
        public const string AutonomyBack                      = "AutonomyBack";
        public const string AutonomyUnlock                    = "AutonomyUnlock";
        public const string AutonomyCancel                    = "AutonomyCancel";
        public const string AutonomyWrongPin                  = "AutonomyWrongPin";
        public const string AutonomyWaitSeconds               = "AutonomyWaitSeconds";
        public const string AutonomyLockedUntil               = "AutonomyLockedUntil";
        /// <summary>
        /// The AutonomyRefused keys are separate from AutonomyErrRefused, which is declared further
        /// down. Their text differs from the first character after "Autonomy".
        /// </summary>
        public const string AutonomyRefusedPinNotSet          = "AutonomyRefusedPinNotSet";
        public const string AutonomyRefusedRevoked            = "AutonomyRefusedRevoked";
        public const string AutonomyRefusedExpired            = "AutonomyRefusedExpired";
        public const string AutonomyRefusedNotYet             = "AutonomyRefusedNotYet";
        public const string AutonomyRefusedPinFormat          = "AutonomyRefusedPinFormat";
        public const string AutonomyRefusedOther              = "AutonomyRefusedOther";
        public const string AutonomyLockedBanner              = "AutonomyLockedBanner";
        public const string AutonomyLockedBannerAction        = "AutonomyLockedBannerAction";
        public const string AutonomyLockTill                  = "AutonomyLockTill";
        public const string AutonomyClockBanner               = "AutonomyClockBanner";
        public const string AutonomyClockConfirm              = "AutonomyClockConfirm";
        public const string AutonomyClockNeedAdmin            = "AutonomyClockNeedAdmin";
        public const string AutonomyClockConfirmed            = "AutonomyClockConfirmed";
        public const string AutonomyStaffTitle                = "AutonomyStaffTitle";
        public const string AutonomyStaffHint                 = "AutonomyStaffHint";
        public const string AutonomyStaffNeedAdmin            = "AutonomyStaffNeedAdmin";
        public const string AutonomyAddStaff                  = "AutonomyAddStaff";
        public const string AutonomyAddTitle                  = "AutonomyAddTitle";
        public const string AutonomyName                      = "AutonomyName";
        public const string AutonomyEmail                     = "AutonomyEmail";
        public const string AutonomyRole                      = "AutonomyRole";
        public const string AutonomyNoRoles                   = "AutonomyNoRoles";
        public const string AutonomyPin                       = "AutonomyPin";
        public const string AutonomyPin2                      = "AutonomyPin2";
        public const string AutonomyPinMismatch               = "AutonomyPinMismatch";
        public const string AutonomyCreate                    = "AutonomyCreate";
        public const string AutonomyCreated                   = "AutonomyCreated";
        public const string AutonomyRemoveStaff               = "AutonomyRemoveStaff";
        public const string AutonomyRemoveTitle               = "AutonomyRemoveTitle";
        public const string AutonomyRemoveHint                = "AutonomyRemoveHint";
        public const string AutonomyReason                    = "AutonomyReason";
        public const string AutonomyRemoveConfirm             = "AutonomyRemoveConfirm";
        public const string AutonomyRevokedHere               = "AutonomyRevokedHere";
        public const string AutonomyRevokedNeighbours         = "AutonomyRevokedNeighbours";
        public const string AutonomyStaffEmpty                = "AutonomyStaffEmpty";
        public const string AutonomyErrRightsWidened          = "AutonomyErrRightsWidened";
        public const string AutonomyErrRoleVersion            = "AutonomyErrRoleVersion";
        public const string AutonomyErrDelegationKeyMissing   = "AutonomyErrDelegationKeyMissing";
        public const string AutonomyErrDelegationNotGranted   = "AutonomyErrDelegationNotGranted";
        public const string AutonomyErrBadClaims              = "AutonomyErrBadClaims";
        public const string AutonomyErrCannotRevokeOwner      = "AutonomyErrCannotRevokeOwner";
        public const string AutonomyErrTargetAboveCeiling     = "AutonomyErrTargetAboveCeiling";
        public const string AutonomyErrScopeExceeded          = "AutonomyErrScopeExceeded";
        public const string AutonomyErrDeviceNotAllowed       = "AutonomyErrDeviceNotAllowed";
        public const string AutonomyErrLocked                 = "AutonomyErrLocked";
        public const string AutonomyErrClockUncertain         = "AutonomyErrClockUncertain";
        public const string AutonomyErrJournal                = "AutonomyErrJournal";
        public const string AutonomyErrRefused                = "AutonomyErrRefused";
        /// <summary>
        /// The AutonomyKkt and AutonomyOfd keys sit under no heading. AutonomyKktShift begins five
        /// of them, and AutonomyKktOpsUnknown and AutonomyKktBridgeUnreachable stand outside that
        /// prefix.
        /// </summary>
        public const string AutonomyShiftProvisionalReport    = "AutonomyShiftProvisionalReport";
        public const string AutonomyShiftCloseLocal           = "AutonomyShiftCloseLocal";
        public const string AutonomyKktShiftClosed            = "AutonomyKktShiftClosed";
        public const string AutonomyKktShiftOk                = "AutonomyKktShiftOk";
        public const string AutonomyKktShiftSoon              = "AutonomyKktShiftSoon";
        public const string AutonomyKktShiftExpired           = "AutonomyKktShiftExpired";
        public const string AutonomyKktShiftUnknown           = "AutonomyKktShiftUnknown";
        public const string AutonomyOfdOk                     = "AutonomyOfdOk";
        public const string AutonomyOfdBacklog                = "AutonomyOfdBacklog";
        public const string AutonomyOfdWarn                   = "AutonomyOfdWarn";
        public const string AutonomyOfdLastDay                = "AutonomyOfdLastDay";
        public const string AutonomyOfdExpired                = "AutonomyOfdExpired";
        public const string AutonomyOfdUnknown                = "AutonomyOfdUnknown";
        public const string AutonomyKktOpsUnknown             = "AutonomyKktOpsUnknown";
        public const string AutonomyKktBridgeUnreachable      = "AutonomyKktBridgeUnreachable";
        /// <summary>
        /// AutonomySnapMenu is the leading part of AutonomySnapMenuMissing, and AutonomySnapStaff
        /// is the leading part of AutonomySnapStaffMissing.
        /// </summary>
        public const string AutonomySnapMenu                  = "AutonomySnapMenu";
        public const string AutonomySnapStaff                 = "AutonomySnapStaff";
        public const string AutonomySnapMenuMissing           = "AutonomySnapMenuMissing";
        public const string AutonomySnapStaffMissing          = "AutonomySnapStaffMissing";
        public const string AutonomyReauthHint                = "AutonomyReauthHint";
        public const string AutonomyReauthAction              = "AutonomyReauthAction";
        public const string AutonomyReauthBack                = "AutonomyReauthBack";
        /// <summary>
        /// The AutonomyApprove keys come in a base form and a Void form: AutonomyApproveEmpty with
        /// AutonomyApproveEmptyVoid and AutonomyApproveInsufficient with
        /// AutonomyApproveInsufficientVoid. In each pair the base key is the leading part of its
        /// Void partner.
        /// </summary>
        public const string AutonomyApproveTitle              = "AutonomyApproveTitle";
        public const string AutonomyApproveHintAmount         = "AutonomyApproveHintAmount";
        public const string AutonomyApproveHintNoRight        = "AutonomyApproveHintNoRight";
        public const string AutonomyApproveHintNoReceipt      = "AutonomyApproveHintNoReceipt";
        public const string AutonomyApproveEmpty              = "AutonomyApproveEmpty";
        public const string AutonomyApproveConfirm            = "AutonomyApproveConfirm";
        public const string AutonomyApproveInsufficient       = "AutonomyApproveInsufficient";
        public const string AutonomyApproveHintRefundRole     = "AutonomyApproveHintRefundRole";
        public const string AutonomyApproveHintVoid           = "AutonomyApproveHintVoid";
        public const string AutonomyApproveEmptyVoid          = "AutonomyApproveEmptyVoid";
        public const string AutonomyApproveInsufficientVoid   = "AutonomyApproveInsufficientVoid";
        public const string AutonomyRefundQueued              = "AutonomyRefundQueued";

        // Ограничения выбора в группах модификаторов.
        public const string ModifierGroupExactly = "ModifierGroupExactly";
        public const string ModifierGroupRange   = "ModifierGroupRange";
        public const string ModifierGroupAtLeast = "ModifierGroupAtLeast";
        public const string ModifierGroupUpTo    = "ModifierGroupUpTo";
        public const string ModifierGroupAny     = "ModifierGroupAny";

        // Возвраты оплат с хранимой стоимостью.
        public const string SvRefundBlockLoad             = "SvRefundBlockLoad";
        public const string SvRefundGcBlockOffline        = "SvRefundGcBlockOffline";
        public const string SvRefundGcBlockExchange       = "SvRefundGcBlockExchange";
        public const string SvRefundGcNothingLeft         = "SvRefundGcNothingLeft";
        public const string SvRefundGcPreviewFailed       = "SvRefundGcPreviewFailed";
        public const string SvRefundGcCloseFailed         = "SvRefundGcCloseFailed";
        public const string SvRefundGcConfirmTitle        = "SvRefundGcConfirmTitle";
        public const string SvRefundGcConfirmMessage      = "SvRefundGcConfirmMessage";
        public const string SvRefundGcConfirmPartial      = "SvRefundGcConfirmPartial";
        public const string SvRefundGcDone                = "SvRefundGcDone";
        public const string SvRefundMbBlockOffline        = "SvRefundMbBlockOffline";
        public const string SvRefundMbBlockExchange       = "SvRefundMbBlockExchange";
        public const string SvRefundMbHeldByVisits        = "SvRefundMbHeldByVisits";
        public const string SvRefundMbNothingLeft         = "SvRefundMbNothingLeft";
        public const string SvRefundMbPriceUnknown        = "SvRefundMbPriceUnknown";
        public const string SvRefundMbNotRefundable       = "SvRefundMbNotRefundable";
        public const string SvRefundMbAlreadyRefunded     = "SvRefundMbAlreadyRefunded";
        public const string SvRefundMbPreviewFailed       = "SvRefundMbPreviewFailed";
        public const string SvRefundMbCloseFailed         = "SvRefundMbCloseFailed";
        public const string SvRefundMbConfirmTitle        = "SvRefundMbConfirmTitle";
        public const string SvRefundMbConfirmMessage      = "SvRefundMbConfirmMessage";
        public const string SvRefundMbConfirmPartial      = "SvRefundMbConfirmPartial";
        public const string SvRefundMbDone                = "SvRefundMbDone";
        public const string SvRefundAmountChanged         = "SvRefundAmountChanged";
        public const string SvRefundConfirmOk             = "SvRefundConfirmOk";
        public const string SvRefundCancel                = "SvRefundCancel";

        // Вход в приложение и сопряжение с локальным мостом.
        public const string AppAppTitle                  = "AppAppTitle";
        public const string AppEmail                     = "AppEmail";
        public const string AppPassword                  = "AppPassword";
        public const string AppSignIn                    = "AppSignIn";
        public const string AppSignInWithQr              = "AppSignInWithQr";
        public const string AppSignOut                   = "AppSignOut";
        public const string AppInvalidCredentials        = "AppInvalidCredentials";
        public const string AppErrorSignInFailed         = "AppErrorSignInFailed";
        public const string AppErrorNetwork              = "AppErrorNetwork";
        public const string AppErrorAdditionalStep       = "AppErrorAdditionalStep";
        public const string AppLoading                   = "AppLoading";
        public const string AppQrSignInTitle             = "AppQrSignInTitle";
        public const string AppQrCameraPermNeeded        = "AppQrCameraPermNeeded";
        public const string AppQrGrantPermission         = "AppQrGrantPermission";
        public const string AppQrEnterManually           = "AppQrEnterManually";
        public const string AppQrUseScanner              = "AppQrUseScanner";
        public const string AppQrEnterCodeTitle          = "AppQrEnterCodeTitle";
        public const string AppQrCodeLabel               = "AppQrCodeLabel";
        public const string AppQrPinLabel                = "AppQrPinLabel";
        public const string AppQrAlignHint               = "AppQrAlignHint";
        public const string AppQrPinRequired             = "AppQrPinRequired";
        public const string AppQrInvalidPin              = "AppQrInvalidPin";
        public const string AppQrExpired                 = "AppQrExpired";
        public const string AppQrNotFound                = "AppQrNotFound";
        public const string AppQrNotConnected            = "AppQrNotConnected";
        public const string AppBridgeSection             = "AppBridgeSection";
        public const string AppBridgeNotPaired           = "AppBridgeNotPaired";
        public const string AppBridgePairHint            = "AppBridgePairHint";
        public const string AppBridgeHostLabel           = "AppBridgeHostLabel";
        public const string AppBridgePortLabel           = "AppBridgePortLabel";
        public const string AppBridgePinLabel            = "AppBridgePinLabel";
        public const string AppBridgePairAction          = "AppBridgePairAction";
        public const string AppBridgePairedAt            = "AppBridgePairedAt";
        public const string AppBridgeTest                = "AppBridgeTest";
        public const string AppBridgeUnpair              = "AppBridgeUnpair";
        public const string AppBridgeTesting             = "AppBridgeTesting";
        // Итог проверки связи.
        public const string AppBridgeTestHasDevice       = "AppBridgeTestHasDevice";
        public const string AppBridgeTestNoDevice        = "AppBridgeTestNoDevice";
        public const string AppBridgeTestUnreachable     = "AppBridgeTestUnreachable";
        public const string AppBridgeTestError           = "AppBridgeTestError";
        // Ошибки сопряжения.
        public const string AppBridgeErrorInvalidPin     = "AppBridgeErrorInvalidPin";
        public const string AppBridgeErrorRateLimited    = "AppBridgeErrorRateLimited";
        public const string AppBridgeErrorNetwork        = "AppBridgeErrorNetwork";
        // Доверие мосту: сверка отпечатка.
        public const string AppBridgeFpTitle             = "AppBridgeFpTitle";
        public const string AppBridgeFpBody              = "AppBridgeFpBody";
        public const string AppBridgeFpMatch             = "AppBridgeFpMatch";
        public const string AppBridgeFpMismatch          = "AppBridgeFpMismatch";
        public const string AppBridgeFpRejected          = "AppBridgeFpRejected";
        // Защищённое и незащищённое соединение с мостом.
        public const string AppBridgeInsecure            = "AppBridgeInsecure";
        public const string AppBridgeSecure              = "AppBridgeSecure";
        public const string AppBridgeErrorOldBridge      = "AppBridgeErrorOldBridge";
        public const string AppBridgeErrorNoSecure       = "AppBridgeErrorNoSecure";
        // Смена отпечатка во время сопряжения и прерванное сопряжение.
        public const string AppBridgeFpChangedDuringPair = "AppBridgeFpChangedDuringPair";
        public const string AppBridgeFpEchoAbandoned     = "AppBridgeFpEchoAbandoned";
        public const string AppBridgeFpEchoLeft          = "AppBridgeFpEchoLeft";
        // Смена сертификата моста.
        public const string AppBridgeCertChanged         = "AppBridgeCertChanged";
        public const string AppBridgeCertChangedBody     = "AppBridgeCertChangedBody";
        public const string AppBridgeRepairAction        = "AppBridgeRepairAction";
        public const string AppDeviceMenu                = "AppDeviceMenu";
        // Windows: локальный мост, меню, ввод штрихкода.
        public const string WinBridgeLocalTitle           = "WinBridgeLocalTitle";
        public const string WinBridgeLocalFound           = "WinBridgeLocalFound";
        public const string WinBridgeLocalMissing         = "WinBridgeLocalMissing";
        public const string WinBridgeInstall              = "WinBridgeInstall";
        public const string WinBridgeLocalCheck           = "WinBridgeLocalCheck";
        public const string WinBridgeLanTitle             = "WinBridgeLanTitle";
        public const string WinMenu                       = "WinMenu";
        public const string WinTakingPending              = "WinTakingPending";
        public const string WinScanHidHint                = "WinScanHidHint";
        public const string WinScanManual                 = "WinScanManual";
        public const string WinScanAdd                    = "WinScanAdd";
        public const string WinAutonomyLevelTpm           = "WinAutonomyLevelTpm";
        public const string WinAutonomyLevelSoftwareWindows = "WinAutonomyLevelSoftwareWindows";
        // Незавершённый возврат после сбоя.
        public const string WinRefundUnfinished           = "WinRefundUnfinished";
        public const string WinRefundPhaseRegistry        = "WinRefundPhaseRegistry";
        public const string WinRefundPhaseCash            = "WinRefundPhaseCash";
        public const string WinRefundPhaseFiscal          = "WinRefundPhaseFiscal";
        public const string WinRefundContinue             = "WinRefundContinue";
        public const string WinRefundDiscard              = "WinRefundDiscard";
        public const string WinRefundIncomplete           = "WinRefundIncomplete";
        public const string WinRefundUncertain            = "WinRefundUncertain";
        /// <summary>
        /// The WinCmd keys sit under no heading of their own. They come after the refund keys only
        /// by their place in the class, which has no effect on their values.
        /// </summary>
        public const string WinCmdMore                    = "WinCmdMore";
        public const string WinCmdPark                    = "WinCmdPark";
        public const string WinCmdStatus                  = "WinCmdStatus";
        public const string WinCmdOnline                  = "WinCmdOnline";
        public const string WinCmdSynced                  = "WinCmdSynced";
        public const string WinCmdQueued                  = "WinCmdQueued";
        // Режим станции.
        public const string WinStationSetTitle            = "WinStationSetTitle";
        public const string WinStationSetAll              = "WinStationSetAll";
        public const string WinStationSetClosed           = "WinStationSetClosed";
        public const string WinStationSetOn               = "WinStationSetOn";
        public const string WinStationSetOff              = "WinStationSetOff";
        public const string WinStationSetForbidden        = "WinStationSetForbidden";
        public const string WinStationSetFailed           = "WinStationSetFailed";
        public const string WinStationSetHint             = "WinStationSetHint";
        // Продление автономной работы.
        public const string WinAutonomyRenewAuto          = "WinAutonomyRenewAuto";
        public const string WinAutonomyRenewSignIn        = "WinAutonomyRenewSignIn";
        public const string WinAutonomyRenewFailed        = "WinAutonomyRenewFailed";
        public const string WinAutonomyStorageLowDays     = "WinAutonomyStorageLowDays";
        // Выгрузка автономной очереди.
        public const string WinAutonomyDrain              = "WinAutonomyDrain";
        /// <summary>
        /// This is the last key in the class. A new key can go here or in any group, as long as its
        /// identifier is unused and its text repeats the identifier.
        /// </summary>
        public const string WinAutonomyDrainWaiting       = "WinAutonomyDrainWaiting";
    }
}
