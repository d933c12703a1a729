/*
 * Supplies user-facing text for offline autonomy, modifier group limits, Sv refunds, POS sign-in,
 * bridge pairing and certificates, self-update, diagnostic upload and the local Windows bridge,
 * each as a static member of PosAppStrings. Every member forwards to Table. Plain texts call
 * Table.Get with a literal key equal to the member's own name. Parameterised texts call
 * Table.Format with (label, value) pairs, or Table.FormatPositional with bare arguments in order.
 * Nothing is cached and no state is shared beyond Table, so members can be read in any order.
 */
namespace DravaTra.App.Strings;

public static partial class PosAppStrings
{
    // ---- автономия: блокировка кассы и часы ----
    public static string AutonomyLockTill => Table.Get("AutonomyLockTill");
    /// <summary>
    /// Expression-bodied, so each read calls Table.Get again; a caller that stores the returned
    /// string keeps that text even if Table would later return something different.
    /// </summary>
    public static string AutonomyClockBanner => Table.Get("AutonomyClockBanner");
    /// <summary>
    /// Keys are literal strings, not nameof, so renaming this property leaves the key
    /// "AutonomyClockConfirm" untouched, while editing the literal needs a matching entry in Table.
    /// </summary>
    public static string AutonomyClockConfirm => Table.Get("AutonomyClockConfirm");
    public static string AutonomyClockNeedAdmin => Table.Get("AutonomyClockNeedAdmin");
    public static string AutonomyClockConfirmed => Table.Get("AutonomyClockConfirmed");

    // ---- персонал ----
    public static string AutonomyStaffTitle => Table.Get("AutonomyStaffTitle");
    /// <summary>
    /// Every key in the file matches its member's name character for character, which keeps a
    /// search for the member name also finding its key.
    /// </summary>
    public static string AutonomyStaffHint => Table.Get("AutonomyStaffHint");
    public static string AutonomyStaffNeedAdmin => Table.Get("AutonomyStaffNeedAdmin");
    public static string AutonomyAddStaff => Table.Get("AutonomyAddStaff");
    public static string AutonomyAddTitle => Table.Get("AutonomyAddTitle");
    public static string AutonomyName => Table.Get("AutonomyName");
    public static string AutonomyEmail => Table.Get("AutonomyEmail");
    public static string AutonomyRole => Table.Get("AutonomyRole");
    public static string AutonomyNoRoles => Table.Get("AutonomyNoRoles");
    public static string AutonomyPin => Table.Get("AutonomyPin");
    public static string AutonomyPin2 => Table.Get("AutonomyPin2");
    public static string AutonomyPinMismatch => Table.Get("AutonomyPinMismatch");
    public static string AutonomyCreate => Table.Get("AutonomyCreate");
    /// <summary>
    /// The Format calls pair a label string with the value, here ("name", name), so
    /// AutonomyCreated(x) hands Table.Format a single pair whose label is "name" and whose value is
    /// x.
    /// </summary>
    public static string AutonomyCreated(object name) => Table.Format("AutonomyCreated", ("name", name));
    public static string AutonomyRemoveStaff => Table.Get("AutonomyRemoveStaff");
    /// <summary>
    /// The parameter is typed object, so strings and numbers both compile here; turning the value
    /// into text is left to Table.Format.
    /// </summary>
    public static string AutonomyRemoveTitle(object name) => Table.Format("AutonomyRemoveTitle", ("name", name));
    public static string AutonomyRemoveHint => Table.Get("AutonomyRemoveHint");
    public static string AutonomyReason => Table.Get("AutonomyReason");
    public static string AutonomyRemoveConfirm => Table.Get("AutonomyRemoveConfirm");
    /// <summary>
    /// AutonomyRevokedHere takes the person's name while AutonomyRevokedNeighbours takes none, so
    /// only the first can mention who was revoked.
    /// </summary>
    public static string AutonomyRevokedHere(object name) => Table.Format("AutonomyRevokedHere", ("name", name));
    public static string AutonomyRevokedNeighbours => Table.Get("AutonomyRevokedNeighbours");
    public static string AutonomyStaffEmpty => Table.Get("AutonomyStaffEmpty");
    /// <summary>
    /// The Err texts from here to AutonomyErrJournal are parameterless lookups; none of them can
    /// carry a code or detail value.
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
    /// The only error text with an argument: AutonomyErrRefused(code) passes the pair ("code",
    /// code), so a caller can show a value the fixed Err texts cannot.
    /// </summary>
    public static string AutonomyErrRefused(object code) => Table.Format("AutonomyErrRefused", ("code", code));

