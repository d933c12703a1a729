/*
 * Provides the point-of-sale client's on-screen text as static members, each of which fetches its
 * text from Table using a string key that repeats the member's own name. Plain properties call
 * Table.Get with that key on every read, because an expression-bodied getter stores no value
 * between reads. Members that need run-time values are methods that take each value as object and
 * pass Table.Format the key together with a list of name and value pairs. No fields are declared
 * here, so members can be read at any time and in any order, and each result depends only on Table
 * and the arguments given.
 */
using Garvora.UI.Localization;

namespace DravaTra.App.Strings;

/// <summary>
/// Localized UI strings for the POS client's own code (taking screen,
/// payment, sync health, bill sheet).
/// </summary>
public static partial class PosAppStrings
{
    // --- Dining taking screen: line-status menu labels ---
    public static string PosTakingLineStatusNew => Table.Get("PosTakingLineStatusNew");
    /// <summary>
    /// Table.Get receives the string literal, not the property name, so renaming a property leaves
    /// its lookup unchanged, while editing the literal changes which entry is read; each status
    /// label here is a separate key with its own call.
    /// </summary>
    public static string PosTakingLineStatusPreparing => Table.Get("PosTakingLineStatusPreparing");
    public static string PosTakingLineStatusReady => Table.Get("PosTakingLineStatusReady");
    public static string PosTakingLineStatusServed => Table.Get("PosTakingLineStatusServed");
    public static string PosTakingLineStatusCancelled => Table.Get("PosTakingLineStatusCancelled");
    /// <summary>
    /// The delete action, its confirm title and its confirm text are three unrelated keys; nothing
    /// here links them, so a dialog that shows all three makes three separate Table.Get calls.
    /// </summary>
    public static string PosTakingDraftDeleteAction => Table.Get("PosTakingDraftDeleteAction");
    /// <summary>
    /// Split over two lines only for width; the getter behaves exactly like the one-line properties
    /// around it and still runs its lookup on every access.
    /// </summary>
    public static string PosTakingDraftDeleteConfirmTitle =>
        Table.Get("PosTakingDraftDeleteConfirmTitle");
    public static string PosTakingDraftDeleteConfirmText =>
        Table.Get("PosTakingDraftDeleteConfirmText");

    // --- Dining taking screen: remove + undo ---
    public static string PosTakingLineRemoved(object name) =>
        Table.Format("PosTakingLineRemoved", [("name", name)]);
    /// <summary>
    /// A plain key with no arguments; the removal message above it instead goes through
    /// Table.Format with the removed line's value under the pair name name, so only that message
    /// changes with the line.
    /// </summary>
    public static string PosTakingUndo => Table.Get("PosTakingUndo");

    // --- Dining taking screen: per-line + order notes ---
    public static string PosTakingLineNoteTitle => Table.Get("PosTakingLineNoteTitle");
    /// <summary>
    /// The note title, add, hint, apply and clear texts are independent keys, so the apply and
    /// clear actions need no shared state from this class to show their labels.
    /// </summary>
    public static string PosTakingLineNoteAdd => Table.Get("PosTakingLineNoteAdd");
    public static string PosTakingLineNoteHint => Table.Get("PosTakingLineNoteHint");
    public static string PosTakingLineNoteApply => Table.Get("PosTakingLineNoteApply");
    public static string PosTakingLineNoteClear => Table.Get("PosTakingLineNoteClear");
    public static string PosTakingOrderNotesLabel => Table.Get("PosTakingOrderNotesLabel");
    /// <summary>
    /// Each preset note is its own key, so adding a preset means adding a property with a new
    /// literal key; nothing here enumerates the presets, and any list of them is built by whoever
    /// reads these properties.
    /// </summary>
    public static string PosTakingNotePresetNoOnion => Table.Get("PosTakingNotePresetNoOnion");
    public static string PosTakingNotePresetNoGarlic => Table.Get("PosTakingNotePresetNoGarlic");
    public static string PosTakingNotePresetSpicier => Table.Get("PosTakingNotePresetSpicier");
    public static string PosTakingNotePresetNotSpicy => Table.Get("PosTakingNotePresetNotSpicy");
    public static string PosTakingNotePresetSauceAside =>
        Table.Get("PosTakingNotePresetSauceAside");
    public static string PosTakingNotePresetTakeaway => Table.Get("PosTakingNotePresetTakeaway");

