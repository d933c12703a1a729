/*
 * Supplies the point-of-sale screens with their display text for locking and retiring a register,
 * taking orders, cash tender and shifts, and stored-value payments. Fixed texts are parameterless
 * properties that call Table.Get with a key. Texts with variable parts are methods that call
 * Table.Format with the key and one (name, value) pair per argument. Each member passes a key
 * spelled exactly like its own name. Nothing is stored in this class, so every read goes back to
 * Table, and callers need no call order or setup here.
 */
namespace DravaTra.App.Strings;

public static partial class PosAppStrings
{
    /// <summary>
    /// Format methods take object parameters, so a number, time or name reaches Table.Format
    /// exactly as the caller passed it; no conversion, rounding or culture formatting happens in
    /// this class. The string literal in each pair, not the C# parameter name, is what Table.Format
    /// receives, so renaming a parameter leaves the placeholder unchanged, while editing the
    /// literal changes it.
    /// </summary>
    public static string PosRemoteLockReason(object reason)
        => Table.Format("PosRemoteLockReason", ("reason", reason));
    /// <summary>
    /// PosLockedBy takes the name first and the time second, but PosRetiredBy below takes the time
    /// first. Both parameters are object, so a swapped positional call still compiles; callers must
    /// follow each signature as written.
    /// </summary>
    public static string PosLockedBy(object name, object when)
        => Table.Format("PosLockedBy", ("name", name), ("when", when));
    /// <summary>
    /// Expression-bodied properties call Table.Get on every read instead of caching. A caller that
    /// keeps the returned string keeps the text as it was at that read, while a caller that reads
    /// the property again gets whatever Table returns then.
    /// </summary>
    public static string PosRetiredTitle
        => Table.Get("PosRetiredTitle");
    public static string PosRetiredHint
        => Table.Get("PosRetiredHint");
    public static string PosRetiredBy(object when, object name)
        => Table.Format("PosRetiredBy", ("when", when), ("name", name));
    /// <summary>
    /// The unlock and return buttons and the unlock error are plain key reads with no arguments, so
    /// they cannot mention which register or user is involved.
    /// </summary>
    public static string PosUnlockButton
        => Table.Get("PosUnlockButton");
    public static string PosReturnButton
        => Table.Get("PosReturnButton");
    public static string PosUnlockError
        => Table.Get("PosUnlockError");
    public static string PosRegisterPinHint
        => Table.Get("PosRegisterPinHint");
    /// <summary>
    /// The cache notice has two keys. This one needs a time value, while
    /// PosTakingMenuFromCacheNoTime has no placeholder. Choosing between them is up to the caller,
    /// for example when no time is available.
    /// </summary>
    public static string PosTakingMenuFromCache(object time)
        => Table.Format("PosTakingMenuFromCache", ("time", time));
    public static string PosTakingMenuFromCacheNoTime
        => Table.Get("PosTakingMenuFromCacheNoTime");
    /// <summary>
    /// The load-failure text and the retry label are separate keys, so each can be changed on its
    /// own.
    /// </summary>
    public static string PosTakingMenuLoadFailed
        => Table.Get("PosTakingMenuLoadFailed");
    public static string PosTakingRetry
        => Table.Get("PosTakingRetry");
    /// <summary>
    /// Several draft texts use the placeholder name "n" for different counts. Each call sends its
    /// pair under its own key, so reusing the same name across keys causes no clash here.
    /// </summary>
    public static string PosTakingDraftAppendTitle(object num)
        => Table.Format("PosTakingDraftAppendTitle", ("num", num));
    public static string PosTakingSendNew(object n)
        => Table.Format("PosTakingSendNew", ("n", n));
    public static string PosTakingSending
        => Table.Get("PosTakingSending");
    /// <summary>
    /// The new-block heading takes no count, while the sent-block and unsent texts below each take
    /// one value, n.
    /// </summary>
    public static string PosTakingDraftNewBlock
        => Table.Get("PosTakingDraftNewBlock");
    public static string PosTakingDraftSentBlock(object n)
        => Table.Format("PosTakingDraftSentBlock", ("n", n));
    public static string PosTakingDraftUnsent(object n)
        => Table.Format("PosTakingDraftUnsent", ("n", n));
    /// <summary>
    /// The five line-status labels are separate fixed keys, one per property. A status with no
    /// property here has no label from this class, so a new status needs both a property and a key
    /// spelled the same way.
    /// </summary>
    public static string PosTakingLineStatusNew
        => Table.Get("PosTakingLineStatusNew");
    public static string PosTakingLineStatusPreparing
        => Table.Get("PosTakingLineStatusPreparing");
    public static string PosTakingLineStatusReady
        => Table.Get("PosTakingLineStatusReady");
    public static string PosTakingLineStatusServed
        => Table.Get("PosTakingLineStatusServed");
    public static string PosTakingLineStatusCancelled
        => Table.Get("PosTakingLineStatusCancelled");
    /// <summary>
    /// The delete action, the confirmation title and the confirmation text are three separate keys.
    /// Changing one of them does not change the others.
    /// </summary>
    public static string PosTakingDraftDeleteAction
        => Table.Get("PosTakingDraftDeleteAction");
    public static string PosTakingDraftDeleteConfirmTitle
        => Table.Get("PosTakingDraftDeleteConfirmTitle");
    public static string PosTakingDraftDeleteConfirmText
        => Table.Get("PosTakingDraftDeleteConfirmText");
    /// <summary>
    /// PosTakingLineRemoved receives only the item name under "name"; any quantity or price the
    /// caller wants shown has to be part of that one value.
    /// </summary>
    public static string PosTakingLineRemoved(object name)
        => Table.Format("PosTakingLineRemoved", ("name", name));
    public static string PosTakingUndo
        => Table.Get("PosTakingUndo");
    /// <summary>
    /// The line-note texts are fixed keys. Whatever note the user enters is not passed through this
    /// class.
    /// </summary>
    public static string PosTakingLineNoteTitle
        => Table.Get("PosTakingLineNoteTitle");
    public static string PosTakingLineNoteAdd
        => Table.Get("PosTakingLineNoteAdd");
    public static string PosTakingLineNoteHint
        => Table.Get("PosTakingLineNoteHint");
    public static string PosTakingLineNoteApply
        => Table.Get("PosTakingLineNoteApply");
    public static string PosTakingLineNoteClear
        => Table.Get("PosTakingLineNoteClear");
    public static string PosTakingOrderNotesLabel
        => Table.Get("PosTakingOrderNotesLabel");
    /// <summary>
    /// The six note presets are separate parameterless keys. Adding a preset means adding a
    /// property and a key with the same name. Removing one breaks any caller that still reads it,
    /// at compile time.
    /// </summary>
    public static string PosTakingNotePresetNoOnion
        => Table.Get("PosTakingNotePresetNoOnion");
    public static string PosTakingNotePresetNoGarlic
        => Table.Get("PosTakingNotePresetNoGarlic");
    public static string PosTakingNotePresetSpicier
        => Table.Get("PosTakingNotePresetSpicier");
    public static string PosTakingNotePresetNotSpicy
        => Table.Get("PosTakingNotePresetNotSpicy");
    public static string PosTakingNotePresetSauceAside
        => Table.Get("PosTakingNotePresetSauceAside");
    public static string PosTakingNotePresetTakeaway
        => Table.Get("PosTakingNotePresetTakeaway");
    /// <summary>
    /// The guest count label and each guest chip take one value under "n". The all-guests and
    /// no-guest texts are fixed keys with no placeholder.
    /// </summary>
    public static string PosTakingGuestsLabel(object n)
        => Table.Format("PosTakingGuestsLabel", ("n", n));
    public static string PosTakingGuestsFewer
        => Table.Get("PosTakingGuestsFewer");
    public static string PosTakingGuestsMore
        => Table.Get("PosTakingGuestsMore");
    public static string PosTakingGuestAll
        => Table.Get("PosTakingGuestAll");
    public static string PosTakingGuestChip(object n)
        => Table.Format("PosTakingGuestChip", ("n", n));
    public static string PosTakingGuestNone
        => Table.Get("PosTakingGuestNone");
    /// <summary>
    /// The course label takes the course value under "n". The held marker is a separate fixed key,
    /// so it has no number of its own.
    /// </summary>
    public static string PosTakingCourseLabel(object n)
        => Table.Format("PosTakingCourseLabel", ("n", n));
    public static string PosTakingCourseHeld
        => Table.Get("PosTakingCourseHeld");
    /// <summary>
    /// The dish info, add, allergen, nutrition, spec and includes labels below are fixed headings.
    /// Only the nutrition and cooking-time values further down carry arguments.
    /// </summary>
    public static string PosTakingDishInfo
        => Table.Get("PosTakingDishInfo");
    public static string PosTakingDishAdd
        => Table.Get("PosTakingDishAdd");
    public static string PosTakingDishAllergens
        => Table.Get("PosTakingDishAllergens");
    public static string PosTakingDishNutrition
        => Table.Get("PosTakingDishNutrition");
    /// <summary>
    /// Each nutrition text gets a single value under "n", with no rounding in this class. For
    /// example, a value of 12.345 reaches Table.Format unchanged, so any rounding or unit handling
    /// belongs to the caller or to Table.
    /// </summary>
    public static string PosTakingDishKcal(object n)
        => Table.Format("PosTakingDishKcal", ("n", n));
    public static string PosTakingDishProteins(object n)
        => Table.Format("PosTakingDishProteins", ("n", n));
    public static string PosTakingDishFats(object n)
        => Table.Format("PosTakingDishFats", ("n", n));
    public static string PosTakingDishCarbs(object n)
        => Table.Format("PosTakingDishCarbs", ("n", n));
    /// <summary>
    /// PosTakingDishCookingTime also passes its value as "n". The unit is not fixed by this class.
    /// </summary>
    public static string PosTakingDishCookingTime(object n)
        => Table.Format("PosTakingDishCookingTime", ("n", n));
    public static string PosTakingDishSpecs
        => Table.Get("PosTakingDishSpecs");
    public static string PosTakingDishIncludes
        => Table.Get("PosTakingDishIncludes");
    /// <summary>
    /// Three refusal texts take the item under "name". PosTakingBillMergedRefused instead takes
    /// "target", so a caller must pass the bill it was merged into, not an item name.
    /// </summary>
    public static string PosTakingEgaisSaleRefused(object name)
        => Table.Format("PosTakingEgaisSaleRefused", ("name", name));
    public static string PosTakingBillMergedRefused(object target)
        => Table.Format("PosTakingBillMergedRefused", ("target", target));
    public static string PosTakingMarkingSaleRefused(object name)
        => Table.Format("PosTakingMarkingSaleRefused", ("name", name));
    public static string PosTakingAlcoholRemoteRefused(object name)
        => Table.Format("PosTakingAlcoholRemoteRefused", ("name", name));
    /// <summary>
    /// The guest-allergy editor texts are all fixed keys. The allergens and notes themselves never
    /// pass through these members.
    /// </summary>
    public static string PosTakingGuestAllergyOpen
        => Table.Get("PosTakingGuestAllergyOpen");
    public static string PosTakingGuestAllergyTitle
        => Table.Get("PosTakingGuestAllergyTitle");
    public static string PosTakingGuestAllergyHint
        => Table.Get("PosTakingGuestAllergyHint");
    public static string PosTakingGuestAllergyAllergens
        => Table.Get("PosTakingGuestAllergyAllergens");
    public static string PosTakingGuestAllergyNote
        => Table.Get("PosTakingGuestAllergyNote");
    public static string PosTakingGuestAllergyNotePlaceholder
        => Table.Get("PosTakingGuestAllergyNotePlaceholder");
    public static string PosTakingGuestAllergyClear
        => Table.Get("PosTakingGuestAllergyClear");
    public static string PosTakingGuestAllergySave
        => Table.Get("PosTakingGuestAllergySave");
    public static string PosTakingGuestAllergyCancel
        => Table.Get("PosTakingGuestAllergyCancel");
    public static string PosTakingGuestAllergyContains
        => Table.Get("PosTakingGuestAllergyContains");
    /// <summary>
    /// The not-saved text and the edit label are also fixed, so a save-failure message here cannot
    /// include a reason.
    /// </summary>
    public static string PosTakingGuestAllergyNotSaved
        => Table.Get("PosTakingGuestAllergyNotSaved");
    public static string PosTakingGuestAllergyEdit
        => Table.Get("PosTakingGuestAllergyEdit");
    /// <summary>
    /// The cash-tender texts pass the amount unchanged. Any subtraction between received and due
    /// cash happens before CashTenderChange or CashTenderNotEnough is called, not here.
    /// </summary>
    public static string CashTenderReceived => Table.Get("CashTenderReceived");
    public static string CashTenderReceivedHint => Table.Get("CashTenderReceivedHint");
    public static string CashTenderExact => Table.Get("CashTenderExact");
    public static string CashTenderChange(object amount) => Table.Format("CashTenderChange", ("amount", amount));
    public static string CashTenderNotEnough(object amount) => Table.Format("CashTenderNotEnough", ("amount", amount));
    public static string CashTenderNewCheck => Table.Get("CashTenderNewCheck");
    /// <summary>
    /// The shift-summary labels, from tips to supplier document, are plain headings with no
    /// figures. The totals shown next to them come from elsewhere.
    /// </summary>
    public static string CashShiftTips => Table.Get("CashShiftTips");
    public static string CashShiftAddOnTax => Table.Get("CashShiftAddOnTax");
    public static string CashShiftNetSales => Table.Get("CashShiftNetSales");
    public static string CashShiftServiceCharge => Table.Get("CashShiftServiceCharge");
    public static string CashShiftCompanionFees => Table.Get("CashShiftCompanionFees");
    public static string CashShiftSupplierPayout => Table.Get("CashShiftSupplierPayout");
    public static string CashShiftSupplier => Table.Get("CashShiftSupplier");
    public static string CashShiftSupplierDoc => Table.Get("CashShiftSupplierDoc");
    /// <summary>
    /// The history filter offers fixed period labels and cashier choices. Only
    /// CashShiftHistoryCount takes a value, n, for the number of matching entries.
    /// </summary>
    public static string CashShiftHistoryCashier => Table.Get("CashShiftHistoryCashier");
    public static string CashShiftHistoryAllCashiers => Table.Get("CashShiftHistoryAllCashiers");
    public static string CashShiftHistoryPeriod => Table.Get("CashShiftHistoryPeriod");
    public static string CashShiftHistoryPeriodRecent => Table.Get("CashShiftHistoryPeriodRecent");
    public static string CashShiftHistoryPeriodToday => Table.Get("CashShiftHistoryPeriodToday");
    public static string CashShiftHistoryPeriodYesterday => Table.Get("CashShiftHistoryPeriodYesterday");
    public static string CashShiftHistoryPeriodWeek => Table.Get("CashShiftHistoryPeriodWeek");
    public static string CashShiftHistoryPeriodLastWeek => Table.Get("CashShiftHistoryPeriodLastWeek");
    public static string CashShiftHistoryPeriodMonth => Table.Get("CashShiftHistoryPeriodMonth");
    public static string CashShiftHistoryNoMatches => Table.Get("CashShiftHistoryNoMatches");
    public static string CashShiftHistoryReset => Table.Get("CashShiftHistoryReset");
    public static string CashShiftHistoryCount(object n) => Table.Format("CashShiftHistoryCount", ("n", n));
    /// <summary>
    /// The category and comment "required" messages are fixed keys, separate from the seven
    /// category labels that follow them.
    /// </summary>
    public static string CashShiftCategory => Table.Get("CashShiftCategory");
    public static string CashShiftCategoryRequired => Table.Get("CashShiftCategoryRequired");
    public static string CashShiftCommentRequired => Table.Get("CashShiftCommentRequired");
    public static string CashShiftCatBankDeposit => Table.Get("CashShiftCatBankDeposit");
    public static string CashShiftCatOwnerDraw => Table.Get("CashShiftCatOwnerDraw");
    public static string CashShiftCatOwnerContribution => Table.Get("CashShiftCatOwnerContribution");
    public static string CashShiftCatChange => Table.Get("CashShiftCatChange");
    public static string CashShiftCatGuestRefund => Table.Get("CashShiftCatGuestRefund");
    public static string CashShiftCatReceiptRefund => Table.Get("CashShiftCatReceiptRefund");
    public static string CashShiftCatOther => Table.Get("CashShiftCatOther");
    /// <summary>
    /// The deposit-document and supplier-link texts take no arguments, so the linked supplier's
    /// name is not part of CashShiftSupplierLinked.
    /// </summary>
    public static string CashShiftDepositDoc => Table.Get("CashShiftDepositDoc");
    public static string CashShiftSupplierHint => Table.Get("CashShiftSupplierHint");
    public static string CashShiftSupplierLinked => Table.Get("CashShiftSupplierLinked");
    public static string CashShiftSupplierUnlink => Table.Get("CashShiftSupplierUnlink");
    public static string CashShiftPrintSlip => Table.Get("CashShiftPrintSlip");
    /// <summary>
    /// The five payable outcome texts are separate keys: posted, no rights, not a supplier, offline
    /// and failed. Each result therefore has its own message, with no detail passed in.
    /// </summary>
    public static string CashShiftPayablePosted => Table.Get("CashShiftPayablePosted");
    public static string CashShiftPayableNoRights => Table.Get("CashShiftPayableNoRights");
    public static string CashShiftPayableNotSupplier => Table.Get("CashShiftPayableNotSupplier");
    public static string CashShiftPayableOffline => Table.Get("CashShiftPayableOffline");
    public static string CashShiftPayableFailed => Table.Get("CashShiftPayableFailed");
    /// <summary>
    /// CashShiftPayableNote takes location first and cashier second, passed under "location" and
    /// "cashier". Both are object, so a swapped positional call still compiles.
    /// </summary>
    public static string CashShiftPayableNote(object location, object cashier) =>
        Table.Format("CashShiftPayableNote", ("location", location), ("cashier", cashier));
    /// <summary>
    /// The slip labels and the two signature lines are fixed keys. The counterparty, document
    /// number and comment values are not passed through here.
    /// </summary>
    public static string CashShiftSlipTitle => Table.Get("CashShiftSlipTitle");
    public static string CashShiftSlipType => Table.Get("CashShiftSlipType");
    public static string CashShiftSlipCounterparty => Table.Get("CashShiftSlipCounterparty");
    public static string CashShiftSlipDocNumber => Table.Get("CashShiftSlipDocNumber");
    public static string CashShiftSlipComment => Table.Get("CashShiftSlipComment");
    public static string CashShiftSlipSignGave => Table.Get("CashShiftSlipSignGave");
    public static string CashShiftSlipSignGot => Table.Get("CashShiftSlipSignGot");
    /// <summary>
    /// The print texts are fixed. Printed and queued are separate keys, so the caller picks which
    /// outcome to report.
    /// </summary>
    public static string CashShiftPrintReport => Table.Get("CashShiftPrintReport");
    public static string CashShiftPrintedOk => Table.Get("CashShiftPrintedOk");
    public static string CashShiftPrintQueued => Table.Get("CashShiftPrintQueued");
    public static string CashShiftShiftBlindNote => Table.Get("CashShiftShiftBlindNote");
    public static string CashShiftShiftCloseAsk => Table.Get("CashShiftShiftCloseAsk");
    public static string CashShiftShiftCloseAskCancel => Table.Get("CashShiftShiftCloseAskCancel");
    /// <summary>
    /// The recount body has two forms. CashShiftRecountBody passes both "diff" and "tolerance",
    /// while CashShiftRecountBodyBlind passes only "tolerance", so no difference value reaches that
    /// text at all.
    /// </summary>
    public static string CashShiftRecountTitle => Table.Get("CashShiftRecountTitle");
    public static string CashShiftRecountBody(object diff, object tolerance) => Table.Format("CashShiftRecountBody", ("diff", diff), ("tolerance", tolerance));
    public static string CashShiftRecountBodyBlind(object tolerance) => Table.Format("CashShiftRecountBodyBlind", ("tolerance", tolerance));
    /// <summary>
    /// CashShiftRecountFirst takes the first counted amount under "counted". The reason label,
    /// placeholder and required message below are fixed keys.
    /// </summary>
    public static string CashShiftRecountFirst(object counted) => Table.Format("CashShiftRecountFirst", ("counted", counted));
    public static string CashShiftReasonLabel => Table.Get("CashShiftReasonLabel");
    public static string CashShiftReasonPlaceholder => Table.Get("CashShiftReasonPlaceholder");
    public static string CashShiftReasonRequired => Table.Get("CashShiftReasonRequired");
    /// <summary>
    /// The denomination-count texts are fixed except two. CashShiftCountAria takes "n", and
    /// CashShiftCountNoTable takes the currency under "cur".
    /// </summary>
    public static string CashShiftCountBills => Table.Get("CashShiftCountBills");
    public static string CashShiftCountCoins => Table.Get("CashShiftCountCoins");
    public static string CashShiftCountRest => Table.Get("CashShiftCountRest");
    public static string CashShiftCountRestHint => Table.Get("CashShiftCountRestHint");
    public static string CashShiftCountTotal => Table.Get("CashShiftCountTotal");
    public static string CashShiftCountAria(object n) => Table.Format("CashShiftCountAria", ("n", n));
    public static string CashShiftCountMinus => Table.Get("CashShiftCountMinus");
    public static string CashShiftCountPlus => Table.Get("CashShiftCountPlus");
    public static string CashShiftCountManual => Table.Get("CashShiftCountManual");
    public static string CashShiftCountByDenomination => Table.Get("CashShiftCountByDenomination");
    public static string CashShiftCountClear => Table.Get("CashShiftCountClear");
    public static string CashShiftCountNoTable(object cur) => Table.Format("CashShiftCountNoTable", ("cur", cur));
    public static string CashShiftCountInvalid => Table.Get("CashShiftCountInvalid");
    /// <summary>
    /// The gift-card payment texts are all fixed. The card code, balance and expiry values are
    /// shown by the caller next to these labels, not formatted into them.
    /// </summary>
    public static string StoredValueGcPayMethod => Table.Get("StoredValueGcPayMethod");
    public static string StoredValueGcCodePlaceholder => Table.Get("StoredValueGcCodePlaceholder");
    public static string StoredValueGcLookupBtn => Table.Get("StoredValueGcLookupBtn");
    public static string StoredValueGcCardLabel => Table.Get("StoredValueGcCardLabel");
    public static string StoredValueGcBalanceLabel => Table.Get("StoredValueGcBalanceLabel");
    public static string StoredValueGcExpiresLabel => Table.Get("StoredValueGcExpiresLabel");
    public static string StoredValueGcAmountLabel => Table.Get("StoredValueGcAmountLabel");
    public static string StoredValueGcConfirm => Table.Get("StoredValueGcConfirm");
    public static string StoredValueGcTicketLabel => Table.Get("StoredValueGcTicketLabel");
    public static string StoredValueGcApplied => Table.Get("StoredValueGcApplied");
    public static string StoredValueGcRemaining => Table.Get("StoredValueGcRemaining");
    public static string StoredValueGcNothingDue => Table.Get("StoredValueGcNothingDue");
    /// <summary>
    /// The six gift-card error texts are separate keys: not found, disabled, expired, empty,
    /// currency and generic. A caller can show a specific message for each case and fall back to
    /// the generic one.
    /// </summary>
    public static string StoredValueGcErrNotFound => Table.Get("StoredValueGcErrNotFound");
    public static string StoredValueGcErrDisabled => Table.Get("StoredValueGcErrDisabled");
    public static string StoredValueGcErrExpired => Table.Get("StoredValueGcErrExpired");
    public static string StoredValueGcErrEmpty => Table.Get("StoredValueGcErrEmpty");
    public static string StoredValueGcErrCurrency => Table.Get("StoredValueGcErrCurrency");
    public static string StoredValueGcErrGeneric => Table.Get("StoredValueGcErrGeneric");
    /// <summary>
    /// The debt payment, guest search and guest creation texts are fixed keys.
    /// StoredValueDebtPhoneInvalid carries no phone value, so it cannot repeat what was typed.
    /// </summary>
    public static string StoredValueDebtPayMethod => Table.Get("StoredValueDebtPayMethod");
    public static string StoredValueDebtTitle => Table.Get("StoredValueDebtTitle");
    public static string StoredValueDebtSearchPlaceholder => Table.Get("StoredValueDebtSearchPlaceholder");
    public static string StoredValueDebtNoMatches => Table.Get("StoredValueDebtNoMatches");
    public static string StoredValueDebtNoName => Table.Get("StoredValueDebtNoName");
    public static string StoredValueDebtNewGuest => Table.Get("StoredValueDebtNewGuest");
    public static string StoredValueDebtPhonePlaceholder => Table.Get("StoredValueDebtPhonePlaceholder");
    public static string StoredValueDebtNamePlaceholder => Table.Get("StoredValueDebtNamePlaceholder");
    public static string StoredValueDebtCreateGuest => Table.Get("StoredValueDebtCreateGuest");
    public static string StoredValueDebtPhoneInvalid => Table.Get("StoredValueDebtPhoneInvalid");
    public static string StoredValueDebtChangeGuest => Table.Get("StoredValueDebtChangeGuest");
    public static string StoredValueDebtBalanceLabel => Table.Get("StoredValueDebtBalanceLabel");
    public static string StoredValueDebtLimitLabel => Table.Get("StoredValueDebtLimitLabel");
    public static string StoredValueDebtAmountLabel => Table.Get("StoredValueDebtAmountLabel");
    /// <summary>
    /// Both limit texts take balance, amount and limit in the same order under the same names.
    /// StoredValueDebtLimitExceeded and StoredValueDebtLimitExceededSelf differ only in key, so the
    /// caller picks the variant and passes identical arguments to either.
    /// </summary>
    public static string StoredValueDebtLimitExceeded(object balance, object amount, object limit) =>
        Table.Format("StoredValueDebtLimitExceeded", ("balance", balance), ("amount", amount), ("limit", limit));
    public static string StoredValueDebtLimitExceededSelf(object balance, object amount, object limit) =>
        Table.Format("StoredValueDebtLimitExceededSelf", ("balance", balance), ("amount", amount), ("limit", limit));
    public static string StoredValueDebtHint => Table.Get("StoredValueDebtHint");
    public static string StoredValueDebtConfirm => Table.Get("StoredValueDebtConfirm");
    public static string StoredValueDebtApplied => Table.Get("StoredValueDebtApplied");
    public static string StoredValueDebtError => Table.Get("StoredValueDebtError");
    public static string StoredValueDebtNothingDue => Table.Get("StoredValueDebtNothingDue");
    /// <summary>
    /// StoredValuePinApproveHintDebt passes a single "detail" value. Any combination of amounts or
    /// names is built by the caller before this call.
    /// </summary>
    public static string StoredValuePinApproveHintDebt(object detail) =>
        Table.Format("StoredValuePinApproveHintDebt", ("detail", detail));
    /// <summary>
    /// The debt repayment texts are all fixed. The too-much and amount-required messages carry no
    /// figures, so the allowed maximum is not part of them.
    /// </summary>
    public static string StoredValueDebtRepayAction => Table.Get("StoredValueDebtRepayAction");
    public static string StoredValueDebtRepayTitle => Table.Get("StoredValueDebtRepayTitle");
    public static string StoredValueDebtNoDebtors => Table.Get("StoredValueDebtNoDebtors");
    public static string StoredValueDebtRepayAmountLabel => Table.Get("StoredValueDebtRepayAmountLabel");
    public static string StoredValueDebtRepayAmountRequired => Table.Get("StoredValueDebtRepayAmountRequired");
    public static string StoredValueDebtRepayTooMuch => Table.Get("StoredValueDebtRepayTooMuch");
    public static string StoredValueDebtRepayConfirm => Table.Get("StoredValueDebtRepayConfirm");
    public static string StoredValueDebtRepayDone => Table.Get("StoredValueDebtRepayDone");
    public static string StoredValueDebtRepayReceiptLine => Table.Get("StoredValueDebtRepayReceiptLine");
    /// <summary>
    /// The gift-card sale texts are fixed keys. StoredValueGcSaleIssued and
    /// StoredValueGcSaleIssuedEmailed are separate, so the caller picks the one that matches
    /// whether an email was given.
    /// </summary>
    public static string StoredValueGcSellAction => Table.Get("StoredValueGcSellAction");
    public static string StoredValueGcSellTitle => Table.Get("StoredValueGcSellTitle");
    public static string StoredValueGcSaleAmountLabel => Table.Get("StoredValueGcSaleAmountLabel");
    public static string StoredValueGcSaleAmountRequired => Table.Get("StoredValueGcSaleAmountRequired");
    public static string StoredValueGcSaleEmailLabel => Table.Get("StoredValueGcSaleEmailLabel");
    public static string StoredValueGcSaleEmailHint => Table.Get("StoredValueGcSaleEmailHint");
    public static string StoredValueGcSaleLiabilityHint => Table.Get("StoredValueGcSaleLiabilityHint");
    public static string StoredValueGcSaleConfirm => Table.Get("StoredValueGcSaleConfirm");
    public static string StoredValueGcSaleIssued => Table.Get("StoredValueGcSaleIssued");
    public static string StoredValueGcSaleIssuedEmailed => Table.Get("StoredValueGcSaleIssuedEmailed");
    public static string StoredValueGcSaleError => Table.Get("StoredValueGcSaleError");
    public static string StoredValueGcSaleDone => Table.Get("StoredValueGcSaleDone");
    public static string StoredValueGcSaleReceiptLine => Table.Get("StoredValueGcSaleReceiptLine");
    /// <summary>
    /// The one-time code warning and the coupon code and amount labels are plain headings. The code
    /// and amount themselves are not passed through this class.
    /// </summary>
    public static string StoredValueGcCodeOnceWarning => Table.Get("StoredValueGcCodeOnceWarning");
    public static string StoredValueGcCouponCode => Table.Get("StoredValueGcCouponCode");
    public static string StoredValueGcCouponAmount => Table.Get("StoredValueGcCouponAmount");
    /// <summary>
    /// The corporate-account texts follow the same lookup, balance, amount and confirm pattern as
    /// the gift-card set. StoredValueCorpSpendableToday and StoredValueCorpAlreadyApplied are fixed
    /// keys with no values.
    /// </summary>
    public static string StoredValueCorpPayMethod => Table.Get("StoredValueCorpPayMethod");
    public static string StoredValueCorpCodePlaceholder => Table.Get("StoredValueCorpCodePlaceholder");
    public static string StoredValueCorpLookupBtn => Table.Get("StoredValueCorpLookupBtn");
    public static string StoredValueCorpEmployeeLabel => Table.Get("StoredValueCorpEmployeeLabel");
    public static string StoredValueCorpCompanyLabel => Table.Get("StoredValueCorpCompanyLabel");
    public static string StoredValueCorpBalanceLabel => Table.Get("StoredValueCorpBalanceLabel");
    public static string StoredValueCorpSpendableToday => Table.Get("StoredValueCorpSpendableToday");
    public static string StoredValueCorpAmountLabel => Table.Get("StoredValueCorpAmountLabel");
    public static string StoredValueCorpConfirm => Table.Get("StoredValueCorpConfirm");
    public static string StoredValueCorpTicketLabel => Table.Get("StoredValueCorpTicketLabel");
    public static string StoredValueCorpAlreadyApplied => Table.Get("StoredValueCorpAlreadyApplied");
}