    // ---- закрытие смены: ККТ и ОФД ----
    public static string AutonomyShiftProvisionalReport => Table.Get("AutonomyShiftProvisionalReport");
    public static string AutonomyShiftCloseLocal => Table.Get("AutonomyShiftCloseLocal");
    public static string AutonomyKktShiftClosed => Table.Get("AutonomyKktShiftClosed");
    /// <summary>
    /// AutonomyKktShiftOk and AutonomyKktShiftSoon both label their argument "left", so the same
    /// value can be passed to either one. The Expired and Unknown texts that follow take no value.
    /// </summary>
    public static string AutonomyKktShiftOk(object left) => Table.Format("AutonomyKktShiftOk", ("left", left));
    public static string AutonomyKktShiftSoon(object left) => Table.Format("AutonomyKktShiftSoon", ("left", left));
    public static string AutonomyKktShiftExpired => Table.Get("AutonomyKktShiftExpired");
    public static string AutonomyKktShiftUnknown => Table.Get("AutonomyKktShiftUnknown");
    public static string AutonomyOfdOk => Table.Get("AutonomyOfdOk");
    /// <summary>
    /// Two pairs are built in argument order, ("n", n) then ("date", date); both parameters are
    /// object, so a call with the two arguments swapped still compiles and puts each value under
    /// the wrong label.
    /// </summary>
    public static string AutonomyOfdBacklog(object n, object date) => Table.Format("AutonomyOfdBacklog", ("n", n), ("date", date));
    /// <summary>
    /// Adds a third pair on top of the backlog text, so AutonomyOfdWarn(5, d, 2) produces ("n", 5),
    /// ("date", d), ("k", 2).
    /// </summary>
    public static string AutonomyOfdWarn(object n, object date, object k) => Table.Format("AutonomyOfdWarn", ("n", n), ("date", date), ("k", k));
    /// <summary>
    /// Takes only the date, unlike the backlog and warning texts, which also carry a count.
    /// </summary>
    public static string AutonomyOfdLastDay(object date) => Table.Format("AutonomyOfdLastDay", ("date", date));
    public static string AutonomyOfdExpired => Table.Get("AutonomyOfdExpired");
    public static string AutonomyOfdUnknown => Table.Get("AutonomyOfdUnknown");
    public static string AutonomyKktOpsUnknown => Table.Get("AutonomyKktOpsUnknown");
    public static string AutonomyKktBridgeUnreachable => Table.Get("AutonomyKktBridgeUnreachable");

    // ---- снапшоты и повторный вход ----
    public static string AutonomySnapMenu(object date) => Table.Format("AutonomySnapMenu", ("date", date));
    /// <summary>
    /// Mirrors AutonomySnapMenu with the same "date" label. The Missing variants below have no date
    /// to show.
    /// </summary>
    public static string AutonomySnapStaff(object date) => Table.Format("AutonomySnapStaff", ("date", date));
    public static string AutonomySnapMenuMissing => Table.Get("AutonomySnapMenuMissing");
    public static string AutonomySnapStaffMissing => Table.Get("AutonomySnapStaffMissing");
    public static string AutonomyReauthHint => Table.Get("AutonomyReauthHint");
    public static string AutonomyReauthAction => Table.Get("AutonomyReauthAction");
    public static string AutonomyReauthBack => Table.Get("AutonomyReauthBack");