    // --- Dining taking screen: guests + courses ---
    public static string PosTakingGuestsLabel(object n) =>
        Table.Format("PosTakingGuestsLabel", [("n", n)]);
    /// <summary>
    /// The fewer and more labels are fixed keys; the guest count itself appears only through the
    /// method just above, which sends the count under the pair name n.
    /// </summary>
    public static string PosTakingGuestsFewer => Table.Get("PosTakingGuestsFewer");
    public static string PosTakingGuestsMore => Table.Get("PosTakingGuestsMore");
    public static string PosTakingGuestAll => Table.Get("PosTakingGuestAll");
    /// <summary>
    /// The parameter is object, so an int, a string or null all compile; for example
    /// PosTakingGuestChip(3) becomes Table.Format("PosTakingGuestChip", [("n", 3)]), and how the 3
    /// is rendered is left to Table.Format.
    /// </summary>
    public static string PosTakingGuestChip(object n) =>
        Table.Format("PosTakingGuestChip", [("n", n)]);
    public static string PosTakingGuestNone => Table.Get("PosTakingGuestNone");
    /// <summary>
    /// Several methods reuse the pair name n, but each call builds its own list, so the n given to
    /// a course label never shares a value with the n of a guest label.
    /// </summary>
    public static string PosTakingCourseLabel(object n) =>
        Table.Format("PosTakingCourseLabel", [("n", n)]);
    /// <summary>
    /// A plain key with no course number, unlike the course label above it, so any text shown for a
    /// held course cannot include which course it is.
    /// </summary>
    public static string PosTakingCourseHeld => Table.Get("PosTakingCourseHeld");

    // --- Dining taking screen: dish info ---
    public static string PosTakingDishInfo => Table.Get("PosTakingDishInfo");
    public static string PosTakingDishAdd => Table.Get("PosTakingDishAdd");
    public static string PosTakingDishAllergens => Table.Get("PosTakingDishAllergens");
    public static string PosTakingDishNutrition => Table.Get("PosTakingDishNutrition");
    /// <summary>
    /// The nutrition and cooking-time methods differ only in their key and each sends a single
    /// value named n, so a screen showing kcal 420 and carbs 55 makes two separate Format calls,
    /// one per figure.
    /// </summary>
    public static string PosTakingDishKcal(object n) =>
        Table.Format("PosTakingDishKcal", [("n", n)]);
    public static string PosTakingDishProteins(object n) =>
        Table.Format("PosTakingDishProteins", [("n", n)]);
    public static string PosTakingDishFats(object n) =>
        Table.Format("PosTakingDishFats", [("n", n)]);
    public static string PosTakingDishCarbs(object n) =>
        Table.Format("PosTakingDishCarbs", [("n", n)]);
    public static string PosTakingDishCookingTime(object n) =>
        Table.Format("PosTakingDishCookingTime", [("n", n)]);
    public static string PosTakingDishSpecs => Table.Get("PosTakingDishSpecs");
    public static string PosTakingDishIncludes => Table.Get("PosTakingDishIncludes");

    // --- Dining taking screen: refusals (EGAIS / bill / marking) ---
    public static string PosTakingEgaisSaleRefused(object name) =>
        Table.Format("PosTakingEgaisSaleRefused", [("name", name)]);
    /// <summary>
    /// The refusal messages take the item or target as object; this one names its pair target while
    /// the three others use name, so each pair name belongs to its key and cannot be copied between
    /// methods without changing what is sent.
    /// </summary>
    public static string PosTakingBillMergedRefused(object target) =>
        Table.Format("PosTakingBillMergedRefused", [("target", target)]);
    /// <summary>
    /// The marking refusal and the other refusals do no checks of their own; whatever value the
    /// caller passes, empty or null included, goes straight into the pair.
    /// </summary>
    public static string PosTakingMarkingSaleRefused(object name) =>
        Table.Format("PosTakingMarkingSaleRefused", [("name", name)]);
    public static string PosTakingAlcoholRemoteRefused(object name) =>
        Table.Format("PosTakingAlcoholRemoteRefused", [("name", name)]);

