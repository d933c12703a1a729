using Garvora.UI.Localization;

namespace DravaTra.App.Strings;

/// <summary>
/// <c>PosAppStrings</c> — DravaTra.App's own translation table, over
/// <see cref="GarvoraStringTable"/>. These are strings about the POS APP
/// (screens, windows, the layout editor).
///
/// Usage: <c>PosAppStrings.DesignModeTitle(workspace, target)</c>. Keys are
/// English; formatted entries take named parameters.
/// </summary>
public static partial class PosAppStrings
{
    // ---- Who enters design mode ---------------------------------------------
    // Humanized — NEVER a raw code in the UI.

    public static string DesignModeEntryTitle => Table.Get("DesignModeEntryTitle");
    /// <summary>
    /// The key literal matches the member name throughout this class, but the lookup goes by the
    /// literal, not the member. Renaming a property alone leaves its text unchanged, while a
    /// changed literal needs a matching entry in the table.
    /// </summary>
    public static string DesignModeEntryHere => Table.Get("DesignModeEntryHere");
    public static string DesignModeEntryHereHint => Table.Get("DesignModeEntryHereHint");
    public static string DesignModeEntrySite => Table.Get("DesignModeEntrySite");
    public static string DesignModeEntrySiteHint => Table.Get("DesignModeEntrySiteHint");
    public static string DesignModeEntryManagerOnly => Table.Get("DesignModeEntryManagerOnly");
    /// <summary>Approval button on the gate.</summary>
    public static string DesignModeEntryApprove => Table.Get("DesignModeEntryApprove");
    /// <summary>
    /// The two blocked-entry texts take no arguments, so they cannot name the payment or device
    /// involved. Any such detail has to come from elsewhere on the screen.
    /// </summary>
    public static string DesignModeEntryBlockedPayment => Table.Get("DesignModeEntryBlockedPayment");
    public static string DesignModeEntryBlockedDevice => Table.Get("DesignModeEntryBlockedDevice");
    public static string DesignModeEntryUnsavedTitle => Table.Get("DesignModeEntryUnsavedTitle");
    /// <summary>
    /// This belongs to the unsaved-work prompt headed by DesignModeEntryUnsavedTitle, and
    /// DesignModeEntryStay on the next line is the other choice shown there.
    /// </summary>
    public static string DesignModeEntrySaveBill => Table.Get("DesignModeEntrySaveBill");
    public static string DesignModeEntryStay => Table.Get("DesignModeEntryStay");

    // ---- Resume an in-progress editing session -----------------------------
    public static string DesignModeResumeTitle => Table.Get("DesignModeResumeTitle");
    /// <summary>
    /// The values are passed as named pairs, so the text may place count, date and workspace in any
    /// order for each language, and the parameter order here does not matter to translators. Each
    /// pair name must match a placeholder in the stored text exactly. Renaming "count" on only one
    /// side leaves that placeholder unfilled.
    /// </summary>
    public static string DesignModeResumeBody(object count, object date, object workspace) =>
        Table.Format("DesignModeResumeBody", ("count", count), ("date", date), ("workspace", workspace));
    public static string DesignModeResumeContinue => Table.Get("DesignModeResumeContinue");
    public static string DesignModeResumeDiscard => Table.Get("DesignModeResumeDiscard");