    // ---- одобрение контролёра ----
    public static string AutonomyApproveTitle => Table.Get("AutonomyApproveTitle");
    /// <summary>
    /// Builds ("amount", amount) and ("limit", limit); as with every object-typed pair, swapping
    /// the arguments compiles silently, so callers must keep amount first.
    /// </summary>
    public static string AutonomyApproveHintAmount(object amount, object limit) => Table.Format("AutonomyApproveHintAmount", ("amount", amount), ("limit", limit));
    public static string AutonomyApproveHintNoRight => Table.Get("AutonomyApproveHintNoRight");
    public static string AutonomyApproveHintNoReceipt => Table.Get("AutonomyApproveHintNoReceipt");
    public static string AutonomyApproveEmpty => Table.Get("AutonomyApproveEmpty");
    public static string AutonomyApproveConfirm => Table.Get("AutonomyApproveConfirm");
    public static string AutonomyApproveInsufficient(object name) => Table.Format("AutonomyApproveInsufficient", ("name", name));
    public static string AutonomyApproveHintRefundRole => Table.Get("AutonomyApproveHintRefundRole");
    /// <summary>
    /// Receives the names as one object under the label "names", so any list must already be joined
    /// into a single value before this call.
    /// </summary>
    public static string AutonomyApproveHintVoid(object names) => Table.Format("AutonomyApproveHintVoid", ("names", names));
    public static string AutonomyApproveEmptyVoid => Table.Get("AutonomyApproveEmptyVoid");
    /// <summary>
    /// Follows AutonomyApproveInsufficient with the same "name" label, so a caller can choose
    /// between the two with the same argument.
    /// </summary>
    public static string AutonomyApproveInsufficientVoid(object name) => Table.Format("AutonomyApproveInsufficientVoid", ("name", name));

    // ---- возврат в очереди ----
    public static string AutonomyRefundQueued => Table.Get("AutonomyRefundQueued");

    // ---- группа модификаторов: min/max ----
    public static string ModifierGroupExactly(object n) => Table.Format("ModifierGroupExactly", ("n", n));
    /// <summary>
    /// The five ModifierGroup texts cover different min/max shapes, and the caller picks one.
    /// ModifierGroupRange(1, 3) passes ("min", 1) and ("max", 3), ModifierGroupExactly(2) passes
    /// ("n", 2), and ModifierGroupAny takes nothing.
    /// </summary>
    public static string ModifierGroupRange(object min, object max) => Table.Format("ModifierGroupRange", ("min", min), ("max", max));
    public static string ModifierGroupAtLeast(object n) => Table.Format("ModifierGroupAtLeast", ("n", n));
    public static string ModifierGroupUpTo(object n) => Table.Format("ModifierGroupUpTo", ("n", n));
    public static string ModifierGroupAny => Table.Get("ModifierGroupAny");

