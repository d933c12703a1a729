/*
 * Exposes the app's user-facing texts as static members of a partial class, each resolving a key
 * through Table when it is read. Plain members are expression-bodied properties that call
 * Table.Get with a key spelled exactly like the member name. Members that take arguments are
 * methods that call Table.Format with such a key plus one named pair per argument. Nothing is
 * cached here, so every read repeats the lookup, and a caller that stores the returned string
 * keeps the text as it was at that moment. No member depends on another or on call order.
 */
using Garvora.UI.Localization;

namespace DravaTra.App.Strings;

public static partial class PosAppStrings
{
    /// <summary>
    /// Bill-prefixed keys start here. Each key is a string literal that is separate from the
    /// property name, so renaming a property with a refactoring tool leaves the literal unchanged
    /// and the lookup keeps using the old key. Edit both by hand to keep the name-equals-key
    /// pattern that every member in this class follows.
    /// </summary>
    public static string BillPayAction => Table.Get("BillPayAction");
    public static string BillPrintAction => Table.Get("BillPrintAction");
    public static string BillPrinting => Table.Get("BillPrinting");
    public static string BillPrintedOk => Table.Get("BillPrintedOk");
    public static string BillPrintedOnRegister => Table.Get("BillPrintedOnRegister");
    public static string BillPrintQueued => Table.Get("BillPrintQueued");
    /// <summary>
    /// Format receives the key and one ("reason", reason) pair. The first tuple element is the
    /// placeholder name that the stored text must use. The parameter is object, so a caller can
    /// pass a string or any other value without converting it first. How that value becomes text is
    /// decided inside Format, not here.
    /// </summary>
    public static string BillPrintFailed(object reason) => Table.Format("BillPrintFailed", ("reason", reason));
    public static string BillRetry => Table.Get("BillRetry");
    /// <summary>
    /// The four BillReason* texts take no arguments and are complete on their own. Because
    /// BillPrintFailed accepts any object, one of them can be passed as its reason argument.
    /// </summary>
    public static string BillReasonNoPrinter => Table.Get("BillReasonNoPrinter");
    public static string BillReasonNoBridge => Table.Get("BillReasonNoBridge");
    public static string BillReasonRegisterNoText => Table.Get("BillReasonRegisterNoText");
    public static string BillReasonOffline => Table.Get("BillReasonOffline");
    /// <summary>
    /// This uses the same placeholder name, reason, as BillPrintFailed but a separate key, so the
    /// two messages can be worded differently while callers supply the argument the same way.
    /// </summary>
    public static string BillPrecheckMarkFailed(object reason) => Table.Format("BillPrecheckMarkFailed", ("reason", reason));
    public static string BillPaperTitle => Table.Get("BillPaperTitle");
    public static string BillPaperDate => Table.Get("BillPaperDate");
    public static string BillPaperNotFiscal => Table.Get("BillPaperNotFiscal");
    public static string BillPrintLangAction => Table.Get("BillPrintLangAction");
    public static string BillPrintLangTitle => Table.Get("BillPrintLangTitle");
    /// <summary>
    /// The placeholder names a and b are fixed here and paired with the arguments by position in
    /// the signature. For example, BillPrintLangBoth(x, y) sends ("a", x) and ("b", y), so swapping
    /// the arguments at a call site swaps what fills each slot.
    /// </summary>
    public static string BillPrintLangBoth(object a, object b) => Table.Format("BillPrintLangBoth", ("a", a), ("b", b));
    public static string BillQrAction => Table.Get("BillQrAction");
    public static string BillQrTitle => Table.Get("BillQrTitle");
    public static string BillQrHint => Table.Get("BillQrHint");
    public static string BillQrProviderUnknown => Table.Get("BillQrProviderUnknown");
    public static string BillQrProviderOff => Table.Get("BillQrProviderOff");
    public static string BillQrNoTable => Table.Get("BillQrNoTable");
    /// <summary>
    /// The whole explanation goes in through a single reasons pair. A caller that wants to show
    /// several of the BillGuestDiff* texts below must combine them into one value before the call,
    /// because this member forwards exactly one argument.
    /// </summary>
    public static string BillGuestAmountMayDiffer(object reasons) => Table.Format("BillGuestAmountMayDiffer", ("reasons", reasons));
    public static string BillGuestDiffTax => Table.Get("BillGuestDiffTax");
    public static string BillGuestDiffManualDiscount => Table.Get("BillGuestDiffManualDiscount");
    public static string BillGuestDiffCoupon => Table.Get("BillGuestDiffCoupon");
    public static string BillGuestDiffDelivery => Table.Get("BillGuestDiffDelivery");
    /// <summary>
    /// The transfer texts that take arguments use the placeholder names n, table, from and to.
    /// Members that take the same kind of value share the same placeholder name, so a translator
    /// sees consistent names across keys.
    /// </summary>
    public static string BillTransferTitle(object n) => Table.Format("BillTransferTitle", ("n", n));
    public static string BillTransferFrom(object table) => Table.Format("BillTransferFrom", ("table", table));
    public static string BillTransferFree => Table.Get("BillTransferFree");
    public static string BillTransferBusy => Table.Get("BillTransferBusy");
    public static string BillTransferBusyHint => Table.Get("BillTransferBusyHint");
    public static string BillTransferNone => Table.Get("BillTransferNone");
    /// <summary>
    /// Three pairs are forwarded. For example, BillTransferConfirm(3, "T1", "T5") sends ("n", 3),
    /// ("from", "T1") and ("to", "T5") to Format along with the key BillTransferConfirm.
    /// </summary>
    public static string BillTransferConfirm(object n, object from, object to) => Table.Format("BillTransferConfirm", ("n", n), ("from", from), ("to", to));
    public static string BillTransferConfirmAction => Table.Get("BillTransferConfirmAction");
    /// <summary>
    /// BillCancel is its own key, separate from MoveLinesCancel and ServiceItemEditCancel. Changing
    /// the text of one leaves the others unchanged.
    /// </summary>
    public static string BillCancel => Table.Get("BillCancel");
    public static string BillTransferDone(object table) => Table.Format("BillTransferDone", ("table", table));
    public static string BillTransferUnconfirmed(object n, object table) => Table.Format("BillTransferUnconfirmed", ("n", n), ("table", table));
    /// <summary>
    /// These six BillBlock* texts take no arguments. Each is a fixed sentence whose wording comes
    /// entirely from the table entry.
    /// </summary>
    public static string BillBlockTerminal => Table.Get("BillBlockTerminal");
    public static string BillBlockPaid => Table.Get("BillBlockPaid");
    public static string BillBlockAggregator => Table.Get("BillBlockAggregator");
    public static string BillBlockNoTable => Table.Get("BillBlockNoTable");
    public static string BillBlockSameTable => Table.Get("BillBlockSameTable");
    public static string BillBlockOtherLocation => Table.Get("BillBlockOtherLocation");