    // ---- Frame: badge, view toggle, tools ----------------------------------
    /// <summary>Badge of the design overlay. <c>target</c> tells what is being
    /// edited; <c>workspace</c> is the active profile name.</summary>
    public static string DesignModeTitle(object workspace, object target) =>
        Table.Format("DesignModeTitle", ("workspace", workspace), ("target", target));
    /// <summary>
    /// This is a plain text with no placeholders, in the same group as DesignModeTitle, whose
    /// target argument is an object filled by the caller.
    /// </summary>
    public static string DesignModeTargetDevice => Table.Get("DesignModeTargetDevice");
    public static string DesignModeTargetWorkspace => Table.Get("DesignModeTargetWorkspace");
    /// <summary>Sample mode indicator.</summary>
    public static string DesignModeSample => Table.Get("DesignModeSample");
    public static string DesignModeSampleHint => Table.Get("DesignModeSampleHint");
    public static string DesignModeWindow => Table.Get("DesignModeWindow");
    public static string DesignModeViewScreen => Table.Get("DesignModeViewScreen");
    public static string DesignModeViewList => Table.Get("DesignModeViewList");
    public static string DesignModeUndo => Table.Get("DesignModeUndo");
    public static string DesignModeRedo => Table.Get("DesignModeRedo");
    /// <summary>
    /// Being a getter expression, each access performs the lookup again rather than caching the
    /// text. A change of the active cashier's language therefore shows up on the next read, with no
    /// reload of this class.
    /// </summary>
    public static string DesignModeUndoNamed(object action) =>
        Table.Format("DesignModeUndoNamed", ("action", action));
    public static string DesignModeAdd => Table.Get("DesignModeAdd");
    public static string DesignModeMore => Table.Get("DesignModeMore");
    /// <summary>
    /// The count is taken as object and handed over untouched. Any number formatting or choice
    /// between singular and plural wording rests with the table and the stored text, not with this
    /// member. Zero is passed through like any other value.
    /// </summary>
    public static string DesignModeWarnings(object count) =>
        Table.Format("DesignModeWarnings", ("count", count));
    public static string DesignModeDefer => Table.Get("DesignModeDefer");
    public static string DesignModeCancel => Table.Get("DesignModeCancel");
    public static string DesignModeSave => Table.Get("DesignModeSave");
    /// <summary>Pin for the lateral bar: docked down.</summary>
    public static string DesignModeBarDockDown => Table.Get("DesignModeBarDockDown");
    /// <summary>Pin for the lateral bar: docked up.</summary>
    public static string DesignModeBarDockUp => Table.Get("DesignModeBarDockUp");

    /// <summary>Action-list zone summary: shown/total.</summary>
    public static string DesignModeZoneCount(object shown, object total) =>
        Table.Format("DesignModeZoneCount", ("shown", shown), ("total", total));

    // ---- Action-list accessibility -----------------------------------------
    /// <summary>A11y name of a visible element row: name, zone, position and
    /// count, so a screen reader conveys the structure the canvas shows.</summary>
    public static string DesignModeA11yElement(object name, object zone, object pos, object count) =>
        Table.Format("DesignModeA11yElement",
            ("name", name), ("zone", zone), ("pos", pos), ("count", count));
    /// <summary>When the element is the current selection.</summary>
    public static string DesignModeA11ySelected(object name) =>
        Table.Format("DesignModeA11ySelected", ("name", name));
    /// <summary>When it is hidden on the current screen.</summary>
    public static string DesignModeA11yHidden(object name) =>
        Table.Format("DesignModeA11yHidden", ("name", name));
    /// <summary>Name of a zone heading row.</summary>
    public static string DesignModeA11yZone(object zone, object count) =>
        Table.Format("DesignModeA11yZone", ("zone", zone), ("count", count));
    /// <summary>Hint on the lateral panel.</summary>
    public static string DesignModeListHidden(object count) =>
        Table.Format("DesignModeListHidden", ("count", count));
    /// <summary>Hint on the lateral panel.</summary>
    public static string DesignModeListOtherZone => Table.Get("DesignModeListOtherZone");
    /// <summary>
    /// These navigation labels for the action list are fixed texts, and none of them takes the
    /// element name.
    /// </summary>
    public static string DesignModeActPrev => Table.Get("DesignModeActPrev");
    public static string DesignModeActNext => Table.Get("DesignModeActNext");
    public static string DesignModeActUp => Table.Get("DesignModeActUp");
    public static string DesignModeActDown => Table.Get("DesignModeActDown");
    /// <summary>Pickup for moving via the action list.</summary>
    public static string DesignModeActMove => Table.Get("DesignModeActMove");
    /// <summary>Drop of a pending move.</summary>
    public static string DesignModeActPlace => Table.Get("DesignModeActPlace");
    public static string DesignModeActSize => Table.Get("DesignModeActSize");
    public static string DesignModeActIcon => Table.Get("DesignModeActIcon");
    public static string DesignModeActLabel => Table.Get("DesignModeActLabel");
    public static string DesignModeActHide => Table.Get("DesignModeActHide");
    public static string DesignModeActShow => Table.Get("DesignModeActShow");
    public static string DesignModeActRestore => Table.Get("DesignModeActRestore");
    public static string DesignModeActProps => Table.Get("DesignModeActProps");
    public static string DesignModeActSpan => Table.Get("DesignModeActSpan");
    /// <summary>Pad-slot row: reassign the slot.</summary>
    public static string DesignModeActEditButton => Table.Get("DesignModeActEditButton");
    /// <summary>Pad-slot row: empty the slot.</summary>
    public static string DesignModeActRemoveButton => Table.Get("DesignModeActRemoveButton");
    public static string DesignModeActClose => Table.Get("DesignModeActClose");
    /// <summary>Hint shown while a move of <c>name</c> is pending.</summary>
    public static string DesignModePlaceHint(object name) =>
        Table.Format("DesignModePlaceHint", ("name", name));
    /// <summary>Back-out of a half-finished move.</summary>
    public static string DesignModePlaceCancel => Table.Get("DesignModePlaceCancel");
    /// <summary>Size step label: icon only.</summary>
    public static string DesignModeSizeIcon => Table.Get("DesignModeSizeIcon");
    /// <summary>Size step label: small.</summary>
    public static string DesignModeSizeSm => Table.Get("DesignModeSizeSm");
    /// <summary>Size step label: medium.</summary>
    public static string DesignModeSizeMd => Table.Get("DesignModeSizeMd");
    /// <summary>Size step label: large.</summary>
    public static string DesignModeSizeLg => Table.Get("DesignModeSizeLg");
    /// <summary>Size step label: a custom button width, in mm.</summary>
    public static string DesignModeSizeMm(object mm) =>
        Table.Format("DesignModeSizeMm", ("mm", mm));