    // ---- возврат платежа: Gc / Mb ----
    public static string SvRefundBlockLoad => Table.Get("SvRefundBlockLoad");
    /// <summary>
    /// The Gc and Mb texts come in parallel sets (BlockOffline, BlockExchange, NothingLeft,
    /// PreviewFailed, CloseFailed, ConfirmTitle, ConfirmMessage, ConfirmPartial, Done), so a change
    /// to one set usually has a counterpart in the other.
    /// </summary>
    public static string SvRefundGcBlockOffline => Table.Get("SvRefundGcBlockOffline");
    public static string SvRefundGcBlockExchange => Table.Get("SvRefundGcBlockExchange");
    public static string SvRefundGcNothingLeft => Table.Get("SvRefundGcNothingLeft");
    public static string SvRefundGcPreviewFailed => Table.Get("SvRefundGcPreviewFailed");
    public static string SvRefundGcCloseFailed => Table.Get("SvRefundGcCloseFailed");
    public static string SvRefundGcConfirmTitle => Table.Get("SvRefundGcConfirmTitle");
    /// <summary>
    /// Three pairs in order: amount, number and last4, for example ("amount", 500), ("number", n),
    /// ("last4", "1234").
    /// </summary>
    public static string SvRefundGcConfirmMessage(object amount, object number, object last4) => Table.Format("SvRefundGcConfirmMessage", ("amount", amount), ("number", number), ("last4", last4));
    public static string SvRefundGcConfirmPartial(object nominal) => Table.Format("SvRefundGcConfirmPartial", ("nominal", nominal));
    /// <summary>
    /// Reuses the "last4" label from the Gc confirmation message, so the same value can feed both
    /// texts.
    /// </summary>
    public static string SvRefundGcDone(object last4) => Table.Format("SvRefundGcDone", ("last4", last4));
    public static string SvRefundMbBlockOffline => Table.Get("SvRefundMbBlockOffline");
    public static string SvRefundMbBlockExchange => Table.Get("SvRefundMbBlockExchange");
    /// <summary>
    /// HeldByVisits, PriceUnknown, NotRefundable and AlreadyRefunded exist only on the Mb side and
    /// have no Gc counterpart.
    /// </summary>
    public static string SvRefundMbHeldByVisits => Table.Get("SvRefundMbHeldByVisits");
    public static string SvRefundMbNothingLeft => Table.Get("SvRefundMbNothingLeft");
    public static string SvRefundMbPriceUnknown => Table.Get("SvRefundMbPriceUnknown");
    public static string SvRefundMbNotRefundable => Table.Get("SvRefundMbNotRefundable");
    public static string SvRefundMbAlreadyRefunded => Table.Get("SvRefundMbAlreadyRefunded");
    public static string SvRefundMbPreviewFailed => Table.Get("SvRefundMbPreviewFailed");
    public static string SvRefundMbCloseFailed => Table.Get("SvRefundMbCloseFailed");
    public static string SvRefundMbConfirmTitle => Table.Get("SvRefundMbConfirmTitle");
    /// <summary>
    /// Same shape as the Gc confirmation, but with "plan" in the third position where the Gc text
    /// has "last4".
    /// </summary>
    public static string SvRefundMbConfirmMessage(object amount, object number, object plan) => Table.Format("SvRefundMbConfirmMessage", ("amount", amount), ("number", number), ("plan", plan));
    public static string SvRefundMbConfirmPartial(object nominal) => Table.Format("SvRefundMbConfirmPartial", ("nominal", nominal));
    public static string SvRefundMbDone(object plan) => Table.Format("SvRefundMbDone", ("plan", plan));
    /// <summary>
    /// The unprefixed SvRefund texts (BlockLoad, AmountChanged, ConfirmOk, Cancel) are shared by
    /// both the Gc and Mb flows.
    /// </summary>
    public static string SvRefundAmountChanged => Table.Get("SvRefundAmountChanged");
    public static string SvRefundConfirmOk => Table.Get("SvRefundConfirmOk");
    public static string SvRefundCancel => Table.Get("SvRefundCancel");

    // ---- AppAuth: вход в POS ----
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
    /// Uses FormatPositional: the argument carries no label, so its position alone ties it to the
    /// template. AppQrNotConnected(x) passes x as the first and only argument.
    /// </summary>
    public static string AppQrNotConnected(object arg1) => Table.FormatPositional("AppQrNotConnected", arg1);

    // ---- AppAuth bridge pane: pair / re-pair ----
    public static string AppBridgeSection => Table.Get("AppBridgeSection");
    public static string AppBridgeNotPaired => Table.Get("AppBridgeNotPaired");
    public static string AppBridgePairHint => Table.Get("AppBridgePairHint");
    public static string AppBridgeHostLabel => Table.Get("AppBridgeHostLabel");
    public static string AppBridgePortLabel => Table.Get("AppBridgePortLabel");
    public static string AppBridgePinLabel => Table.Get("AppBridgePinLabel");
    public static string AppBridgePairAction => Table.Get("AppBridgePairAction");
    /// <summary>
    /// Positional like the other App texts with parameters; the parameter is named arg1, so the
    /// call site has no label to show what the value means.
    /// </summary>
    public static string AppBridgePairedAt(object arg1) => Table.FormatPositional("AppBridgePairedAt", arg1);
    public static string AppBridgeTest => Table.Get("AppBridgeTest");
    public static string AppBridgeUnpair => Table.Get("AppBridgeUnpair");
    public static string AppBridgeTesting => Table.Get("AppBridgeTesting");
    public static string AppBridgeTestHasDevice => Table.Get("AppBridgeTestHasDevice");
    public static string AppBridgeTestNoDevice => Table.Get("AppBridgeTestNoDevice");
    public static string AppBridgeTestUnreachable => Table.Get("AppBridgeTestUnreachable");
    public static string AppBridgeTestError => Table.Get("AppBridgeTestError");
    /// <summary>
    /// The three AppBridgeError texts are plain lookups with no detail value, unlike the QR text
    /// above, which takes an argument.
    /// </summary>
    public static string AppBridgeErrorInvalidPin => Table.Get("AppBridgeErrorInvalidPin");
    public static string AppBridgeErrorRateLimited => Table.Get("AppBridgeErrorRateLimited");
    public static string AppBridgeErrorNetwork => Table.Get("AppBridgeErrorNetwork");

