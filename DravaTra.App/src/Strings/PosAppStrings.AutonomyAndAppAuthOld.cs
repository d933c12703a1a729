/*
 * Gives the cashier client typed, read-only access to its display text. Each property or method
 * forwards a fixed key to the shared Table in one of three ways: Get reads the entry as is, Format
 * fills it with values that each carry a label, and FormatPositional fills it from an ordered
 * object array. Every key repeats its member's name exactly, so the typed accessors and lookups by
 * key through GarvoraStrings reach the same entries. Nothing is cached here, so the text returned
 * is whatever Table holds at the moment of each call.
 */
using Garvora.UI.Localization;

namespace DravaTra.App.Strings;

/// <summary>
/// Cashier-client strings. Reached as <c>GarvoraStrings.Get/Format("Key")</c> once the table is
/// registered; every caller also gets a typed accessor.
/// </summary>
public static partial class PosAppStrings
{
    /// <summary>
    /// The four fixed refusal texts take no arguments and are read with Get. AutonomyRefusedOther,
    /// just below, is the only entry in this run that takes a value.
    /// </summary>
    public static string AutonomyRefusedRevoked => Table.Get("AutonomyRefusedRevoked");
    public static string AutonomyRefusedExpired => Table.Get("AutonomyRefusedExpired");
    public static string AutonomyRefusedNotYet => Table.Get("AutonomyRefusedNotYet");
    public static string AutonomyRefusedPinFormat => Table.Get("AutonomyRefusedPinFormat");
    /// <summary>
    /// The code is typed as object, so a caller can pass any value, and Table.Format decides how it
    /// becomes text. The label "code" is what ties the value to its place in the entry, so the
    /// label and the entry's placeholder must stay in step when either is edited.
    /// </summary>
    public static string AutonomyRefusedOther(object code) => Table.Format("AutonomyRefusedOther", ("code", code));
    /// <summary>
    /// Each of these is an expression-bodied property, so every read calls Table.Get again rather
    /// than returning a value stored on the class.
    /// </summary>
    public static string AutonomyLockedBanner => Table.Get("AutonomyLockedBanner");
    public static string AutonomyLockedBannerAction => Table.Get("AutonomyLockedBannerAction");
    public static string AutonomyLockTill => Table.Get("AutonomyLockTill");
    /// <summary>
    /// The four clock texts have no placeholders, which is why they go through Get instead of
    /// Format.
    /// </summary>
    public static string AutonomyClockBanner => Table.Get("AutonomyClockBanner");
    public static string AutonomyClockConfirm => Table.Get("AutonomyClockConfirm");
    public static string AutonomyClockNeedAdmin => Table.Get("AutonomyClockNeedAdmin");
    public static string AutonomyClockConfirmed => Table.Get("AutonomyClockConfirmed");
    /// <summary>
    /// The staff texts mix headings, hints, field labels and outcome messages. Only the messages
    /// that name a person take an argument.
    /// </summary>
    public static string AutonomyStaffTitle => Table.Get("AutonomyStaffTitle");
    public static string AutonomyStaffHint => Table.Get("AutonomyStaffHint");
    public static string AutonomyStaffNeedAdmin => Table.Get("AutonomyStaffNeedAdmin");
    public static string AutonomyAddStaff => Table.Get("AutonomyAddStaff");
    public static string AutonomyAddTitle => Table.Get("AutonomyAddTitle");
    public static string AutonomyName => Table.Get("AutonomyName");
    public static string AutonomyEmail => Table.Get("AutonomyEmail");
    public static string AutonomyRole => Table.Get("AutonomyRole");
    public static string AutonomyNoRoles => Table.Get("AutonomyNoRoles");
    public static string AutonomyPin => Table.Get("AutonomyPin");
    /// <summary>
    /// AutonomyPin and AutonomyPin2 are separate keys, so the two PIN fields can carry different
    /// labels. AutonomyPinMismatch, just below, is another separate entry.
    /// </summary>
    public static string AutonomyPin2 => Table.Get("AutonomyPin2");
    public static string AutonomyPinMismatch => Table.Get("AutonomyPinMismatch");
    public static string AutonomyCreate => Table.Get("AutonomyCreate");
    /// <summary>
    /// Takes the staff member's name under the label "name". For example, AutonomyCreated(x) sends
    /// the single pair ("name", x) to Table.Format.
    /// </summary>
    public static string AutonomyCreated(object name) => Table.Format("AutonomyCreated", ("name", name));
    public static string AutonomyRemoveStaff => Table.Get("AutonomyRemoveStaff");
    /// <summary>
    /// Same "name" label as AutonomyCreated. The remove hint, reason label and confirm text that
    /// follow are fixed entries.
    /// </summary>
    public static string AutonomyRemoveTitle(object name) => Table.Format("AutonomyRemoveTitle", ("name", name));
    public static string AutonomyRemoveHint => Table.Get("AutonomyRemoveHint");
    public static string AutonomyReason => Table.Get("AutonomyReason");
    public static string AutonomyRemoveConfirm => Table.Get("AutonomyRemoveConfirm");
    /// <summary>
    /// AutonomyRevokedHere carries a name, while AutonomyRevokedNeighbours, next, is a fixed entry
    /// with no placeholder.
    /// </summary>
    public static string AutonomyRevokedHere(object name) => Table.Format("AutonomyRevokedHere", ("name", name));
    public static string AutonomyRevokedNeighbours => Table.Get("AutonomyRevokedNeighbours");
    public static string AutonomyStaffEmpty => Table.Get("AutonomyStaffEmpty");
    /// <summary>
    /// There is one fixed error text per case from here through AutonomyErrJournal.
    /// AutonomyErrRefused, at the end of the run, is the only error entry that takes a value.
    /// </summary>
    public static string AutonomyErrRightsWidened => Table.Get("AutonomyErrRightsWidened");
    public static string AutonomyErrRoleVersion => Table.Get("AutonomyErrRoleVersion");
    public static string AutonomyErrDelegationKeyMissing => Table.Get("AutonomyErrDelegationKeyMissing");
    public static string AutonomyErrDelegationNotGranted => Table.Get("AutonomyErrDelegationNotGranted");
    public static string AutonomyErrBadClaims => Table.Get("AutonomyErrBadClaims");
    public static string AutonomyErrCannotRevokeOwner => Table.Get("AutonomyErrCannotRevokeOwner");
    public static string AutonomyErrTargetAboveCeiling => Table.Get("AutonomyErrTargetAboveCeiling");
    public static string AutonomyErrScopeExceeded => Table.Get("AutonomyErrScopeExceeded");
    public static string AutonomyErrDeviceNotAllowed => Table.Get("AutonomyErrDeviceNotAllowed");
    public static string AutonomyErrLocked => Table.Get("AutonomyErrLocked");
    public static string AutonomyErrClockUncertain => Table.Get("AutonomyErrClockUncertain");
    public static string AutonomyErrJournal => Table.Get("AutonomyErrJournal");
    /// <summary>
    /// Uses the same "code" label as AutonomyRefusedOther, but under its own key, so the two texts
    /// can be worded differently.
    /// </summary>
    public static string AutonomyErrRefused(object code) => Table.Format("AutonomyErrRefused", ("code", code));
    /// <summary>
    /// These two shift texts are fixed. The Kkt shift texts that follow split into two
    /// argument-free states and two that carry a remaining amount.
    /// </summary>
    public static string AutonomyShiftProvisionalReport => Table.Get("AutonomyShiftProvisionalReport");
    public static string AutonomyShiftCloseLocal => Table.Get("AutonomyShiftCloseLocal");
    public static string AutonomyKktShiftClosed => Table.Get("AutonomyKktShiftClosed");
    /// <summary>
    /// AutonomyKktShiftOk and AutonomyKktShiftSoon both pass their value as ("left", left). Only
    /// the key differs, so a caller picks the wording and passes the same value to either.
    /// </summary>
    public static string AutonomyKktShiftOk(object left) => Table.Format("AutonomyKktShiftOk", ("left", left));
    public static string AutonomyKktShiftSoon(object left) => Table.Format("AutonomyKktShiftSoon", ("left", left));
    public static string AutonomyKktShiftExpired => Table.Get("AutonomyKktShiftExpired");
    public static string AutonomyKktShiftUnknown => Table.Get("AutonomyKktShiftUnknown");
    /// <summary>
    /// The Ofd texts form a similar set: fixed ok, expired and unknown entries, plus three entries
    /// that carry a count, a date or both.
    /// </summary>
    public static string AutonomyOfdOk => Table.Get("AutonomyOfdOk");
    /// <summary>
    /// Two labelled values go to Table.Format. For example, AutonomyOfdBacklog(5, d) sends ("n", 5)
    /// and ("date", d).
    /// </summary>
    public static string AutonomyOfdBacklog(object n, object date) =>
        Table.Format("AutonomyOfdBacklog", ("n", n), ("date", date));
    /// <summary>
    /// Extends the backlog pair with a third value, "k". For example, AutonomyOfdWarn(5, d, 2)
    /// sends ("n", 5), ("date", d) and ("k", 2).
    /// </summary>
    public static string AutonomyOfdWarn(object n, object date, object k) =>
        Table.Format("AutonomyOfdWarn", ("n", n), ("date", date), ("k", k));
    public static string AutonomyOfdLastDay(object date) => Table.Format("AutonomyOfdLastDay", ("date", date));
    public static string AutonomyOfdExpired => Table.Get("AutonomyOfdExpired");
    public static string AutonomyOfdUnknown => Table.Get("AutonomyOfdUnknown");
    /// <summary>
    /// Fixed texts for the Kkt operations and bridge states, with no values to fill.
    /// </summary>
    public static string AutonomyKktOpsUnknown => Table.Get("AutonomyKktOpsUnknown");
    public static string AutonomyKktBridgeUnreachable => Table.Get("AutonomyKktBridgeUnreachable");
    /// <summary>
    /// AutonomySnapMenu and AutonomySnapStaff each take a date, while the two Missing entries that
    /// follow are fixed. Each snapshot therefore has a dated text and an argument-free text.
    /// </summary>
    public static string AutonomySnapMenu(object date) => Table.Format("AutonomySnapMenu", ("date", date));
    public static string AutonomySnapStaff(object date) => Table.Format("AutonomySnapStaff", ("date", date));
    public static string AutonomySnapMenuMissing => Table.Get("AutonomySnapMenuMissing");
    public static string AutonomySnapStaffMissing => Table.Get("AutonomySnapStaffMissing");
    /// <summary>
    /// The three re-authentication texts are fixed and take no values.
    /// </summary>
    public static string AutonomyReauthHint => Table.Get("AutonomyReauthHint");
    public static string AutonomyReauthAction => Table.Get("AutonomyReauthAction");
    public static string AutonomyReauthBack => Table.Get("AutonomyReauthBack");
    public static string AutonomyApproveTitle => Table.Get("AutonomyApproveTitle");
    /// <summary>
    /// The amount and the limit travel as separate labelled values. For example,
    /// AutonomyApproveHintAmount(1500, 1000) sends ("amount", 1500) and ("limit", 1000), so the
    /// text can show both figures.
    /// </summary>
    public static string AutonomyApproveHintAmount(object amount, object limit) =>
        Table.Format("AutonomyApproveHintAmount", ("amount", amount), ("limit", limit));
    public static string AutonomyApproveHintNoRight => Table.Get("AutonomyApproveHintNoRight");
    public static string AutonomyApproveHintNoReceipt => Table.Get("AutonomyApproveHintNoReceipt");
    public static string AutonomyApproveEmpty => Table.Get("AutonomyApproveEmpty");
    public static string AutonomyApproveConfirm => Table.Get("AutonomyApproveConfirm");
    /// <summary>
    /// Wraps the call over two lines but otherwise follows the same pattern as the single-line
    /// accessors: one key and one "name" pair.
    /// </summary>
    public static string AutonomyApproveInsufficient(object name) =>
        Table.Format("AutonomyApproveInsufficient", ("name", name));
    public static string AutonomyApproveHintRefundRole => Table.Get("AutonomyApproveHintRefundRole");
    /// <summary>
    /// The plural label "names" still carries a single object. Any joining of several names into
    /// one value happens before this call.
    /// </summary>
    public static string AutonomyApproveHintVoid(object names) => Table.Format("AutonomyApproveHintVoid", ("names", names));
    public static string AutonomyApproveEmptyVoid => Table.Get("AutonomyApproveEmptyVoid");
    /// <summary>
    /// This void variant has its own key, separate from AutonomyApproveInsufficient, while passing
    /// the same "name" label.
    /// </summary>
    public static string AutonomyApproveInsufficientVoid(object name) =>
        Table.Format("AutonomyApproveInsufficientVoid", ("name", name));
    /// <summary>
    /// A fixed entry, and the last text of the autonomy group.
    /// </summary>
    public static string AutonomyRefundQueued => Table.Get("AutonomyRefundQueued");