    // ---- Icon picker --------------------------------------------------------
    public static string DesignModeIconSearch => Table.Get("DesignModeIconSearch");
    /// <summary>Default icon entry.</summary>
    public static string DesignModeIconDefault => Table.Get("DesignModeIconDefault");

    // ---- Label step ---------------------------------------------------------
    /// <summary>Default label entry.</summary>
    public static string DesignModeLabelDefault => Table.Get("DesignModeLabelDefault");
    /// <summary>The field the label step is editing.</summary>
    public static string DesignModeLabelField => Table.Get("DesignModeLabelField");
    /// <summary>One field translated into <c>n</c> languages.</summary>
    public static string DesignModeLabelCount(object n) =>
        Table.Format("DesignModeLabelCount", ("n", n));
    /// <summary>No translation to that language.</summary>
    public static string DesignModeLabelNotTranslated => Table.Get("DesignModeLabelNotTranslated");
    /// <summary>The button shows only the icon, in no language.</summary>
    public static string DesignModeLabelIconOnly => Table.Get("DesignModeLabelIconOnly");
    /// <summary>Confirms the label step.</summary>
    public static string DesignModeLabelDone => Table.Get("DesignModeLabelDone");

    // ---- Library panel ------------------------------------------------------
    /// <summary>Panel title.</summary>
    public static string DesignModeLibTitle => Table.Get("DesignModeLibTitle");
    public static string DesignModeLibSearch => Table.Get("DesignModeLibSearch");
    public static string DesignModeLibAll => Table.Get("DesignModeLibAll");
    public static string DesignModeLibHidden => Table.Get("DesignModeLibHidden");
    public static string DesignModeLibNew => Table.Get("DesignModeLibNew");
    /// <summary>A pad is one of this device's own.</summary>
    public static string DesignModeLibOwn => Table.Get("DesignModeLibOwn");
    public static string DesignModeLibPut => Table.Get("DesignModeLibPut");
    public static string DesignModeLibPutTo => Table.Get("DesignModeLibPutTo");
    public static string DesignModeLibEmpty => Table.Get("DesignModeLibEmpty");
    /// <summary>Footer: start a pad of your own, empty.</summary>
    public static string DesignModeLibOwnNew => Table.Get("DesignModeLibOwnNew");
    /// <summary>The catalogue listing is divided by sections.</summary>
    public static string DesignModeLibBySections => Table.Get("DesignModeLibBySections");

