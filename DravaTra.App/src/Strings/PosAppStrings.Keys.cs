/*
 * Declares the nested static class Keys, a flat set of public string constants, each set by
 * nameof, so each constant holds its own identifier as its text. Callers can name a text key
 * through these constants instead of typing the literal, so the compiler rejects a misspelt key
 * and a rename reaches every use made through the constant. The class holds no mutable state and
 * no methods, so no call order applies. The constant values are fixed at compile time.
 */
namespace DravaTra.App.Strings;

public static partial class PosAppStrings
{
    /// <summary>
    /// Nested inside PosAppStrings, so a caller outside writes PosAppStrings.Keys.PosTotal, which
    /// evaluates to the string "PosTotal". A static class cannot be instantiated, and every member
    /// here is a compile-time constant. C# requires distinct identifiers within one class, and
    /// nameof returns exactly the identifier, so the compiler also guarantees distinct values. That
    /// holds even for names that differ only in letter case, since string equality with == is
    /// ordinal and case-sensitive. Because the values are const, they are valid in switch case
    /// labels and attribute arguments.
    /// </summary>
    public static class Keys
    {
        /// <summary>
        /// A const may apply nameof to itself because nameof reads only the identifier, never the
        /// value, so the definition is not circular. The result is the simple name without the Keys
        /// or PosAppStrings qualifiers. Keys beginning with "Win" sit here and again in the runs
        /// that start at WinBridgeLocalTitle and at WinAskNewOrderTitle. Declaration order and
        /// blank lines affect no value, so a key can move between runs without any change in
        /// behaviour. This key is also apart from the other WinBridgeLocal keys declared much
        /// further down.
        /// </summary>
        public const string WinBridgeLocalCheck = nameof(WinBridgeLocalCheck);
        public const string WinMenu = nameof(WinMenu);
        public const string WinScanManual = nameof(WinScanManual);
        public const string WinScanAdd = nameof(WinScanAdd);
        public const string WinCmdMore = nameof(WinCmdMore);
        public const string WinCmdStatus = nameof(WinCmdStatus);
        public const string WinCmdOnline = nameof(WinCmdOnline);
        public const string WinCmdQueued = nameof(WinCmdQueued);
        /// <summary>
        /// WinStationSetOff, declared with the later Win keys, joins these seven. WinStationSetOn
        /// is not a prefix of WinStationSetOff, because the letter after "O" differs.
        /// </summary>
        public const string WinStationSetTitle = nameof(WinStationSetTitle);
        public const string WinStationSetAll = nameof(WinStationSetAll);
        public const string WinStationSetClosed = nameof(WinStationSetClosed);
        public const string WinStationSetOn = nameof(WinStationSetOn);
        public const string WinStationSetForbidden = nameof(WinStationSetForbidden);
        public const string WinStationSetFailed = nameof(WinStationSetFailed);
        public const string WinStationSetHint = nameof(WinStationSetHint);
        public const string WinWorkspaceTitle = nameof(WinWorkspaceTitle);
        public const string WinWorkspaceChoose = nameof(WinWorkspaceChoose);
        public const string WinDesignInBrowser = nameof(WinDesignInBrowser);
        public const string WinDesignInBrowserAutoHint = nameof(WinDesignInBrowserAutoHint);
        public const string WinDesignAutoSignInFailed = nameof(WinDesignAutoSignInFailed);
        /// <summary>
        /// WinTouchAuto is one of eight keys that begin with "WinTouch". The rest sit in the later
        /// Win runs, so any list of touch keys must be gathered from three places.
        /// </summary>
        public const string WinTouchAuto = nameof(WinTouchAuto);
        /// <summary>
        /// WinCustomerScreenOff is a prefix of WinCustomerScreenOffHint, declared far below, so a
        /// test with StartsWith("WinCustomerScreenOff") matches both keys. Exact comparison is
        /// needed to pick out this one.
        /// </summary>
        public const string WinCustomerScreenOff = nameof(WinCustomerScreenOff);
        /// <summary>
        /// WinPosCardTerminalUnreachable and CardChargeTerminalUnreachable are different strings,
        /// so text supplied under one key is not found under the other. The same holds for
        /// WinPosCardManual and CardChargeManual, and for WinPosCardManualHint and
        /// CardChargeManualHint.
        /// </summary>
        public const string WinPosCardTerminalUnreachable = nameof(WinPosCardTerminalUnreachable);
        public const string WinPosCardManual = nameof(WinPosCardManual);
        public const string WinPosCardManualHint = nameof(WinPosCardManualHint);

        /// <summary>
        /// Every constant in this run begins with "Pos". A prefix test is coarse here. "PosTip" is
        /// itself a key and also the start of "PosTipNone" and "PosTipCustom", so
        /// StartsWith("PosTip") matches all three, while exact equality matches only the first.
        /// </summary>
        public const string PosNewOrder = nameof(PosNewOrder);
        public const string PosAddItems = nameof(PosAddItems);
        public const string PosCancel = nameof(PosCancel);
        public const string PosNoTable = nameof(PosNoTable);
        public const string PosMenuEmpty = nameof(PosMenuEmpty);
        public const string PosStoplist = nameof(PosStoplist);
        public const string PosHasOptions = nameof(PosHasOptions);
        public const string PosTicket = nameof(PosTicket);
        public const string PosTicketEmpty = nameof(PosTicketEmpty);
        public const string PosSendToKitchen = nameof(PosSendToKitchen);
        public const string PosTotal = nameof(PosTotal);
        public const string PosAddonsLabel = nameof(PosAddonsLabel);
        public const string PosQuantity = nameof(PosQuantity);
        public const string PosAddToTicket = nameof(PosAddToTicket);
        public const string PosPayment = nameof(PosPayment);
        public const string PosPaymentMethod = nameof(PosPaymentMethod);
        public const string PosPaymentMethodLabel = nameof(PosPaymentMethodLabel);
        public const string PosTerminalAwaiting = nameof(PosTerminalAwaiting);
        public const string PosPaymentCash = nameof(PosPaymentCash);
        public const string PosPaymentCard = nameof(PosPaymentCard);
        public const string PosPaymentOnline = nameof(PosPaymentOnline);
        public const string PosTip = nameof(PosTip);
        public const string PosTipNone = nameof(PosTipNone);
        public const string PosTipCustom = nameof(PosTipCustom);
        public const string PosGrandTotal = nameof(PosGrandTotal);
        public const string PosMarkAsPaid = nameof(PosMarkAsPaid);
        /// <summary>
        /// PosShiftNoOpenWarning, PosShiftChoosePrompt, PosShiftAutoSelected and
        /// PosShiftCashierLabel begin with "PosShift". So do many keys in the next run, so a search
        /// on that prefix must cover both runs. The blank lines only group keys for the reader.
        /// </summary>
        public const string PosShiftNoOpenWarning = nameof(PosShiftNoOpenWarning);
        public const string PosShiftChoosePrompt = nameof(PosShiftChoosePrompt);
        public const string PosShiftAutoSelected = nameof(PosShiftAutoSelected);
        public const string PosShiftCashierLabel = nameof(PosShiftCashierLabel);
        public const string PosUncategorized = nameof(PosUncategorized);
        public const string PosErrorNoLocation = nameof(PosErrorNoLocation);
        public const string PosFlashActionFailed = nameof(PosFlashActionFailed);
        /// <summary>
        /// "PosFiscal" also begins PosFiscalViaLanSuffix below and PosFiscalServiceLine and
        /// PosFiscalOfflineNoBridge in later runs. A prefix test on it therefore returns six
        /// values, not the three declared here.
        /// </summary>
        public const string PosFiscalPrinted = nameof(PosFiscalPrinted);
        public const string PosFiscalSkipped = nameof(PosFiscalSkipped);
        public const string PosFiscalFailed = nameof(PosFiscalFailed);
        public const string PosCharge = nameof(PosCharge);
        public const string PosSearch = nameof(PosSearch);
        public const string PosAllCategories = nameof(PosAllCategories);
        public const string PosViewLabel = nameof(PosViewLabel);
        public const string PosViewList = nameof(PosViewList);
        public const string PosViewTiles = nameof(PosViewTiles);
        public const string PosModeLabel = nameof(PosModeLabel);
        public const string PosModeTable = nameof(PosModeTable);
        public const string PosModeCounter = nameof(PosModeCounter);
        public const string PosFiscalViaLanSuffix = nameof(PosFiscalViaLanSuffix);

        /// <summary>
        /// These are public const fields, so their values are copied as literals into every
        /// compiled assembly that references them. Renaming PosOpenShift, for instance, changes its
        /// value to the new name. An assembly built earlier keeps the old text "PosOpenShift" until
        /// it is rebuilt.
        /// </summary>
        public const string PosShiftSection = nameof(PosShiftSection);
        public const string PosShiftManagement = nameof(PosShiftManagement);
        public const string PosOpenShift = nameof(PosOpenShift);
        public const string PosOpenShiftTitle = nameof(PosOpenShiftTitle);
        public const string PosCloseShift = nameof(PosCloseShift);
        public const string PosCloseShiftTitle = nameof(PosCloseShiftTitle);
        public const string PosConfirmClose = nameof(PosConfirmClose);
        public const string PosOpeningFloat = nameof(PosOpeningFloat);
        public const string PosOpeningFloatHint = nameof(PosOpeningFloatHint);
        public const string PosCountedCash = nameof(PosCountedCash);
        public const string PosCountedCashHint = nameof(PosCountedCashHint);
        public const string PosExpectedCash = nameof(PosExpectedCash);
        public const string PosShortage = nameof(PosShortage);
        public const string PosOverage = nameof(PosOverage);
        public const string PosExactMatch = nameof(PosExactMatch);
        public const string PosCashInOut = nameof(PosCashInOut);
        public const string PosMovementPayIn = nameof(PosMovementPayIn);
        public const string PosMovementPayOut = nameof(PosMovementPayOut);
        public const string PosMovementDrop = nameof(PosMovementDrop);
        public const string PosAmount = nameof(PosAmount);
        /// <summary>
        /// PosReasonOptional begins with "PosReason", like the five PosReason keys declared further
        /// down. A prefix scan over "PosReason" therefore returns six values.
        /// </summary>
        public const string PosReasonOptional = nameof(PosReasonOptional);
        public const string PosNoteOptional = nameof(PosNoteOptional);
        public const string PosAddMovement = nameof(PosAddMovement);
        public const string PosXReport = nameof(PosXReport);
        public const string PosZReport = nameof(PosZReport);
        public const string PosShiftHistory = nameof(PosShiftHistory);
        public const string PosNoClosedShifts = nameof(PosNoClosedShifts);
        public const string PosSalesCash = nameof(PosSalesCash);
        public const string PosSalesCard = nameof(PosSalesCard);
        public const string PosSalesOther = nameof(PosSalesOther);
        public const string PosGrossSales = nameof(PosGrossSales);
        public const string PosPayInTotal = nameof(PosPayInTotal);
        public const string PosPayOutTotal = nameof(PosPayOutTotal);
        public const string PosDropsTotal = nameof(PosDropsTotal);
        public const string PosShiftOpenedAt = nameof(PosShiftOpenedAt);
        public const string PosShiftClosedAt = nameof(PosShiftClosedAt);
        public const string PosShiftLoadError = nameof(PosShiftLoadError);
        public const string PosShiftActionError = nameof(PosShiftActionError);
        public const string PosShiftNoLocation = nameof(PosShiftNoLocation);
        public const string PosShiftChooseLocation = nameof(PosShiftChooseLocation);
        public const string PosShiftLocationLabel = nameof(PosShiftLocationLabel);
        public const string PosShiftBusyToast = nameof(PosShiftBusyToast);
        public const string PosLoading = nameof(PosLoading);
        public const string PosBack = nameof(PosBack);
        public const string PosShiftOpenChip = nameof(PosShiftOpenChip);
        public const string PosShiftClosedChip = nameof(PosShiftClosedChip);
        public const string PosShiftRequired = nameof(PosShiftRequired);

        /// <summary>
        /// In this run "PosRefund" is the start of PosRefundHint, PosRefundFull and several more
        /// keys. It is also the start of PosRefundedBadge and PosRefundOrderPrepFailed, declared
        /// later. Code that branches on the "PosRefund" prefix would pick up all of them, so exact
        /// comparison is needed to single out PosRefund itself.
        /// </summary>
        public const string PosScanTitle = nameof(PosScanTitle);
        public const string PosScanCameraPermNeeded = nameof(PosScanCameraPermNeeded);
        public const string PosScanGrantPermission = nameof(PosScanGrantPermission);
        public const string PosScanHint = nameof(PosScanHint);
        public const string PosScanNothingYet = nameof(PosScanNothingYet);
        public const string PosScanDone = nameof(PosScanDone);
        public const string PosScanAdded = nameof(PosScanAdded);
        public const string PosScanAddedMarked = nameof(PosScanAddedMarked);
        public const string PosScanNotFound = nameof(PosScanNotFound);
        public const string PosScanUnavailable = nameof(PosScanUnavailable);
        public const string PosScanAlcoholCurfew = nameof(PosScanAlcoholCurfew);
        public const string PosScanMarkingRequired = nameof(PosScanMarkingRequired);
        public const string PosScanZeroWeight = nameof(PosScanZeroWeight);
        public const string PosScanUndecodable = nameof(PosScanUndecodable);
        public const string PosScanTicketClosed = nameof(PosScanTicketClosed);
        /// <summary>
        /// PosScanAdded is a prefix of PosScanAddedMarked and PosScanAddedWeighed, so these three
        /// are told apart only by exact comparison.
        /// </summary>
        public const string PosScanAddedWeighed = nameof(PosScanAddedWeighed);
        public const string PosReceiptsHistory = nameof(PosReceiptsHistory);
        public const string PosNoReceipts = nameof(PosNoReceipts);
        public const string PosReceiptNumberLabel = nameof(PosReceiptNumberLabel);
        public const string PosPartiallyRefunded = nameof(PosPartiallyRefunded);
        public const string PosFullyRefunded = nameof(PosFullyRefunded);
        public const string PosRefund = nameof(PosRefund);
        public const string PosExchange = nameof(PosExchange);
        public const string PosRefundHint = nameof(PosRefundHint);
        public const string PosExchangeHint = nameof(PosExchangeHint);
        public const string PosRefundFull = nameof(PosRefundFull);
        public const string PosRefundRemaining = nameof(PosRefundRemaining);
        public const string PosRefundMethod = nameof(PosRefundMethod);
        public const string PosRefundReasonPlaceholder = nameof(PosRefundReasonPlaceholder);
        public const string PosRefundTotal = nameof(PosRefundTotal);
        public const string PosRefundForReceipt = nameof(PosRefundForReceipt);
        public const string PosRefundConfirm = nameof(PosRefundConfirm);
        public const string PosExchangeProceed = nameof(PosExchangeProceed);
        public const string PosRefundDone = nameof(PosRefundDone);
        public const string PosExchangeStartNew = nameof(PosExchangeStartNew);
        public const string PosRefundNothing = nameof(PosRefundNothing);
        public const string PosRefundExceeds = nameof(PosRefundExceeds);
        public const string PosReceiptsLoadError = nameof(PosReceiptsLoadError);
        public const string PosSaveError = nameof(PosSaveError);
        public const string PosExchangeInProgress = nameof(PosExchangeInProgress);

        /// <summary>
        /// PosPinApproveHintDiscount, PosPinApproveHintVoid and PosPinApproveHintRefund are three
        /// separate values. Nothing in this class builds one from a shared stem plus a suffix, so
        /// adding a case means declaring another constant. StoredValuePinApproveHintDebt does not
        /// begin with "PosPin", so it falls outside that prefix.
        /// </summary>
        public const string PosOperatorChipLabel = nameof(PosOperatorChipLabel);
        public const string PosPinSwitchTitle = nameof(PosPinSwitchTitle);
        public const string PosPinSwitchHint = nameof(PosPinSwitchHint);
        public const string PosPinApproveTitle = nameof(PosPinApproveTitle);
        public const string PosPinApproveHintDiscount = nameof(PosPinApproveHintDiscount);
        public const string PosPinApproveHintVoid = nameof(PosPinApproveHintVoid);
        public const string PosPinApproveHintRefund = nameof(PosPinApproveHintRefund);
        public const string PosPinInputPlaceholder = nameof(PosPinInputPlaceholder);
        public const string PosPinInvalid = nameof(PosPinInvalid);
        public const string PosPinNoApproveRights = nameof(PosPinNoApproveRights);
        public const string PosPinSubmit = nameof(PosPinSubmit);
        public const string PosPinNetworkError = nameof(PosPinNetworkError);
        public const string PosOperatorReset = nameof(PosOperatorReset);

        /// <summary>
        /// Every key in this run begins with "PosHall". The status keys run from
        /// PosHallRsvStatusPending to PosHallRsvStatusNoShow, and the action keys from
        /// PosHallRsvActionConfirm to PosHallRsvActionCancel. These are independent strings, and
        /// nothing in this class maps a status to an action or ties any key to an enum value.
        /// </summary>
        public const string PosHallChipLabel = nameof(PosHallChipLabel);
        public const string PosHallPanelTitle = nameof(PosHallPanelTitle);
        public const string PosHallTabScheme = nameof(PosHallTabScheme);
        public const string PosHallTabReservations = nameof(PosHallTabReservations);
        public const string PosHallTabCalls = nameof(PosHallTabCalls);
        public const string PosHallSchemeEmpty = nameof(PosHallSchemeEmpty);
        public const string PosHallSchemeStartOrder = nameof(PosHallSchemeStartOrder);
        public const string PosHallSchemeLegendFree = nameof(PosHallSchemeLegendFree);
        public const string PosHallSchemeLegendOccupied = nameof(PosHallSchemeLegendOccupied);
        public const string PosHallSchemeLegendReserved = nameof(PosHallSchemeLegendReserved);
        public const string PosHallSchemeLegendCall = nameof(PosHallSchemeLegendCall);
        public const string PosHallSchemeLegendReady = nameof(PosHallSchemeLegendReady);
        /// <summary>
        /// "PosHallRsv" is also a prefix of PosHallRsvStatus and PosHallRsvAction keys, so a scan
        /// on "PosHallRsv" returns every reservation key in this run, statuses and actions
        /// included.
        /// </summary>
        public const string PosHallRsvNew = nameof(PosHallRsvNew);
        public const string PosHallRsvShowPast = nameof(PosHallRsvShowPast);
        public const string PosHallRsvEmpty = nameof(PosHallRsvEmpty);
        public const string PosHallRsvToday = nameof(PosHallRsvToday);
        public const string PosHallRsvGuests = nameof(PosHallRsvGuests);
        public const string PosHallRsvSourceAdmin = nameof(PosHallRsvSourceAdmin);
        public const string PosHallRsvSourceGuest = nameof(PosHallRsvSourceGuest);
        public const string PosHallRsvTable = nameof(PosHallRsvTable);
        public const string PosHallRsvAnyTable = nameof(PosHallRsvAnyTable);
        public const string PosHallRsvStatusPending = nameof(PosHallRsvStatusPending);
        public const string PosHallRsvStatusConfirmed = nameof(PosHallRsvStatusConfirmed);
        public const string PosHallRsvStatusSeated = nameof(PosHallRsvStatusSeated);
        public const string PosHallRsvStatusCompleted = nameof(PosHallRsvStatusCompleted);
        public const string PosHallRsvStatusCancelled = nameof(PosHallRsvStatusCancelled);
        public const string PosHallRsvStatusNoShow = nameof(PosHallRsvStatusNoShow);
        public const string PosHallRsvActionConfirm = nameof(PosHallRsvActionConfirm);
        public const string PosHallRsvActionSeat = nameof(PosHallRsvActionSeat);
        public const string PosHallRsvActionComplete = nameof(PosHallRsvActionComplete);
        public const string PosHallRsvActionNoShow = nameof(PosHallRsvActionNoShow);
        public const string PosHallRsvActionCancel = nameof(PosHallRsvActionCancel);
        public const string PosHallRsvOpenTicket = nameof(PosHallRsvOpenTicket);
        public const string PosHallRsvOverlapWarning = nameof(PosHallRsvOverlapWarning);
        public const string PosHallRsvCreated = nameof(PosHallRsvCreated);
        public const string PosHallRsvCreateError = nameof(PosHallRsvCreateError);
        public const string PosHallRsvDate = nameof(PosHallRsvDate);
        public const string PosHallRsvTime = nameof(PosHallRsvTime);
        public const string PosHallRsvDuration = nameof(PosHallRsvDuration);
        public const string PosHallRsvMinutes = nameof(PosHallRsvMinutes);
        public const string PosHallRsvPartySize = nameof(PosHallRsvPartySize);
        public const string PosHallRsvGuestName = nameof(PosHallRsvGuestName);
        public const string PosHallRsvGuestNameRequired = nameof(PosHallRsvGuestNameRequired);
        public const string PosHallRsvPhone = nameof(PosHallRsvPhone);
        public const string PosHallRsvComment = nameof(PosHallRsvComment);
        public const string PosHallRsvSubmit = nameof(PosHallRsvSubmit);
        /// <summary>
        /// The PosHallCall keys end this run. PosHallCallMinAgo and PosHallCallJustNow are separate
        /// keys, and no number or unit is carried by the names themselves.
        /// </summary>
        public const string PosHallCallEmpty = nameof(PosHallCallEmpty);
        public const string PosHallCallAcknowledge = nameof(PosHallCallAcknowledge);
        public const string PosHallCallJustNow = nameof(PosHallCallJustNow);
        public const string PosHallCallMinAgo = nameof(PosHallCallMinAgo);
        public const string PosHallCallTableFallback = nameof(PosHallCallTableFallback);
        public const string PosHallLoadError = nameof(PosHallLoadError);

        /// <summary>
        /// Two keys beginning "PosCash". They do not begin with "CashShift" or "CashTender", so
        /// prefix tests for those groups leave them out despite the shared word.
        /// </summary>
        public const string PosCashDiscount = nameof(PosCashDiscount);
        public const string PosCashPrice = nameof(PosCashPrice);

        /// <summary>
        /// Five keys beginning "PosReason". Together with PosReasonOptional, declared with the
        /// shift keys, that prefix yields six values.
        /// </summary>
        public const string PosReasonCashierError = nameof(PosReasonCashierError);
        public const string PosReasonGuestDecline = nameof(PosReasonGuestDecline);
        public const string PosReasonDishDefect = nameof(PosReasonDishDefect);
        public const string PosReasonLongWait = nameof(PosReasonLongWait);
        public const string PosReasonTestTraining = nameof(PosReasonTestTraining);

        /// <summary>
        /// PosHandOver, PosHandedOverBadge, PosHandedOverToast and PosHandOverLoadedPay differ in
        /// letter case and tense. Comparisons of these strings with == or string.Equals are ordinal
        /// and case-sensitive by default, so "PosHandover", with a lower-case o, would match none
        /// of them.
        /// </summary>
        public const string PosOnlineOrders = nameof(PosOnlineOrders);
        public const string PosOnlineSearchHint = nameof(PosOnlineSearchHint);
        public const string PosOnlineFilterHandoff = nameof(PosOnlineFilterHandoff);
        public const string PosOnlineFilterAll = nameof(PosOnlineFilterAll);
        public const string PosOnlineNoResults = nameof(PosOnlineNoResults);
        public const string PosOnlineRefreshFailed = nameof(PosOnlineRefreshFailed);
        public const string PosOnlineRetry = nameof(PosOnlineRetry);
        public const string PosHandOver = nameof(PosHandOver);
        public const string PosHandedOverBadge = nameof(PosHandedOverBadge);
        public const string PosHandedOverToast = nameof(PosHandedOverToast);
        public const string PosHandOverLoadedPay = nameof(PosHandOverLoadedPay);
        /// <summary>
        /// PosPaidBadge, PosUnpaidBadge and PosRefundedBadge all end with "Badge", like
        /// PosOfflineBadge and PosWeakWifiBadge further down. Only an EndsWith test would bring
        /// these five together, and it would also match other "Badge" keys across the class.
        /// </summary>
        public const string PosPaidBadge = nameof(PosPaidBadge);
        public const string PosUnpaidBadge = nameof(PosUnpaidBadge);
        public const string PosRefundedBadge = nameof(PosRefundedBadge);
        public const string PosRefundOrderPrepFailed = nameof(PosRefundOrderPrepFailed);
        public const string PosFiscalServiceLine = nameof(PosFiscalServiceLine);

        /// <summary>
        /// Seven keys beginning "PosCategory". PosAllCategories and PosUncategorized, declared
        /// earlier, do not begin with that prefix.
        /// </summary>
        public const string PosCategoryNavBack = nameof(PosCategoryNavBack);
        public const string PosCategoryNavAll = nameof(PosCategoryNavAll);
        public const string PosCategoryItemCount = nameof(PosCategoryItemCount);
        public const string PosCategorySubCount = nameof(PosCategorySubCount);
        public const string PosCategoryNavLabel = nameof(PosCategoryNavLabel);
        public const string PosCategoryNavStrip = nameof(PosCategoryNavStrip);
        public const string PosCategoryNavDrill = nameof(PosCategoryNavDrill);

        /// <summary>
        /// PosPayCanonPending, PosPayCanonConfirmed and PosPayCanonUnconfirmed are separate values,
        /// and neither of the last two is a prefix of the other. "PosPay" also prefixes PosPayment
        /// and the other PosPayment keys declared earlier, so a "PosPay" prefix test is much wider
        /// than this run.
        /// </summary>
        public const string PosPaySending = nameof(PosPaySending);
        public const string PosPaidSummary = nameof(PosPaidSummary);
        public const string PosPayFailedTitle = nameof(PosPayFailedTitle);
        public const string PosPayRetry = nameof(PosPayRetry);
        public const string PosPayClose = nameof(PosPayClose);
        public const string PosPayToTables = nameof(PosPayToTables);
        public const string PosPayCanonPending = nameof(PosPayCanonPending);
        public const string PosPayCanonConfirmed = nameof(PosPayCanonConfirmed);
        public const string PosPayCanonUnconfirmed = nameof(PosPayCanonUnconfirmed);
        public const string PosPayReceiptNotRecorded = nameof(PosPayReceiptNotRecorded);
        public const string PosPayNoDetailsNoReceipt = nameof(PosPayNoDetailsNoReceipt);

        /// <summary>
        /// PosOfflineQueued and PosOfflineOrderQueued are different strings, though both end in
        /// "Queued". WinCmdQueued, at the top of the class, is a third, separate key.
        /// </summary>
        public const string PosOfflineBadge = nameof(PosOfflineBadge);
        public const string PosOfflineQueued = nameof(PosOfflineQueued);
        public const string PosWeakWifiBadge = nameof(PosWeakWifiBadge);
        public const string PosWeakWifiHint = nameof(PosWeakWifiHint);
        public const string PosOfflineOrderQueued = nameof(PosOfflineOrderQueued);
        public const string PosOfflineQuarantined = nameof(PosOfflineQuarantined);
        public const string PosFiscalOfflineNoBridge = nameof(PosFiscalOfflineNoBridge);

        /// <summary>
        /// PosRegisterPinHint, declared two runs later, also begins with "PosRegister" but not with
        /// "PosRegisterName". A test on "PosRegister" therefore returns five values, while a test
        /// on "PosRegisterName" returns only these four.
        /// </summary>
        public const string PosRegisterNameLabel = nameof(PosRegisterNameLabel);
        public const string PosRegisterNameHint = nameof(PosRegisterNameHint);
        public const string PosRegisterNamePlaceholder = nameof(PosRegisterNamePlaceholder);
        public const string PosRegisterNameSaved = nameof(PosRegisterNameSaved);
        public const string PosRemoteLockTitle = nameof(PosRemoteLockTitle);
        public const string PosRemoteLockHint = nameof(PosRemoteLockHint);
        public const string PosRemoteLockReason = nameof(PosRemoteLockReason);
        public const string PosLockedBy = nameof(PosLockedBy);

        /// <summary>
        /// PosUnlockButton and PosUnlockError share the "PosUnlock" prefix. PosReturnButton sits
        /// between them in the source, and that position changes no value.
        /// </summary>
        public const string PosRetiredTitle = nameof(PosRetiredTitle);
        public const string PosRetiredHint = nameof(PosRetiredHint);
        public const string PosRetiredBy = nameof(PosRetiredBy);
        public const string PosUnlockButton = nameof(PosUnlockButton);
        public const string PosReturnButton = nameof(PosReturnButton);
        public const string PosUnlockError = nameof(PosUnlockError);