    // --- Cash tender (change calculator) ---
    public static string CashTenderReceived => Table.Get("CashTenderReceived");
    public static string CashTenderReceivedHint => Table.Get("CashTenderReceivedHint");
    /// <summary>
    /// Exact, received and the hint are fixed keys, while change and shortfall amounts come only
    /// through the two methods below.
    /// </summary>
    public static string CashTenderExact => Table.Get("CashTenderExact");
    /// <summary>
    /// The amount is worked out by the caller and passed straight through under the name amount; no
    /// rounding or sign check happens here, so a zero or negative figure is formatted like any
    /// other.
    /// </summary>
    public static string CashTenderChange(object amount) =>
        Table.Format("CashTenderChange", [("amount", amount)]);
    public static string CashTenderNotEnough(object amount) =>
        Table.Format("CashTenderNotEnough", [("amount", amount)]);

    // --- Cash shift ---
    public static string CashShiftTips => Table.Get("CashShiftTips");
    public static string CashShiftAddOnTax => Table.Get("CashShiftAddOnTax");
    public static string CashShiftNetSales => Table.Get("CashShiftNetSales");
    public static string CashShiftServiceCharge => Table.Get("CashShiftServiceCharge");
    public static string CashShiftCompanionFees => Table.Get("CashShiftCompanionFees");
    public static string CashShiftSupplierPayout => Table.Get("CashShiftSupplierPayout");
    public static string CashShiftSupplier => Table.Get("CashShiftSupplier");
    public static string CashShiftSupplierDoc => Table.Get("CashShiftSupplierDoc");
    /// <summary>
    /// The cashier filter, period choices, no-match and reset texts are plain keys read on each
    /// access, so building a menu of the six period options from Recent through Month makes six
    /// Table.Get calls every time.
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
    /// <summary>
    /// The count goes in as object under n; a count of 0 still goes through Format, because no zero
    /// or empty case is handled here.
    /// </summary>
    public static string CashShiftHistoryCount(object n) =>
        Table.Format("CashShiftHistoryCount", [("n", n)]);
    public static string CashShiftCategory => Table.Get("CashShiftCategory");
    /// <summary>
    /// The required-field texts only supply wording; nothing in this class checks whether a
    /// category or comment was entered.
    /// </summary>
    public static string CashShiftCategoryRequired => Table.Get("CashShiftCategoryRequired");
    public static string CashShiftCommentRequired => Table.Get("CashShiftCommentRequired");
    /// <summary>
    /// The seven category labels, from BankDeposit through Other, are separate keys with no shared
    /// list, so a new category needs a new property here.
    /// </summary>
    public static string CashShiftCatBankDeposit => Table.Get("CashShiftCatBankDeposit");
    public static string CashShiftCatOwnerDraw => Table.Get("CashShiftCatOwnerDraw");
    public static string CashShiftCatOwnerContribution => Table.Get("CashShiftCatOwnerContribution");
    public static string CashShiftCatChange => Table.Get("CashShiftCatChange");
    public static string CashShiftCatGuestRefund => Table.Get("CashShiftCatGuestRefund");
    public static string CashShiftCatReceiptRefund => Table.Get("CashShiftCatReceiptRefund");
    public static string CashShiftCatOther => Table.Get("CashShiftCatOther");
    public static string CashShiftDepositDoc => Table.Get("CashShiftDepositDoc");
    public static string CashShiftSupplierHint => Table.Get("CashShiftSupplierHint");
    public static string CashShiftSupplierLinked => Table.Get("CashShiftSupplierLinked");
    public static string CashShiftSupplierUnlink => Table.Get("CashShiftSupplierUnlink");
    public static string CashShiftPrintSlip => Table.Get("CashShiftPrintSlip");
    /// <summary>
    /// Each outcome of posting a payable has its own key, five in all; choosing which one to show
    /// is left to the caller, and a new outcome needs a new property.
    /// </summary>
    public static string CashShiftPayablePosted => Table.Get("CashShiftPayablePosted");
    public static string CashShiftPayableNoRights => Table.Get("CashShiftPayableNoRights");
    public static string CashShiftPayableNotSupplier => Table.Get("CashShiftPayableNotSupplier");
    public static string CashShiftPayableOffline => Table.Get("CashShiftPayableOffline");
    public static string CashShiftPayableFailed => Table.Get("CashShiftPayableFailed");
    /// <summary>
    /// Sends two pairs, location then cashier; both parameters are object, so swapping the
    /// arguments at a call site compiles without warning, and only the rendered text shows the
    /// mix-up.
    /// </summary>
    public static string CashShiftPayableNote(object location, object cashier) =>
        Table.Format("CashShiftPayableNote", [("location", location), ("cashier", cashier)]);
    /// <summary>
    /// The slip title, field labels and the two signature lines are independent keys, so a slip
    /// layout reads each one separately.
    /// </summary>
    public static string CashShiftSlipTitle => Table.Get("CashShiftSlipTitle");
    public static string CashShiftSlipType => Table.Get("CashShiftSlipType");
    public static string CashShiftSlipCounterparty => Table.Get("CashShiftSlipCounterparty");
    public static string CashShiftSlipDocNumber => Table.Get("CashShiftSlipDocNumber");
    public static string CashShiftSlipComment => Table.Get("CashShiftSlipComment");
    public static string CashShiftSlipSignGave => Table.Get("CashShiftSlipSignGave");
    public static string CashShiftSlipSignGot => Table.Get("CashShiftSlipSignGot");
    public static string CashShiftPrintReport => Table.Get("CashShiftPrintReport");
    public static string CashShiftPrintedOk => Table.Get("CashShiftPrintedOk");
    public static string CashShiftPrintQueued => Table.Get("CashShiftPrintQueued");

