/*
 * Exposes named accessors that each return one entry from a localized string table, keyed by a
 * string literal. Plain properties call Table.Get with a fixed key, and methods with parameters
 * call Table.Format with that key plus one (name, value) pair per parameter. The members keep no
 * state, so every read goes back to Table and returns whatever it yields at that moment. Members
 * do not call each other, so callers may read them in any order and need no setup here. The only
 * link between two members is a caller passing one member's result as another member's argument.
 */
using Garvora.UI.Localization;

namespace DravaTra.App.Strings;

public static partial class PosAppStrings
{
        /// <summary>
        /// Each key literal repeats the member's own name, so StoredValueCorpNothingDue reads key
        /// "StoredValueCorpNothingDue". Table receives only the literal. Renaming the property
        /// alone keeps the same entry, while editing the literal points the member at a different
        /// one.
        /// </summary>
        public static string StoredValueCorpNothingDue =>
            Table.Get("StoredValueCorpNothingDue");
        /// <summary>
        /// The StoredValueCorpErr members differ only in their key suffix. None of them inspects an
        /// error or chooses among the others, so mapping a failure to one of these texts is left
        /// entirely to the caller.
        /// </summary>
        public static string StoredValueCorpErrNotFound =>
            Table.Get("StoredValueCorpErrNotFound");
        public static string StoredValueCorpErrInactive =>
            Table.Get("StoredValueCorpErrInactive");
        public static string StoredValueCorpErrInsufficient =>
            Table.Get("StoredValueCorpErrInsufficient");
        public static string StoredValueCorpErrOverAllowance =>
            Table.Get("StoredValueCorpErrOverAllowance");
        public static string StoredValueCorpErrOverCreditLimit =>
            Table.Get("StoredValueCorpErrOverCreditLimit");
        public static string StoredValueCorpErrGeneric =>
            Table.Get("StoredValueCorpErrGeneric");
        /// <summary>
        /// An expression-bodied property has no backing field, so Table.Get runs on every read. A
        /// caller that saves the returned string keeps that snapshot, even if a later read would
        /// give different text.
        /// </summary>
        public static string StoredValueShiftRequired =>
            Table.Get("StoredValueShiftRequired");
        public static string StoredValueOrderLoading =>
            Table.Get("StoredValueOrderLoading");
        public static string SyncPaymentUncertain =>
            Table.Get("SyncPaymentUncertain");
        public static string SyncJournalWriteFailed =>
            Table.Get("SyncJournalWriteFailed");
        /// <summary>
        /// The argument is typed object, so a count such as 3 is boxed and handed over unchanged as
        /// the pair ("n", 3). Turning it into digits, and any pluralising, happens inside
        /// Table.Format, not here.
        /// </summary>
        public static string SyncCheckingPayment(object n) =>
            Table.Format("SyncCheckingPayment", ("n", n));

        /// <summary>
        /// This member reuses the pair name "n" from SyncCheckingPayment. Each call builds its own
        /// pairs for its own key, so sharing a name across members causes no clash.
        /// </summary>
        public static string SyncFailed(object n) =>
            Table.Format("SyncFailed", ("n", n));

        public static string SyncAcknowledge =>
            Table.Get("SyncAcknowledge");
        public static string SyncDiscard =>
            Table.Get("SyncDiscard");
        /// <summary>
        /// The parameter and the pair are both named "order". Only the string literal inside the
        /// tuple reaches Table.Format, so renaming the C# parameter changes nothing at runtime.
        /// </summary>
        public static string SyncDiscardConfirm(object order) =>
            Table.Format("SyncDiscardConfirm", ("order", order));

        public static string SyncKeep =>
            Table.Get("SyncKeep");
        public static string SyncEditPending =>
            Table.Get("SyncEditPending");
        /// <summary>
        /// No date or time format is applied here. A DateTime is passed as-is inside ("time",
        /// time), and how it is rendered is decided by Table.Format.
        /// </summary>
        public static string SyncCopyFrom(object time) =>
            Table.Format("SyncCopyFrom", ("time", time));