    /// <summary>
    /// CardCharge-prefixed keys start here. The texts that take arguments use only the placeholder
    /// names name, amount and order.
    /// </summary>
    public static string CardChargeTitle => Table.Get("CardChargeTitle");
    public static string CardChargeViaTerminal(object name) => Table.Format("CardChargeViaTerminal", ("name", name));
    /// <summary>
    /// Both values are passed as object with no formatting here. Any currency rendering of amount
    /// has to happen before the call or inside Format.
    /// </summary>
    public static string CardChargeCharging(object name, object amount) => Table.Format("CardChargeCharging", ("name", name), ("amount", amount));
    public static string CardChargeChargingHint => Table.Get("CardChargeChargingHint");
    public static string CardChargeReconciling(object name) => Table.Format("CardChargeReconciling", ("name", name));
    public static string CardChargeDeclined => Table.Get("CardChargeDeclined");
    public static string CardChargeUnavailable => Table.Get("CardChargeUnavailable");
    /// <summary>
    /// This text has no placeholder, unlike BillPrintFailed. Any reason shown beside it is not
    /// inserted by this member.
    /// </summary>
    public static string CardChargeReasonPrefix => Table.Get("CardChargeReasonPrefix");
    public static string CardChargeRetry => Table.Get("CardChargeRetry");
    public static string CardChargeOtherMethod => Table.Get("CardChargeOtherMethod");
    public static string CardChargeUnknownTitle => Table.Get("CardChargeUnknownTitle");
    public static string CardChargeUnknownBody(object amount) => Table.Format("CardChargeUnknownBody", ("amount", amount));
    public static string CardChargeManualBody(object amount) => Table.Format("CardChargeManualBody", ("amount", amount));
    public static string CardChargePaid => Table.Get("CardChargePaid");
    public static string CardChargeNotPaid => Table.Get("CardChargeNotPaid");
    /// <summary>
    /// The three CardChargeRecovery* methods that take arguments have the same (amount, order)
    /// parameters and placeholder names, so the same argument pair works for each; only the key
    /// differs.
    /// </summary>
    public static string CardChargeRecoveryChecking(object amount, object order) => Table.Format("CardChargeRecoveryChecking", ("amount", amount), ("order", order));
    public static string CardChargeRecoveryApproved(object amount, object order) => Table.Format("CardChargeRecoveryApproved", ("amount", amount), ("order", order));
    public static string CardChargeRecoveryUnknown(object amount, object order) => Table.Format("CardChargeRecoveryUnknown", ("amount", amount), ("order", order));
    public static string CardChargeRecoveryDeclined => Table.Get("CardChargeRecoveryDeclined");
    public static string CardChargeRecoveryDismiss => Table.Get("CardChargeRecoveryDismiss");
    public static string CardChargeRecoveryDismissHint => Table.Get("CardChargeRecoveryDismissHint");
    /// <summary>
    /// TipIncluded takes the tip amount as its one argument. TipUnknown, on the next line, has no
    /// placeholder, so it can be shown when no amount is at hand.
    /// </summary>
    public static string CardChargeRecoveryTipIncluded(object amount) => Table.Format("CardChargeRecoveryTipIncluded", ("amount", amount));
    public static string CardChargeRecoveryTipUnknown => Table.Get("CardChargeRecoveryTipUnknown");
    public static string CardChargeLater => Table.Get("CardChargeLater");
    public static string CardChargeClose => Table.Get("CardChargeClose");
    public static string CardChargeReused => Table.Get("CardChargeReused");
    public static string CardChargeReaderTipUnrecorded => Table.Get("CardChargeReaderTipUnrecorded");