    // ---- fingerprint confirmation + channel security ----
    public static string AppBridgeFpTitle => Table.Get("AppBridgeFpTitle");
    /// <summary>
    /// Passes one positional argument. AppBridgeFpMatch, AppBridgeFpMismatch and
    /// AppBridgeFpRejected below take none.
    /// </summary>
    public static string AppBridgeFpBody(object arg1) => Table.FormatPositional("AppBridgeFpBody", arg1);
    public static string AppBridgeFpMatch => Table.Get("AppBridgeFpMatch");
    public static string AppBridgeFpMismatch => Table.Get("AppBridgeFpMismatch");
    public static string AppBridgeFpRejected => Table.Get("AppBridgeFpRejected");
    public static string AppBridgeInsecure => Table.Get("AppBridgeInsecure");
    /// <summary>
    /// AppBridgeSecure carries one positional value, while AppBridgeInsecure carries none.
    /// </summary>
    public static string AppBridgeSecure(object arg1) => Table.FormatPositional("AppBridgeSecure", arg1);
    public static string AppBridgeErrorOldBridge => Table.Get("AppBridgeErrorOldBridge");
    public static string AppBridgeErrorNoSecure => Table.Get("AppBridgeErrorNoSecure");

    // ---- Bridge certificate changes + device menu ----
    public static string AppBridgeFpChangedDuringPair => Table.Get("AppBridgeFpChangedDuringPair");
    public static string AppBridgeFpEchoAbandoned => Table.Get("AppBridgeFpEchoAbandoned");
    public static string AppBridgeFpEchoLeft => Table.Get("AppBridgeFpEchoLeft");
    public static string AppBridgeCertChanged => Table.Get("AppBridgeCertChanged");
    /// <summary>
    /// The body takes one positional argument; the title AppBridgeCertChanged and
    /// AppBridgeRepairAction take nothing.
    /// </summary>
    public static string AppBridgeCertChangedBody(object arg1) => Table.FormatPositional("AppBridgeCertChangedBody", arg1);
    public static string AppBridgeRepairAction => Table.Get("AppBridgeRepairAction");
    public static string AppDeviceMenu => Table.Get("AppDeviceMenu");

    // ---- AppAuth self-update ----
    public static string UpdateAvailable(object arg1, object arg2) => Table.FormatPositional("UpdateAvailable", arg1, arg2);
    public static string UpdateLater => Table.Get("UpdateLater");
    /// <summary>
    /// The Update texts use FormatPositional, so argument order is the only link to the template;
    /// UpdateDownloading(x) sends x first.
    /// </summary>
    public static string UpdateDownloading(object arg1) => Table.FormatPositional("UpdateDownloading", arg1);
    public static string UpdateInstall => Table.Get("UpdateInstall");
    public static string UpdateInstalling => Table.Get("UpdateInstalling");
    public static string UpdateFailed(object arg1) => Table.FormatPositional("UpdateFailed", arg1);
    public static string UpdateRetry => Table.Get("UpdateRetry");
    public static string UpdateClose => Table.Get("UpdateClose");
    /// <summary>
    /// Takes one positional value. UpdateDoneTitle below takes two, arg1 then arg2.
    /// </summary>
    public static string UpdateUpToDate(object arg1) => Table.FormatPositional("UpdateUpToDate", arg1);
    public static string UpdateErrChecksum => Table.Get("UpdateErrChecksum");
    public static string UpdateErrNetwork => Table.Get("UpdateErrNetwork");
    public static string UpdateErrStorage => Table.Get("UpdateErrStorage");
    /// <summary>
    /// Both parameters are object, so UpdateDoneTitle(b, a) compiles just like (a, b) but swaps the
    /// two slots; callers must keep the order.
    /// </summary>
    public static string UpdateDoneTitle(object arg1, object arg2) => Table.FormatPositional("UpdateDoneTitle", arg1, arg2);