    // ---- Catalogue wizard --------------------------------------------------
    public static string DesignModeCbTitle => Table.Get("DesignModeCbTitle");
    /// <summary>
    /// The step number n goes into the text as given. This member neither checks it against a step
    /// total nor shifts it between zero-based and one-based counting, so callers pass the number
    /// exactly as it should read.
    /// </summary>
    public static string DesignModeCbStep(object n) =>
        Table.Format("DesignModeCbStep", ("n", n));
    public static string DesignModeCbKindDish => Table.Get("DesignModeCbKindDish");
    public static string DesignModeCbKindCategory => Table.Get("DesignModeCbKindCategory");
    public static string DesignModeCbKindQuickSet => Table.Get("DesignModeCbKindQuickSet");
    public static string DesignModeCbKindLink => Table.Get("DesignModeCbKindLink");
    public static string DesignModeCbNoQuickSets => Table.Get("DesignModeCbNoQuickSets");
    public static string DesignModeCbNoLinks => Table.Get("DesignModeCbNoLinks");
    public static string DesignModeCbLimit => Table.Get("DesignModeCbLimit");
    public static string DesignModeCbWhere => Table.Get("DesignModeCbWhere");
    /// <summary>
    /// The label is the caller's own value, so the confirmation names whatever text the caller
    /// hands in. If the caller passes an empty label, the sentence is still built, just with
    /// nothing in that slot.
    /// </summary>
    public static string DesignModeCbRemoveConfirm(object label) =>
        Table.Format("DesignModeCbRemoveConfirm", ("label", label));
    /// <summary>"Back" on the wizard.</summary>
    public static string DesignModeCbBack => Table.Get("DesignModeCbBack");
    /// <summary>"Next" on the wizard.</summary>
    public static string DesignModeCbNext => Table.Get("DesignModeCbNext");
    /// <summary>The wizard's last step.</summary>
    public static string DesignModeCbDone => Table.Get("DesignModeCbDone");

    // ---- Action list --------------------------------------------------------
    public static string DesignModeListTitle => Table.Get("DesignModeListTitle");
    public static string DesignModeListLocate => Table.Get("DesignModeListLocate");
    /// <summary>Tip about the action list.</summary>
    public static string DesignModeHintList => Table.Get("DesignModeHintList");
    /// <summary>Title of the list's view settings panel.</summary>
    public static string DesignModeListViewTitle => Table.Get("DesignModeListViewTitle");
    public static string DesignModeListViewView => Table.Get("DesignModeListViewView");
    public static string DesignModeListViewFields => Table.Get("DesignModeListViewFields");
    public static string DesignModeListViewSort => Table.Get("DesignModeListViewSort");
    public static string DesignModeListViewDensity => Table.Get("DesignModeListViewDensity");
    public static string DesignModeListViewReset => Table.Get("DesignModeListViewReset");

    // ---- Catalogue grid menu ------------------------------------------------
    /// <summary>Title of a slot row's element menu.</summary>
    public static string DesignModeCatalogTitle => Table.Get("DesignModeCatalogTitle");

    // ---- Geometry prompt ----------------------------------------------------
    /// <summary>Caption of the geometry prompt. The reason line
    /// (<see cref="DesignModeGeoAuto"/>) rides in the message.</summary>
    public static string DesignModeGeometryTitle => Table.Get("DesignModeGeometryTitle");
    /// <summary>Reason line of that prompt. <c>reason</c> is a translated string.</summary>
    public static string DesignModeGeoAuto(object reason) =>
        Table.Format("DesignModeGeoAuto", ("reason", reason));

    // ---- Pad-slot wizard ----------------------------------------------------
    /// <summary>Title of the wizard opened from a slot row.</summary>
    public static string DesignModePadTitle => Table.Get("DesignModePadTitle");
    /// <summary>Wizard caption for the destination step.</summary>
    public static string DesignModePadSlot => Table.Get("DesignModePadSlot");
    /// <summary>Wizard size caption, columns.</summary>
    public static string DesignModePadCols => Table.Get("DesignModePadCols");
    /// <summary>Wizard size caption, rows.</summary>
    public static string DesignModePadRows => Table.Get("DesignModePadRows");
    /// <summary>Wizard button size caption.</summary>
    public static string DesignModePadButtonSize => Table.Get("DesignModePadButtonSize");
    /// <summary>Wizard's assignment step.</summary>
    public static string DesignModePadAssign => Table.Get("DesignModePadAssign");
    /// <summary>Wizard caption when there is nothing to show.</summary>
    public static string DesignModePadEmpty => Table.Get("DesignModePadEmpty");