    // --- Gift card tender ---
    public static string StoredValueGcPayMethod => Table.Get("StoredValueGcPayMethod");
    /// <summary>
    /// The gift card lookup and entry labels are fixed keys; card code, balance and expiry values
    /// never pass through this class, which only supplies the captions beside them.
    /// </summary>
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
    /// Six error keys, one per case from NotFound through Generic; mapping a lookup failure to one
    /// of them is done outside this class.
    /// </summary>
    public static string StoredValueGcErrNotFound => Table.Get("StoredValueGcErrNotFound");
    public static string StoredValueGcErrDisabled => Table.Get("StoredValueGcErrDisabled");
    public static string StoredValueGcErrExpired => Table.Get("StoredValueGcErrExpired");
    public static string StoredValueGcErrEmpty => Table.Get("StoredValueGcErrEmpty");
    public static string StoredValueGcErrCurrency => Table.Get("StoredValueGcErrCurrency");
    public static string StoredValueGcErrGeneric => Table.Get("StoredValueGcErrGeneric");

    // --- Customer debt (store credit) tender ---
    public static string StoredValueDebtPayMethod => Table.Get("StoredValueDebtPayMethod");
    /// <summary>
    /// The debt tender keys cover guest search, guest creation and limit display as separate
    /// entries; none takes arguments except the two limit messages below.
    /// </summary>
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
    /// Sends three pairs named balance, amount and limit, in that order; all three are object, so
    /// passing them in the wrong order still compiles, as would passing 500, 200 and 600 where 600,
    /// 200 and 500 were meant.
    /// </summary>
    public static string StoredValueDebtLimitExceeded(object balance, object amount, object limit) =>
        Table.Format("StoredValueDebtLimitExceeded", [("balance", balance), ("amount", amount), ("limit", limit)]);
    /// <summary>
    /// Takes the same three pairs as the message above and differs only in its key, so a caller
    /// chooses between the two texts by calling one method or the other.
    /// </summary>
    public static string StoredValueDebtLimitExceededSelf(object balance, object amount, object limit) =>
        Table.Format("StoredValueDebtLimitExceededSelf", [("balance", balance), ("amount", amount), ("limit", limit)]);
    public static string StoredValueDebtHint => Table.Get("StoredValueDebtHint");
    public static string StoredValueDebtConfirm => Table.Get("StoredValueDebtConfirm");
    public static string StoredValueDebtApplied => Table.Get("StoredValueDebtApplied");
    public static string StoredValueDebtError => Table.Get("StoredValueDebtError");
    public static string StoredValueDebtNothingDue => Table.Get("StoredValueDebtNothingDue");

