/*
 * Maps each user-facing text of the point-of-sale screens to a lookup in a shared string table,
 * with one static member per key, so callers read a property or call a method instead of handling
 * key strings. Plain texts go through Get, which forwards the key to Table.Get. Texts with
 * substituted values go through Fmt, which hands the key and named values to Table.Format. Nothing
 * is cached here, so every read repeats the lookup, and each member passes a key string equal to
 * its own name.
 */
using Garvora.UI.Localization;

namespace DravaTra.App.Strings;

/// <summary>
/// Строки UI кассы: подсказки, гостевой счёт, смены, чеки, привязка штрихкодов,
/// списания, предзаказы, лояльность и автономный режим. Фразы с подстановками
/// используют ключи с плейсхолдерами <c>{name}</c>, а не склейку кусков.
/// </summary>
public static partial class PosAppStrings
{
    /// <summary>
    /// This is the single path for texts without placeholders, and every parameterless property
    /// below calls it. Any change to how plain keys are resolved therefore belongs here or in
    /// Table.Get, not in the individual members. The key is passed through unchanged.
    /// </summary>
    static string Get(string key) => Table.Get(key);

    /// <summary>
    /// Takes the key plus (Name, Value) pairs and forwards both to Table.Format, and the names are
    /// meant to match the {name} placeholders in the key's text. Because of params, callers write
    /// one tuple per placeholder: ServiceGuestPayTitle(3, 450) passes ("n", 3) and ("amount", 450).
    /// Values are typed object?, so how a number or date becomes text is left to Table.Format.
    /// </summary>
    static string Fmt(string key, params (string Name, object? Value)[] args) =>
        Table.Format(key, args);

    // === Чаевые кассира =====================================================
    public static string ServiceTipsInvalid => Get("ServiceTipsInvalid");
    /// <summary>
    /// Properties are expression-bodied, so the text is fetched anew on each read rather than
    /// stored in a field. A caller that keeps the returned string keeps only that copy, and the
    /// next read looks the key up again.
    /// </summary>
    public static string ServiceTipsError => Get("ServiceTipsError");
    public static string ServiceTipsLocked => Get("ServiceTipsLocked");
    public static string ServiceTipsLoading => Get("ServiceTipsLoading");
    /// <summary>
    /// The argument fills the "name" placeholder, and the tuple name is what links this call to the
    /// stored text. Renaming the C# parameter changes nothing, but the "name" literal must keep
    /// matching the placeholder in the text.
    /// </summary>
    public static string ServiceTipsNoShift(object name) => Fmt("ServiceTipsNoShift", ("name", name));
    public static string ServiceTipsNoCashier => Get("ServiceTipsNoCashier");
    public static string ServiceTipsForbidden => Get("ServiceTipsForbidden");