        public static string SyncLoadFailed =>
            Table.Get("SyncLoadFailed");
        public static string SyncShiftPendingSync =>
            Table.Get("SyncShiftPendingSync");
        public static string SyncShiftCloseOffline =>
            Table.Get("SyncShiftCloseOffline");
        public static string SyncShiftClosedPendingZ =>
            Table.Get("SyncShiftClosedPendingZ");
        /// <summary>
        /// Builds two pairs, ("n", n) followed by ("time", time), as separate arguments to
        /// Table.Format. A null argument is placed in its pair unchanged, because the method makes
        /// no null check before forwarding.
        /// </summary>
        public static string SyncHealthQueue(object n, object time) =>
            Table.Format("SyncHealthQueue", ("n", n), ("time", time));

        public static string SyncHealthMoney(object money) =>
            Table.Format("SyncHealthMoney", ("money", money));

        /// <summary>
        /// Reads a different key from SyncHealthMoney and takes a count under the pair name "n"
        /// instead of an amount under "money". The caller chooses between the two members; neither
        /// falls back to the other.
        /// </summary>
        public static string SyncHealthMoneyUnknown(object n) =>
            Table.Format("SyncHealthMoneyUnknown", ("n", n));

        public static string SyncHealthUncertain(object n) =>
            Table.Format("SyncHealthUncertain", ("n", n));

        public static string SyncHealthBridge(object n) =>
            Table.Format("SyncHealthBridge", ("n", n));

        /// <summary>
        /// The pair names "exp" and "until" are the short literals as written. Editing either
        /// literal changes the name Table.Format receives for that value, while the parameter names
        /// can change freely.
        /// </summary>
        public static string SyncHealthWindow(object exp, object until) =>
            Table.Format("SyncHealthWindow", ("exp", exp), ("until", until));

        /// <summary>
        /// This is a plain Get with no placeholder pairs, unlike the neighbouring SyncHealthWindow
        /// and SyncHealthWindowClosed, which each take values. Which of the three applies is for
        /// the caller to pick.
        /// </summary>
        public static string SyncHealthWindowUnknown =>
            Table.Get("SyncHealthWindowUnknown");
        public static string SyncHealthWindowClosed(object date) =>
            Table.Format("SyncHealthWindowClosed", ("date", date));

        public static string SyncHealthRenew(object date) =>
            Table.Format("SyncHealthRenew", ("date", date));

        public static string SyncHealthStorageLow =>
            Table.Get("SyncHealthStorageLow");
        public static string SyncHealthIncomplete =>
            Table.Get("SyncHealthIncomplete");
        public static string SyncHealthLastCloud(object time) =>
            Table.Format("SyncHealthLastCloud", ("time", time));

        public static string SyncHealthLastCloudUnknown =>
            Table.Get("SyncHealthLastCloudUnknown");
        public static string SyncAttentionMore =>
            Table.Get("SyncAttentionMore");
        public static string SyncAttentionLess =>
            Table.Get("SyncAttentionLess");
        /// <summary>
        /// Both Refund keys are read with Table.Get and take no values, so any amount or item name
        /// must be shown by the caller beside the returned text.
        /// </summary>
        public static string RefundRestockLabel =>
            Table.Get("RefundRestockLabel");
        public static string RefundRestockHint =>
            Table.Get("RefundRestockHint");
        public static string BillBillAction =>
            Table.Get("BillBillAction");
        public static string BillTransferAction =>
            Table.Get("BillTransferAction");
        /// <summary>
        /// Passes a single pair ("time", time). The value is forwarded without conversion, so a
        /// DateTime and a preformatted string both reach Table.Format as given.
        /// </summary>
        public static string BillPrecheckPrintedAt(object time) =>
            Table.Format("BillPrecheckPrintedAt", ("time", time));