        /// <summary>
        /// The largest Pos run: from PosRegisterPinHint to PosTakingGuestAllergyEdit there are
        /// sixty-eight keys, and all but the first begin with "PosTaking". The six
        /// PosTakingNotePreset keys are only names; no preset text is defined in this class.
        /// </summary>
        public const string PosRegisterPinHint = nameof(PosRegisterPinHint);
        public const string PosTakingMenuFromCache = nameof(PosTakingMenuFromCache);
        public const string PosTakingMenuFromCacheNoTime = nameof(PosTakingMenuFromCacheNoTime);
        public const string PosTakingMenuLoadFailed = nameof(PosTakingMenuLoadFailed);
        public const string PosTakingRetry = nameof(PosTakingRetry);
        public const string PosTakingDraftAppendTitle = nameof(PosTakingDraftAppendTitle);
        public const string PosTakingSendNew = nameof(PosTakingSendNew);
        public const string PosTakingSending = nameof(PosTakingSending);
        public const string PosTakingDraftNewBlock = nameof(PosTakingDraftNewBlock);
        public const string PosTakingDraftSentBlock = nameof(PosTakingDraftSentBlock);
        public const string PosTakingDraftUnsent = nameof(PosTakingDraftUnsent);
        /// <summary>
        /// The line-status keys New, Preparing, Ready, Served and Cancelled each stand alone. No
        /// numeric order or mapping to any status type is encoded in this class.
        /// </summary>
        public const string PosTakingLineStatusNew = nameof(PosTakingLineStatusNew);
        public const string PosTakingLineStatusPreparing = nameof(PosTakingLineStatusPreparing);
        public const string PosTakingLineStatusReady = nameof(PosTakingLineStatusReady);
        public const string PosTakingLineStatusServed = nameof(PosTakingLineStatusServed);
        public const string PosTakingLineStatusCancelled = nameof(PosTakingLineStatusCancelled);
        public const string PosTakingDraftDeleteAction = nameof(PosTakingDraftDeleteAction);
        public const string PosTakingDraftDeleteConfirmTitle = nameof(PosTakingDraftDeleteConfirmTitle);
        public const string PosTakingDraftDeleteConfirmText = nameof(PosTakingDraftDeleteConfirmText);
        public const string PosTakingLineRemoved = nameof(PosTakingLineRemoved);
        public const string PosTakingUndo = nameof(PosTakingUndo);
        public const string PosTakingLineNoteTitle = nameof(PosTakingLineNoteTitle);
        public const string PosTakingLineNoteAdd = nameof(PosTakingLineNoteAdd);
        public const string PosTakingLineNoteHint = nameof(PosTakingLineNoteHint);
        public const string PosTakingLineNoteApply = nameof(PosTakingLineNoteApply);
        public const string PosTakingLineNoteClear = nameof(PosTakingLineNoteClear);
        public const string PosTakingOrderNotesLabel = nameof(PosTakingOrderNotesLabel);
        public const string PosTakingNotePresetNoOnion = nameof(PosTakingNotePresetNoOnion);
        public const string PosTakingNotePresetNoGarlic = nameof(PosTakingNotePresetNoGarlic);
        public const string PosTakingNotePresetSpicier = nameof(PosTakingNotePresetSpicier);
        public const string PosTakingNotePresetNotSpicy = nameof(PosTakingNotePresetNotSpicy);
        public const string PosTakingNotePresetSauceAside = nameof(PosTakingNotePresetSauceAside);
        public const string PosTakingNotePresetTakeaway = nameof(PosTakingNotePresetTakeaway);
        /// <summary>
        /// PosTakingGuestsLabel, PosTakingGuestsFewer and PosTakingGuestsMore use "Guests".
        /// PosTakingGuestAll, PosTakingGuestChip and PosTakingGuestNone use "Guest", so
        /// StartsWith("PosTakingGuests") misses the second three. StartsWith("PosTakingGuest")
        /// matches all six, plus every PosTakingGuestAllergy key.
        /// </summary>
        public const string PosTakingGuestsLabel = nameof(PosTakingGuestsLabel);
        public const string PosTakingGuestsFewer = nameof(PosTakingGuestsFewer);
        public const string PosTakingGuestsMore = nameof(PosTakingGuestsMore);
        public const string PosTakingGuestAll = nameof(PosTakingGuestAll);
        public const string PosTakingGuestChip = nameof(PosTakingGuestChip);
        public const string PosTakingGuestNone = nameof(PosTakingGuestNone);
        public const string PosTakingCourseLabel = nameof(PosTakingCourseLabel);
        public const string PosTakingCourseHeld = nameof(PosTakingCourseHeld);
        public const string PosTakingDishInfo = nameof(PosTakingDishInfo);
        public const string PosTakingDishAdd = nameof(PosTakingDishAdd);
        public const string PosTakingDishAllergens = nameof(PosTakingDishAllergens);
        public const string PosTakingDishNutrition = nameof(PosTakingDishNutrition);
        public const string PosTakingDishKcal = nameof(PosTakingDishKcal);
        public const string PosTakingDishProteins = nameof(PosTakingDishProteins);
        public const string PosTakingDishFats = nameof(PosTakingDishFats);
        public const string PosTakingDishCarbs = nameof(PosTakingDishCarbs);
        public const string PosTakingDishCookingTime = nameof(PosTakingDishCookingTime);
        public const string PosTakingDishSpecs = nameof(PosTakingDishSpecs);
        public const string PosTakingDishIncludes = nameof(PosTakingDishIncludes);
        /// <summary>
        /// PosTakingEgaisSaleRefused, PosTakingBillMergedRefused, PosTakingMarkingSaleRefused and
        /// PosTakingAlcoholRemoteRefused share only the "PosTaking" prefix and the "Refused"
        /// ending. Matching on that ending needs EndsWith, which would also catch other keys such
        /// as PosMarkingSplitRefused and WinWorkstationAutostartRefused.
        /// </summary>
        public const string PosTakingEgaisSaleRefused = nameof(PosTakingEgaisSaleRefused);
        public const string PosTakingBillMergedRefused = nameof(PosTakingBillMergedRefused);
        public const string PosTakingMarkingSaleRefused = nameof(PosTakingMarkingSaleRefused);
        public const string PosTakingAlcoholRemoteRefused = nameof(PosTakingAlcoholRemoteRefused);
        /// <summary>
        /// Twelve keys begin "PosTakingGuestAllergy". KitchenPaperTicketGuestAllergy, further down,
        /// contains the same words but starts differently, so it is a separate key.
        /// </summary>
        public const string PosTakingGuestAllergyOpen = nameof(PosTakingGuestAllergyOpen);
        public const string PosTakingGuestAllergyTitle = nameof(PosTakingGuestAllergyTitle);
        public const string PosTakingGuestAllergyHint = nameof(PosTakingGuestAllergyHint);
        public const string PosTakingGuestAllergyAllergens = nameof(PosTakingGuestAllergyAllergens);
        public const string PosTakingGuestAllergyNote = nameof(PosTakingGuestAllergyNote);
        public const string PosTakingGuestAllergyNotePlaceholder = nameof(PosTakingGuestAllergyNotePlaceholder);
        public const string PosTakingGuestAllergyClear = nameof(PosTakingGuestAllergyClear);
        public const string PosTakingGuestAllergySave = nameof(PosTakingGuestAllergySave);
        public const string PosTakingGuestAllergyCancel = nameof(PosTakingGuestAllergyCancel);
        public const string PosTakingGuestAllergyContains = nameof(PosTakingGuestAllergyContains);
        public const string PosTakingGuestAllergyNotSaved = nameof(PosTakingGuestAllergyNotSaved);
        public const string PosTakingGuestAllergyEdit = nameof(PosTakingGuestAllergyEdit);

        /// <summary>
        /// Six keys beginning "CashTender". As with the rest of the class, they are plain fields,
        /// not members of a collection. Listing all tender keys at run time would need reflection
        /// over literal fields or a hand-written list.
        /// </summary>
        public const string CashTenderReceived = nameof(CashTenderReceived);
        public const string CashTenderReceivedHint = nameof(CashTenderReceivedHint);
        public const string CashTenderExact = nameof(CashTenderExact);
        public const string CashTenderChange = nameof(CashTenderChange);
        public const string CashTenderNotEnough = nameof(CashTenderNotEnough);
        public const string CashTenderNewCheck = nameof(CashTenderNewCheck);

        /// <summary>
        /// CashShiftSupplier is both a key and the prefix of CashShiftSupplierPayout,
        /// CashShiftSupplierDoc, CashShiftSupplierHint, CashShiftSupplierLinked and
        /// CashShiftSupplierUnlink. Only exact comparison picks out the single key.
        /// </summary>
        public const string CashShiftTips = nameof(CashShiftTips);
        public const string CashShiftAddOnTax = nameof(CashShiftAddOnTax);
        public const string CashShiftNetSales = nameof(CashShiftNetSales);
        public const string CashShiftServiceCharge = nameof(CashShiftServiceCharge);
        public const string CashShiftCompanionFees = nameof(CashShiftCompanionFees);
        public const string CashShiftSupplierPayout = nameof(CashShiftSupplierPayout);
        public const string CashShiftSupplier = nameof(CashShiftSupplier);
        public const string CashShiftSupplierDoc = nameof(CashShiftSupplierDoc);
        /// <summary>
        /// CashShiftHistoryPeriod is a key and also the prefix of the six period keys after it.
        /// CashShiftHistoryPeriodWeek is in turn not a prefix of CashShiftHistoryPeriodLastWeek,
        /// because "Last" comes first.
        /// </summary>
        public const string CashShiftHistoryCashier = nameof(CashShiftHistoryCashier);
        public const string CashShiftHistoryAllCashiers = nameof(CashShiftHistoryAllCashiers);
        public const string CashShiftHistoryPeriod = nameof(CashShiftHistoryPeriod);
        public const string CashShiftHistoryPeriodRecent = nameof(CashShiftHistoryPeriodRecent);
        public const string CashShiftHistoryPeriodToday = nameof(CashShiftHistoryPeriodToday);
        public const string CashShiftHistoryPeriodYesterday = nameof(CashShiftHistoryPeriodYesterday);
        public const string CashShiftHistoryPeriodWeek = nameof(CashShiftHistoryPeriodWeek);
        public const string CashShiftHistoryPeriodLastWeek = nameof(CashShiftHistoryPeriodLastWeek);
        public const string CashShiftHistoryPeriodMonth = nameof(CashShiftHistoryPeriodMonth);
        public const string CashShiftHistoryNoMatches = nameof(CashShiftHistoryNoMatches);
        public const string CashShiftHistoryReset = nameof(CashShiftHistoryReset);
        public const string CashShiftHistoryCount = nameof(CashShiftHistoryCount);
        public const string CashShiftCategory = nameof(CashShiftCategory);
        public const string CashShiftCategoryRequired = nameof(CashShiftCategoryRequired);
        public const string CashShiftCommentRequired = nameof(CashShiftCommentRequired);
        /// <summary>
        /// Seven CashShiftCat keys run from CashShiftCatBankDeposit to CashShiftCatOther.
        /// CashShiftCategory and CashShiftCategoryRequired also begin with "CashShiftCat", so a
        /// prefix test on "CashShiftCat" returns nine values.
        /// </summary>
        public const string CashShiftCatBankDeposit = nameof(CashShiftCatBankDeposit);
        public const string CashShiftCatOwnerDraw = nameof(CashShiftCatOwnerDraw);
        public const string CashShiftCatOwnerContribution = nameof(CashShiftCatOwnerContribution);
        public const string CashShiftCatChange = nameof(CashShiftCatChange);
        public const string CashShiftCatGuestRefund = nameof(CashShiftCatGuestRefund);
        public const string CashShiftCatReceiptRefund = nameof(CashShiftCatReceiptRefund);
        public const string CashShiftCatOther = nameof(CashShiftCatOther);
        public const string CashShiftDepositDoc = nameof(CashShiftDepositDoc);
        public const string CashShiftSupplierHint = nameof(CashShiftSupplierHint);
        public const string CashShiftSupplierLinked = nameof(CashShiftSupplierLinked);
        public const string CashShiftSupplierUnlink = nameof(CashShiftSupplierUnlink);
        public const string CashShiftPrintSlip = nameof(CashShiftPrintSlip);
        /// <summary>
        /// CashShiftPayable keys run from Posted to Note, six in all. None of them begins with
        /// "CashShiftPay" followed by "out", so CashShiftSupplierPayout is not caught by a test on
        /// "CashShiftPayable".
        /// </summary>
        public const string CashShiftPayablePosted = nameof(CashShiftPayablePosted);
        public const string CashShiftPayableNoRights = nameof(CashShiftPayableNoRights);
        public const string CashShiftPayableNotSupplier = nameof(CashShiftPayableNotSupplier);
        public const string CashShiftPayableOffline = nameof(CashShiftPayableOffline);
        public const string CashShiftPayableFailed = nameof(CashShiftPayableFailed);
        public const string CashShiftPayableNote = nameof(CashShiftPayableNote);
        /// <summary>
        /// Seven keys from CashShiftSlipTitle to CashShiftSlipSignGot share "CashShiftSlip".
        /// CashShiftPrintSlip is not among them: it begins "CashShiftPrint", like
        /// CashShiftPrintReport, CashShiftPrintedOk and CashShiftPrintQueued.
        /// </summary>
        public const string CashShiftSlipTitle = nameof(CashShiftSlipTitle);
        public const string CashShiftSlipType = nameof(CashShiftSlipType);
        public const string CashShiftSlipCounterparty = nameof(CashShiftSlipCounterparty);
        public const string CashShiftSlipDocNumber = nameof(CashShiftSlipDocNumber);
        public const string CashShiftSlipComment = nameof(CashShiftSlipComment);
        public const string CashShiftSlipSignGave = nameof(CashShiftSlipSignGave);
        public const string CashShiftSlipSignGot = nameof(CashShiftSlipSignGot);
        public const string CashShiftPrintReport = nameof(CashShiftPrintReport);
        public const string CashShiftPrintedOk = nameof(CashShiftPrintedOk);
        public const string CashShiftPrintQueued = nameof(CashShiftPrintQueued);
        public const string CashShiftShiftBlindNote = nameof(CashShiftShiftBlindNote);
        public const string CashShiftShiftCloseAsk = nameof(CashShiftShiftCloseAsk);
        public const string CashShiftShiftCloseAskCancel = nameof(CashShiftShiftCloseAskCancel);
        /// <summary>
        /// CashShiftRecountBody is a prefix of CashShiftRecountBodyBlind, so the two need exact
        /// comparison. CashShiftShiftBlindNote also carries "Blind" but shares no prefix with them
        /// beyond "CashShift".
        /// </summary>
        public const string CashShiftRecountTitle = nameof(CashShiftRecountTitle);
        public const string CashShiftRecountBody = nameof(CashShiftRecountBody);
        public const string CashShiftRecountBodyBlind = nameof(CashShiftRecountBodyBlind);
        public const string CashShiftRecountFirst = nameof(CashShiftRecountFirst);
        public const string CashShiftReasonLabel = nameof(CashShiftReasonLabel);
        public const string CashShiftReasonPlaceholder = nameof(CashShiftReasonPlaceholder);
        public const string CashShiftReasonRequired = nameof(CashShiftReasonRequired);
        /// <summary>
        /// Thirteen keys begin "CashShiftCount". None of them is the bare "CashShiftCount", so a
        /// lookup under that exact text finds no constant here.
        /// </summary>
        public const string CashShiftCountBills = nameof(CashShiftCountBills);
        public const string CashShiftCountCoins = nameof(CashShiftCountCoins);
        public const string CashShiftCountRest = nameof(CashShiftCountRest);
        public const string CashShiftCountRestHint = nameof(CashShiftCountRestHint);
        public const string CashShiftCountTotal = nameof(CashShiftCountTotal);
        public const string CashShiftCountAria = nameof(CashShiftCountAria);
        public const string CashShiftCountMinus = nameof(CashShiftCountMinus);
        public const string CashShiftCountPlus = nameof(CashShiftCountPlus);
        public const string CashShiftCountManual = nameof(CashShiftCountManual);
        public const string CashShiftCountByDenomination = nameof(CashShiftCountByDenomination);
        public const string CashShiftCountClear = nameof(CashShiftCountClear);
        public const string CashShiftCountNoTable = nameof(CashShiftCountNoTable);
        public const string CashShiftCountInvalid = nameof(CashShiftCountInvalid);

        /// <summary>
        /// Gift-card keys here carry "StoredValueGc", and debt keys carry "StoredValueDebt".
        /// StoredValuePinApproveHintDebt ends in "Debt" but starts with "StoredValuePin", so a
        /// prefix test on "StoredValueDebt" leaves it out.
        /// </summary>
        public const string StoredValueGcPayMethod = nameof(StoredValueGcPayMethod);
        public const string StoredValueGcCodePlaceholder = nameof(StoredValueGcCodePlaceholder);
        public const string StoredValueGcLookupBtn = nameof(StoredValueGcLookupBtn);
        public const string StoredValueGcCardLabel = nameof(StoredValueGcCardLabel);
        public const string StoredValueGcBalanceLabel = nameof(StoredValueGcBalanceLabel);
        public const string StoredValueGcExpiresLabel = nameof(StoredValueGcExpiresLabel);
        public const string StoredValueGcAmountLabel = nameof(StoredValueGcAmountLabel);
        public const string StoredValueGcConfirm = nameof(StoredValueGcConfirm);
        public const string StoredValueGcTicketLabel = nameof(StoredValueGcTicketLabel);
        public const string StoredValueGcApplied = nameof(StoredValueGcApplied);
        public const string StoredValueGcRemaining = nameof(StoredValueGcRemaining);
        public const string StoredValueGcNothingDue = nameof(StoredValueGcNothingDue);
        /// <summary>
        /// Six "StoredValueGcErr" keys. The corporate set further down uses "StoredValueCorpErr"
        /// and has its own six, so an error key from one set never equals a key from the other,
        /// even where the ending matches.
        /// </summary>
        public const string StoredValueGcErrNotFound = nameof(StoredValueGcErrNotFound);
        public const string StoredValueGcErrDisabled = nameof(StoredValueGcErrDisabled);
        public const string StoredValueGcErrExpired = nameof(StoredValueGcErrExpired);
        public const string StoredValueGcErrEmpty = nameof(StoredValueGcErrEmpty);
        public const string StoredValueGcErrCurrency = nameof(StoredValueGcErrCurrency);
        public const string StoredValueGcErrGeneric = nameof(StoredValueGcErrGeneric);
        public const string StoredValueDebtPayMethod = nameof(StoredValueDebtPayMethod);
        public const string StoredValueDebtTitle = nameof(StoredValueDebtTitle);
        public const string StoredValueDebtSearchPlaceholder = nameof(StoredValueDebtSearchPlaceholder);
        public const string StoredValueDebtNoMatches = nameof(StoredValueDebtNoMatches);
        public const string StoredValueDebtNoName = nameof(StoredValueDebtNoName);
        public const string StoredValueDebtNewGuest = nameof(StoredValueDebtNewGuest);
        public const string StoredValueDebtPhonePlaceholder = nameof(StoredValueDebtPhonePlaceholder);
        public const string StoredValueDebtNamePlaceholder = nameof(StoredValueDebtNamePlaceholder);
        public const string StoredValueDebtCreateGuest = nameof(StoredValueDebtCreateGuest);
        public const string StoredValueDebtPhoneInvalid = nameof(StoredValueDebtPhoneInvalid);
        public const string StoredValueDebtChangeGuest = nameof(StoredValueDebtChangeGuest);
        public const string StoredValueDebtBalanceLabel = nameof(StoredValueDebtBalanceLabel);
        public const string StoredValueDebtLimitLabel = nameof(StoredValueDebtLimitLabel);
        public const string StoredValueDebtAmountLabel = nameof(StoredValueDebtAmountLabel);
        public const string StoredValueDebtLimitExceeded = nameof(StoredValueDebtLimitExceeded);
        public const string StoredValueDebtLimitExceededSelf = nameof(StoredValueDebtLimitExceededSelf);
        public const string StoredValueDebtHint = nameof(StoredValueDebtHint);
        public const string StoredValueDebtConfirm = nameof(StoredValueDebtConfirm);
        public const string StoredValueDebtApplied = nameof(StoredValueDebtApplied);
        public const string StoredValueDebtError = nameof(StoredValueDebtError);
        public const string StoredValueDebtNothingDue = nameof(StoredValueDebtNothingDue);
        public const string StoredValuePinApproveHintDebt = nameof(StoredValuePinApproveHintDebt);

        /// <summary>
        /// Nine keys beginning "StoredValueDebt"; StoredValueDebtNoDebtors is the only one of them
        /// without "Repay" in its name. A test on "StoredValueDebt" also matches every debt key in
        /// the previous run.
        /// </summary>
        public const string StoredValueDebtRepayAction = nameof(StoredValueDebtRepayAction);
        public const string StoredValueDebtRepayTitle = nameof(StoredValueDebtRepayTitle);
        public const string StoredValueDebtNoDebtors = nameof(StoredValueDebtNoDebtors);
        public const string StoredValueDebtRepayAmountLabel = nameof(StoredValueDebtRepayAmountLabel);
        public const string StoredValueDebtRepayAmountRequired = nameof(StoredValueDebtRepayAmountRequired);
        public const string StoredValueDebtRepayTooMuch = nameof(StoredValueDebtRepayTooMuch);
        public const string StoredValueDebtRepayConfirm = nameof(StoredValueDebtRepayConfirm);
        public const string StoredValueDebtRepayDone = nameof(StoredValueDebtRepayDone);
        public const string StoredValueDebtRepayReceiptLine = nameof(StoredValueDebtRepayReceiptLine);

        /// <summary>
        /// StoredValueGcSaleAmountLabel and StoredValueGcAmountLabel differ only by "Sale".
        /// "StoredValueGcSale" is not a prefix of StoredValueGcSellAction or
        /// StoredValueGcSellTitle, which use "Sell", so a sale prefix test must check both
        /// spellings.
        /// </summary>
        public const string StoredValueGcSellAction = nameof(StoredValueGcSellAction);
        public const string StoredValueGcSellTitle = nameof(StoredValueGcSellTitle);
        public const string StoredValueGcSaleAmountLabel = nameof(StoredValueGcSaleAmountLabel);
        public const string StoredValueGcSaleAmountRequired = nameof(StoredValueGcSaleAmountRequired);
        public const string StoredValueGcSaleEmailLabel = nameof(StoredValueGcSaleEmailLabel);
        public const string StoredValueGcSaleEmailHint = nameof(StoredValueGcSaleEmailHint);
        public const string StoredValueGcSaleLiabilityHint = nameof(StoredValueGcSaleLiabilityHint);
        public const string StoredValueGcSaleConfirm = nameof(StoredValueGcSaleConfirm);
        public const string StoredValueGcSaleIssued = nameof(StoredValueGcSaleIssued);
        public const string StoredValueGcSaleIssuedEmailed = nameof(StoredValueGcSaleIssuedEmailed);
        public const string StoredValueGcSaleError = nameof(StoredValueGcSaleError);
        public const string StoredValueGcSaleDone = nameof(StoredValueGcSaleDone);
        public const string StoredValueGcSaleReceiptLine = nameof(StoredValueGcSaleReceiptLine);
        public const string StoredValueGcCodeOnceWarning = nameof(StoredValueGcCodeOnceWarning);
        public const string StoredValueGcCouponCode = nameof(StoredValueGcCouponCode);
        public const string StoredValueGcCouponAmount = nameof(StoredValueGcCouponAmount);
        /// <summary>
        /// Eighteen keys begin "StoredValueCorp". Each is separate from the "StoredValueGc" key
        /// with the same ending, for example StoredValueCorpLookupBtn and StoredValueGcLookupBtn.
        /// </summary>
        public const string StoredValueCorpPayMethod = nameof(StoredValueCorpPayMethod);
        public const string StoredValueCorpCodePlaceholder = nameof(StoredValueCorpCodePlaceholder);
        public const string StoredValueCorpLookupBtn = nameof(StoredValueCorpLookupBtn);
        public const string StoredValueCorpEmployeeLabel = nameof(StoredValueCorpEmployeeLabel);
        public const string StoredValueCorpCompanyLabel = nameof(StoredValueCorpCompanyLabel);
        public const string StoredValueCorpBalanceLabel = nameof(StoredValueCorpBalanceLabel);
        public const string StoredValueCorpSpendableToday = nameof(StoredValueCorpSpendableToday);
        public const string StoredValueCorpAmountLabel = nameof(StoredValueCorpAmountLabel);
        public const string StoredValueCorpConfirm = nameof(StoredValueCorpConfirm);
        public const string StoredValueCorpTicketLabel = nameof(StoredValueCorpTicketLabel);
        public const string StoredValueCorpAlreadyApplied = nameof(StoredValueCorpAlreadyApplied);
        public const string StoredValueCorpNothingDue = nameof(StoredValueCorpNothingDue);
        public const string StoredValueCorpErrNotFound = nameof(StoredValueCorpErrNotFound);
        public const string StoredValueCorpErrInactive = nameof(StoredValueCorpErrInactive);
        public const string StoredValueCorpErrInsufficient = nameof(StoredValueCorpErrInsufficient);
        public const string StoredValueCorpErrOverAllowance = nameof(StoredValueCorpErrOverAllowance);
        public const string StoredValueCorpErrOverCreditLimit = nameof(StoredValueCorpErrOverCreditLimit);
        public const string StoredValueCorpErrGeneric = nameof(StoredValueCorpErrGeneric);
        /// <summary>
        /// StoredValueShiftRequired and StoredValueOrderLoading start with "StoredValue" but with
        /// neither "StoredValueGc" nor "StoredValueCorp". PosShiftRequired, declared with the shift
        /// keys, is a different value.
        /// </summary>
        public const string StoredValueShiftRequired = nameof(StoredValueShiftRequired);
        public const string StoredValueOrderLoading = nameof(StoredValueOrderLoading);

        /// <summary>
        /// Twenty-nine keys begin "Sync". SyncHealthWindow is a prefix of SyncHealthWindowUnknown
        /// and SyncHealthWindowClosed, and SyncHealthMoney is a prefix of SyncHealthMoneyUnknown,
        /// so these need exact comparison.
        /// </summary>
        public const string SyncPaymentUncertain = nameof(SyncPaymentUncertain);
        public const string SyncJournalWriteFailed = nameof(SyncJournalWriteFailed);
        public const string SyncCheckingPayment = nameof(SyncCheckingPayment);
        public const string SyncFailed = nameof(SyncFailed);
        public const string SyncAcknowledge = nameof(SyncAcknowledge);
        public const string SyncDiscard = nameof(SyncDiscard);
        public const string SyncDiscardConfirm = nameof(SyncDiscardConfirm);
        public const string SyncKeep = nameof(SyncKeep);
        /// <summary>
        /// SyncDiscard is a prefix of SyncDiscardConfirm. SyncKeep and SyncAcknowledge share
        /// nothing with it beyond "Sync".
        /// </summary>
        public const string SyncEditPending = nameof(SyncEditPending);
        public const string SyncCopyFrom = nameof(SyncCopyFrom);
        public const string SyncLoadFailed = nameof(SyncLoadFailed);
        public const string SyncShiftPendingSync = nameof(SyncShiftPendingSync);
        public const string SyncShiftCloseOffline = nameof(SyncShiftCloseOffline);
        public const string SyncShiftClosedPendingZ = nameof(SyncShiftClosedPendingZ);
        /// <summary>
        /// The SyncHealth keys run from SyncHealthQueue to SyncHealthLastCloudUnknown.
        /// SyncShiftPendingSync, declared just above, also ends with "Sync" but does not begin with
        /// "SyncHealth". SyncHealthLastCloud is itself a prefix of SyncHealthLastCloudUnknown.
        /// </summary>
        public const string SyncHealthQueue = nameof(SyncHealthQueue);
        public const string SyncHealthMoney = nameof(SyncHealthMoney);
        public const string SyncHealthMoneyUnknown = nameof(SyncHealthMoneyUnknown);
        public const string SyncHealthUncertain = nameof(SyncHealthUncertain);
        public const string SyncHealthBridge = nameof(SyncHealthBridge);
        public const string SyncHealthWindow = nameof(SyncHealthWindow);
        public const string SyncHealthWindowUnknown = nameof(SyncHealthWindowUnknown);
        public const string SyncHealthWindowClosed = nameof(SyncHealthWindowClosed);
        public const string SyncHealthRenew = nameof(SyncHealthRenew);
        public const string SyncHealthStorageLow = nameof(SyncHealthStorageLow);
        public const string SyncHealthIncomplete = nameof(SyncHealthIncomplete);
        public const string SyncHealthLastCloud = nameof(SyncHealthLastCloud);
        public const string SyncHealthLastCloudUnknown = nameof(SyncHealthLastCloudUnknown);
        /// <summary>
        /// SyncAttentionMore and SyncAttentionLess are the only two keys with "SyncAttention". No
        /// third key exists in this class for a neutral state.
        /// </summary>
        public const string SyncAttentionMore = nameof(SyncAttentionMore);
        public const string SyncAttentionLess = nameof(SyncAttentionLess);