    // === Гостевой счёт ======================================================
    public static string ServiceGuestBill => Get("ServiceGuestBill");
    /// <summary>
    /// The argument is typed object, so a caller can pass a count or an already formatted string. A
    /// call with 2 sends ("n", 2) together with the key ServiceGuestBillBanner.
    /// </summary>
    public static string ServiceGuestBillBanner(object n) => Fmt("ServiceGuestBillBanner", ("n", n));
    public static string ServiceGuestBillEmpty => Get("ServiceGuestBillEmpty");
    public static string ServiceGuestBillAll => Get("ServiceGuestBillAll");
    public static string ServiceGuestBillHint => Get("ServiceGuestBillHint");
    public static string ServiceGuestPrecheck => Get("ServiceGuestPrecheck");
    public static string ServiceGuestPay => Get("ServiceGuestPay");
    public static string ServiceGuestPaperLabel(object n) => Fmt("ServiceGuestPaperLabel", ("n", n));
    /// <summary>
    /// Two placeholders are filled in one call, and their order in the argument list need not
    /// follow their order in the text because each value travels with its name. With n = 4 and
    /// amount = "1 200" the pairs are ("n", 4) and ("amount", "1 200").
    /// </summary>
    public static string ServiceGuestPayTitle(object n, object amount) => Fmt("ServiceGuestPayTitle", ("n", n), ("amount", amount));
    public static string ServiceGuestPayHint => Get("ServiceGuestPayHint");
    /// <summary>
    /// Takes the same two names as ServiceGuestPayTitle, so both texts can be filled from the same
    /// pair of values.
    /// </summary>
    public static string ServiceGuestPayDone(object n, object amount) => Fmt("ServiceGuestPayDone", ("n", n), ("amount", amount));
    public static string ServiceGuestPayWhole => Get("ServiceGuestPayWhole");
    public static string ServiceGuestPayUnsent => Get("ServiceGuestPayUnsent");
    public static string ServiceGuestPayBlocked => Get("ServiceGuestPayBlocked");
    public static string ServiceGuestPayNothing => Get("ServiceGuestPayNothing");
    public static string ServiceGuestPayNoShift => Get("ServiceGuestPayNoShift");
    /// <summary>
    /// The PayUnsent, PayBlocked, PayNothing, PayNoShift and PayFailed keys are distinct, so each
    /// outcome of a guest payment can show its own text.
    /// </summary>
    public static string ServiceGuestPayFailed => Get("ServiceGuestPayFailed");
    public static string ServiceKktCopy => Get("ServiceKktCopy");
    public static string ServiceKktCopyDone => Get("ServiceKktCopyDone");
    public static string ServiceKktCopyFallback => Get("ServiceKktCopyFallback");
    /// <summary>
    /// Whatever reason object is given is passed unchanged as the "reason" value, and this class
    /// adds no text of its own around it.
    /// </summary>
    public static string ServiceKktCopyFailed(object reason) => Fmt("ServiceKktCopyFailed", ("reason", reason));

    // === Передача смены =====================================================
    public static string ServiceShiftChangeBtn => Get("ServiceShiftChangeBtn");
    /// <summary>
    /// This group mixes labels, progress texts and outcome messages. Only ServiceShiftChangeFor and
    /// the two NoShifts members take a value.
    /// </summary>
    public static string ServiceShiftChangeTitle => Get("ServiceShiftChangeTitle");
    public static string ServiceShiftChangeHint => Get("ServiceShiftChangeHint");
    public static string ServiceShiftChangeLoading => Get("ServiceShiftChangeLoading");
    /// <summary>
    /// The "name" value goes where the stored text places {name}. Because the whole sentence comes
    /// from one key, a translation can move the name without code changes.
    /// </summary>
    public static string ServiceShiftChangeFor(object name) => Fmt("ServiceShiftChangeFor", ("name", name));
    public static string ServiceShiftChangeStart => Get("ServiceShiftChangeStart");
    public static string ServiceShiftChangeEnd => Get("ServiceShiftChangeEnd");
    public static string ServiceShiftChangeReason => Get("ServiceShiftChangeReason");
    public static string ServiceShiftChangeSend => Get("ServiceShiftChangeSend");
    public static string ServiceShiftChangeSent => Get("ServiceShiftChangeSent");
    /// <summary>
    /// Duplicate, Same, Started, NotYours, NotFound, InvalidTime, Forbidden and Error are separate
    /// keys, so each result can show its own text, and the caller picks the member that fits the
    /// result it received.
    /// </summary>
    public static string ServiceShiftChangeDuplicate => Get("ServiceShiftChangeDuplicate");
    public static string ServiceShiftChangeSame => Get("ServiceShiftChangeSame");
    public static string ServiceShiftChangeStarted => Get("ServiceShiftChangeStarted");
    public static string ServiceShiftChangeNotYours => Get("ServiceShiftChangeNotYours");
    public static string ServiceShiftChangeNotFound => Get("ServiceShiftChangeNotFound");
    public static string ServiceShiftChangeInvalidTime => Get("ServiceShiftChangeInvalidTime");
    public static string ServiceShiftChangeForbidden => Get("ServiceShiftChangeForbidden");
    public static string ServiceShiftChangeError => Get("ServiceShiftChangeError");
    public static string ServiceShiftChangeLoadError => Get("ServiceShiftChangeLoadError");
    /// <summary>
    /// NoShifts and NoShiftsOther both use the "name" placeholder but read different keys, so the
    /// two texts can be worded independently.
    /// </summary>
    public static string ServiceShiftChangeNoShifts(object name) => Fmt("ServiceShiftChangeNoShifts", ("name", name));
    public static string ServiceShiftChangeNoShiftsOther(object name) => Fmt("ServiceShiftChangeNoShiftsOther", ("name", name));