    /// <summary>
    /// The five modifier-group texts each cover a different way of stating a count. For example, a
    /// group taking 1 to 3 choices would use ModifierGroupRange(1, 3), which sends ("min", 1) and
    /// ("max", 3). ModifierGroupAny needs no number and uses Get.
    /// </summary>
    public static string ModifierGroupExactly(object n) => Table.Format("ModifierGroupExactly", ("n", n));
    public static string ModifierGroupRange(object min, object max) =>
        Table.Format("ModifierGroupRange", ("min", min), ("max", max));
    public static string ModifierGroupAtLeast(object n) => Table.Format("ModifierGroupAtLeast", ("n", n));
    public static string ModifierGroupUpTo(object n) => Table.Format("ModifierGroupUpTo", ("n", n));
    public static string ModifierGroupAny => Table.Get("ModifierGroupAny");

    /// <summary>
    /// SvRefundBlockLoad is the general entry. The texts then split into a Gc set and an Mb set
    /// with parallel keys, and end in three texts shared by both.
    /// </summary>
    public static string SvRefundBlockLoad => Table.Get("SvRefundBlockLoad");
    public static string SvRefundGcBlockOffline => Table.Get("SvRefundGcBlockOffline");
    public static string SvRefundGcBlockExchange => Table.Get("SvRefundGcBlockExchange");
    public static string SvRefundGcNothingLeft => Table.Get("SvRefundGcNothingLeft");
    public static string SvRefundGcPreviewFailed => Table.Get("SvRefundGcPreviewFailed");
    public static string SvRefundGcCloseFailed => Table.Get("SvRefundGcCloseFailed");
    public static string SvRefundGcConfirmTitle => Table.Get("SvRefundGcConfirmTitle");
    /// <summary>
    /// Three labelled values go to the Gc confirm text. For example, SvRefundGcConfirmMessage(a,
    /// num, "1234") sends ("amount", a), ("number", num) and ("last4", "1234").
    /// </summary>
    public static string SvRefundGcConfirmMessage(object amount, object number, object last4) =>
        Table.Format("SvRefundGcConfirmMessage", ("amount", amount), ("number", number), ("last4", last4));
    /// <summary>
    /// Carries only the nominal value under the label "nominal", separate from the full confirm
    /// message.
    /// </summary>
    public static string SvRefundGcConfirmPartial(object nominal) =>
        Table.Format("SvRefundGcConfirmPartial", ("nominal", nominal));
    /// <summary>
    /// The done text reuses the "last4" label from the confirm message, under its own key.
    /// </summary>
    public static string SvRefundGcDone(object last4) => Table.Format("SvRefundGcDone", ("last4", last4));
    /// <summary>
    /// The Mb set mirrors the Gc set. It adds three further blocking texts with no Gc counterpart:
    /// held by visits, price unknown, not refundable, and already refunded.
    /// </summary>
    public static string SvRefundMbBlockOffline => Table.Get("SvRefundMbBlockOffline");
    public static string SvRefundMbBlockExchange => Table.Get("SvRefundMbBlockExchange");
    public static string SvRefundMbHeldByVisits => Table.Get("SvRefundMbHeldByVisits");
    public static string SvRefundMbNothingLeft => Table.Get("SvRefundMbNothingLeft");
    public static string SvRefundMbPriceUnknown => Table.Get("SvRefundMbPriceUnknown");
    public static string SvRefundMbNotRefundable => Table.Get("SvRefundMbNotRefundable");
    public static string SvRefundMbAlreadyRefunded => Table.Get("SvRefundMbAlreadyRefunded");
    public static string SvRefundMbPreviewFailed => Table.Get("SvRefundMbPreviewFailed");
    public static string SvRefundMbCloseFailed => Table.Get("SvRefundMbCloseFailed");
    public static string SvRefundMbConfirmTitle => Table.Get("SvRefundMbConfirmTitle");
    /// <summary>
    /// Follows the same shape as the Gc confirm, except that the third value is labelled "plan"
    /// instead of "last4".
    /// </summary>
    public static string SvRefundMbConfirmMessage(object amount, object number, object plan) =>
        Table.Format("SvRefundMbConfirmMessage", ("amount", amount), ("number", number), ("plan", plan));
    public static string SvRefundMbConfirmPartial(object nominal) =>
        Table.Format("SvRefundMbConfirmPartial", ("nominal", nominal));
    /// <summary>
    /// The Mb done text carries the plan, where the Gc done text carries last4.
    /// </summary>
    public static string SvRefundMbDone(object plan) => Table.Format("SvRefundMbDone", ("plan", plan));
    /// <summary>
    /// These three texts carry no Gc or Mb prefix, so both refund paths use the same
    /// amount-changed, confirm and cancel wording.
    /// </summary>
    public static string SvRefundAmountChanged => Table.Get("SvRefundAmountChanged");
    public static string SvRefundConfirmOk => Table.Get("SvRefundConfirmOk");
    public static string SvRefundCancel => Table.Get("SvRefundCancel");