        public static string BillBillTitle =>
            Table.Get("BillBillTitle");
        public static string BillOrderLabel =>
            Table.Get("BillOrderLabel");
        public static string BillTableLabel =>
            Table.Get("BillTableLabel");
        public static string BillWaiterLabel =>
            Table.Get("BillWaiterLabel");
        public static string BillSubtotal =>
            Table.Get("BillSubtotal");
        public static string BillDiscount =>
            Table.Get("BillDiscount");
        public static string BillServiceFee =>
            Table.Get("BillServiceFee");
        public static string BillDeliveryFee =>
            Table.Get("BillDeliveryFee");
        public static string BillPackagingFee =>
            Table.Get("BillPackagingFee");
        public static string BillTip =>
            Table.Get("BillTip");
        public static string BillTotal =>
            Table.Get("BillTotal");
        public static string BillPaid =>
            Table.Get("BillPaid");
        public static string BillRemaining =>
            Table.Get("BillRemaining");
        /// <summary>
        /// Two independent values are forwarded as ("paid", paid) and ("total", total). For paid 40
        /// and total 100, Table.Format receives 40 and 100 exactly. No ratio, remainder or
        /// comparison is computed here.
        /// </summary>
        public static string BillPaidProgress(object paid, object total) =>
            Table.Format("BillPaidProgress", ("paid", paid), ("total", total));

        public static string BillFullyPaid =>
            Table.Get("BillFullyPaid");
        public static string BillEmptyBill =>
            Table.Get("BillEmptyBill");
        public static string BillLoading =>
            Table.Get("BillLoading");
        public static string BillLoadFailed =>
            Table.Get("BillLoadFailed");
        public static string BillClose =>
            Table.Get("BillClose");
        public static string BillPayAction =>
            Table.Get("BillPayAction");
        public static string BillPrintAction =>
            Table.Get("BillPrintAction");
        public static string BillPrinting =>
            Table.Get("BillPrinting");
        public static string BillPrintedOk =>
            Table.Get("BillPrintedOk");
        public static string BillPrintedOnRegister =>
            Table.Get("BillPrintedOnRegister");
        public static string BillPrintQueued =>
            Table.Get("BillPrintQueued");
        /// <summary>
        /// reason is typed object, so it can hold the result of another member such as
        /// BillReasonOffline. That already-translated text is then placed inside this entry as the
        /// ("reason", ...) pair, nesting one lookup in another.
        /// </summary>
        public static string BillPrintFailed(object reason) =>
            Table.Format("BillPrintFailed", ("reason", reason));

        public static string BillRetry =>
            Table.Get("BillRetry");
        /// <summary>
        /// The BillReason members take no arguments. They fit the reason parameter of
        /// BillPrintFailed and BillPrecheckMarkFailed, but nothing here links them, so the caller
        /// does the pairing.
        /// </summary>
        public static string BillReasonNoPrinter =>
            Table.Get("BillReasonNoPrinter");
        public static string BillReasonNoBridge =>
            Table.Get("BillReasonNoBridge");
        public static string BillReasonRegisterNoText =>
            Table.Get("BillReasonRegisterNoText");
        public static string BillReasonOffline =>
            Table.Get("BillReasonOffline");
        /// <summary>
        /// Follows the same pattern as BillPrintFailed: one ("reason", reason) pair, no checks.
        /// Only the key differs, so two similar outcomes can carry different wording around the
        /// same reason value.
        /// </summary>
        public static string BillPrecheckMarkFailed(object reason) =>
            Table.Format("BillPrecheckMarkFailed", ("reason", reason));

        public static string BillPaperTitle =>
            Table.Get("BillPaperTitle");
        public static string BillPaperDate =>
            Table.Get("BillPaperDate");
        public static string BillPaperNotFiscal =>
            Table.Get("BillPaperNotFiscal");
        public static string BillPrintLangAction =>
            Table.Get("BillPrintLangAction");
        public static string BillPrintLangTitle =>
            Table.Get("BillPrintLangTitle");
        /// <summary>
        /// The pairs are named "a" and "b" in that order. They are passed as-is, with no check that
        /// the two values differ.
        /// </summary>
        public static string BillPrintLangBoth(object a, object b) =>
            Table.Format("BillPrintLangBoth", ("a", a), ("b", b));