    /// <summary>
    /// MoveLines-prefixed keys start here. None of them take arguments, so every member in this
    /// group is a direct Table.Get lookup.
    /// </summary>
    public static string MoveLinesOpen => Table.Get("MoveLinesOpen");
    public static string MoveLinesTitle => Table.Get("MoveLinesTitle");
    public static string MoveLinesHint => Table.Get("MoveLinesHint");
    public static string MoveLinesLines => Table.Get("MoveLinesLines");
    public static string MoveLinesTarget => Table.Get("MoveLinesTarget");
    public static string MoveLinesOpenBills => Table.Get("MoveLinesOpenBills");
    public static string MoveLinesFreeTables => Table.Get("MoveLinesFreeTables");
    public static string MoveLinesNoTargets => Table.Get("MoveLinesNoTargets");
    public static string MoveLinesSentTag => Table.Get("MoveLinesSentTag");
    public static string MoveLinesConfirm => Table.Get("MoveLinesConfirm");
    public static string MoveLinesCancel => Table.Get("MoveLinesCancel");
    public static string MoveLinesStale => Table.Get("MoveLinesStale");
    public static string MoveLinesDone => Table.Get("MoveLinesDone");
    public static string MoveLinesDuplicate => Table.Get("MoveLinesDuplicate");
    public static string MoveLinesGeneric => Table.Get("MoveLinesGeneric");
    public static string MoveLinesOffline => Table.Get("MoveLinesOffline");
    /// <summary>
    /// The nine MoveLinesErr* keys share one prefix and are separate entries. Adding a new error
    /// text means adding both a property here and a matching key in the table.
    /// </summary>
    public static string MoveLinesErrTerminal => Table.Get("MoveLinesErrTerminal");
    public static string MoveLinesErrAggregator => Table.Get("MoveLinesErrAggregator");
    public static string MoveLinesErrPartials => Table.Get("MoveLinesErrPartials");
    public static string MoveLinesErrAdvances => Table.Get("MoveLinesErrAdvances");
    public static string MoveLinesErrCorporate => Table.Get("MoveLinesErrCorporate");
    public static string MoveLinesErrLoyalty => Table.Get("MoveLinesErrLoyalty");
    public static string MoveLinesErrFamily => Table.Get("MoveLinesErrFamily");
    public static string MoveLinesErrOnline => Table.Get("MoveLinesErrOnline");
    public static string MoveLinesErrEmpty => Table.Get("MoveLinesErrEmpty");