        /// <summary>
        /// Two keys beginning "RefundRestock". They start with "Refund", unlike the "PosRefund",
        /// "SvRefund" and "WinRefund" keys, so a "Refund" prefix test matches only these two.
        /// </summary>
        public const string RefundRestockLabel = nameof(RefundRestockLabel);
        public const string RefundRestockHint = nameof(RefundRestockHint);

        /// <summary>
        /// This run of keys beginning "Bill" ends at BillBlockOtherLocation. BillBillAction and
        /// BillBillTitle repeat the word as written, so "BillAction" or "BillTitle" would match
        /// neither.
        /// </summary>
        public const string BillBillAction = nameof(BillBillAction);
        public const string BillTransferAction = nameof(BillTransferAction);
        public const string BillPrecheckPrintedAt = nameof(BillPrecheckPrintedAt);
        public const string BillBillTitle = nameof(BillBillTitle);
        public const string BillOrderLabel = nameof(BillOrderLabel);
        public const string BillTableLabel = nameof(BillTableLabel);
        public const string BillWaiterLabel = nameof(BillWaiterLabel);
        public const string BillSubtotal = nameof(BillSubtotal);
        public const string BillDiscount = nameof(BillDiscount);
        public const string BillServiceFee = nameof(BillServiceFee);
        public const string BillDeliveryFee = nameof(BillDeliveryFee);
        public const string BillPackagingFee = nameof(BillPackagingFee);
        public const string BillTip = nameof(BillTip);
        /// <summary>
        /// BillTotal is a separate value from PosTotal and PosGrandTotal; text supplied under one
        /// key is not visible under the others. BillTip is likewise separate from PosTip.
        /// </summary>
        public const string BillTotal = nameof(BillTotal);
        public const string BillPaid = nameof(BillPaid);
        public const string BillRemaining = nameof(BillRemaining);
        public const string BillPaidProgress = nameof(BillPaidProgress);
        public const string BillFullyPaid = nameof(BillFullyPaid);
        public const string BillEmptyBill = nameof(BillEmptyBill);
        public const string BillLoading = nameof(BillLoading);
        public const string BillLoadFailed = nameof(BillLoadFailed);
        public const string BillClose = nameof(BillClose);
        public const string BillPayAction = nameof(BillPayAction);
        public const string BillPrintAction = nameof(BillPrintAction);
        /// <summary>
        /// BillPrinting, BillPrintedOk and BillPrintedOnRegister begin with "BillPrint", as do
        /// BillPrintAction, BillPrintQueued and BillPrintFailed. BillPrintLangAction,
        /// BillPrintLangTitle and BillPrintLangBoth, declared later, match that prefix too, so it
        /// covers nine keys.
        /// </summary>
        public const string BillPrinting = nameof(BillPrinting);
        public const string BillPrintedOk = nameof(BillPrintedOk);
        public const string BillPrintedOnRegister = nameof(BillPrintedOnRegister);
        public const string BillPrintQueued = nameof(BillPrintQueued);
        public const string BillPrintFailed = nameof(BillPrintFailed);
        public const string BillRetry = nameof(BillRetry);
        /// <summary>
        /// Four BillReason keys. BillReasonNoBridge is distinct from DiagReasonNoBridge,
        /// PrintDocsTestNoBridge, PosFiscalOfflineNoBridge and WinBridgeCardNoBridge, though all
        /// end with "NoBridge".
        /// </summary>
        public const string BillReasonNoPrinter = nameof(BillReasonNoPrinter);
        public const string BillReasonNoBridge = nameof(BillReasonNoBridge);
        public const string BillReasonRegisterNoText = nameof(BillReasonRegisterNoText);
        public const string BillReasonOffline = nameof(BillReasonOffline);
        public const string BillPrecheckMarkFailed = nameof(BillPrecheckMarkFailed);
        public const string BillPaperTitle = nameof(BillPaperTitle);
        public const string BillPaperDate = nameof(BillPaperDate);
        public const string BillPaperNotFiscal = nameof(BillPaperNotFiscal);
        public const string BillPrintLangAction = nameof(BillPrintLangAction);
        public const string BillPrintLangTitle = nameof(BillPrintLangTitle);
        public const string BillPrintLangBoth = nameof(BillPrintLangBoth);
        /// <summary>
        /// Six BillQr keys. BillQrNoTable, PosNoTable, BillBlockNoTable and CashShiftCountNoTable
        /// all end with "NoTable" but are four different keys.
        /// </summary>
        public const string BillQrAction = nameof(BillQrAction);
        public const string BillQrTitle = nameof(BillQrTitle);
        public const string BillQrHint = nameof(BillQrHint);
        public const string BillQrProviderUnknown = nameof(BillQrProviderUnknown);
        public const string BillQrProviderOff = nameof(BillQrProviderOff);
        public const string BillQrNoTable = nameof(BillQrNoTable);
        /// <summary>
        /// BillGuestAmountMayDiffer and the four BillGuestDiff keys share "BillGuest".
        /// "BillGuestDiff" is not a prefix of BillGuestAmountMayDiffer, because the word after
        /// "BillGuest" differs.
        /// </summary>
        public const string BillGuestAmountMayDiffer = nameof(BillGuestAmountMayDiffer);
        public const string BillGuestDiffTax = nameof(BillGuestDiffTax);
        public const string BillGuestDiffManualDiscount = nameof(BillGuestDiffManualDiscount);
        public const string BillGuestDiffCoupon = nameof(BillGuestDiffCoupon);
        public const string BillGuestDiffDelivery = nameof(BillGuestDiffDelivery);
        /// <summary>
        /// Ten keys begin "BillTransfer". BillCancel, declared between them, does not begin with
        /// "BillTransfer", so a prefix scan for the transfer keys skips it although it sits inside
        /// the run.
        /// </summary>
        public const string BillTransferTitle = nameof(BillTransferTitle);
        public const string BillTransferFrom = nameof(BillTransferFrom);
        public const string BillTransferFree = nameof(BillTransferFree);
        public const string BillTransferBusy = nameof(BillTransferBusy);
        public const string BillTransferBusyHint = nameof(BillTransferBusyHint);
        public const string BillTransferNone = nameof(BillTransferNone);
        public const string BillTransferConfirm = nameof(BillTransferConfirm);
        public const string BillTransferConfirmAction = nameof(BillTransferConfirmAction);
        public const string BillCancel = nameof(BillCancel);
        public const string BillTransferDone = nameof(BillTransferDone);
        public const string BillTransferUnconfirmed = nameof(BillTransferUnconfirmed);
        /// <summary>
        /// Six BillBlock keys. MoveLinesErrTerminal and MoveLinesErrAggregator, later, have similar
        /// endings but are separate values from BillBlockTerminal and BillBlockAggregator.
        /// </summary>
        public const string BillBlockTerminal = nameof(BillBlockTerminal);
        public const string BillBlockPaid = nameof(BillBlockPaid);
        public const string BillBlockAggregator = nameof(BillBlockAggregator);
        public const string BillBlockNoTable = nameof(BillBlockNoTable);
        public const string BillBlockSameTable = nameof(BillBlockSameTable);
        public const string BillBlockOtherLocation = nameof(BillBlockOtherLocation);

        /// <summary>
        /// Thirty-four keys begin "CardCharge". Among them, CardChargeUnknownTitle and
        /// CardChargeUnknownBody share "CardChargeUnknown", which does not prefix
        /// CardChargeRecoveryUnknown.
        /// </summary>
        public const string CardChargeTitle = nameof(CardChargeTitle);
        public const string CardChargeViaTerminal = nameof(CardChargeViaTerminal);
        public const string CardChargeCharging = nameof(CardChargeCharging);
        public const string CardChargeChargingHint = nameof(CardChargeChargingHint);
        public const string CardChargeReconciling = nameof(CardChargeReconciling);
        public const string CardChargeDeclined = nameof(CardChargeDeclined);
        public const string CardChargeUnavailable = nameof(CardChargeUnavailable);
        public const string CardChargeReasonPrefix = nameof(CardChargeReasonPrefix);
        public const string CardChargeRetry = nameof(CardChargeRetry);
        public const string CardChargeOtherMethod = nameof(CardChargeOtherMethod);
        public const string CardChargeUnknownTitle = nameof(CardChargeUnknownTitle);
        public const string CardChargeUnknownBody = nameof(CardChargeUnknownBody);
        public const string CardChargeManualBody = nameof(CardChargeManualBody);
        public const string CardChargePaid = nameof(CardChargePaid);
        public const string CardChargeNotPaid = nameof(CardChargeNotPaid);
        /// <summary>
        /// Eight keys begin "CardChargeRecovery". CardChargeRecoveryDismiss is a prefix of
        /// CardChargeRecoveryDismissHint, so only exact comparison separates them.
        /// </summary>
        public const string CardChargeRecoveryChecking = nameof(CardChargeRecoveryChecking);
        public const string CardChargeRecoveryApproved = nameof(CardChargeRecoveryApproved);
        public const string CardChargeRecoveryUnknown = nameof(CardChargeRecoveryUnknown);
        public const string CardChargeRecoveryDeclined = nameof(CardChargeRecoveryDeclined);
        public const string CardChargeRecoveryDismiss = nameof(CardChargeRecoveryDismiss);
        public const string CardChargeRecoveryDismissHint = nameof(CardChargeRecoveryDismissHint);
        public const string CardChargeRecoveryTipIncluded = nameof(CardChargeRecoveryTipIncluded);
        public const string CardChargeRecoveryTipUnknown = nameof(CardChargeRecoveryTipUnknown);
        public const string CardChargeLater = nameof(CardChargeLater);
        public const string CardChargeClose = nameof(CardChargeClose);
        public const string CardChargeReused = nameof(CardChargeReused);
        public const string CardChargeReaderTipUnrecorded = nameof(CardChargeReaderTipUnrecorded);
        public const string CardChargeTerminalUnreachable = nameof(CardChargeTerminalUnreachable);
        public const string CardChargeManual = nameof(CardChargeManual);
        public const string CardChargeManualHint = nameof(CardChargeManualHint);
        /// <summary>
        /// Four CardChargeJournal keys. CardChargeJournalWriteFailed and SyncJournalWriteFailed are
        /// two values with the same ending, as are CardChargeJournalDiscard and SyncDiscard in
        /// their last word.
        /// </summary>
        public const string CardChargeJournalWriteFailed = nameof(CardChargeJournalWriteFailed);
        public const string CardChargeJournalReadFailed = nameof(CardChargeJournalReadFailed);
        public const string CardChargeJournalCorrupt = nameof(CardChargeJournalCorrupt);
        public const string CardChargeJournalDiscard = nameof(CardChargeJournalDiscard);

        /// <summary>
        /// Twenty-five keys begin "MoveLines". MoveLinesLines repeats the word as written.
        /// MoveLinesOpen is a prefix of MoveLinesOpenBills, so those two need exact comparison.
        /// </summary>
        public const string MoveLinesOpen = nameof(MoveLinesOpen);
        public const string MoveLinesTitle = nameof(MoveLinesTitle);
        public const string MoveLinesHint = nameof(MoveLinesHint);
        public const string MoveLinesLines = nameof(MoveLinesLines);
        public const string MoveLinesTarget = nameof(MoveLinesTarget);
        public const string MoveLinesOpenBills = nameof(MoveLinesOpenBills);
        public const string MoveLinesFreeTables = nameof(MoveLinesFreeTables);
        public const string MoveLinesNoTargets = nameof(MoveLinesNoTargets);
        public const string MoveLinesSentTag = nameof(MoveLinesSentTag);
        public const string MoveLinesConfirm = nameof(MoveLinesConfirm);
        public const string MoveLinesCancel = nameof(MoveLinesCancel);
        public const string MoveLinesStale = nameof(MoveLinesStale);
        public const string MoveLinesDone = nameof(MoveLinesDone);
        public const string MoveLinesDuplicate = nameof(MoveLinesDuplicate);
        public const string MoveLinesGeneric = nameof(MoveLinesGeneric);
        public const string MoveLinesOffline = nameof(MoveLinesOffline);
        /// <summary>
        /// There are nine MoveLinesErr keys, from Terminal to Empty. MoveLinesStale,
        /// MoveLinesDuplicate, MoveLinesGeneric and MoveLinesOffline do not carry "Err", so a
        /// "MoveLinesErr" prefix test misses them.
        /// </summary>
        public const string MoveLinesErrTerminal = nameof(MoveLinesErrTerminal);
        public const string MoveLinesErrAggregator = nameof(MoveLinesErrAggregator);
        public const string MoveLinesErrPartials = nameof(MoveLinesErrPartials);
        public const string MoveLinesErrAdvances = nameof(MoveLinesErrAdvances);
        public const string MoveLinesErrCorporate = nameof(MoveLinesErrCorporate);
        public const string MoveLinesErrLoyalty = nameof(MoveLinesErrLoyalty);
        public const string MoveLinesErrFamily = nameof(MoveLinesErrFamily);
        public const string MoveLinesErrOnline = nameof(MoveLinesErrOnline);
        public const string MoveLinesErrEmpty = nameof(MoveLinesErrEmpty);

        /// <summary>
        /// Three keys beginning "OrderType". No enum or numeric code is attached to them in this
        /// class.
        /// </summary>
        public const string OrderTypeDineIn = nameof(OrderTypeDineIn);
        public const string OrderTypePickup = nameof(OrderTypePickup);
        public const string OrderTypeDelivery = nameof(OrderTypeDelivery);

        /// <summary>
        /// Twenty-three keys begin "TableStatus". TableStatusFree and TableStatusMarkFree are
        /// separate values, as are TableStatusClosed and TableStatusMarkClosed, and
        /// TableStatusSeatAnyway and TableStatusSeatAnywayClosed. The latter pair also shares a
        /// prefix.
        /// </summary>
        public const string TableStatusCleaning = nameof(TableStatusCleaning);
        public const string TableStatusClosed = nameof(TableStatusClosed);
        public const string TableStatusFree = nameof(TableStatusFree);
        public const string TableStatusMarkFree = nameof(TableStatusMarkFree);
        public const string TableStatusMarkCleaning = nameof(TableStatusMarkCleaning);
        public const string TableStatusMarkClosed = nameof(TableStatusMarkClosed);
        public const string TableStatusReopen = nameof(TableStatusReopen);
        public const string TableStatusAutoHint = nameof(TableStatusAutoHint);
        public const string TableStatusSaveError = nameof(TableStatusSaveError);
        public const string TableStatusLoadError = nameof(TableStatusLoadError);
        public const string TableStatusSeatAnywayClosed = nameof(TableStatusSeatAnywayClosed);
        public const string TableStatusSeatAnyway = nameof(TableStatusSeatAnyway);
        public const string TableStatusReservationSoon = nameof(TableStatusReservationSoon);
        public const string TableStatusZoomIn = nameof(TableStatusZoomIn);
        public const string TableStatusZoomOut = nameof(TableStatusZoomOut);
        public const string TableStatusFitAll = nameof(TableStatusFitAll);
        public const string TableStatusPlanLoadFailed = nameof(TableStatusPlanLoadFailed);
        public const string TableStatusRetry = nameof(TableStatusRetry);
        public const string TableStatusEditScheme = nameof(TableStatusEditScheme);
        /// <summary>
        /// The four TableStatusKind keys, Room, Bed, Bar and Kitchen, also begin with
        /// "TableStatus". A prefix test on that word does not separate them from the other keys in
        /// the run.
        /// </summary>
        public const string TableStatusKindRoom = nameof(TableStatusKindRoom);
        public const string TableStatusKindBed = nameof(TableStatusKindBed);
        public const string TableStatusKindBar = nameof(TableStatusKindBar);
        public const string TableStatusKindKitchen = nameof(TableStatusKindKitchen);

        /// <summary>
        /// Seven keys beginning "Void". PosPinApproveHintVoid and AutonomyApproveHintVoid contain
        /// the word but do not start with it.
        /// </summary>
        public const string VoidTitle = nameof(VoidTitle);
        public const string VoidReasonLabel = nameof(VoidReasonLabel);
        public const string VoidWasteOption = nameof(VoidWasteOption);
        public const string VoidWasteHint = nameof(VoidWasteHint);
        public const string VoidReturnOption = nameof(VoidReturnOption);
        public const string VoidReturnHint = nameof(VoidReturnHint);
        public const string VoidConfirm = nameof(VoidConfirm);

        /// <summary>
        /// Ten keys beginning "TipAfter". As strings they are unrelated to PosTip, BillTip,
        /// CashShiftTips and the ServiceTips keys; each is its own value.
        /// </summary>
        public const string TipAfterOpen = nameof(TipAfterOpen);
        public const string TipAfterTitle = nameof(TipAfterTitle);
        public const string TipAfterHint = nameof(TipAfterHint);
        public const string TipAfterCustom = nameof(TipAfterCustom);
        public const string TipAfterMethod = nameof(TipAfterMethod);
        public const string TipAfterConfirm = nameof(TipAfterConfirm);
        public const string TipAfterDone = nameof(TipAfterDone);
        public const string TipAfterLine = nameof(TipAfterLine);
        public const string TipAfterOtherShift = nameof(TipAfterOtherShift);
        public const string TipAfterNotPaid = nameof(TipAfterNotPaid);

        /// <summary>
        /// This run holds one hundred ninety-six keys beginning "Service", from ServiceBadgeHint to
        /// ServiceReceiptsReset. Subgroups follow the next word of each name, such as
        /// ServiceRepeat, ServiceItemEdit, ServiceMenuPeriod and ServiceManage. No blank line
        /// separates them, so only the names show where a subgroup ends.
        /// </summary>
        public const string ServiceBadgeHint = nameof(ServiceBadgeHint);
        public const string ServiceBadgeInvalid = nameof(ServiceBadgeInvalid);
        public const string ServiceRepeatRound = nameof(ServiceRepeatRound);
        public const string ServiceRepeatNothingSent = nameof(ServiceRepeatNothingSent);
        public const string ServiceRepeatNothingToCopy = nameof(ServiceRepeatNothingToCopy);
        public const string ServiceRepeatConfirmTitle = nameof(ServiceRepeatConfirmTitle);
        public const string ServiceRepeatConfirmHint = nameof(ServiceRepeatConfirmHint);
        public const string ServiceRepeatConfirmOk = nameof(ServiceRepeatConfirmOk);
        public const string ServiceRepeatSkippedHead = nameof(ServiceRepeatSkippedHead);
        public const string ServiceRepeatGuest = nameof(ServiceRepeatGuest);
        /// <summary>
        /// ServiceRepeatReasonWeight, ServiceRepeatReasonMark, ServiceRepeatReasonVariant and
        /// ServiceRepeatReasonUnavailable are four values. No constant named ServiceRepeatReason
        /// exists, so a lookup under the bare prefix finds nothing here.
        /// </summary>
        public const string ServiceRepeatReasonWeight = nameof(ServiceRepeatReasonWeight);
        public const string ServiceRepeatReasonMark = nameof(ServiceRepeatReasonMark);
        public const string ServiceRepeatReasonVariant = nameof(ServiceRepeatReasonVariant);
        public const string ServiceRepeatReasonUnavailable = nameof(ServiceRepeatReasonUnavailable);
        public const string ServiceRepeatAdded = nameof(ServiceRepeatAdded);
        /// <summary>
        /// ServiceRefreshDone is a prefix of ServiceRefreshDonePending, so the two need exact
        /// comparison. ServiceRefreshData begins with "ServiceRefresh" too.
        /// </summary>
        public const string ServiceRefreshData = nameof(ServiceRefreshData);
        public const string ServiceRefreshOffline = nameof(ServiceRefreshOffline);
        public const string ServiceRefreshFailed = nameof(ServiceRefreshFailed);
        public const string ServiceRefreshDone = nameof(ServiceRefreshDone);
        public const string ServiceRefreshDonePending = nameof(ServiceRefreshDonePending);
        public const string ServiceCodeEntryTitle = nameof(ServiceCodeEntryTitle);
        public const string ServiceCodeEntryHint = nameof(ServiceCodeEntryHint);
        /// <summary>
        /// Twenty-one keys begin "ServiceItemEdit". ServiceItemEditPriceHere and
        /// ServiceItemEditPriceAll are paired only by name, as are ServiceItemEditHintHere and
        /// ServiceItemEditHintAll. No code here derives one from the other.
        /// </summary>
        public const string ServiceItemEditTitle = nameof(ServiceItemEditTitle);
        public const string ServiceItemEditName = nameof(ServiceItemEditName);
        public const string ServiceItemEditNameTranslation = nameof(ServiceItemEditNameTranslation);
        public const string ServiceItemEditPriceHere = nameof(ServiceItemEditPriceHere);
        public const string ServiceItemEditPriceAll = nameof(ServiceItemEditPriceAll);
        public const string ServiceItemEditHintAll = nameof(ServiceItemEditHintAll);
        public const string ServiceItemEditHintHere = nameof(ServiceItemEditHintHere);
        public const string ServiceItemEditReset = nameof(ServiceItemEditReset);
        public const string ServiceItemEditOverride = nameof(ServiceItemEditOverride);
        public const string ServiceItemEditSave = nameof(ServiceItemEditSave);
        public const string ServiceItemEditCancel = nameof(ServiceItemEditCancel);
        public const string ServiceItemEditEmptyName = nameof(ServiceItemEditEmptyName);
        public const string ServiceItemEditBadPrice = nameof(ServiceItemEditBadPrice);
        public const string ServiceItemEditNoChange = nameof(ServiceItemEditNoChange);
        public const string ServiceItemEditSaved = nameof(ServiceItemEditSaved);
        public const string ServiceItemEditFailed = nameof(ServiceItemEditFailed);
        public const string ServiceItemEditNoRight = nameof(ServiceItemEditNoRight);
        public const string ServiceItemEditOffline = nameof(ServiceItemEditOffline);
        public const string ServiceItemEditNotFound = nameof(ServiceItemEditNotFound);
        /// <summary>
        /// ServiceItemEditPinHint and ServiceItemEditPinNoRight have the same endings as
        /// BarcodeBindPinHint and BarcodeBindPinNoRight, but all four are different values.
        /// </summary>
        public const string ServiceItemEditPinHint = nameof(ServiceItemEditPinHint);
        public const string ServiceItemEditPinNoRight = nameof(ServiceItemEditPinNoRight);
        /// <summary>
        /// ServiceItemStop is a prefix of ServiceItemStopToday, ServiceItemStopSaved,
        /// ServiceItemStopFailed and ServiceItemStopUnsupported. ServiceItemUnstop and
        /// ServiceItemUnstopSaved are not matched by it, because "Unstop" follows "Item".
        /// </summary>
        public const string ServiceItemStop = nameof(ServiceItemStop);
        public const string ServiceItemStopToday = nameof(ServiceItemStopToday);
        public const string ServiceItemUnstop = nameof(ServiceItemUnstop);
        public const string ServiceItemStopSaved = nameof(ServiceItemStopSaved);
        public const string ServiceItemUnstopSaved = nameof(ServiceItemUnstopSaved);
        public const string ServiceItemStopFailed = nameof(ServiceItemStopFailed);
        public const string ServiceItemStopUnsupported = nameof(ServiceItemStopUnsupported);
        /// <summary>
        /// Thirteen ServiceMenuPeriod keys end at ServiceMenuPeriodOffSchedule. The two
        /// ServiceScheduledDiscount keys that follow share none of that prefix.
        /// </summary>
        public const string ServiceMenuPeriodTitle = nameof(ServiceMenuPeriodTitle);
        public const string ServiceMenuPeriodHint = nameof(ServiceMenuPeriodHint);
        public const string ServiceMenuPeriodActive = nameof(ServiceMenuPeriodActive);
        public const string ServiceMenuPeriodRevert = nameof(ServiceMenuPeriodRevert);
        public const string ServiceMenuPeriodStarts = nameof(ServiceMenuPeriodStarts);
        public const string ServiceMenuPeriodEmpty = nameof(ServiceMenuPeriodEmpty);
        public const string ServiceMenuPeriodOffline = nameof(ServiceMenuPeriodOffline);
        public const string ServiceMenuPeriodFailed = nameof(ServiceMenuPeriodFailed);
        public const string ServiceMenuPeriodStale = nameof(ServiceMenuPeriodStale);
        public const string ServiceMenuPeriodSaved = nameof(ServiceMenuPeriodSaved);
        public const string ServiceMenuPeriodReverted = nameof(ServiceMenuPeriodReverted);
        public const string ServiceMenuPeriodPinHint = nameof(ServiceMenuPeriodPinHint);
        public const string ServiceMenuPeriodOffSchedule = nameof(ServiceMenuPeriodOffSchedule);
        public const string ServiceScheduledDiscountLine = nameof(ServiceScheduledDiscountLine);
        public const string ServiceScheduledDiscountRemove = nameof(ServiceScheduledDiscountRemove);
        /// <summary>
        /// Four ServiceComboSuggest keys, then ServiceTabNamePlaceholder. The ServiceStale keys
        /// follow, where ServiceStaleOne and ServiceStaleMany are separate values and no count is
        /// part of either name.
        /// </summary>
        public const string ServiceComboSuggestTitle = nameof(ServiceComboSuggestTitle);
        public const string ServiceComboSuggestHint = nameof(ServiceComboSuggestHint);
        public const string ServiceComboSuggestApply = nameof(ServiceComboSuggestApply);
        public const string ServiceComboSuggestDismiss = nameof(ServiceComboSuggestDismiss);
        public const string ServiceTabNamePlaceholder = nameof(ServiceTabNamePlaceholder);
        public const string ServiceStaleOne = nameof(ServiceStaleOne);
        public const string ServiceStaleMany = nameof(ServiceStaleMany);
        public const string ServiceStaleOldest = nameof(ServiceStaleOldest);
        public const string ServiceStaleHint = nameof(ServiceStaleHint);
        public const string ServiceStaleOpen = nameof(ServiceStaleOpen);
        public const string ServiceStaleHide = nameof(ServiceStaleHide);
        /// <summary>
        /// Seventeen keys begin "ServiceManage". ServiceManageBadge covers six of them.
        /// ServiceBadgeHint and ServiceBadgeInvalid, at the start of the Service run, are
        /// badge-named keys with a different prefix.
        /// </summary>
        public const string ServiceManageBtn = nameof(ServiceManageBtn);
        public const string ServiceManageTitle = nameof(ServiceManageTitle);
        public const string ServiceManageAuthHint = nameof(ServiceManageAuthHint);
        public const string ServiceManageAuthNoRights = nameof(ServiceManageAuthNoRights);
        public const string ServiceManageConfirm = nameof(ServiceManageConfirm);
        public const string ServiceManageDone = nameof(ServiceManageDone);
        public const string ServiceManageEmployee = nameof(ServiceManageEmployee);
        public const string ServiceManageNoEmployees = nameof(ServiceManageNoEmployees);
        public const string ServiceManageNewPin = nameof(ServiceManageNewPin);
        public const string ServiceManageSetPin = nameof(ServiceManageSetPin);
        public const string ServiceManagePinSaved = nameof(ServiceManagePinSaved);
        public const string ServiceManageBadgeTitle = nameof(ServiceManageBadgeTitle);
        public const string ServiceManageBadgePlaceholder = nameof(ServiceManageBadgePlaceholder);
        public const string ServiceManageBadgeSave = nameof(ServiceManageBadgeSave);
        public const string ServiceManageBadgeClear = nameof(ServiceManageBadgeClear);
        public const string ServiceManageBadgeSaved = nameof(ServiceManageBadgeSaved);
        public const string ServiceManageBadgeCleared = nameof(ServiceManageBadgeCleared);
        /// <summary>
        /// Eight keys begin "ServiceErr". ServiceErrGeneric, StoredValueGcErrGeneric,
        /// StoredValueCorpErrGeneric and AutonomyErrGeneric are four different values.
        /// ServiceErrBadgeTaken, ServiceErrBadgeInvalid and ServiceErrBadgeUnavailable form a run
        /// of three.
        /// </summary>
        public const string ServiceErrPinTaken = nameof(ServiceErrPinTaken);
        public const string ServiceErrPinInvalid = nameof(ServiceErrPinInvalid);
        public const string ServiceErrBadgeTaken = nameof(ServiceErrBadgeTaken);
        public const string ServiceErrBadgeInvalid = nameof(ServiceErrBadgeInvalid);
        public const string ServiceErrBadgeUnavailable = nameof(ServiceErrBadgeUnavailable);
        public const string ServiceErrNoRights = nameof(ServiceErrNoRights);
        public const string ServiceErrOutOfScope = nameof(ServiceErrOutOfScope);
        public const string ServiceErrGeneric = nameof(ServiceErrGeneric);
        /// <summary>
        /// ServiceLastReceipt is a prefix of ServiceLastReceiptNone and
        /// ServiceLastReceiptLoadFailed. ServiceReceiptCopy and the five ServiceCopy keys share
        /// nothing beyond "Service".
        /// </summary>
        public const string ServiceLastReceipt = nameof(ServiceLastReceipt);
        public const string ServiceLastReceiptNone = nameof(ServiceLastReceiptNone);
        public const string ServiceLastReceiptLoadFailed = nameof(ServiceLastReceiptLoadFailed);
        public const string ServiceReceiptCopy = nameof(ServiceReceiptCopy);
        public const string ServiceCopyTitle = nameof(ServiceCopyTitle);
        public const string ServiceCopyPayOther = nameof(ServiceCopyPayOther);
        public const string ServiceCopyChange = nameof(ServiceCopyChange);
        public const string ServiceCopyReason = nameof(ServiceCopyReason);
        public const string ServiceCopyReprintHint = nameof(ServiceCopyReprintHint);
        /// <summary>
        /// Sixteen keys begin "ServiceTips". ServiceTipsNoShift and ServiceGuestPayNoShift both end
        /// with "NoShift" but are distinct values.
        /// </summary>
        public const string ServiceTipsBtn = nameof(ServiceTipsBtn);
        public const string ServiceTipsTitle = nameof(ServiceTipsTitle);
        public const string ServiceTipsHint = nameof(ServiceTipsHint);
        public const string ServiceTipsShiftOf = nameof(ServiceTipsShiftOf);
        public const string ServiceTipsDeclared = nameof(ServiceTipsDeclared);
        public const string ServiceTipsAmount = nameof(ServiceTipsAmount);
        public const string ServiceTipsSave = nameof(ServiceTipsSave);
        public const string ServiceTipsClear = nameof(ServiceTipsClear);
        public const string ServiceTipsSaved = nameof(ServiceTipsSaved);
        public const string ServiceTipsInvalid = nameof(ServiceTipsInvalid);
        public const string ServiceTipsError = nameof(ServiceTipsError);
        public const string ServiceTipsLocked = nameof(ServiceTipsLocked);
        public const string ServiceTipsLoading = nameof(ServiceTipsLoading);
        public const string ServiceTipsNoShift = nameof(ServiceTipsNoShift);
        public const string ServiceTipsNoCashier = nameof(ServiceTipsNoCashier);
        public const string ServiceTipsForbidden = nameof(ServiceTipsForbidden);
        /// <summary>
        /// ServiceGuestBill is a prefix of ServiceGuestBillBanner, ServiceGuestBillEmpty,
        /// ServiceGuestBillAll and ServiceGuestBillHint. StartsWith("ServiceGuestPay") excludes
        /// ServiceGuestPaperLabel, since "Pap" differs from "Pay", but it matches every other
        /// ServiceGuestPay key after it.
        /// </summary>
        public const string ServiceGuestBill = nameof(ServiceGuestBill);
        public const string ServiceGuestBillBanner = nameof(ServiceGuestBillBanner);
        public const string ServiceGuestBillEmpty = nameof(ServiceGuestBillEmpty);
        public const string ServiceGuestBillAll = nameof(ServiceGuestBillAll);
        public const string ServiceGuestBillHint = nameof(ServiceGuestBillHint);
        public const string ServiceGuestPrecheck = nameof(ServiceGuestPrecheck);
        public const string ServiceGuestPay = nameof(ServiceGuestPay);
        public const string ServiceGuestPaperLabel = nameof(ServiceGuestPaperLabel);
        public const string ServiceGuestPayTitle = nameof(ServiceGuestPayTitle);
        public const string ServiceGuestPayHint = nameof(ServiceGuestPayHint);
        public const string ServiceGuestPayDone = nameof(ServiceGuestPayDone);
        public const string ServiceGuestPayWhole = nameof(ServiceGuestPayWhole);
        public const string ServiceGuestPayUnsent = nameof(ServiceGuestPayUnsent);
        public const string ServiceGuestPayBlocked = nameof(ServiceGuestPayBlocked);
        public const string ServiceGuestPayNothing = nameof(ServiceGuestPayNothing);
        public const string ServiceGuestPayNoShift = nameof(ServiceGuestPayNoShift);
        public const string ServiceGuestPayFailed = nameof(ServiceGuestPayFailed);
        /// <summary>
        /// ServiceKktCopy is a prefix of the three keys after it. These four share "ServiceKkt",
        /// which ServiceReceiptCopy and ServiceCopyTitle do not.
        /// </summary>
        public const string ServiceKktCopy = nameof(ServiceKktCopy);
        public const string ServiceKktCopyDone = nameof(ServiceKktCopyDone);
        public const string ServiceKktCopyFallback = nameof(ServiceKktCopyFallback);
        public const string ServiceKktCopyFailed = nameof(ServiceKktCopyFailed);
        /// <summary>
        /// Twenty-one keys begin "ServiceShiftChange". ServiceShiftChangeNoShifts is a prefix of
        /// ServiceShiftChangeNoShiftsOther, so these two need exact comparison.
        /// </summary>
        public const string ServiceShiftChangeBtn = nameof(ServiceShiftChangeBtn);
        public const string ServiceShiftChangeTitle = nameof(ServiceShiftChangeTitle);
        public const string ServiceShiftChangeHint = nameof(ServiceShiftChangeHint);
        public const string ServiceShiftChangeLoading = nameof(ServiceShiftChangeLoading);
        public const string ServiceShiftChangeFor = nameof(ServiceShiftChangeFor);
        public const string ServiceShiftChangeStart = nameof(ServiceShiftChangeStart);
        public const string ServiceShiftChangeEnd = nameof(ServiceShiftChangeEnd);
        public const string ServiceShiftChangeReason = nameof(ServiceShiftChangeReason);
        public const string ServiceShiftChangeSend = nameof(ServiceShiftChangeSend);
        public const string ServiceShiftChangeSent = nameof(ServiceShiftChangeSent);
        public const string ServiceShiftChangeDuplicate = nameof(ServiceShiftChangeDuplicate);
        public const string ServiceShiftChangeSame = nameof(ServiceShiftChangeSame);
        public const string ServiceShiftChangeStarted = nameof(ServiceShiftChangeStarted);
        public const string ServiceShiftChangeNotYours = nameof(ServiceShiftChangeNotYours);
        public const string ServiceShiftChangeNotFound = nameof(ServiceShiftChangeNotFound);
        public const string ServiceShiftChangeInvalidTime = nameof(ServiceShiftChangeInvalidTime);
        public const string ServiceShiftChangeForbidden = nameof(ServiceShiftChangeForbidden);
        public const string ServiceShiftChangeError = nameof(ServiceShiftChangeError);
        public const string ServiceShiftChangeLoadError = nameof(ServiceShiftChangeLoadError);
        public const string ServiceShiftChangeNoShifts = nameof(ServiceShiftChangeNoShifts);
        public const string ServiceShiftChangeNoShiftsOther = nameof(ServiceShiftChangeNoShiftsOther);
        /// <summary>
        /// Twenty-eight keys begin "ServiceReceipts". There are six ServiceReceiptsPeriod keys,
        /// All, Today, Yesterday, Week, Month and Custom. CashShiftHistoryPeriod has its own six
        /// with partly matching endings, and the two sets share no values.
        /// </summary>
        public const string ServiceReceiptsSearch = nameof(ServiceReceiptsSearch);
        public const string ServiceReceiptsPeriodAll = nameof(ServiceReceiptsPeriodAll);
        public const string ServiceReceiptsPeriodToday = nameof(ServiceReceiptsPeriodToday);
        public const string ServiceReceiptsPeriodYesterday = nameof(ServiceReceiptsPeriodYesterday);
        public const string ServiceReceiptsPeriodWeek = nameof(ServiceReceiptsPeriodWeek);
        public const string ServiceReceiptsPeriodMonth = nameof(ServiceReceiptsPeriodMonth);
        public const string ServiceReceiptsPeriodCustom = nameof(ServiceReceiptsPeriodCustom);
        public const string ServiceReceiptsFrom = nameof(ServiceReceiptsFrom);
        public const string ServiceReceiptsTo = nameof(ServiceReceiptsTo);
        public const string ServiceReceiptsMore = nameof(ServiceReceiptsMore);
        public const string ServiceReceiptsMoreCount = nameof(ServiceReceiptsMoreCount);
        public const string ServiceReceiptsPayment = nameof(ServiceReceiptsPayment);
        public const string ServiceReceiptsAnyPayment = nameof(ServiceReceiptsAnyPayment);
        /// <summary>
        /// Five ServiceReceiptsPay keys: Cash, Card, Other, Giftcard and Debt. "Giftcard" is
        /// written with a lower-case c, so "ServiceReceiptsPayGiftCard" would not match.
        /// "ServiceReceiptsPay" is also a prefix of ServiceReceiptsPayment.
        /// </summary>
        public const string ServiceReceiptsPayCash = nameof(ServiceReceiptsPayCash);
        public const string ServiceReceiptsPayCard = nameof(ServiceReceiptsPayCard);
        public const string ServiceReceiptsPayOther = nameof(ServiceReceiptsPayOther);
        public const string ServiceReceiptsPayGiftcard = nameof(ServiceReceiptsPayGiftcard);
        public const string ServiceReceiptsPayDebt = nameof(ServiceReceiptsPayDebt);
        public const string ServiceReceiptsTable = nameof(ServiceReceiptsTable);
        public const string ServiceReceiptsTablePlaceholder = nameof(ServiceReceiptsTablePlaceholder);
        public const string ServiceReceiptsItem = nameof(ServiceReceiptsItem);
        public const string ServiceReceiptsItemPlaceholder = nameof(ServiceReceiptsItemPlaceholder);
        /// <summary>
        /// ServiceReceiptsLast4 contains a digit. It is a prefix of ServiceReceiptsLast4Hint, so
        /// only exact comparison separates the two.
        /// </summary>
        public const string ServiceReceiptsLast4 = nameof(ServiceReceiptsLast4);
        public const string ServiceReceiptsLast4Hint = nameof(ServiceReceiptsLast4Hint);
        public const string ServiceReceiptsDiscount = nameof(ServiceReceiptsDiscount);
        public const string ServiceReceiptsShownOf = nameof(ServiceReceiptsShownOf);
        public const string ServiceReceiptsNoMatches = nameof(ServiceReceiptsNoMatches);
        public const string ServiceReceiptsReset = nameof(ServiceReceiptsReset);