    // ---- manual self-update check ----
    public static string UpdateChecking => Table.Get("UpdateChecking");
    public static string UpdateCheck => Table.Get("UpdateCheck");
    /// <summary>
    /// UpdateVersion and UpdateViaStore each send one positional argument; UpdateChecking,
    /// UpdateCheck and UpdateBusy are plain lookups.
    /// </summary>
    public static string UpdateVersion(object arg1) => Table.FormatPositional("UpdateVersion", arg1);
    public static string UpdateViaStore(object arg1) => Table.FormatPositional("UpdateViaStore", arg1);
    public static string UpdateBusy => Table.Get("UpdateBusy");

    // ---- diagnostic upload call ----
    public static string DiagTitle => Table.Get("DiagTitle");
    /// <summary>
    /// The diagnostic texts go back to labelled pairs. DiagBody(x, y) builds ("name", x) and
    /// ("bridge", y) in that order.
    /// </summary>
    public static string DiagBody(object name, object bridge) => Table.Format("DiagBody", ("name", name), ("bridge", bridge));
    public static string DiagAndBridge => Table.Get("DiagAndBridge");
    public static string DiagNote(object note) => Table.Format("DiagNote", ("note", note));
    public static string DiagExpiresIn(object time) => Table.Format("DiagExpiresIn", ("time", time));
    public static string DiagDecline => Table.Get("DiagDecline");
    public static string DiagSend => Table.Get("DiagSend");
    public static string DiagSending => Table.Get("DiagSending");
    public static string DiagSent => Table.Get("DiagSent");
    public static string DiagSentBridgeIssue(object reason) => Table.Format("DiagSentBridgeIssue", ("reason", reason));
    public static string DiagFailed(object reason) => Table.Format("DiagFailed", ("reason", reason));
    public static string DiagReasonNoBridge => Table.Get("DiagReasonNoBridge");
    public static string DiagReasonNetwork => Table.Get("DiagReasonNetwork");
    public static string DiagSelfAction => Table.Get("DiagSelfAction");
    /// <summary>
    /// Takes only the bridge value under the label "bridge", the same label DiagBody uses for its
    /// second argument.
    /// </summary>
    public static string DiagSelfBody(object bridge) => Table.Format("DiagSelfBody", ("bridge", bridge));
    public static string DiagSelfWhat => Table.Get("DiagSelfWhat");
    public static string DiagSelfWhatHint => Table.Get("DiagSelfWhatHint");
    /// <summary>
    /// The @ escape lets the C# keyword ref serve as the parameter name; the label passed on is the
    /// plain string "ref".
    /// </summary>
    public static string DiagSelfSent(object @ref) => Table.Format("DiagSelfSent", ("ref", @ref));
    public static string DiagSelfSentHint => Table.Get("DiagSelfSentHint");
    public static string DiagSelfCopy => Table.Get("DiagSelfCopy");
    /// <summary>
    /// Plain lookups like DiagReasonNoBridge and DiagReasonNetwork, so they can be passed as the
    /// reason argument of DiagFailed or DiagSentBridgeIssue.
    /// </summary>
    public static string DiagReasonRateLimited => Table.Get("DiagReasonRateLimited");
    public static string DiagReasonUnavailable => Table.Get("DiagReasonUnavailable");