    // ---- Reset (override discarded, factory layout back) -------------------
    public static string DesignModeRevert => Table.Get("DesignModeRevert");
    public static string DesignModeReset => Table.Get("DesignModeReset");
    public static string DesignModeResetTitle => Table.Get("DesignModeResetTitle");
    /// <summary>
    /// This takes the same single "workspace" placeholder as the save and rebind entries below.
    /// Keeping that one name across keys lets translators reuse the wording pattern, and callers
    /// pass the display name in each case.
    /// </summary>
    public static string DesignModeResetBody(object workspace) =>
        Table.Format("DesignModeResetBody", ("workspace", workspace));
    public static string DesignModeResetOk => Table.Get("DesignModeResetOk");
    public static string DesignModeResetOnSite => Table.Get("DesignModeResetOnSite");
    public static string DesignModeHistoryOnSite => Table.Get("DesignModeHistoryOnSite");
    public static string DesignModeGotoPrintDocs => Table.Get("DesignModeGotoPrintDocs");
    public static string DesignModeGotoKeypad => Table.Get("DesignModeGotoKeypad");
    public static string DesignModeHelp => Table.Get("DesignModeHelp");
    public static string DesignModeKeys => Table.Get("DesignModeKeys");
    /// <summary>
    /// The three toast entries share the "name" placeholder. DesignModeToastMoved adds "zone" and
    /// "pos", matching the placeholder names used by DesignModeA11yElement, so the toast and the
    /// screen-reader row can be given the same values.
    /// </summary>
    public static string DesignModeToastHidden(object name) =>
        Table.Format("DesignModeToastHidden", ("name", name));
    /// <summary>
    /// For example, a caller with name "Cash", zone "Bottom" and pos 2 passes ("name", "Cash"),
    /// ("zone", "Bottom"), ("pos", 2). Where they appear in the sentence is up to the stored text,
    /// not this call.
    /// </summary>
    public static string DesignModeToastMoved(object name, object zone, object pos) =>
        Table.Format("DesignModeToastMoved", ("name", name), ("zone", zone), ("pos", pos));
    public static string DesignModeToastShown(object name) =>
        Table.Format("DesignModeToastShown", ("name", name));
    /// <summary>
    /// This is a plain lookup with no placeholders, so the undo action on a toast reads the same
    /// whatever was hidden, moved or shown.
    /// </summary>
    public static string DesignModeToastUndo => Table.Get("DesignModeToastUndo");

    // ---- Save sheet --------------------------------------------------------
    public static string DesignModeSaveTitle => Table.Get("DesignModeSaveTitle");
    public static string DesignModeSaveDevice => Table.Get("DesignModeSaveDevice");
    /// <summary>
    /// The hint names the device through "name", while the workspace entries use "workspace" and
    /// "count". Each key has its own placeholder set, and passing a value under another key's
    /// placeholder name leaves it unused.
    /// </summary>
    public static string DesignModeSaveDeviceHint(object name) =>
        Table.Format("DesignModeSaveDeviceHint", ("name", name));
    public static string DesignModeSaveWorkspace(object workspace) =>
        Table.Format("DesignModeSaveWorkspace", ("workspace", workspace));
    /// <summary>
    /// Here count is the only argument, and nothing in this member limits it. A count of one or of
    /// zero reaches the text unchanged.
    /// </summary>
    public static string DesignModeSaveWorkspaceHint(object count) =>
        Table.Format("DesignModeSaveWorkspaceHint", ("count", count));
    public static string DesignModeSaveOthers => Table.Get("DesignModeSaveOthers");
    public static string DesignModeSaveName => Table.Get("DesignModeSaveName");
    /// <summary>
    /// This uses the same "workspace" placeholder as DesignModeSaveWorkspace, so both lines can be
    /// filled from one display name.
    /// </summary>
    public static string DesignModeSaveRebind(object workspace) =>
        Table.Format("DesignModeSaveRebind", ("workspace", workspace));
    public static string DesignModeSaveDropsProfile => Table.Get("DesignModeSaveDropsProfile");
    public static string DesignModeSavedCloud => Table.Get("DesignModeSavedCloud");
    public static string DesignModeSavedLocal => Table.Get("DesignModeSavedLocal");
    public static string DesignModeSaveDenied => Table.Get("DesignModeSaveDenied");
    public static string DesignModeSaveNoFile => Table.Get("DesignModeSaveNoFile");
    public static string DesignModeSaveError => Table.Get("DesignModeSaveError");
    public static string DesignModeSaveRetry => Table.Get("DesignModeSaveRetry");
    /// <summary>
    /// DesignModeSaveLimit and DesignModeSaveLimitWorkspace are fixed texts. Only
    /// DesignModeSaveLimitRetire takes a value, the name of the layout offered for removal.
    /// </summary>
    public static string DesignModeSaveLimit => Table.Get("DesignModeSaveLimit");
    public static string DesignModeSaveLimitWorkspace => Table.Get("DesignModeSaveLimitWorkspace");
    /// <summary>
    /// The name is inserted as given by the caller. No quoting or escaping is done in this member.
    /// </summary>
    public static string DesignModeSaveLimitRetire(object name) =>
        Table.Format("DesignModeSaveLimitRetire", ("name", name));