        public static string BillQrAction =>
            Table.Get("BillQrAction");
        public static string BillQrTitle =>
            Table.Get("BillQrTitle");
        public static string BillQrHint =>
            Table.Get("BillQrHint");
        public static string BillQrProviderUnknown =>
            Table.Get("BillQrProviderUnknown");
        public static string BillQrProviderOff =>
            Table.Get("BillQrProviderOff");
        public static string BillQrNoTable =>
            Table.Get("BillQrNoTable");
        /// <summary>
        /// Only one pair, ("reasons", reasons), is built. Combining several BillGuestDiff texts
        /// into that single value, for example by joining them, has to happen before this call.
        /// </summary>
        public static string BillGuestAmountMayDiffer(object reasons) =>
            Table.Format("BillGuestAmountMayDiffer", ("reasons", reasons));

        public static string BillGuestDiffTax =>
            Table.Get("BillGuestDiffTax");
        public static string BillGuestDiffManualDiscount =>
            Table.Get("BillGuestDiffManualDiscount");
        public static string BillGuestDiffCoupon =>
            Table.Get("BillGuestDiffCoupon");
        public static string BillGuestDiffDelivery =>
            Table.Get("BillGuestDiffDelivery");
        /// <summary>
        /// Forwards one count as ("n", n). The value is not checked, so zero or a negative number
        /// is passed through like any other.
        /// </summary>
        public static string BillTransferTitle(object n) =>
            Table.Format("BillTransferTitle", ("n", n));

        public static string BillTransferFrom(object table) =>
            Table.Format("BillTransferFrom", ("table", table));

        public static string BillTransferFree =>
            Table.Get("BillTransferFree");
        public static string BillTransferBusy =>
            Table.Get("BillTransferBusy");
        public static string BillTransferBusyHint =>
            Table.Get("BillTransferBusyHint");
        public static string BillTransferNone =>
            Table.Get("BillTransferNone");
        /// <summary>
        /// Three pairs go to Table.Format in the order n, from, to. "from" is a contextual keyword
        /// that C# accepts as a plain parameter name, so it needs no @, unlike base further down.
        /// </summary>
        public static string BillTransferConfirm(object n, object from, object to) =>
            Table.Format("BillTransferConfirm", ("n", n), ("from", from), ("to", to));

        public static string BillTransferConfirmAction =>
            Table.Get("BillTransferConfirmAction");
        public static string BillCancel =>
            Table.Get("BillCancel");
        public static string BillTransferDone(object table) =>
            Table.Format("BillTransferDone", ("table", table));

        /// <summary>
        /// Shares the "n" and "table" pair names with BillTransferTitle and BillTransferDone. The
        /// difference is only the key, so the same values can be reused across these calls.
        /// </summary>
        public static string BillTransferUnconfirmed(object n, object table) =>
            Table.Format("BillTransferUnconfirmed", ("n", n), ("table", table));

        /// <summary>
        /// The BillBlock members are argument-free Get calls. Deciding which block applies to a
        /// given transfer is outside these members.
        /// </summary>
        public static string BillBlockTerminal =>
            Table.Get("BillBlockTerminal");
        public static string BillBlockPaid =>
            Table.Get("BillBlockPaid");
        public static string BillBlockAggregator =>
            Table.Get("BillBlockAggregator");
        public static string BillBlockNoTable =>
            Table.Get("BillBlockNoTable");
        public static string BillBlockSameTable =>
            Table.Get("BillBlockSameTable");
        public static string BillBlockOtherLocation =>
            Table.Get("BillBlockOtherLocation");
        public static string CardChargeTitle =>
            Table.Get("CardChargeTitle");
        /// <summary>
        /// Builds the single pair ("name", name). The value could be a terminal label or any other
        /// object, since this method does not look at it.
        /// </summary>
        public static string CardChargeViaTerminal(object name) =>
            Table.Format("CardChargeViaTerminal", ("name", name));

        /// <summary>
        /// Amounts are forwarded untouched, so a decimal 12.50m reaches Table.Format as that
        /// decimal inside ("amount", 12.50m). Currency symbols and rounding are not applied here.
        /// </summary>
        public static string CardChargeCharging(object name, object amount) =>
            Table.Format("CardChargeCharging", ("name", name), ("amount", amount));

        public static string CardChargeChargingHint =>
            Table.Get("CardChargeChargingHint");
        public static string CardChargeReconciling(object name) =>
            Table.Format("CardChargeReconciling", ("name", name));