    // ---- diagnostic upload: delivery progress + per-part result ----
    public static string DiagProgressTitle => Table.Get("DiagProgressTitle");
    public static string DiagProgressHint => Table.Get("DiagProgressHint");
    public static string DiagStepRequest => Table.Get("DiagStepRequest");
    public static string DiagStepComplete => Table.Get("DiagStepComplete");
    public static string DiagPartPos => Table.Get("DiagPartPos");
    public static string DiagPartBridge => Table.Get("DiagPartBridge");
    public static string DiagResultSent => Table.Get("DiagResultSent");
    public static string DiagResultPartial => Table.Get("DiagResultPartial");
    public static string DiagResultFailed => Table.Get("DiagResultFailed");
    public static string DiagPartSent => Table.Get("DiagPartSent");
    public static string DiagPartNotSent => Table.Get("DiagPartNotSent");
    /// <summary>
    /// DiagPartFailed and DiagPartSkipped both label their argument "reason", so one reason value
    /// fits either text.
    /// </summary>
    public static string DiagPartFailed(object reason) => Table.Format("DiagPartFailed", ("reason", reason));
    public static string DiagPartSkipped(object reason) => Table.Format("DiagPartSkipped", ("reason", reason));
    /// <summary>
    /// Two pairs in order, ("host", host) then ("time", time); both are object, so swapping the
    /// arguments goes unnoticed by the compiler.
    /// </summary>
    public static string DiagDestination(object host, object time) => Table.Format("DiagDestination", ("host", host), ("time", time));
    public static string DiagRefLabel => Table.Get("DiagRefLabel");
    public static string DiagRetry => Table.Get("DiagRetry");
    /// <summary>
    /// Wraps a code under the label "code", separate from the reason texts.
    /// </summary>
    public static string DiagCodeLabel(object code) => Table.Format("DiagCodeLabel", ("code", code));
    public static string DiagWhyNetwork => Table.Get("DiagWhyNetwork");
    public static string DiagWhyBridge => Table.Get("DiagWhyBridge");
    public static string DiagWhyUnauthorized => Table.Get("DiagWhyUnauthorized");
    /// <summary>
    /// The only DiagWhy text with an argument: DiagWhyRateLimitedWait(30) passes ("sec", 30), and
    /// the other DiagWhy texts are fixed.
    /// </summary>
    public static string DiagWhyRateLimitedWait(object sec) => Table.Format("DiagWhyRateLimitedWait", ("sec", sec));
    public static string DiagWhyRegion => Table.Get("DiagWhyRegion");
    public static string DiagWhyServiceOff => Table.Get("DiagWhyServiceOff");
    public static string DiagWhyTooLarge => Table.Get("DiagWhyTooLarge");
    public static string DiagWhyExpired => Table.Get("DiagWhyExpired");
    public static string DiagWhyServerReply => Table.Get("DiagWhyServerReply");
    public static string DiagWhyServerError => Table.Get("DiagWhyServerError");
    public static string DiagWhyCancelled => Table.Get("DiagWhyCancelled");
    public static string DiagWhyUnknown => Table.Get("DiagWhyUnknown");

    // ---- local Bridge and devices (Windows) ----
    public static string WinBridgeLocalTitle => Table.Get("WinBridgeLocalTitle");
    /// <summary>
    /// Takes the port under the label "port". The other WinBridge texts are plain lookups.
    /// </summary>
    public static string WinBridgeLocalFound(object port) => Table.Format("WinBridgeLocalFound", ("port", port));
    public static string WinBridgeLocalMissing => Table.Get("WinBridgeLocalMissing");
    public static string WinBridgeLocalConnected => Table.Get("WinBridgeLocalConnected");
    public static string WinBridgeDevicesEmpty => Table.Get("WinBridgeDevicesEmpty");
    public static string WinBridgeDevicesFailed => Table.Get("WinBridgeDevicesFailed");
    public static string WinBridgeRefresh => Table.Get("WinBridgeRefresh");
    /// <summary>
    /// The four WinBridgeState texts are separate keys, so each state can be reworded without
    /// affecting the others.
    /// </summary>
    public static string WinBridgeStateReady => Table.Get("WinBridgeStateReady");
    public static string WinBridgeStateWarning => Table.Get("WinBridgeStateWarning");
    public static string WinBridgeStateError => Table.Get("WinBridgeStateError");
    public static string WinBridgeStateOffline => Table.Get("WinBridgeStateOffline");
    /// <summary>
    /// A plain lookup like its neighbours, keyed "WinBridgeRoleFiscal".
    /// </summary>
    public static string WinBridgeRoleFiscal => Table.Get("WinBridgeRoleFiscal");
}