    // === Чеки ===============================================================
    public static string ServiceReceiptsSearch => Get("ServiceReceiptsSearch");
    /// <summary>
    /// Each period label from All to Custom has its own key, and From and To below are further
    /// plain labels.
    /// </summary>
    public static string ServiceReceiptsPeriodAll => Get("ServiceReceiptsPeriodAll");
    public static string ServiceReceiptsPeriodToday => Get("ServiceReceiptsPeriodToday");
    public static string ServiceReceiptsPeriodYesterday => Get("ServiceReceiptsPeriodYesterday");
    public static string ServiceReceiptsPeriodWeek => Get("ServiceReceiptsPeriodWeek");
    public static string ServiceReceiptsPeriodMonth => Get("ServiceReceiptsPeriodMonth");
    public static string ServiceReceiptsPeriodCustom => Get("ServiceReceiptsPeriodCustom");
    public static string ServiceReceiptsFrom => Get("ServiceReceiptsFrom");
    public static string ServiceReceiptsTo => Get("ServiceReceiptsTo");
    public static string ServiceReceiptsMore => Get("ServiceReceiptsMore");
    /// <summary>
    /// Fills "n" in the text of ServiceReceiptsMoreCount, while ServiceReceiptsMore above is the
    /// variant with no number.
    /// </summary>
    public static string ServiceReceiptsMoreCount(object n) => Fmt("ServiceReceiptsMoreCount", ("n", n));
    public static string ServiceReceiptsPayment => Get("ServiceReceiptsPayment");
    public static string ServiceReceiptsAnyPayment => Get("ServiceReceiptsAnyPayment");
    public static string ServiceReceiptsPayCash => Get("ServiceReceiptsPayCash");
    public static string ServiceReceiptsPayCard => Get("ServiceReceiptsPayCard");
    public static string ServiceReceiptsPayOther => Get("ServiceReceiptsPayOther");
    public static string ServiceReceiptsPayGiftcard => Get("ServiceReceiptsPayGiftcard");
    public static string ServiceReceiptsPayDebt => Get("ServiceReceiptsPayDebt");
    public static string ServiceReceiptsTable => Get("ServiceReceiptsTable");
    public static string ServiceReceiptsTablePlaceholder => Get("ServiceReceiptsTablePlaceholder");
    public static string ServiceReceiptsItem => Get("ServiceReceiptsItem");
    public static string ServiceReceiptsItemPlaceholder => Get("ServiceReceiptsItemPlaceholder");
    public static string ServiceReceiptsLast4 => Get("ServiceReceiptsLast4");
    public static string ServiceReceiptsLast4Hint => Get("ServiceReceiptsLast4Hint");
    public static string ServiceReceiptsDiscount => Get("ServiceReceiptsDiscount");
    /// <summary>
    /// This is a two-value text: with 20 receipts shown out of 57 the call sends ("shown", 20) and
    /// ("total", 57), and the stored text supplies the wording around them.
    /// </summary>
    public static string ServiceReceiptsShownOf(object shown, object total) => Fmt("ServiceReceiptsShownOf", ("shown", shown), ("total", total));
    public static string ServiceReceiptsNoMatches => Get("ServiceReceiptsNoMatches");
    public static string ServiceReceiptsReset => Get("ServiceReceiptsReset");