        public static string CardChargeDeclined =>
            Table.Get("CardChargeDeclined");
        public static string CardChargeUnavailable =>
            Table.Get("CardChargeUnavailable");
        /// <summary>
        /// This is a plain Get that takes no reason value. Unlike BillPrintFailed, it leaves
        /// joining the returned text with an actual reason to the caller.
        /// </summary>
        public static string CardChargeReasonPrefix =>
            Table.Get("CardChargeReasonPrefix");
        public static string CardChargeRetry =>
            Table.Get("CardChargeRetry");
        public static string CardChargeOtherMethod =>
            Table.Get("CardChargeOtherMethod");
        public static string CardChargeUnknownTitle =>
            Table.Get("CardChargeUnknownTitle");
        public static string CardChargeUnknownBody(object amount) =>
            Table.Format("CardChargeUnknownBody", ("amount", amount));

        public static string CardChargeManualBody(object amount) =>
            Table.Format("CardChargeManualBody", ("amount", amount));

        public static string CardChargePaid =>
            Table.Get("CardChargePaid");
        public static string CardChargeNotPaid =>
            Table.Get("CardChargeNotPaid");
        /// <summary>
        /// The three CardChargeRecovery members that take values all build the same two pairs,
        /// ("amount", amount) then ("order", order), and differ only in key. Swapping which one is
        /// called switches the text while the inputs stay the same.
        /// </summary>
        public static string CardChargeRecoveryChecking(object amount, object order) =>
            Table.Format("CardChargeRecoveryChecking", ("amount", amount), ("order", order));

        public static string CardChargeRecoveryApproved(object amount, object order) =>
            Table.Format("CardChargeRecoveryApproved", ("amount", amount), ("order", order));

        public static string CardChargeRecoveryUnknown(object amount, object order) =>
            Table.Format("CardChargeRecoveryUnknown", ("amount", amount), ("order", order));

        public static string CardChargeRecoveryDeclined =>
            Table.Get("CardChargeRecoveryDeclined");
        public static string CardChargeRecoveryDismiss =>
            Table.Get("CardChargeRecoveryDismiss");
        public static string CardChargeRecoveryDismissHint =>
            Table.Get("CardChargeRecoveryDismissHint");
        /// <summary>
        /// Takes only an amount under the pair name "amount". Its sibling
        /// CardChargeRecoveryTipUnknown takes nothing, which lets a caller show text even when no
        /// tip value is available.
        /// </summary>
        public static string CardChargeRecoveryTipIncluded(object amount) =>
            Table.Format("CardChargeRecoveryTipIncluded", ("amount", amount));