        /// <summary>
        /// Twenty-two keys begin "BarcodeBind". BarcodeBindBind repeats the word as written.
        /// "BarcodeBindUndo" is a prefix of "BarcodeBindUndone", so the two need exact comparison.
        /// </summary>
        public const string BarcodeBindTitle = nameof(BarcodeBindTitle);
        public const string BarcodeBindNotFound = nameof(BarcodeBindNotFound);
        public const string BarcodeBindHint = nameof(BarcodeBindHint);
        public const string BarcodeBindSearchPlaceholder = nameof(BarcodeBindSearchPlaceholder);
        public const string BarcodeBindNoMatches = nameof(BarcodeBindNoMatches);
        public const string BarcodeBindCodeChip = nameof(BarcodeBindCodeChip);
        public const string BarcodeBindConfirm = nameof(BarcodeBindConfirm);
        public const string BarcodeBindBind = nameof(BarcodeBindBind);
        public const string BarcodeBindBack = nameof(BarcodeBindBack);
        public const string BarcodeBindDone = nameof(BarcodeBindDone);
        public const string BarcodeBindAddToTicket = nameof(BarcodeBindAddToTicket);
        public const string BarcodeBindUndo = nameof(BarcodeBindUndo);
        public const string BarcodeBindUndone = nameof(BarcodeBindUndone);
        public const string BarcodeBindClose = nameof(BarcodeBindClose);
        public const string BarcodeBindVariants = nameof(BarcodeBindVariants);
        public const string BarcodeBindTaken = nameof(BarcodeBindTaken);
        public const string BarcodeBindNotBindable = nameof(BarcodeBindNotBindable);
        public const string BarcodeBindItemNotFound = nameof(BarcodeBindItemNotFound);
        public const string BarcodeBindNoRight = nameof(BarcodeBindNoRight);
        public const string BarcodeBindFailed = nameof(BarcodeBindFailed);
        public const string BarcodeBindPinHint = nameof(BarcodeBindPinHint);
        public const string BarcodeBindPinNoRight = nameof(BarcodeBindPinNoRight);

        /// <summary>
        /// Thirty-one keys begin "Writeoff", with a lower-case o, so a test for "WriteOff" matches
        /// none of them. WriteoffBlockedOrder and WriteoffBlockedEmpty share "WriteoffBlocked",
        /// which does not prefix any WriteoffBlank key.
        /// </summary>
        public const string WriteoffCommand = nameof(WriteoffCommand);
        public const string WriteoffBlockedOrder = nameof(WriteoffBlockedOrder);
        public const string WriteoffBlockedEmpty = nameof(WriteoffBlockedEmpty);
        public const string WriteoffTitle = nameof(WriteoffTitle);
        public const string WriteoffIntro = nameof(WriteoffIntro);
        public const string WriteoffLinesTitle = nameof(WriteoffLinesTitle);
        public const string WriteoffReasonLabel = nameof(WriteoffReasonLabel);
        /// <summary>
        /// Seven WriteoffReason keys run from Spoilage to Other. WriteoffReasonLabel also begins
        /// with "WriteoffReason", so that prefix returns eight values.
        /// </summary>
        public const string WriteoffReasonSpoilage = nameof(WriteoffReasonSpoilage);
        public const string WriteoffReasonWaste = nameof(WriteoffReasonWaste);
        public const string WriteoffReasonBreakage = nameof(WriteoffReasonBreakage);
        public const string WriteoffReasonStaffMeal = nameof(WriteoffReasonStaffMeal);
        public const string WriteoffReasonTasting = nameof(WriteoffReasonTasting);
        public const string WriteoffReasonShortage = nameof(WriteoffReasonShortage);
        public const string WriteoffReasonOther = nameof(WriteoffReasonOther);
        public const string WriteoffNoteLabel = nameof(WriteoffNoteLabel);
        public const string WriteoffNotePlaceholder = nameof(WriteoffNotePlaceholder);
        public const string WriteoffPrintBlank = nameof(WriteoffPrintBlank);
        public const string WriteoffNeedsApproval = nameof(WriteoffNeedsApproval);
        public const string WriteoffConfirm = nameof(WriteoffConfirm);
        public const string WriteoffCancel = nameof(WriteoffCancel);
        public const string WriteoffDone = nameof(WriteoffDone);
        public const string WriteoffSaveError = nameof(WriteoffSaveError);
        public const string WriteoffNoRight = nameof(WriteoffNoRight);
        public const string WriteoffOffline = nameof(WriteoffOffline);
        /// <summary>
        /// Six keys begin "WriteoffBlank". WriteoffBlankNotFiscal and BillPaperNotFiscal end alike
        /// but are distinct values.
        /// </summary>
        public const string WriteoffBlankTitle = nameof(WriteoffBlankTitle);
        public const string WriteoffBlankReason = nameof(WriteoffBlankReason);
        public const string WriteoffBlankEmployee = nameof(WriteoffBlankEmployee);
        public const string WriteoffBlankApprovedBy = nameof(WriteoffBlankApprovedBy);
        public const string WriteoffBlankNote = nameof(WriteoffBlankNote);
        public const string WriteoffBlankNotFiscal = nameof(WriteoffBlankNotFiscal);
        public const string WriteoffApprovalDetail = nameof(WriteoffApprovalDetail);