    /// <summary>
    /// The three OrderType keys are plain lookups with no placeholders.
    /// </summary>
    public static string OrderTypeDineIn => Table.Get("OrderTypeDineIn");
    public static string OrderTypePickup => Table.Get("OrderTypePickup");
    public static string OrderTypeDelivery => Table.Get("OrderTypeDelivery");

    /// <summary>
    /// The TableStatus keys include both state names (Cleaning, Closed, Free) and separate entries
    /// for the matching Mark actions. A state and its action can therefore be worded independently.
    /// </summary>
    public static string TableStatusCleaning => Table.Get("TableStatusCleaning");
    public static string TableStatusClosed => Table.Get("TableStatusClosed");
    public static string TableStatusFree => Table.Get("TableStatusFree");
    public static string TableStatusMarkFree => Table.Get("TableStatusMarkFree");
    public static string TableStatusMarkCleaning => Table.Get("TableStatusMarkCleaning");
    public static string TableStatusMarkClosed => Table.Get("TableStatusMarkClosed");
    public static string TableStatusReopen => Table.Get("TableStatusReopen");
    public static string TableStatusAutoHint => Table.Get("TableStatusAutoHint");
    public static string TableStatusSaveError => Table.Get("TableStatusSaveError");
    public static string TableStatusLoadError => Table.Get("TableStatusLoadError");
    public static string TableStatusSeatAnywayClosed => Table.Get("TableStatusSeatAnywayClosed");
    public static string TableStatusSeatAnyway => Table.Get("TableStatusSeatAnyway");

    /// <summary>
    /// The Void keys form a fixed set of texts. Each option key has its own hint key beside it.
    /// </summary>
    public static string VoidTitle => Table.Get("VoidTitle");
    public static string VoidReasonLabel => Table.Get("VoidReasonLabel");
    public static string VoidWasteOption => Table.Get("VoidWasteOption");
    public static string VoidWasteHint => Table.Get("VoidWasteHint");
    public static string VoidReturnOption => Table.Get("VoidReturnOption");
    public static string VoidReturnHint => Table.Get("VoidReturnHint");
    public static string VoidConfirm => Table.Get("VoidConfirm");

    /// <summary>
    /// The TipAfter-prefixed keys take no arguments. Each one is a plain Get with a key equal to
    /// its property name.
    /// </summary>
    public static string TipAfterOpen => Table.Get("TipAfterOpen");
    public static string TipAfterTitle => Table.Get("TipAfterTitle");
    public static string TipAfterHint => Table.Get("TipAfterHint");
    public static string TipAfterCustom => Table.Get("TipAfterCustom");
    public static string TipAfterMethod => Table.Get("TipAfterMethod");
    public static string TipAfterConfirm => Table.Get("TipAfterConfirm");
    public static string TipAfterDone => Table.Get("TipAfterDone");
    public static string TipAfterLine => Table.Get("TipAfterLine");
    public static string TipAfterOtherShift => Table.Get("TipAfterOtherShift");
    public static string TipAfterNotPaid => Table.Get("TipAfterNotPaid");