        public static string CardChargeRecoveryTipUnknown =>
            Table.Get("CardChargeRecoveryTipUnknown");
        public static string CardChargeLater =>
            Table.Get("CardChargeLater");
        public static string CardChargeClose =>
            Table.Get("CardChargeClose");
        public static string CardChargeReused =>
            Table.Get("CardChargeReused");
        public static string CardChargeReaderTipUnrecorded =>
            Table.Get("CardChargeReaderTipUnrecorded");
        public static string CardChargeTerminalUnreachable =>
            Table.Get("CardChargeTerminalUnreachable");
        public static string CardChargeManual =>
            Table.Get("CardChargeManual");
        public static string CardChargeManualHint =>
            Table.Get("CardChargeManualHint");
        /// <summary>
        /// The CardChargeJournal members are fixed texts with no arguments. Any detail from a
        /// failed journal read or write has to be displayed separately by the caller.
        /// </summary>
        public static string CardChargeJournalWriteFailed =>
            Table.Get("CardChargeJournalWriteFailed");
        public static string CardChargeJournalReadFailed =>
            Table.Get("CardChargeJournalReadFailed");
        public static string CardChargeJournalCorrupt =>
            Table.Get("CardChargeJournalCorrupt");
        public static string CardChargeJournalDiscard =>
            Table.Get("CardChargeJournalDiscard");
        /// <summary>
        /// Every MoveLines member is an argument-free Get. None of these entries can carry a count
        /// or a target name through this class.
        /// </summary>
        public static string MoveLinesOpen =>
            Table.Get("MoveLinesOpen");
        public static string MoveLinesTitle =>
            Table.Get("MoveLinesTitle");
        public static string MoveLinesHint =>
            Table.Get("MoveLinesHint");
        public static string MoveLinesLines =>
            Table.Get("MoveLinesLines");
        public static string MoveLinesTarget =>
            Table.Get("MoveLinesTarget");
        public static string MoveLinesOpenBills =>
            Table.Get("MoveLinesOpenBills");
        public static string MoveLinesFreeTables =>
            Table.Get("MoveLinesFreeTables");
        public static string MoveLinesNoTargets =>
            Table.Get("MoveLinesNoTargets");
        public static string MoveLinesSentTag =>
            Table.Get("MoveLinesSentTag");
        public static string MoveLinesConfirm =>
            Table.Get("MoveLinesConfirm");
        public static string MoveLinesCancel =>
            Table.Get("MoveLinesCancel");
        public static string MoveLinesStale =>
            Table.Get("MoveLinesStale");
        public static string MoveLinesDone =>
            Table.Get("MoveLinesDone");
        public static string MoveLinesDuplicate =>
            Table.Get("MoveLinesDuplicate");
        public static string MoveLinesGeneric =>
            Table.Get("MoveLinesGeneric");
        public static string MoveLinesOffline =>
            Table.Get("MoveLinesOffline");
        /// <summary>
        /// The MoveLinesErr members cover separate conditions under separate keys. Mapping a
        /// refusal to one of them, such as MoveLinesErrEmpty when no lines are chosen, is done by
        /// the caller.
        /// </summary>
        public static string MoveLinesErrTerminal =>
            Table.Get("MoveLinesErrTerminal");
        public static string MoveLinesErrAggregator =>
            Table.Get("MoveLinesErrAggregator");
        public static string MoveLinesErrPartials =>
            Table.Get("MoveLinesErrPartials");
        public static string MoveLinesErrAdvances =>
            Table.Get("MoveLinesErrAdvances");
        public static string MoveLinesErrCorporate =>
            Table.Get("MoveLinesErrCorporate");
        public static string MoveLinesErrLoyalty =>
            Table.Get("MoveLinesErrLoyalty");
        public static string MoveLinesErrFamily =>
            Table.Get("MoveLinesErrFamily");
        public static string MoveLinesErrOnline =>
            Table.Get("MoveLinesErrOnline");
        public static string MoveLinesErrEmpty =>
            Table.Get("MoveLinesErrEmpty");
        /// <summary>
        /// Each order type reads its own key. Adding a new type means adding a new property with a
        /// matching literal, because nothing here derives a key from a value.
        /// </summary>
        public static string OrderTypeDineIn =>
            Table.Get("OrderTypeDineIn");
        public static string OrderTypePickup =>
            Table.Get("OrderTypePickup");
        public static string OrderTypeDelivery =>
            Table.Get("OrderTypeDelivery");
        /// <summary>
        /// These TableStatus properties are read independently. A status label and its matching
        /// action label, such as TableStatusFree and TableStatusMarkFree, are separate keys that
        /// can be translated differently.
        /// </summary>
        public static string TableStatusCleaning =>
            Table.Get("TableStatusCleaning");
        public static string TableStatusClosed =>
            Table.Get("TableStatusClosed");
        public static string TableStatusFree =>
            Table.Get("TableStatusFree");
        public static string TableStatusMarkFree =>
            Table.Get("TableStatusMarkFree");
        public static string TableStatusMarkCleaning =>
            Table.Get("TableStatusMarkCleaning");
        public static string TableStatusMarkClosed =>
            Table.Get("TableStatusMarkClosed");
        public static string TableStatusReopen =>
            Table.Get("TableStatusReopen");
        public static string TableStatusAutoHint =>
            Table.Get("TableStatusAutoHint");
        public static string TableStatusSaveError =>
            Table.Get("TableStatusSaveError");
        public static string TableStatusLoadError =>
            Table.Get("TableStatusLoadError");
        public static string TableStatusSeatAnywayClosed =>
            Table.Get("TableStatusSeatAnywayClosed");
        public static string TableStatusSeatAnyway =>
            Table.Get("TableStatusSeatAnyway");
        public static string TableStatusReservationSoon =>
            Table.Get("TableStatusReservationSoon");
        public static string TableStatusZoomIn =>
            Table.Get("TableStatusZoomIn");
        public static string TableStatusZoomOut =>
            Table.Get("TableStatusZoomOut");
        public static string TableStatusFitAll =>
            Table.Get("TableStatusFitAll");
        public static string TableStatusPlanLoadFailed =>
            Table.Get("TableStatusPlanLoadFailed");
        public static string TableStatusRetry =>
            Table.Get("TableStatusRetry");
        public static string TableStatusEditScheme =>
            Table.Get("TableStatusEditScheme");
        /// <summary>
        /// The Kind keys share the TableStatus prefix but are ordinary Get calls like the rest. The
        /// prefix only groups the literals.
        /// </summary>
        public static string TableStatusKindRoom =>
            Table.Get("TableStatusKindRoom");
        public static string TableStatusKindBed =>
            Table.Get("TableStatusKindBed");
        public static string TableStatusKindBar =>
            Table.Get("TableStatusKindBar");
        public static string TableStatusKindKitchen =>
            Table.Get("TableStatusKindKitchen");
        /// <summary>
        /// The Void members are all fixed texts. An option and its hint, such as VoidWasteOption
        /// and VoidWasteHint, are fetched by two separate reads.
        /// </summary>
        public static string VoidTitle =>
            Table.Get("VoidTitle");
        public static string VoidReasonLabel =>
            Table.Get("VoidReasonLabel");
        public static string VoidWasteOption =>
            Table.Get("VoidWasteOption");
        public static string VoidWasteHint =>
            Table.Get("VoidWasteHint");
        public static string VoidReturnOption =>
            Table.Get("VoidReturnOption");
        public static string VoidReturnHint =>
            Table.Get("VoidReturnHint");
        public static string VoidConfirm =>
            Table.Get("VoidConfirm");
        /// <summary>
        /// The TipAfter members take no amounts or names. Figures shown next to these labels must
        /// come from the caller.
        /// </summary>
        public static string TipAfterOpen =>
            Table.Get("TipAfterOpen");
        public static string TipAfterTitle =>
            Table.Get("TipAfterTitle");
        public static string TipAfterHint =>
            Table.Get("TipAfterHint");
        public static string TipAfterCustom =>
            Table.Get("TipAfterCustom");
        public static string TipAfterMethod =>
            Table.Get("TipAfterMethod");
        public static string TipAfterConfirm =>
            Table.Get("TipAfterConfirm");
        public static string TipAfterDone =>
            Table.Get("TipAfterDone");
        public static string TipAfterLine =>
            Table.Get("TipAfterLine");
        public static string TipAfterOtherShift =>
            Table.Get("TipAfterOtherShift");
        public static string TipAfterNotPaid =>
            Table.Get("TipAfterNotPaid");
        /// <summary>
        /// The Service members in this run are argument-free. They start the second half of the
        /// class, where only a handful of methods take values.
        /// </summary>
        public static string ServiceBadgeHint =>
            Table.Get("ServiceBadgeHint");
        public static string ServiceBadgeInvalid =>
            Table.Get("ServiceBadgeInvalid");
        public static string ServiceRepeatRound =>
            Table.Get("ServiceRepeatRound");
        public static string ServiceRepeatNothingSent =>
            Table.Get("ServiceRepeatNothingSent");
        public static string ServiceRepeatNothingToCopy =>
            Table.Get("ServiceRepeatNothingToCopy");
        public static string ServiceRepeatConfirmTitle =>
            Table.Get("ServiceRepeatConfirmTitle");
        public static string ServiceRepeatConfirmHint =>
            Table.Get("ServiceRepeatConfirmHint");
        public static string ServiceRepeatConfirmOk =>
            Table.Get("ServiceRepeatConfirmOk");
        public static string ServiceRepeatSkippedHead =>
            Table.Get("ServiceRepeatSkippedHead");
        /// <summary>
        /// Forwards one pair ("n", n). For guest 2, Table.Format receives 2, and any ordinal or
        /// word form is produced there.
        /// </summary>
        public static string ServiceRepeatGuest(object n) =>
            Table.Format("ServiceRepeatGuest", ("n", n));