        /// <summary>
        /// Two hundred seventy-four keys begin "PrintDocs". PrintDocsLevel is a prefix of
        /// PrintDocsLevelPoint, PrintDocsLevelWorkspace and PrintDocsLevelDevice. PrintDocsScope
        /// and PrintDocsSource repeat those endings as separate values, and PrintDocsSource adds
        /// Catalog, Legacy and OneTime.
        /// </summary>
        public const string PrintDocsMenuEntry = nameof(PrintDocsMenuEntry);
        public const string PrintDocsTitle = nameof(PrintDocsTitle);
        public const string PrintDocsConfigure = nameof(PrintDocsConfigure);
        public const string PrintDocsLongPress = nameof(PrintDocsLongPress);
        public const string PrintDocsLongPressHint = nameof(PrintDocsLongPressHint);
        public const string PrintDocsClose = nameof(PrintDocsClose);
        public const string PrintDocsBack = nameof(PrintDocsBack);
        /// <summary>
        /// PrintDocsOverridden, PrintDocsReset and PrintDocsFieldReset are separate values.
        /// PrintDocsReset is not a prefix of PrintDocsFieldReset.
        /// </summary>
        public const string PrintDocsOverridden = nameof(PrintDocsOverridden);
        public const string PrintDocsLevel = nameof(PrintDocsLevel);
        public const string PrintDocsLevelPoint = nameof(PrintDocsLevelPoint);
        public const string PrintDocsLevelWorkspace = nameof(PrintDocsLevelWorkspace);
        public const string PrintDocsLevelDevice = nameof(PrintDocsLevelDevice);
        public const string PrintDocsScopePoint = nameof(PrintDocsScopePoint);
        public const string PrintDocsScopeWorkspace = nameof(PrintDocsScopeWorkspace);
        public const string PrintDocsScopeDevice = nameof(PrintDocsScopeDevice);
        public const string PrintDocsReset = nameof(PrintDocsReset);
        public const string PrintDocsFieldReset = nameof(PrintDocsFieldReset);
        public const string PrintDocsSourceCatalog = nameof(PrintDocsSourceCatalog);
        public const string PrintDocsSourceLegacy = nameof(PrintDocsSourceLegacy);
        public const string PrintDocsSourcePoint = nameof(PrintDocsSourcePoint);
        public const string PrintDocsSourceWorkspace = nameof(PrintDocsSourceWorkspace);
        public const string PrintDocsSourceDevice = nameof(PrintDocsSourceDevice);
        public const string PrintDocsSourceOneTime = nameof(PrintDocsSourceOneTime);
        public const string PrintDocsTabLook = nameof(PrintDocsTabLook);
        public const string PrintDocsTabBlocks = nameof(PrintDocsTabBlocks);
        public const string PrintDocsTabPrinter = nameof(PrintDocsTabPrinter);
        public const string PrintDocsTabAuto = nameof(PrintDocsTabAuto);
        /// <summary>
        /// "PrintDocsFontSize" is a prefix of PrintDocsFontSizeLess, PrintDocsFontSizeMore and all
        /// four PrintDocsFontSizeHint keys. PrintDocsSizeSmall, Normal, Large and Xl share endings
        /// with those hints but begin differently. "Xl" has a lower-case l, so "XL" matches
        /// neither.
        /// </summary>
        public const string PrintDocsFontSize = nameof(PrintDocsFontSize);
        public const string PrintDocsItemsSize = nameof(PrintDocsItemsSize);
        public const string PrintDocsSizeSmall = nameof(PrintDocsSizeSmall);
        public const string PrintDocsSizeNormal = nameof(PrintDocsSizeNormal);
        public const string PrintDocsSizeLarge = nameof(PrintDocsSizeLarge);
        public const string PrintDocsSizeXl = nameof(PrintDocsSizeXl);
        public const string PrintDocsFontSizeLess = nameof(PrintDocsFontSizeLess);
        public const string PrintDocsFontSizeMore = nameof(PrintDocsFontSizeMore);
        public const string PrintDocsFontSizeHintSmall = nameof(PrintDocsFontSizeHintSmall);
        public const string PrintDocsFontSizeHintNormal = nameof(PrintDocsFontSizeHintNormal);
        public const string PrintDocsFontSizeHintLarge = nameof(PrintDocsFontSizeHintLarge);
        public const string PrintDocsFontSizeHintXl = nameof(PrintDocsFontSizeHintXl);
        /// <summary>
        /// PrintDocsFontFace is a separate key from PrintDocsFontA and PrintDocsFontB.
        /// "PrintDocsFont" prefixes all three and the font-size keys above.
        /// </summary>
        public const string PrintDocsFontFace = nameof(PrintDocsFontFace);
        public const string PrintDocsFontA = nameof(PrintDocsFontA);
        public const string PrintDocsFontB = nameof(PrintDocsFontB);
        public const string PrintDocsRotate = nameof(PrintDocsRotate);
        public const string PrintDocsRotateHint = nameof(PrintDocsRotateHint);
        public const string PrintDocsHeader = nameof(PrintDocsHeader);
        public const string PrintDocsHeaderHint = nameof(PrintDocsHeaderHint);
        public const string PrintDocsFooter = nameof(PrintDocsFooter);
        public const string PrintDocsFooterHint = nameof(PrintDocsFooterHint);
        public const string PrintDocsNoText = nameof(PrintDocsNoText);
        /// <summary>
        /// PrintDocsChannel is a prefix of its five variants, All, Hall, Takeaway, Delivery and
        /// Aggregator. An exact match is needed to pick the bare key.
        /// </summary>
        public const string PrintDocsChannel = nameof(PrintDocsChannel);
        public const string PrintDocsChannelAll = nameof(PrintDocsChannelAll);
        public const string PrintDocsChannelHall = nameof(PrintDocsChannelHall);
        public const string PrintDocsChannelTakeaway = nameof(PrintDocsChannelTakeaway);
        public const string PrintDocsChannelDelivery = nameof(PrintDocsChannelDelivery);
        public const string PrintDocsChannelAggregator = nameof(PrintDocsChannelAggregator);
        /// <summary>
        /// Eight keys begin "PrintDocsImage". PrintDocsImageLimit and DesignModeSaveLimit share an
        /// ending but are unrelated values.
        /// </summary>
        public const string PrintDocsImageTop = nameof(PrintDocsImageTop);
        public const string PrintDocsImageBottom = nameof(PrintDocsImageBottom);
        public const string PrintDocsImageUpload = nameof(PrintDocsImageUpload);
        public const string PrintDocsImageRemove = nameof(PrintDocsImageRemove);
        public const string PrintDocsImageLogo = nameof(PrintDocsImageLogo);
        public const string PrintDocsImageNone = nameof(PrintDocsImageNone);
        public const string PrintDocsImageFailed = nameof(PrintDocsImageFailed);
        public const string PrintDocsImageLimit = nameof(PrintDocsImageLimit);
        /// <summary>
        /// Six keys begin "PrintDocsLang". BillPrintLangBoth and the other BillPrintLang keys are
        /// different values with a different prefix.
        /// </summary>
        public const string PrintDocsLangPrimary = nameof(PrintDocsLangPrimary);
        public const string PrintDocsLangSecond = nameof(PrintDocsLangSecond);
        public const string PrintDocsLangLocation = nameof(PrintDocsLangLocation);
        public const string PrintDocsLangUi = nameof(PrintDocsLangUi);
        public const string PrintDocsLangGuest = nameof(PrintDocsLangGuest);
        public const string PrintDocsLangNone = nameof(PrintDocsLangNone);
        /// <summary>
        /// Five keys begin "PrintDocsPrinter". PrintDocsTabPrinter ends with "Printer" but is not
        /// matched by that prefix.
        /// </summary>
        public const string PrintDocsPrinter = nameof(PrintDocsPrinter);
        public const string PrintDocsPrinterByStation = nameof(PrintDocsPrinterByStation);
        public const string PrintDocsPrinterRole = nameof(PrintDocsPrinterRole);
        public const string PrintDocsPrinterAsk = nameof(PrintDocsPrinterAsk);
        public const string PrintDocsPrinterGroup = nameof(PrintDocsPrinterGroup);
        public const string PrintDocsCopies = nameof(PrintDocsCopies);
        public const string PrintDocsEnabled = nameof(PrintDocsEnabled);
        public const string PrintDocsPaperWidth = nameof(PrintDocsPaperWidth);
        public const string PrintDocsPaperAuto = nameof(PrintDocsPaperAuto);
        public const string PrintDocsPaperHint = nameof(PrintDocsPaperHint);
        public const string PrintDocsAutoHint = nameof(PrintDocsAutoHint);
        public const string PrintDocsAutoNone = nameof(PrintDocsAutoNone);
        public const string PrintDocsPreview = nameof(PrintDocsPreview);
        public const string PrintDocsPreviewWidth = nameof(PrintDocsPreviewWidth);
        /// <summary>
        /// Six keys begin "PrintDocsTest". PrintDocsDocSystemTestPage does not begin with that
        /// prefix.
        /// </summary>
        public const string PrintDocsTestPrint = nameof(PrintDocsTestPrint);
        public const string PrintDocsTestOk = nameof(PrintDocsTestOk);
        public const string PrintDocsTestQueued = nameof(PrintDocsTestQueued);
        public const string PrintDocsTestNoPrinter = nameof(PrintDocsTestNoPrinter);
        public const string PrintDocsTestNoBridge = nameof(PrintDocsTestNoBridge);
        public const string PrintDocsTestFailed = nameof(PrintDocsTestFailed);
        public const string PrintDocsSave = nameof(PrintDocsSave);
        public const string PrintDocsSaved = nameof(PrintDocsSaved);
        public const string PrintDocsPending = nameof(PrintDocsPending);
        public const string PrintDocsApprove = nameof(PrintDocsApprove);
        public const string PrintDocsDenied = nameof(PrintDocsDenied);
        public const string PrintDocsSaveFailed = nameof(PrintDocsSaveFailed);
        /// <summary>
        /// PrintDocsConflict and DesignModeConflictTitle share a word, not a value.
        /// PrintDocsPending is not a prefix of PrintDocsPlanned.
        /// </summary>
        public const string PrintDocsConflict = nameof(PrintDocsConflict);
        public const string PrintDocsListEmpty = nameof(PrintDocsListEmpty);
        public const string PrintDocsPlanned = nameof(PrintDocsPlanned);
        public const string PrintDocsNotOnRegister = nameof(PrintDocsNotOnRegister);
        /// <summary>
        /// PrintDocsDiscardKeep and PrintDocsLocalKeep are two keys, as are PrintDocsDiscardDrop
        /// and PrintDocsLocalDrop. PrintDocsLocalDrop is a prefix of PrintDocsLocalDropConfirm and
        /// PrintDocsLocalDropYes.
        /// </summary>
        public const string PrintDocsDiscardTitle = nameof(PrintDocsDiscardTitle);
        public const string PrintDocsDiscardKeep = nameof(PrintDocsDiscardKeep);
        public const string PrintDocsDiscardDrop = nameof(PrintDocsDiscardDrop);
        public const string PrintDocsCloudRefused = nameof(PrintDocsCloudRefused);
        public const string PrintDocsCloudNoFile = nameof(PrintDocsCloudNoFile);
        public const string PrintDocsLocalDrop = nameof(PrintDocsLocalDrop);
        public const string PrintDocsLocalDropConfirm = nameof(PrintDocsLocalDropConfirm);
        public const string PrintDocsLocalDropYes = nameof(PrintDocsLocalDropYes);
        public const string PrintDocsLocalKeep = nameof(PrintDocsLocalKeep);
        /// <summary>
        /// Six PrintDocsGroup keys: Pos, Kitchen, Delivery, Money, Hotel and System. Each
        /// PrintDocsDoc key below begins with "PrintDocsDoc" followed by one of these six endings.
        /// </summary>
        public const string PrintDocsGroupPos = nameof(PrintDocsGroupPos);
        public const string PrintDocsGroupKitchen = nameof(PrintDocsGroupKitchen);
        public const string PrintDocsGroupDelivery = nameof(PrintDocsGroupDelivery);
        public const string PrintDocsGroupMoney = nameof(PrintDocsGroupMoney);
        public const string PrintDocsGroupHotel = nameof(PrintDocsGroupHotel);
        public const string PrintDocsGroupSystem = nameof(PrintDocsGroupSystem);
        /// <summary>
        /// Each name in this run is followed by the same name with "Hint" appended, forty pairs in
        /// all. The hint is a separate constant, not formed at run time by adding "Hint", so
        /// removing a document means deleting both declarations.
        /// </summary>
        public const string PrintDocsDocPosPrecheck = nameof(PrintDocsDocPosPrecheck);
        public const string PrintDocsDocPosPrecheckHint = nameof(PrintDocsDocPosPrecheckHint);
        public const string PrintDocsDocPosGuestMemo = nameof(PrintDocsDocPosGuestMemo);
        public const string PrintDocsDocPosGuestMemoHint = nameof(PrintDocsDocPosGuestMemoHint);
        public const string PrintDocsDocPosReceiptCopy = nameof(PrintDocsDocPosReceiptCopy);
        public const string PrintDocsDocPosReceiptCopyHint = nameof(PrintDocsDocPosReceiptCopyHint);
        public const string PrintDocsDocPosRefundCopy = nameof(PrintDocsDocPosRefundCopy);
        public const string PrintDocsDocPosRefundCopyHint = nameof(PrintDocsDocPosRefundCopyHint);
        public const string PrintDocsDocPosGiftReceipt = nameof(PrintDocsDocPosGiftReceipt);
        public const string PrintDocsDocPosGiftReceiptHint = nameof(PrintDocsDocPosGiftReceiptHint);
        public const string PrintDocsDocPosOrderTicket = nameof(PrintDocsDocPosOrderTicket);
        public const string PrintDocsDocPosOrderTicketHint = nameof(PrintDocsDocPosOrderTicketHint);
        public const string PrintDocsDocPosWaitlistTicket = nameof(PrintDocsDocPosWaitlistTicket);
        public const string PrintDocsDocPosWaitlistTicketHint = nameof(PrintDocsDocPosWaitlistTicketHint);
        public const string PrintDocsDocPosVoucher = nameof(PrintDocsDocPosVoucher);
        public const string PrintDocsDocPosVoucherHint = nameof(PrintDocsDocPosVoucherHint);
        public const string PrintDocsDocPosWifi = nameof(PrintDocsDocPosWifi);
        public const string PrintDocsDocPosWifiHint = nameof(PrintDocsDocPosWifiHint);
        public const string PrintDocsDocKitchenTicket = nameof(PrintDocsDocKitchenTicket);
        public const string PrintDocsDocKitchenTicketHint = nameof(PrintDocsDocKitchenTicketHint);
        public const string PrintDocsDocKitchenReprint = nameof(PrintDocsDocKitchenReprint);
        public const string PrintDocsDocKitchenReprintHint = nameof(PrintDocsDocKitchenReprintHint);
        public const string PrintDocsDocKitchenOrderCopy = nameof(PrintDocsDocKitchenOrderCopy);
        public const string PrintDocsDocKitchenOrderCopyHint = nameof(PrintDocsDocKitchenOrderCopyHint);
        public const string PrintDocsDocKitchenMessage = nameof(PrintDocsDocKitchenMessage);
        public const string PrintDocsDocKitchenMessageHint = nameof(PrintDocsDocKitchenMessageHint);
        public const string PrintDocsDocKitchenMove = nameof(PrintDocsDocKitchenMove);
        public const string PrintDocsDocKitchenMoveHint = nameof(PrintDocsDocKitchenMoveHint);
        public const string PrintDocsDocKitchenExpo = nameof(PrintDocsDocKitchenExpo);
        public const string PrintDocsDocKitchenExpoHint = nameof(PrintDocsDocKitchenExpoHint);
        public const string PrintDocsDocKitchenCourse = nameof(PrintDocsDocKitchenCourse);
        public const string PrintDocsDocKitchenCourseHint = nameof(PrintDocsDocKitchenCourseHint);
        public const string PrintDocsDocKitchenStoplist = nameof(PrintDocsDocKitchenStoplist);
        public const string PrintDocsDocKitchenStoplistHint = nameof(PrintDocsDocKitchenStoplistHint);
        public const string PrintDocsDocDeliverySlip = nameof(PrintDocsDocDeliverySlip);
        public const string PrintDocsDocDeliverySlipHint = nameof(PrintDocsDocDeliverySlipHint);
        public const string PrintDocsDocDeliveryManifest = nameof(PrintDocsDocDeliveryManifest);
        public const string PrintDocsDocDeliveryManifestHint = nameof(PrintDocsDocDeliveryManifestHint);
        public const string PrintDocsDocDeliveryLabel = nameof(PrintDocsDocDeliveryLabel);
        public const string PrintDocsDocDeliveryLabelHint = nameof(PrintDocsDocDeliveryLabelHint);
        public const string PrintDocsDocMoneyXReport = nameof(PrintDocsDocMoneyXReport);
        public const string PrintDocsDocMoneyXReportHint = nameof(PrintDocsDocMoneyXReportHint);
        public const string PrintDocsDocMoneyZReport = nameof(PrintDocsDocMoneyZReport);
        public const string PrintDocsDocMoneyZReportHint = nameof(PrintDocsDocMoneyZReportHint);
        public const string PrintDocsDocMoneyDaySummary = nameof(PrintDocsDocMoneyDaySummary);
        public const string PrintDocsDocMoneyDaySummaryHint = nameof(PrintDocsDocMoneyDaySummaryHint);
        public const string PrintDocsDocMoneyWaiterReport = nameof(PrintDocsDocMoneyWaiterReport);
        public const string PrintDocsDocMoneyWaiterReportHint = nameof(PrintDocsDocMoneyWaiterReportHint);
        public const string PrintDocsDocMoneyCashIn = nameof(PrintDocsDocMoneyCashIn);
        public const string PrintDocsDocMoneyCashInHint = nameof(PrintDocsDocMoneyCashInHint);
        public const string PrintDocsDocMoneyCashOut = nameof(PrintDocsDocMoneyCashOut);
        public const string PrintDocsDocMoneyCashOutHint = nameof(PrintDocsDocMoneyCashOutHint);
        public const string PrintDocsDocMoneyOpenBills = nameof(PrintDocsDocMoneyOpenBills);
        public const string PrintDocsDocMoneyOpenBillsHint = nameof(PrintDocsDocMoneyOpenBillsHint);
        public const string PrintDocsDocMoneyWriteoff = nameof(PrintDocsDocMoneyWriteoff);
        public const string PrintDocsDocMoneyWriteoffHint = nameof(PrintDocsDocMoneyWriteoffHint);
        public const string PrintDocsDocMoneyStaffMeal = nameof(PrintDocsDocMoneyStaffMeal);
        public const string PrintDocsDocMoneyStaffMealHint = nameof(PrintDocsDocMoneyStaffMealHint);
        public const string PrintDocsDocMoneyTimesheet = nameof(PrintDocsDocMoneyTimesheet);
        public const string PrintDocsDocMoneyTimesheetHint = nameof(PrintDocsDocMoneyTimesheetHint);
        public const string PrintDocsDocHotelFolio = nameof(PrintDocsDocHotelFolio);
        public const string PrintDocsDocHotelFolioHint = nameof(PrintDocsDocHotelFolioHint);
        public const string PrintDocsDocHotelRoomCharge = nameof(PrintDocsDocHotelRoomCharge);
        public const string PrintDocsDocHotelRoomChargeHint = nameof(PrintDocsDocHotelRoomChargeHint);
        public const string PrintDocsDocHotelWelcome = nameof(PrintDocsDocHotelWelcome);
        public const string PrintDocsDocHotelWelcomeHint = nameof(PrintDocsDocHotelWelcomeHint);
        public const string PrintDocsDocHotelCheckout = nameof(PrintDocsDocHotelCheckout);
        public const string PrintDocsDocHotelCheckoutHint = nameof(PrintDocsDocHotelCheckoutHint);
        public const string PrintDocsDocHotelDeposit = nameof(PrintDocsDocHotelDeposit);
        public const string PrintDocsDocHotelDepositHint = nameof(PrintDocsDocHotelDepositHint);
        public const string PrintDocsDocHotelBreakfast = nameof(PrintDocsDocHotelBreakfast);
        public const string PrintDocsDocHotelBreakfastHint = nameof(PrintDocsDocHotelBreakfastHint);
        public const string PrintDocsDocHotelRoomCard = nameof(PrintDocsDocHotelRoomCard);
        public const string PrintDocsDocHotelRoomCardHint = nameof(PrintDocsDocHotelRoomCardHint);
        public const string PrintDocsDocHotelServiceRequest = nameof(PrintDocsDocHotelServiceRequest);
        public const string PrintDocsDocHotelServiceRequestHint = nameof(PrintDocsDocHotelServiceRequestHint);
        public const string PrintDocsDocHotelMinibar = nameof(PrintDocsDocHotelMinibar);
        public const string PrintDocsDocHotelMinibarHint = nameof(PrintDocsDocHotelMinibarHint);
        public const string PrintDocsDocSystemTestPage = nameof(PrintDocsDocSystemTestPage);
        public const string PrintDocsDocSystemTestPageHint = nameof(PrintDocsDocSystemTestPageHint);
        /// <summary>
        /// Forty-one keys begin "PrintDocsBlock". No key "PrintDocsBlockTip" exists, yet
        /// StartsWith("PrintDocsBlockTip") matches both PrintDocsBlockTips and
        /// PrintDocsBlockTipLine. "PrintDocsBlockGuest" similarly matches PrintDocsBlockGuests,
        /// PrintDocsBlockGuestName and PrintDocsBlockGuestSignature.
        /// </summary>
        public const string PrintDocsBlockTips = nameof(PrintDocsBlockTips);
        public const string PrintDocsBlockPayQr = nameof(PrintDocsBlockPayQr);
        public const string PrintDocsBlockBillCode = nameof(PrintDocsBlockBillCode);
        public const string PrintDocsBlockMergeLines = nameof(PrintDocsBlockMergeLines);
        public const string PrintDocsBlockBigTotal = nameof(PrintDocsBlockBigTotal);
        public const string PrintDocsBlockFooterCode = nameof(PrintDocsBlockFooterCode);
        public const string PrintDocsBlockTipLine = nameof(PrintDocsBlockTipLine);
        public const string PrintDocsBlockSignature = nameof(PrintDocsBlockSignature);
        public const string PrintDocsBlockRush = nameof(PrintDocsBlockRush);
        public const string PrintDocsBlockTable = nameof(PrintDocsBlockTable);
        public const string PrintDocsBlockWaiter = nameof(PrintDocsBlockWaiter);
        public const string PrintDocsBlockTime = nameof(PrintDocsBlockTime);
        public const string PrintDocsBlockOrderType = nameof(PrintDocsBlockOrderType);
        public const string PrintDocsBlockGuests = nameof(PrintDocsBlockGuests);
        public const string PrintDocsBlockOtherStations = nameof(PrintDocsBlockOtherStations);
        public const string PrintDocsBlockItems = nameof(PrintDocsBlockItems);
        public const string PrintDocsBlockRoute = nameof(PrintDocsBlockRoute);
        public const string PrintDocsBlockHours = nameof(PrintDocsBlockHours);
        public const string PrintDocsBlockByStaff = nameof(PrintDocsBlockByStaff);
        public const string PrintDocsBlockTop = nameof(PrintDocsBlockTop);
        public const string PrintDocsBlockMeals = nameof(PrintDocsBlockMeals);
        public const string PrintDocsBlockGuestName = nameof(PrintDocsBlockGuestName);
        public const string PrintDocsBlockDetails = nameof(PrintDocsBlockDetails);
        public const string PrintDocsBlockPayments = nameof(PrintDocsBlockPayments);
        public const string PrintDocsBlockPositions = nameof(PrintDocsBlockPositions);
        public const string PrintDocsBlockStub = nameof(PrintDocsBlockStub);
        public const string PrintDocsBlockStayQr = nameof(PrintDocsBlockStayQr);
        public const string PrintDocsBlockPin = nameof(PrintDocsBlockPin);
        public const string PrintDocsBlockWifi = nameof(PrintDocsBlockWifi);
        /// <summary>
        /// PrintDocsBlockBreakfast is a prefix of PrintDocsBlockBreakfastHours.
        /// PrintDocsBlockSignature shares only its ending with PrintDocsBlockGuestSignature and
        /// PrintDocsBlockCashierSignature.
        /// </summary>
        public const string PrintDocsBlockBreakfast = nameof(PrintDocsBlockBreakfast);
        public const string PrintDocsBlockGuestSignature = nameof(PrintDocsBlockGuestSignature);
        public const string PrintDocsBlockStay = nameof(PrintDocsBlockStay);
        public const string PrintDocsBlockCashierSignature = nameof(PrintDocsBlockCashierSignature);
        public const string PrintDocsBlockPerGuest = nameof(PrintDocsBlockPerGuest);
        public const string PrintDocsBlockBreakfastHours = nameof(PrintDocsBlockBreakfastHours);
        public const string PrintDocsBlockPlan = nameof(PrintDocsBlockPlan);
        public const string PrintDocsBlockDates = nameof(PrintDocsBlockDates);
        public const string PrintDocsBlockNote = nameof(PrintDocsBlockNote);
        public const string PrintDocsBlockAssignee = nameof(PrintDocsBlockAssignee);
        public const string PrintDocsBlockCheck = nameof(PrintDocsBlockCheck);
        public const string PrintDocsBlockRefilledBy = nameof(PrintDocsBlockRefilledBy);
        /// <summary>
        /// Nine keys begin "PrintDocsEvent". No code in this class links an event key to a document
        /// key.
        /// </summary>
        public const string PrintDocsEventOrderSent = nameof(PrintDocsEventOrderSent);
        public const string PrintDocsEventOrderPaid = nameof(PrintDocsEventOrderPaid);
        public const string PrintDocsEventOrderCreated = nameof(PrintDocsEventOrderCreated);
        public const string PrintDocsEventOrderReady = nameof(PrintDocsEventOrderReady);
        public const string PrintDocsEventShiftOpened = nameof(PrintDocsEventShiftOpened);
        public const string PrintDocsEventShiftClosed = nameof(PrintDocsEventShiftClosed);
        public const string PrintDocsEventCashMoved = nameof(PrintDocsEventCashMoved);
        public const string PrintDocsEventGuestCheckin = nameof(PrintDocsEventGuestCheckin);
        public const string PrintDocsEventGuestCheckout = nameof(PrintDocsEventGuestCheckout);
        /// <summary>
        /// Thirty keys begin "PrintDocsSample". PrintDocsSampleKhachapuri is a prefix of
        /// PrintDocsSampleKhachapuriAdjaruli, declared just before it, and PrintDocsSampleGuest is
        /// a prefix of PrintDocsSampleGuestName. PrintDocsSampleBreakfastHours shares an ending
        /// with PrintDocsBlockBreakfastHours but is a different key.
        /// </summary>
        public const string PrintDocsSampleKhachapuriAdjaruli = nameof(PrintDocsSampleKhachapuriAdjaruli);
        public const string PrintDocsSampleKhachapuri = nameof(PrintDocsSampleKhachapuri);
        public const string PrintDocsSampleMtsvadi = nameof(PrintDocsSampleMtsvadi);
        public const string PrintDocsSampleLemonade = nameof(PrintDocsSampleLemonade);
        public const string PrintDocsSampleKhinkali = nameof(PrintDocsSampleKhinkali);
        public const string PrintDocsSampleLobio = nameof(PrintDocsSampleLobio);
        public const string PrintDocsSampleOmelette = nameof(PrintDocsSampleOmelette);
        public const string PrintDocsSampleCoffee = nameof(PrintDocsSampleCoffee);
        public const string PrintDocsSampleMineralWater = nameof(PrintDocsSampleMineralWater);
        public const string PrintDocsSampleCola = nameof(PrintDocsSampleCola);
        public const string PrintDocsSampleChocolate = nameof(PrintDocsSampleChocolate);
        public const string PrintDocsSampleExtraEgg = nameof(PrintDocsSampleExtraEgg);
        public const string PrintDocsSampleMedium = nameof(PrintDocsSampleMedium);
        public const string PrintDocsSampleNoButter = nameof(PrintDocsSampleNoButter);
        public const string PrintDocsSampleNoOnion = nameof(PrintDocsSampleNoOnion);
        public const string PrintDocsSampleNutAllergy = nameof(PrintDocsSampleNutAllergy);
        public const string PrintDocsSampleStationHot = nameof(PrintDocsSampleStationHot);
        public const string PrintDocsSampleStationGrill = nameof(PrintDocsSampleStationGrill);
        public const string PrintDocsSampleStationKitchen = nameof(PrintDocsSampleStationKitchen);
        public const string PrintDocsSampleBar = nameof(PrintDocsSampleBar);
        public const string PrintDocsSampleBread = nameof(PrintDocsSampleBread);
        public const string PrintDocsSampleSpoiled = nameof(PrintDocsSampleSpoiled);
        public const string PrintDocsSampleAddress = nameof(PrintDocsSampleAddress);
        public const string PrintDocsSampleBreakfastHours = nameof(PrintDocsSampleBreakfastHours);
        public const string PrintDocsSampleNino = nameof(PrintDocsSampleNino);
        public const string PrintDocsSampleGiorgi = nameof(PrintDocsSampleGiorgi);
        public const string PrintDocsSampleAna = nameof(PrintDocsSampleAna);
        public const string PrintDocsSampleAnna = nameof(PrintDocsSampleAnna);
        public const string PrintDocsSampleGuestName = nameof(PrintDocsSampleGuestName);
        public const string PrintDocsSampleGuest = nameof(PrintDocsSampleGuest);