    // --- Stored value cashier approval (PIN gate) ---
    public static string StoredValuePinApproveHintDebt(object detail) =>
        Table.Format("StoredValuePinApproveHintDebt", [("detail", detail)]);

    // --- Shift debt repayment (cashier action row) ---
    public static string StoredValueDebtRepayAction => Table.Get("StoredValueDebtRepayAction");
    /// <summary>
    /// The repayment keys are plain text; the amount checks behind the amount-required and too-much
    /// texts are not made here.
    /// </summary>
    public static string StoredValueDebtRepayTitle => Table.Get("StoredValueDebtRepayTitle");
    public static string StoredValueDebtNoDebtors => Table.Get("StoredValueDebtNoDebtors");
    public static string StoredValueDebtRepayAmountLabel => Table.Get("StoredValueDebtRepayAmountLabel");
    public static string StoredValueDebtRepayAmountRequired => Table.Get("StoredValueDebtRepayAmountRequired");
    public static string StoredValueDebtRepayTooMuch => Table.Get("StoredValueDebtRepayTooMuch");
    public static string StoredValueDebtRepayConfirm => Table.Get("StoredValueDebtRepayConfirm");
    public static string StoredValueDebtRepayDone => Table.Get("StoredValueDebtRepayDone");
    public static string StoredValueDebtRepayReceiptLine => Table.Get("StoredValueDebtRepayReceiptLine");

    // --- Gift card sale (cashier action row) ---
    public static string StoredValueGcSellAction => Table.Get("StoredValueGcSellAction");
    public static string StoredValueGcSellTitle => Table.Get("StoredValueGcSellTitle");
    /// <summary>
    /// The sale labels, hints and result texts for issuing a gift card are fixed keys, with
    /// separate texts for an issued card with or without email, chosen by the caller.
    /// </summary>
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
    /// A fixed key with no arguments; the card code is not part of it, so any code shown beside
    /// this warning reaches the screen by another path.
    /// </summary>
    public static string StoredValueGcCodeOnceWarning => Table.Get("StoredValueGcCodeOnceWarning");
    public static string StoredValueGcCouponCode => Table.Get("StoredValueGcCouponCode");
    public static string StoredValueGcCouponAmount => Table.Get("StoredValueGcCouponAmount");

    // --- Corporate prepaid — corporate code tender ---
    public static string StoredValueCorpPayMethod => Table.Get("StoredValueCorpPayMethod");
    public static string StoredValueCorpCodePlaceholder => Table.Get("StoredValueCorpCodePlaceholder");
    public static string StoredValueCorpLookupBtn => Table.Get("StoredValueCorpLookupBtn");
    public static string StoredValueCorpEmployeeLabel => Table.Get("StoredValueCorpEmployeeLabel");
    public static string StoredValueCorpCompanyLabel => Table.Get("StoredValueCorpCompanyLabel");
    public static string StoredValueCorpBalanceLabel => Table.Get("StoredValueCorpBalanceLabel");
    /// <summary>
    /// The corporate labels, including the spendable-today caption, carry no figures; balances and
    /// allowances are shown next to these captions rather than inside them.
    /// </summary>
    public static string StoredValueCorpSpendableToday => Table.Get("StoredValueCorpSpendableToday");
    public static string StoredValueCorpAmountLabel => Table.Get("StoredValueCorpAmountLabel");
    public static string StoredValueCorpConfirm => Table.Get("StoredValueCorpConfirm");
    public static string StoredValueCorpTicketLabel => Table.Get("StoredValueCorpTicketLabel");
    public static string StoredValueCorpAlreadyApplied => Table.Get("StoredValueCorpAlreadyApplied");
    public static string StoredValueCorpNothingDue => Table.Get("StoredValueCorpNothingDue");
    /// <summary>
    /// Six corporate error keys, NotFound through Generic, each read separately, so distinguishing
    /// an allowance overrun from a credit-limit overrun depends on which property the caller reads.
    /// </summary>
    public static string StoredValueCorpErrNotFound => Table.Get("StoredValueCorpErrNotFound");
    public static string StoredValueCorpErrInactive => Table.Get("StoredValueCorpErrInactive");
    public static string StoredValueCorpErrInsufficient => Table.Get("StoredValueCorpErrInsufficient");
    public static string StoredValueCorpErrOverAllowance => Table.Get("StoredValueCorpErrOverAllowance");
    public static string StoredValueCorpErrOverCreditLimit => Table.Get("StoredValueCorpErrOverCreditLimit");
    public static string StoredValueCorpErrGeneric => Table.Get("StoredValueCorpErrGeneric");