        public static string ServiceRepeatReasonWeight =>
            Table.Get("ServiceRepeatReasonWeight");
        public static string ServiceRepeatReasonMark =>
            Table.Get("ServiceRepeatReasonMark");
        public static string ServiceRepeatReasonVariant =>
            Table.Get("ServiceRepeatReasonVariant");
        public static string ServiceRepeatReasonUnavailable =>
            Table.Get("ServiceRepeatReasonUnavailable");
        /// <summary>
        /// Uses the pair name "n" like ServiceRepeatGuest, but reads a different key. The same
        /// number can therefore appear in differently worded texts.
        /// </summary>
        public static string ServiceRepeatAdded(object n) =>
            Table.Format("ServiceRepeatAdded", ("n", n));

        public static string ServiceRefreshData =>
            Table.Get("ServiceRefreshData");
        public static string ServiceRefreshOffline =>
            Table.Get("ServiceRefreshOffline");
        public static string ServiceRefreshFailed =>
            Table.Get("ServiceRefreshFailed");
        public static string ServiceRefreshDone =>
            Table.Get("ServiceRefreshDone");
        /// <summary>
        /// The "Pending" variant takes a count, while ServiceRefreshDone takes none. The caller
        /// chooses between them rather than passing zero to one member.
        /// </summary>
        public static string ServiceRefreshDonePending(object n) =>
            Table.Format("ServiceRefreshDonePending", ("n", n));