        /// <summary>
        /// Two hundred forty-four keys begin "DesignMode". Twelve of them begin "DesignModeEntry",
        /// and DesignModeEntryHere is a prefix of DesignModeEntryHereHint, as DesignModeEntrySite
        /// is of DesignModeEntrySiteHint.
        /// </summary>
        public const string DesignModeEntryTitle = nameof(DesignModeEntryTitle);
        public const string DesignModeEntryHere = nameof(DesignModeEntryHere);
        public const string DesignModeEntryHereHint = nameof(DesignModeEntryHereHint);
        public const string DesignModeEntrySite = nameof(DesignModeEntrySite);
        public const string DesignModeEntrySiteHint = nameof(DesignModeEntrySiteHint);
        public const string DesignModeEntryManagerOnly = nameof(DesignModeEntryManagerOnly);
        public const string DesignModeEntryApprove = nameof(DesignModeEntryApprove);
        public const string DesignModeEntryBlockedPayment = nameof(DesignModeEntryBlockedPayment);
        public const string DesignModeEntryBlockedDevice = nameof(DesignModeEntryBlockedDevice);
        public const string DesignModeEntryUnsavedTitle = nameof(DesignModeEntryUnsavedTitle);
        public const string DesignModeEntrySaveBill = nameof(DesignModeEntrySaveBill);
        public const string DesignModeEntryStay = nameof(DesignModeEntryStay);
        /// <summary>
        /// Four DesignModeResume keys. DesignModeResumeDiscard and DesignModeExitDiscard end alike
        /// but are separate values.
        /// </summary>
        public const string DesignModeResumeTitle = nameof(DesignModeResumeTitle);
        public const string DesignModeResumeBody = nameof(DesignModeResumeBody);
        public const string DesignModeResumeContinue = nameof(DesignModeResumeContinue);
        public const string DesignModeResumeDiscard = nameof(DesignModeResumeDiscard);
        public const string DesignModeTitle = nameof(DesignModeTitle);
        public const string DesignModeTargetDevice = nameof(DesignModeTargetDevice);
        public const string DesignModeTargetWorkspace = nameof(DesignModeTargetWorkspace);
        public const string DesignModeSample = nameof(DesignModeSample);
        public const string DesignModeSampleHint = nameof(DesignModeSampleHint);
        public const string DesignModeWindow = nameof(DesignModeWindow);
        public const string DesignModeViewScreen = nameof(DesignModeViewScreen);
        public const string DesignModeViewList = nameof(DesignModeViewList);
        /// <summary>
        /// DesignModeUndo is a prefix of DesignModeUndoNamed. DesignModeToastUndo and
        /// DesignModeRedo do not begin with it.
        /// </summary>
        public const string DesignModeUndo = nameof(DesignModeUndo);
        public const string DesignModeRedo = nameof(DesignModeRedo);
        public const string DesignModeUndoNamed = nameof(DesignModeUndoNamed);
        public const string DesignModeAdd = nameof(DesignModeAdd);
        public const string DesignModeMore = nameof(DesignModeMore);
        public const string DesignModeWarnings = nameof(DesignModeWarnings);
        public const string DesignModeDefer = nameof(DesignModeDefer);
        public const string DesignModeCancel = nameof(DesignModeCancel);
        public const string DesignModeSave = nameof(DesignModeSave);
        public const string DesignModeBarDockDown = nameof(DesignModeBarDockDown);
        public const string DesignModeBarDockUp = nameof(DesignModeBarDockUp);
        public const string DesignModeZoneCount = nameof(DesignModeZoneCount);
        /// <summary>
        /// Four DesignModeA11y keys. The digits are part of the name, so "DesignModeAlly" would not
        /// match.
        /// </summary>
        public const string DesignModeA11yElement = nameof(DesignModeA11yElement);
        public const string DesignModeA11ySelected = nameof(DesignModeA11ySelected);
        public const string DesignModeA11yHidden = nameof(DesignModeA11yHidden);
        public const string DesignModeA11yZone = nameof(DesignModeA11yZone);
        /// <summary>
        /// Seventeen keys begin "DesignModeAct". DesignModeActPlace and DesignModePlaceHint both
        /// contain "Place", but only the first begins with "DesignModeAct".
        /// </summary>
        public const string DesignModeActPrev = nameof(DesignModeActPrev);
        public const string DesignModeActNext = nameof(DesignModeActNext);
        public const string DesignModeActUp = nameof(DesignModeActUp);
        public const string DesignModeActDown = nameof(DesignModeActDown);
        public const string DesignModeActMove = nameof(DesignModeActMove);
        public const string DesignModeActPlace = nameof(DesignModeActPlace);
        public const string DesignModeActSize = nameof(DesignModeActSize);
        public const string DesignModeActIcon = nameof(DesignModeActIcon);
        public const string DesignModeActLabel = nameof(DesignModeActLabel);
        public const string DesignModeActHide = nameof(DesignModeActHide);
        public const string DesignModeActShow = nameof(DesignModeActShow);
        public const string DesignModeActRestore = nameof(DesignModeActRestore);
        public const string DesignModeActProps = nameof(DesignModeActProps);
        public const string DesignModeActSpan = nameof(DesignModeActSpan);
        public const string DesignModeActEditButton = nameof(DesignModeActEditButton);
        public const string DesignModeActRemoveButton = nameof(DesignModeActRemoveButton);
        public const string DesignModeActClose = nameof(DesignModeActClose);
        public const string DesignModePlaceHint = nameof(DesignModePlaceHint);
        public const string DesignModePlaceCancel = nameof(DesignModePlaceCancel);
        /// <summary>
        /// Five keys, DesignModeSizeIcon, Sm, Md, Lg and Mm. DesignModeSizeUnknownSet, declared
        /// later, also begins with "DesignModeSize", so that prefix returns six values.
        /// </summary>
        public const string DesignModeSizeIcon = nameof(DesignModeSizeIcon);
        public const string DesignModeSizeSm = nameof(DesignModeSizeSm);
        public const string DesignModeSizeMd = nameof(DesignModeSizeMd);
        public const string DesignModeSizeLg = nameof(DesignModeSizeLg);
        public const string DesignModeSizeMm = nameof(DesignModeSizeMm);
        public const string DesignModeIconSearch = nameof(DesignModeIconSearch);
        public const string DesignModeIconDefault = nameof(DesignModeIconDefault);
        /// <summary>
        /// Six keys begin "DesignModeLabel". DesignModeActLabel and DesignModeNamesRefuseLabel end
        /// with "Label" but fall outside that prefix.
        /// </summary>
        public const string DesignModeLabelField = nameof(DesignModeLabelField);
        public const string DesignModeLabelCount = nameof(DesignModeLabelCount);
        public const string DesignModeLabelDefault = nameof(DesignModeLabelDefault);
        public const string DesignModeLabelNotTranslated = nameof(DesignModeLabelNotTranslated);
        public const string DesignModeLabelIconOnly = nameof(DesignModeLabelIconOnly);
        public const string DesignModeLabelDone = nameof(DesignModeLabelDone);
        /// <summary>
        /// Eleven keys begin "DesignModeLib". DesignModeLibOwn is a prefix of DesignModeLibOwnNew,
        /// and DesignModeLibPut is a prefix of DesignModeLibPutTo.
        /// </summary>
        public const string DesignModeLibTitle = nameof(DesignModeLibTitle);
        public const string DesignModeLibSearch = nameof(DesignModeLibSearch);
        public const string DesignModeLibAll = nameof(DesignModeLibAll);
        public const string DesignModeLibHidden = nameof(DesignModeLibHidden);
        public const string DesignModeLibNew = nameof(DesignModeLibNew);
        public const string DesignModeLibOwn = nameof(DesignModeLibOwn);
        public const string DesignModeLibPut = nameof(DesignModeLibPut);
        public const string DesignModeLibPutTo = nameof(DesignModeLibPutTo);
        public const string DesignModeLibEmpty = nameof(DesignModeLibEmpty);
        public const string DesignModeLibOwnNew = nameof(DesignModeLibOwnNew);
        public const string DesignModeLibBySections = nameof(DesignModeLibBySections);
        /// <summary>
        /// Fourteen keys begin "DesignModeCb", four of them "DesignModeCbKind". DesignModeCbBack,
        /// DesignModeCbNext and DesignModeCbDone share endings with other keys in the class, but
        /// each value is unique.
        /// </summary>
        public const string DesignModeCbTitle = nameof(DesignModeCbTitle);
        public const string DesignModeCbStep = nameof(DesignModeCbStep);
        public const string DesignModeCbKindDish = nameof(DesignModeCbKindDish);
        public const string DesignModeCbKindCategory = nameof(DesignModeCbKindCategory);
        public const string DesignModeCbKindQuickSet = nameof(DesignModeCbKindQuickSet);
        public const string DesignModeCbKindLink = nameof(DesignModeCbKindLink);
        public const string DesignModeCbNoQuickSets = nameof(DesignModeCbNoQuickSets);
        public const string DesignModeCbNoLinks = nameof(DesignModeCbNoLinks);
        public const string DesignModeCbLimit = nameof(DesignModeCbLimit);
        public const string DesignModeCbWhere = nameof(DesignModeCbWhere);
        public const string DesignModeCbRemoveConfirm = nameof(DesignModeCbRemoveConfirm);
        public const string DesignModeCbBack = nameof(DesignModeCbBack);
        public const string DesignModeCbNext = nameof(DesignModeCbNext);
        public const string DesignModeCbDone = nameof(DesignModeCbDone);
        /// <summary>
        /// "DesignModeList" prefixes the four keys here and all six DesignModeListView keys, so it
        /// matches ten values. DesignModeHintList ends in "List" and is not among them.
        /// </summary>
        public const string DesignModeListTitle = nameof(DesignModeListTitle);
        public const string DesignModeListHidden = nameof(DesignModeListHidden);
        public const string DesignModeListOtherZone = nameof(DesignModeListOtherZone);
        public const string DesignModeListLocate = nameof(DesignModeListLocate);
        public const string DesignModeHintList = nameof(DesignModeHintList);
        public const string DesignModeListViewTitle = nameof(DesignModeListViewTitle);
        public const string DesignModeListViewView = nameof(DesignModeListViewView);
        public const string DesignModeListViewFields = nameof(DesignModeListViewFields);
        public const string DesignModeListViewSort = nameof(DesignModeListViewSort);
        public const string DesignModeListViewDensity = nameof(DesignModeListViewDensity);
        public const string DesignModeListViewReset = nameof(DesignModeListViewReset);
        /// <summary>
        /// "DesignModeGeo" is a prefix of both DesignModeGeometryTitle and DesignModeGeoAuto, so
        /// exact comparison is needed for either.
        /// </summary>
        public const string DesignModeCatalogTitle = nameof(DesignModeCatalogTitle);
        public const string DesignModeGeometryTitle = nameof(DesignModeGeometryTitle);
        public const string DesignModeGeoAuto = nameof(DesignModeGeoAuto);
        /// <summary>
        /// Seven keys begin "DesignModePad". DesignModeWarnOverflowPad ends with "Pad" but does not
        /// share the prefix.
        /// </summary>
        public const string DesignModePadTitle = nameof(DesignModePadTitle);
        public const string DesignModePadSlot = nameof(DesignModePadSlot);
        public const string DesignModePadCols = nameof(DesignModePadCols);
        public const string DesignModePadRows = nameof(DesignModePadRows);
        public const string DesignModePadButtonSize = nameof(DesignModePadButtonSize);
        public const string DesignModePadAssign = nameof(DesignModePadAssign);
        public const string DesignModePadEmpty = nameof(DesignModePadEmpty);
        /// <summary>
        /// DesignModeRevert stands alone. "DesignModeReset" prefixes the five keys after it,
        /// DesignModeReset among them.
        /// </summary>
        public const string DesignModeRevert = nameof(DesignModeRevert);
        public const string DesignModeReset = nameof(DesignModeReset);
        public const string DesignModeResetTitle = nameof(DesignModeResetTitle);
        public const string DesignModeResetBody = nameof(DesignModeResetBody);
        public const string DesignModeResetOk = nameof(DesignModeResetOk);
        public const string DesignModeResetOnSite = nameof(DesignModeResetOnSite);
        public const string DesignModeToastHidden = nameof(DesignModeToastHidden);
        public const string DesignModeToastMoved = nameof(DesignModeToastMoved);
        public const string DesignModeToastShown = nameof(DesignModeToastShown);
        public const string DesignModeToastUndo = nameof(DesignModeToastUndo);
        /// <summary>
        /// DesignModeSave, declared earlier with the toolbar keys, begins every key in this run,
        /// DesignModeSavedCloud and DesignModeSavedLocal included. A test on "DesignModeSave"
        /// returns nineteen values. DesignModeSaveLimit is a prefix of DesignModeSaveLimitWorkspace
        /// and DesignModeSaveLimitRetire.
        /// </summary>
        public const string DesignModeSaveTitle = nameof(DesignModeSaveTitle);
        public const string DesignModeSaveDevice = nameof(DesignModeSaveDevice);
        public const string DesignModeSaveDeviceHint = nameof(DesignModeSaveDeviceHint);
        public const string DesignModeSaveWorkspace = nameof(DesignModeSaveWorkspace);
        public const string DesignModeSaveWorkspaceHint = nameof(DesignModeSaveWorkspaceHint);
        public const string DesignModeSaveOthers = nameof(DesignModeSaveOthers);
        public const string DesignModeSaveName = nameof(DesignModeSaveName);
        public const string DesignModeSaveRebind = nameof(DesignModeSaveRebind);
        public const string DesignModeSaveDropsProfile = nameof(DesignModeSaveDropsProfile);
        public const string DesignModeSavedCloud = nameof(DesignModeSavedCloud);
        public const string DesignModeSavedLocal = nameof(DesignModeSavedLocal);
        public const string DesignModeSaveDenied = nameof(DesignModeSaveDenied);
        public const string DesignModeSaveNoFile = nameof(DesignModeSaveNoFile);
        public const string DesignModeSaveError = nameof(DesignModeSaveError);
        public const string DesignModeSaveRetry = nameof(DesignModeSaveRetry);
        public const string DesignModeSaveLimit = nameof(DesignModeSaveLimit);
        public const string DesignModeSaveLimitWorkspace = nameof(DesignModeSaveLimitWorkspace);
        public const string DesignModeSaveLimitRetire = nameof(DesignModeSaveLimitRetire);
        /// <summary>
        /// DesignModePendingConflict contains "Conflict" but begins with "DesignModePending". It is
        /// therefore outside the five DesignModeConflict keys that follow.
        /// </summary>
        public const string DesignModePendingBadge = nameof(DesignModePendingBadge);
        public const string DesignModePendingConflict = nameof(DesignModePendingConflict);
        public const string DesignModeConflictTitle = nameof(DesignModeConflictTitle);
        public const string DesignModeConflictBody = nameof(DesignModeConflictBody);
        public const string DesignModeConflictOverwrite = nameof(DesignModeConflictOverwrite);
        public const string DesignModeConflictCopy = nameof(DesignModeConflictCopy);
        public const string DesignModeConflictTake = nameof(DesignModeConflictTake);
        public const string DesignModeDiscardTitle = nameof(DesignModeDiscardTitle);
        public const string DesignModeDiscardOk = nameof(DesignModeDiscardOk);
        public const string DesignModeBack = nameof(DesignModeBack);
        /// <summary>
        /// Five DesignModeExit keys. DesignModeExitDiscard, DesignModeDiscardTitle and
        /// DesignModeDiscardOk each carry "Discard" in a different position.
        /// </summary>
        public const string DesignModeExitTitle = nameof(DesignModeExitTitle);
        public const string DesignModeExitSave = nameof(DesignModeExitSave);
        public const string DesignModeExitDefer = nameof(DesignModeExitDefer);
        public const string DesignModeExitDiscard = nameof(DesignModeExitDiscard);
        public const string DesignModeExitStay = nameof(DesignModeExitStay);
        /// <summary>
        /// DesignModeIncoming is a prefix of DesignModeIncomingExit and DesignModeIncomingLater.
        /// </summary>
        public const string DesignModeIncoming = nameof(DesignModeIncoming);
        public const string DesignModeIncomingExit = nameof(DesignModeIncomingExit);
        public const string DesignModeIncomingLater = nameof(DesignModeIncomingLater);
        /// <summary>
        /// DesignModeSourceTake is a prefix of DesignModeSourceTakeConfirm. DesignModeOtherTake and
        /// DesignModeConflictTake end alike but begin differently.
        /// </summary>
        public const string DesignModeSourceNews = nameof(DesignModeSourceNews);
        public const string DesignModeSourceTake = nameof(DesignModeSourceTake);
        public const string DesignModeSourceTakeConfirm = nameof(DesignModeSourceTakeConfirm);
        public const string DesignModeSourceLater = nameof(DesignModeSourceLater);
        public const string DesignModeOtherTitle = nameof(DesignModeOtherTitle);
        public const string DesignModeOtherStale = nameof(DesignModeOtherStale);
        public const string DesignModeOtherTake = nameof(DesignModeOtherTake);
        public const string DesignModeTransferTitle = nameof(DesignModeTransferTitle);
        public const string DesignModeTransferOk = nameof(DesignModeTransferOk);
        public const string DesignModeTransferNo = nameof(DesignModeTransferNo);
        public const string DesignModeHistoryOnSite = nameof(DesignModeHistoryOnSite);
        public const string DesignModeGotoPrintDocs = nameof(DesignModeGotoPrintDocs);
        public const string DesignModeGotoKeypad = nameof(DesignModeGotoKeypad);
        public const string DesignModeHelp = nameof(DesignModeHelp);
        public const string DesignModeKeys = nameof(DesignModeKeys);
        /// <summary>
        /// Four keys begin "DesignModeSafe". No other DesignMode key begins with "DesignModeSa"
        /// followed by "f", so "DesignModeSave" keys are not caught by this prefix.
        /// </summary>
        public const string DesignModeSafeBanner = nameof(DesignModeSafeBanner);
        public const string DesignModeSafeConfigure = nameof(DesignModeSafeConfigure);
        public const string DesignModeSafeOff = nameof(DesignModeSafeOff);
        public const string DesignModeSafeTaps = nameof(DesignModeSafeTaps);
        public const string DesignModeTooSmall = nameof(DesignModeTooSmall);
        /// <summary>
        /// Five DesignModeWarn keys. DesignModeWarnOverflow is a prefix of
        /// DesignModeWarnOverflowPad, and DesignModeWarnSmall is a prefix of
        /// DesignModeWarnSmallMoney.
        /// </summary>
        public const string DesignModeWarnOverflow = nameof(DesignModeWarnOverflow);
        public const string DesignModeWarnOverflowPad = nameof(DesignModeWarnOverflowPad);
        public const string DesignModeWarnSmall = nameof(DesignModeWarnSmall);
        public const string DesignModeWarnSmallMoney = nameof(DesignModeWarnSmallMoney);
        public const string DesignModeWarnSizeUnknown = nameof(DesignModeWarnSizeUnknown);
        public const string DesignModeSizeUnknownSet = nameof(DesignModeSizeUnknownSet);
        /// <summary>
        /// DesignModeFlagRequired and DesignModeRemoveRequired end alike, and
        /// DesignModeNamesRefuseRequired later is a third such key. DesignModeFlagNew shares no
        /// prefix with DesignModeLibNew beyond "DesignMode".
        /// </summary>
        public const string DesignModeFlagRequired = nameof(DesignModeFlagRequired);
        public const string DesignModeFlagNew = nameof(DesignModeFlagNew);
        public const string DesignModeFlagUnsupported = nameof(DesignModeFlagUnsupported);
        public const string DesignModeRemoveRequired = nameof(DesignModeRemoveRequired);
        /// <summary>
        /// Seven keys begin "DesignModeKb". DesignModeKbDone and DesignModeLabelDone end alike but
        /// are distinct values.
        /// </summary>
        public const string DesignModeKbTitle = nameof(DesignModeKbTitle);
        public const string DesignModeKbShift = nameof(DesignModeKbShift);
        public const string DesignModeKbBackspace = nameof(DesignModeKbBackspace);
        public const string DesignModeKbSpace = nameof(DesignModeKbSpace);
        public const string DesignModeKbNextLayout = nameof(DesignModeKbNextLayout);
        public const string DesignModeKbDone = nameof(DesignModeKbDone);
        public const string DesignModeKbHide = nameof(DesignModeKbHide);
        /// <summary>
        /// Twenty-nine keys begin "DesignModeCs". DesignModeCsSide prefixes Full, Left and Right.
        /// "DesignModeCsText" prefixes DesignModeCsTextSize and the four size keys Sm, Md, Lg and
        /// Xl. DesignModeCsPreview prefixes On and Here.
        /// </summary>
        public const string DesignModeCsBlocks = nameof(DesignModeCsBlocks);
        public const string DesignModeCsSide = nameof(DesignModeCsSide);
        public const string DesignModeCsSideFull = nameof(DesignModeCsSideFull);
        public const string DesignModeCsSideLeft = nameof(DesignModeCsSideLeft);
        public const string DesignModeCsSideRight = nameof(DesignModeCsSideRight);
        public const string DesignModeCsTextSize = nameof(DesignModeCsTextSize);
        public const string DesignModeCsTextSm = nameof(DesignModeCsTextSm);
        public const string DesignModeCsTextMd = nameof(DesignModeCsTextMd);
        public const string DesignModeCsTextLg = nameof(DesignModeCsTextLg);
        public const string DesignModeCsTextXl = nameof(DesignModeCsTextXl);
        public const string DesignModeCsPreview = nameof(DesignModeCsPreview);
        public const string DesignModeCsPreviewOn = nameof(DesignModeCsPreviewOn);
        public const string DesignModeCsPreviewHere = nameof(DesignModeCsPreviewHere);
        public const string DesignModeCsPhaseIdle = nameof(DesignModeCsPhaseIdle);
        public const string DesignModeCsPhaseTicket = nameof(DesignModeCsPhaseTicket);
        public const string DesignModeCsPhasePayment = nameof(DesignModeCsPhasePayment);
        public const string DesignModeCsPhaseThanks = nameof(DesignModeCsPhaseThanks);
        public const string DesignModeCsSourceOwn = nameof(DesignModeCsSourceOwn);
        public const string DesignModeCsSourcePoint = nameof(DesignModeCsSourcePoint);
        public const string DesignModeCsSourceNone = nameof(DesignModeCsSourceNone);
        public const string DesignModeCsAsPoint = nameof(DesignModeCsAsPoint);
        /// <summary>
        /// There are eight DesignModeCsBlock keys. DesignModeCsBlocks, at the start of the Cs run,
        /// also begins with "DesignModeCsBlock", so that prefix matches nine values.
        /// </summary>
        public const string DesignModeCsBlockHeader = nameof(DesignModeCsBlockHeader);
        public const string DesignModeCsBlockTicketLines = nameof(DesignModeCsBlockTicketLines);
        public const string DesignModeCsBlockSavings = nameof(DesignModeCsBlockSavings);
        public const string DesignModeCsBlockFees = nameof(DesignModeCsBlockFees);
        public const string DesignModeCsBlockTips = nameof(DesignModeCsBlockTips);
        public const string DesignModeCsBlockTotal = nameof(DesignModeCsBlockTotal);
        public const string DesignModeCsBlockPayQr = nameof(DesignModeCsBlockPayQr);
        public const string DesignModeCsBlockThanks = nameof(DesignModeCsBlockThanks);
        /// <summary>
        /// Fourteen keys begin "DesignModeCo". StartsWith("DesignModeCo") also matches the five
        /// DesignModeConflict keys, since "Conflict" begins with "Co", so the test returns nineteen
        /// values. DesignModeCoReset prefixes four keys.
        /// </summary>
        public const string DesignModeCoEntry = nameof(DesignModeCoEntry);
        public const string DesignModeCoHintPublish = nameof(DesignModeCoHintPublish);
        public const string DesignModeCoHintDevice = nameof(DesignModeCoHintDevice);
        public const string DesignModeCoHintGestures = nameof(DesignModeCoHintGestures);
        public const string DesignModeCoRoot = nameof(DesignModeCoRoot);
        public const string DesignModeCoSub = nameof(DesignModeCoSub);
        public const string DesignModeCoResetMenu = nameof(DesignModeCoResetMenu);
        public const string DesignModeCoResetAskPublish = nameof(DesignModeCoResetAskPublish);
        public const string DesignModeCoResetAskDevice = nameof(DesignModeCoResetAskDevice);
        public const string DesignModeCoResetYes = nameof(DesignModeCoResetYes);
        public const string DesignModeCoPlaceOwn = nameof(DesignModeCoPlaceOwn);
        public const string DesignModeCoEmpty = nameof(DesignModeCoEmpty);
        public const string DesignModeCoPicked = nameof(DesignModeCoPicked);
        public const string DesignModeCoSaving = nameof(DesignModeCoSaving);

        /// <summary>
        /// Seventy-six keys begin "DesignModeNames", so all of them also begin with "DesignMode". A
        /// test for "DesignMode" alone returns these and the previous run together. Thirteen of
        /// them begin "DesignModeNamesWindow".
        /// </summary>
        public const string DesignModeNamesWindowSale = nameof(DesignModeNamesWindowSale);
        public const string DesignModeNamesWindowPayment = nameof(DesignModeNamesWindowPayment);
        public const string DesignModeNamesWindowOpenBills = nameof(DesignModeNamesWindowOpenBills);
        public const string DesignModeNamesWindowReceipts = nameof(DesignModeNamesWindowReceipts);
        public const string DesignModeNamesWindowCashShift = nameof(DesignModeNamesWindowCashShift);
        public const string DesignModeNamesWindowHall = nameof(DesignModeNamesWindowHall);
        public const string DesignModeNamesWindowOnlineOrders = nameof(DesignModeNamesWindowOnlineOrders);
        public const string DesignModeNamesWindowDeviceMenu = nameof(DesignModeNamesWindowDeviceMenu);
        public const string DesignModeNamesWindowDialogs = nameof(DesignModeNamesWindowDialogs);
        public const string DesignModeNamesWindowCustomerScreen = nameof(DesignModeNamesWindowCustomerScreen);
        public const string DesignModeNamesWindowSignInLocks = nameof(DesignModeNamesWindowSignInLocks);
        public const string DesignModeNamesWindowMoneySteps = nameof(DesignModeNamesWindowMoneySteps);
        public const string DesignModeNamesWindowOwnSettingsWindows = nameof(DesignModeNamesWindowOwnSettingsWindows);
        /// <summary>
        /// Twenty-eight keys begin "DesignModeNamesZoneName". DesignModeNamesZoneNameMenuMore and
        /// DesignModeNamesZoneNameTicketMore share endings with DesignModeMore but not values.
        /// </summary>
        public const string DesignModeNamesZoneNameMenuBar = nameof(DesignModeNamesZoneNameMenuBar);
        public const string DesignModeNamesZoneNameMenuMore = nameof(DesignModeNamesZoneNameMenuMore);
        public const string DesignModeNamesZoneNameMenuBlocks = nameof(DesignModeNamesZoneNameMenuBlocks);
        public const string DesignModeNamesZoneNameTicketHeader = nameof(DesignModeNamesZoneNameTicketHeader);
        public const string DesignModeNamesZoneNameTicketBar = nameof(DesignModeNamesZoneNameTicketBar);
        public const string DesignModeNamesZoneNameTicketMore = nameof(DesignModeNamesZoneNameTicketMore);
        public const string DesignModeNamesZoneNameTicketBlocks = nameof(DesignModeNamesZoneNameTicketBlocks);
        public const string DesignModeNamesZoneNamePayment = nameof(DesignModeNamesZoneNamePayment);
        public const string DesignModeNamesZoneNameFunctionPad = nameof(DesignModeNamesZoneNameFunctionPad);
        public const string DesignModeNamesZoneNamePayMethods = nameof(DesignModeNamesZoneNamePayMethods);
        public const string DesignModeNamesZoneNamePayDone = nameof(DesignModeNamesZoneNamePayDone);
        public const string DesignModeNamesZoneNameOpenBillsTools = nameof(DesignModeNamesZoneNameOpenBillsTools);
        public const string DesignModeNamesZoneNameReceiptsFilters = nameof(DesignModeNamesZoneNameReceiptsFilters);
        public const string DesignModeNamesZoneNameReceiptRow = nameof(DesignModeNamesZoneNameReceiptRow);
        public const string DesignModeNamesZoneNameShiftActions = nameof(DesignModeNamesZoneNameShiftActions);
        public const string DesignModeNamesZoneNameDaySummaryBlocks = nameof(DesignModeNamesZoneNameDaySummaryBlocks);
        public const string DesignModeNamesZoneNameShiftTasks = nameof(DesignModeNamesZoneNameShiftTasks);
        public const string DesignModeNamesZoneNameHallTabs = nameof(DesignModeNamesZoneNameHallTabs);
        public const string DesignModeNamesZoneNameHallTableActions = nameof(DesignModeNamesZoneNameHallTableActions);
        public const string DesignModeNamesZoneNameHallReservationActions = nameof(DesignModeNamesZoneNameHallReservationActions);
        public const string DesignModeNamesZoneNameHallCallActions = nameof(DesignModeNamesZoneNameHallCallActions);
        public const string DesignModeNamesZoneNameOnlineTools = nameof(DesignModeNamesZoneNameOnlineTools);
        public const string DesignModeNamesZoneNameOnlineRow = nameof(DesignModeNamesZoneNameOnlineRow);
        public const string DesignModeNamesZoneNameDeliveryTicket = nameof(DesignModeNamesZoneNameDeliveryTicket);
        public const string DesignModeNamesZoneNameDeviceMenuOperations = nameof(DesignModeNamesZoneNameDeviceMenuOperations);
        public const string DesignModeNamesZoneNameDeviceMenuMore = nameof(DesignModeNamesZoneNameDeviceMenuMore);
        public const string DesignModeNamesZoneNameDeviceMenuSettings = nameof(DesignModeNamesZoneNameDeviceMenuSettings);
        public const string DesignModeNamesZoneNameDeviceMenuRequired = nameof(DesignModeNamesZoneNameDeviceMenuRequired);
        /// <summary>
        /// Five ListName keys, four ViewKind keys and three Density keys.
        /// DesignModeNamesViewKindTiles and PosViewTiles end alike and are different values.
        /// </summary>
        public const string DesignModeNamesListNameTicketLines = nameof(DesignModeNamesListNameTicketLines);
        public const string DesignModeNamesListNameOpenBills = nameof(DesignModeNamesListNameOpenBills);
        public const string DesignModeNamesListNameReceipts = nameof(DesignModeNamesListNameReceipts);
        public const string DesignModeNamesListNameTables = nameof(DesignModeNamesListNameTables);
        public const string DesignModeNamesListNameOnlineOrders = nameof(DesignModeNamesListNameOnlineOrders);
        public const string DesignModeNamesViewKindList = nameof(DesignModeNamesViewKindList);
        public const string DesignModeNamesViewKindTiles = nameof(DesignModeNamesViewKindTiles);
        public const string DesignModeNamesViewKindTable = nameof(DesignModeNamesViewKindTable);
        public const string DesignModeNamesViewKindPlan = nameof(DesignModeNamesViewKindPlan);
        public const string DesignModeNamesDensityCompact = nameof(DesignModeNamesDensityCompact);
        public const string DesignModeNamesDensityNormal = nameof(DesignModeNamesDensityNormal);
        public const string DesignModeNamesDensityComfortable = nameof(DesignModeNamesDensityComfortable);
        /// <summary>
        /// Four keys begin "DesignModeNamesFlagRefMissing". None of them equals
        /// DesignModeNamesRefuseRef, though both carry "Ref".
        /// </summary>
        public const string DesignModeNamesFlagRefMissingDish = nameof(DesignModeNamesFlagRefMissingDish);
        public const string DesignModeNamesFlagRefMissingCategory = nameof(DesignModeNamesFlagRefMissingCategory);
        public const string DesignModeNamesFlagRefMissingQuickSet = nameof(DesignModeNamesFlagRefMissingQuickSet);
        public const string DesignModeNamesFlagRefMissingLink = nameof(DesignModeNamesFlagRefMissingLink);
        /// <summary>
        /// Nineteen keys begin "DesignModeNamesRefuse". "DesignModeNamesRefuseOnPad" is not a
        /// prefix of "DesignModeNamesRefuseNotOnPad", because "Not" comes first in the second.
        /// </summary>
        public const string DesignModeNamesRefuseUnknownElement = nameof(DesignModeNamesRefuseUnknownElement);
        public const string DesignModeNamesRefuseZoneNotAllowed = nameof(DesignModeNamesRefuseZoneNotAllowed);
        public const string DesignModeNamesRefuseAlreadyPlaced = nameof(DesignModeNamesRefuseAlreadyPlaced);
        public const string DesignModeNamesRefuseRequired = nameof(DesignModeNamesRefuseRequired);
        public const string DesignModeNamesRefuseFixedOrder = nameof(DesignModeNamesRefuseFixedOrder);
        public const string DesignModeNamesRefusePinned = nameof(DesignModeNamesRefusePinned);
        public const string DesignModeNamesRefuseNotResizable = nameof(DesignModeNamesRefuseNotResizable);
        public const string DesignModeNamesRefuseMoney = nameof(DesignModeNamesRefuseMoney);
        public const string DesignModeNamesRefuseOnPad = nameof(DesignModeNamesRefuseOnPad);
        public const string DesignModeNamesRefuseNotOnPad = nameof(DesignModeNamesRefuseNotOnPad);
        public const string DesignModeNamesRefuseIcon = nameof(DesignModeNamesRefuseIcon);
        public const string DesignModeNamesRefuseLabel = nameof(DesignModeNamesRefuseLabel);
        public const string DesignModeNamesRefuseList = nameof(DesignModeNamesRefuseList);
        public const string DesignModeNamesRefuseCatalog = nameof(DesignModeNamesRefuseCatalog);
        public const string DesignModeNamesRefuseGeometry = nameof(DesignModeNamesRefuseGeometry);
        public const string DesignModeNamesRefuseButtonKind = nameof(DesignModeNamesRefuseButtonKind);
        public const string DesignModeNamesRefuseRef = nameof(DesignModeNamesRefuseRef);
        public const string DesignModeNamesRefuseLimit = nameof(DesignModeNamesRefuseLimit);
        public const string DesignModeNamesRefuseNotSupported = nameof(DesignModeNamesRefuseNotSupported);

        /// <summary>
        /// Thirteen keys begin "Identify". IdentifyIdentifyA11y and IdentifyIdentifyHint repeat the
        /// word as written. IdentifyAboutCode is a prefix of IdentifyAboutCodeDevice and
        /// IdentifyAboutCodeHint. WinCustomerScreenIdentify does not begin with "Identify".
        /// </summary>
        public const string IdentifyIdentifyA11y = nameof(IdentifyIdentifyA11y);
        public const string IdentifyIdentifyHint = nameof(IdentifyIdentifyHint);
        public const string IdentifyAboutMenu = nameof(IdentifyAboutMenu);
        public const string IdentifyAboutTitle = nameof(IdentifyAboutTitle);
        public const string IdentifyAboutName = nameof(IdentifyAboutName);
        public const string IdentifyAboutLocation = nameof(IdentifyAboutLocation);
        public const string IdentifyAboutType = nameof(IdentifyAboutType);
        public const string IdentifyAboutCode = nameof(IdentifyAboutCode);
        public const string IdentifyAboutCodeDevice = nameof(IdentifyAboutCodeDevice);
        public const string IdentifyAboutCodeHint = nameof(IdentifyAboutCodeHint);
        public const string IdentifyAboutOffline = nameof(IdentifyAboutOffline);
        public const string IdentifyAboutFullscreen = nameof(IdentifyAboutFullscreen);
        public const string IdentifyClose = nameof(IdentifyClose);

        /// <summary>
        /// Twenty-six keys begin "KitchenPaper": twenty-one begin "KitchenPaperTicket" and five
        /// begin "KitchenPaperLabel". KitchenPaperTicketGuest is a prefix of
        /// KitchenPaperTicketGuestAllergy.
        /// </summary>
        public const string KitchenPaperTicketTitle = nameof(KitchenPaperTicketTitle);
        public const string KitchenPaperTicketAddition = nameof(KitchenPaperTicketAddition);
        public const string KitchenPaperTicketVoid = nameof(KitchenPaperTicketVoid);
        public const string KitchenPaperTicketReprint = nameof(KitchenPaperTicketReprint);
        public const string KitchenPaperTicketPrep = nameof(KitchenPaperTicketPrep);
        public const string KitchenPaperTicketRush = nameof(KitchenPaperTicketRush);
        public const string KitchenPaperTicketFireCourse = nameof(KitchenPaperTicketFireCourse);
        public const string KitchenPaperTicketOrder = nameof(KitchenPaperTicketOrder);
        public const string KitchenPaperTicketServiceCopy = nameof(KitchenPaperTicketServiceCopy);
        public const string KitchenPaperTicketKitchen = nameof(KitchenPaperTicketKitchen);
        public const string KitchenPaperTicketTable = nameof(KitchenPaperTicketTable);
        public const string KitchenPaperTicketWaiter = nameof(KitchenPaperTicketWaiter);
        public const string KitchenPaperTicketGuest = nameof(KitchenPaperTicketGuest);
        public const string KitchenPaperTicketCourse = nameof(KitchenPaperTicketCourse);
        /// <summary>
        /// KitchenPaperTicketAllergens and KitchenPaperTicketAllergyContains diverge after
        /// "Allerg", so neither is a prefix of the other.
        /// </summary>
        public const string KitchenPaperTicketAllergens = nameof(KitchenPaperTicketAllergens);
        public const string KitchenPaperTicketDiet = nameof(KitchenPaperTicketDiet);
        public const string KitchenPaperTicketOrderNote = nameof(KitchenPaperTicketOrderNote);
        public const string KitchenPaperTicketItemsTotal = nameof(KitchenPaperTicketItemsTotal);
        public const string KitchenPaperTicketAlsoInOrder = nameof(KitchenPaperTicketAlsoInOrder);
        public const string KitchenPaperTicketGuestAllergy = nameof(KitchenPaperTicketGuestAllergy);
        public const string KitchenPaperTicketAllergyContains = nameof(KitchenPaperTicketAllergyContains);
        public const string KitchenPaperLabelAllergy = nameof(KitchenPaperLabelAllergy);
        public const string KitchenPaperLabelGuest = nameof(KitchenPaperLabelGuest);
        public const string KitchenPaperLabelItemOf = nameof(KitchenPaperLabelItemOf);
        public const string KitchenPaperLabelBagOf = nameof(KitchenPaperLabelBagOf);
        public const string KitchenPaperLabelContents = nameof(KitchenPaperLabelContents);