    // --- Stored value cashier gate ---
    public static string StoredValueShiftRequired => Table.Get("StoredValueShiftRequired");

    // --- Order context ---
    public static string StoredValueOrderLoading => Table.Get("StoredValueOrderLoading");

    // --- Sync health dialog ---
    public static string SyncPaymentUncertain => Table.Get("SyncPaymentUncertain");
    /// <summary>
    /// Fixed keys for the payment-uncertain and journal-write-failed states; the count of payments
    /// being checked appears only through the method below.
    /// </summary>
    public static string SyncJournalWriteFailed => Table.Get("SyncJournalWriteFailed");
    /// <summary>
    /// The count goes in under n as object; no plural handling is done here, so any singular or
    /// plural wording depends on Table.Format and the stored text.
    /// </summary>
    public static string SyncCheckingPayment(object n) =>
        Table.Format("SyncCheckingPayment", [("n", n)]);

    // --- Sync health dialog (POS) ---
    public static string SyncFailed(object n) =>
        Table.Format("SyncFailed", [("n", n)]);
    public static string SyncAcknowledge => Table.Get("SyncAcknowledge");
    public static string SyncDiscard => Table.Get("SyncDiscard");
    /// <summary>
    /// The order value is passed as object under the name order; whatever the caller uses to
    /// identify the order is sent as is.
    /// </summary>
    public static string SyncDiscardConfirm(object order) =>
        Table.Format("SyncDiscardConfirm", [("order", order)]);
    public static string SyncKeep => Table.Get("SyncKeep");
    public static string SyncEditPending => Table.Get("SyncEditPending");
    /// <summary>
    /// A DateTime passed here is boxed to object, and how it is turned into text is decided by
    /// Table.Format, not by this method.
    /// </summary>
    public static string SyncCopyFrom(object time) =>
        Table.Format("SyncCopyFrom", [("time", time)]);
    public static string SyncLoadFailed => Table.Get("SyncLoadFailed");
    public static string SyncShiftPendingSync => Table.Get("SyncShiftPendingSync");
    public static string SyncShiftCloseOffline => Table.Get("SyncShiftCloseOffline");
    public static string SyncShiftClosedPendingZ => Table.Get("SyncShiftClosedPendingZ");
    /// <summary>
    /// Sends two pairs, n and time; the queue size and the time are independent values, so either
    /// may be given without any check against the other.
    /// </summary>
    public static string SyncHealthQueue(object n, object time) =>
        Table.Format("SyncHealthQueue", [("n", n), ("time", time)]);
    public static string SyncHealthMoney(object money) =>
        Table.Format("SyncHealthMoney", [("money", money)]);
    /// <summary>
    /// The unknown-money variant takes a count n instead of the money value, so a caller with no
    /// figure still supplies a number, and the two keys are not interchangeable.
    /// </summary>
    public static string SyncHealthMoneyUnknown(object n) =>
        Table.Format("SyncHealthMoneyUnknown", [("n", n)]);
    public static string SyncHealthUncertain(object n) =>
        Table.Format("SyncHealthUncertain", [("n", n)]);
    public static string SyncHealthBridge(object n) =>
        Table.Format("SyncHealthBridge", [("n", n)]);
    /// <summary>
    /// Sends two pairs, exp and until; this method checks neither, so an until earlier than exp is
    /// formatted without complaint.
    /// </summary>
    public static string SyncHealthWindow(object exp, object until) =>
        Table.Format("SyncHealthWindow", [("exp", exp), ("until", until)]);
    public static string SyncHealthWindowUnknown => Table.Get("SyncHealthWindowUnknown");
    /// <summary>
    /// The closed and renew messages each take a date under the name date, while the window-unknown
    /// text above takes nothing, so a caller with no date uses that fixed key instead.
    /// </summary>
    public static string SyncHealthWindowClosed(object date) =>
        Table.Format("SyncHealthWindowClosed", [("date", date)]);
    public static string SyncHealthRenew(object date) =>
        Table.Format("SyncHealthRenew", [("date", date)]);
    public static string SyncHealthStorageLow => Table.Get("SyncHealthStorageLow");
    public static string SyncHealthIncomplete => Table.Get("SyncHealthIncomplete");
    /// <summary>
    /// The last-cloud time is sent under time; when the caller has no time it reads the fixed
    /// unknown key below instead, since this method has no empty case.
    /// </summary>
    public static string SyncHealthLastCloud(object time) =>
        Table.Format("SyncHealthLastCloud", [("time", time)]);
    public static string SyncHealthLastCloudUnknown => Table.Get("SyncHealthLastCloudUnknown");