    // === Привязка штрихкода к товару ========================================
    public static string BarcodeBindTitle => Get("BarcodeBindTitle");
    /// <summary>
    /// The code is passed as-is under "code", and no formatting is applied to it in this class.
    /// </summary>
    public static string BarcodeBindNotFound(object code) => Fmt("BarcodeBindNotFound", ("code", code));
    public static string BarcodeBindHint => Get("BarcodeBindHint");
    public static string BarcodeBindSearchPlaceholder => Get("BarcodeBindSearchPlaceholder");
    public static string BarcodeBindNoMatches => Get("BarcodeBindNoMatches");
    public static string BarcodeBindCodeChip(object code) => Fmt("BarcodeBindCodeChip", ("code", code));
    /// <summary>
    /// Confirm and Done both take "code" and "name", so one pair of values from the binding flow
    /// fills both texts.
    /// </summary>
    public static string BarcodeBindConfirm(object code, object name) => Fmt("BarcodeBindConfirm", ("code", code), ("name", name));
    public static string BarcodeBindBind => Get("BarcodeBindBind");
    public static string BarcodeBindBack => Get("BarcodeBindBack");
    public static string BarcodeBindDone(object code, object name) => Fmt("BarcodeBindDone", ("code", code), ("name", name));
    public static string BarcodeBindAddToTicket => Get("BarcodeBindAddToTicket");
    public static string BarcodeBindUndo => Get("BarcodeBindUndo");
    public static string BarcodeBindUndone => Get("BarcodeBindUndone");
    public static string BarcodeBindClose => Get("BarcodeBindClose");
    public static string BarcodeBindVariants => Get("BarcodeBindVariants");
    /// <summary>
    /// Takes only "name", the one value this text needs.
    /// </summary>
    public static string BarcodeBindTaken(object name) => Fmt("BarcodeBindTaken", ("name", name));
    public static string BarcodeBindNotBindable => Get("BarcodeBindNotBindable");
    public static string BarcodeBindItemNotFound => Get("BarcodeBindItemNotFound");
    /// <summary>
    /// NoRight and PinNoRight are different keys and take no values, so the two cases can be worded
    /// separately.
    /// </summary>
    public static string BarcodeBindNoRight => Get("BarcodeBindNoRight");
    public static string BarcodeBindFailed => Get("BarcodeBindFailed");
    public static string BarcodeBindPinHint => Get("BarcodeBindPinHint");
    public static string BarcodeBindPinNoRight => Get("BarcodeBindPinNoRight");

    // === Списание ===========================================================
    public static string WriteoffCommand => Get("WriteoffCommand");
    /// <summary>
    /// The Blocked texts and the reason labels are plain keys. WriteoffDone and
    /// WriteoffApprovalDetail are the only members of this group that take values.
    /// </summary>
    public static string WriteoffBlockedOrder => Get("WriteoffBlockedOrder");
    public static string WriteoffBlockedEmpty => Get("WriteoffBlockedEmpty");
    public static string WriteoffTitle => Get("WriteoffTitle");
    public static string WriteoffIntro => Get("WriteoffIntro");
    public static string WriteoffLinesTitle => Get("WriteoffLinesTitle");
    public static string WriteoffReasonLabel => Get("WriteoffReasonLabel");
    /// <summary>
    /// Each reason from Spoilage to Other has its own key, so a list of reasons can be built by
    /// reading these seven properties in turn.
    /// </summary>
    public static string WriteoffReasonSpoilage => Get("WriteoffReasonSpoilage");
    public static string WriteoffReasonWaste => Get("WriteoffReasonWaste");
    public static string WriteoffReasonBreakage => Get("WriteoffReasonBreakage");
    public static string WriteoffReasonStaffMeal => Get("WriteoffReasonStaffMeal");
    public static string WriteoffReasonTasting => Get("WriteoffReasonTasting");
    public static string WriteoffReasonShortage => Get("WriteoffReasonShortage");
    public static string WriteoffReasonOther => Get("WriteoffReasonOther");
    public static string WriteoffNoteLabel => Get("WriteoffNoteLabel");
    public static string WriteoffNotePlaceholder => Get("WriteoffNotePlaceholder");
    public static string WriteoffPrintBlank => Get("WriteoffPrintBlank");
    public static string WriteoffNeedsApproval => Get("WriteoffNeedsApproval");
    public static string WriteoffConfirm => Get("WriteoffConfirm");
    public static string WriteoffCancel => Get("WriteoffCancel");
    /// <summary>
    /// With n = 5 the call sends ("n", 5) together with the key WriteoffDone.
    /// </summary>
    public static string WriteoffDone(object n) => Fmt("WriteoffDone", ("n", n));
    public static string WriteoffSaveError => Get("WriteoffSaveError");
    public static string WriteoffNoRight => Get("WriteoffNoRight");
    public static string WriteoffOffline => Get("WriteoffOffline");
    /// <summary>
    /// The Blank keys from Title to NotFiscal are separate labels, and each is fetched on its own
    /// read like every other property here.
    /// </summary>
    public static string WriteoffBlankTitle => Get("WriteoffBlankTitle");
    public static string WriteoffBlankReason => Get("WriteoffBlankReason");
    public static string WriteoffBlankEmployee => Get("WriteoffBlankEmployee");
    public static string WriteoffBlankApprovedBy => Get("WriteoffBlankApprovedBy");
    public static string WriteoffBlankNote => Get("WriteoffBlankNote");
    public static string WriteoffBlankNotFiscal => Get("WriteoffBlankNotFiscal");
    /// <summary>
    /// Fills "name" for the approval detail text.
    /// </summary>
    public static string WriteoffApprovalDetail(object name) => Fmt("WriteoffApprovalDetail", ("name", name));