    /// <summary>
    /// Service-prefixed keys start here and run to the end of the class. They are grouped by a
    /// second word in the name, such as Repeat, Refresh, ItemEdit, MenuPeriod, Manage and Tips.
    /// </summary>
    public static string ServiceBadgeHint => Table.Get("ServiceBadgeHint");
    public static string ServiceBadgeInvalid => Table.Get("ServiceBadgeInvalid");
    public static string ServiceRepeatRound => Table.Get("ServiceRepeatRound");
    public static string ServiceRepeatNothingSent => Table.Get("ServiceRepeatNothingSent");
    public static string ServiceRepeatNothingToCopy => Table.Get("ServiceRepeatNothingToCopy");
    public static string ServiceRepeatConfirmTitle => Table.Get("ServiceRepeatConfirmTitle");
    public static string ServiceRepeatConfirmHint => Table.Get("ServiceRepeatConfirmHint");
    public static string ServiceRepeatConfirmOk => Table.Get("ServiceRepeatConfirmOk");
    public static string ServiceRepeatSkippedHead => Table.Get("ServiceRepeatSkippedHead");
    /// <summary>
    /// ServiceRepeatGuest and ServiceRepeatAdded both use the placeholder n, each under its own
    /// key. For example, ServiceRepeatAdded(2) forwards ("n", 2).
    /// </summary>
    public static string ServiceRepeatGuest(object n) => Table.Format("ServiceRepeatGuest", ("n", n));
    public static string ServiceRepeatReasonWeight => Table.Get("ServiceRepeatReasonWeight");
    public static string ServiceRepeatReasonMark => Table.Get("ServiceRepeatReasonMark");
    public static string ServiceRepeatReasonVariant => Table.Get("ServiceRepeatReasonVariant");
    public static string ServiceRepeatReasonUnavailable => Table.Get("ServiceRepeatReasonUnavailable");
    public static string ServiceRepeatAdded(object n) => Table.Format("ServiceRepeatAdded", ("n", n));
    public static string ServiceRefreshData => Table.Get("ServiceRefreshData");
    public static string ServiceRefreshOffline => Table.Get("ServiceRefreshOffline");
    public static string ServiceRefreshFailed => Table.Get("ServiceRefreshFailed");
    public static string ServiceRefreshDone => Table.Get("ServiceRefreshDone");
    /// <summary>
    /// This is the argument-taking variant of ServiceRefreshDone. It has a separate key, so the two
    /// texts are looked up independently.
    /// </summary>
    public static string ServiceRefreshDonePending(object n) => Table.Format("ServiceRefreshDonePending", ("n", n));

    public static string ServiceCodeEntryTitle => Table.Get("ServiceCodeEntryTitle");
    public static string ServiceCodeEntryHint => Table.Get("ServiceCodeEntryHint");

    public static string ServiceItemEditTitle => Table.Get("ServiceItemEditTitle");
    public static string ServiceItemEditName => Table.Get("ServiceItemEditName");
    public static string ServiceItemEditNameTranslation => Table.Get("ServiceItemEditNameTranslation");
    /// <summary>
    /// ServiceItemEdit texts that take arguments use the placeholder names name, base and price.
    /// Each name matches its parameter, except that the C# parameter for base is written with an @.
    /// </summary>
    public static string ServiceItemEditPriceHere(object name) => Table.Format("ServiceItemEditPriceHere", ("name", name));
    public static string ServiceItemEditPriceAll => Table.Get("ServiceItemEditPriceAll");
    public static string ServiceItemEditHintAll => Table.Get("ServiceItemEditHintAll");
    /// <summary>
    /// The @ lets the C# keyword base serve as a parameter name. The placeholder string is plain
    /// "base", without the @, because it is a string literal and not an identifier.
    /// </summary>
    public static string ServiceItemEditHintHere(object @base) => Table.Format("ServiceItemEditHintHere", ("base", @base));
    public static string ServiceItemEditReset(object @base) => Table.Format("ServiceItemEditReset", ("base", @base));
    public static string ServiceItemEditOverride(object price) => Table.Format("ServiceItemEditOverride", ("price", price));
    public static string ServiceItemEditSave => Table.Get("ServiceItemEditSave");
    public static string ServiceItemEditCancel => Table.Get("ServiceItemEditCancel");
    public static string ServiceItemEditEmptyName => Table.Get("ServiceItemEditEmptyName");
    public static string ServiceItemEditBadPrice => Table.Get("ServiceItemEditBadPrice");
    public static string ServiceItemEditNoChange => Table.Get("ServiceItemEditNoChange");
    public static string ServiceItemEditSaved(object name) => Table.Format("ServiceItemEditSaved", ("name", name));
    public static string ServiceItemEditFailed => Table.Get("ServiceItemEditFailed");
    public static string ServiceItemEditNoRight => Table.Get("ServiceItemEditNoRight");
    public static string ServiceItemEditOffline => Table.Get("ServiceItemEditOffline");
    public static string ServiceItemEditNotFound => Table.Get("ServiceItemEditNotFound");
    public static string ServiceItemEditPinHint(object name) => Table.Format("ServiceItemEditPinHint", ("name", name));
    public static string ServiceItemEditPinNoRight => Table.Get("ServiceItemEditPinNoRight");

