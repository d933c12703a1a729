// Стабильные идентификаторы для текстов ЭТОГО приложения.
using System.Runtime.CompilerServices;
using Garvora.UI.Localization;

namespace DravaTra.App.Strings;

public static partial class PosAppStrings
{
    /// <summary>
    /// Exposes this application's user-facing texts as static members of the partial class
    /// PosAppStrings, each resolved through Table by a fixed string key. Members without parameters
    /// are expression-bodied properties that call Table.Get on every read, so nothing is cached at
    /// this level. Members that take arguments hand each value to Table.Format as a name-and-value
    /// pair, and one of them, WinBridgeDone, uses Table.FormatPositional instead. A module
    /// initializer passes Table to GarvoraStrings.Register before any of these members can be read.
    /// Every key literal repeats its member's name exactly, so renaming a property leaves the
    /// lookup intact, while editing the literal changes which entry is fetched.
    /// </summary>
    public static string WinBridgeRoleTerminal => Table.Get("WinBridgeRoleTerminal");
    public static string WinBridgeRoleReceiptPrinter => Table.Get("WinBridgeRoleReceiptPrinter");
    public static string WinBridgeRoleKitchenPrinter => Table.Get("WinBridgeRoleKitchenPrinter");
    public static string WinBridgeRoleLabelPrinter => Table.Get("WinBridgeRoleLabelPrinter");
    public static string WinBridgeRolePrinter => Table.Get("WinBridgeRolePrinter");
    public static string WinBridgeRoleDrawer => Table.Get("WinBridgeRoleDrawer");
    public static string WinBridgeRoleScale => Table.Get("WinBridgeRoleScale");
    public static string WinBridgeRoleScanner => Table.Get("WinBridgeRoleScanner");
    public static string WinBridgeRoleDisplay => Table.Get("WinBridgeRoleDisplay");
    public static string WinBridgeRoleEgais => Table.Get("WinBridgeRoleEgais");
    public static string WinBridgeRolePour => Table.Get("WinBridgeRolePour");
    public static string WinBridgeRoleOther => Table.Get("WinBridgeRoleOther");
    /// <summary>
    /// Each property re-evaluates Table.Get on every access. A caller that stores the returned
    /// string keeps the text as it was at that moment, and a caller that reads the property again
    /// gets whatever Table returns then.
    /// </summary>
    public static string WinBridgeLanConnect => Table.Get("WinBridgeLanConnect");
    public static string WinBridgeLanNone => Table.Get("WinBridgeLanNone");
    public static string WinBridgeLanBackup(object host) => Table.Format("WinBridgeLanBackup", ("host", host));
    public static string WinBridgeCardNoBridge => Table.Get("WinBridgeCardNoBridge");
    public static string WinBridgeInstall => Table.Get("WinBridgeInstall");
    public static string WinBridgeLanTitle => Table.Get("WinBridgeLanTitle");
    /// <summary>
    /// The key literal has to stay identical to the member name to keep the convention the whole
    /// class follows. A typo here compiles without complaint, because the key is only a string and
    /// is never checked against the member.
    /// </summary>
    public static string WinTakingPending => Table.Get("WinTakingPending");
    public static string WinScanHidHint => Table.Get("WinScanHidHint");
    public static string WinAutonomyLevelTpm => Table.Get("WinAutonomyLevelTpm");
    public static string WinAutonomyLevelSoftwareWindows => Table.Get("WinAutonomyLevelSoftwareWindows");
    /// <summary>
    /// WinRefundUnfinished and the three WinRefundPhase texts that follow are separate keys with no
    /// parameters. Choosing which phase text to show happens in calling code, not here.
    /// </summary>
    public static string WinRefundUnfinished => Table.Get("WinRefundUnfinished");
    public static string WinRefundPhaseRegistry => Table.Get("WinRefundPhaseRegistry");
    public static string WinRefundPhaseCash => Table.Get("WinRefundPhaseCash");
    public static string WinRefundPhaseFiscal => Table.Get("WinRefundPhaseFiscal");
    public static string WinRefundContinue => Table.Get("WinRefundContinue");
    public static string WinRefundDiscard => Table.Get("WinRefundDiscard");
    public static string WinRefundIncomplete => Table.Get("WinRefundIncomplete");
    public static string WinRefundUncertain => Table.Get("WinRefundUncertain");
    public static string WinCmdPark => Table.Get("WinCmdPark");
    public static string WinCmdSynced => Table.Get("WinCmdSynced");
    public static string WinStationSetOff => Table.Get("WinStationSetOff");
    /// <summary>
    /// The names in these pairs, "time", "date" and "error", are what Table.Format receives
    /// together with each value. Renaming a C# parameter does not change them, but editing the
    /// quoted name inside a pair does.
    /// </summary>
    public static string WinAutonomyRenewAuto(object time) => Table.Format("WinAutonomyRenewAuto", ("time", time));
    public static string WinAutonomyRenewSignIn(object date) => Table.Format("WinAutonomyRenewSignIn", ("date", date));
    public static string WinAutonomyRenewFailed(object error) => Table.Format("WinAutonomyRenewFailed", ("error", error));
    /// <summary>
    /// The count arrives as object, so an int, a long or a preformatted string all compile.
    /// Anything that depends on the number, such as plural forms, is up to Table.Format and the
    /// stored text.
    /// </summary>
    public static string WinAutonomyStorageLowDays(object n) => Table.Format("WinAutonomyStorageLowDays", ("n", n));
    /// <summary>
    /// This member passes three pairs in a fixed order. For example, WinAutonomyDrain(3, 10,
    /// "14:05") produces ("done", 3), ("total", 10), ("time", "14:05"). Because each value is
    /// labelled by name, swapping done and total at the call site still compiles but attaches the
    /// wrong numbers to the wrong names.
    /// </summary>
    public static string WinAutonomyDrain(object done, object total, object time) => Table.Format("WinAutonomyDrain", ("done", done), ("total", total), ("time", time));
    public static string WinAutonomyDrainWaiting(object n) => Table.Format("WinAutonomyDrainWaiting", ("n", n));
    public static string WinWorkspaceCurrent(object name) => Table.Format("WinWorkspaceCurrent", ("name", name));
    public static string WinWorkspaceHint => Table.Get("WinWorkspaceHint");
    public static string WinDesignInBrowserHint => Table.Get("WinDesignInBrowserHint");
    /// <summary>
    /// The url value goes to Table.Format unchanged, so any escaping or shortening needed for
    /// display has to happen before this call.
    /// </summary>
    public static string WinDesignBrowserFailed(object url) => Table.Format("WinDesignBrowserFailed", ("url", url));
    public static string WinTouchScreenTitle => Table.Get("WinTouchScreenTitle");
    /// <summary>
    /// The state argument is an object like every other parameter here. Nothing in this member ties
    /// it to the WinTouchState texts on the following lines.
    /// </summary>
    public static string WinTouchHint(object state) => Table.Format("WinTouchHint", ("state", state));
    public static string WinTouchStateTouch => Table.Get("WinTouchStateTouch");
    public static string WinTouchStateDesktop => Table.Get("WinTouchStateDesktop");
    public static string WinFunctionPadName => Table.Get("WinFunctionPadName");
    public static string WinCustomerScreenTitle => Table.Get("WinCustomerScreenTitle");
    public static string WinCustomerScreenOn => Table.Get("WinCustomerScreenOn");
    /// <summary>
    /// WinCustomerScreenMonitor, WinCustomerScreenShown, WinCustomerScreenFirstShown,
    /// WinCustomerScreenTestItem and WinCustomerScreenTouchHome all use the same pair name "n"
    /// under different keys. Each one reaches its own entry in Table.
    /// </summary>
    public static string WinCustomerScreenMonitor(object n) => Table.Format("WinCustomerScreenMonitor", ("n", n));
    public static string WinCustomerScreenShown(object n) => Table.Format("WinCustomerScreenShown", ("n", n));
    public static string WinCustomerScreenNoMonitor => Table.Get("WinCustomerScreenNoMonitor");
    public static string WinCustomerScreenStandalone => Table.Get("WinCustomerScreenStandalone");
    public static string WinCustomerScreenOffHint => Table.Get("WinCustomerScreenOffHint");
    public static string WinCustomerScreenMirrored => Table.Get("WinCustomerScreenMirrored");
    public static string WinCustomerScreenExtend => Table.Get("WinCustomerScreenExtend");
    public static string WinCustomerScreenExtendFailed => Table.Get("WinCustomerScreenExtendFailed");
    public static string WinCustomerScreenExtendLinux => Table.Get("WinCustomerScreenExtendLinux");
    public static string WinCustomerScreenFirstShown(object n) => Table.Format("WinCustomerScreenFirstShown", ("n", n));
    public static string WinCustomerScreenSwap => Table.Get("WinCustomerScreenSwap");
    public static string WinCustomerScreenTurnOff => Table.Get("WinCustomerScreenTurnOff");
    public static string WinCustomerScreenIdentify => Table.Get("WinCustomerScreenIdentify");
    public static string WinCustomerScreenTest => Table.Get("WinCustomerScreenTest");
    public static string WinCustomerScreenTestItem(object n) => Table.Format("WinCustomerScreenTestItem", ("n", n));
    public static string WinCustomerScreenTouchHome(object n) => Table.Format("WinCustomerScreenTouchHome", ("n", n));
    public static string WinCustomerScreenNotNow => Table.Get("WinCustomerScreenNotNow");
    public static string WinBridgeOfferTitle => Table.Get("WinBridgeOfferTitle");
    public static string WinBridgeOfferBody => Table.Get("WinBridgeOfferBody");
    public static string WinBridgeOfferPrint => Table.Get("WinBridgeOfferPrint");
    public static string WinBridgeOfferFiscal => Table.Get("WinBridgeOfferFiscal");
    public static string WinBridgeOfferThisPc => Table.Get("WinBridgeOfferThisPc");
    public static string WinBridgeInstallAction => Table.Get("WinBridgeInstallAction");
    /// <summary>
    /// The four WinBridgeStep texts are independent lookups. Their order in this file has no effect
    /// on the order in which they are shown.
    /// </summary>
    public static string WinBridgeStepDownload => Table.Get("WinBridgeStepDownload");
    public static string WinBridgeStepInstall => Table.Get("WinBridgeStepInstall");
    public static string WinBridgeStepStart => Table.Get("WinBridgeStepStart");
    public static string WinBridgeStepPair => Table.Get("WinBridgeStepPair");
    /// <summary>
    /// This is the only member that calls Table.FormatPositional. Its argument goes in by position
    /// with no name attached. Changing it to Table.Format would require a name and would change how
    /// the stored text gets its value.
    /// </summary>
    public static string WinBridgeDone(object arg1) => Table.FormatPositional("WinBridgeDone", arg1);
    public static string WinBridgeNeedOwner => Table.Get("WinBridgeNeedOwner");
    /// <summary>
    /// Each WinBridgeFail key is a separate parameterless text, so a failure message here carries
    /// no error detail. Compare WinAutonomyRenewFailed, which does pass an error value.
    /// </summary>
    public static string WinBridgeFailNetwork => Table.Get("WinBridgeFailNetwork");
    public static string WinBridgeFailVerify => Table.Get("WinBridgeFailVerify");
    public static string WinBridgeFailInstall => Table.Get("WinBridgeFailInstall");
    public static string WinBridgeFailNoStart => Table.Get("WinBridgeFailNoStart");
    public static string WinBridgeFailPair => Table.Get("WinBridgeFailPair");
    public static string WinBridgeStoreWait => Table.Get("WinBridgeStoreWait");
    public static string WinBridgeLinuxHint => Table.Get("WinBridgeLinuxHint");
    public static string WinBridgeCopy => Table.Get("WinBridgeCopy");
    public static string WinBridgeOpenSite => Table.Get("WinBridgeOpenSite");
    public static string WinBridgeWaiting => Table.Get("WinBridgeWaiting");
    public static string WinPosForgetMe => Table.Get("WinPosForgetMe");
    public static string WinPosForgetMeHint => Table.Get("WinPosForgetMeHint");
    public static string WinPosForgetMeConfirm => Table.Get("WinPosForgetMeConfirm");
    public static string WinUpdateRestart => Table.Get("WinUpdateRestart");
    public static string WinUpdateRunCommand => Table.Get("WinUpdateRunCommand");
    public static string WinUpdateErrInstaller => Table.Get("WinUpdateErrInstaller");
    /// <summary>
    /// The WinPosReconcile issued and charged texts come in opposite pairs, each with its own key,
    /// so the negative wording is stored rather than built by combining strings.
    /// </summary>
    public static string WinPosReconcileIssued => Table.Get("WinPosReconcileIssued");
    public static string WinPosReconcileNotIssued => Table.Get("WinPosReconcileNotIssued");
    public static string WinPosReconcileCharged => Table.Get("WinPosReconcileCharged");
    public static string WinPosReconcileNotCharged => Table.Get("WinPosReconcileNotCharged");
    public static string WinPosReconcileJournal => Table.Get("WinPosReconcileJournal");
    public static string WinPosReconcileCashierNote => Table.Get("WinPosReconcileCashierNote");
    public static string WinPosReconcileTitle => Table.Get("WinPosReconcileTitle");
    /// <summary>
    /// The outcome value is inserted into the question text through Table.Format under the name
    /// "outcome". A caller might pass one of the reconcile texts above, but nothing in this file
    /// requires that.
    /// </summary>
    public static string WinPosReconcileAsk(object outcome) => Table.Format("WinPosReconcileAsk", ("outcome", outcome));
    public static string WinPosReconcileEvidence => Table.Get("WinPosReconcileEvidence");
    public static string WinPosReconcileReasonJournal => Table.Get("WinPosReconcileReasonJournal");
    public static string WinPosReconcileReasonIncomplete => Table.Get("WinPosReconcileReasonIncomplete");
    public static string WinPosReconcileReasonTerminal => Table.Get("WinPosReconcileReasonTerminal");
    public static string WinPosReconcileEvidenceRequired => Table.Get("WinPosReconcileEvidenceRequired");
    /// <summary>
    /// WinPosReconcileEvidenceRequired and WinPosReconcileEvidenceTooLong hold only message text.
    /// No length limit or emptiness rule is enforced in this file.
    /// </summary>
    public static string WinPosReconcileEvidenceTooLong => Table.Get("WinPosReconcileEvidenceTooLong");
    public static string WinPosReconcileAwaitingJournal => Table.Get("WinPosReconcileAwaitingJournal");
    public static string WinPosReconciledByJournal => Table.Get("WinPosReconciledByJournal");
    /// <summary>
    /// The text argument is passed as is under the name "text". Whatever the caller supplies is
    /// handed straight to Table.Format.
    /// </summary>
    public static string WinPosReconcileEvidenceShown(object text) => Table.Format("WinPosReconcileEvidenceShown", ("text", text));
    /// <summary>
    /// These members share the pair name "name" but use distinct keys. For example,
    /// PosEgaisScanMark("X") and PosEgaisScanBottle("X") format the same value against two
    /// different entries.
    /// </summary>
    public static string PosEgaisScanMark(object name) => Table.Format("PosEgaisScanMark", ("name", name));
    public static string PosEgaisScanBottle(object name) => Table.Format("PosEgaisScanBottle", ("name", name));
    public static string PosEgaisMarkNoTarget => Table.Get("PosEgaisMarkNoTarget");
    public static string PosEgaisMarkDuplicate => Table.Get("PosEgaisMarkDuplicate");
    public static string PosEgaisMarkAttached(object name) => Table.Format("PosEgaisMarkAttached", ("name", name));
    public static string PosEgaisWrongKind(object name) => Table.Format("PosEgaisWrongKind", ("name", name));
    public static string PosEgaisOffline(object name) => Table.Format("PosEgaisOffline", ("name", name));
    public static string PosMarkingKktUnsupported(object name) => Table.Format("PosMarkingKktUnsupported", ("name", name));
    public static string PosMarkingSplitRefused(object name) => Table.Format("PosMarkingSplitRefused", ("name", name));
    public static string PosMarkingWeighedRefused(object name) => Table.Format("PosMarkingWeighedRefused", ("name", name));
    public static string PosEgaisEanMissing(object name) => Table.Format("PosEgaisEanMissing", ("name", name));
    public static string PosEgaisPortion(object name) => Table.Format("PosEgaisPortion", ("name", name));
    public static string PosEgaisTare(object name) => Table.Format("PosEgaisTare", ("name", name));
    public static string PosEgaisAlcCodeMissing(object name) => Table.Format("PosEgaisAlcCodeMissing", ("name", name));
    /// <summary>
    /// Two named pairs go in, ("name", name) and ("date", date). The date is an object, so any date
    /// formatting is up to Table.Format unless the caller passes a ready-made string.
    /// </summary>
    public static string PosEgaisLicenseExpired(object name, object date) => Table.Format("PosEgaisLicenseExpired", ("name", name), ("date", date));
    /// <summary>
    /// The from and to values are forwarded in that order under the names "from" and "to". They are
    /// labelled by name, so which value fills which slot follows the names, not the argument order.
    /// </summary>
    public static string PosEgaisSaleBanned(object from, object to) => Table.Format("PosEgaisSaleBanned", ("from", from), ("to", to));
    public static string PosEgaisAgeRequired => Table.Get("PosEgaisAgeRequired");
    public static string PosEgaisBelowMrc(object name) => Table.Format("PosEgaisBelowMrc", ("name", name));
    public static string PosEgaisFiscalUnavailable => Table.Get("PosEgaisFiscalUnavailable");
    public static string PosEgaisFiscalRejected(object error) => Table.Format("PosEgaisFiscalRejected", ("error", error));
    public static string WinAskNewOrderTitle => Table.Get("WinAskNewOrderTitle");
    public static string WinAskSignOutTitle => Table.Get("WinAskSignOutTitle");
    /// <summary>
    /// WinAskSignOutLines and WinAskSignOutQueued each pass one count under the name "n". They are
    /// separate keys, so each can word its count differently.
    /// </summary>
    public static string WinAskSignOutLines(object n) => Table.Format("WinAskSignOutLines", ("n", n));
    public static string WinAskSignOutQueued(object n) => Table.Format("WinAskSignOutQueued", ("n", n));
    public static string WinAskSignOutShift => Table.Get("WinAskSignOutShift");
    public static string WinAskStay => Table.Get("WinAskStay");
    public static string WinTouchDecrease => Table.Get("WinTouchDecrease");
    public static string WinTouchIncrease => Table.Get("WinTouchIncrease");
    public static string WinTouchRemoveLine(object name) => Table.Format("WinTouchRemoveLine", ("name", name));
    public static string WinScreenSizeTitle => Table.Get("WinScreenSizeTitle");
    public static string WinScreenSizeFromModel => Table.Get("WinScreenSizeFromModel");
    public static string WinScreenSizeManual => Table.Get("WinScreenSizeManual");
    public static string WinScreenSizeEstimated => Table.Get("WinScreenSizeEstimated");
    /// <summary>
    /// Two named values reach Table.Format, "passport" and "manual". Passing them in the wrong
    /// order at the call site would label each size with the other's name.
    /// </summary>
    public static string WinScreenSizeConflict(object passport, object manual) => Table.Format("WinScreenSizeConflict", ("passport", passport), ("manual", manual));
    public static string WinScreenSizePhone => Table.Get("WinScreenSizePhone");
    public static string WinScreenSizeSmallTablet => Table.Get("WinScreenSizeSmallTablet");
    public static string WinScreenSizeTablet => Table.Get("WinScreenSizeTablet");
    public static string WinScreenSizeTerminal => Table.Get("WinScreenSizeTerminal");
    public static string WinScreenSizeMonitor => Table.Get("WinScreenSizeMonitor");
    public static string WinScreenDiagLabel => Table.Get("WinScreenDiagLabel");
    public static string WinScreenDiagPlaceholder => Table.Get("WinScreenDiagPlaceholder");
    public static string WinScreenDiagSave => Table.Get("WinScreenDiagSave");
    public static string WinScreenDiagClear => Table.Get("WinScreenDiagClear");
    public static string WinScreenDiagManual => Table.Get("WinScreenDiagManual");
    public static string WinScreenDiagPassport => Table.Get("WinScreenDiagPassport");
    public static string WinScreenDiagHint => Table.Get("WinScreenDiagHint");
    /// <summary>
    /// The min and max values are passed in by the caller, so this text holds no bounds of its own.
    /// For example, WinScreenDiagInvalid(5, 100) sends ("min", 5) and ("max", 100).
    /// </summary>
    public static string WinScreenDiagInvalid(object min, object max) => Table.Format("WinScreenDiagInvalid", ("min", min), ("max", max));
    public static string WinScreenDiagFailed => Table.Get("WinScreenDiagFailed");
    public static string WinWorkstationLockTitle => Table.Get("WinWorkstationLockTitle");
    public static string WinWorkstationLockMenu(object state) => Table.Format("WinWorkstationLockMenu", ("state", state));
    public static string WinWorkstationOn => Table.Get("WinWorkstationOn");
    public static string WinWorkstationOff => Table.Get("WinWorkstationOff");
    public static string WinWorkstationStateOff => Table.Get("WinWorkstationStateOff");
    public static string WinWorkstationStateLocked => Table.Get("WinWorkstationStateLocked");
    /// <summary>
    /// WinWorkstationStateMaintenance and WinWorkstationMaintenanceBar both use the pair name
    /// "minutes" under different keys, so the same value can appear in two differently worded
    /// texts.
    /// </summary>
    public static string WinWorkstationStateMaintenance(object minutes) => Table.Format("WinWorkstationStateMaintenance", ("minutes", minutes));
    public static string WinWorkstationLockHint => Table.Get("WinWorkstationLockHint");
    public static string WinWorkstationAdminHint => Table.Get("WinWorkstationAdminHint");
    /// <summary>
    /// The chord value is forwarded under the name "chord". Both this member and
    /// WinWorkstationSignInFirst take it as an object, so a caller can pass a preformatted
    /// key-combination string.
    /// </summary>
    public static string WinWorkstationMaintenanceHint(object chord) => Table.Format("WinWorkstationMaintenanceHint", ("chord", chord));
    public static string WinWorkstationMaintenance => Table.Get("WinWorkstationMaintenance");
    public static string WinWorkstationRelock => Table.Get("WinWorkstationRelock");
    public static string WinWorkstationMaintenanceBar(object minutes) => Table.Format("WinWorkstationMaintenanceBar", ("minutes", minutes));
    public static string WinWorkstationAutostart => Table.Get("WinWorkstationAutostart");
    public static string WinWorkstationAutostartUnknown => Table.Get("WinWorkstationAutostartUnknown");
    public static string WinWorkstationAutostartRefused => Table.Get("WinWorkstationAutostartRefused");
    public static string WinWorkstationOsTitle => Table.Get("WinWorkstationOsTitle");
    public static string WinWorkstationOsHint => Table.Get("WinWorkstationOsHint");
    public static string WinWorkstationOsOn(object mode) => Table.Format("WinWorkstationOsOn", ("mode", mode));
    public static string WinWorkstationOsOff => Table.Get("WinWorkstationOsOff");
    public static string WinWorkstationOsSave => Table.Get("WinWorkstationOsSave");
    /// <summary>
    /// The path and error values are inserted as given, under the names "path" and "error". No
    /// trimming or shortening happens in these members.
    /// </summary>
    public static string WinWorkstationOsSaved(object path) => Table.Format("WinWorkstationOsSaved", ("path", path));
    public static string WinWorkstationOsSaveFailed(object error) => Table.Format("WinWorkstationOsSaveFailed", ("error", error));
    public static string WinWorkstationHookFailed => Table.Get("WinWorkstationHookFailed");
    public static string WinWorkstationSecondMonitor => Table.Get("WinWorkstationSecondMonitor");
    public static string WinWorkstationSignInFirst(object chord) => Table.Format("WinWorkstationSignInFirst", ("chord", chord));
    /// <summary>
    /// This is the last entry. The module initializer below registers Table once for the whole
    /// module, so adding more members here needs no further registration step.
    /// </summary>
    public static string WinWorkstationLinuxLimit => Table.Get("WinWorkstationLinuxLimit");

    /// <summary>
    /// A module initializer runs once, before any other code in this module runs. That means Table
    /// is handed to GarvoraStrings.Register before any property above can be read. The language
    /// requires this method to stay static, parameterless, void-returning, non-generic and at least
    /// internal. Making it private or adding a parameter stops the build.
    /// </summary>
    [ModuleInitializer]
    internal static void RegisterTable() => GarvoraStrings.Register(Table);
}