    // === Предзаказ ==========================================================
    public static string PreorderRsvButton => Get("PreorderRsvButton");
    /// <summary>
    /// PreorderBanner and PreorderBannerNoTime read different keys, and the second needs no time
    /// value at all.
    /// </summary>
    public static string PreorderBanner(object name, object time) => Fmt("PreorderBanner", ("name", name), ("time", time));
    public static string PreorderBannerNoTime(object name) => Fmt("PreorderBannerNoTime", ("name", name));
    public static string PreorderRelease => Get("PreorderRelease");
    public static string PreorderSave => Get("PreorderSave");
    public static string PreorderSaved => Get("PreorderSaved");
    /// <summary>
    /// PreorderReleased takes a number under "n", while PreorderReleasedOnArrival takes "name".
    /// They are different keys despite the shared prefix.
    /// </summary>
    public static string PreorderReleased(object n) => Fmt("PreorderReleased", ("n", n));
    public static string PreorderReleasedOnArrival(object name) => Fmt("PreorderReleasedOnArrival", ("name", name));
    public static string PreorderNothingToRelease => Get("PreorderNothingToRelease");
    public static string PreorderReleaseFailed => Get("PreorderReleaseFailed");
    public static string PreorderAlreadyPaid => Get("PreorderAlreadyPaid");
    public static string PreorderOpenFailed => Get("PreorderOpenFailed");

    // === Начисление по программе лояльности =================================
    public static string LoyaltyClaimButton => Get("LoyaltyClaimButton");
    public static string LoyaltyClaimTitle => Get("LoyaltyClaimTitle");
    /// <summary>
    /// "n" is the only placeholder, so a call with 12 sends the pair ("n", 12).
    /// </summary>
    public static string LoyaltyClaimReceiptLine(object n) => Fmt("LoyaltyClaimReceiptLine", ("n", n));
    public static string LoyaltyClaimPhoneLabel => Get("LoyaltyClaimPhoneLabel");
    public static string LoyaltyClaimPhoneFormat => Get("LoyaltyClaimPhoneFormat");
    public static string LoyaltyClaimHint => Get("LoyaltyClaimHint");
    public static string LoyaltyClaimSubmit => Get("LoyaltyClaimSubmit");
    public static string LoyaltyClaimCancel => Get("LoyaltyClaimCancel");
    public static string LoyaltyClaimClose => Get("LoyaltyClaimClose");
    public static string LoyaltyClaimDoneTitle => Get("LoyaltyClaimDoneTitle");
    /// <summary>
    /// Earned takes a generic "what" value. EarnedStamps and EarnedPoints each have their own key
    /// and placeholder name, "stamps" and "points".
    /// </summary>
    public static string LoyaltyClaimEarned(object what) => Fmt("LoyaltyClaimEarned", ("what", what));
    public static string LoyaltyClaimEarnedStamps(object stamps) => Fmt("LoyaltyClaimEarnedStamps", ("stamps", stamps));
    public static string LoyaltyClaimEarnedPoints(object points) => Fmt("LoyaltyClaimEarnedPoints", ("points", points));
    public static string LoyaltyClaimPending => Get("LoyaltyClaimPending");
    public static string LoyaltyClaimQrCaption => Get("LoyaltyClaimQrCaption");
    public static string LoyaltyClaimErrAlreadyClaimed => Get("LoyaltyClaimErrAlreadyClaimed");
    public static string LoyaltyClaimErrGuestBound => Get("LoyaltyClaimErrGuestBound");
    /// <summary>
    /// The "days" value fills the placeholder of this error text, and the other Err members in the
    /// group take no values.
    /// </summary>
    public static string LoyaltyClaimErrTooOld(object days) => Fmt("LoyaltyClaimErrTooOld", ("days", days));
    public static string LoyaltyClaimErrProgramOff => Get("LoyaltyClaimErrProgramOff");
    public static string LoyaltyClaimErrClaimOff => Get("LoyaltyClaimErrClaimOff");
    public static string LoyaltyClaimErrNotRealized => Get("LoyaltyClaimErrNotRealized");
    public static string LoyaltyClaimErrReversed => Get("LoyaltyClaimErrReversed");
    public static string LoyaltyClaimErrAggregator => Get("LoyaltyClaimErrAggregator");
    public static string LoyaltyClaimErrNoItems => Get("LoyaltyClaimErrNoItems");
    public static string LoyaltyClaimErrNotFound => Get("LoyaltyClaimErrNotFound");
    public static string LoyaltyClaimErrPhoneRequired => Get("LoyaltyClaimErrPhoneRequired");
    public static string LoyaltyClaimErrForbidden => Get("LoyaltyClaimErrForbidden");
    public static string LoyaltyClaimErrFailed => Get("LoyaltyClaimErrFailed");