    /// <summary>
    /// The App texts cover sign-in, QR sign-in and bridge pairing. Their few parameterised entries
    /// use FormatPositional rather than labelled Format.
    /// </summary>
    public static string AppAppTitle => Table.Get("AppAppTitle");
    public static string AppEmail => Table.Get("AppEmail");
    public static string AppPassword => Table.Get("AppPassword");
    public static string AppSignIn => Table.Get("AppSignIn");
    public static string AppSignInWithQr => Table.Get("AppSignInWithQr");
    public static string AppSignOut => Table.Get("AppSignOut");
    public static string AppInvalidCredentials => Table.Get("AppInvalidCredentials");
    public static string AppErrorSignInFailed => Table.Get("AppErrorSignInFailed");
    public static string AppErrorNetwork => Table.Get("AppErrorNetwork");
    public static string AppErrorAdditionalStep => Table.Get("AppErrorAdditionalStep");
    public static string AppLoading => Table.Get("AppLoading");
    public static string AppQrSignInTitle => Table.Get("AppQrSignInTitle");
    public static string AppQrCameraPermNeeded => Table.Get("AppQrCameraPermNeeded");
    public static string AppQrGrantPermission => Table.Get("AppQrGrantPermission");
    public static string AppQrEnterManually => Table.Get("AppQrEnterManually");
    public static string AppQrUseScanner => Table.Get("AppQrUseScanner");
    public static string AppQrEnterCodeTitle => Table.Get("AppQrEnterCodeTitle");
    public static string AppQrCodeLabel => Table.Get("AppQrCodeLabel");
    public static string AppQrPinLabel => Table.Get("AppQrPinLabel");
    public static string AppQrAlignHint => Table.Get("AppQrAlignHint");
    public static string AppQrPinRequired => Table.Get("AppQrPinRequired");
    public static string AppQrInvalidPin => Table.Get("AppQrInvalidPin");
    public static string AppQrExpired => Table.Get("AppQrExpired");
    public static string AppQrNotFound => Table.Get("AppQrNotFound");
    /// <summary>
    /// FormatPositional receives a fresh one-element array on every call, so arg1 fills the first
    /// positional slot of the entry and carries no label. For example, AppQrNotConnected(x) passes
    /// new object[] { x }.
    /// </summary>
    public static string AppQrNotConnected(object arg1) => Table.FormatPositional("AppQrNotConnected", new object[] { arg1 });
    public static string AppBridgeSection => Table.Get("AppBridgeSection");
    public static string AppBridgeNotPaired => Table.Get("AppBridgeNotPaired");
    public static string AppBridgePairHint => Table.Get("AppBridgePairHint");
    public static string AppBridgeHostLabel => Table.Get("AppBridgeHostLabel");
    public static string AppBridgePortLabel => Table.Get("AppBridgePortLabel");
    public static string AppBridgePinLabel => Table.Get("AppBridgePinLabel");
    public static string AppBridgePairAction => Table.Get("AppBridgePairAction");
    /// <summary>
    /// Uses the same single-slot positional pattern as AppQrNotConnected, under its own key.
    /// </summary>
    public static string AppBridgePairedAt(object arg1) => Table.FormatPositional("AppBridgePairedAt", new object[] { arg1 });
    public static string AppBridgeTest => Table.Get("AppBridgeTest");
    public static string AppBridgeUnpair => Table.Get("AppBridgeUnpair");
    public static string AppBridgeTesting => Table.Get("AppBridgeTesting");
    public static string AppBridgeTestHasDevice => Table.Get("AppBridgeTestHasDevice");
    public static string AppBridgeTestNoDevice => Table.Get("AppBridgeTestNoDevice");
    public static string AppBridgeTestUnreachable => Table.Get("AppBridgeTestUnreachable");
    public static string AppBridgeTestError => Table.Get("AppBridgeTestError");
    public static string AppBridgeErrorInvalidPin => Table.Get("AppBridgeErrorInvalidPin");
    public static string AppBridgeErrorRateLimited => Table.Get("AppBridgeErrorRateLimited");
    public static string AppBridgeErrorNetwork => Table.Get("AppBridgeErrorNetwork");
    /// <summary>
    /// The fingerprint title, match, mismatch and rejected texts are fixed. Only AppBridgeFpBody
    /// carries a value, in its first positional slot.
    /// </summary>
    public static string AppBridgeFpTitle => Table.Get("AppBridgeFpTitle");
    public static string AppBridgeFpBody(object arg1) => Table.FormatPositional("AppBridgeFpBody", new object[] { arg1 });
    public static string AppBridgeFpMatch => Table.Get("AppBridgeFpMatch");
    public static string AppBridgeFpMismatch => Table.Get("AppBridgeFpMismatch");
    public static string AppBridgeFpRejected => Table.Get("AppBridgeFpRejected");
    /// <summary>
    /// AppBridgeInsecure is fixed, while AppBridgeSecure, next, takes one positional value. Each
    /// connection state therefore has its own key.
    /// </summary>
    public static string AppBridgeInsecure => Table.Get("AppBridgeInsecure");
    public static string AppBridgeSecure(object arg1) => Table.FormatPositional("AppBridgeSecure", new object[] { arg1 });
    public static string AppBridgeErrorOldBridge => Table.Get("AppBridgeErrorOldBridge");
    public static string AppBridgeErrorNoSecure => Table.Get("AppBridgeErrorNoSecure");
    public static string AppBridgeFpChangedDuringPair => Table.Get("AppBridgeFpChangedDuringPair");
    public static string AppBridgeFpEchoAbandoned => Table.Get("AppBridgeFpEchoAbandoned");
    public static string AppBridgeFpEchoLeft => Table.Get("AppBridgeFpEchoLeft");
    /// <summary>
    /// AppBridgeCertChanged is a fixed heading. The body text that follows fills one positional
    /// slot, using the same single-element array as the other App entries.
    /// </summary>
    public static string AppBridgeCertChanged => Table.Get("AppBridgeCertChanged");
    public static string AppBridgeCertChangedBody(object arg1) =>
        Table.FormatPositional("AppBridgeCertChangedBody", new object[] { arg1 });
    public static string AppBridgeRepairAction => Table.Get("AppBridgeRepairAction");
    public static string AppDeviceMenu => Table.Get("AppDeviceMenu");