        /// <summary>
        /// Preorder and LoyaltyClaim keys share one run with no blank line between them. Twelve
        /// keys begin "Preorder". PreorderReleased is a prefix of PreorderReleasedOnArrival, and
        /// PreorderRelease is a prefix of PreorderReleased, PreorderReleasedOnArrival and
        /// PreorderReleaseFailed.
        /// </summary>
        public const string PreorderRsvButton = nameof(PreorderRsvButton);
        public const string PreorderBanner = nameof(PreorderBanner);
        public const string PreorderBannerNoTime = nameof(PreorderBannerNoTime);
        public const string PreorderRelease = nameof(PreorderRelease);
        public const string PreorderSave = nameof(PreorderSave);
        public const string PreorderSaved = nameof(PreorderSaved);
        public const string PreorderReleased = nameof(PreorderReleased);
        public const string PreorderReleasedOnArrival = nameof(PreorderReleasedOnArrival);
        public const string PreorderNothingToRelease = nameof(PreorderNothingToRelease);
        public const string PreorderReleaseFailed = nameof(PreorderReleaseFailed);
        public const string PreorderAlreadyPaid = nameof(PreorderAlreadyPaid);
        public const string PreorderOpenFailed = nameof(PreorderOpenFailed);
        /// <summary>
        /// Twenty-eight keys begin "LoyaltyClaim". LoyaltyClaimEarned is a prefix of
        /// LoyaltyClaimEarnedStamps and LoyaltyClaimEarnedPoints.
        /// </summary>
        public const string LoyaltyClaimButton = nameof(LoyaltyClaimButton);
        public const string LoyaltyClaimTitle = nameof(LoyaltyClaimTitle);
        public const string LoyaltyClaimReceiptLine = nameof(LoyaltyClaimReceiptLine);
        public const string LoyaltyClaimPhoneLabel = nameof(LoyaltyClaimPhoneLabel);
        public const string LoyaltyClaimPhoneFormat = nameof(LoyaltyClaimPhoneFormat);
        public const string LoyaltyClaimHint = nameof(LoyaltyClaimHint);
        public const string LoyaltyClaimSubmit = nameof(LoyaltyClaimSubmit);
        public const string LoyaltyClaimCancel = nameof(LoyaltyClaimCancel);
        public const string LoyaltyClaimClose = nameof(LoyaltyClaimClose);
        public const string LoyaltyClaimDoneTitle = nameof(LoyaltyClaimDoneTitle);
        public const string LoyaltyClaimEarned = nameof(LoyaltyClaimEarned);
        public const string LoyaltyClaimEarnedStamps = nameof(LoyaltyClaimEarnedStamps);
        public const string LoyaltyClaimEarnedPoints = nameof(LoyaltyClaimEarnedPoints);
        public const string LoyaltyClaimPending = nameof(LoyaltyClaimPending);
        public const string LoyaltyClaimQrCaption = nameof(LoyaltyClaimQrCaption);
        /// <summary>
        /// Thirteen keys begin "LoyaltyClaimErr". LoyaltyClaimErrAggregator and
        /// MoveLinesErrAggregator share an ending only.
        /// </summary>
        public const string LoyaltyClaimErrAlreadyClaimed = nameof(LoyaltyClaimErrAlreadyClaimed);
        public const string LoyaltyClaimErrGuestBound = nameof(LoyaltyClaimErrGuestBound);
        public const string LoyaltyClaimErrTooOld = nameof(LoyaltyClaimErrTooOld);
        public const string LoyaltyClaimErrProgramOff = nameof(LoyaltyClaimErrProgramOff);
        public const string LoyaltyClaimErrClaimOff = nameof(LoyaltyClaimErrClaimOff);
        public const string LoyaltyClaimErrNotRealized = nameof(LoyaltyClaimErrNotRealized);
        public const string LoyaltyClaimErrReversed = nameof(LoyaltyClaimErrReversed);
        public const string LoyaltyClaimErrAggregator = nameof(LoyaltyClaimErrAggregator);
        public const string LoyaltyClaimErrNoItems = nameof(LoyaltyClaimErrNoItems);
        public const string LoyaltyClaimErrNotFound = nameof(LoyaltyClaimErrNotFound);
        public const string LoyaltyClaimErrPhoneRequired = nameof(LoyaltyClaimErrPhoneRequired);
        public const string LoyaltyClaimErrForbidden = nameof(LoyaltyClaimErrForbidden);
        public const string LoyaltyClaimErrFailed = nameof(LoyaltyClaimErrFailed);

        /// <summary>
        /// One hundred forty-three keys begin "Autonomy". AutonomyAutonomyDays and
        /// AutonomyAutonomyLeft repeat the word as written. AutonomyRegister is a prefix of
        /// AutonomyRegisterAgain and AutonomyRegistered.
        /// </summary>
        public const string AutonomyMenuEntry = nameof(AutonomyMenuEntry);
        public const string AutonomySetupTitle = nameof(AutonomySetupTitle);
        public const string AutonomySetupHint = nameof(AutonomySetupHint);
        public const string AutonomyLocation = nameof(AutonomyLocation);
        public const string AutonomyNoLocation = nameof(AutonomyNoLocation);
        public const string AutonomyRegister = nameof(AutonomyRegister);
        public const string AutonomyRegisterAgain = nameof(AutonomyRegisterAgain);
        public const string AutonomyDelegationKey = nameof(AutonomyDelegationKey);
        public const string AutonomyRefreshBundle = nameof(AutonomyRefreshBundle);
        public const string AutonomyRegistered = nameof(AutonomyRegistered);
        public const string AutonomyDelegationDone = nameof(AutonomyDelegationDone);
        /// <summary>
        /// AutonomyBundleDone and AutonomyBundleUnchanged, together with AutonomyBundleNone,
        /// AutonomyBundleUntil and AutonomyBundleExpired below, make five keys with
        /// "AutonomyBundle". AutonomyErrBundle and AutonomyRefreshBundle do not start with it.
        /// </summary>
        public const string AutonomyBundleDone = nameof(AutonomyBundleDone);
        public const string AutonomyBundleUnchanged = nameof(AutonomyBundleUnchanged);
        public const string AutonomyClose = nameof(AutonomyClose);
        public const string AutonomyReadinessTitle = nameof(AutonomyReadinessTitle);
        /// <summary>
        /// AutonomyKeyLevel, AutonomyKeyMissing and AutonomyKeyLost begin with "AutonomyKey". The
        /// four AutonomyLevel keys below begin differently. WinAutonomyLevelTpm and
        /// WinAutonomyLevelSoftwareWindows start with "Win", so an "AutonomyLevel" test finds only
        /// the four declared here.
        /// </summary>
        public const string AutonomyKeyLevel = nameof(AutonomyKeyLevel);
        public const string AutonomyLevelStrongbox = nameof(AutonomyLevelStrongbox);
        public const string AutonomyLevelTee = nameof(AutonomyLevelTee);
        public const string AutonomyLevelSoftware = nameof(AutonomyLevelSoftware);
        public const string AutonomyLevelUnknown = nameof(AutonomyLevelUnknown);
        public const string AutonomyKeyMissing = nameof(AutonomyKeyMissing);
        public const string AutonomyKeyLost = nameof(AutonomyKeyLost);
        public const string AutonomyProvisionedYes = nameof(AutonomyProvisionedYes);
        public const string AutonomyProvisionedNo = nameof(AutonomyProvisionedNo);
        public const string AutonomyBundleNone = nameof(AutonomyBundleNone);
        public const string AutonomyBundleUntil = nameof(AutonomyBundleUntil);
        public const string AutonomyBundleExpired = nameof(AutonomyBundleExpired);
        public const string AutonomyAutonomyDays = nameof(AutonomyAutonomyDays);
        public const string AutonomyAutonomyLeft = nameof(AutonomyAutonomyLeft);
        public const string AutonomyStorageDays = nameof(AutonomyStorageDays);
        public const string AutonomyPeopleCount = nameof(AutonomyPeopleCount);
        public const string AutonomyNeedsPin = nameof(AutonomyNeedsPin);
        public const string AutonomyAllPinsReady = nameof(AutonomyAllPinsReady);
        public const string AutonomyCanDelegate = nameof(AutonomyCanDelegate);
        public const string AutonomyDelegationMissing = nameof(AutonomyDelegationMissing);
        /// <summary>
        /// AutonomyClockDistrust begins with "AutonomyClock", like the four AutonomyClock keys
        /// declared later, so that prefix returns five values. AutonomyErrClockUncertain does not
        /// share it.
        /// </summary>
        public const string AutonomyClockDistrust = nameof(AutonomyClockDistrust);
        public const string AutonomyDeviceRevoked = nameof(AutonomyDeviceRevoked);
        /// <summary>
        /// Autonomy error keys come in two runs, twelve here and thirteen more from
        /// AutonomyErrRightsWidened. A prefix test on "AutonomyErr" collects both runs, twenty-five
        /// values.
        /// </summary>
        public const string AutonomyErrAutonomyDisabled = nameof(AutonomyErrAutonomyDisabled);
        public const string AutonomyErrProvisionRequired = nameof(AutonomyErrProvisionRequired);
        public const string AutonomyErrDelegationRight = nameof(AutonomyErrDelegationRight);
        public const string AutonomyErrUnavailable = nameof(AutonomyErrUnavailable);
        public const string AutonomyErrNotSignedIn = nameof(AutonomyErrNotSignedIn);
        public const string AutonomyErrNetwork = nameof(AutonomyErrNetwork);
        public const string AutonomyErrChallenge = nameof(AutonomyErrChallenge);
        public const string AutonomyErrKeyInUse = nameof(AutonomyErrKeyInUse);
        public const string AutonomyErrNotProvisioned = nameof(AutonomyErrNotProvisioned);
        public const string AutonomyErrRetired = nameof(AutonomyErrRetired);
        public const string AutonomyErrBundle = nameof(AutonomyErrBundle);
        public const string AutonomyErrGeneric = nameof(AutonomyErrGeneric);
        public const string AutonomyPickTitle = nameof(AutonomyPickTitle);
        public const string AutonomyPickHint = nameof(AutonomyPickHint);
        public const string AutonomyPickEmpty = nameof(AutonomyPickEmpty);
        public const string AutonomyLocalBadge = nameof(AutonomyLocalBadge);
        public const string AutonomyNoPinBadge = nameof(AutonomyNoPinBadge);
        /// <summary>
        /// AutonomyPinFor sits apart from AutonomyPin, AutonomyPin2 and AutonomyPinMismatch,
        /// declared later, and all four begin with "AutonomyPin". An exact match is needed for
        /// AutonomyPin itself.
        /// </summary>
        public const string AutonomyPinFor = nameof(AutonomyPinFor);
        public const string AutonomyBack = nameof(AutonomyBack);
        public const string AutonomyUnlock = nameof(AutonomyUnlock);
        public const string AutonomyCancel = nameof(AutonomyCancel);
        public const string AutonomyWrongPin = nameof(AutonomyWrongPin);
        public const string AutonomyWaitSeconds = nameof(AutonomyWaitSeconds);
        /// <summary>
        /// AutonomyLockedUntil, AutonomyLockedBanner and AutonomyLockedBannerAction begin with
        /// "AutonomyLocked". AutonomyLockTill begins with "AutonomyLock" but not "AutonomyLocked".
        /// AutonomyErrLocked matches neither.
        /// </summary>
        public const string AutonomyLockedUntil = nameof(AutonomyLockedUntil);
        /// <summary>
        /// Six keys begin "AutonomyRefused". AutonomyErrRefused and AutonomyRefusedRevoked share
        /// words but not that prefix in the first case.
        /// </summary>
        public const string AutonomyRefusedPinNotSet = nameof(AutonomyRefusedPinNotSet);
        public const string AutonomyRefusedRevoked = nameof(AutonomyRefusedRevoked);
        public const string AutonomyRefusedExpired = nameof(AutonomyRefusedExpired);
        public const string AutonomyRefusedNotYet = nameof(AutonomyRefusedNotYet);
        public const string AutonomyRefusedPinFormat = nameof(AutonomyRefusedPinFormat);
        public const string AutonomyRefusedOther = nameof(AutonomyRefusedOther);
        public const string AutonomyLockedBanner = nameof(AutonomyLockedBanner);
        public const string AutonomyLockedBannerAction = nameof(AutonomyLockedBannerAction);
        public const string AutonomyLockTill = nameof(AutonomyLockTill);
        public const string AutonomyClockBanner = nameof(AutonomyClockBanner);
        public const string AutonomyClockConfirm = nameof(AutonomyClockConfirm);
        public const string AutonomyClockNeedAdmin = nameof(AutonomyClockNeedAdmin);
        public const string AutonomyClockConfirmed = nameof(AutonomyClockConfirmed);
        /// <summary>
        /// AutonomyStaffTitle, AutonomyStaffHint, AutonomyStaffNeedAdmin and, later,
        /// AutonomyStaffEmpty begin with "AutonomyStaff". AutonomyAddStaff and AutonomyRemoveStaff
        /// end with "Staff" instead.
        /// </summary>
        public const string AutonomyStaffTitle = nameof(AutonomyStaffTitle);
        public const string AutonomyStaffHint = nameof(AutonomyStaffHint);
        public const string AutonomyStaffNeedAdmin = nameof(AutonomyStaffNeedAdmin);
        public const string AutonomyAddStaff = nameof(AutonomyAddStaff);
        public const string AutonomyAddTitle = nameof(AutonomyAddTitle);
        public const string AutonomyName = nameof(AutonomyName);
        public const string AutonomyEmail = nameof(AutonomyEmail);
        public const string AutonomyRole = nameof(AutonomyRole);
        public const string AutonomyNoRoles = nameof(AutonomyNoRoles);
        /// <summary>
        /// AutonomyPin is a prefix of AutonomyPin2, AutonomyPinFor and AutonomyPinMismatch. The
        /// digit is part of the value "AutonomyPin2".
        /// </summary>
        public const string AutonomyPin = nameof(AutonomyPin);
        public const string AutonomyPin2 = nameof(AutonomyPin2);
        public const string AutonomyPinMismatch = nameof(AutonomyPinMismatch);
        public const string AutonomyCreate = nameof(AutonomyCreate);
        public const string AutonomyCreated = nameof(AutonomyCreated);
        /// <summary>
        /// AutonomyRemoveStaff, AutonomyRemoveTitle, AutonomyRemoveHint and AutonomyRemoveConfirm
        /// begin with "AutonomyRemove". AutonomyReason sits among them in the source but does not
        /// share the prefix.
        /// </summary>
        public const string AutonomyRemoveStaff = nameof(AutonomyRemoveStaff);
        public const string AutonomyRemoveTitle = nameof(AutonomyRemoveTitle);
        public const string AutonomyRemoveHint = nameof(AutonomyRemoveHint);
        public const string AutonomyReason = nameof(AutonomyReason);
        public const string AutonomyRemoveConfirm = nameof(AutonomyRemoveConfirm);
        /// <summary>
        /// AutonomyRevokedHere and AutonomyRevokedNeighbours begin with "AutonomyRevoked".
        /// AutonomyDeviceRevoked and AutonomyRefusedRevoked only end with that word.
        /// </summary>
        public const string AutonomyRevokedHere = nameof(AutonomyRevokedHere);
        public const string AutonomyRevokedNeighbours = nameof(AutonomyRevokedNeighbours);
        public const string AutonomyStaffEmpty = nameof(AutonomyStaffEmpty);
        public const string AutonomyErrRightsWidened = nameof(AutonomyErrRightsWidened);
        public const string AutonomyErrRoleVersion = nameof(AutonomyErrRoleVersion);
        public const string AutonomyErrDelegationKeyMissing = nameof(AutonomyErrDelegationKeyMissing);
        public const string AutonomyErrDelegationNotGranted = nameof(AutonomyErrDelegationNotGranted);
        public const string AutonomyErrBadClaims = nameof(AutonomyErrBadClaims);
        public const string AutonomyErrCannotRevokeOwner = nameof(AutonomyErrCannotRevokeOwner);
        public const string AutonomyErrTargetAboveCeiling = nameof(AutonomyErrTargetAboveCeiling);
        public const string AutonomyErrScopeExceeded = nameof(AutonomyErrScopeExceeded);
        public const string AutonomyErrDeviceNotAllowed = nameof(AutonomyErrDeviceNotAllowed);
        public const string AutonomyErrLocked = nameof(AutonomyErrLocked);
        public const string AutonomyErrClockUncertain = nameof(AutonomyErrClockUncertain);
        public const string AutonomyErrJournal = nameof(AutonomyErrJournal);
        public const string AutonomyErrRefused = nameof(AutonomyErrRefused);
        /// <summary>
        /// Five keys begin "AutonomyKktShift". With AutonomyKktOpsUnknown and
        /// AutonomyKktBridgeUnreachable, a test on "AutonomyKkt" returns seven values. Six
        /// AutonomyOfd keys follow.
        /// </summary>
        public const string AutonomyShiftProvisionalReport = nameof(AutonomyShiftProvisionalReport);
        public const string AutonomyShiftCloseLocal = nameof(AutonomyShiftCloseLocal);
        public const string AutonomyKktShiftClosed = nameof(AutonomyKktShiftClosed);
        public const string AutonomyKktShiftOk = nameof(AutonomyKktShiftOk);
        public const string AutonomyKktShiftSoon = nameof(AutonomyKktShiftSoon);
        public const string AutonomyKktShiftExpired = nameof(AutonomyKktShiftExpired);
        public const string AutonomyKktShiftUnknown = nameof(AutonomyKktShiftUnknown);
        public const string AutonomyOfdOk = nameof(AutonomyOfdOk);
        public const string AutonomyOfdBacklog = nameof(AutonomyOfdBacklog);
        public const string AutonomyOfdWarn = nameof(AutonomyOfdWarn);
        public const string AutonomyOfdLastDay = nameof(AutonomyOfdLastDay);
        public const string AutonomyOfdExpired = nameof(AutonomyOfdExpired);
        public const string AutonomyOfdUnknown = nameof(AutonomyOfdUnknown);
        public const string AutonomyKktOpsUnknown = nameof(AutonomyKktOpsUnknown);
        public const string AutonomyKktBridgeUnreachable = nameof(AutonomyKktBridgeUnreachable);
        /// <summary>
        /// AutonomySnapMenu is a prefix of AutonomySnapMenuMissing, and AutonomySnapStaff is a
        /// prefix of AutonomySnapStaffMissing.
        /// </summary>
        public const string AutonomySnapMenu = nameof(AutonomySnapMenu);
        public const string AutonomySnapStaff = nameof(AutonomySnapStaff);
        public const string AutonomySnapMenuMissing = nameof(AutonomySnapMenuMissing);
        public const string AutonomySnapStaffMissing = nameof(AutonomySnapStaffMissing);
        public const string AutonomyReauthHint = nameof(AutonomyReauthHint);
        public const string AutonomyReauthAction = nameof(AutonomyReauthAction);
        public const string AutonomyReauthBack = nameof(AutonomyReauthBack);
        /// <summary>
        /// Eleven keys begin "AutonomyApprove". AutonomyApproveEmpty is a prefix of
        /// AutonomyApproveEmptyVoid, and AutonomyApproveInsufficient is a prefix of
        /// AutonomyApproveInsufficientVoid. AutonomyRefundQueued follows them without that prefix.
        /// </summary>
        public const string AutonomyApproveTitle = nameof(AutonomyApproveTitle);
        public const string AutonomyApproveHintAmount = nameof(AutonomyApproveHintAmount);
        public const string AutonomyApproveHintNoRight = nameof(AutonomyApproveHintNoRight);
        public const string AutonomyApproveHintNoReceipt = nameof(AutonomyApproveHintNoReceipt);
        public const string AutonomyApproveEmpty = nameof(AutonomyApproveEmpty);
        public const string AutonomyApproveConfirm = nameof(AutonomyApproveConfirm);
        public const string AutonomyApproveInsufficient = nameof(AutonomyApproveInsufficient);
        public const string AutonomyApproveHintRefundRole = nameof(AutonomyApproveHintRefundRole);
        public const string AutonomyApproveHintVoid = nameof(AutonomyApproveHintVoid);
        public const string AutonomyApproveEmptyVoid = nameof(AutonomyApproveEmptyVoid);
        public const string AutonomyApproveInsufficientVoid = nameof(AutonomyApproveInsufficientVoid);
        public const string AutonomyRefundQueued = nameof(AutonomyRefundQueued);

        /// <summary>
        /// Five keys beginning "ModifierGroup": Exactly, Range, AtLeast, UpTo and Any. No numbers
        /// or bounds are attached to them in this class.
        /// </summary>
        public const string ModifierGroupExactly = nameof(ModifierGroupExactly);
        public const string ModifierGroupRange = nameof(ModifierGroupRange);
        public const string ModifierGroupAtLeast = nameof(ModifierGroupAtLeast);
        public const string ModifierGroupUpTo = nameof(ModifierGroupUpTo);
        public const string ModifierGroupAny = nameof(ModifierGroupAny);

        /// <summary>
        /// Twenty-six keys begin "SvRefund". The Gc and Mb sets share BlockOffline, BlockExchange,
        /// NothingLeft, PreviewFailed, CloseFailed, ConfirmTitle, ConfirmMessage, ConfirmPartial
        /// and Done. The Mb set adds HeldByVisits, PriceUnknown, NotRefundable and AlreadyRefunded,
        /// thirteen against nine.
        /// </summary>
        public const string SvRefundBlockLoad = nameof(SvRefundBlockLoad);
        public const string SvRefundGcBlockOffline = nameof(SvRefundGcBlockOffline);
        public const string SvRefundGcBlockExchange = nameof(SvRefundGcBlockExchange);
        public const string SvRefundGcNothingLeft = nameof(SvRefundGcNothingLeft);
        public const string SvRefundGcPreviewFailed = nameof(SvRefundGcPreviewFailed);
        public const string SvRefundGcCloseFailed = nameof(SvRefundGcCloseFailed);
        public const string SvRefundGcConfirmTitle = nameof(SvRefundGcConfirmTitle);
        public const string SvRefundGcConfirmMessage = nameof(SvRefundGcConfirmMessage);
        public const string SvRefundGcConfirmPartial = nameof(SvRefundGcConfirmPartial);
        public const string SvRefundGcDone = nameof(SvRefundGcDone);
        public const string SvRefundMbBlockOffline = nameof(SvRefundMbBlockOffline);
        public const string SvRefundMbBlockExchange = nameof(SvRefundMbBlockExchange);
        public const string SvRefundMbHeldByVisits = nameof(SvRefundMbHeldByVisits);
        public const string SvRefundMbNothingLeft = nameof(SvRefundMbNothingLeft);
        public const string SvRefundMbPriceUnknown = nameof(SvRefundMbPriceUnknown);
        public const string SvRefundMbNotRefundable = nameof(SvRefundMbNotRefundable);
        public const string SvRefundMbAlreadyRefunded = nameof(SvRefundMbAlreadyRefunded);
        public const string SvRefundMbPreviewFailed = nameof(SvRefundMbPreviewFailed);
        public const string SvRefundMbCloseFailed = nameof(SvRefundMbCloseFailed);
        public const string SvRefundMbConfirmTitle = nameof(SvRefundMbConfirmTitle);
        public const string SvRefundMbConfirmMessage = nameof(SvRefundMbConfirmMessage);
        public const string SvRefundMbConfirmPartial = nameof(SvRefundMbConfirmPartial);
        public const string SvRefundMbDone = nameof(SvRefundMbDone);
        /// <summary>
        /// SvRefundAmountChanged, SvRefundConfirmOk and SvRefundCancel carry neither "Gc" nor "Mb".
        /// SvRefundConfirmOk is matched by neither "SvRefundGcConfirm" nor "SvRefundMbConfirm".
        /// </summary>
        public const string SvRefundAmountChanged = nameof(SvRefundAmountChanged);
        public const string SvRefundConfirmOk = nameof(SvRefundConfirmOk);
        public const string SvRefundCancel = nameof(SvRefundCancel);

        /// <summary>
        /// Fifty-nine keys begin "App". AppAppTitle repeats the word as written. AppSignIn is a
        /// prefix of AppSignInWithQr, and three keys begin "AppError".
        /// </summary>
        public const string AppAppTitle = nameof(AppAppTitle);
        public const string AppEmail = nameof(AppEmail);
        public const string AppPassword = nameof(AppPassword);
        public const string AppSignIn = nameof(AppSignIn);
        public const string AppSignInWithQr = nameof(AppSignInWithQr);
        public const string AppSignOut = nameof(AppSignOut);
        public const string AppInvalidCredentials = nameof(AppInvalidCredentials);
        public const string AppErrorSignInFailed = nameof(AppErrorSignInFailed);
        public const string AppErrorNetwork = nameof(AppErrorNetwork);
        public const string AppErrorAdditionalStep = nameof(AppErrorAdditionalStep);
        public const string AppLoading = nameof(AppLoading);
        /// <summary>
        /// Fourteen keys begin "AppQr". AppQrCameraPermNeeded and PosScanCameraPermNeeded end alike
        /// but are separate values, as are AppQrGrantPermission and PosScanGrantPermission.
        /// </summary>
        public const string AppQrSignInTitle = nameof(AppQrSignInTitle);
        public const string AppQrCameraPermNeeded = nameof(AppQrCameraPermNeeded);
        public const string AppQrGrantPermission = nameof(AppQrGrantPermission);
        public const string AppQrEnterManually = nameof(AppQrEnterManually);
        public const string AppQrUseScanner = nameof(AppQrUseScanner);
        public const string AppQrEnterCodeTitle = nameof(AppQrEnterCodeTitle);
        public const string AppQrCodeLabel = nameof(AppQrCodeLabel);
        public const string AppQrPinLabel = nameof(AppQrPinLabel);
        public const string AppQrAlignHint = nameof(AppQrAlignHint);
        public const string AppQrPinRequired = nameof(AppQrPinRequired);
        public const string AppQrInvalidPin = nameof(AppQrInvalidPin);
        public const string AppQrExpired = nameof(AppQrExpired);
        public const string AppQrNotFound = nameof(AppQrNotFound);
        public const string AppQrNotConnected = nameof(AppQrNotConnected);
        /// <summary>
        /// Thirty-three keys begin "AppBridge". "AppBridgeTest" prefixes AppBridgeTesting and the
        /// four result keys after it, six values in all. "AppBridgeSecure" is not a prefix of
        /// "AppBridgeInsecure".
        /// </summary>
        public const string AppBridgeSection = nameof(AppBridgeSection);
        public const string AppBridgeNotPaired = nameof(AppBridgeNotPaired);
        public const string AppBridgePairHint = nameof(AppBridgePairHint);
        public const string AppBridgeHostLabel = nameof(AppBridgeHostLabel);
        public const string AppBridgePortLabel = nameof(AppBridgePortLabel);
        public const string AppBridgePinLabel = nameof(AppBridgePinLabel);
        public const string AppBridgePairAction = nameof(AppBridgePairAction);
        public const string AppBridgePairedAt = nameof(AppBridgePairedAt);
        public const string AppBridgeTest = nameof(AppBridgeTest);
        public const string AppBridgeUnpair = nameof(AppBridgeUnpair);
        public const string AppBridgeTesting = nameof(AppBridgeTesting);
        public const string AppBridgeTestHasDevice = nameof(AppBridgeTestHasDevice);
        public const string AppBridgeTestNoDevice = nameof(AppBridgeTestNoDevice);
        public const string AppBridgeTestUnreachable = nameof(AppBridgeTestUnreachable);
        public const string AppBridgeTestError = nameof(AppBridgeTestError);
        public const string AppBridgeErrorInvalidPin = nameof(AppBridgeErrorInvalidPin);
        public const string AppBridgeErrorRateLimited = nameof(AppBridgeErrorRateLimited);
        public const string AppBridgeErrorNetwork = nameof(AppBridgeErrorNetwork);
        /// <summary>
        /// Eight keys begin "AppBridgeFp". AppBridgeFpMatch is not a prefix of AppBridgeFpMismatch,
        /// and AppBridgeFpEchoAbandoned and AppBridgeFpEchoLeft share "AppBridgeFpEcho".
        /// </summary>
        public const string AppBridgeFpTitle = nameof(AppBridgeFpTitle);
        public const string AppBridgeFpBody = nameof(AppBridgeFpBody);
        public const string AppBridgeFpMatch = nameof(AppBridgeFpMatch);
        public const string AppBridgeFpMismatch = nameof(AppBridgeFpMismatch);
        public const string AppBridgeFpRejected = nameof(AppBridgeFpRejected);
        public const string AppBridgeInsecure = nameof(AppBridgeInsecure);
        public const string AppBridgeSecure = nameof(AppBridgeSecure);
        public const string AppBridgeErrorOldBridge = nameof(AppBridgeErrorOldBridge);
        public const string AppBridgeErrorNoSecure = nameof(AppBridgeErrorNoSecure);
        public const string AppBridgeFpChangedDuringPair = nameof(AppBridgeFpChangedDuringPair);
        public const string AppBridgeFpEchoAbandoned = nameof(AppBridgeFpEchoAbandoned);
        public const string AppBridgeFpEchoLeft = nameof(AppBridgeFpEchoLeft);
        /// <summary>
        /// AppBridgeCertChanged is a prefix of AppBridgeCertChangedBody. AppBridgeRepairAction
        /// follows in the same run.
        /// </summary>
        public const string AppBridgeCertChanged = nameof(AppBridgeCertChanged);
        public const string AppBridgeCertChangedBody = nameof(AppBridgeCertChangedBody);
        public const string AppBridgeRepairAction = nameof(AppBridgeRepairAction);
        /// <summary>
        /// AppDeviceMenu starts with "App" but not "AppBridge", though it is declared at the end of
        /// the bridge run.
        /// </summary>
        public const string AppDeviceMenu = nameof(AppDeviceMenu);