    // --- Refund return dialog ---
    public static string RefundRestockLabel => Table.Get("RefundRestockLabel");
    /// <summary>
    /// The restock label and hint are plain keys with no arguments.
    /// </summary>
    public static string RefundRestockHint => Table.Get("RefundRestockHint");

    // --- Dining taking screen (bill / transfer / precheck) ---
    public static string BillBillAction => Table.Get("BillBillAction");
    public static string BillTransferAction => Table.Get("BillTransferAction");
    /// <summary>
    /// The print time is passed as object under time, with formatting left to Table.Format.
    /// </summary>
    public static string BillPrecheckPrintedAt(object time) =>
        Table.Format("BillPrecheckPrintedAt", [("time", time)]);

    // --- Bill / payment preview sheet ---
    public static string BillBillTitle => Table.Get("BillBillTitle");
    public static string BillOrderLabel => Table.Get("BillOrderLabel");
    public static string BillTableLabel => Table.Get("BillTableLabel");
    public static string BillWaiterLabel => Table.Get("BillWaiterLabel");
    public static string BillSubtotal => Table.Get("BillSubtotal");
    public static string BillDiscount => Table.Get("BillDiscount");
    public static string BillServiceFee => Table.Get("BillServiceFee");
    public static string BillDeliveryFee => Table.Get("BillDeliveryFee");
    public static string BillPackagingFee => Table.Get("BillPackagingFee");
    public static string BillTip => Table.Get("BillTip");
    public static string BillTotal => Table.Get("BillTotal");
    public static string BillPaid => Table.Get("BillPaid");
    public static string BillRemaining => Table.Get("BillRemaining");
    /// <summary>
    /// For example BillPaidProgress(300, 1000) sends paid 300 and total 1000; nothing here checks
    /// that paid is at most total, so 1200 of 1000 is passed on unchanged.
    /// </summary>
    public static string BillPaidProgress(object paid, object total) =>
        Table.Format("BillPaidProgress", [("paid", paid), ("total", total)]);
    /// <summary>
    /// The fully-paid, empty, loading, load-failed and close texts are fixed keys; which one the
    /// sheet shows is decided by the caller from the bill state.
    /// </summary>
    public static string BillFullyPaid => Table.Get("BillFullyPaid");
    public static string BillEmptyBill => Table.Get("BillEmptyBill");
    public static string BillLoading => Table.Get("BillLoading");
    public static string BillLoadFailed => Table.Get("BillLoadFailed");
    public static string BillClose => Table.Get("BillClose");
}
