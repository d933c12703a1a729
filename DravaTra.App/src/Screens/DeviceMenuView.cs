/*
 * Builds the register's device menu sheet as one column that Render clears and rebuilds from
 * scratch whenever a toggle flips, a setting changes, or a watched state (shift, operator, station
 * set, customer screen, updates) reports a change. Fields such as the open/closed flags, the
 * unsaved screen-size draft and the pending focus or scroll target survive each rebuild. The
 * remote-support, bridge and device-printer blocks are cached so their own state survives too.
 * Most entries leave through Leave, which first asks about an unsaved screen-size draft, then
 * closes the sheet and runs the action; sign-out and forget-me put a workstation-guard check in
 * front of that. The settings part records where each block starts, so an arranged window plan can
 * reorder or collapse blocks and jump chips can scroll to them; after each rebuild the previously
 * focused element is found again by automation id and refocused without moving the scroll offset.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Garvora.Core.Models;
using Garvora.Core.Update;
using DravaTra.App.Design.ServiceWindows;
using DravaTra.App.Design.Shell;
using DravaTra.App.Remote;
using DravaTra.App.Session;
using DravaTra.App.Ui;
using DravaTra.App.Views.Identify;
using DravaTra.Catalog;
using DravaTra.Data;
using DravaTra.Display;
using DravaTra.Icons;
using DravaTra.Money;
using DravaTra.Taking;
using Garvora.UI.Controls;
using Garvora.UI.Input;
using Garvora.UI.Localization;
using Garvora.UI.Theme;
using Point = System.Windows.Point;
using WindowsButton = System.Windows.Controls.Button;

using DravaTra.App.Strings;
using Garvora.UI.Strings;
using CsTestIdExtensions = Garvora.UI.Controls.TestIdExtensions;
using static DravaTra.App.Session.PosUpdateTexts;
using PosMode = DravaTra.Catalog.PosServiceMode;
using static DravaTra.Catalog.PosCategoryNavMode;
namespace DravaTra.App.Screens;

/// <summary>The device menu: operations, «More operations», the device settings of this register,
///   workstation lock, about, remote support, the support log, forget-me, updates and sign-out.</summary>
public sealed class DeviceMenuView : System.Windows.Controls.UserControl, IPosSheet
{
    private readonly PosShell _shell;
    /// <summary>
    /// The scrolling body of the sheet. Render empties and refills it on every pass, so anything
    /// placed here must be rebuilt or re-added each time.
    /// </summary>
    private readonly System.Windows.Controls.StackPanel _col = new();
    /// <summary>
    /// Whether «More operations» is expanded. It is kept across rebuilds and flipped only by its
    /// section toggle.
    /// </summary>
    private bool _moreOpen;
    /// <summary>
    /// Whether the device settings block is expanded. Its toggle sits in the sheet's foot, not in
    /// the column.
    /// </summary>
    private bool _settingsOpen;
    /// <summary>
    /// Automation id to focus after the next Render, set by a section toggle. It wins over the
    /// element that held focus before, and it is cleared once used.
    /// </summary>
    private string? _focusAfterRender;
    /// <summary>
    /// Cached remote-support block. While it is still null, RemoteSupportBlockView.For is tried
    /// again on each Render; once built, the same instance is re-added after every clear.
    /// </summary>
    private RemoteSupportBlockView? _remote;
    /// <summary>
    /// Cached bridge settings group, built once and re-added each pass so its inner view keeps its
    /// state. Its visibility is reset each time because an arranged plan may have collapsed it in
    /// an earlier pass.
    /// </summary>
    private System.Windows.UIElement? _bridgeBlock;
    /// <summary>
    /// Cached device-printer view. It is rebuilt only when _printerBlockLocation no longer matches
    /// the location Render computes for the session.
    /// </summary>
    private DevicePrinterView? _printerBlock;
    private string? _printerBlockLocation;
    /// <summary>
    /// Text typed into the screen-size field but not yet saved; null means the field shows the
    /// saved value. It outlives rebuilds, and while it differs from the saved value (DiagDirty),
    /// every way out of the menu asks first.
    /// </summary>
    private string? _diagDraft;
    /// <summary>
    /// Automation id of a heading that was just opened. After the next Render the sheet scrolls it
    /// to the top, then the field is cleared.
    /// </summary>
    private string? _scrollToAfterRender;
    /// <summary>
    /// Set when the settings toggle opens the block, so the next Render moves focus to the first
    /// settings chip instead of to the toggle.
    /// </summary>
    private bool _focusSettingsFirst;
    /// <summary>
    /// Maps a block id to the first element of that block in the current pass. Jump chips look
    /// their target up here at click time, so they always reach the latest rebuild.
    /// </summary>
    private readonly Dictionary<string, System.Windows.FrameworkElement> _jumpTargets = new();
    /// <summary>
    /// Holder in the sheet's foot for the «Device settings» toggle; Render replaces its child on
    /// each pass.
    /// </summary>
    private readonly System.Windows.Controls.Border _settingsSlot = new();
    /// <summary>
    /// Whether the autonomy entry went under «More operations» in this pass. Render sets it before
    /// DeviceSettings runs, and DeviceSettings reads it so autonomy is not listed twice.
    /// </summary>
    private bool _autonomyInMenu;

    /// <summary>Section headings of the menu by interface language; English when the language is unknown.</summary>
    internal sealed record SectionTexts(string Operations, string MoreOperations,
        string DeviceSettings)
    {
        /// <summary>
        /// Keys are bare lowercase language codes as produced by For; a language missing here falls
        /// back to En.
        /// </summary>
        private static readonly Dictionary<string, SectionTexts> Locales = new()
        {
            ["ru"] = new("Операции", "Ещё операции", "Настройки устройства"),
            ["ka"] = new("ოპერაციები", "მეტი ოპერაცია", "მოწყობილობის პარამეტრები"),
            ["tr"] = new("İşlemler", "Diğer işlemler", "Cihaz ayarları"),
            ["es"] = new("Operaciones", "Más operaciones", "Ajustes del dispositivo"),
            ["pt"] = new("Operações", "Mais operações", "Configurações do dispositivo"),
            ["de"] = new("Vorgänge", "Weitere Vorgänge", "Geräteeinstellungen"),
            ["fr"] = new("Opérations", "Autres opérations", "Réglages de l’appareil"),
            ["it"] = new("Operazioni", "Altre operazioni", "Impostazioni del dispositivo"),
            ["pl"] = new("Operacje", "Więcej operacji", "Ustawienia urządzenia"),
            ["uk"] = new("Операції", "Інші операції", "Налаштування пристрою"),
            ["hy"] = new("Գործողություններ", "Այլ գործողություններ", "Սարքի կարգավորումներ"),
            ["az"] = new("Əməliyyatlar", "Digər əməliyyatlar", "Cihaz ayarları"),
            ["kk"] = new("Операциялар", "Басқа операциялар", "Құрылғы баптаулары"),
            ["zh"] = new("操作", "更多操作", "设备设置"),
            ["ar"] = new("العمليات", "عمليات أخرى", "إعدادات الجهاز"),
        };
        private static readonly SectionTexts En =
            new("Operations", "More operations", "Device settings");

        public static SectionTexts For(string lang)
        {
            // Normalises the tag: null becomes empty, the text is lowercased and cut at the first
            // dash or underscore. Example: "pt-BR" gives "pt" and the Portuguese texts, while
            // "sr-Latn" gives "sr", which is not a key, so the English texts are used.
            var key = (lang ?? "").ToLowerInvariant();
            var dash = key.IndexOfAny(['-', '_']);
            if (dash >= 0) key = key[..dash];
            // "ge" is accepted as a second key for the Georgian texts stored under "ka"; "GE-x"
            // also ends here after lowercasing and cutting.
            if (key == "ge") key = "ka";
            return Locales.TryGetValue(key, out var t) ? t : En;
        }
    }

    /// <summary>A watched state changed: re-render the menu in place.</summary>
    private void OnChanged<T>(T _) => Dispatcher.BeginInvoke(Render);

    /// <summary>
    /// Builds the sheet frame once: the language button in the header, and a foot grid with the
    /// device-settings slot in the stretching column and sign-out in the auto-sized column. The
    /// body stays empty until Loaded triggers the first Render.
    /// </summary>
    public DeviceMenuView(PosShell shell)
    {
        _shell = shell;
        // The language button goes through Leave, so an unsaved screen size is asked about before
        // the language sheet opens.
        var lang = PosActionIcon.With(Ux.Button(GarvoraLanguage.CurrentInfo.Name, Ux.Id("app-language"),
            () => Leave(() => PosLanguageSheet.Open(_shell)), ButtonKind.Normal), PosIconName.Keyboard);
        lang.HorizontalAlignment = System.Windows.HorizontalAlignment.Left;
        lang.Margin = new System.Windows.Thickness(0, 4, 0, 0);
        lang.ToolTip = UiStrings.LanguageTitle;
        // The visible text is only the language name; the automation name adds the title, so
        // screen readers announce what the button is for.
        System.Windows.Automation.AutomationProperties.SetName(lang,
            UiStrings.LanguageTitle + ": " + GarvoraLanguage.CurrentInfo.Name);
        // Sign-out does not use Item or Leave; SignOutAsked runs its own chain of checks, with the
        // draft question as the last one.
        var signOut = Ux.Button(PosAppStrings.AppSignOut, Ux.Id("pos-menu-sign-out"),
            SignOutAsked, ButtonKind.Danger);
        signOut.SetResourceReference(System.Windows.FrameworkElement.MinHeightProperty, "Pos.Size.Target");
        signOut.Margin = new System.Windows.Thickness(8, 0, 0, 0);
        var foot = new System.Windows.Controls.Grid();
        foot.ColumnDefinitions.Add(new System.Windows.Controls.ColumnDefinition
        { Width = new System.Windows.GridLength(1, System.Windows.GridUnitType.Star) });
        foot.ColumnDefinitions.Add(new System.Windows.Controls.ColumnDefinition
        { Width = System.Windows.GridLength.Auto });
        System.Windows.Controls.Grid.SetColumn(signOut, 1);
        foot.Children.Add(_settingsSlot);
        foot.Children.Add(signOut);
        Content = PosSheet.Frame(PosAppStrings.AppAppTitle, _col, Dismiss,
            null, foot, null, lang, true, true);

        // Subscriptions are made on Loaded and removed on Unloaded in matching pairs. WPF can
        // raise Loaded again when the sheet is re-attached, and without the removal each re-attach
        // would add another handler and another Render per change. Render runs here first so the
        // menu reflects the state at the moment it appears.
        Loaded += (_, _) =>
        {
            shell.Models.Shift.State.Changed += OnChanged;
            shell.Session.Operator.Changed += OnChanged;
            shell.Models.StationSet.State.Changed += OnChanged;
            // The customer screen may be absent. The same pattern check is repeated on Unloaded,
            // so a handler is only removed where one could have been added.
            if (shell.Window.CustomerScreen is { } cs) cs.Changed += OnCustomerScreen;
            shell.Window.Updates.Changed += OnUpdates;
            Render();
            // Warming the station set is started and not awaited. If it changes the station-set
            // state, the handler subscribed above re-renders, and the station-set entry follows
            // StationSet.Visible.
            shell.Models.StationSet.WarmAsync();
        };
        Unloaded += (_, _) =>
        {
            shell.Models.Shift.State.Changed -= OnChanged;
            shell.Session.Operator.Changed -= OnChanged;
            shell.Models.StationSet.State.Changed -= OnChanged;
            if (shell.Window.CustomerScreen is { } cs) cs.Changed -= OnCustomerScreen;
            shell.Window.Updates.Changed -= OnUpdates;
            // Runs on every unload, whether the menu was closed through Leave or removed in
            // another way.
            shell.Window.ReconcileUpdates();
        };
    }
    /// <summary>
    /// Re-renders through the dispatcher, so an update event only queues a rebuild on the UI thread
    /// instead of rebuilding inside the event.
    /// </summary>
    private void OnUpdates() => Dispatcher.BeginInvoke(Render);

    private void Close() => _shell.Close(this);

    /// <summary>Saved screen size in inches (for the entry field).</summary>
    private string SavedDiagText
    {
        get
        {
            // Gives empty text when no manual diagonal is saved, so an empty or blank draft counts
            // as unchanged against it.
            var diag = _shell.Session.ScreenManualDiag;
            return diag is null ? "" : PosScreenDiag.Format(diag.In);
        }
    }

    /// <summary>Draft in the size field ≠ saved. While this holds, leaving the menu is a question.</summary>
    private bool DiagDirty => _diagDraft is not null && _diagDraft.Trim() != SavedDiagText;

    /// <summary>
    /// Returns true at once when no unsaved size draft exists; otherwise asks whether to drop it.
    /// Dropping clears _diagDraft, so later checks in the same exit chain pass without asking
    /// again. Keeping it returns false and the caller stays in the menu.
    /// </summary>
    private async Task<bool> LeaveAllowedAsync()
    {
        if (!DiagDirty) return true;
        var drop = await GarvoraDialogs.ShowAsync(this, CsTestIdExtensions.TestId(new GarvoraDialog
        {
            Title = PosAppStrings.PrintDocsDiscardTitle,
            Content = GarvoraDialogs.Message(PosAppStrings.WinScreenDiagLabel + ": " + _diagDraft!.Trim()),
            PrimaryText = PosAppStrings.PrintDocsDiscardDrop,
            SecondaryText = PosAppStrings.PrintDocsDiscardKeep,
            IsDestructive = true,
            PrimaryTestId = Ux.Id("pos-menu-unsaved-drop"),
            SecondaryTestId = Ux.Id("pos-menu-unsaved-keep"),
        }, Ux.Id("pos-menu-unsaved-ask")));
        if (drop) _diagDraft = null;
        return drop;
    }

    /// <summary>Asks about an unsaved screen size first; then closes and runs <paramref name="then"/>.</summary>
    private async void Leave(Action then)
    {
        // When the draft is kept nothing happens. Otherwise the sheet is closed first and the
        // action runs after, on top of the closed menu.
        if (!await LeaveAllowedAsync()) return;
        Close();
        then();
    }

    private void Dismiss() => Leave(() => { });

    /// <summary>
    /// Back handling. With nothing unsaved it returns false, so the caller performs its normal
    /// back. With a draft pending it starts the same ask-then-close path as Dismiss and reports the
    /// back press as handled.
    /// </summary>
    public bool OnBack()
    {
        if (!DiagDirty) return false;
        Dismiss();
        return true;
    }

    /// <summary>Only while the size field holds no unsaved value.</summary>
    public bool CanDismiss => !DiagDirty;

    /// <summary>
    /// A new texts object is built on each read from the session's current text source.
    /// </summary>
    private PosPrintDocsTexts PrintDocsTexts => new(_shell.Session.Text);

    /// <summary>
    /// Builds a menu entry whose click goes through Leave. Normal entries become list items with a
    /// 2-unit gap below; any other kind becomes a full button with an 8-unit gap. Entries stretch
    /// to the column width with left-aligned content.
    /// </summary>
    private System.Windows.Controls.Primitives.ButtonBase Item(string label, string? testId,
        Action run, ButtonKind kind = ButtonKind.Normal, PosIconName? icon = null)
    {
        System.Windows.Controls.Primitives.ButtonBase b = kind == ButtonKind.Normal
            ? Ux.ListItem(label, testId, () => Leave(run))
            : Ux.Button(label, testId, () => Leave(run), kind);
        if (icon is { } name) PosActionIcon.With(b, name);
        b.HorizontalAlignment = System.Windows.HorizontalAlignment.Stretch;
        b.HorizontalContentAlignment = System.Windows.HorizontalAlignment.Left;
        b.Margin = new System.Windows.Thickness(0, 0, 0, kind == ButtonKind.Normal ? 2 : 8);
        return b;
    }

    /// <summary>Like <see cref="Item"/>, but asks <paramref name="ask"/> first; the menu is left only on yes.</summary>
    private System.Windows.Controls.Primitives.ButtonBase AskedItem(string label, string? testId,
        Func<Task<bool>> ask, Action run, ButtonKind kind = ButtonKind.Normal)
    {
        // The question runs first. Only a yes leads into Leave, which may still ask about an
        // unsaved size before closing and running the action.
        System.Windows.Controls.Primitives.ButtonBase b = kind == ButtonKind.Normal
            ? Ux.ListItem(label, testId, async () => { if (await ask()) Leave(run); })
            : Ux.Button(label, testId, async () => { if (await ask()) Leave(run); }, kind);
        b.HorizontalAlignment = System.Windows.HorizontalAlignment.Stretch;
        b.HorizontalContentAlignment = System.Windows.HorizontalAlignment.Left;
        b.Margin = new System.Windows.Thickness(0, 0, 0, kind == ButtonKind.Normal ? 2 : 8);
        return b;
    }

    /// <summary>«Sign out?»: names what is left behind (unsent lines, an open shift, waiting sync).
    ///   Destructive.</summary>
    internal Task<bool> ConfirmSignOutAsync()
    {
        // The message names what signing out leaves behind: unsent lines from the current taking,
        // an open shift and waiting sync. The cancel label also depends on whether any lines are
        // unsent.
        var session = _shell.Session;
        var texts = PosDiscardAskTexts.For(session.Locale);
        var unsent = PosDiscardAsk.UnsentLines(session.Controller.Taking.Value);
        var line = PosDiscardAsk.SignOutMessage(texts, unsent,
            _shell.Models.Shift.State.Value.HasOpenShift, session.SyncStatus.Value.Waiting);
        // With nothing to name, the message is empty and the dialog shows only its title with no
        // content.
        return GarvoraDialogs.ShowAsync(this, CsTestIdExtensions.TestId(new GarvoraDialog
        {
            Title = texts.SignOutTitle, Content = line.Length > 0 ? GarvoraDialogs.Message(line) : null,
            PrimaryText = PosAppStrings.AppSignOut,
            SecondaryText = PosDiscardAsk.CancelLabel(texts, unsent),
            IsDestructive = true,
            PrimaryTestId = Ux.Id("pos-menu-discard-confirm"),
            SecondaryTestId = Ux.Id("pos-menu-discard-cancel"),
        }, Ux.Id("pos-menu-discard-ask")));
    }

    /// <summary>
    /// Three gates in order: the workstation guard, the sign-out question, then the unsaved size
    /// draft. A no at any step keeps the menu open and nothing after it runs. Only then does the
    /// sheet close, and sign-out starts without being awaited.
    /// </summary>
    private async void SignOutAsked()
    {
        if (!await WorkstationExitAllowedAsync()) return;
        if (!await ConfirmSignOutAsync()) return;
        if (!await LeaveAllowedAsync()) return;
        Close();
        _shell.Window.SignOutAsync();
    }

    /// <summary>Whether the workstation guard lets the operator leave.</summary>
    private System.Threading.Tasks.Task<bool> WorkstationExitAllowedAsync()
    {
        // Passes the guard's lock state together with the Exit action; PosWorkstationApproval
        // decides whether an approval is needed.
        var guard = _shell.Window.Workstation;
        return PosWorkstationApproval.AskAsync(_shell.Models.Operator, PosWorkstationAction.Exit,
            guard.State.Locked, _shell.Window.Log);
    }

    /// <summary>Drill headings: «More operations / Device settings» — a toggle button rather than
    ///   a label: focus returns to it after the re-render (_focusAfterRender), and a label cannot hold focus.</summary>
    private System.Windows.Controls.Primitives.ButtonBase SectionToggle(string label, string? testId,
        bool open, Action toggle)
    {
        // The arrow shows the state (▾ open, ▸ closed). The click flips the state and asks Render
        // to put focus back on this heading. Only when the section was closed before the click
        // does it also ask for a scroll to the top, so collapsing never scrolls.
        var b = Ux.ListItem((open ? "▾ " : "▸ ") + label, Ux.Id(testId),
            () => { toggle(); _focusAfterRender = testId; if (!open) _scrollToAfterRender = testId; Render(); },
            open);
        // The automation name is the bare label, without the arrow that the visible text carries.
        System.Windows.Automation.AutomationProperties.SetName(b, label);
        b.HorizontalAlignment = System.Windows.HorizontalAlignment.Stretch;
        b.HorizontalContentAlignment = System.Windows.HorizontalAlignment.Left;
        b.Margin = new System.Windows.Thickness(0, 8, 0, 4);
        return b;
    }

    /// <summary>
    /// Rebuilds the whole column in a fixed order: update banner, operations, «More operations»,
    /// device settings, lock, about, remote support, support log, forget-me, the signed-in user,
    /// the updates part and the version button. It remembers the focused element before clearing
    /// and restores focus and scroll afterwards.
    /// </summary>
    private void Render()
    {
        var session = _shell.Session;
        var models = _shell.Models;
        var texts = SectionTexts.For(session.Locale);
        // Read before the clear, because afterwards the focused element is detached and its
        // automation id can no longer be found in this tree.
        var (focusId, focusIndex, keepCaret) = FocusedIn(this);
        _col.Children.Clear();
        UpdateAvailableNotice();
        var opsHead = Ux.Section(texts.Operations).TestId("pos-menu-operations");
        opsHead.Margin = new System.Windows.Thickness(0, 0, 0, 6);
        _col.Children.Add(opsHead);
        var ops = new List<System.Windows.UIElement>();
        // «New order» appears only while a taking exists. Its question comes from OrderTakingView,
        // and only a yes starts the new ticket.
        if (_shell.Taking is { } take)
            ops.Add(AskedItem(PosAppStrings.PosNewOrder, Ux.Id("pos-menu-new-order"),
                () => OrderTakingView.ConfirmNewOrderAsync(this, session), take.NewTicket,
                ButtonKind.Primary));
        var op = session.Operator.Value.Operator;
        // The switch entry names the current operator when one is signed in; the reset entry below
        // exists only in that case.
        ops.Add(Item(op is null ? PosAppStrings.PosPinSwitchTitle
                : PosAppStrings.PosOperatorChipLabel(op.Name),
            Ux.Id("switch-operator"), models.Operator.OpenSwitch));
        if (op is not null)
            ops.Add(Item(PosAppStrings.PosOperatorReset, null, models.Operator.Reset));
        ops.Add(Item(PosAppStrings.ServiceLastReceipt, Ux.Id("pos-last-receipt"),
            () => models.Receipts.PrintLastAsync(), icon: PosIconName.Receipt));
        var shiftOpen = models.Shift.State.Value.HasOpenShift;
        ops.Add(Item(PosAppStrings.PosShiftManagement + " · " + (shiftOpen
                ? PosAppStrings.PosShiftOpenedAt : PosAppStrings.PosShiftClosedChip),
            Ux.Id("open-cash-shift"), () => _shell.OpenCashShift(false)));
        ops.Add(Item(PosAppStrings.PosReceiptsHistory, Ux.Id("open-receipts"), _shell.OpenReceipts));
        ops.Add(Item(PrintDocsTexts.MenuEntry, Ux.Id("pos-menu-print-docs"),
            () => PrintDocsView.Open(_shell, null), icon: PosIconName.Receipt));
        // Open bills need the concrete PosTaking type for their label; any other kind of taking
        // gets no open-bills entry.
        if (_shell.Taking is PosTaking takeSet)
            ops.Add(Item(OpenBillsView.MenuLabel(takeSet), Ux.Id("open-open-bills"), _shell.OpenOpenBills));
        ops.Add(Item(PosAppStrings.PosOnlineOrders, Ux.Id("open-online-orders"),
            () => _shell.OpenOnlineOrders(true), icon: PosIconName.DeliveryOrder));
        // The workspace entry appears only when the current workspace sheet state carries a
        // workspace, and its name goes into the label.
        if (PosWorkspaceSheet.Current(_shell) is (_, { Workspace: { } ws }))
            ops.Add(Item(PosAppStrings.WinWorkspaceCurrent(ws.Name),
                Ux.Id("pos-menu-workspace"), () => PosWorkspaceSheet.Open(_shell),
                icon: PosIconName.Stock));
        // Less frequent operations — under «More operations»
        var more = new List<System.Windows.UIElement>
        {
            Item(PosAppStrings.ServiceKktCopy, Ux.Id("pos-kkt-copy"),
                () => models.Receipts.PrintKktCopyAsync(), icon: PosIconName.Receipt),
            Item(PosFiscalOpsTexts.For(session.Locale).Title, Ux.Id("open-fiscal-ops"),
                _shell.OpenFiscalOps, icon: PosIconName.FiscalDevice),
            Item(PosAppStrings.ServiceTipsBtn, Ux.Id("pos-tips-declare"), _shell.OpenTipDeclare,
                icon: PosIconName.Tip),
            Item(PosAppStrings.ServiceShiftChangeBtn, Ux.Id("pos-shift-change"), _shell.OpenShiftChange,
                icon: PosIconName.Shift),
            Item(PosAppStrings.StoredValueDebtRepayAction, Ux.Id("open-debt-repay"),
                () => models.Standalone.OpenDebtRepayAsync()),
            Item(PosAppStrings.StoredValueGcSellAction, Ux.Id("open-gc-sale"),
                () => models.Standalone.OpenGiftCardSaleAsync(),
                icon: PosIconName.OpenDrawer),
        };
        if (session.CanHallAdmin)
            more.Add(Item(PosAppStrings.PosHallPanelTitle, Ux.Id("open-hall-panel"), _shell.OpenHall,
                icon: PosIconName.Restaurant));
        if (models.StationSet.Visible)
            more.Add(Item(PosAppStrings.WinStationSetTitle, Ux.Id("pos-kds-station-set"),
                _shell.OpenStationSet, icon: PosIconName.Display));
        // Autonomy sits here only with an arranged menu; otherwise it stays in the device settings.
        var messagePlan = PosWindowArrange.PlanOf(_shell, "deviceMenu");
        // Autonomy goes under «More operations» only with an arranged plan and a configured
        // autonomy station. DeviceSettings reads this flag later and adds the entry itself
        // otherwise.
        _autonomyInMenu = messagePlan is { Arranged: true } && session.Autonomy.Station is not null;
        if (_autonomyInMenu)
            more.Add(Item(PosAppStrings.AutonomyMenuEntry, Ux.Id("open-autonomy"),
                _shell.OpenAutonomy));
        if (messagePlan is { Arranged: true })
        {
            // Arranged menu: entries are distributed over the two zones by the plan.
            var all = ops.Concat(more).ToList();
            // Distribute receives the entry ids of both lists and returns two lists of indices
            // into the concatenated list all, with operations first. Example: three operations and
            // two «more» entries give indices 0–4; a result of [0, 3] and [1, 2, 4] moves the
            // first «more» entry up and two operations down.
            var (passOps, passMore) = PosWindowZoneRules.Distribute(
                ops.Select(PosWindowArrange.IdOf).ToList(),
                more.Select(PosWindowArrange.IdOf).ToList(),
                messagePlan, "deviceMenuOperations", "deviceMenuMore");
            ops = passOps.Select(i => all[i]).ToList();
            more = passMore.Select(i => all[i]).ToList();
        }
        foreach (var el in ops) _col.Children.Add(el);
        PosWindowArrange.Face(ops, messagePlan, "deviceMenuOperations", _shell);
        // Without an arranged plan the toggle always shows. With a plan it is dropped when nothing
        // is left under «More operations».
        if (more.Count > 0 || messagePlan is not { Arranged: true })
            _col.Children.Add(SectionToggle(texts.MoreOperations,
                "pos-menu-more-ops", _moreOpen, () => _moreOpen = !_moreOpen));
        if (_moreOpen)
        {
            foreach (var el in more) _col.Children.Add(el);
            PosWindowArrange.Face(more, messagePlan, "deviceMenuMore", _shell);
        }

        // The «Device settings» toggle sits in the sheet's foot.
        var settingsOpen = _settingsOpen;
        // settingsOpen was captured before this toggle is built, so the label arrow shows the
        // state of this pass. Opening the block also sets _focusSettingsFirst, which later sends
        // focus to the first settings chip.
        var head = SectionToggle(texts.DeviceSettings,
            "pos-menu-device-settings", _settingsOpen,
            () =>
            {
                _settingsOpen = !_settingsOpen;
                _focusSettingsFirst = _settingsOpen;
            });
        head.Margin = new System.Windows.Thickness(0);
        head.VerticalAlignment = System.Windows.VerticalAlignment.Center;
        // The list item's content is replaced by a wrapping TextBlock so a long heading wraps
        // inside the foot column; the automation name set by SectionToggle still carries the plain
        // label.
        head.Content = new System.Windows.Controls.TextBlock
            {
                Text = (settingsOpen ? "▾ " : "▸ ") + texts.DeviceSettings,
                TextWrapping = System.Windows.TextWrapping.Wrap,
                VerticalAlignment = System.Windows.VerticalAlignment.Center,
            };
        _settingsSlot.Child = head;
        // Kept as the scroll anchor for the settings block, because the toggle itself lives in the
        // foot outside _col and cannot be scrolled to.
        System.Windows.FrameworkElement? settingsContainer = null; // the heading of the settings block
        if (_settingsOpen)
        {
            settingsContainer = Ux.Section(texts.DeviceSettings);
            settingsContainer.Margin = new System.Windows.Thickness(0, 12, 0, 6);
            _col.Children.Add(settingsContainer);
            // Runs after _autonomyInMenu has been set for this pass, and uses the same plan as the
            // operations.
            DeviceSettings(session, messagePlan);
        }
        var lockReg = Item(PosWorkstationLockSheet.MenuLabel(_shell.Window.Workstation),
            Ux.Id("pos-menu-workstation-lock"),
            () => PosWorkstationLockSheet.Open(_shell), icon: PosIconName.Lock);
        lockReg.Margin = new System.Windows.Thickness(0, 12, 0, 2);
        _col.Children.Add(lockReg);
        var about = Item(PosAppStrings.IdentifyAboutMenu, "pos-menu-about",
            () => PosAboutView.Open(_shell), icon: PosIconName.Device);
        about.Margin = new System.Windows.Thickness(0, 12, 0, 2);
        _col.Children.Add(about);
        // While For returns null it is tried again on each pass. A block, once built, is reused,
        // and re-adding it works because the earlier Clear detached it from the column.
        _remote ??= RemoteSupportBlockView.For(_shell);
        if (_remote is not null) _col.Children.Add(_remote);
        var diagEntry = Item(PosAppStrings.DiagSelfAction, Ux.Id("pos-menu-support-log"),
            () => SupportDiagSelfView.Open(_shell), icon: PosIconName.Copy);
        diagEntry.Margin = new System.Windows.Thickness(0, 12, 0, 2);
        _col.Children.Add(diagEntry);
        // The arranged plan may hide the support-log entry under the key dmSupportLog.
        PosWindowArrange.HideIfHidden(diagEntry, messagePlan, "dmSupportLog");
        // Forget me: the hint and the confirm button appear first
        var forgetHint = Ux.Muted(PosAppStrings.WinPosForgetMeHint);
        // Forget-me takes two steps: the first button only reveals the hint and the confirm
        // button. Both are rebuilt hidden on every Render, so any re-render folds the step back.
        forgetHint.Visibility = System.Windows.Visibility.Collapsed;
        // The confirm checks the workstation guard first and the unsaved draft second. Only when
        // both allow does the sheet close and the forget-me sign-out start.
        var forgetConfirm = Ux.Button(PosAppStrings.WinPosForgetMeConfirm,
            Ux.Id("pos-menu-forget-me-confirm"),
            async () => { if (await WorkstationExitAllowedAsync() && await LeaveAllowedAsync()) { Close(); _shell.Window.ForgetMeAndSignOutAsync(); } },
            ButtonKind.Danger);
        forgetConfirm.HorizontalAlignment = System.Windows.HorizontalAlignment.Left;
        forgetConfirm.Visibility = System.Windows.Visibility.Collapsed;
        var forget = Ux.Button(PosAppStrings.WinPosForgetMe, Ux.Id("pos-menu-forget-me"),
            () => { forgetHint.Visibility = System.Windows.Visibility.Visible;
                    forgetConfirm.Visibility = System.Windows.Visibility.Visible; },
            ButtonKind.Normal);
        forget.HorizontalAlignment = System.Windows.HorizontalAlignment.Left;
        forget.Margin = new System.Windows.Thickness(0, 16, 0, 4);
        _col.Children.Add(forget);
        _col.Children.Add(forgetHint);
        _col.Children.Add(forgetConfirm);
        // Who is signed in
        if (session.Me.Value is { } me)
            _col.Children.Add(Ux.Muted(me.Name + (string.IsNullOrWhiteSpace(me.Role) ? "" : " · " + me.Role)));

        // The updates part hides when the arranged plan does not show it.
        var sectionsFrom = _col.Children.Count;
        // sectionsFrom marks where the updates part begins, so the plan can collapse exactly the
        // children UpdateSection added. That may be none when updates are disabled.
        UpdateSection();
        if (messagePlan is { Arranged: true } && !messagePlan.Shown("dmUpdates"))
            for (var i = sectionsFrom; i < _col.Children.Count; i++)
                _col.Children[i].Visibility = System.Windows.Visibility.Collapsed;

        // Taps on the version: the design mode answers with a hint or closes the menu.
        var tapsHint = Ux.Caption("");
        tapsHint.Visibility = System.Windows.Visibility.Collapsed;
        System.Windows.Automation.AutomationProperties.SetAutomationId(tapsHint, "pos-dm-safe-taps");
        var appVersion = Ux.Button(PosWindow.AppTitle + " " + Program.Version,
            Ux.Id("pos-menu-app-version"),
            () =>
            {
                // TapVersion decides the outcome. When it says off, the menu closes; otherwise a
                // non-null message is shown under the version and a null one hides the hint again.
                var (msg, off) = _shell.Design.TapVersion();
                if (off) Close();
                else { tapsHint.Text = msg ?? ""; tapsHint.Visibility =
                    msg is null ? System.Windows.Visibility.Collapsed : System.Windows.Visibility.Visible; }
            },
            ButtonKind.Quiet);
        appVersion.HorizontalAlignment = System.Windows.HorizontalAlignment.Left;
        _col.Children.Add(appVersion);
        _col.Children.Add(tapsHint);
        // Restore focus: a toggled heading or the first settings chip, else the element focused before.
        if (_focusSettingsFirst && _settingsOpen) _focusAfterRender = "pos-ui-scale-toggle-site";
        // The flag is used once: it is cleared even when the block was not opened, so it never
        // carries into a later pass.
        _focusSettingsFirst = false;
        // A pending toggle target replaces the remembered element. Index -1 then means the element
        // with that id itself, not a focus point inside it.
        var focusTarget = _focusAfterRender ?? focusId;
        if (_focusAfterRender != null) focusIndex = -1;
        _focusAfterRender = null;
        // With an index of 0 or more, the target becomes the focus point at that position inside
        // the element with the id. A position that no longer exists gives null, and focus is not
        // restored.
        var target = focusTarget is null ? null : ById(this, focusTarget);
        if (target is not null && focusIndex >= 0)
            target = Focusables(target).ElementAtOrDefault(focusIndex);
        if (target is not null)
        {
            var el = target;
            // Once laid out; not when the focus has moved to another element meanwhile.
            Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Input, () =>
            {
                // Queued at Input priority so the new elements are in place. It is skipped when
                // the target became invisible or when focus already sits on a connected element
                // outside this menu.
                if (!el.IsVisible || IsKeyboardFocusWithinOther()) return;
                // Focus alone would scroll; keep the offset.
                var scroll = BodyScroll();
                // Focusing can bring the element into view and move the scroller. The offset is
                // saved before and restored after, so a re-render does not jump; a restored text
                // box caret is clamped to the new text length.
                var before = scroll?.VerticalOffset;
                el.Focus();
                if (scroll is not null && before is { } y) scroll.ScrollToVerticalOffset(y);
                // Keep the caret where it was in a text field
                if (el is System.Windows.Controls.TextBox tb && keepCaret is { } c)
                    tb.CaretIndex = Math.Min(c, tb.Text.Length);
            });
        }
        // A heading was opened: scroll to it (for the settings — to the settings block's heading).
        if (_scrollToAfterRender is { } stid)
        {
            // Cleared before use, so a failed lookup is not retried on the next pass.
            _scrollToAfterRender = null;
            // The settings heading in the foot is never inside _col, so for its id the settings
            // block's section heading is used; any other id is looked up in the column.
            var anchor = stid == "pos-menu-device-settings" ? settingsContainer : ById(_col, stid);
            if (anchor is not null) ScrollToTop(anchor);
        }
    }

    /// <summary>Keyboard focus is on a live element outside this menu.</summary>
    private bool IsKeyboardFocusWithinOther()
    {
        // Returns false when nothing visual has focus, when the window itself holds focus, or when
        // the focused visual is no longer connected to a presentation source, such as an element
        // from a cleared pass. Only a connected element outside this control counts.
        if (System.Windows.Input.Keyboard.FocusedElement is not System.Windows.Media.Visual v
            || v is System.Windows.Window || System.Windows.PresentationSource.FromVisual(v) is null) return false;
        return !IsAncestorOf(v);
    }

    /// <summary>Focused element: the nearest AUTOMATION ID and its position among that element's focus points
    ///   (a row may consist of several). TextBox: its caret.</summary>
    private static (string? Id, int Index, int? Caret) FocusedIn(System.Windows.Media.Visual root)
    {
        // Walks up from the focused element to the first ancestor with a non-empty automation id,
        // climbing visuals through the visual tree and other nodes through the logical tree. The
        // index is -1 when the focused element carries the id itself, else its position among that
        // ancestor's focus points. Example: the second text box inside a group with id X gives (X,
        // 1, that box's caret).
        if (System.Windows.Input.Keyboard.FocusedElement is not System.Windows.FrameworkElement f
            || !root.IsAncestorOf(f)) return (null, -1, null);
        for (System.Windows.DependencyObject? c = f; c is not null && c != root;
             c = c is System.Windows.Media.Visual vis ? System.Windows.Media.VisualTreeHelper.GetParent(c)
                 : System.Windows.LogicalTreeHelper.GetParent(c))
        {
            if (c is not System.Windows.FrameworkElement fe) continue;
            var id = System.Windows.Automation.AutomationProperties.GetAutomationId(fe);
            if (id is { Length: > 0 })
                return (id, fe == f ? -1 : Focusables(fe).IndexOf(f), (f as System.Windows.Controls.TextBox)?.CaretIndex);
        }
        return (null, -1, null);
    }

    /// <summary>Buttons and text boxes under the root, in logical order; containers are not descended into past them.</summary>
    private static List<System.Windows.FrameworkElement> Focusables(System.Windows.DependencyObject root)
    {
        // Walks the logical tree depth-first. A button or text box is taken and not entered, so a
        // button's own content never adds focus points. FocusedIn and Render both use this order,
        // so a position found before a rebuild points at the same kind of element after it.
        var found = new List<System.Windows.FrameworkElement>();
        void Walk(System.Windows.DependencyObject from)
        {
            foreach (var o in System.Windows.LogicalTreeHelper.GetChildren(from))
            {
                if (o is not System.Windows.DependencyObject d) continue;
                if (d is System.Windows.Controls.Primitives.ButtonBase or System.Windows.Controls.TextBox)
                    found.Add((System.Windows.FrameworkElement)d);
                else Walk(d);
            }
        }
        Walk(root);
        return found;
    }

    /// <summary>The subtree element with this AUTOMATION ID; null if there is none.</summary>
    private static System.Windows.FrameworkElement? ById(System.Windows.DependencyObject root, string id)
    {
        // Depth-first, with parents checked before their children; the first match is returned, so
        // with duplicate ids the earliest in logical order wins.
        foreach (var o in System.Windows.LogicalTreeHelper.GetChildren(root))
        {
            if (o is not System.Windows.DependencyObject d) continue;
            if (d is System.Windows.FrameworkElement fe
                && System.Windows.Automation.AutomationProperties.GetAutomationId(fe) == id) return fe;
            if (ById(d, id) is { } found) return found;
        }
        return null;
    }

    /// <summary>Scrolls the sheet so the element's top is at the top of the visible area, once laid out.</summary>
    private void ScrollToTop(System.Windows.FrameworkElement el)
    {
        // Loaded priority runs after layout, so TransformToAncestor sees real positions. The
        // element must still be visible and inside the column when the callback runs.
        Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Loaded, () =>
        {
            var scroll = BodyScroll();
            if (scroll is null || !el.IsVisible || !_col.IsAncestorOf(el)) return;
            // The element's top is measured against _col, not the scroller; a negative value is
            // clamped to 0.
            var y = el.TransformToAncestor(_col).Transform(new Point()).Y;
            scroll.ScrollToVerticalOffset(Math.Max(0, y));
        });
    }

    private System.Windows.Controls.ScrollViewer? BodyScroll()
    {
        // Climbs the column's visual parents to the first ScrollViewer; the result is null when
        // the column is not hosted in one or is not yet in a visual tree.
        System.Windows.DependencyObject? o = _col;
        while (o is not null && o is not System.Windows.Controls.ScrollViewer)
            o = System.Windows.Media.VisualTreeHelper.GetParent(o);
        return o as System.Windows.Controls.ScrollViewer;
    }

    /// <summary>«Device settings»: everything that serves THIS device, in blocks, with jump chips at the
    ///   top. The plan may reorder the blocks by zones and collapse some of them.</summary>
    private void DeviceSettings(PosSession s, PosWindowPlan? plan)
    {
        // Each entry of blocks records a block id and the column index where that block starts,
        // and consecutive entries mark out one segment. The plan can reorder or collapse segments,
        // and those with an id become jump targets.
        var blocks = new List<(string? Id, int Index)>();
        // The column length before the settings; every element added from here on belongs to a
        // settings block.
        int from = _col.Children.Count;
        // Marks where the next block starts; a null id is not a jump target
        void opt(string? id) => blocks.Add((id, _col.Children.Count));

        // The first block (the look settings) has no id, so it gets no jump chip, but the plan can
        // still move it.
        opt(null);
        LookSection(s.Prefs);
        // Jumps to a block's beginning: a chip shows only where its block exists here and is visible.
        var jumps = new System.Windows.Controls.WrapPanel { Margin = new System.Windows.Thickness(0, 6, 0, 2) };
        var jumpTo = new List<(string Block, System.Windows.Controls.Button Chip)>();
        // Adds a chip that scrolls to the start of its block. The lookup happens at click time, so
        // the chip uses the _jumpTargets of the latest pass. On a touch screen the chip gets the
        // touch target height.
        void jump(string block, string label)
        {
            var j = Ux.Button("↓ " + label, Ux.Id("pos-menu-settings-jump-" + block),
                () => { if (_jumpTargets.TryGetValue(block, out var el)) ScrollToTop(el); },
                ButtonKind.Tonal);
            if (_shell.Window.AppTheme.Touch) j.SetResourceReference(
                System.Windows.FrameworkElement.MinHeightProperty, "Pos.Size.Target");
            j.Margin = new System.Windows.Thickness(0, 0, 6, 6);
            jumps.Children.Add(j);
            jumpTo.Add((block, j));
        }
        // Chips exist for four blocks only; FinishSettings hides any chip whose block is absent or
        // collapsed.
        jump("dmScreen", PosAppStrings.WinScreenSizeTitle);
        jump("dmBridge", PosAppStrings.AppBridgeSection);
        jump("dmDevicePrinter", PosPrintRoutingTexts.For(s.Locale).DeviceTitle);
        jump("dmTheme", PosThemeStrings.For(GarvoraLanguage.Current).Title);
        _col.Children.Add(Ux.Group("pos-menu-settings-jumps", jumps,
            SectionTexts.For(s.Locale).DeviceSettings));
        // The view, service-mode and category-navigation choices form one block under
        // dmViewChoice. Each pick goes through SetView, which re-renders.
        opt("dmViewChoice");
        _col.Children.Add(Ux.Section(PosAppStrings.PosViewLabel));
        _col.Children.Add(SiteChoice(PosAppStrings.PosViewLabel, "pos-view-toggle",
            "pos-view-toggle-site", "pos-view-toggle-source", s.Prefs.CatalogViewChoice,
            new[] { (PosLayout.List, PosAppStrings.PosViewList, "pos-view-toggle-list"),
                    (PosLayout.Tiles, PosAppStrings.PosViewTiles, "pos-view-toggle-tiles") },
            pick: v => SetView(() => s.Prefs.LayoutChoice = v)));
        // Service mode: table or counter
        _col.Children.Add(Ux.Section(PosAppStrings.PosModeLabel));
        _col.Children.Add(SiteChoice(PosAppStrings.PosModeLabel, "pos-mode-toggle",
            "pos-mode-toggle-site", "pos-mode-toggle-source", s.Prefs.ServiceModeResolved,
            new[] { (PosMode.Table, PosAppStrings.PosModeTable, "pos-mode-toggle-table"),
                    (PosMode.Counter, PosAppStrings.PosModeCounter, "pos-mode-toggle-counter") },
            pick: v => SetView(() => s.Prefs.ServiceModeChoice = v)));
        _col.Children.Add(Ux.Section(PosAppStrings.PosCategoryNavLabel));
        _col.Children.Add(SiteChoice(PosAppStrings.PosCategoryNavLabel, "pos-category-nav-toggle",
            "pos-category-nav-toggle-site", "pos-category-nav-toggle-source",
            s.Prefs.CategoryNavChoiceResolved,
            new[] { (Strip, PosAppStrings.PosCategoryNavStrip, "pos-category-nav-toggle-strip"),
                    (Drill, PosAppStrings.PosCategoryNavDrill, "pos-category-nav-toggle-drilldown") },
            pick: v => SetView(() => s.Prefs.CategoryNavChoice = v)));
        opt(null);
        WorkSection(s.Prefs);

        opt(null);
        ConfigureScreenItem();

        // ScreenSection also adds the screen-size part, so the dmScreen jump lands on the
        // touch-screen heading that starts this block.
        opt("dmScreen");
        ScreenSection(s);
        // CustomerScreenSection may add nothing. The recorded start then equals the next block's
        // start, and this segment is empty.
        opt("dmCustomerScreen");
        CustomerScreenSection(s.Prefs);

        opt("dmRegisterName");
        _col.Children.Add(Ux.Section(PosAppStrings.PosRegisterNameLabel));
        _col.Children.Add(RegisterName(s));
        opt("dmBridge");
        // Built once; the group holds the section heading and the bridge view, so the plan moves
        // both together.
        _bridgeBlock ??= Ux.Group("pos-menu-bridge",
            Ux.Column(4, Ux.Section(PosAppStrings.AppBridgeSection), new BridgeSettingsView(s.Bridge)),
            PosAppStrings.AppBridgeSection);
        // Reset on every pass because a cached element keeps a Collapsed state from an earlier
        // arrangement; freshly built blocks start visible anyway.
        _bridgeBlock.Visibility = System.Windows.Visibility.Visible;
        _col.Children.Add(_bridgeBlock);
        opt("dmDevicePrinter");
        // Uses the current location's id, or the shift location from the preferences when no
        // location is current. A change of this value rebuilds the printer view for the new
        // location.
        var slocation = s.CurrentLocation?.Id ?? s.Prefs.ShiftLocationId;
        if (_printerBlock is null || _printerBlockLocation != slocation)
        {
            _printerBlock = new DevicePrinterView(s, slocation);
            _printerBlockLocation = slocation;
        }
        _printerBlock.Visibility = System.Windows.Visibility.Visible;
        _col.Children.Add(_printerBlock);
        // Long press for print documents
        opt("dmLongPress");
        // The models are built with a callback that always reports no receipt; only
        // LongPressEnabled is read and written here.
        var longPress = PosPrintDocsModels.For(s, () => Task.FromResult(false)); // no receipt: only the flag
        _col.Children.Add(Ux.Section(PrintDocsTexts.LongPress));
        // Each segment writes the flag and re-renders, so the active chip follows the new value.
        _col.Children.Add(Segmented(Ux.Id("pos-print-docs-longpress-toggle"), PrintDocsTexts.LongPress,
            new[] { (UiStrings.Yes, longPress.LongPressEnabled, (Action)(() => { longPress.LongPressEnabled = true; Render(); })),
                    (UiStrings.No, !longPress.LongPressEnabled, (Action)(() => { longPress.LongPressEnabled = false; Render(); })) }));
        var hint = Ux.Caption(PrintDocsTexts.LongPressHint);
        hint.TextWrapping = System.Windows.TextWrapping.Wrap;
        _col.Children.Add(hint);
        opt(null);
        // Skipped when Render already put autonomy under «More operations» in this pass.
        if (s.Autonomy.Station is not null && !_autonomyInMenu) // not already under «More operations»
            _col.Children.Add(Item(PosAppStrings.AutonomyMenuEntry, Ux.Id("open-autonomy"),
                _shell.OpenAutonomy));
        opt("dmTheme");
        _col.Children.Add(ThemeSection());
        opt("dmLanguage");
        _col.Children.Add(Appearance());
        // Jump targets: refilled on each pass.
        _jumpTargets.Clear();
        // Only blocks with an id whose start index lies inside the column get a target, and the
        // target is the first element of that block.
        foreach (var (id, index) in blocks)
            if (id is not null && index < _col.Children.Count
                && _col.Children[index] is System.Windows.FrameworkElement fe)
                _jumpTargets[id] = fe;
        // Arrangement: block order by zones; blocks in card zones are collapsed. No plan: factory order.
        var blockIds = blocks.Select(static b => b.Item1).ToList();
        // Returns null when the plan does not arrange the settings. The factory order then stays,
        // and only the chips are fixed up.
        var arrange = PosWindowZoneRules.ArrangeBlocks(blockIds, plan, "deviceMenuSettings");
        if (arrange is null) { FinishSettings(); return; }
        var built = _col.Children.Cast<System.Windows.UIElement>().Skip(from).ToList();
        // Segment n runs from its own start to the next block's start, and the last one runs to
        // the end. Example: from = 10, starts 10, 13 and 15, and eight built elements give
        // segments of 3, 2 and 3 elements (columns 10–12, 13–14 and 15–17).
        var segs = blocks.Select((b, n) => built.Skip(b.Item2 - from).Take((n + 1 < blocks.Count ? blocks[n + 1].Item2 : from + built.Count) - b.Item2).ToList()).ToList();
        // Removes the settings elements from the end back to from, leaving the earlier menu parts
        // in place, so they can be re-added in the plan's order.
        while (_col.Children.Count > from)
            _col.Children.RemoveAt(_col.Children.Count - 1);
        // order lists segment indices in their new sequence, and any index in cards is added
        // collapsed. A segment missing from order is not put back into the column.
        var (order, cards) = arrange.Value;
        foreach (var i in order)
            foreach (var el in segs[i])
            {
                // Collapsed elements stay in the column, so _jumpTargets still points at them and
                // FinishSettings can hide their chips.
                if (cards.Contains(i)) el.Visibility = System.Windows.Visibility.Collapsed;
                _col.Children.Add(el);
            }
        FinishSettings();

        // Jump chips are visible only for present and visible blocks.
        void FinishSettings()
        {
            // A chip stays visible only when its block has a target and that target is Visible. It
            // runs after the arrangement, so cards collapsed there are taken into account.
            foreach (var (block, chip) in jumpTo)
                chip.Visibility = _jumpTargets.TryGetValue(block, out var tgt)
                    && tgt.Visibility == System.Windows.Visibility.Visible
                        ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed;
        }
    }

    /// <summary>Updates: a banner with the install action while a newer version is known.</summary>
    private void UpdateAvailableNotice()
    {
        // Adds nothing when updates are disabled, or while an update is applying, restarting or
        // has failed.
        var controller = _shell.Window.Updates;
        var state = controller.State; var row = controller.Row;
        if (!controller.Enabled
            || state.Stage is UpdateStage.Applying or UpdateStage.Restart or UpdateStage.Failed) return;
        // The version comes from the check row when it reports Available, else from the controller
        // state while downloading or downloaded. Any other case gives null and no banner. The size
        // is taken from the same source as the version.
        var available = row.Stage == UpdateRowStage.Available ? row.Available
            : state.Stage is UpdateStage.Downloading or UpdateStage.Downloaded
            ? state.Version : null;
        if (string.IsNullOrEmpty(available)) return;
        // While downloading, the busy text is appended after the version.
        _col.Children.Add(Ux.Banner("⬆ " + Available(available, row.Stage == UpdateRowStage.Available
            ? row.SizeBytes : state.SizeBytes)
            + (state.Stage == UpdateStage.Downloading ? " · " + PosAppStrings.UpdateBusy : ""), BannerTone.Info,
            "pos-update-menu-available"));
        var install = Item(PosAppStrings.UpdateInstall, Ux.Id("pos-update-menu-available-install"),
            _shell.Window.InstallUpdate, ButtonKind.Primary);
        if (install is System.Windows.FrameworkElement f) f.Margin = new System.Windows.Thickness(0, 4, 0, 12);
        _col.Children.Add(install);
    }

    private void UpdateSection()
    {
        var controller = _shell.Window.Updates;
        // Disabled updates add nothing, which leaves the range Render may collapse empty.
        if (!controller.Enabled) return;
        var row = controller.Row;
        var check = PosActionIcon.With(Ux.ListItem(PosAppStrings.UpdateCheck,
            Ux.Id("pos-update-check"), () => _shell.Window.CheckUpdatesAsync()), PosIconName.Sync);
        check.HorizontalAlignment = System.Windows.HorizontalAlignment.Stretch;
        check.HorizontalContentAlignment = System.Windows.HorizontalAlignment.Left;
        // The check button is disabled while a check is running, so another tap cannot start a
        // second one.
        check.IsEnabled = row.Stage != UpdateRowStage.Checking;
        check.Margin = new System.Windows.Thickness(0, 12, 0, 2);
        _col.Children.Add(check);
        _col.Children.Add(CsTestIdExtensions.TestId(Ux.Caption(Row(row, false)), "pos-update-check-state"));
        // Only a verified update to install, and not while one is being applied.
        if (row.Stage == UpdateRowStage.Available
            && _shell.Window.Updates.State.Stage is not (UpdateStage.Applying or UpdateStage.Restart))
            _col.Children.Add(Item(PosAppStrings.UpdateInstall, Ux.Id("pos-update-menu-install"),
                _shell.Window.InstallUpdate, ButtonKind.Primary));
    }

    /// <summary>«Configure screen…»: the entry to the design mode, with a note when it is blocked,
    ///   pending or for managers only.</summary>
    private void ConfigureScreenItem()
    {
        // The entry always shows. The caption below gives the first of: the blocked reason, the
        // pending note, or the manager-only text when design is not allowed; when none applies
        // there is no caption.
        var design = _shell.Design;
        _col.Children.Add(Item(PosAppStrings.DesignModeEntryTitle,
            Ux.Id("pos-menu-configure-screen"), () => design.OpenEntry(PosDesignVia.Menu),
            icon: PosIconName.Edit));
        var note = design.BlockedReason() ?? design.PendingNote()
            ?? (design.CanDesign() ? null : PosAppStrings.DesignModeEntryManagerOnly);
        if (note is not null)
        {
            var noteText = Ux.Caption(note);
            noteText.TextWrapping = System.Windows.TextWrapping.Wrap;
            noteText.Margin = new System.Windows.Thickness(0, -4, 0, 8);
            _col.Children.Add(noteText);
        }
    }

    private void ScreenSection(PosSession s)
    {
        // Touch screen: auto / yes / no; applies immediately.
        _col.Children.Add(Ux.Section(PosAppStrings.WinTouchScreenTitle));
        // TouchScreen has three states: null means automatic and selects the Auto segment, while
        // true and false select Yes and No.
        var touch = s.Prefs.TouchScreen;
        _col.Children.Add(Segmented(Ux.Id("pos-touch-screen-toggle"), PosAppStrings.WinTouchScreenTitle,
            new[] { (PosAppStrings.WinTouchAuto, touch is null, (Action)(() => SetTouch(s, null))),
                    (UiStrings.Yes, touch == true, (Action)(() => SetTouch(s, true))),
                    (UiStrings.No, touch == false, (Action)(() => SetTouch(s, false))) }));
        // The hint names what the device reports about touch input, whatever is chosen above.
        var hint = Ux.Caption(PosAppStrings.WinTouchHint(PosDeviceClass.HasTouch()
            ? PosAppStrings.WinTouchStateTouch : PosAppStrings.WinTouchStateDesktop));
        hint.TextWrapping = System.Windows.TextWrapping.Wrap;
        _col.Children.Add(hint);
        ScreenSizeSection(s);
    }

    /// <summary>The device's screen size: its status, the diagonal field and the size class choice;
    ///   a conflict between the detected diagonal and the chosen class is shown.</summary>
    private void ScreenSizeSection(PosSession s)
    {
        _col.Children.Add(Ux.Section(PosAppStrings.WinScreenSizeTitle));
        _col.Children.Add(CsTestIdExtensions.TestId(
            Ux.Caption(PosScreenSizeTexts.Status(s.ScreenSize)), "pos-screen-size-status"));
        ScreenDiagField(s);
        // A missing size class is shown as the «auto» choice.
        var choice = s.Prefs.ScreenSizeClass ?? "auto";
        _col.Children.Add(Segmented(Ux.Id("pos-screen-size-choice"), PosAppStrings.WinScreenSizeTitle,
            PosScreenSizeClass.Choices.Select(id => (PosScreenSizeTexts.Choice(id), id == choice,
                (System.Action)(() => SetScreenSize(s, id)))).ToList()));
        // Detected diagonal and choice conflict; a manually typed diagonal gets no comment.
        if (!s.ScreenSize.ManualDiagonal
            && PosScreenSizeTexts.Conflict(s.ScreenPassportDiagIn, s.Prefs.ScreenSizeClass) is { } conflict)
        {
            // Shown only for a detected diagonal; a manually typed diagonal suppresses the
            // conflict note.
            var conflictText = Ux.Caption(conflict);
            conflictText.TextWrapping = System.Windows.TextWrapping.Wrap;
            _col.Children.Add(CsTestIdExtensions.TestId(conflictText, "pos-screen-size-conflict"));
        }
    }

    /// <summary>The «Screen size» field in inches with its source; the typed value replaces the detected one
    ///   only on an explicit save.</summary>
    private void ScreenDiagField(PosSession s)
    {
        // The field keeps a draft across re-renders and saves only through the Save button. The
        // error caption starts hidden, and the reset button is enabled only while a manual value
        // is saved.
        var saved = s.ScreenManualDiag;
        var title = Ux.Caption(PosAppStrings.WinScreenDiagLabel);
        var source = CsTestIdExtensions.TestId(
            Ux.Caption(PosScreenSizeTexts.DiagSource(s.ScreenSize)), "pos-screen-diag-source");
        // Shows the draft when one exists, so typed text survives a re-render; otherwise it shows
        // the saved value.
        var box = Ux.Input(Ux.Id("pos-screen-diag-input"), PosAppStrings.WinScreenDiagLabel,
            _diagDraft ?? SavedDiagText, false, true, 5);
        box.ToolTip = PosAppStrings.WinScreenDiagPlaceholder;
        box.Width = 140;
        box.HorizontalAlignment = System.Windows.HorizontalAlignment.Left;
        var error = Ux.Caption("");
        error.TextWrapping = System.Windows.TextWrapping.Wrap;
        error.Visibility = System.Windows.Visibility.Collapsed;
        System.Windows.Automation.AutomationProperties.SetAutomationId(error, "pos-screen-diag-error");
        var row = new System.Windows.Controls.WrapPanel { Margin = new System.Windows.Thickness(0, 6, 0, 0) };
        // The last argument is DiagDirty at build time, and the TextChanged handler below keeps
        // the enabled state in step with it.
        var save = Ux.Button(PosAppStrings.WinScreenDiagSave, Ux.Id("pos-screen-diag-save"),
            () =>
            {
                // Parse yields null for text it rejects. The error then names the accepted range,
                // formatted from 5 and 100.
                if (PosScreenDiag.Parse(box.Text) is { } inches)
                {
                    Apply(inches);
                    return;
                }
                error.Text = PosAppStrings.WinScreenDiagInvalid(PosScreenDiag.Format(5), PosScreenDiag.Format(100));
                error.Visibility = System.Windows.Visibility.Visible;
            }, ButtonKind.Primary, DiagDirty);
        // Every change, whether typed or from a preset, stores the draft and re-evaluates
        // DiagDirty, so typing back the saved value disables Save again.
        box.TextChanged += (_, _) =>
        {
            _diagDraft = box.Text; // the draft is kept through the menu's re-renders
            save.IsEnabled = DiagDirty;
        };
        row.Children.Add(Act(save));
        row.Children.Add(Act(Ux.Button(PosAppStrings.WinScreenDiagClear, Ux.Id("pos-screen-diag-reset"),
            () => Apply(null), ButtonKind.Normal, saved is not null)));
        // Common sizes: one tap fills the field, it does not save.
        var common = new System.Windows.Controls.WrapPanel();
        // Presets only set the field text. The TextChanged handler turns that text into a draft,
        // and nothing is saved until Save is pressed.
        foreach (var size in PosScreenDiag.Common)
        {
            var preset = PosScreenDiag.Format(size);
            common.Children.Add(Act(Ux.Button(preset + "″", null, () => box.Text = preset)));
        }
        var hint = Ux.Caption(PosAppStrings.WinScreenDiagHint);
        hint.TextWrapping = System.Windows.TextWrapping.Wrap;
        _col.Children.Add(Ux.Group("pos-screen-diag",
            Ux.Column(4, title, source, box, common, row, error, hint),
            PosAppStrings.WinScreenDiagLabel));
        // Shared by Save (parsed inches) and reset (null). A saved result clears the draft, copies
        // the model's stored diagonal into the session and re-renders. A failure shows an error
        // and keeps the draft. A result other than these two changes nothing here.
        async void Apply(double? inches)
        {
            error.Visibility = System.Windows.Visibility.Collapsed;
            var models = _shell.Models.Register;
            switch (await models.SetScreenDiagAsync(inches))
            {
                case PosRegisterModel.ScreenDiagResult.Saved:
                    _diagDraft = null;
                    s.SetScreenManualDiag(models.ScreenDiag);
                    Render();
                    break;
                case PosRegisterModel.ScreenDiagResult.Failed:
                    error.Text = PosAppStrings.WinScreenDiagFailed;
                    error.Visibility = System.Windows.Visibility.Visible;
                    break;
            }
        }
    }

    /// <summary>Sets the screen size class; «auto» clears the choice.</summary>
    private void SetScreenSize(PosSession s, string id)
    {
        s.SetScreenSizeClass(id == "auto" ? null : id);
        Render();
    }

    // ── Customer screen ──

    private void OnCustomerScreen() => Dispatcher.BeginInvoke(Render);

    private void CustomerScreenSection(PosPrefs prefs)
    {
        var screen = _shell.Window.CustomerScreen;
        if (screen is null) return; // no customer screen: no section
        _col.Children.Add(Ux.Section(PosAppStrings.WinCustomerScreenTitle));
        var on = prefs.CustomerScreenEnabled;
        _col.Children.Add(Segmented(Ux.Id("pos-customer-screen-toggle"),
            PosAppStrings.WinCustomerScreenTitle,
            new[] { (PosAppStrings.WinCustomerScreenOn, on, (Action)(() => SetCustomerScreen(screen, () => prefs.CustomerScreenEnabled = true))),
                    (PosAppStrings.WinCustomerScreenOff, !on, (Action)(() => SetCustomerScreen(screen, () => prefs.CustomerScreenEnabled = false))) }));
        // Monitor numbers come from the full list, so a monitor keeps the same number whether or
        // not it is free.
        var (all, free) = screen.Monitors();
        // Status gives the monitor in use, if any, and the state that selects the explanation
        // below. A Shown state without a monitor falls through to the no-monitor text.
        var (current, state) = screen.Status;
        // A monitor choice appears only when the screen is on and more than one free monitor
        // exists.
        if (on && free.Count > 1)
            _col.Children.Add(Segmented(Ux.Id("pos-customer-screen-monitor"),
                PosAppStrings.WinCustomerScreenTitle,
                free.Select(m => (PosAppStrings.WinCustomerScreenMonitor(
                        CustomerScreen.Number(all, m).ToString()), current?.Id == m.Id,
                    (Action)(() => SetCustomerScreen(screen, () => prefs.CustomerScreenMonitor = m.Id)))).ToList()));
        // The current state is explained under the switch.
        var note = state switch
        {
            CustomerScreenState.Shown when current is not null => PosAppStrings.WinCustomerScreenShown(CustomerScreen.Number(all, current).ToString()),
            CustomerScreenState.Standalone => PosAppStrings.WinCustomerScreenStandalone,
            CustomerScreenState.Off => PosAppStrings.WinCustomerScreenOffHint,
            CustomerScreenState.SingleScreen => PosAppStrings.WinCustomerScreenMirrored,
            _ => PosAppStrings.WinCustomerScreenNoMonitor,
        };
        var comment = Ux.Caption(note);
        comment.TextWrapping = System.Windows.TextWrapping.Wrap;
        _col.Children.Add(CsTestIdExtensions.TestId(comment, "pos-customer-screen-state"));
        if (screen.TouchHome is { } touch)
        {
            var touchText = Ux.Caption(PosAppStrings.WinCustomerScreenTouchHome(
                CustomerScreen.Number(all, touch).ToString()));
            touchText.TextWrapping = System.Windows.TextWrapping.Wrap;
            _col.Children.Add(CsTestIdExtensions.TestId(touchText, "pos-customer-screen-touch"));
        }
        var actions = new System.Windows.Controls.WrapPanel { Margin = new System.Windows.Thickness(0, 6, 0, 8) };
        // Actions depend on the state: extend only on a single screen, where a failure flashes a
        // message; swap and test only while shown; identify whenever more than one monitor exists.
        // The row is added only if it holds a button.
        if (state == CustomerScreenState.SingleScreen)
            actions.Children.Add(Act(Ux.Button(PosAppStrings.WinCustomerScreenExtend,
                "pos-customer-screen-extend",
                () => { if (!screen.Extend()) _shell.Session.ShowFlash(PosAppStrings.WinCustomerScreenExtendFailed); },
                ButtonKind.Primary)));
        if (state == CustomerScreenState.Shown)
        {
            // Swap re-renders, so the shown-on text and the monitor chips follow the new
            // assignment.
            actions.Children.Add(Act(Ux.Button(PosAppStrings.WinCustomerScreenSwap,
                "pos-customer-screen-swap", () => { screen.SwapMonitors(); Render(); })));
            actions.Children.Add(Act(Ux.Button(PosAppStrings.WinCustomerScreenTest,
                "pos-customer-screen-test", () => screen.ShowTestReceipt(TestLines()))));
        }
        if (all.Count > 1)
            actions.Children.Add(Act(Ux.Button(PosAppStrings.WinCustomerScreenIdentify,
                "pos-customer-screen-identify", screen.Identify)));
        if (actions.Children.Count > 0) _col.Children.Add(actions);
    }

    private static WindowsButton Act(WindowsButton b)
    {
        b.Margin = new System.Windows.Thickness(0, 0, 8, 8);
        return b;
    }

    /// <summary>Lines of a test receipt for the customer screen, in the location's currency.</summary>
    private IReadOnlyList<string> TestLines()
    {
        var s = _shell.Session;
        // The item text keeps the literal {n} placeholder for TestReceipt to fill. The currency is
        // the current location's, or the shift location's when none is current.
        return CustomerScreen.TestReceipt(
            PosAppStrings.WinCustomerScreenTestItem("{n}"),
            s.CurrencyOf(s.CurrentLocation?.Id ?? s.Prefs.ShiftLocationId),
            new CustomerDisplay.Labels(PosAppStrings.PosTotal, PosAppStrings.PosFiscalServiceLine,
                PosAppStrings.PosTip, "Discount · {label} −{percent}%"));
    }

    private void SetCustomerScreen(Ui.PosCustomerScreen screen, Action change)
    {
        // Order matters: the preference changes first, then the screen refreshes from it, then the
        // menu redraws the new state.
        change();
        screen.Refresh();
        Render();
    }

    private void SetTouch(PosSession s, bool? value)
    {
        s.SetTouchScreen(value);
        // TouchChip and the jump chips read AppTheme.Touch for their height, so the re-render that
        // follows picks up the new sizes.
        _shell.Window.AppTheme.Touch = PosDeviceClass.TouchInput(value);
        Render();
    }

    /// <summary>The register's name: saved as it is typed; the hint shows the computer name.</summary>
    private static System.Windows.UIElement RegisterName(PosSession s)
    {
        // Static, and typing never re-renders: each keystroke saves through SetRegisterName and
        // reveals the saved mark, leaving focus and caret untouched.
        var box = Ux.Input(Ux.Id("pos-register-name"), PosAppStrings.PosRegisterNameLabel,
            s.Prefs.RegisterName ?? "", false, false, 60);
        box.ToolTip = PosAppStrings.PosRegisterNamePlaceholder;
        var saved = Ux.Caption("✓ " + PosAppStrings.PosRegisterNameSaved);
        saved.Visibility = System.Windows.Visibility.Collapsed;
        System.Windows.Automation.AutomationProperties.SetAutomationId(saved, "pos-register-name-saved");
        box.TextChanged += (_, _) =>
        {
            s.SetRegisterName(box.Text);
            saved.Visibility = System.Windows.Visibility.Visible;
        };
        // The hint shows the computer name, or a dash when it is unknown.
        return Ux.Column(4, box, saved, Ux.Caption(
            PosAppStrings.PosRegisterNameHint(PosSession.ComputerName ?? "—")));
    }

    /// <summary>Work preferences: hotkeys, feedback sound, auto-lock, and the site's auto-next setting.</summary>
    private void WorkSection(PosPrefs prefs)
    {
        // WorkChoice bundles the site values and this device's choices for every work setting read
        // below.
        var choice = prefs.WorkChoice;
        var texts = PosWorkPrefsStrings.For(GarvoraLanguage.Current);
        _col.Children.Add(Ux.Section(texts.Hotkeys));
        _col.Children.Add(SiteChoice(texts.Hotkeys, "pos-hotkeys-toggle",
            "pos-hotkeys-toggle-site", "pos-hotkeys-toggle-source",
            choice.KeyboardShortcuts,
            new[] { (true, texts.On, "pos-hotkeys-toggle-on"), (false, texts.Off, "pos-hotkeys-toggle-off") },
            pick: v => SetView(() => prefs.KeyboardShortcutsChoice = v)));
        _col.Children.Add(Ux.Section(texts.Sound));
        _col.Children.Add(SiteChoice(texts.Sound, "pos-feedback-sound",
            "pos-feedback-sound-site", "pos-feedback-sound-source",
            choice.Sound,
            new[] { (PosFeedbackSound.OnScans, texts.SoundScans, "pos-feedback-sound-scans"),
                    (PosFeedbackSound.OnErrors, texts.SoundErrors, "pos-feedback-sound-errors"),
                    (PosFeedbackSound.Off, texts.Off, "pos-feedback-sound-off") },
            pick: v => SetView(() => prefs.FeedbackSoundChoice = v)));
        if (choice.Site.HapticsUnsupported)
            _col.Children.Add(CsTestIdExtensions.TestId(
                Ux.Caption(texts.NoVibration), "pos-feedback-haptics-unsupported"));
        // Auto-lock: the standard choices plus the site's and the current value, sorted.
        _col.Children.Add(Ux.Section(texts.AutoLock));
        // A SortedSet removes duplicates and sorts in ascending order, so the site's value and the
        // current value always appear as options. Example: standard choices 5 and 15, a site value
        // of 10 and a current value of 5 give 5, 10, 15.
        var minutes = new SortedSet<int>(PosIdleLock.Choices)
            { choice.AutoLockMinutes.Site, choice.AutoLockMinutes.Value }.ToList();
        _col.Children.Add(SiteChoice(texts.AutoLock, "pos-auto-lock",
            "pos-auto-lock-site", "pos-auto-lock-source",
            choice.AutoLockMinutes,
            minutes.Select(m => (m, texts.MinutesOf(m), $"pos-auto-lock-{m}")).ToList(),
            pick: v => SetView(() => prefs.AutoLockChoice = v)));
        // Auto-next after payment is only reported as the site sets it; there is no device choice
        // for it here.
        _col.Children.Add(CsTestIdExtensions.TestId(
            Ux.Caption(choice.Site.AutoNextAfterPay ? texts.AutoNextOn : texts.AutoNextOff),
            "pos-auto-next-source"));
    }

    /// <summary>Look: interface scale and the ticket side.</summary>
    private void LookSection(PosPrefs prefs)
    {
        var looks = PosLookChoiceStrings.For(GarvoraLanguage.Current);
        _col.Children.Add(Ux.Section(looks.Scale));
        _col.Children.Add(SiteChoice(looks.Scale, "pos-ui-scale-toggle",
            "pos-ui-scale-toggle-site", "pos-ui-scale-toggle-source",
            prefs.UiScaleChoiceResolved,
            new[] { (PosUiScale.Md, looks.ScaleNormal, "pos-ui-scale-toggle-md"),
                    (PosUiScale.Lg, looks.ScaleLarger, "pos-ui-scale-toggle-lg") },
            pick: v => SetView(() =>
            {
                prefs.UiScaleChoice = v;
                // The theme's large mode follows the resolved value, so choosing Site applies
                // whatever scale the site sets.
                _shell.Window.AppTheme.SetLarge(prefs.UiScaleChoiceResolved.Value == PosUiScale.Lg);
            })));
        // Ticket side: right or left — where the bill stands on the screen
        _col.Children.Add(Ux.Section(looks.Side));
        _col.Children.Add(SiteChoice(looks.Side, "pos-ticket-side-toggle",
            "pos-ticket-side-toggle-site", "pos-ticket-side-toggle-source",
            prefs.TicketSideChoiceResolved,
            new[] { (PosTicketSide.Right, looks.SideRight, "pos-ticket-side-toggle-right"),
                    (PosTicketSide.Left, looks.SideLeft, "pos-ticket-side-toggle-left") },
            pick: v => SetView(() => prefs.TicketSideChoice = v)));
    }
    /// <summary>
    /// Common path for view settings. It applies the change, notifies the shell and the
    /// live-settings overrides, then redraws the menu so the chips and source captions match.
    /// </summary>
    private void SetView(Action apply)
    {
        apply();
        _shell.NotifyViewSettingsChanged();
        _shell.Session.SettingsLive.OverridesChanged();
        Render();
    }

    // ── «Site / own value» choosers ──

    /// <summary>The chooser of one value: «Site» (follow the site) or an own value, with the value's source below.</summary>
    private System.Windows.UIElement SiteChoice<T>(string label, string testId, string siteId, string sourceId,
        PosChoice<T> choice, IReadOnlyList<(T Value, string Text, string TestId)> options,
        Action<T?> pick) where T : struct
    {
        var texts = PosCatalogChoiceStrings.For(GarvoraLanguage.Current);
        var chips = new System.Windows.Controls.WrapPanel();
        // The Site chip is active while the choice follows the site, and it picks null. An own
        // chip is active only when the choice does not follow the site and its value equals the
        // current one, so at most one own chip lights.
        chips.Children.Add(TouchChip(Ux.Chip(texts.Site, choice.FollowsSite, Ux.Id(siteId),
            () => pick(null))));
        foreach (var (v, text, id) in options)
            chips.Children.Add(TouchChip(Ux.Chip(text, !choice.FollowsSite
                    && EqualityComparer<T>.Default.Equals(choice.Value, v), Ux.Id(id),
                () => pick(v))));
        // The source caption maps a value to its option text. FirstOrDefault on the tuple list
        // yields a default tuple with null Text when no option matches, and the text then falls
        // back to the value's ToString.
        var source = CsTestIdExtensions.TestId(
            Ux.Caption(texts.Source(choice, v =>
                options.FirstOrDefault(o => EqualityComparer<T>.Default.Equals(o.Value, v)).Text
                ?? v.ToString() ?? "")), sourceId);
        return Ux.Column(2, Ux.Group(testId, chips, label), source);
    }

    /// <summary>On a touch screen a chip gets the touch target height (<c>Pos.Size.Target</c>).</summary>
    private System.Windows.Controls.Primitives.ToggleButton TouchChip(
        System.Windows.Controls.Primitives.ToggleButton chip)
    {
        if (_shell.Window.AppTheme.Touch)
            chip.SetResourceReference(System.Windows.FrameworkElement.MinHeightProperty,
                "Pos.Size.Target");
        return chip;
    }

    /// <summary>One-choice segmented chips, sized for touch where needed.</summary>
    private System.Windows.Controls.UserControl Segmented(string? testId, string name,
        IReadOnlyList<(string Text, bool Active, Action Pick)> options)
    {
        var root = Ux.Segmented(testId, name, options);
        // Only chips that sit directly in a panel set as the control's content are adjusted; any
        // other layout is returned unchanged.
        if (root.Content is System.Windows.Controls.Panel panel)
            foreach (var chip in panel.Children.OfType<System.Windows.Controls.Primitives.ToggleButton>())
                TouchChip(chip);
        return root;
    }

    /// <summary>Theme «Site / Own» with swatches to pick from; following the site shows the site theme's name.</summary>
    private System.Windows.UIElement ThemeSection()
    {
        var theme = _shell.Window.AppTheme;
        var texts = PosThemeStrings.For(GarvoraLanguage.Current);
        var device = theme.Device;
        var siteTheme = theme.SiteTheme;
        var box = new System.Windows.Controls.StackPanel();
        box.Children.Add(Ux.Section(texts.Title));
        // «Own» reuses the own theme chosen before, or starts from the site theme when none was
        // chosen; «Site» keeps the stored own id in the record.
        box.Children.Add(Segmented(Ux.Id("pos-theme-mode-toggle"), texts.Title, new[]
        {
            (texts.Site, device.Mode == PosThemeMode.Site, (Action)(() => SetTheme(device with { Mode = PosThemeMode.Site }))),
            (texts.Own, device.Mode == PosThemeMode.Own, (Action)(() => SetTheme(new PosDeviceTheme(PosThemeMode.Own, device.OwnId ?? siteTheme.Id)))),
        }));
        // The caption naming the active site theme appears only while the device follows the site.
        bool own = device.Mode == PosThemeMode.Own;
        if (!own)
            box.Children.Add(CsTestIdExtensions.TestId(Ux.Caption(texts.Now(texts.Name(siteTheme.Id,
                siteTheme.NameEn))), "pos-theme-site-now"));
        var current = device.OwnId ?? siteTheme.Id;
        var options = new System.Windows.Controls.WrapPanel();
        foreach (var t in DravaTraThemes.All)
        {
            var name = texts.Name(t.Id, t.NameEn);
            // A swatch is marked active only in own mode, and only for the current theme. Picking
            // any swatch switches to own mode with that theme.
            options.Children.Add(TouchChip(Ux.Chip(ThemeOption(t, name), name, own && t.Id == current,
                Ux.Id("pos-theme-option-" + t.Id),
                () => SetTheme(new PosDeviceTheme(PosThemeMode.Own, t.Id)))));
        }
        box.Children.Add(Ux.Group("pos-theme-options", options, texts.Title));
        box.Children.Add(Ux.Caption(texts.OwnHint));
        return box;
    }

    private static System.Windows.UIElement ThemeOption(DravaTraTheme t, string name)
    {
        System.Windows.Media.SolidColorBrush B(uint argb)
        {
            // Takes the low 24 bits as red, green and blue; the top byte is dropped, so the brush
            // is opaque. Example: 0xFF336699 gives R 0x33, G 0x66 and B 0x99.
            var b = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromRgb(
                (byte)(argb >> 16), (byte)(argb >> 8), (byte)argb));
            // Freezing makes the brush immutable, so WPF can share it without tracking changes.
            b.Freeze();
            return b;
        }
        var accent = new System.Windows.Controls.Border
        {
            Width = 10, Height = 10, CornerRadius = new System.Windows.CornerRadius(5),
            Background = B(t.Accent),
        };
        // The corner radius follows the theme's small radius but is capped at 6, so the 20-unit
        // swatch keeps its shape.
        var swatch = new System.Windows.Controls.Border
        {
            Width = 20, Height = 20, CornerRadius = new System.Windows.CornerRadius(Math.Min(t.RadiusSm, 6)),
            BorderThickness = new System.Windows.Thickness(1), Background = B(t.BgApp),
            BorderBrush = B(t.BorderStrong), Child = accent,
            Margin = new System.Windows.Thickness(0, 0, 8, 0),
            VerticalAlignment = System.Windows.VerticalAlignment.Center,
        };
        return Ux.Row(swatch, new System.Windows.Controls.TextBlock
            { Text = name, VerticalAlignment = System.Windows.VerticalAlignment.Center });
    }

    private void SetTheme(PosDeviceTheme device)
    {
        _shell.Window.AppTheme.SetDevice(device);
        Render();
    }

    /// <summary>
    /// The language row leaves through Leave like the header button, so an unsaved draft is asked
    /// about first.
    /// </summary>
    private System.Windows.UIElement Appearance()
    {
        // Current language → the language sheet
        var row = PosActionIcon.With(Ux.ListItem(GarvoraLanguage.CurrentInfo.Name,
            Ux.Id("pos-menu-language-row"),
            () => Leave(() => PosLanguageSheet.Open(_shell)), false), PosIconName.Keyboard);
        row.HorizontalAlignment = System.Windows.HorizontalAlignment.Stretch;
        row.HorizontalContentAlignment = System.Windows.HorizontalAlignment.Left;
        return Ux.Column(4, Ux.Section(UiStrings.LanguageTitle), row,
            Ux.Caption(UiStrings.LanguageHint));
    }
}