    // ---- Publish pending ----------------------------------------------------
    /// <summary>Caption of an edit pending publication.</summary>
    public static string DesignModePendingBadge => Table.Get("DesignModePendingBadge");
    /// <summary>Save refused pending publication.</summary>
    public static string DesignModePendingConflict => Table.Get("DesignModePendingConflict");

    // ---- Publish conflict (someone else saved while you were editing) -----
    /// <summary>Title of the publish conflict dialog.</summary>
    public static string DesignModeConflictTitle => Table.Get("DesignModeConflictTitle");
    /// <summary>Body of that dialog; <c>workspace</c> names the entry and
    /// <c>time</c> is when its saved copy last changed.</summary>
    public static string DesignModeConflictBody(object workspace, object time) =>
        Table.Format("DesignModeConflictBody", ("workspace", workspace), ("time", time));
    /// <summary>Overwrite the newer copy with this session's work.</summary>
    public static string DesignModeConflictOverwrite => Table.Get("DesignModeConflictOverwrite");
    /// <summary>Save this session's work as a copy.</summary>
    public static string DesignModeConflictCopy => Table.Get("DesignModeConflictCopy");
    /// <summary>Take the newer copy.</summary>
    public static string DesignModeConflictTake => Table.Get("DesignModeConflictTake");

    // ---- Discard sheet ------------------------------------------------------
    public static string DesignModeDiscardTitle(object count) =>
        Table.Format("DesignModeDiscardTitle", ("count", count));
    /// <summary>
    /// This pairs with DesignModeDiscardTitle(count), which carries the number. The confirm text
    /// itself takes no count, so it reads the same for any number of changes.
    /// </summary>
    public static string DesignModeDiscardOk => Table.Get("DesignModeDiscardOk");

    // ---- Exit sheet --------------------------------------------------------
    /// <summary>Back</summary>
    public static string DesignModeBack => Table.Get("DesignModeBack");
    public static string DesignModeExitTitle => Table.Get("DesignModeExitTitle");
    public static string DesignModeExitSave => Table.Get("DesignModeExitSave");
    public static string DesignModeExitDefer => Table.Get("DesignModeExitDefer");
    public static string DesignModeExitDiscard => Table.Get("DesignModeExitDiscard");
    public static string DesignModeExitStay => Table.Get("DesignModeExitStay");

    // ---- Incoming layout (another editor published while this one was open) -
    /// <summary>Caption of the indicator raised when another editor publishes an
    /// entry this session had open.</summary>
    public static string DesignModeIncoming => Table.Get("DesignModeIncoming");
    /// <summary>End the session.</summary>
    public static string DesignModeIncomingExit => Table.Get("DesignModeIncomingExit");
    /// <summary>Decide later, the work carries on.</summary>
    public static string DesignModeIncomingLater => Table.Get("DesignModeIncomingLater");

    /// <summary>The entry behind the open view was edited elsewhere.
    /// <c>workspace</c> names the entry.</summary>
    public static string DesignModeSourceNews(object workspace) =>
        Table.Format("DesignModeSourceNews", ("workspace", workspace));
    /// <summary>Take the source's version.</summary>
    public static string DesignModeSourceTake => Table.Get("DesignModeSourceTake");
    /// <summary>The confirmation behind Take.</summary>
    public static string DesignModeSourceTakeConfirm => Table.Get("DesignModeSourceTakeConfirm");
    /// <summary>Decide later: the work stays on this device.</summary>
    public static string DesignModeSourceLater => Table.Get("DesignModeSourceLater");
    /// <summary>Another editor changed one of the entries this session had open.</summary>
    public static string DesignModeOtherTitle => Table.Get("DesignModeOtherTitle");
    /// <summary>The note at the top of that screen.</summary>
    public static string DesignModeOtherStale => Table.Get("DesignModeOtherStale");
    /// <summary>Take the other editor's version instead.</summary>
    public static string DesignModeOtherTake => Table.Get("DesignModeOtherTake");
    /// <summary>Transfer question for the layout <c>name</c>.</summary>
    public static string DesignModeTransferTitle(object name) =>
        Table.Format("DesignModeTransferTitle", ("name", name));
    /// <summary>Confirm the transfer.</summary>
    public static string DesignModeTransferOk => Table.Get("DesignModeTransferOk");
    /// <summary>Decline the transfer.</summary>
    public static string DesignModeTransferNo => Table.Get("DesignModeTransferNo");