        public static string ServiceCodeEntryTitle =>
            Table.Get("ServiceCodeEntryTitle");
        public static string ServiceCodeEntryHint =>
            Table.Get("ServiceCodeEntryHint");
        public static string ServiceItemEditTitle =>
            Table.Get("ServiceItemEditTitle");
        public static string ServiceItemEditName =>
            Table.Get("ServiceItemEditName");
        public static string ServiceItemEditNameTranslation =>
            Table.Get("ServiceItemEditNameTranslation");
        /// <summary>
        /// Builds ("name", name) from any object. No trimming or empty-string check happens here,
        /// so an empty name reaches Table.Format unchanged.
        /// </summary>
        public static string ServiceItemEditPriceHere(object name) =>
            Table.Format("ServiceItemEditPriceHere", ("name", name));

        public static string ServiceItemEditPriceAll =>
            Table.Get("ServiceItemEditPriceAll");
        public static string ServiceItemEditHintAll =>
            Table.Get("ServiceItemEditHintAll");
        public static string ServiceItemEditHintHere(object @base) =>
            Table.Format("ServiceItemEditHintHere", ("base", @base));

        public static string ServiceItemEditReset(object @base) =>
            Table.Format("ServiceItemEditReset", ("base", @base));

        /// <summary>
        /// Passes the pair ("price", price) without formatting. A decimal such as 9.90m stays a
        /// decimal until Table.Format renders it.
        /// </summary>
        public static string ServiceItemEditOverride(object price) =>
            Table.Format("ServiceItemEditOverride", ("price", price));

        public static string ServiceItemEditSave =>
            Table.Get("ServiceItemEditSave");
        public static string ServiceItemEditCancel =>
            Table.Get("ServiceItemEditCancel");
        public static string ServiceItemEditEmptyName =>
            Table.Get("ServiceItemEditEmptyName");
        public static string ServiceItemEditBadPrice =>
            Table.Get("ServiceItemEditBadPrice");
        public static string ServiceItemEditNoChange =>
            Table.Get("ServiceItemEditNoChange");
        /// <summary>
        /// Takes the saved item's name as the pair ("name", name). It shares that pair name with
        /// ServiceItemEditPriceHere, but reads a different key.
        /// </summary>
        public static string ServiceItemEditSaved(object name) =>
            Table.Format("ServiceItemEditSaved", ("name", name));

        public static string ServiceItemEditFailed =>
            Table.Get("ServiceItemEditFailed");
        /// <summary>
        /// The last accessor follows the same argument-free Get pattern. Adding an entry means
        /// adding a member here and a matching key in the table Table reads.
        /// </summary>
        public static string ServiceItemEditNoRight =>
            Table.Get("ServiceItemEditNoRight");
}