    public static string ServiceMenuPeriodTitle => Table.Get("ServiceMenuPeriodTitle");
    public static string ServiceMenuPeriodHint => Table.Get("ServiceMenuPeriodHint");
    /// <summary>
    /// Two pairs, label and time, are forwarded. Both values go in as given, so how the time is
    /// written depends on what the caller passes and on Format.
    /// </summary>
    public static string ServiceMenuPeriodActive(object label, object time) => Table.Format("ServiceMenuPeriodActive", ("label", label), ("time", time));
    public static string ServiceMenuPeriodRevert => Table.Get("ServiceMenuPeriodRevert");
    public static string ServiceMenuPeriodStarts(object time) => Table.Format("ServiceMenuPeriodStarts", ("time", time));
    public static string ServiceMenuPeriodEmpty => Table.Get("ServiceMenuPeriodEmpty");
    public static string ServiceMenuPeriodOffline => Table.Get("ServiceMenuPeriodOffline");
    public static string ServiceMenuPeriodFailed => Table.Get("ServiceMenuPeriodFailed");
    public static string ServiceMenuPeriodStale => Table.Get("ServiceMenuPeriodStale");
    public static string ServiceMenuPeriodSaved(object label) => Table.Format("ServiceMenuPeriodSaved", ("label", label));
    public static string ServiceMenuPeriodReverted => Table.Get("ServiceMenuPeriodReverted");
    public static string ServiceMenuPeriodPinHint => Table.Get("ServiceMenuPeriodPinHint");
    public static string ServiceMenuPeriodOffSchedule => Table.Get("ServiceMenuPeriodOffSchedule");
    /// <summary>
    /// The percent value is passed as given; this member adds no formatting of its own. The label
    /// placeholder uses the same name as in the MenuPeriod texts above.
    /// </summary>
    public static string ServiceScheduledDiscountLine(object label, object percent) => Table.Format("ServiceScheduledDiscountLine", ("label", label), ("percent", percent));
    public static string ServiceScheduledDiscountRemove => Table.Get("ServiceScheduledDiscountRemove");
    /// <summary>
    /// ServiceComboSuggestTitle forwards name and amount. ServiceComboSuggestHint forwards one
    /// items value, so any list of items must already be combined into that single argument.
    /// </summary>
    public static string ServiceComboSuggestTitle(object name, object amount) => Table.Format("ServiceComboSuggestTitle", ("name", name), ("amount", amount));
    public static string ServiceComboSuggestHint(object items) => Table.Format("ServiceComboSuggestHint", ("items", items));
    public static string ServiceComboSuggestApply => Table.Get("ServiceComboSuggestApply");
    public static string ServiceComboSuggestDismiss => Table.Get("ServiceComboSuggestDismiss");
    public static string ServiceTabNamePlaceholder => Table.Get("ServiceTabNamePlaceholder");
    /// <summary>
    /// ServiceStaleOne and ServiceStaleOldest share the placeholder pair bill and h, while
    /// ServiceStaleMany uses n and limit. All three are separate keys.
    /// </summary>
    public static string ServiceStaleOne(object bill, object h) => Table.Format("ServiceStaleOne", ("bill", bill), ("h", h));
    public static string ServiceStaleMany(object n, object limit) => Table.Format("ServiceStaleMany", ("n", n), ("limit", limit));
    public static string ServiceStaleOldest(object bill, object h) => Table.Format("ServiceStaleOldest", ("bill", bill), ("h", h));
    public static string ServiceStaleHint => Table.Get("ServiceStaleHint");
    public static string ServiceStaleOpen => Table.Get("ServiceStaleOpen");
    public static string ServiceStaleHide => Table.Get("ServiceStaleHide");