    // ---- Safe mode ----------------------------------------------------------
    public static string DesignModeSafeBanner => Table.Get("DesignModeSafeBanner");
    public static string DesignModeSafeConfigure => Table.Get("DesignModeSafeConfigure");
    public static string DesignModeSafeOff => Table.Get("DesignModeSafeOff");
    /// <summary>
    /// The tap count n is passed through as an object. The value shown is whatever the caller
    /// supplies, with no range check here.
    /// </summary>
    public static string DesignModeSafeTaps(object n) =>
        Table.Format("DesignModeSafeTaps", ("n", n));
    public static string DesignModeTooSmall => Table.Get("DesignModeTooSmall");

    // ---- Warnings and flags -------------------------------------------------
    public static string DesignModeWarnOverflow => Table.Get("DesignModeWarnOverflow");
    public static string DesignModeWarnOverflowPad => Table.Get("DesignModeWarnOverflowPad");
    /// <summary>
    /// Both small-size warnings take the width under the same "mm" placeholder as DesignModeSizeMm.
    /// A caller therefore passes the millimetre figure in each, for example ("mm", 9), and the unit
    /// wording lives in the stored text.
    /// </summary>
    public static string DesignModeWarnSmall(object mm) =>
        Table.Format("DesignModeWarnSmall", ("mm", mm));
    /// <summary>
    /// This uses the same placeholder as DesignModeWarnSmall, so the caller picks which warning to
    /// raise and hands over the same value either way.
    /// </summary>
    public static string DesignModeWarnSmallMoney(object mm) =>
        Table.Format("DesignModeWarnSmallMoney", ("mm", mm));
    /// <summary>
    /// This has no placeholder, since there is no size to report when it is unknown.
    /// DesignModeSizeUnknownSet on the next line is likewise a fixed text.
    /// </summary>
    public static string DesignModeWarnSizeUnknown => Table.Get("DesignModeWarnSizeUnknown");
    public static string DesignModeSizeUnknownSet => Table.Get("DesignModeSizeUnknownSet");
    public static string DesignModeFlagRequired => Table.Get("DesignModeFlagRequired");
    public static string DesignModeFlagNew => Table.Get("DesignModeFlagNew");
    public static string DesignModeFlagUnsupported => Table.Get("DesignModeFlagUnsupported");
    public static string DesignModeRemoveRequired => Table.Get("DesignModeRemoveRequired");

    // ---- On-screen keyboard -------------------------------------------------
    public static string DesignModeKbTitle => Table.Get("DesignModeKbTitle");
    public static string DesignModeKbShift => Table.Get("DesignModeKbShift");
    public static string DesignModeKbBackspace => Table.Get("DesignModeKbBackspace");
    public static string DesignModeKbSpace => Table.Get("DesignModeKbSpace");
    public static string DesignModeKbNextLayout => Table.Get("DesignModeKbNextLayout");
    public static string DesignModeKbDone => Table.Get("DesignModeKbDone");
    public static string DesignModeKbHide => Table.Get("DesignModeKbHide");