    /// <summary>
    /// The Win texts return to labelled Format calls, so their values are paired with names such as
    /// "port" or "n" rather than placed by position.
    /// </summary>
    public static string WinBridgeLocalTitle => Table.Get("WinBridgeLocalTitle");
    /// <summary>
    /// Takes the port under the label "port". For example, WinBridgeLocalFound(p) sends the single
    /// pair ("port", p).
    /// </summary>
    public static string WinBridgeLocalFound(object port) => Table.Format("WinBridgeLocalFound", ("port", port));
    public static string WinBridgeLocalMissing => Table.Get("WinBridgeLocalMissing");
    public static string WinBridgeInstall => Table.Get("WinBridgeInstall");
    public static string WinBridgeLocalCheck => Table.Get("WinBridgeLocalCheck");
    public static string WinBridgeLanTitle => Table.Get("WinBridgeLanTitle");
    public static string WinMenu => Table.Get("WinMenu");
    public static string WinTakingPending => Table.Get("WinTakingPending");
    public static string WinScanHidHint => Table.Get("WinScanHidHint");
    public static string WinScanManual => Table.Get("WinScanManual");
    public static string WinScanAdd => Table.Get("WinScanAdd");
    /// <summary>
    /// Two fixed autonomy-level texts, each selected by its own key with nothing to fill.
    /// </summary>
    public static string WinAutonomyLevelTpm => Table.Get("WinAutonomyLevelTpm");
    public static string WinAutonomyLevelSoftwareWindows => Table.Get("WinAutonomyLevelSoftwareWindows");
    /// <summary>
    /// WinRefundUnfinished is followed by three fixed phase texts, two action texts, and the
    /// incomplete and uncertain outcome texts. None of them take values.
    /// </summary>
    public static string WinRefundUnfinished => Table.Get("WinRefundUnfinished");
    public static string WinRefundPhaseRegistry => Table.Get("WinRefundPhaseRegistry");
    public static string WinRefundPhaseCash => Table.Get("WinRefundPhaseCash");
    public static string WinRefundPhaseFiscal => Table.Get("WinRefundPhaseFiscal");
    public static string WinRefundContinue => Table.Get("WinRefundContinue");
    public static string WinRefundDiscard => Table.Get("WinRefundDiscard");
    public static string WinRefundIncomplete => Table.Get("WinRefundIncomplete");
    public static string WinRefundUncertain => Table.Get("WinRefundUncertain");
    public static string WinCmdMore => Table.Get("WinCmdMore");
    public static string WinCmdPark => Table.Get("WinCmdPark");
    public static string WinCmdStatus => Table.Get("WinCmdStatus");
    public static string WinCmdOnline => Table.Get("WinCmdOnline");
    public static string WinCmdSynced => Table.Get("WinCmdSynced");
    /// <summary>
    /// Among the command texts, only WinCmdQueued takes a value: a count passed as ("n", n).
    /// </summary>
    public static string WinCmdQueued(object n) => Table.Format("WinCmdQueued", ("n", n));
    public static string WinStationSetTitle => Table.Get("WinStationSetTitle");
    public static string WinStationSetAll => Table.Get("WinStationSetAll");
    /// <summary>
    /// WinStationSetClosed takes "names" and WinStationSetOn takes "name". The remaining
    /// station-set texts are fixed.
    /// </summary>
    public static string WinStationSetClosed(object names) => Table.Format("WinStationSetClosed", ("names", names));
    public static string WinStationSetOn(object name) => Table.Format("WinStationSetOn", ("name", name));
    public static string WinStationSetOff => Table.Get("WinStationSetOff");
    public static string WinStationSetForbidden => Table.Get("WinStationSetForbidden");
    public static string WinStationSetFailed => Table.Get("WinStationSetFailed");
    public static string WinStationSetHint => Table.Get("WinStationSetHint");
    /// <summary>
    /// The three renew texts each carry a different labelled value: "time", "date" or "error". A
    /// caller chooses the key and passes the matching value.
    /// </summary>
    public static string WinAutonomyRenewAuto(object time) => Table.Format("WinAutonomyRenewAuto", ("time", time));
    public static string WinAutonomyRenewSignIn(object date) => Table.Format("WinAutonomyRenewSignIn", ("date", date));
    public static string WinAutonomyRenewFailed(object error) => Table.Format("WinAutonomyRenewFailed", ("error", error));
    /// <summary>
    /// Takes a day count under the label "n".
    /// </summary>
    public static string WinAutonomyStorageLowDays(object n) => Table.Format("WinAutonomyStorageLowDays", ("n", n));
    /// <summary>
    /// Three labelled values feed the drain progress text. For example, WinAutonomyDrain(4, 10, t)
    /// sends ("done", 4), ("total", 10) and ("time", t).
    /// </summary>
    public static string WinAutonomyDrain(object done, object total, object time) =>
        Table.Format("WinAutonomyDrain", ("done", done), ("total", total), ("time", time));
    /// <summary>
    /// Reuses the "n" label for a single count. It is the last accessor before the module
    /// initializer.
    /// </summary>
    public static string WinAutonomyDrainWaiting(object n) => Table.Format("WinAutonomyDrainWaiting", ("n", n));

    /// <summary>
    /// Runs once when the module loads, before any other code in this assembly touches it. Lookups
    /// by key through GarvoraStrings therefore work even if no caller has read a property here yet.
    /// The language requires the method to be static, parameterless, returning void and at least
    /// internal.
    /// </summary>
    [System.Runtime.CompilerServices.ModuleInitializer]
    internal static void RegisterTable() => GarvoraStrings.Register(Table);
}