    /// <summary>
    /// The ServiceManage keys cover the texts for this group. None of them take arguments, so
    /// changing their wording needs no change to callers.
    /// </summary>
    public static string ServiceManageBtn => Table.Get("ServiceManageBtn");
    public static string ServiceManageTitle => Table.Get("ServiceManageTitle");
    public static string ServiceManageAuthHint => Table.Get("ServiceManageAuthHint");
    public static string ServiceManageAuthNoRights => Table.Get("ServiceManageAuthNoRights");
    public static string ServiceManageConfirm => Table.Get("ServiceManageConfirm");
    public static string ServiceManageDone => Table.Get("ServiceManageDone");
    public static string ServiceManageEmployee => Table.Get("ServiceManageEmployee");
    public static string ServiceManageNoEmployees => Table.Get("ServiceManageNoEmployees");
    public static string ServiceManageNewPin => Table.Get("ServiceManageNewPin");
    public static string ServiceManageSetPin => Table.Get("ServiceManageSetPin");
    public static string ServiceManagePinSaved => Table.Get("ServiceManagePinSaved");
    public static string ServiceManageBadgeTitle => Table.Get("ServiceManageBadgeTitle");
    public static string ServiceManageBadgePlaceholder => Table.Get("ServiceManageBadgePlaceholder");
    public static string ServiceManageBadgeSave => Table.Get("ServiceManageBadgeSave");
    public static string ServiceManageBadgeClear => Table.Get("ServiceManageBadgeClear");
    public static string ServiceManageBadgeSaved => Table.Get("ServiceManageBadgeSaved");
    public static string ServiceManageBadgeCleared => Table.Get("ServiceManageBadgeCleared");
    /// <summary>
    /// The ServiceErr* keys are fixed texts, one per condition, plus ServiceErrGeneric. Any mapping
    /// from a result to one of these members happens outside this class.
    /// </summary>
    public static string ServiceErrPinTaken => Table.Get("ServiceErrPinTaken");
    public static string ServiceErrPinInvalid => Table.Get("ServiceErrPinInvalid");
    public static string ServiceErrBadgeTaken => Table.Get("ServiceErrBadgeTaken");
    public static string ServiceErrBadgeInvalid => Table.Get("ServiceErrBadgeInvalid");
    public static string ServiceErrBadgeUnavailable => Table.Get("ServiceErrBadgeUnavailable");
    public static string ServiceErrNoRights => Table.Get("ServiceErrNoRights");
    public static string ServiceErrOutOfScope => Table.Get("ServiceErrOutOfScope");
    public static string ServiceErrGeneric => Table.Get("ServiceErrGeneric");

    /// <summary>
    /// The receipt and copy keys start here. Of these, only ServiceCopyReprintHint takes an
    /// argument.
    /// </summary>
    public static string ServiceLastReceipt => Table.Get("ServiceLastReceipt");
    public static string ServiceLastReceiptNone => Table.Get("ServiceLastReceiptNone");
    public static string ServiceLastReceiptLoadFailed => Table.Get("ServiceLastReceiptLoadFailed");
    public static string ServiceReceiptCopy => Table.Get("ServiceReceiptCopy");
    public static string ServiceCopyTitle => Table.Get("ServiceCopyTitle");
    public static string ServiceCopyPayOther => Table.Get("ServiceCopyPayOther");
    public static string ServiceCopyChange => Table.Get("ServiceCopyChange");
    public static string ServiceCopyReason => Table.Get("ServiceCopyReason");
    /// <summary>
    /// A single detail pair is forwarded to Format under the key ServiceCopyReprintHint.
    /// </summary>
    public static string ServiceCopyReprintHint(object detail) => Table.Format("ServiceCopyReprintHint", ("detail", detail));

    public static string ServiceTipsBtn => Table.Get("ServiceTipsBtn");
    public static string ServiceTipsTitle => Table.Get("ServiceTipsTitle");
    public static string ServiceTipsHint => Table.Get("ServiceTipsHint");
    /// <summary>
    /// The name and date values are forwarded as objects. The form in which the date appears
    /// depends on what the caller passes and on how Format converts it.
    /// </summary>
    public static string ServiceTipsShiftOf(object name, object date) => Table.Format("ServiceTipsShiftOf", ("name", name), ("date", date));
    /// <summary>
    /// This method forwards one amount pair. The argument-free ServiceTipsAmount on the next line
    /// is a separate key.
    /// </summary>
    public static string ServiceTipsDeclared(object amount) => Table.Format("ServiceTipsDeclared", ("amount", amount));
    public static string ServiceTipsAmount => Table.Get("ServiceTipsAmount");
    public static string ServiceTipsSave => Table.Get("ServiceTipsSave");
    public static string ServiceTipsClear => Table.Get("ServiceTipsClear");
    public static string ServiceTipsSaved => Table.Get("ServiceTipsSaved");
}