    // ---- Customer screen ----------------------------------------------------
    public static string DesignModeCsBlocks => Table.Get("DesignModeCsBlocks");
    public static string DesignModeCsSide => Table.Get("DesignModeCsSide");
    public static string DesignModeCsSideFull => Table.Get("DesignModeCsSideFull");
    public static string DesignModeCsSideLeft => Table.Get("DesignModeCsSideLeft");
    public static string DesignModeCsSideRight => Table.Get("DesignModeCsSideRight");
    public static string DesignModeCsTextSize => Table.Get("DesignModeCsTextSize");
    public static string DesignModeCsTextSm => Table.Get("DesignModeCsTextSm");
    public static string DesignModeCsTextMd => Table.Get("DesignModeCsTextMd");
    public static string DesignModeCsTextLg => Table.Get("DesignModeCsTextLg");
    public static string DesignModeCsTextXl => Table.Get("DesignModeCsTextXl");
    public static string DesignModeCsPreview => Table.Get("DesignModeCsPreview");
    /// <summary>
    /// The "n" placeholder carries the caller's value unchanged into the preview caption.
    /// DesignModeCsPreviewHere on the next line takes none.
    /// </summary>
    public static string DesignModeCsPreviewOn(object n) =>
        Table.Format("DesignModeCsPreviewOn", ("n", n));
    public static string DesignModeCsPreviewHere => Table.Get("DesignModeCsPreviewHere");
    /// <summary>
    /// The four phase names are separate keys, so each phase can be worded per language without a
    /// shared template.
    /// </summary>
    public static string DesignModeCsPhaseIdle => Table.Get("DesignModeCsPhaseIdle");
    public static string DesignModeCsPhaseTicket => Table.Get("DesignModeCsPhaseTicket");
    public static string DesignModeCsPhasePayment => Table.Get("DesignModeCsPhasePayment");
    public static string DesignModeCsPhaseThanks => Table.Get("DesignModeCsPhaseThanks");
    public static string DesignModeCsSourceOwn => Table.Get("DesignModeCsSourceOwn");
    public static string DesignModeCsSourcePoint => Table.Get("DesignModeCsSourcePoint");
    public static string DesignModeCsSourceNone => Table.Get("DesignModeCsSourceNone");
    public static string DesignModeCsAsPoint => Table.Get("DesignModeCsAsPoint");
    /// <summary>
    /// Each block of the customer screen has its own key rather than one formatted entry. Adding a
    /// block means adding both a member here and an entry in the table.
    /// </summary>
    public static string DesignModeCsBlockHeader => Table.Get("DesignModeCsBlockHeader");
    public static string DesignModeCsBlockTicketLines => Table.Get("DesignModeCsBlockTicketLines");
    public static string DesignModeCsBlockSavings => Table.Get("DesignModeCsBlockSavings");
    public static string DesignModeCsBlockFees => Table.Get("DesignModeCsBlockFees");
    public static string DesignModeCsBlockTips => Table.Get("DesignModeCsBlockTips");
    public static string DesignModeCsBlockTotal => Table.Get("DesignModeCsBlockTotal");
    public static string DesignModeCsBlockPayQr => Table.Get("DesignModeCsBlockPayQr");
    public static string DesignModeCsBlockThanks => Table.Get("DesignModeCsBlockThanks");

    // ---- Composition editor (CompositionEditorWindow / CompositionCanvas) --
    /// <summary>The button that opens the composition editor.</summary>
    public static string DesignModeCoEntry => Table.Get("DesignModeCoEntry");
    /// <summary>Hint about where the finished work goes.</summary>
    public static string DesignModeCoHintPublish => Table.Get("DesignModeCoHintPublish");
    /// <summary>Hint about this device.</summary>
    public static string DesignModeCoHintDevice => Table.Get("DesignModeCoHintDevice");
    /// <summary>Hint about the editor's gestures.</summary>
    public static string DesignModeCoHintGestures => Table.Get("DesignModeCoHintGestures");
    /// <summary>
    /// The composition editor texts up to DesignModeCoPicked are plain lookups. That one takes the
    /// picked element under "name".
    /// </summary>
    public static string DesignModeCoRoot => Table.Get("DesignModeCoRoot");
    public static string DesignModeCoSub => Table.Get("DesignModeCoSub");
    public static string DesignModeCoResetMenu => Table.Get("DesignModeCoResetMenu");
    public static string DesignModeCoResetAskPublish => Table.Get("DesignModeCoResetAskPublish");
    public static string DesignModeCoResetAskDevice => Table.Get("DesignModeCoResetAskDevice");
    /// <summary>The affirmative of the reset question.</summary>
    public static string DesignModeCoResetYes => Table.Get("DesignModeCoResetYes");
    public static string DesignModeCoPlaceOwn => Table.Get("DesignModeCoPlaceOwn");
    public static string DesignModeCoEmpty => Table.Get("DesignModeCoEmpty");
    /// <summary>The element <c>name</c> that was just picked.</summary>
    public static string DesignModeCoPicked(object name) =>
        Table.Format("DesignModeCoPicked", ("name", name));
    /// <summary>Shown while saving.</summary>
    public static string DesignModeCoSaving => Table.Get("DesignModeCoSaving");

    /// <summary>Window title of the <c>ScreenDesignerMode.Composition</c> editor.</summary>
    public static string DesignModeNamesWindowSale => Table.Get("DesignModeNamesWindowSale");
    /// <summary>Window title of the <c>ScreenDesignerMode.PaymentComposition</c> editor.</summary>
    public static string DesignModeNamesWindowPayment => Table.Get("DesignModeNamesWindowPayment");
    /// <summary>Window title of the <c>ScreenDesignerMode.OpenBillsComposition</c> editor.</summary>
    public static string DesignModeNamesWindowOpenBills => Table.Get("DesignModeNamesWindowOpenBills");
}