    // === Автономный режим — кнопка, мастер, выбор сотрудника, ошибки ========
    public static string AutonomyMenuEntry => Get("AutonomyMenuEntry");
    /// <summary>
    /// These are plain texts for the setup screen. Location and the Bundle, Autonomy, Storage and
    /// People members further down take values.
    /// </summary>
    public static string AutonomySetupTitle => Get("AutonomySetupTitle");
    public static string AutonomySetupHint => Get("AutonomySetupHint");
    public static string AutonomyLocation(object name) => Fmt("AutonomyLocation", ("name", name));
    public static string AutonomyNoLocation => Get("AutonomyNoLocation");
    public static string AutonomyRegister => Get("AutonomyRegister");
    public static string AutonomyRegisterAgain => Get("AutonomyRegisterAgain");
    public static string AutonomyDelegationKey => Get("AutonomyDelegationKey");
    public static string AutonomyRefreshBundle => Get("AutonomyRefreshBundle");
    public static string AutonomyRegistered => Get("AutonomyRegistered");
    public static string AutonomyDelegationDone => Get("AutonomyDelegationDone");
    /// <summary>
    /// Fills "n" together with the key AutonomyBundleDone, and AutonomyBundleUnchanged is the
    /// valueless counterpart.
    /// </summary>
    public static string AutonomyBundleDone(object n) => Fmt("AutonomyBundleDone", ("n", n));
    public static string AutonomyBundleUnchanged => Get("AutonomyBundleUnchanged");
    public static string AutonomyClose => Get("AutonomyClose");
    public static string AutonomyReadinessTitle => Get("AutonomyReadinessTitle");
    /// <summary>
    /// Takes a single "level" value and forwards it unchanged.
    /// </summary>
    public static string AutonomyKeyLevel(object level) => Fmt("AutonomyKeyLevel", ("level", level));
    public static string AutonomyLevelStrongbox => Get("AutonomyLevelStrongbox");
    public static string AutonomyLevelTee => Get("AutonomyLevelTee");
    public static string AutonomyLevelSoftware => Get("AutonomyLevelSoftware");
    public static string AutonomyLevelUnknown => Get("AutonomyLevelUnknown");
    public static string AutonomyKeyMissing => Get("AutonomyKeyMissing");
    public static string AutonomyKeyLost => Get("AutonomyKeyLost");
    public static string AutonomyProvisionedYes => Get("AutonomyProvisionedYes");
    public static string AutonomyProvisionedNo => Get("AutonomyProvisionedNo");
    public static string AutonomyBundleNone => Get("AutonomyBundleNone");
    /// <summary>
    /// This is a two-value text with "n" and "date". A date object passed here reaches Table.Format
    /// as it is, so its text form is decided there, not in this class.
    /// </summary>
    public static string AutonomyBundleUntil(object n, object date) => Fmt("AutonomyBundleUntil", ("n", n), ("date", date));
    public static string AutonomyBundleExpired(object date) => Fmt("AutonomyBundleExpired", ("date", date));
    /// <summary>
    /// AutonomyDays, AutonomyLeft, StorageDays and PeopleCount each fill "n" in their own key, so
    /// the same number can appear in differently worded texts.
    /// </summary>
    public static string AutonomyAutonomyDays(object n) => Fmt("AutonomyAutonomyDays", ("n", n));
    public static string AutonomyAutonomyLeft(object n) => Fmt("AutonomyAutonomyLeft", ("n", n));
    public static string AutonomyStorageDays(object n) => Fmt("AutonomyStorageDays", ("n", n));
    public static string AutonomyPeopleCount(object n) => Fmt("AutonomyPeopleCount", ("n", n));
    /// <summary>
    /// Takes one "names" value, and nothing here joins several names, so whatever the caller passes
    /// is forwarded as a single value.
    /// </summary>
    public static string AutonomyNeedsPin(object names) => Fmt("AutonomyNeedsPin", ("names", names));
    public static string AutonomyAllPinsReady => Get("AutonomyAllPinsReady");
    public static string AutonomyCanDelegate(object names) => Fmt("AutonomyCanDelegate", ("names", names));
    public static string AutonomyDelegationMissing(object names) => Fmt("AutonomyDelegationMissing", ("names", names));
    /// <summary>
    /// Fills "reason" and forwards it unchanged like the other single-value members.
    /// </summary>
    public static string AutonomyClockDistrust(object reason) => Fmt("AutonomyClockDistrust", ("reason", reason));
    public static string AutonomyDeviceRevoked => Get("AutonomyDeviceRevoked");
    public static string AutonomyErrAutonomyDisabled => Get("AutonomyErrAutonomyDisabled");
    public static string AutonomyErrProvisionRequired => Get("AutonomyErrProvisionRequired");
    public static string AutonomyErrDelegationRight => Get("AutonomyErrDelegationRight");
    public static string AutonomyErrUnavailable => Get("AutonomyErrUnavailable");
    public static string AutonomyErrNotSignedIn => Get("AutonomyErrNotSignedIn");
    public static string AutonomyErrNetwork => Get("AutonomyErrNetwork");
    public static string AutonomyErrChallenge => Get("AutonomyErrChallenge");
    public static string AutonomyErrKeyInUse => Get("AutonomyErrKeyInUse");
    public static string AutonomyErrNotProvisioned => Get("AutonomyErrNotProvisioned");
    public static string AutonomyErrRetired => Get("AutonomyErrRetired");
    /// <summary>
    /// The Bundle and Generic errors both take "code" but read different keys.
    /// </summary>
    public static string AutonomyErrBundle(object code) => Fmt("AutonomyErrBundle", ("code", code));
    public static string AutonomyErrGeneric(object code) => Fmt("AutonomyErrGeneric", ("code", code));
    public static string AutonomyPickTitle => Get("AutonomyPickTitle");
    public static string AutonomyPickHint => Get("AutonomyPickHint");
    public static string AutonomyPickEmpty => Get("AutonomyPickEmpty");
    public static string AutonomyLocalBadge => Get("AutonomyLocalBadge");
    public static string AutonomyNoPinBadge => Get("AutonomyNoPinBadge");
    /// <summary>
    /// Fills "name" in the text for the given person.
    /// </summary>
    public static string AutonomyPinFor(object name) => Fmt("AutonomyPinFor", ("name", name));
    public static string AutonomyBack => Get("AutonomyBack");
    public static string AutonomyUnlock => Get("AutonomyUnlock");
    public static string AutonomyCancel => Get("AutonomyCancel");
    public static string AutonomyWrongPin => Get("AutonomyWrongPin");
    /// <summary>
    /// WaitSeconds takes a number under "n", and LockedUntil takes a value under "time". Each text
    /// is rebuilt on every call, so a caller showing a changing number calls WaitSeconds again for
    /// each new value.
    /// </summary>
    public static string AutonomyWaitSeconds(object n) => Fmt("AutonomyWaitSeconds", ("n", n));
    public static string AutonomyLockedUntil(object time) => Fmt("AutonomyLockedUntil", ("time", time));
    /// <summary>
    /// This is the last member, and like the other plain ones it returns whatever Table.Get yields
    /// for its key.
    /// </summary>
    public static string AutonomyRefusedPinNotSet => Get("AutonomyRefusedPinNotSet");
}