        /// <summary>
        /// Eighteen keys begin "Update". UpdateCheck is a prefix of UpdateChecking, and three keys
        /// begin "UpdateErr". WinUpdateRestart, WinUpdateRunCommand and WinUpdateErrInstaller begin
        /// with "Win" and fall outside an "Update" test.
        /// </summary>
        public const string UpdateAvailable = nameof(UpdateAvailable);
        public const string UpdateLater = nameof(UpdateLater);
        public const string UpdateDownloading = nameof(UpdateDownloading);
        public const string UpdateInstall = nameof(UpdateInstall);
        public const string UpdateInstalling = nameof(UpdateInstalling);
        public const string UpdateFailed = nameof(UpdateFailed);
        public const string UpdateRetry = nameof(UpdateRetry);
        public const string UpdateClose = nameof(UpdateClose);
        public const string UpdateUpToDate = nameof(UpdateUpToDate);
        public const string UpdateErrChecksum = nameof(UpdateErrChecksum);
        public const string UpdateErrNetwork = nameof(UpdateErrNetwork);
        public const string UpdateErrStorage = nameof(UpdateErrStorage);
        public const string UpdateDoneTitle = nameof(UpdateDoneTitle);
        public const string UpdateChecking = nameof(UpdateChecking);
        public const string UpdateCheck = nameof(UpdateCheck);
        public const string UpdateVersion = nameof(UpdateVersion);
        public const string UpdateViaStore = nameof(UpdateViaStore);
        public const string UpdateBusy = nameof(UpdateBusy);

        /// <summary>
        /// Fifty-one keys begin "Diag". DiagSent is a prefix of DiagSentBridgeIssue. DiagAndBridge
        /// and DiagPartBridge both end with "Bridge" but share no prefix beyond "Diag".
        /// </summary>
        public const string DiagTitle = nameof(DiagTitle);
        public const string DiagBody = nameof(DiagBody);
        public const string DiagAndBridge = nameof(DiagAndBridge);
        public const string DiagNote = nameof(DiagNote);
        public const string DiagExpiresIn = nameof(DiagExpiresIn);
        public const string DiagDecline = nameof(DiagDecline);
        public const string DiagSend = nameof(DiagSend);
        public const string DiagSending = nameof(DiagSending);
        public const string DiagSent = nameof(DiagSent);
        public const string DiagSentBridgeIssue = nameof(DiagSentBridgeIssue);
        public const string DiagFailed = nameof(DiagFailed);
        /// <summary>
        /// The four DiagReason keys come in two runs: NoBridge and Network here, and RateLimited
        /// and Unavailable after the DiagSelf keys.
        /// </summary>
        public const string DiagReasonNoBridge = nameof(DiagReasonNoBridge);
        public const string DiagReasonNetwork = nameof(DiagReasonNetwork);
        /// <summary>
        /// Seven keys begin "DiagSelf". DiagSelfWhat is a prefix of DiagSelfWhatHint, and
        /// DiagSelfSent is a prefix of DiagSelfSentHint.
        /// </summary>
        public const string DiagSelfAction = nameof(DiagSelfAction);
        public const string DiagSelfBody = nameof(DiagSelfBody);
        public const string DiagSelfWhat = nameof(DiagSelfWhat);
        public const string DiagSelfWhatHint = nameof(DiagSelfWhatHint);
        public const string DiagSelfSent = nameof(DiagSelfSent);
        public const string DiagSelfSentHint = nameof(DiagSelfSentHint);
        public const string DiagSelfCopy = nameof(DiagSelfCopy);
        public const string DiagReasonRateLimited = nameof(DiagReasonRateLimited);
        public const string DiagReasonUnavailable = nameof(DiagReasonUnavailable);
        public const string DiagProgressTitle = nameof(DiagProgressTitle);
        public const string DiagProgressHint = nameof(DiagProgressHint);
        public const string DiagStepRequest = nameof(DiagStepRequest);
        public const string DiagStepComplete = nameof(DiagStepComplete);
        /// <summary>
        /// DiagPartPos and DiagPartBridge here, and DiagPartSent, DiagPartNotSent, DiagPartFailed
        /// and DiagPartSkipped below, make six DiagPart keys. "DiagPartSent" is not a prefix of
        /// "DiagPartNotSent".
        /// </summary>
        public const string DiagPartPos = nameof(DiagPartPos);
        public const string DiagPartBridge = nameof(DiagPartBridge);
        public const string DiagResultSent = nameof(DiagResultSent);
        public const string DiagResultPartial = nameof(DiagResultPartial);
        public const string DiagResultFailed = nameof(DiagResultFailed);
        public const string DiagPartSent = nameof(DiagPartSent);
        public const string DiagPartNotSent = nameof(DiagPartNotSent);
        public const string DiagPartFailed = nameof(DiagPartFailed);
        public const string DiagPartSkipped = nameof(DiagPartSkipped);
        public const string DiagDestination = nameof(DiagDestination);
        public const string DiagRefLabel = nameof(DiagRefLabel);
        public const string DiagRetry = nameof(DiagRetry);
        public const string DiagCodeLabel = nameof(DiagCodeLabel);
        /// <summary>
        /// Twelve keys begin "DiagWhy". DiagWhyServerReply and DiagWhyServerError share
        /// "DiagWhyServer"; DiagWhyRateLimitedWait and DiagReasonRateLimited share only a word.
        /// </summary>
        public const string DiagWhyNetwork = nameof(DiagWhyNetwork);
        public const string DiagWhyBridge = nameof(DiagWhyBridge);
        public const string DiagWhyUnauthorized = nameof(DiagWhyUnauthorized);
        public const string DiagWhyRateLimitedWait = nameof(DiagWhyRateLimitedWait);
        public const string DiagWhyRegion = nameof(DiagWhyRegion);
        public const string DiagWhyServiceOff = nameof(DiagWhyServiceOff);
        public const string DiagWhyTooLarge = nameof(DiagWhyTooLarge);
        public const string DiagWhyExpired = nameof(DiagWhyExpired);
        public const string DiagWhyServerReply = nameof(DiagWhyServerReply);
        public const string DiagWhyServerError = nameof(DiagWhyServerError);
        public const string DiagWhyCancelled = nameof(DiagWhyCancelled);
        public const string DiagWhyUnknown = nameof(DiagWhyUnknown);

        /// <summary>
        /// The WinBridge keys are spread over three places: WinBridgeLocalCheck at the top of the
        /// class, this run up to WinBridgeLanTitle, and the run from WinBridgeOfferTitle to
        /// WinBridgeWaiting. A prefix scan on "WinBridge" gathers all three.
        /// </summary>
        public const string WinBridgeLocalTitle = nameof(WinBridgeLocalTitle);
        public const string WinBridgeLocalFound = nameof(WinBridgeLocalFound);
        public const string WinBridgeLocalMissing = nameof(WinBridgeLocalMissing);
        public const string WinBridgeLocalConnected = nameof(WinBridgeLocalConnected);
        public const string WinBridgeDevicesEmpty = nameof(WinBridgeDevicesEmpty);
        public const string WinBridgeDevicesFailed = nameof(WinBridgeDevicesFailed);
        public const string WinBridgeRefresh = nameof(WinBridgeRefresh);
        /// <summary>
        /// Four WinBridgeState keys, Ready, Warning, Error and Offline. No state order is encoded
        /// here.
        /// </summary>
        public const string WinBridgeStateReady = nameof(WinBridgeStateReady);
        public const string WinBridgeStateWarning = nameof(WinBridgeStateWarning);
        public const string WinBridgeStateError = nameof(WinBridgeStateError);
        public const string WinBridgeStateOffline = nameof(WinBridgeStateOffline);
        /// <summary>
        /// Thirteen keys begin "WinBridgeRole". WinBridgeRolePrinter is not a prefix of
        /// WinBridgeRoleReceiptPrinter, WinBridgeRoleKitchenPrinter or WinBridgeRoleLabelPrinter,
        /// because each of those has a word before "Printer".
        /// </summary>
        public const string WinBridgeRoleFiscal = nameof(WinBridgeRoleFiscal);
        public const string WinBridgeRoleTerminal = nameof(WinBridgeRoleTerminal);
        public const string WinBridgeRoleReceiptPrinter = nameof(WinBridgeRoleReceiptPrinter);
        public const string WinBridgeRoleKitchenPrinter = nameof(WinBridgeRoleKitchenPrinter);
        public const string WinBridgeRoleLabelPrinter = nameof(WinBridgeRoleLabelPrinter);
        public const string WinBridgeRolePrinter = nameof(WinBridgeRolePrinter);
        public const string WinBridgeRoleDrawer = nameof(WinBridgeRoleDrawer);
        public const string WinBridgeRoleScale = nameof(WinBridgeRoleScale);
        public const string WinBridgeRoleScanner = nameof(WinBridgeRoleScanner);
        public const string WinBridgeRoleDisplay = nameof(WinBridgeRoleDisplay);
        public const string WinBridgeRoleEgais = nameof(WinBridgeRoleEgais);
        public const string WinBridgeRolePour = nameof(WinBridgeRolePour);
        public const string WinBridgeRoleOther = nameof(WinBridgeRoleOther);
        /// <summary>
        /// WinBridgeLanConnect, WinBridgeLanNone, WinBridgeLanBackup and WinBridgeLanTitle begin
        /// with "WinBridgeLan". PosFiscalViaLanSuffix only contains "Lan".
        /// </summary>
        public const string WinBridgeLanConnect = nameof(WinBridgeLanConnect);
        public const string WinBridgeLanNone = nameof(WinBridgeLanNone);
        public const string WinBridgeLanBackup = nameof(WinBridgeLanBackup);
        public const string WinBridgeCardNoBridge = nameof(WinBridgeCardNoBridge);
        public const string WinBridgeInstall = nameof(WinBridgeInstall);
        public const string WinBridgeLanTitle = nameof(WinBridgeLanTitle);
        public const string WinTakingPending = nameof(WinTakingPending);
        public const string WinScanHidHint = nameof(WinScanHidHint);
        /// <summary>
        /// WinAutonomyLevelTpm and WinAutonomyLevelSoftwareWindows begin with "Win", as do the
        /// WinAutonomyRenew, WinAutonomyStorageLowDays and WinAutonomyDrain keys below, eight in
        /// all. WinAutonomyDrain is a prefix of WinAutonomyDrainWaiting.
        /// </summary>
        public const string WinAutonomyLevelTpm = nameof(WinAutonomyLevelTpm);
        public const string WinAutonomyLevelSoftwareWindows = nameof(WinAutonomyLevelSoftwareWindows);
        /// <summary>
        /// Eight keys begin "WinRefund", three of them "WinRefundPhase". WinRefundDiscard and
        /// CardChargeJournalDiscard share an ending only.
        /// </summary>
        public const string WinRefundUnfinished = nameof(WinRefundUnfinished);
        public const string WinRefundPhaseRegistry = nameof(WinRefundPhaseRegistry);
        public const string WinRefundPhaseCash = nameof(WinRefundPhaseCash);
        public const string WinRefundPhaseFiscal = nameof(WinRefundPhaseFiscal);
        public const string WinRefundContinue = nameof(WinRefundContinue);
        public const string WinRefundDiscard = nameof(WinRefundDiscard);
        public const string WinRefundIncomplete = nameof(WinRefundIncomplete);
        public const string WinRefundUncertain = nameof(WinRefundUncertain);
        /// <summary>
        /// WinCmdPark and WinCmdSynced join the four WinCmd keys at the top of the class, making
        /// six. WinStationSetOff joins the WinStationSet keys there.
        /// </summary>
        public const string WinCmdPark = nameof(WinCmdPark);
        public const string WinCmdSynced = nameof(WinCmdSynced);
        public const string WinStationSetOff = nameof(WinStationSetOff);
        public const string WinAutonomyRenewAuto = nameof(WinAutonomyRenewAuto);
        public const string WinAutonomyRenewSignIn = nameof(WinAutonomyRenewSignIn);
        public const string WinAutonomyRenewFailed = nameof(WinAutonomyRenewFailed);
        public const string WinAutonomyStorageLowDays = nameof(WinAutonomyStorageLowDays);
        public const string WinAutonomyDrain = nameof(WinAutonomyDrain);
        public const string WinAutonomyDrainWaiting = nameof(WinAutonomyDrainWaiting);
        /// <summary>
        /// WinWorkspaceCurrent and WinWorkspaceHint join WinWorkspaceTitle and WinWorkspaceChoose.
        /// "WinDesignInBrowser" is a prefix of WinDesignInBrowserHint and
        /// WinDesignInBrowserAutoHint. WinDesignBrowserFailed lacks "In" and is not matched.
        /// </summary>
        public const string WinWorkspaceCurrent = nameof(WinWorkspaceCurrent);
        public const string WinWorkspaceHint = nameof(WinWorkspaceHint);
        public const string WinDesignInBrowserHint = nameof(WinDesignInBrowserHint);
        public const string WinDesignBrowserFailed = nameof(WinDesignBrowserFailed);
        /// <summary>
        /// WinTouchScreenTitle, WinTouchHint, WinTouchStateTouch and WinTouchStateDesktop join
        /// WinTouchAuto above and three more WinTouch keys below. WinTouchScreenTitle does not
        /// begin with "WinScreen".
        /// </summary>
        public const string WinTouchScreenTitle = nameof(WinTouchScreenTitle);
        public const string WinTouchHint = nameof(WinTouchHint);
        public const string WinTouchStateTouch = nameof(WinTouchStateTouch);
        public const string WinTouchStateDesktop = nameof(WinTouchStateDesktop);
        public const string WinFunctionPadName = nameof(WinFunctionPadName);
        /// <summary>
        /// Nineteen keys begin "WinCustomerScreen", twenty with WinCustomerScreenOff at the top.
        /// WinCustomerScreenExtend prefixes WinCustomerScreenExtendFailed and
        /// WinCustomerScreenExtendLinux, and WinCustomerScreenTest prefixes
        /// WinCustomerScreenTestItem.
        /// </summary>
        public const string WinCustomerScreenTitle = nameof(WinCustomerScreenTitle);
        public const string WinCustomerScreenOn = nameof(WinCustomerScreenOn);
        public const string WinCustomerScreenMonitor = nameof(WinCustomerScreenMonitor);
        public const string WinCustomerScreenShown = nameof(WinCustomerScreenShown);
        public const string WinCustomerScreenNoMonitor = nameof(WinCustomerScreenNoMonitor);
        public const string WinCustomerScreenStandalone = nameof(WinCustomerScreenStandalone);
        public const string WinCustomerScreenOffHint = nameof(WinCustomerScreenOffHint);
        public const string WinCustomerScreenMirrored = nameof(WinCustomerScreenMirrored);
        public const string WinCustomerScreenExtend = nameof(WinCustomerScreenExtend);
        public const string WinCustomerScreenExtendFailed = nameof(WinCustomerScreenExtendFailed);
        public const string WinCustomerScreenExtendLinux = nameof(WinCustomerScreenExtendLinux);
        public const string WinCustomerScreenFirstShown = nameof(WinCustomerScreenFirstShown);
        public const string WinCustomerScreenSwap = nameof(WinCustomerScreenSwap);
        public const string WinCustomerScreenTurnOff = nameof(WinCustomerScreenTurnOff);
        public const string WinCustomerScreenIdentify = nameof(WinCustomerScreenIdentify);
        public const string WinCustomerScreenTest = nameof(WinCustomerScreenTest);
        public const string WinCustomerScreenTestItem = nameof(WinCustomerScreenTestItem);
        public const string WinCustomerScreenTouchHome = nameof(WinCustomerScreenTouchHome);
        public const string WinCustomerScreenNotNow = nameof(WinCustomerScreenNotNow);
        /// <summary>
        /// WinBridgeOfferTitle starts the third WinBridge run. Four WinBridgeStep keys and five
        /// WinBridgeFail keys follow, and WinBridgeInstall, from the earlier run, is a prefix of
        /// WinBridgeInstallAction here.
        /// </summary>
        public const string WinBridgeOfferTitle = nameof(WinBridgeOfferTitle);
        public const string WinBridgeOfferBody = nameof(WinBridgeOfferBody);
        public const string WinBridgeOfferPrint = nameof(WinBridgeOfferPrint);
        public const string WinBridgeOfferFiscal = nameof(WinBridgeOfferFiscal);
        public const string WinBridgeOfferThisPc = nameof(WinBridgeOfferThisPc);
        public const string WinBridgeInstallAction = nameof(WinBridgeInstallAction);
        public const string WinBridgeStepDownload = nameof(WinBridgeStepDownload);
        public const string WinBridgeStepInstall = nameof(WinBridgeStepInstall);
        public const string WinBridgeStepStart = nameof(WinBridgeStepStart);
        public const string WinBridgeStepPair = nameof(WinBridgeStepPair);
        public const string WinBridgeDone = nameof(WinBridgeDone);
        public const string WinBridgeNeedOwner = nameof(WinBridgeNeedOwner);
        public const string WinBridgeFailNetwork = nameof(WinBridgeFailNetwork);
        public const string WinBridgeFailVerify = nameof(WinBridgeFailVerify);
        public const string WinBridgeFailInstall = nameof(WinBridgeFailInstall);
        public const string WinBridgeFailNoStart = nameof(WinBridgeFailNoStart);
        public const string WinBridgeFailPair = nameof(WinBridgeFailPair);
        public const string WinBridgeStoreWait = nameof(WinBridgeStoreWait);
        public const string WinBridgeLinuxHint = nameof(WinBridgeLinuxHint);
        public const string WinBridgeCopy = nameof(WinBridgeCopy);
        public const string WinBridgeOpenSite = nameof(WinBridgeOpenSite);
        public const string WinBridgeWaiting = nameof(WinBridgeWaiting);
        /// <summary>
        /// WinPosForgetMe is a prefix of WinPosForgetMeHint and WinPosForgetMeConfirm. None of the
        /// WinPos keys begins with "Pos", so a "Pos" prefix test misses them.
        /// </summary>
        public const string WinPosForgetMe = nameof(WinPosForgetMe);
        public const string WinPosForgetMeHint = nameof(WinPosForgetMeHint);
        public const string WinPosForgetMeConfirm = nameof(WinPosForgetMeConfirm);
        public const string WinUpdateRestart = nameof(WinUpdateRestart);
        public const string WinUpdateRunCommand = nameof(WinUpdateRunCommand);
        public const string WinUpdateErrInstaller = nameof(WinUpdateErrInstaller);
        /// <summary>
        /// Seventeen keys begin "WinPosReconcile", WinPosReconciledByJournal included, because
        /// "Reconciled" starts with "Reconcile". WinPosReconcileEvidence prefixes Required, TooLong
        /// and Shown. "WinPosReconcileIssued" is not a prefix of "WinPosReconcileNotIssued".
        /// </summary>
        public const string WinPosReconcileIssued = nameof(WinPosReconcileIssued);
        public const string WinPosReconcileNotIssued = nameof(WinPosReconcileNotIssued);
        public const string WinPosReconcileCharged = nameof(WinPosReconcileCharged);
        public const string WinPosReconcileNotCharged = nameof(WinPosReconcileNotCharged);
        public const string WinPosReconcileJournal = nameof(WinPosReconcileJournal);
        public const string WinPosReconcileCashierNote = nameof(WinPosReconcileCashierNote);
        public const string WinPosReconcileTitle = nameof(WinPosReconcileTitle);
        public const string WinPosReconcileAsk = nameof(WinPosReconcileAsk);
        public const string WinPosReconcileEvidence = nameof(WinPosReconcileEvidence);
        public const string WinPosReconcileReasonJournal = nameof(WinPosReconcileReasonJournal);
        public const string WinPosReconcileReasonIncomplete = nameof(WinPosReconcileReasonIncomplete);
        public const string WinPosReconcileReasonTerminal = nameof(WinPosReconcileReasonTerminal);
        public const string WinPosReconcileEvidenceRequired = nameof(WinPosReconcileEvidenceRequired);
        public const string WinPosReconcileEvidenceTooLong = nameof(WinPosReconcileEvidenceTooLong);
        public const string WinPosReconcileAwaitingJournal = nameof(WinPosReconcileAwaitingJournal);
        public const string WinPosReconciledByJournal = nameof(WinPosReconciledByJournal);
        public const string WinPosReconcileEvidenceShown = nameof(WinPosReconcileEvidenceShown);

        /// <summary>
        /// Seventeen keys begin "PosEgais", in two runs split by three keys beginning "PosMarking".
        /// PosTakingEgaisSaleRefused and PosScanMarkingRequired carry the same words but do not
        /// match either prefix.
        /// </summary>
        public const string PosEgaisScanMark = nameof(PosEgaisScanMark);
        public const string PosEgaisScanBottle = nameof(PosEgaisScanBottle);
        public const string PosEgaisMarkNoTarget = nameof(PosEgaisMarkNoTarget);
        /// <summary>
        /// PosEgaisMarkNoTarget, PosEgaisMarkDuplicate and PosEgaisMarkAttached begin with
        /// "PosEgaisMark". PosEgaisScanMark only ends with "Mark" and is not matched.
        /// </summary>
        public const string PosEgaisMarkDuplicate = nameof(PosEgaisMarkDuplicate);
        public const string PosEgaisMarkAttached = nameof(PosEgaisMarkAttached);
        public const string PosEgaisWrongKind = nameof(PosEgaisWrongKind);
        public const string PosEgaisOffline = nameof(PosEgaisOffline);
        public const string PosMarkingKktUnsupported = nameof(PosMarkingKktUnsupported);
        public const string PosMarkingSplitRefused = nameof(PosMarkingSplitRefused);
        public const string PosMarkingWeighedRefused = nameof(PosMarkingWeighedRefused);
        public const string PosEgaisEanMissing = nameof(PosEgaisEanMissing);
        public const string PosEgaisPortion = nameof(PosEgaisPortion);
        public const string PosEgaisTare = nameof(PosEgaisTare);
        public const string PosEgaisAlcCodeMissing = nameof(PosEgaisAlcCodeMissing);
        public const string PosEgaisLicenseExpired = nameof(PosEgaisLicenseExpired);
        public const string PosEgaisSaleBanned = nameof(PosEgaisSaleBanned);
        public const string PosEgaisAgeRequired = nameof(PosEgaisAgeRequired);
        /// <summary>
        /// PosEgaisBelowMrc is written with "Mrc" in mixed case, so "MRC" would not match.
        /// PosEgaisFiscalUnavailable and PosEgaisFiscalRejected share "PosEgaisFiscal".
        /// </summary>
        public const string PosEgaisBelowMrc = nameof(PosEgaisBelowMrc);
        public const string PosEgaisFiscalUnavailable = nameof(PosEgaisFiscalUnavailable);
        public const string PosEgaisFiscalRejected = nameof(PosEgaisFiscalRejected);

        /// <summary>
        /// Six keys begin "WinAsk", four of them "WinAskSignOut". WinAskStay and
        /// DesignModeEntryStay end alike but are separate values.
        /// </summary>
        public const string WinAskNewOrderTitle = nameof(WinAskNewOrderTitle);
        public const string WinAskSignOutTitle = nameof(WinAskSignOutTitle);
        public const string WinAskSignOutLines = nameof(WinAskSignOutLines);
        public const string WinAskSignOutQueued = nameof(WinAskSignOutQueued);
        public const string WinAskSignOutShift = nameof(WinAskSignOutShift);
        public const string WinAskStay = nameof(WinAskStay);
        public const string WinTouchDecrease = nameof(WinTouchDecrease);
        public const string WinTouchIncrease = nameof(WinTouchIncrease);
        public const string WinTouchRemoveLine = nameof(WinTouchRemoveLine);
        /// <summary>
        /// Ten keys begin "WinScreenSize" and nine begin "WinScreenDiag", and "WinScreen" covers
        /// both. WinTouchScreenTitle and WinCustomerScreenTitle are not matched by it.
        /// </summary>
        public const string WinScreenSizeTitle = nameof(WinScreenSizeTitle);
        public const string WinScreenSizeFromModel = nameof(WinScreenSizeFromModel);
        public const string WinScreenSizeManual = nameof(WinScreenSizeManual);
        public const string WinScreenSizeEstimated = nameof(WinScreenSizeEstimated);
        public const string WinScreenSizeConflict = nameof(WinScreenSizeConflict);
        public const string WinScreenSizePhone = nameof(WinScreenSizePhone);
        public const string WinScreenSizeSmallTablet = nameof(WinScreenSizeSmallTablet);
        public const string WinScreenSizeTablet = nameof(WinScreenSizeTablet);
        public const string WinScreenSizeTerminal = nameof(WinScreenSizeTerminal);
        public const string WinScreenSizeMonitor = nameof(WinScreenSizeMonitor);
        public const string WinScreenDiagLabel = nameof(WinScreenDiagLabel);
        public const string WinScreenDiagPlaceholder = nameof(WinScreenDiagPlaceholder);
        public const string WinScreenDiagSave = nameof(WinScreenDiagSave);
        public const string WinScreenDiagClear = nameof(WinScreenDiagClear);
        public const string WinScreenDiagManual = nameof(WinScreenDiagManual);
        public const string WinScreenDiagPassport = nameof(WinScreenDiagPassport);
        public const string WinScreenDiagHint = nameof(WinScreenDiagHint);
        public const string WinScreenDiagInvalid = nameof(WinScreenDiagInvalid);
        public const string WinScreenDiagFailed = nameof(WinScreenDiagFailed);

        /// <summary>
        /// Twenty-seven keys begin "WinWorkstation". "WinWorkstationO" matches WinWorkstationOn and
        /// WinWorkstationOff and the seven WinWorkstationOs keys, nine in all, so exact comparison
        /// is needed to tell the on and off keys apart.
        /// </summary>
        public const string WinWorkstationLockTitle = nameof(WinWorkstationLockTitle);
        public const string WinWorkstationLockMenu = nameof(WinWorkstationLockMenu);
        public const string WinWorkstationOn = nameof(WinWorkstationOn);
        public const string WinWorkstationOff = nameof(WinWorkstationOff);
        /// <summary>
        /// Three keys begin "WinWorkstationState". WinWorkstationMaintenance prefixes
        /// WinWorkstationMaintenanceHint and WinWorkstationMaintenanceBar, but not
        /// WinWorkstationStateMaintenance.
        /// </summary>
        public const string WinWorkstationStateOff = nameof(WinWorkstationStateOff);
        public const string WinWorkstationStateLocked = nameof(WinWorkstationStateLocked);
        public const string WinWorkstationStateMaintenance = nameof(WinWorkstationStateMaintenance);
        public const string WinWorkstationLockHint = nameof(WinWorkstationLockHint);
        public const string WinWorkstationAdminHint = nameof(WinWorkstationAdminHint);
        public const string WinWorkstationMaintenanceHint = nameof(WinWorkstationMaintenanceHint);
        public const string WinWorkstationMaintenance = nameof(WinWorkstationMaintenance);
        public const string WinWorkstationRelock = nameof(WinWorkstationRelock);
        public const string WinWorkstationMaintenanceBar = nameof(WinWorkstationMaintenanceBar);
        /// <summary>
        /// WinWorkstationAutostart is a prefix of WinWorkstationAutostartUnknown and
        /// WinWorkstationAutostartRefused.
        /// </summary>
        public const string WinWorkstationAutostart = nameof(WinWorkstationAutostart);
        public const string WinWorkstationAutostartUnknown = nameof(WinWorkstationAutostartUnknown);
        public const string WinWorkstationAutostartRefused = nameof(WinWorkstationAutostartRefused);
        public const string WinWorkstationOsTitle = nameof(WinWorkstationOsTitle);
        public const string WinWorkstationOsHint = nameof(WinWorkstationOsHint);
        public const string WinWorkstationOsOn = nameof(WinWorkstationOsOn);
        public const string WinWorkstationOsOff = nameof(WinWorkstationOsOff);
        /// <summary>
        /// WinWorkstationOsSave is a prefix of WinWorkstationOsSaved and
        /// WinWorkstationOsSaveFailed, so only exact comparison picks out the bare save key.
        /// </summary>
        public const string WinWorkstationOsSave = nameof(WinWorkstationOsSave);
        public const string WinWorkstationOsSaved = nameof(WinWorkstationOsSaved);
        public const string WinWorkstationOsSaveFailed = nameof(WinWorkstationOsSaveFailed);
        public const string WinWorkstationHookFailed = nameof(WinWorkstationHookFailed);
        public const string WinWorkstationSecondMonitor = nameof(WinWorkstationSecondMonitor);
        public const string WinWorkstationSignInFirst = nameof(WinWorkstationSignInFirst);
        public const string WinWorkstationLinuxLimit = nameof(WinWorkstationLinuxLimit);
    }
}
