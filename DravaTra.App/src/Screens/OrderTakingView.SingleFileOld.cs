/*
 * Runs the order-taking screen: a menu column (header, top controls, menu body and, in the narrow
 * form, a bottom ticket bar) next to a ticket column, all rebuilt from the controller's TakingUi
 * snapshot. Model, session and theme events call QueueRender, which folds a burst of events into
 * one Render on the dispatcher. Render copies the snapshot into _ui and then rebuilds the header,
 * top controls, menu, ticket and item-options sheet in that order, because RenderTop computes the
 * menu area that RenderMenu reuses. The menu body is rebuilt only when its MenuKey changes. Most
 * user actions go to the controller (Ctl) or to shell sheets and come back as a new snapshot,
 * while view-only state (category selection, applied query, selected line, undo offer) lives in
 * fields and triggers partial re-renders directly. Event subscriptions and the schedule timer
 * exist only between Loaded and Unloaded, and the control's width decides whether the ticket sits
 * in a right column or behind the bottom bar's sheet.
 */
using System.Globalization;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using Garvora.Core.Models;
using Garvora.Device;
using Garvora.Orders.Hall;
using Garvora.Orders.Logic;
using Garvora.Orders.State;
using Garvora.Orders.Taking;
using DravaTra.App.Ui;
using DravaTra.Controller;
using DravaTra.Catalog;
using DravaTra.Host;
using DravaTra.Money;
using DravaTra.Scan;
using DravaTra.Taking;
using DravaTra.App.Session;
using Garvora.Sync;
using Garvora.UI.Controls;
using Garvora.UI.Localization;
using Garvora.UI.Theme;
using DravaTra.App.Strings;

namespace DravaTra.App.Screens;

/// <summary>
/// The shell hosts this control; the constructor builds the fixed frame once, and every later
/// render only swaps the Content of five ContentControl slots.
/// </summary>
public sealed class OrderTakingView : UserControl
{
    /// <summary>
    /// Set while a data refresh runs, so a second refresh command returns at once instead of
    /// starting a parallel one; the finally block in RefreshDataAsync resets it.
    /// </summary>
    private bool _refreshing;
    /// <summary>
    /// Everything the menu body depends on, compared by record value equality in RenderMenu. The
    /// list members compare through their own Equals, which for ordinary list types is reference
    /// identity, so a new category list from the model counts as a change; quantities and the
    /// off-schedule state are flattened to strings so equal values compare equal.
    /// </summary>
    private sealed record MenuKey(
        IReadOnlyList<CdnCategory> Categories,
        IReadOnlyList<CdnCategory> Nodes,
        bool Loading,
        bool Failed,
        string? Location,
        PosLayout Layout,
        PosCategoryNavMode Nav,
        string ActiveId,
        bool Subtree,
        string Query,
        string Qty,
        string OffSchedule);
    // Below this width the screen collapses to a single column: the menu
    // keeps the whole width and the ticket stays one tap away.
    // 960 = 600 menu + 360 rail.
    private const double WideMinWidth = 960;

    /// <summary>
    /// Shell and Taking are fixed at construction; the properties below read through them on every
    /// access, so they follow whatever the session and controller currently hold.
    /// </summary>
    private PosShell Shell { get; }
    private PosTaking Taking { get; }
    private PosOrderController Ctl => Taking.Controller;
    private PosSession Session => Shell.Session;
    /// <summary>
    /// Screen options that gate which controls get built: dish card, scan, move lines, line notes,
    /// restore, discard, order notes and the rest read through O.
    /// </summary>
    private TakingScreenOptions O => Taking.Options;
    /// <summary>
    /// Read fresh from the session preferences on each use; Layout and NavMode are both part of the
    /// menu key, so changing either rebuilds the menu body on the next render.
    /// </summary>
    private PosLayout Layout => Session.Prefs.Layout;
    private PosServiceMode ServiceMode => Session.Prefs.ServiceMode;
    private PosCategoryNavMode NavMode => Session.Prefs.CategoryNav;

    /// <summary>
    /// Snapshot of the controller's taking state, replaced at the start of every Render; the
    /// builders read this field rather than Ctl.Taking.Value, so one render works from one
    /// consistent state. It holds an empty instance until the first render.
    /// </summary>
    private TakingUi _ui = new();
    /// <summary>
    /// True while a Render is posted but has not run yet; QueueRender checks it to fold a burst of
    /// events into one render.
    /// </summary>
    private bool _renderQueued;
    /// <summary>
    /// The single search box, created once and moved into each newly built top column; its text
    /// reaches _query only after the debounce.
    /// </summary>
    private TextBox _search;
    /// <summary>
    /// Whether the toggled search box is shown; RenderTop ignores it when the options keep search
    /// always visible.
    /// </summary>
    private bool _searchOpen;
    /// <summary>
    /// The last applied query, which lags the typed text by the debounce interval; menu filtering,
    /// the menu key and the Enter shortcut all use this value, not _search.Text.
    /// </summary>
    private string _query = "";
    /// <summary>
    /// Active category id, where "" means all categories or the tree root; RenderTop overwrites it
    /// with the computed area's ActiveId after each compute.
    /// </summary>
    private string _activeCatId = "";
    /// <summary>
    /// Whether the active category shows its whole subtree; SelectCategory forces it off for the
    /// root id.
    /// </summary>
    private bool _subtree;
    /// <summary>
    /// Current form: true puts the ticket in the right column, false moves it behind the bottom bar
    /// and a sheet. It starts true, matching the two-column grid the constructor builds.
    /// </summary>
    private bool _wide = true;
    /// <summary>
    /// Menu area computed by the last RenderTop; RenderMenu, Back and FirstShownItem reuse it
    /// instead of recomputing.
    /// </summary>
    private TakingMenuArea? _area;
    /// <summary>
    /// Key of the menu body currently shown; null forces the next RenderMenu to rebuild whatever
    /// the inputs are.
    /// </summary>
    private MenuKey? _menuKey;
    (IReadOnlyList<CdnCategory> Categories, IReadOnlyDictionary<string, string> Index)? _searchIndex;
    /// <summary>
    /// Open item-options sheet, if any; SyncItemOptions keeps it matched to the model's Editing
    /// item.
    /// </summary>
    private ItemOptionsView? _options;
    /// <summary>
    /// Width shared by item tiles and category nav tiles so both line up in the same wrap panels.
    /// </summary>
    private const double TileWidth = 150;
    /// <summary>
    /// Tab-name box, created lazily the first time a hall table is chosen and reused on every later
    /// render.
    /// </summary>
    private TextBox? _tabName;
    /// <summary>
    /// Set while the view writes the model's tab name into the box, so the TextChanged handler does
    /// not send that text back to the controller.
    /// </summary>
    private bool _syncingTab;
    /// <summary>
    /// Key of the stale-bill set the user chose to hide; the banner stays away while
    /// PosStaleBills.Hidden matches the current set against it.
    /// </summary>
    private string? _staleHiddenKey;
    /// <summary>
    /// Every resource key ApplyScreenStyle put into this control's Resources, so the next apply can
    /// remove exactly those and nothing else.
    /// </summary>
    private readonly List<object> _styleKeys = new();
    // What the resources above were resolved for. The apply runs on
    // every taking change; rebuilding the brushes each time is wasted churn.
    (PosScreenTheme? Theme, bool Dark, bool Contrast)? _styleApplied;

    // Order notes: a single muted multi-line field above Send; the text
    // rides on every submitted ticket.
    private readonly TextBox _orderNotes;
    /// <summary>
    /// The schedule timer re-prices and, when the menu has schedules, re-renders; it runs only
    /// while the view is loaded. The search timer debounces typing into ApplyQuery.
    /// </summary>
    private readonly DispatcherTimer _searchTimer, _scheduleTimer;
    /// <summary>
    /// Started on each line removal; when it fires, the undo offer expires.
    /// </summary>
    private readonly DispatcherTimer _undoTimer;
    /// <summary>
    /// Same echo guard as _syncingTab, for the order-notes box.
    /// </summary>
    private bool _syncingNotes;
    (TicketLine Line, int Index)? _undo;
    /// <summary>
    /// Right column holding the ticket; collapsed in the narrow form.
    /// </summary>
    private readonly Border _sideBorder;
    /// <summary>
    /// Ticket column definition; ApplyWidth switches it between 2* with a 360 minimum and zero
    /// width.
    /// </summary>
    private readonly ColumnDefinition _sideColumn;
    /// <summary>
    /// Fixed slots the render methods fill: header, top controls, menu body, side ticket column and
    /// the narrow-form bottom bar.
    /// </summary>
    private readonly ContentControl _head, _top, _menu, _side, _bar;
    /// <summary>
    /// Ticket sheet open in the narrow form, else null; TicketSheetClosed clears it when the sheet
    /// goes away.
    /// </summary>
    private TicketSheetView? _ticketSheet;
    /// <summary>
    /// Line picked by tapping its row or pinned by the step keys; null means the keys act on the
    /// newest non-companion line.
    /// </summary>
    private string? _selectedLineId;
    /// <summary>
    /// Whether the sent-lines block is expanded; it starts collapsed and toggles on its header tap.
    /// </summary>
    private bool _sentExpanded;
    /// <summary>
    /// Builds the control tree and the timers once; nothing is rendered here, and the first Render
    /// runs in the Loaded handler.
    /// </summary>
    public OrderTakingView(PosShell shell, PosTaking taking)
    {
        Shell = shell;
        Taking = taking;
        // TextChanged goes through OnSearchInput, which debounces non-empty text and applies a
        // cleared box at once.
        _search = Ux.Input(Ux.Id("pos-search"), PosAppStrings.PosSearch, "", false, false, 120);
        _search.MinWidth = 240;
        _search.TextChanged += (_, _) => OnSearchInput();
        _scheduleTimer = new DispatcherTimer { Interval = TakingScreen.ScheduleTick };
        _scheduleTimer.Tick += (_, _) =>
        {
            // Each tick refreshes the controller's pricing date; the explicit re-render is queued
            // only when the snapshot has menu schedules.
            Ctl.RefreshPriceDate();
            if (TakingScreen.HasMenuSchedules(_ui)) QueueRender();
        };
        _searchTimer = new DispatcherTimer { Interval = TakingScreen.SearchDebounce };
        // The debounce timer is one-shot: it stops itself, then applies whatever text the box
        // holds at that moment.
        _searchTimer.Tick += (_, _) => { _searchTimer.Stop(); ApplyQuery(_search.Text); };
        // Multi-line notes box that accepts Return and wraps, capped at 500 characters and a
        // height of 120 before it scrolls.
        _orderNotes = new TextBox
        {
            AcceptsReturn = true, TextWrapping = TextWrapping.Wrap,
            MinHeight = 56, MaxHeight = 120, Padding = new Thickness(8, 6, 8, 6),
            MaxLength = 500,
            VerticalScrollBarVisibility = ScrollBarVisibility.Auto,
        };
        AutomationProperties.SetAutomationId(_orderNotes, "pos-order-notes");
        AutomationProperties.SetName(_orderNotes, PosAppStrings.PosTakingOrderNotesLabel);
        _orderNotes.TextChanged += (_, _) =>
        {
            // Skip changes the view itself made in SyncOrderNotes, so model text is not echoed
            // back.
            if (_syncingNotes) return;
            // An emptied box clears the notes with null rather than an empty string.
            Ctl.SetOrderNotes(_orderNotes.Text.Length > 0 ? _orderNotes.Text : null);
        };
        _undoTimer = new DispatcherTimer { Interval = TakingScreen.UndoWindow };
        // When the undo window ends, the offer is dropped and only the ticket is rebuilt to remove
        // its banner.
        _undoTimer.Tick += (_, _) => { _undoTimer.Stop(); _undo = null; RenderTicket(); };
        // The slots are neither tab stops nor focusable, so keyboard focus moves through their
        // content, not through the wrappers.
        _head = new ContentControl { IsTabStop = false, Focusable = false };
        _top = new ContentControl { IsTabStop = false, Focusable = false };
        _menu = new ContentControl { IsTabStop = false, Focusable = false };
        _side = new ContentControl { IsTabStop = false, Focusable = false };
        _bar = new ContentControl { IsTabStop = false, Focusable = false };
        // Kept in a field so ApplyWidth can change this one column's width and minimum later.
        _sideColumn = new ColumnDefinition { Width = new GridLength(2, GridUnitType.Star), MinWidth = 360 };

        // A DockPanel fills with its last child, so _menu is added after the docked top and bottom
        // slots and takes the space between them.
        var menuColumn = new DockPanel();
        DockPanel.SetDock(_top, Dock.Top);
        menuColumn.Children.Add(_top);
        DockPanel.SetDock(_bar, Dock.Bottom);
        menuColumn.Children.Add(_bar);
        menuColumn.Children.Add(_menu);

        _sideBorder = new Border
        {
            BorderThickness = new Thickness(1, 0, 0, 0),
            Child = _side,
        };
        // Resource references rather than fixed brushes, so the aliases ApplyScreenStyle adds to
        // this control's Resources take effect without rebuilding the border.
        _sideBorder.SetResourceReference(Border.BorderBrushProperty, "Garvora.Brand.Border.Brush");
        _sideBorder.SetResourceReference(Border.BackgroundProperty, "Garvora.Brand.SurfaceAlt.Brush");

        // Two columns in a 3:2 star ratio; at 960 wide the ticket gets 2/5, which is 384, above
        // the 360 minimum.
        var body = new Grid();
        body.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(3, GridUnitType.Star) });
        body.ColumnDefinitions.Add(_sideColumn);
        Grid.SetColumn(_sideBorder, 1);
        body.Children.Add(menuColumn);  // left
        body.Children.Add(_sideBorder); // right

        // Root layout: header, then a full-width divider, then the body filling the rest.
        var root = new DockPanel();
        DockPanel.SetDock(_head, Dock.Top);
        root.Children.Add(_head);
        // The header rule never dipped down over the detail column.
        var divider = Ux.Divider();
        divider.Margin = new Thickness(0);
        DockPanel.SetDock(divider, Dock.Top);
        root.Children.Add(divider);
        root.Children.Add(body);
        root.SetResourceReference(BackgroundProperty, "Garvora.Brand.Surface.Brush");
        Content = root;
        // The void-ask, move-lines and bill-merge views are attached here, once per view instance,
        // and not again on each Loaded.
        VoidAskView.Attach(shell, taking);
        MoveLinesView.Attach(shell, taking.MoveLines);
        BillMergeAskView.Attach(shell, taking);
        // The control itself must be focusable for the Focus call in Loaded to give it keyboard
        // focus.
        Focusable = true;
        // WPF would draw a dotted focus rectangle straight through cards
        // and nav tiles; the screen itself needs none.
        FocusVisualStyle = null;

        // Re-evaluate the wide/stacked form only when the width really
        // changed; the full re-render below rebuilds the whole screen.
        SizeChanged += (_, e) => { if (e.WidthChanged) ApplyWidth(); };
        // Hardware keys and model observers are wired only while the
        // screen is loaded, so they never fire behind other screens and
        // the session does not keep this control alive.
        Loaded += (_, _) =>
        {
            // Every subscription made here is removed again in Unloaded; a handler added here
            // without its removal there would keep firing while other screens are shown.
            _scheduleTimer.Start();
            Ctl.Taking.Changed += OnTaking;
            Session.Network.Online.Changed += OnOnline;
            Session.SyncStatus.Changed += OnSync;
            Session.Lan.Source.Changed += OnFeedSource;
            Shell.ViewSettingsChanged += OnViewSettings;
            Shell.Models.Shift.State.Changed += OnCommandInputs;
            Session.Operator.Changed += OnCommandInputs;
            Session.Monitor.OrdersChanged += OnCommandInputs;
            Session.Monitor.OrdersChanged += OnStaleInputs;
            GarvoraTheme.Changed += OnUiTheme;
            Shell.PreviewKeyDown += OnKey;
            // Scan feedback reaches OnScanFeedback only while loaded; DetachScans in Unloaded
            // undoes it.
            Taking.AttachScans(OnScanFeedback);
            // Width first, so the ticket is built for the right form; ApplyWidth itself re-renders
            // the ticket when the form changes.
            ApplyWidth();
            // A direct render rather than QueueRender, so the content is built during Loaded
            // itself instead of a dispatcher turn later.
            Render();
            // Take keyboard focus unless a modal sheet already owns it.
            if (!Shell.HasSheets) Focus();
        };
        Unloaded += (_, _) =>
        {
            // The schedule timer stops with the view, so a hidden screen does not keep re-pricing
            // through this view.
            _scheduleTimer.Stop();
            Ctl.Taking.Changed -= OnTaking;
            Session.Network.Online.Changed -= OnOnline;
            Session.SyncStatus.Changed -= OnSync;
            Session.Lan.Source.Changed -= OnFeedSource;
            Shell.ViewSettingsChanged -= OnViewSettings;
            Shell.Models.Shift.State.Changed -= OnCommandInputs;
            Session.Operator.Changed -= OnCommandInputs;
            Session.Monitor.OrdersChanged -= OnCommandInputs;
            Session.Monitor.OrdersChanged -= OnStaleInputs;
            GarvoraTheme.Changed -= OnUiTheme;
            Shell.PreviewKeyDown -= OnKey;
            Taking.DetachScans();
        };
    }

    /// <summary>
    /// The event's snapshot is ignored; Render reads Ctl.Taking.Value when it runs, which is the
    /// newest state even if several changes arrived before it.
    /// </summary>
    private void OnTaking(TakingUi ui) => QueueRender();
    private void OnOnline(bool _) => QueueRender();
    private void OnSync(SyncStatus _) => QueueRender();

    private void OnFeedSource(LanFeedSource? _) => QueueRender();

    // A Settings apply can change what the menu shows without changing the
    // inputs of the menu key cache. Drop the key, so the re-render always
    // rebuilds the area.
    private void OnViewSettings()
    {
        _menuKey = null;
        QueueRender();
    }

    /// <summary>
    /// Posts one render at Render priority and raises a flag, so ten events before the dispatcher
    /// gets there produce a single Render. The flag is cleared before rendering, so a change raised
    /// during Render queues a fresh pass instead of being lost.
    /// </summary>
    private void QueueRender()
    {
        if (_renderQueued) return;
        _renderQueued = true;
        Dispatcher.BeginInvoke(DispatcherPriority.Render, new Action(() =>
        {
            _renderQueued = false;
            Render();
        }));
    }

    /// <summary>
    /// Order matters: _ui is copied first so every builder sees one snapshot, style resources go in
    /// before elements are built, RenderTop computes _area for RenderMenu, and SyncItemOptions runs
    /// last against the same snapshot.
    /// </summary>
    private void Render()
    {
        _ui = Ctl.Taking.Value;
        ApplyScreenStyle();
        RenderHead();
        RenderTop();
        RenderMenu();
        RenderTicket();
        SyncItemOptions();
    }

    private void ApplyWidth()
    {
        // ActualWidth is 0 before the first layout, which counts as wide; for example 800 falls
        // below 960 and gives the stacked form, while 1024 gives the two-column form.
        bool wide = ActualWidth <= 0 || ActualWidth >= WideMinWidth;
        // No work when the form and the border's visibility already agree.
        if (wide == _wide && _sideBorder.Visibility == (wide ? Visibility.Visible : Visibility.Collapsed)) return;
        _wide = wide;
        _sideBorder.Visibility = wide ? Visibility.Visible : Visibility.Collapsed;
        _sideColumn.Width = wide ? new GridLength(2, GridUnitType.Star) : new GridLength(0);
        _sideColumn.MinWidth = wide ? 360 : 0;
        // Going wide shows the ticket in the column again, so an open ticket sheet would duplicate
        // it and is closed.
        if (wide && _ticketSheet is { } sheet) Shell.Close(sheet);
        // The ticket moves between the side column and the bar or sheet, so it is rebuilt for the
        // new form.
        RenderTicket();
    }

    private void RenderHead()
    {
        // The title changes between a new ticket, adding items and appending to a draft; the
        // append variant receives a count n from TakingScreen.Title.
        var title = Ux.Title(
            TakingScreen.Title(_ui, PosAppStrings.PosNewOrder, PosAppStrings.PosAddItems, n => PosAppStrings.PosTakingDraftAppendTitle(n)));
        title.VerticalAlignment = VerticalAlignment.Center;
        title.TextWrapping = TextWrapping.NoWrap;
        var left = Ux.Row(title);
        // When TakingScreen reports an indicator, the pill shows the queued count if it is above
        // zero, else the plain offline badge, and its colour differs between offline and not.
        var offline = TakingScreen.OfflineIndicator(Session.Network.IsOnline(), Session.SyncStatus.Value.Waiting);
        if (offline is not null)
        {
            var pill = Ux.Pill(offline.Queued > 0
                ? PosAppStrings.PosOfflineQueued(offline.Queued)
                : PosAppStrings.PosOfflineBadge,
                offline.Offline ? 0xFFDC2626U : 0xFFD97706U, "pos-offline-indicator");
            pill.Margin = new Thickness(10, 0, 0, 0);
            left.Children.Add(pill);
        }
        var source = Session.Lan.Source.Value;
        // A LAN bridge source gets a pill with its name and the data time in local HH:mm, or "—"
        // for a missing name or time; its colour differs with whether the cloud is reachable.
        if (source is { Bridge: true })
        {
            var asOf = source.AsOfMs is { } ms
                ? DateTimeOffset.FromUnixTimeMilliseconds(ms).ToLocalTime().ToString("HH:mm")
                : "—";
            var pill = Ux.Pill($"🖧 {source.Name ?? "—"} · {asOf}",
                source.CloudReachable ? 0xFF0284C7U : 0xFFD97706U, "pos-source-bridge");
            pill.Margin = new Thickness(10, 0, 0, 0);
            left.Children.Add(pill);
        }
        var right = Ux.Row();
        // The code-pad button shows only without a screen layout; with a layout, the layout's
        // "code" command can open the same pad.
        if (_ui.View.ShowCodeNumpad && !Scr.HasLayout)
            right.Children.Add(Ux.Button("🔢", Ux.Id("pos-code-entry-open"), OpenCodeEntry));
        if (TakingScreen.ShowsMenuPeriod(_ui))
        {
            var period = Ux.Button("🕒", Ux.Id("pos-menu-period-open"),
                () => Shell.Models.MenuPeriod.OpenAsync());
            period.ToolTip = PosAppStrings.ServiceMenuPeriodTitle;
            right.Children.Add(period);
        }
        if (O.Scan && Scr.Shows("scan"))
            right.Children.Add(Ux.IconButton("\uED14", PosAppStrings.PosScanTitle, Ux.Id("pos-open-scan"), OpenScan));
        // Moving lines needs a live order, meaning a target order outside draft mode, and again no
        // screen layout, which has its own moveLines command.
        if (O.MoveLines && _ui.TargetOrder is not null && !_ui.DraftMode && !Scr.HasLayout)
            right.Children.Add(Ux.IconButton("\uE8AB", PosAppStrings.MoveLinesOpen, Ux.Id("pos-move-lines-open"),
                () => Taking.MoveLines.OpenAsync()));
        // The toggle is only needed when search is not pinned open.
        if (!O.SearchAlwaysVisible && Scr.Shows("search"))
            right.Children.Add(Ux.IconButton("\uE721", PosAppStrings.PosSearch, null, ToggleSearch));
        var h = Ux.Split(left, right);
        h.Margin = new Thickness(12, 4, 8, 4);
        _head.Content = h;
    }

    private void OpenScan() => Shell.OpenScan(code => Taking.HandleScanAsync(code));

    // Screen shortcuts while no sheet is open: Ctrl+F opens search, Esc
    // steps back one level, Enter submits (from the search box it adds the
    // first hit instead), +/- step the selected line and Delete removes it.
    private void OnKey(object sender, KeyEventArgs e)
    {
        // Any open sheet owns the keyboard, so none of these shortcuts apply beneath it.
        if (Shell.HasSheets) return;
        var focus = Keyboard.FocusedElement;
        var mods = Keyboard.Modifiers;
        if (e.Key == Key.F && mods == ModifierKeys.Control)
        {
            e.Handled = true;
            OpenSearch();
            return;
        }
        if (e.Key == Key.Escape && mods == ModifierKeys.None)
        {
            // Handled only when Back did something, so at the top of the tree Esc passes on to
            // other listeners.
            e.Handled = Back();
            return;
        }
        if (e.Key == Key.Enter && mods == ModifierKeys.None)
        {
            // Return in a multi-line box inserts a newline and on a focused button activates it;
            // neither case submits.
            if (focus is TextBox tb && tb.AcceptsReturn || focus is ButtonBase) return;
            // In the search box Enter adds the first enabled shown item when the applied query is
            // non-empty; _query lags the box by the debounce, so text typed just before Enter may
            // not be applied yet. An empty query falls through to submit, and other text boxes
            // ignore Enter.
            if (ReferenceEquals(focus, _search))
            {
                // A non-empty query adds the first match.
                if (_query.Trim().Length > 0) { var first = FirstShownItem(); if (first is not null) TapItem(first); e.Handled = true; return; }
            }
            else if (focus is TextBox) return;
            e.Handled = true;
            Submit();
            return;
        }
        // A focused text box (search, order notes) or a held modifier owns
        // its own keystrokes; everything below is bare app-level input.
        if (focus is TextBox || mods != ModifierKeys.None) return;
        // Bare +/- step the selected line and Delete removes it; each sets Handled only when a
        // line was acted on.
        switch (e.Key)
        {
            case Key.Add or Key.OemPlus:
                e.Handled = StepSelected(+1);
                break;
            case Key.Subtract or Key.OemMinus:
                e.Handled = StepSelected(-1);
                break;
            case Key.Delete:
                e.Handled = RemoveSelected();
                break;
        }
    }

    /// Esc steps back: search first, then one level of the menu tree.
    /// At the top, it's a no-op.
    private bool Back()
    {
        // Each press does one step: clear typed text, else close a toggled box, else climb one
        // tree level. Clearing goes through OnSearchInput, which applies the empty query at once
        // without the debounce.
        if (_search.Text.Length > 0) { _search.Text = ""; return true; }
        if (_searchOpen && !O.SearchAlwaysVisible) { ToggleSearch(); return true; }
        // A non-empty ActiveId means a category is selected; DrillUp returns the parent id and
        // whether to show its subtree.
        if (_area is { } area && area.ActiveId != "")
        {
            var (id, subtree) = TakingScreen.DrillUp(area);
            SelectCategory(id, subtree);
            return true;
        }
        return false;
    }

    private void Submit()
    {
        // Checked again here because Enter, the retry button and the sheet call Submit directly,
        // not only the enabled Send button.
        if (!TakingScreen.CanSubmit(_ui) || _ui.Submitting) return;
        // The ticket sheet closes before checkout or sending starts.
        if (_ticketSheet is { } sheet) Shell.Close(sheet);
        // The shell's checkout owns submit when it is installed; the
        // controller's send path is the fallback.
        if (Shell.Checkout is { } checkout) checkout.Checkout();
        else Ctl.SubmitTicketAsync(Session.Life);
    }

    private void ToggleSearch()
    {
        // Closing also clears the text, which applies an empty query immediately.
        _searchOpen = !_searchOpen;
        if (!_searchOpen) _search.Text = "";
        RenderTop();
        if (_searchOpen) FocusSearch();
    }

    // Ctrl+F: open the search box and claim focus.
    private void OpenSearch()
    {
        // Does nothing when the screen layout hides search.
        if (!Scr.Shows("search")) return;
        if (!_searchOpen && !O.SearchAlwaysVisible) { _searchOpen = true; RenderTop(); }
        FocusSearch();
    }

    /// <summary>
    /// Deferred to Input priority so the box is focused after RenderTop has placed it in the new
    /// column.
    /// </summary>
    private void FocusSearch() =>
        Dispatcher.BeginInvoke(DispatcherPriority.Input, new Action(() => { _search.Focus(); _search.SelectAll(); }));

    // Debounce typing, then filter the loaded menu; clearing applies at once.
    private void OnSearchInput()
    {
        // Every keystroke restarts the debounce; whitespace-only text counts as cleared and
        // applies "" at once, so typing two spaces shows the full menu immediately.
        _searchTimer.Stop();
        if (string.IsNullOrWhiteSpace(_search.Text)) { ApplyQuery(""); return; }
        _searchTimer.Start();
    }

    private void ApplyQuery(string q)
    {
        // An unchanged query does no work; a changed one rebuilds the top controls and the menu,
        // whose key includes the query.
        if (q == _query) return;
        _query = q;
        RenderTop();
        RenderMenu();
    }

    // All zones share one selection: tapping a tile also selects it on
    // the chip strip and in the breadcrumb (and vice versa).
    private void SelectCategory(string id, bool subtree)
    {
        // The flat strip, level strip, trail and drill tiles all call this, so they stay on one
        // shared selection.
        _activeCatId = id;
        // Subtree mode only for a real category; the root id "" never keeps it.
        _subtree = subtree && id != "";
        RenderTop();
        RenderMenu();
    }

    // The search index (only with dish cards on), rebuilt only when the
    // catalog list changes; reference equality is the invalidation.
    private IReadOnlyDictionary<string, string>? SearchIndex()
    {
        // Only the dish-card option uses the index.
        if (!O.DishCard) return null;
        // Cache hit while the model still holds the same category list instance; a reloaded menu
        // is a new list and rebuilds the index.
        if (_searchIndex is { } cached && ReferenceEquals(cached.Categories, _ui.Categories)) return cached.Index;
        var index = TakingScreen.SearchIndex(_ui, true);
        _searchIndex = (_ui.Categories, index);
        return index;
    }

    private void RenderTop()
    {
        // Compute settles the active id and subtree flag for this snapshot; both are written back
        // so the fields follow the area it produced.
        _area = TakingScreen.Compute(_ui, NavMode, _activeCatId, _subtree, _query, SearchIndex());
        _activeCatId = _area.ActiveId;
        _subtree = _area.SubtreeOn;
        var col = new StackPanel { Margin = new Thickness(8, 4, 8, 0) };
        // Commands the screen layout places in the menu bar.
        if (CommandRow("menuBar", "menuMore", Ux.Id("pos-cmd-menu-more")) is { } menuRow)
            col.Children.Add(menuRow);
        // Table chips appear only in hall mode, when the layout shows them, on a new ticket with
        // no target order, and when tables exist.
        if (ServiceMode == PosServiceMode.Hall && Scr.Shows("table") && _ui.TargetOrder is null && _ui.AvailableTables.Count > 0)
            col.Children.Add(TablePicker());
        if (TabNameOn) col.Children.Add(TabNameField());
        if (TakingScreen.OrderTypeOn(_ui, O)) col.Children.Add(OrderTypePicker());
        if (PreorderBanner() is { } preorder) col.Children.Add(preorder);
        if (StaleBanner() is { } staleBanner) col.Children.Add(staleBanner);
        // The guest stepper and guest bar have separate conditions; the bar receives GuestBarCount
        // seats only when its own flag is on, else 0, which hides it.
        bool gOn = TakingScreen.GuestCountOn(_ui, O, ServiceMode), bOn = TakingScreen.GuestBarOn(_ui, O, ServiceMode); if (gOn || bOn) col.Children.Add(GuestControls(gOn, bOn ? _ui.GuestBarCount : 0));
        // The search box can have one logical parent at a time, so it is removed from the previous
        // column before being added here; adding it while still parented would throw.
        if (Scr.Shows("search"))
        {
            if (_searchOpen || O.SearchAlwaysVisible)
            {
                // One search box; re-home it into this render's column.
                if (_search.Parent is Panel old) old.Children.Remove(_search);
                _search.HorizontalAlignment = HorizontalAlignment.Stretch;
                _search.Margin = new Thickness(4, 4, 4, 4);
                col.Children.Add(_search);
            }
        }
        // Trail only while drilled; the strip's "back" tile covers one level.
        if (_area.ShowTrail) col.Children.Add(TrailBar(_area));
        // A hidden category strip is treated as kind None; Flat shows the top categories, Level
        // shows one tree level.
        switch (Scr.Shows("categoryStrip") ? _area.Strip : CategoryStripKind.None)
        {
            case CategoryStripKind.Flat: col.Children.Add(FlatStrip(_area.FlatCategoryId)); break;
            case CategoryStripKind.Level: col.Children.Add(LevelStrip(_area)); break;
        }
        // The controller's error text shows in the top column above the menu.
        if (_ui.Error is { } err)
        {
            var el = Ux.Text(err, "Garvora.Text.Body", Ux.Rgb(0xDC2626, 1), false, true);
            el.Margin = new Thickness(4, 4, 4, 2);
            col.Children.Add(el);
        }
        // Unsent lines get a notice and a retry that calls Submit; both are hidden while a submit
        // is already running.
        if (_ui.UnsentCount > 0 && !_ui.Submitting)
        {
            var unsent = Ux.Text(PosAppStrings.PosTakingDraftUnsent(_ui.UnsentCount), "Garvora.Text.Body", Ux.Rgb(0xDC2626, 1), false, true);
            unsent.VerticalAlignment = VerticalAlignment.Center;
            var retry = Ux.Button(PosAppStrings.PosTakingRetry, Ux.Id("pos-draft-retry"), Submit);
            col.Children.Add(Ux.Split(Ux.Group("pos-draft-unsent", unsent, unsent.Text), retry));
        }
        // A cached menu gets a notice; a timestamp at or below zero means the time is unknown and
        // picks the no-time text.
        if (_ui.MenuCachedAtMs is { } cachedMs)
        {
            // Labelled for screen readers too.
            var at = cachedMs <= 0
                ? PosAppStrings.PosTakingMenuFromCacheNoTime
                : PosAppStrings.PosTakingMenuFromCache(DateTimeOffset.FromUnixTimeMilliseconds(cachedMs).ToLocalTime().ToString("HH:mm", CultureInfo.InvariantCulture));
            var notice = Ux.Caption(at);
            notice.Margin = new Thickness(4, 2, 4, 2);
            col.Children.Add(Ux.Group("pos-menu-cached", notice, at));
        }
        // The column is rebuilt from scratch each time; only the search and tab-name boxes carry
        // over between renders.
        _top.Content = col;
    }

    /// <summary>
    /// Horizontal-only scroller used for every chip strip, so long strips pan sideways instead of
    /// wrapping.
    /// </summary>
    private static ScrollViewer HScroll(UIElement content) => new()
    {
        Content = content, HorizontalScrollBarVisibility = ScrollBarVisibility.Auto,
        VerticalScrollBarVisibility = ScrollBarVisibility.Disabled, PanningMode = PanningMode.HorizontalOnly,
        Margin = new Thickness(0, 2, 0, 2)
    };

    private UIElement TablePicker()
    {
        // The first chip clears the table; chips compare by table Id, so a table object replaced
        // by a reload still shows as selected.
        var row = Ux.Row(Ux.Chip(PosAppStrings.PosNoTable, _ui.Table is null, null, () => Ctl.SelectTable(null)));
        foreach (var t in _ui.AvailableTables)
            row.Children.Add(Ux.Chip(t.Name, _ui.Table?.Id == t.Id, null, () => Ctl.SelectTable(t)));
        return HScroll(row);
    }

    // Guest count stepper and the per-guest selector.
    private UIElement GuestControls(bool showCount, int barCount)
    {
        var h = Ux.Row();
        if (showCount)
        {
            var g = _ui.Guests;
            // Minus is disabled at zero or with no count, since null counts as 0, and plus is
            // disabled at 99; the new value comes from GuestsMinus or GuestsPlus applied to the
            // current count.
            var decBtn = Ux.Button("−", Ux.Id("pos-guest-minus"), () => Ctl.SetGuests(TakingScreen.GuestsMinus(_ui.Guests)), enabled: (g ?? 0) > 0);
            AutomationName(decBtn, PosAppStrings.PosTakingGuestsFewer);
            decBtn.MinWidth = 48;
            var incBtn = Ux.Button("+", Ux.Id("pos-guest-plus"), () => Ctl.SetGuests(TakingScreen.GuestsPlus(_ui.Guests)), enabled: (g ?? 0) < 99);
            AutomationName(incBtn, PosAppStrings.PosTakingGuestsMore);
            incBtn.MinWidth = 48;
            // A missing count shows as "—".
            var label = Ux.Text(PosAppStrings.PosTakingGuestsLabel(g?.ToString(CultureInfo.InvariantCulture) ?? "—"));
            label.VerticalAlignment = VerticalAlignment.Center;
            label.Margin = new Thickness(10, 0, 10, 0);
            var pill = new Border
            {
                Child = Ux.Row(decBtn, label, incBtn), CornerRadius = new CornerRadius(24),
                Padding = new Thickness(2), Margin = new Thickness(0, 0, 8, 0),
            };
            pill.SetResourceReference(Border.BackgroundProperty, "Garvora.Brand.SurfaceAlt.Brush");
            // The label text is passed as the group's name along with the pill.
            h.Children.Add(Ux.Group("pos-guest-count", pill, label.Text));
        }
        // All + one chip per guest seat, and the selected guest's bill.
        if (barCount >= 2)
        {
            // Seat chips appear only from two seats up; seat 0 is the All chip, so a barCount of 3
            // gives All, 1, 2 and 3.
            var bar = Ux.Row(Ux.Chip(PosAppStrings.PosTakingGuestAll, _ui.ActiveGuestNo == 0, Ux.Id("pos-guest-chip-0"), () => Ctl.SelectGuest(0)));
            for (var n = 1; n <= barCount; n++)
            {
                // A for-loop variable is shared across iterations, so each chip copies its own
                // seat for its lambda.
                var seat = n;
                var chip = Ux.Chip(PosAppStrings.PosTakingGuestChip(seat), _ui.ActiveGuestNo == seat,
                    Ux.Id($"pos-guest-chip-{seat}"), () => Ctl.SelectGuest(seat));
                chip.MinHeight = 48;
                bar.Children.Add(chip);
            }
            h.Children.Add(Ux.Group("pos-guest-bar", HScroll(bar)));
            // The bill chip is enabled only with a specific guest selected; ShowGuestBillAsync is
            // started without awaiting.
            var bill = Ux.Chip("🔍 " + PosAppStrings.ServiceGuestBill, false, Ux.Id("pos-guest-bill"), () => _ = ShowGuestBillAsync());
            bill.MinHeight = 48;
            bill.IsEnabled = _ui.ActiveGuestNo > 0;
            bill.Margin = new Thickness(8, 0, 0, 0);
            h.Children.Add(bill);
        }
        return h;
    }

    private static void AutomationName(DependencyObject o, string name)
        => System.Windows.Automation.AutomationProperties.SetName(o, name);

    private UIElement FlatStrip(string? selectedId)
    {
        // All is selected when nothing is; tapping a selected chip returns to all, while other
        // chips select their id without subtree.
        var row = Ux.Row(Ux.Chip(PosAppStrings.PosAllCategories, selectedId is null, Ux.Id("pos-cat-all"),
                () => SelectCategory("", false)));
        foreach (var c in _ui.Categories)
        {
            var id = c.Id;
            row.Children.Add(Ux.Chip(c.Name, selectedId == id, Ux.Id($"pos-cat-{c.Id}"),
                () => SelectCategory(selectedId == id ? "" : id, false)));
        }
        return HScroll(row);
    }

    // Tree-mode strip: one level of categories, with a back button and the
    // crumbs of the level above; the "all" chip selects the whole subtree.
    private UIElement LevelStrip(TakingMenuArea a)
    {
        // The shown level is derived from the active id; "" is the root.
        var levelId = a.Nav.LevelIdFor(a.Tree, a.ActiveId);
        var row = Ux.Row();
        if (levelId != "")
        {
            // Up target and crumbs exist only below the root.
            var up = TakingScreen.StripUp(a);
            row.Children.Add(StripButton("⬅", PosAppStrings.PosCategoryNavBack, Ux.Id("pos-category-strip-up"),
                () => SelectCategory(up, false)));
            foreach (var x in a.Nav.Trail(a.Tree, levelId))
            {
                var id = x.Id;
                row.Children.Add(Ux.Chip(x.Name, a.ActiveId == id && !a.SubtreeOn,
                    Ux.Id($"pos-category-crumb-{x.Id}"), () => SelectCategory(id, false)));
            }
        }
        // At the root the level's own list is the tops; do not duplicate
        // "All categories".
        var atRoot = levelId == "";
        // At the root the all chip selects "" and lights when nothing is active; deeper it selects
        // the level with its subtree and lights when subtree mode is on.
        row.Children.Add(Ux.Chip(atRoot ? PosAppStrings.PosAllCategories : PosAppStrings.PosCategoryNavAll,
            atRoot ? a.ActiveId == "" : a.SubtreeOn,
            Ux.Id("pos-cat-all"),
            () => SelectCategory(atRoot ? "" : levelId, !atRoot)));
        // Children that have children of their own get a " ›" suffix to show they drill further.
        foreach (var c in a.Nav.Children(levelId))
        {
            var id = c.Id;
            row.Children.Add(Ux.Chip(a.Nav.HasChildren(id) ? c.Name + " ›" : c.Name,
                a.ActiveId == id && !a.SubtreeOn, Ux.Id($"pos-cat-{c.Id}"), () => SelectCategory(id, false)));
        }
        return Ux.Group("pos-category-strip", HScroll(row));
    }

    // Tree-mode drilled back-stack bar.
    private UIElement TrailBar(TakingMenuArea a)
    {
        // Back climbs through DrillUp just like Esc; the root chip jumps straight to all
        // categories.
        var row = Ux.Row(
            StripButton("⬅", PosAppStrings.PosCategoryNavBack, Ux.Id("pos-category-trail-up"),
                () => { var (id, s) = TakingScreen.DrillUp(a); SelectCategory(id, s); }),
            Ux.Chip(PosAppStrings.PosAllCategories, false, Ux.Id("pos-category-trail-root"), () => SelectCategory("", false)));
        foreach (var x in a.Nav.Trail(a.Tree, a.ActiveId))
        {
            var id = x.Id;
            row.Children.Add(Ux.Chip(x.Name, a.ActiveId == id && !a.SubtreeOn, Ux.Id($"pos-category-crumb-{x.Id}"), () => SelectCategory(id, false)));
        }
        // The subtree chip only marks the mode; its action does nothing.
        if (a.SubtreeOn) row.Children.Add(Ux.Chip(PosAppStrings.PosCategoryNavAll, true, Ux.Id("pos-category-trail-subtree"), () => { }));
        return Ux.Group("pos-category-trail", HScroll(row));
    }

    /// <summary>
    /// Sized for touch, at least 40 high and 48 wide.
    /// </summary>
    private static Button StripButton(string label, string name, string testId, Action onClick)
    {
        var b = Ux.Button(label, testId, onClick);
        AutomationName(b, name);
        b.MinHeight = 40; b.MinWidth = 48; b.Margin = new Thickness(0, 0, 6, 6);
        return b;
    }

    // Rebuild the menu body only when what it shows actually changed;
    // renders run on every taking-model change.
    private void RenderMenu()
    {
        // Falls back to a fresh Compute only when no RenderTop has run yet.
        var area = _area ?? TakingScreen.Compute(_ui, NavMode, _activeCatId, _subtree, _query, SearchIndex());
        // Quantity per item id on the ticket, used both for the badges and in the key.
        var qty = TakingScreen.QtyByItem(_ui.Lines);
        // Quantities are joined in ordinal key order so the string does not depend on dictionary
        // order; {b:1, a:2} becomes "a=2;b=1". Any change to a badge number therefore changes the
        // key.
        var key = new MenuKey(_ui.Categories, _ui.CategoryNodes, _ui.Loading, _ui.MenuLoadFailed,
            _ui.Location?.Id, Layout, NavMode, area.ActiveId, area.SubtreeOn, _query,
            string.Join(";", qty.OrderBy(kv => kv.Key, StringComparer.Ordinal).Select(kv => $"{kv.Key}={kv.Value}")),
            TakingScreen.OffScheduleKey(_ui));
        // With an equal key the shown menu stays as it is, which keeps its scroll viewer and
        // scroll position and avoids rebuilding every tile.
        if (key == _menuKey) return;
        _menuKey = key;
        _menu.Content = MenuArea(area, qty);
    }

    private UIElement MenuArea(TakingMenuArea area, IReadOnlyDictionary<string, double> qty)
    {
        // An inactive or loading snapshot shows a spinner box.
        if (!_ui.Active || _ui.Loading) return new LoadingBox();
        // A failed load with no categories offers retry when the option is on; if categories are
        // still present, they are shown instead.
        if (_ui.MenuLoadFailed && _ui.Categories.Count == 0 && O.RetryMenu)
        {
            // A broken link must not strand the order on a spinner or an
            // "empty menu" that is really a failed load.
            var text = Ux.Text(PosAppStrings.PosTakingMenuLoadFailed, "Garvora.Text.Body", Ux.Rgb(0xDC2626, 1), false, true);
            text.TextAlignment = TextAlignment.Center;
            var retry = Ux.Button(PosAppStrings.PosTakingRetry, Ux.Id("pos-menu-retry"), Ctl.RetryMenu, ButtonKind.Primary);
            retry.HorizontalAlignment = HorizontalAlignment.Center;
            var box = Ux.Column(12, text, retry);
            box.HorizontalAlignment = HorizontalAlignment.Center;
            box.VerticalAlignment = VerticalAlignment.Center;
            return box;
        }
        // An empty area shows the empty state with the menu-empty title.
        if (area.IsEmpty) return new EmptyState { Title = PosAppStrings.PosMenuEmpty };
        var tile = Layout == PosLayout.Tiles;
        var list = new StackPanel { Margin = new Thickness(12) };
        // In tile mode the nav items share one wrap panel; in list mode they stack directly in the
        // list.
        WrapPanel? drill = tile ? new WrapPanel() : null;
        void Down(UIElement e)
        {
            if (drill is not null) drill.Children.Add(e); else list.Children.Add(e);
        }
        // Drill navigation before the items: a back tile, one tile per
        // child category (with its sub or item count), and an "all in this
        // level" tile when the level offers one.
        if (area.Drill.ShowBack) Down(NavItem(PosAppStrings.PosCategoryNavBack, "⬅", null,
            Ux.Id("pos-category-back-tile"),
            () => { var (id, s) = TakingScreen.DrillUp(area); SelectCategory(id, s); }, null, tile));
        // One nav item per child category; its hint is the sub-category count if it has children,
        // else its own item count.
        foreach (var c in area.Drill.Kids)
        {
            var id = c.Id;
            var kids = area.Nav.Children(id).Count;
            var hint = kids > 0
                ? PosAppStrings.PosCategorySubCount(kids)
                : PosAppStrings.PosCategoryItemCount(area.Nav.OwnCountOf(id));
            Down(NavItem(c.Name, "📁", hint, Ux.Id($"pos-category-tile-{c.Id}"), () => SelectCategory(id, false),
                trailing: kids > 0 ? "›" : null, tile: tile));
        }
        // Offered only when the drill reports a count; tapping selects the active category with
        // its subtree.
        if (area.Drill.AllInLevelCount is { } allCount) Down(NavItem(PosAppStrings.PosCategoryNavAll, "🗂",
            PosAppStrings.PosCategoryItemCount(allCount), Ux.Id("pos-category-all-tile"),
            () => SelectCategory(area.ActiveId, true), null, tile));
        // The wrap panel is added only when it received children, so no empty row appears.
        if (drill is not null && drill.Children.Count > 0) list.Children.Add(drill);
        foreach (var c in area.Shown)
        {
            // List mode shows category headers every time; tile mode only when the area asks for
            // them.
            if (area.ShowHeaders || !tile)
            {
                var header = Ux.Section(c.Name);
                header.Margin = new Thickness(4, 10, 4, 4);
                list.Children.Add(header);
            }
            if (tile)
            {
                var grid = new WrapPanel();
                // Ids missing from the quantity map default to 0, which shows no badge.
                foreach (var item in c.Items) grid.Children.Add(Tile(item, qty.GetValueOrDefault(item.Id)));
                list.Children.Add(grid);
            }
            else
            {
                foreach (var item in c.Items) list.Children.Add(ItemRow(item, qty.GetValueOrDefault(item.Id)));
            }
        }
        var scroll = new ScrollViewer { Content = list, VerticalScrollBarVisibility = ScrollBarVisibility.Auto, PanningMode = PanningMode.VerticalOnly };
        return Ux.Group("taking-menu", scroll);
    }

    // First shown, enabled item for the search box's Enter.
    private CdnMenuItem? FirstShownItem() => _area?.Shown.SelectMany(c => c.Items)
        .FirstOrDefault(i => !TakingScreen.IsDisabled(i, _ui));

    // Opens the item through the controller (options sheet or direct add);
    // disabled items are ignored. Shared by tile, row, code pad and scan
    // binding.
    private void TapItem(CdnMenuItem item)
    {
        // Disabled items do nothing here, and that covers the + stepper, code entry and scan
        // binding too, since they all come through this method.
        if (TakingScreen.IsDisabled(item, _ui)) return;
        // Clearing the selection makes the +/-/Delete keys fall back to the newest line.
        _selectedLineId = null;
        Ctl.OpenItemOptions(item);
    }

    // Category navigation card: icon, label and an optional count hint;
    // fixed size in tile mode so tiles and rows stop sliding between levels.
    private static Button NavItem(string label, string leading, string? hint, string testId,
        Action onClick, string? trailing, bool tile)
    {
        var text = new StackPanel { VerticalAlignment = VerticalAlignment.Center };
        var title = Ux.Text(label);
        // Height capped at 44 so a long name cannot grow the card.
        title.MaxHeight = 44;
        text.Children.Add(title);
        if (hint is not null) text.Children.Add(Ux.Caption(hint));
        FrameworkElement face;
        if (tile)
        {
            var icon = Ux.Text(leading, "Garvora.Text.Title", null, false, true);
            icon.FontSize = 26;
            icon.HorizontalAlignment = HorizontalAlignment.Center;
            title.TextAlignment = TextAlignment.Center;
            text.HorizontalAlignment = HorizontalAlignment.Center;
            var stack = Ux.Column(4, icon, text);
            stack.VerticalAlignment = VerticalAlignment.Center;
            face = stack;
        }
        else
        {
            var icon = Ux.Text(leading, "Garvora.Text.Title", null, false, true);
            icon.Margin = new Thickness(0, 0, 10, 0);
            icon.VerticalAlignment = VerticalAlignment.Center;
            face = Ux.Row(icon, text);
        }
        // The trailing mark overlays the face in a Grid.
        var grid = new Grid { Children = { face } };
        if (trailing is not null)
        {
            // Tile marks sit at the top right, clear of the centred title;
            // rows keep theirs on the axis.
            var count = Ux.Text(trailing, "Garvora.Text.Title", null, false, true);
            count.Opacity = 0.6;
            count.HorizontalAlignment = HorizontalAlignment.Right;
            count.VerticalAlignment = tile ? VerticalAlignment.Top : VerticalAlignment.Center;
            grid.Children.Add(count);
        }
        var b = Ux.CardButton(grid, testId, label, onClick);
        b.Margin = new Thickness(4);
        // CardButton's content is its card Border when present, and that card gets the alternate
        // surface fill.
        if (b.Content is Border card) card.SetResourceReference(Border.BackgroundProperty, "Garvora.Brand.SurfaceAlt.Brush");
        // Tiles have a fixed 150 by 177 size; rows only set a minimum height.
        if (tile) { b.Width = TileWidth; b.Height = 177; }
        else b.MinHeight = 56;
        return b;
    }

    // Caption for a disabled item: stoplisted, else off the menu schedule.
    private static string DisabledLabel(CdnMenuItem item) =>
        !TakingScreen.IsDisabled(item) ? PosAppStrings.ServiceMenuPeriodOffSchedule : PosAppStrings.PosStoplist;

    private Button Tile(CdnMenuItem item, double ticketQty)
    {
        // Disabled items still render and stay tappable, but TapItem ignores them and the tile is
        // faded to 0.45.
        bool disabled = TakingScreen.IsDisabled(item, _ui);
        var card = new Grid { Height = 125 };
        // Monogram placeholder until the photo lands; a missing photo keeps
        // the placeholder and the item stays orderable.
        card.Children.Add(TakingPictures.Frame(PhotoUrl(item), null, 125,
            TakingScreen.Monogram(item.Name), TakingScreen.PlaceholderArgb(item.Id), 0));
        // The count badge appears once the item is on the ticket, with the count formatted by
        // QtyFormat.
        if (ticketQty > 0)
        {
            var badge = new Border { Width = 26, Height = 26, CornerRadius = new CornerRadius(13), Margin = new Thickness(6), HorizontalAlignment = HorizontalAlignment.Right, VerticalAlignment = VerticalAlignment.Top };
            badge.SetResourceReference(Border.BackgroundProperty, "Garvora.Brand.Brand.Brush");
            badge.Child = new TextBlock { Text = QtyFormat.FormatQty(ticketQty), Foreground = Brushes.White, FontWeight = FontWeights.Bold, FontSize = 12, HorizontalAlignment = HorizontalAlignment.Center, VerticalAlignment = VerticalAlignment.Center };
            card.Children.Add(badge);
        }
        // The code badge in the top left — top right is taken by the
        // ticket-qty badge.
        if (_ui.View.ShowCodeNumpad && !string.IsNullOrWhiteSpace(item.PosCode))
        {
            var codeLabel = Ux.Text(item.PosCode, "Garvora.Text.Caption", Ux.Rgb(0xFFFFFF, 1), false, false);
            var codeBadge = new Border
            {
                Background = Ux.Rgb(0x000000, 0.6), CornerRadius = new CornerRadius(4),
                Padding = new Thickness(4, 1, 4, 1),
                HorizontalAlignment = HorizontalAlignment.Left, VerticalAlignment = VerticalAlignment.Top,
                Margin = new Thickness(6),
                Child = codeLabel,
            };
            card.Children.Add(Ux.Group("pos-tile-code-" + item.Id, codeBadge, item.PosCode));
        }
        var nameText = Ux.Text(item.Name);
        nameText.Height = 40;
        var meta = new StackPanel { Margin = new Thickness(8, 6, 8, 6) };
        meta.Children.Add(nameText);
        // A disabled item says why under its name.
        if (disabled)
            meta.Children.Add(Ux.Text(DisabledLabel(item), "Garvora.Text.Caption", Ux.Rgb(0xDC2626, 1), false, true));
        meta.Children.Add(Ux.Text(Ux.Price(item.Price, _ui.Currency)));
        var body = new StackPanel();
        body.Children.Add(card);
        body.Children.Add(meta);
        // A tap goes through TapItem; the accessible name is the item name.
        var b = Ux.CardButton(body, Ux.Id("pos-tile-" + item.Id), item.Name, () => TapItem(item));
        // The picture runs to the card edge, so the card padding is removed.
        if (b.Content is Border face) face.Padding = new Thickness(0);
        b.Width = TileWidth;
        b.Margin = new Thickness(4);
        if (disabled) b.Opacity = 0.45;
        WireDishCard(b, item);
        return b;
    }

    // List-layout row: name, code, options hint or disabled reason, price,
    // and a quantity stepper or count badge once the item is on the ticket.
    private Button ItemRow(CdnMenuItem item, double ticketQty)
    {
        bool disabled = TakingScreen.IsDisabled(item, _ui);
        // Plain items, as TakingScreen.IsPlain decides, get the stepper; others show the
        // has-options caption.
        bool plain = TakingScreen.IsPlain(item);
        var text = new StackPanel { VerticalAlignment = VerticalAlignment.Center, Margin = new Thickness(0, 4, 8, 4) };
        text.Children.Add(Ux.Text(item.Name));
        if (_ui.View.ShowCodeNumpad && !string.IsNullOrWhiteSpace(item.PosCode))
            text.Children.Add(Ux.Group("pos-row-code-" + item.Id, Ux.Caption(item.PosCode), item.PosCode));
        if (disabled) text.Children.Add(Ux.Text(DisabledLabel(item), "Garvora.Text.Caption", Ux.Rgb(0xDC2626, 1), false, true));
        else if (!plain) text.Children.Add(Ux.Caption(PosAppStrings.PosHasOptions));
        var price = Ux.Text(Ux.Price(item.Price, _ui.Currency), "Garvora.Text.Body", null, true, false);
        price.VerticalAlignment = VerticalAlignment.Center;
        var body = Ux.Row(price);
        // Plain items on the ticket get a quantity stepper; composed dishes
        // keep the badge and the options path.
        if (ticketQty > 0 && plain)
        {
            // Minus takes one off the ticket line MinusLineId picks for this item; when it finds
            // none, nothing happens.
            var minus = StepButton("−", PosAppStrings.PosCancel, () =>
            {
                var line = TakingScreen.MinusLineId(_ui.Lines, item.Id);
                if (line is { }) Ctl.ChangeLineQty(line, -1);
            });
            var count = Ux.Text(QtyFormat.FormatQty(ticketQty), "Garvora.Text.Title", null, false, false);
            count.MinWidth = 22; count.TextAlignment = TextAlignment.Center;
            count.VerticalAlignment = VerticalAlignment.Center;
            count.SetResourceReference(TextBlock.ForegroundProperty, "Garvora.Brand.Brand.Brush");
            // Plus goes through TapItem, the same path as tapping the row.
            var plus = StepButton("+", PosAppStrings.PosAddToTicket, () => TapItem(item));
            var stepper = Ux.Group("menu-item-stepper-" + item.Id,
                Ux.Row(minus, count, plus), item.Name);
            stepper.Margin = new Thickness(4, 0, 0, 0);
            body.Children.Add(stepper);
        }
        else if (ticketQty > 0)
        {
            // Items with options show a ×N pill instead, such as ×2, and no stepper.
            var badge = Ux.Pill("×" + QtyFormat.FormatQty(ticketQty), 0xFF2563EB, "menu-item-badge-" + item.Id);
            badge.Margin = new Thickness(8, 0, 8, 0);
            body.Children.Add(badge);
        }
        var b = Ux.CardButton(Ux.Split(text, body), Ux.Id("menu-item-" + item.Id), item.Name, () => TapItem(item));
        if (b.Content is Border face) face.Padding = new Thickness(12, 4, 4, 4);
        b.MinHeight = 56; b.Margin = new Thickness(0, 2, 0, 2);
        if (disabled) b.Opacity = 0.6;
        WireDishCard(b, item);
        return b;
    }

    private static Button StepButton(string label, string name, Action onClick)
    {
        var b = Ux.Button(label, onClick: onClick);
        AutomationName(b, name);
        // Bold and at least 48 wide for touch.
        b.MinWidth = 48; b.Padding = new Thickness(6); b.FontWeight = FontWeights.Bold;
        return b;
    }

    // Right-click, the context-menu key or Shift+F10 open the dish card
    // (or the item editor), disabled or not.
    private void WireDishCard(Button b, CdnMenuItem item)
    {
        // Chosen once at wiring time, so a changed dish-card option reaches existing rows only
        // when the menu is rebuilt.
        Action<CdnMenuItem> open = O.DishCard ? OpenDishCard : OpenItemEdit;
        b.MouseRightButtonUp += (_, e) => { e.Handled = true; open(item); };
        b.PreviewKeyDown += (_, e) =>
        {
            // WPF reports F10 as Key.System with the real key in SystemKey, so Shift+F10 is
            // matched that way; Key.Apps is the context-menu key.
            if (e.Key == Key.Apps || (e.Key == Key.System && e.SystemKey == Key.F10
                && Keyboard.Modifiers == ModifierKeys.Shift))
            { e.Handled = true; open(item); }
        };
    }

    // Photo URL from the location's image prefix on the brand's images
    // origin; null when the item has no photo.
    private string? PhotoUrl(CdnMenuItem item)
    {
        // Needs the photo flag and a non-empty prefix; trailing slashes are trimmed from the base
        // so the joined path has single separators.
        if (item.HasImage && _ui.Location?.S3Prefix is { Length: > 0 } prefix)
            return $"{Session.Auth.Sessions.Brand.ImagesBase.TrimEnd('/')}/{prefix}/menu-photos/{item.Id}/medium.webp";
        return null;
    }


    private void SyncItemOptions()
    {
        var editing = _ui.Editing;
        if (_options is { } o)
        {
            // Clearing _options before Close matters: the sheet's onClose then finds the model
            // editing another item or nothing, and does not call CloseItemOptions for the new
            // edit.
            if (editing is null || editing.Id != o.Item.Id) { _options = null; Shell.Close(o); }
        }
        // Opens at most one sheet, and only while the model is editing an item.
        if (editing is null || _options is not null) return;
        // Confirm passes the chosen variant, modifiers, prefixes and quantity to Ctl.AddLine for
        // the item being edited.
        _options = new ItemOptionsView(this, editing, _ui.Currency, _ui.Locale,
            onOpenCard: O.DishCard ? () => OpenDishCard(editing) : null,
            onConfirm: (v, m, md, pref, q) => Ctl.AddLine(editing, v, m, q, modifiers: md, prefixes: pref),
            onClose: () => { _options = null; if (Ctl.Taking.Value.Editing?.Id == editing.Id) Ctl.CloseItemOptions(); });
        // The onClose callback tells the controller to close only when it still edits this item,
        // so closing a stale sheet leaves a newer edit alone.
        Shell.Open(_options, "item-options", SheetPlacement.Right, 520);
    }

    /// <summary>
    /// Called by sheets built with this view as owner, so they can close themselves through the
    /// shell.
    /// </summary>
    internal void CloseSheet(UIElement sheet) => Shell.Close(sheet);

    private void OpenDishCard(CdnMenuItem item)
    {
        // Declared before construction so the callbacks can close this very card; they run only
        // after the assignment.
        DishCardView? card = null;
        // Add to order and customize both close the card first, then take the normal tap or editor
        // path.
        card = new DishCardView(item, _ui.Currency, _ui.Locale, PhotoUrl(item),
            onClose: () => Shell.Close(card!),
            onAddToOrder: () => { Shell.Close(card!); TapItem(item); },
            onCustomize: () => { Shell.Close(card!); OpenItemEdit(item); },
            offSchedule: _ui.OffSchedule(item),
            allergenNotice: _ui.Location?.MenuDisplay?.AllergenDisclaimerFor(_ui.Locale));
        Shell.Open(card, "dish-card", SheetPlacement.Right, 520);
    }

    // Item editor in the shell drawer; the taking screen stays underneath
    // with its draft and line focus intact.
    private void OpenItemEdit(CdnMenuItem item) => Shell.Models.ItemEdit.OpenAsync(item);

    // An unknown code offers to bind it to a menu item, unless a sheet or
    // a payment is in the way; everything else shows as a toast.
    private void OnScanFeedback(ScanFeedback fb)
    {
        // The bind prompt needs an unknown code, no open sheet and no payment in progress; TryOpen
        // returning false falls back to the toast.
        if (fb.NotFoundCode is { } unknown && !Shell.HasSheets && Shell.Checkout?.IsPaying != true
            && Shell.Models.BarcodeBind.TryOpen(unknown, AddBoundItem))
            return; // a bind prompt is the outcome; no "not found" flash atop it
        GarvoraToasts.Show(this, fb.Text);
    }

    // Prefer the live taking copy of the picked item.
    private void AddBoundItem(CdnMenuItem picked)
    {
        // Takes the live menu's copy by id so the disabled check reads current state; the picked
        // object is used only when the id is missing.
        var item = Ctl.Taking.Value.Categories.SelectMany(c => c.Items)
            .FirstOrDefault(i => i.Id == picked.Id) ?? picked;
        if (TakingScreen.IsDisabled(item, _ui))
        {
            Session.Flash.Value = $"{item.Name}: {PosAppStrings.PosStoplist}";
            return;
        }
        TapItem(item);
    }

    private void OpenCodeEntry()
    {
        var categories = Ctl.Taking.Value.Categories;
        // Assigned null! first so the callbacks can reference the view they belong to.
        PosCodeEntryView view = null!;
        // Submit closes the pad before resolving the code, so a following sheet or prompt does not
        // stack on it.
        view = new PosCodeEntryView(
            categories,
            onClose: () => Shell.Close(view),
            onSubmit: code => { Shell.Close(view); _ = SubmitCodeAsync(code); });
        Shell.Open(view, "code-entry", SheetPlacement.Center, 420);
    }

    private async Task SubmitCodeAsync(string code)
    {
        // A menu code adds its item; anything else goes through the scan path.
        var item = PosItemCode.Find(Ctl.Taking.Value.Categories, code);
        // Not a menu code: the scan handler resolves it and its feedback text goes to the flash
        // line.
        if (item is null)
        {
            Session.Flash.Value = (await Taking.HandleScanAsync(code)).Text;
            return;
        }
        // A disabled match flashes the reason instead of adding the item.
        if (TakingScreen.IsDisabled(item, _ui))
        {
            Session.Flash.Value = $"{item.Name}: {DisabledLabel(item)}";
            return;
        }
        TapItem(item);
    }

    // --- Tab name and pre-order banner ---

    // Tab name for a hall table; the ticket carries it.
    private bool TabNameOn => ServiceMode == PosServiceMode.Hall && _ui.Table is not null;

    private UIElement TabNameField()
    {
        // Created on first use; later renders reuse the same box, so its text and caret survive
        // re-renders.
        if (_tabName is null)
        {
            _tabName = Ux.Input(Ux.Id("pos-hall-tab-name-input"), PosAppStrings.ServiceTabNamePlaceholder, "", false, false, 60);
            _tabName.TextChanged += (_, _) =>
            {
                if (_syncingTab) return;
                // An emptied box clears the tab name with null.
                Ctl.SetTabName(_tabName.Text.Length > 0 ? _tabName.Text : null);
            };
        }
        var box = _tabName;
        // Sync the standing name unless the user is typing; re-homing a
        // focused box loses its focus, so it is restored afterwards.
        var standing = _ui.TabName ?? "";
        // Model text is pushed into the box only while it lacks focus, so a keystroke's round trip
        // through the controller does not overwrite what is being typed.
        if (!box.IsKeyboardFocusWithin && box.Text != standing) { _syncingTab = true; box.Text = standing; _syncingTab = false; }
        // Focus is read after the sync and before the box leaves its old panel, because removal
        // drops focus.
        bool wasFocused = box.IsKeyboardFocusWithin;
        (box.Parent as Panel)?.Children.Remove(box);
        box.HorizontalAlignment = HorizontalAlignment.Stretch;
        box.Margin = new Thickness(4, 2, 4, 2);
        // Focus returns at Input priority, after the new column is in the tree.
        if (wasFocused) Dispatcher.BeginInvoke(DispatcherPriority.Input, new Func<bool>(() => box.Focus()));
        return box;
    }

    private UIElement? PreorderBanner()
    {
        // No banner unless the pre-order check passes and a pre-order exists.
        if (!DravaTra.Taking.ReservationPreorder.BannerVisible(_ui) || _ui.Preorder is not { } pre)
            return null;
        // A blank reservation name shows as "—".
        string who = string.IsNullOrWhiteSpace(pre.Reservation.Name) ? "—" : pre.Reservation.Name;
        // The scheduled time wins over the reservation start; a null result picks the no-time
        // text.
        string? time = DravaTra.Taking.ReservationPreorder.BannerTime(_ui.ScheduledFor ?? pre.Reservation.Start,
            DateTimeOffset.Now, TimeZoneInfo.Local);
        string text = time is null ? PosAppStrings.PreorderBannerNoTime(who) : PosAppStrings.PreorderBanner(who, time);
        var body = new StackPanel();
        body.Children.Add(Ux.Text("🍽 " + text));
        var actions = new List<Button>();
        // Save appears only for a new ticket with lines and release only when the model allows it;
        // both are disabled during a submit.
        if (_ui.TargetOrder is null && _ui.Lines.Count > 0)
            actions.Add(Ux.Button(PosAppStrings.PreorderSave, Ux.Id("pos-preorder-save"),
                SavePreorder, ButtonKind.Primary, enabled: !_ui.Submitting));
        if (_ui.PreorderCanRelease)
            actions.Add(Ux.Button("🔥 " + PosAppStrings.PreorderRelease, Ux.Id("pos-preorder-release"),
                () => Ctl.ReleasePreorder(false), enabled: !_ui.Submitting));
        if (actions.Count > 0)
        {
            // Every button after the first gets a 6 left margin, so with two buttons only the
            // second is indented.
            for (int i = 1; i < actions.Count; i++) actions[i].Margin = new Thickness(6, 0, 0, 0);
            var row = Ux.Row(actions.ToArray());
            row.Margin = new Thickness(0, 6, 0, 0);
            body.Children.Add(row);
        }
        var card = new Border
        {
            Child = body, Padding = new Thickness(10, 8, 10, 8),
            Margin = new Thickness(4, 4, 4, 2), CornerRadius = new CornerRadius(8),
            Background = Ux.Rgb(0xF59E0B, 0.14), BorderBrush = Ux.Rgb(0xF59E0B, 0.50),
            BorderThickness = new Thickness(1),
        };
        return Ux.Group("pos-preorder-banner", card, text);
    }

    // Save the pre-order ticket; confirm once it has an order id.
    private async void SavePreorder()
    {
        // Awaits the same send path as Park; the saved flash appears only when an order id came
        // back.
        var r = await Ctl.SubmitTicketAsync(Session.Life);
        if (r.OrderId is not null) Session.ShowFlash(PosAppStrings.PreorderSaved);
    }

    // --- Stale-bill banner ----------------------------------

    /// Unpaid bills on the location that have been open longer than the
    /// threshold. Read-only: the banner notices them and opens the oldest
    /// one for adding items; "hide" keeps it away until the set changes.
    private UIElement? StaleBanner()
    {
        // A threshold of zero or less turns the banner off.
        int hours = _ui.View.StaleBillHours;
        if (hours <= 0) return null;
        // Current UTC time in milliseconds, passed to PosStaleBills with the orders, location,
        // threshold and current target order id.
        long nowMs = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
        var bills = PosStaleBills.ForLocation(
            Session.Monitor.Orders.Orders, _ui.Location?.Id, hours, nowMs,
            _ui.TargetOrder?.OrderId);
        var ids = bills.Select(b => b.Order.OrderId).ToList();
        // Hidden compares the saved key against the current id list, so a new or closed stale bill
        // brings the banner back.
        if (bills.Count == 0 || PosStaleBills.Hidden(_staleHiddenKey, ids)) return null;

        // bills[0] is the bill the text names as the oldest and the one the open button goes to;
        // one bill shows its own hours, several show the count and the threshold.
        var first = bills[0];
        string id = PosStaleBills.Label(first.Order);
        var body = new StackPanel();
        body.Children.Add(Ux.Text("⏰ " + (bills.Count == 1
            ? PosAppStrings.ServiceStaleOne(id, first.Hours)
            : PosAppStrings.ServiceStaleMany(bills.Count, hours))));
        if (bills.Count > 1)
            body.Children.Add(Ux.Caption(PosAppStrings.ServiceStaleOldest(id, first.Hours)));
        body.Children.Add(Ux.Caption(PosAppStrings.ServiceStaleHint));
        var actions = new List<Button>();
        actions.Add(Ux.Button(PosAppStrings.ServiceStaleOpen, Ux.Id("pos-stale-bills-open"),
            () => OpenStale(first.Order), ButtonKind.Normal, enabled: !_ui.Submitting));
        // Hide stores the key of the bills shown now and queues a render so the banner drops.
        var hide = Ux.Button(PosAppStrings.ServiceStaleHide, Ux.Id("pos-stale-bills-hide"),
            () => { _staleHiddenKey = PosStaleBills.Key(ids); QueueRender(); });
        hide.Margin = new Thickness(6, 0, 0, 0);
        actions.Add(hide);
        var row = Ux.Row(actions.ToArray());
        row.Margin = new Thickness(0, 6, 0, 0);
        body.Children.Add(row);
        var card = new Border
        {
            Child = body, Padding = new Thickness(10, 8, 10, 8),
            Margin = new Thickness(4, 4, 4, 2), CornerRadius = new CornerRadius(8),
            Background = Ux.Rgb(0xF59E0B, 0.14), BorderBrush = Ux.Rgb(0xF59E0B, 0.50),
            BorderThickness = new Thickness(1),
        };
        return Ux.Group("pos-stale-bills", card, PosAppStrings.ServiceStaleHint);
    }

    private UIElement OrderTypePicker()
    {
        // A locked order type is shown read-only as a pill.
        if (_ui.OrderTypeLocked)
        {
            var fixedPill = Ux.Pill(TakingScreen.LockedOrderTypeLabel(_ui, PosAppStrings.OrderTypeDelivery), 0x0EA5E9U, Ux.Id("pos-order-type-locked"));
            fixedPill.HorizontalAlignment = HorizontalAlignment.Left;
            fixedPill.Margin = new Thickness(4, 2, 4, 2);
            return fixedPill;
        }
        // The current value is a string; chips compare against it and set it back through
        // Ctl.SetOrderType.
        var current = TakingScreen.OrderTypeValue(_ui);
        var row = Ux.Row(
            OrderTypeChip(PosAppStrings.OrderTypeDineIn, "dine-in", current, Ux.Id("pos-order-type-dine-in")),
            OrderTypeChip(PosAppStrings.OrderTypePickup, "pickup", current, Ux.Id("pos-order-type-pickup")));
        // A restaurant's own order types, in the order they were set up;
        // their base type still reaches fiscal and reporting.
        foreach (var custom in TakingScreen.OrderTypeChoices(_ui))
            row.Children.Add(OrderTypeChip(custom.Name,
                PosOrderTypes.ChoiceValue(custom.Base, custom), current,
                Ux.Id("pos-order-type-custom-" + custom.Id)));
        return Ux.Group("pos-order-type-toggle", HScroll(row));
    }

    private ToggleButton OrderTypeChip(string label, string value, string current, string testId)
    {
        var chip = Ux.Chip(label, current == value, testId, () => Ctl.SetOrderType(value));
        chip.MinHeight = 48;
        // The order type cannot change while a submit runs.
        chip.IsEnabled = !_ui.Submitting;
        return chip;
    }

    private void OpenStale(OrderSummary o) => Ctl.StartAddItems(o, null);

    private void OnStaleInputs(OrdersUi _)
    {
        // Order reloads re-render only while stale-bill tracking is on.
        if (_ui.View.StaleBillHours > 0) QueueRender();
    }

    // --- Screen layout commands ---------------------

    private PosCommandContext CommandContext()
    {
        // Built fresh on each call, so enabled states and the handoff badge reflect the current
        // shift, network, operator and ticket.
        var shift = Shell.Models.Shift.State.Value;
        // HandoffCount counts the handoff queue for the current location from the monitor's order
        // list.
        return new PosCommandContext
        {
            Taking = true,
            Checkout = Shell.Checkout is not null,
            ShiftOpen = shift.HasOpenShift,
            ShiftBusy = shift.Busy,
            CanHallAdmin = Session.CanHallAdmin,
            Online = Session.Network.IsOnline(),
            CanSubmit = CanSubmitNow,
            HasLines = _ui.Lines.Count > 0,
            MoveLinesOption = O.MoveLines,
            LiveOrder = _ui.TargetOrder is not null && !_ui.DraftMode,
            HasOrder = _ui.TargetOrder is not null && !_ui.Submitting,
            NewTicket = _ui.TargetOrder is null && !_ui.Submitting,
            DiscardOption = O.DiscardTicket,
            HandoffCount = OmniOrders.HandoffQueue(Session.Monitor.Orders.Orders, Session.CurrentLocation?.Id).Count,
        };
    }

    /// <summary>
    /// Unknown ids fall back to the raw id as their label.
    /// </summary>
    private static string CommandLabel(string id) => id switch
    {
        "onlineOrdersOpen" => "🛍 " + PosAppStrings.PosOnlineOrders,
        "readyQueue" => "🛎 " + PosAppStrings.PosOnlineFilterHandoff,
        "reservationsOpen" => "📅 " + PosAppStrings.PosHallTabReservations,
        "xReport" => "📊 " + PosAppStrings.PosXReport,
        "cashIn" => "📥 " + PosAppStrings.PosMovementPayIn,
        "cashOut" => "📤 " + PosAppStrings.PosMovementPayOut,
        "cashDrop" => "🏦 " + PosAppStrings.PosMovementDrop,
        "closeCashShift" => "🔴 " + PosAppStrings.PosCloseShift,
        "switchCashier" => "🪪 " + PosAppStrings.PosPinSwitchTitle,
        "hardware" => "🔌 " + PosAppStrings.AppBridgeSection,
        "offlineQueueStatus" => "📶 " + PosAppStrings.WinCmdStatus,
        "refreshPosData" => "🔄 " + PosAppStrings.ServiceRefreshData,
        "code" => "🔢 " + PosAppStrings.ServiceCodeEntryTitle,
        "newOrder" => "＋ " + PosAppStrings.PosNewOrder,
        "parkTicket" => "🅿\uFE0F " + PosAppStrings.WinCmdPark,
        "receiptsHistory" => "🧾 " + PosAppStrings.PosReceiptsHistory,
        "lastReceipt" => "🧾 " + PosAppStrings.ServiceLastReceipt,
        "refundQuick" => "💸 " + PosAppStrings.PosRefund,
        "giftCardSale" => "🎁 " + PosAppStrings.StoredValueGcSellAction,
        "debtRepay" => "📒 " + PosAppStrings.StoredValueDebtRepayAction,
        "giftCardRedeem" => "🎁 " + PosAppStrings.StoredValueGcPayMethod,
        "debtTender" => "📒 " + PosAppStrings.StoredValueDebtPayMethod,
        "moveLines" => "↔ " + PosAppStrings.MoveLinesOpen,
        "repeatRound" => "🔂 " + PosAppStrings.ServiceRepeatRound,
        "clearTicket" => "🗑 " + PosAppStrings.PosTakingDraftDeleteAction,
        "posWriteoff" => "🗑 " + PosAppStrings.WriteoffCommand,
        _ => id,
    };

    // camelCase command id → "pos-cmd-kebab-case" test id.
    internal static string CommandTestId(string id)
    {
        // Each capital after index 0 becomes a dash plus its lower-case letter, so
        // "closeCashShift" becomes "close-cash-shift" and the test id "pos-cmd-close-cash-shift";
        // a capital at index 0 is lowered without a dash.
        var kebab = string.Concat(id.Select((ch, i) =>
            char.IsUpper(ch) ? (i > 0 ? "-" : "") + char.ToLowerInvariant(ch) : ch.ToString()));
        return Ux.Id("pos-cmd-" + kebab);
    }

    private void RunCommand(string id)
    {
        var models = Shell.Models;
        // Ids not listed here do nothing.
        switch (id)
        {
            case "onlineOrdersOpen": Shell.OpenOnlineOrders(false); return;
            case "readyQueue": Shell.OpenOnlineOrders(true); return;
            case "reservationsOpen": Shell.OpenReservations(); return;
            case "xReport": Shell.OpenXReport(); return;
            case "cashIn": Shell.OpenCashShift(CashShiftEntry.PayIn); return;
            case "cashOut": Shell.OpenCashShift(CashShiftEntry.PayOut); return;
            case "cashDrop": Shell.OpenCashShift(CashShiftEntry.Drop); return;
            case "closeCashShift": Shell.OpenCashShift(CashShiftEntry.Close); return;
            case "switchCashier": models.Operator.OpenSwitch(); return;
            case "hardware": Shell.OpenBridge(); return;
            case "offlineQueueStatus": Shell.OpenSyncStatus(); return;
            case "refreshPosData": _ = RefreshDataAsync(); return;
            case "code": OpenCodeEntry(); return;
            case "newOrder": Taking.NewTicket(); return;
            case "parkTicket": Park(); return;
            // Receipt history and quick refund open the same receipts screen.
            case "receiptsHistory":
            case "refundQuick":
                Shell.OpenReceipts(); return;
            case "lastReceipt": models.Receipts.PrintLastAsync(); return;
            case "giftCardSale": models.Standalone.OpenGiftCardSaleAsync(); return;
            case "debtRepay": models.Standalone.OpenDebtRepayAsync(); return;
            case "giftCardRedeem": PayWith("giftcard"); return;
            case "debtTender": PayWith("debt"); return;
            case "moveLines": Taking.MoveLines.OpenAsync(); return;
            case "repeatRound": _ = RepeatRoundAsync(); return;
            case "clearTicket": _ = DiscardAsync(); return;
            case "posWriteoff": OpenWriteoff(); break;
        }
    }

    private void OpenWriteoff()
    {
        if (_ticketSheet is { } sheet) Shell.Close(sheet);
        // The write-off flow gets NewTicket as its callback.
        Shell.Models.Writeoff.Open(Taking.NewTicket);
    }

    private async Task RefreshDataAsync()
    {
        // When offline, a flash says so and the method stops before the busy flag is touched.
        if (!Session.Network.IsOnline())
        {
            Session.Flash.Value = PosAppStrings.ServiceRefreshOffline;
            return;
        }
        // A second tap while a refresh runs is ignored.
        if (_refreshing) return;
        _refreshing = true;
        try
        {
            // Cancellation passes through the catch below; any other failure shows the failure
            // flash, and the finally block clears the flag in every case.
            bool ok = await Ctl.RefreshDataAsync(Session.Life);
            // After a successful refresh, a non-zero sync queue picks the pending variant, so 3
            // waiting items show the done text with 3.
            int waiting = Session.SyncStatus.Value.Waiting;
            Session.Flash.Value = !ok
                ? PosAppStrings.ServiceRefreshFailed
                : waiting > 0
                    ? PosAppStrings.ServiceRefreshDonePending(waiting.ToString(CultureInfo.CurrentCulture))
                    : PosAppStrings.ServiceRefreshDone;
        }
        catch (Exception e) when (e is not OperationCanceledException)
        {
            Session.Flash.Value = PosAppStrings.ServiceRefreshFailed;
        }
        finally
        {
            _refreshing = false;
        }
    }

    // Repeat the previous round: confirm the lines to copy (and those that
    // are skipped, with the reason), then add them to the ticket.
    private async Task RepeatRoundAsync()
    {
        // Asks the controller for a repeat plan tied to the session lifetime.
        var state = await Ctl.RepeatRoundStateAsync(Session.Life);
        // Anything other than Ready with a plan flashes the nothing-sent text for NothingSent and
        // the nothing-to-copy text for every other kind.
        if (state.Kind != PosRepeatRound.StateKind.Ready || state.Plan is not { } plan)
        {
            Session.Flash.Value = state.Kind == PosRepeatRound.StateKind.NothingSent
                ? PosAppStrings.ServiceRepeatNothingSent
                : PosAppStrings.ServiceRepeatNothingToCopy;
            return;
        }
        // One row per line to copy, then a heading and the skipped lines with their reasons.
        var body = new StackPanel();
        foreach (var line in plan.Copy)
            body.Children.Add(Ux.Group("pos-repeat-round-line",
                new TextBlock { Text = RepeatLineText(line), TextWrapping = TextWrapping.Wrap }));
        if (plan.Skipped.Count > 0)
        {
            body.Children.Add(new TextBlock
            {
                Text = PosAppStrings.ServiceRepeatSkippedHead, FontWeight = FontWeights.SemiBold,
                Margin = new Thickness(0, 8, 0, 0),
            });
            foreach (var skipped in plan.Skipped)
                body.Children.Add(Ux.Group("pos-repeat-round-skipped",
                    Ux.Caption(PosRepeatRound.Summary(skipped.Line) + " — " + RepeatReasonText(skipped.Reason))));
        }
        var hint = Ux.Caption(PosAppStrings.ServiceRepeatConfirmHint);
        hint.Margin = new Thickness(0, 8, 0, 0);
        body.Children.Add(hint);
        // Cancelling the dialog ends here without adding anything.
        if (!await GarvoraDialogs.ShowAsync(this, new GarvoraDialog
        {
            Title = PosAppStrings.ServiceRepeatConfirmTitle, Content = body,
            PrimaryText = PosAppStrings.ServiceRepeatConfirmOk, SecondaryText = PosAppStrings.PosCancel,
            PrimaryTestId = Ux.Id("pos-repeat-round-confirm")
        })) return;
        // The flash shows only when lines were actually added.
        int added = Ctl.ApplyRepeatRound(plan);
        if (added > 0)
            Session.Flash.Value = PosAppStrings.ServiceRepeatAdded(added.ToString(CultureInfo.CurrentCulture));
    }

    // The selected guest's bill: their lines and total, with pre-check and
    // pay actions on a live order.
    private async Task ShowGuestBillAsync()
    {
        // Bill for the active guest from the unsent and sent lines; guest 0, the All chip, returns
        // early.
        var bill = GuestBill.Of(_ui.Lines, _ui.SentLines, _ui.ActiveGuestNo);
        if (bill.GuestNo <= 0) return;
        string guest = bill.GuestNo.ToString(CultureInfo.CurrentCulture);
        var col = Ux.Column(4);
        if (bill.Lines.Count == 0)
            col.Children.Add(Ux.Group("pos-guest-bill-empty", Ux.Caption(PosAppStrings.ServiceGuestBillEmpty)));
        foreach (var line in bill.Lines)
            col.Children.Add(Ux.Group("pos-guest-bill-line-" + line.LineId,
                Ux.Split(Ux.Text(PosRepeatRound.Summary(line), "Garvora.Text.Body", null, false, true),
                    Ux.Text(Ux.Price(line.LineTotal, _ui.Currency), "Garvora.Text.Body", null, false, true))));
        if (bill.Lines.Count > 0)
            col.Children.Add(Ux.Group("pos-guest-bill-total",
                Ux.Split(Ux.Text(PosAppStrings.ServiceGuestBillBanner(guest)),
                    Ux.Text(Ux.Price(bill.Total, _ui.Currency)))));
        var hint = Ux.Caption(PosAppStrings.ServiceGuestBillHint);
        hint.Margin = new Thickness(0, 8, 0, 0);
        col.Children.Add(hint);
        // Without a live order (none, or draft mode) the dialog only shows the bill; the guest
        // actions are added below for live orders.
        var dlg = new GarvoraDialog
        {
            Title = PosAppStrings.ServiceGuestBillBanner(guest), Content = col,
            PrimaryText = PosAppStrings.ServiceGuestBillAll, PrimaryTestId = Ux.Id("pos-guest-bill-all")
        };
        // Guest actions store their work here and close the dialog; it runs after ShowAsync
        // returns, so the precheck or payment does not open over the bill.
        Func<Task>? after = null;
        var order = _ui.TargetOrder;
        if (order is not null && !_ui.DraftMode)
        {
            int guestNo = bill.GuestNo;
            // Any current ticket line for this guest counts as unsent; null guest numbers become 0
            // and cannot match, since guestNo is above 0 here.
            bool unsent = _ui.Lines.Any(l => l.GuestNo.GetValueOrDefault() == guestNo);
            // Unsent lines for this guest block pre-check and payment.
            void Then(Func<Task> act)
            {
                // With unsent lines the chosen action is replaced by a flash explaining why.
                if (unsent)
                    after = () => { Session.ShowFlash(PosAppStrings.ServiceGuestPayUnsent); return Task.CompletedTask; };
                else
                    after = act;
                dlg.RequestClose(false);
            }
            var actions = Ux.Row(
                Ux.Button("🧾 " + PosAppStrings.ServiceGuestPrecheck, Ux.Id("pos-guest-precheck"),
                    () => Then(() => Shell.Models.GuestPay.PrintPrecheckAsync(order, guestNo))),
                Ux.Button("💳 " + PosAppStrings.ServiceGuestPay, Ux.Id("pos-guest-pay"),
                    () => Then(() => GuestPayAsync(order, guestNo))));
            actions.Margin = new Thickness(0, 8, 0, 0);
            col.Children.Add(actions);
        }
        await GarvoraDialogs.ShowAsync(this, dlg);
        if (after is not null) await after();
    }

    // Pay one guest's share; an error re-opens the dialog with it shown.
    private async Task GuestPayAsync(OrderSummary order, int guestNo)
    {
        var gp = Shell.Models.GuestPay;
        // Loads the guest pay state before the loop reads it.
        await gp.OpenAsync(order, guestNo);
        GuestPayUi? state;
        // Repeats while a cash confirm leaves an error, showing the dialog again with that error;
        // a missing or busy state ends the loop.
        do
        {
            var ui = gp.State.Value;
            if (ui is null || ui.Busy) return;
            // Cash is the primary button's method; the card button overwrites it before closing
            // the dialog with true.
            string method = "cash";
            var col = Ux.Column(4);
            col.Children.Add(Ux.Group("pos-guest-pay-amount", Ux.Text(Ux.Price(ui.Amount, ui.Currency))));
            col.Children.Add(Ux.Caption(PosAppStrings.ServiceGuestPayHint));
            if (ui.Error is { } error)
                col.Children.Add(Ux.Group("pos-guest-pay-error", Ux.Text(error)));
            var dlg = new GarvoraDialog
            {
                Title = PosAppStrings.ServiceGuestPayTitle(guestNo.ToString(CultureInfo.CurrentCulture), Ux.Price(ui.Amount, ui.Currency)),
                Content = col, PrimaryText = PosAppStrings.PosPaymentCash,
                PrimaryTestId = Ux.Id("pos-guest-pay-cash"), SecondaryTestId = Ux.Id("pos-guest-pay-cancel")
            }.TestId("pos-guest-pay-dialog");
            // The card button appears only when the state allows it.
            if (ui.CanCard)
            {
                var card = Ux.Button("💳 " + PosAppStrings.PosPaymentCard, Ux.Id("pos-guest-pay-card"), () =>
                {
                    method = "card";
                    dlg.RequestClose(true);
                });
                card.Margin = new Thickness(0, 8, 0, 0);
                col.Children.Add(card);
            }
            // Cancel dismisses the pay state and leaves.
            if (!await GarvoraDialogs.ShowAsync(this, dlg))
            {
                gp.Dismiss();
                return;
            }
            await gp.ConfirmAsync(method);
            // A card payment leaves after one confirm without rechecking the error.
            if (method == "card") break;
            state = gp.State.Value;
        } while (state is not null && state.Error is not null);
    }

    /// <summary>
    /// A line for guest 2 gets its summary plus " · " and the guest text; a line without a guest
    /// gets the summary alone.
    /// </summary>
    private static string RepeatLineText(TicketLine l) =>
        PosRepeatRound.Summary(l) + (l.GuestNo is { } guest
            ? " · " + PosAppStrings.ServiceRepeatGuest(guest.ToString(CultureInfo.CurrentCulture))
            : "");

    /// <summary>
    /// Unknown reasons fall under the unavailable text.
    /// </summary>
    private static string RepeatReasonText(PosRepeatRound.SkipReason r) => r switch
    {
        PosRepeatRound.SkipReason.Weight => PosAppStrings.ServiceRepeatReasonWeight,
        PosRepeatRound.SkipReason.Mark => PosAppStrings.ServiceRepeatReasonMark,
        PosRepeatRound.SkipReason.Variant => PosAppStrings.ServiceRepeatReasonVariant,
        _ => PosAppStrings.ServiceRepeatReasonUnavailable,
    };

    // Park: send the ticket through the controller without checkout.
    private void Park()
    {
        // Same gate as Send: submittable and not already submitting.
        if (!CanSubmitNow) return;
        if (_ticketSheet is { } sheet) Shell.Close(sheet);
        Ctl.SubmitTicketAsync(Session.Life);
    }

    private void PayWith(string method)
    {
        // Tender commands need the installed checkout; without it they do nothing.
        if (!CanSubmitNow || Shell.Checkout is not { } checkout) return;
        if (_ticketSheet is { } sheet) Shell.Close(sheet);
        checkout.CheckoutWith(method);
    }

    private Button CommandButton(PosCommandState c)
    {
        // A positive badge is appended, so badge 4 gives the label followed by " · 4".
        var b = Ux.Button(CommandLabel(c.Id) + (c.Badge > 0 ? $" · {c.Badge}" : ""), CommandTestId(c.Id),
            () => RunCommand(c.Id), ButtonKind.Normal, c.Enabled);
        b.Margin = new Thickness(0, 0, 6, 6);
        b.Padding = new Thickness(12, 4, 12, 4);
        // Shift commands disabled by a closed shift say why.
        if (!c.Enabled && (c.Id is "xReport" or "cashIn" or "cashOut" or "cashDrop" or "closeCashShift")
            && !Shell.Models.Shift.State.Value.HasOpenShift)
        {
            b.ToolTip = PosAppStrings.PosShiftClosedChip;
            // WPF shows no tooltip on a disabled control unless ShowOnDisabled is set.
            ToolTipService.SetShowOnDisabled(b, true);
        }
        return b;
    }

    // One zone's command buttons plus a "more" button for the overflow
    // zone; null without a screen layout or when both zones are empty.
    private UIElement? CommandRow(string barZone, string moreZone, string moreTestId)
    {
        // Null without a screen layout; the screen's fixed buttons serve that case.
        if (!Scr.HasLayout) return null;
        var ctx = CommandContext();
        var bar = PosScreenCommands.Zone(Scr, barZone, ctx);
        var more = PosScreenCommands.Zone(Scr, moreZone, ctx);
        // With an empty bar zone but some overflow, the row holds only the more button.
        if (bar.Count == 0 && more.Count == 0) return null;
        var wrap = new WrapPanel();
        foreach (var c in bar) wrap.Children.Add(CommandButton(c));
        if (more.Count > 0)
        {
            var moreButton = Ux.Button("⋯ " + PosAppStrings.WinCmdMore, moreTestId, () => OpenCommandsSheet(moreZone));
            moreButton.Margin = new Thickness(0, 0, 6, 6);
            moreButton.Padding = new Thickness(12, 4, 12, 4);
            wrap.Children.Add(moreButton);
        }
        return Ux.Group(barZone == "menuBar" ? "pos-cmd-menu-row" : "pos-cmd-ticket-row", wrap);
    }

    private void OpenCommandsSheet(string zone)
    {
        // The ticket sheet closes first so the commands sheet does not stack on it.
        if (_ticketSheet is { } sheet) Shell.Close(sheet);
        // The sheet gets a zone factory rather than a list, so it can recompute commands with a
        // fresh context.
        Shell.Open(new PosCommandsSheet(Shell,
                () => PosScreenCommands.Zone(Scr, zone, CommandContext()),
                CommandLabel, CommandTestId, RunCommand,
                zone == "menuMore" ? "pos-cmd-menu-more-sheet" : "pos-cmd-ticket-more-sheet"),
            "pos-commands-" + zone, SheetPlacement.Right, 380);
    }

    /// <summary>
    /// Generic so the shift, operator and orders events share one handler; without a layout there
    /// are no command buttons to redraw.
    /// </summary>
    private void OnCommandInputs<T>(T _)
    {
        if (Scr.HasLayout) QueueRender();
    }

    /// <summary>
    /// Read from the current snapshot, so it can change between renders.
    /// </summary>
    private PosScreenView Scr => _ui.View.Screen;

    /// <summary>
    /// Posted to the dispatcher; the signature check inside decides whether any resources change.
    /// </summary>
    private void OnUiTheme(object? _, EventArgs __) => Dispatcher.BeginInvoke(new Action(ApplyScreenStyle));

    // Screen theme: alias the brand brushes and the accent ramp in this
    // control's resources. The resources depend only on the theme, dark
    // mode and high contrast, so re-applying with the same signature is a
    // no-op.
    private void ApplyScreenStyle()
    {
        var theme = _ui.View.ActiveTheme;
        var dark = GarvoraTheme.IsDark;
        bool contrast = SystemParameters.HighContrast;
        // The resources depend only on theme, dark mode and high contrast; an equal signature
        // means they already fit.
        var signature = (theme, dark, contrast);
        if (_styleApplied is { } applied
            && applied.Theme == signature.theme && applied.Dark == signature.dark
            && applied.Contrast == signature.contrast) return;
        _styleApplied = signature;
        // Removing only this control's keys lets the app-wide brushes show through again.
        foreach (var key in _styleKeys) Resources.Remove(key);
        _styleKeys.Clear();
        // With no theme or in high contrast, stop after the removal so the default or system
        // colours apply.
        if (theme is null || contrast) return;
        // The palette can be null for this mode; then only the accent resources are set.
        var p = theme.PaletteFor(dark);
        if (p is not null)
        {
            Alias("Garvora.Brand.Surface", p.Surface);
            Alias("Garvora.Brand.Bg", p.Panel);
            Alias("Garvora.Brand.SurfaceAlt", p.StripBg);
            Alias("Garvora.Brand.Border", p.Border);
            Alias("Garvora.Brand.TextPrimary", p.Text);
            Alias("Garvora.Brand.TextMuted", p.Muted);
        }
        // Surface for the contrast math: the palette's, else the current app surface colour, else
        // a fixed fallback chosen by dark mode.
        uint surface = p?.Surface
            ?? (TryFindResource("Garvora.Brand.Surface.Color") is Color c ? RgbOf(c) : dark ? 0x1F2937U : 0xFFFFFFU);
        // The accent is adjusted against that surface by ReadableAccent before any use.
        uint accent = PosScreenTheme.ReadableAccent(theme.Accent, surface);
        Alias("Garvora.Brand.Brand", accent);
        Alias("Garvora.Brand.AccentSoft", PosScreenTheme.Mix(accent, surface, 0.85)); // 15% accent over the surface
        // Seven colours: the accent, three mixes toward white at 0.25, 0.5 and 0.7, the accent
        // again, and two mixes toward black (0 in this packing) at 0.2 and 0.4.
        var ramp = new AccentRamp(accent, PosScreenTheme.Mix(accent, 0xFFFFFF, 0.25), PosScreenTheme.Mix(accent, 0xFFFFFF, 0.5),
            PosScreenTheme.Mix(accent, 0xFFFFFF, 0.7), accent,
            PosScreenTheme.Mix(accent, 0, 0.2), PosScreenTheme.Mix(accent, 0, 0.4));
        // Fluent resource keys with a value and opacity each, for this ramp and mode.
        var fluentMap = FluentAccentMap.For(ramp, dark);
        foreach (var (key, value, opacity) in fluentMap)
        {
            // Opacity goes on the brush, not into the colour.
            var brush = new SolidColorBrush(ToColor(value)) { Opacity = opacity };
            Set(key, brush);
        }
        // Foreground on the accent fill: pick the ink that reads against
        // the brand fill rather than a mode-dependent resource.
        var onAccent = new SolidColorBrush(ToColor(PosScreenTheme.OnAccent(dark ? ramp.Light2 : ramp.Dark1)));
        // These four keys all get the same on-accent brush.
        foreach (var key in new[] { "AccentButtonForeground", "AccentButtonForegroundPointerOver", "AccentButtonForegroundPressed", "TextOnAccentFillColorPrimaryBrush" })
            Set(key, onAccent);
        // Each system accent key gets the colour and its brush key a brush of that colour, so both
        // Color and Brush lookups see the theme.
        foreach (var (key, brushKey, value) in new (object key, object brushKey, uint value)[]
        {
            (SystemColors.AccentColorKey, SystemColors.AccentColorBrushKey, ramp.Accent), (SystemColors.AccentColorLight1Key, SystemColors.AccentColorLight1BrushKey, ramp.Light1),
            (SystemColors.AccentColorLight2Key, SystemColors.AccentColorLight2BrushKey, ramp.Light2), (SystemColors.AccentColorLight3Key, SystemColors.AccentColorLight3BrushKey, ramp.Light3),
            (SystemColors.AccentColorDark1Key, SystemColors.AccentColorDark1BrushKey, ramp.Dark1), (SystemColors.AccentColorDark2Key, SystemColors.AccentColorDark2BrushKey, ramp.Dark2),
            (SystemColors.AccentColorDark3Key, SystemColors.AccentColorDark3BrushKey, ramp.Dark3),
        })
        {
            Set(key, ToColor(value)); Set(brushKey, new SolidColorBrush(ToColor(value)));
        }
    }

    private void Alias(string key, uint rgb)
    {
        // Each alias sets a .Color and a .Brush key, matching names used by SetResourceReference
        // calls such as Garvora.Brand.Border.Brush.
        Set(key + ".Color", ToColor(rgb));
        Set(key + ".Brush", new SolidColorBrush(ToColor(rgb)));
    }

    // Only keys this screen added (never the global default
    // dictionary's).
    private void Set(object key, object value)
    {
        // Frozen brushes are immutable, so WPF skips change tracking on them.
        if (value is Freezable f && f.CanFreeze) f.Freeze();
        Resources[key] = value;
        // Recorded for removal on the next apply; a key set twice appears twice, and removing an
        // absent key from the dictionary does nothing.
        _styleKeys.Add(key);
    }

    /// <summary>
    /// Packed 0xRRGGBB: 0x123456 gives R 0x12, G 0x34, B 0x56, and any byte above bit 24 is dropped
    /// by the byte casts.
    /// </summary>
    private static Color ToColor(uint rgb) => Color.FromRgb((byte)(rgb >> 16), (byte)(rgb >> 8), (byte)rgb);

    /// <summary>
    /// Inverse of ToColor, without alpha.
    /// </summary>
    private static uint RgbOf(Color c) => ((uint)c.R << 16) | ((uint)c.G << 8) | c.B;

    /// <summary>
    /// Send shows the new-line count; Charge and send-to-kitchen have fixed text.
    /// </summary>
    private string SubmitLabel() => TakingScreen.SubmitKindOf(_ui, ServiceMode) switch
    {
        SubmitKind.Send => PosAppStrings.PosTakingSendNew(_ui.NewCount),
        SubmitKind.Charge => PosAppStrings.PosCharge,
        _ => PosAppStrings.PosSendToKitchen
    };

    /// <summary>
    /// Shared gate for Send, Park, tender commands and the command context.
    /// </summary>
    private bool CanSubmitNow => TakingScreen.CanSubmit(_ui) && !_ui.Submitting;

    private void RenderTicket()
    {
        // Runs first so the notes box holds the model text before it is re-homed below.
        SyncOrderNotes();
        if (_wide)
        {
            // Wide form: the bar under the menu is cleared and the ticket column gets its own
            // header, scrolling body and bar, with Send in the bar rather than the body.
            _bar.Content = null;
            var header = Ux.Title(PosAppStrings.PosTicket);
            header.Margin = new Thickness(12, 10, 12, 4);
            var column = new DockPanel();
            DockPanel.SetDock(header, Dock.Top);
            column.Children.Add(header);
            var bar = TicketBar(openable: false);
            DockPanel.SetDock(bar, Dock.Bottom);
            column.Children.Add(bar);
            column.Children.Add(new ScrollViewer
            {
                Content = new Border { Child = TicketBody(includeSubmit: false), Padding = new Thickness(12, 0, 12, 12) },
                VerticalScrollBarVisibility = ScrollBarVisibility.Auto,
                PanningMode = PanningMode.VerticalOnly,
            });
            _side.Content = column;
        }
        else
        {
            // Narrow form: the side column empties, the bar's totals open the sheet, and an open
            // sheet gets a fresh body that includes Send.
            _side.Content = null;
            _bar.Content = TicketBar(openable: true);
            _ticketSheet?.SetBody(TicketBody(includeSubmit: true));
        }
    }

    // Bottom bar: ticket count and total, layout commands, and Send or
    // Charge; in the narrow form the totals open the ticket sheet.
    private UIElement TicketBar(bool openable)
    {
        // Bar total is subtotal minus check discount plus service fee, so 20 − 2 + 1.5 shows 19.5.
        var totals = Ux.Column(0,
            Ux.Caption($"{PosAppStrings.PosTicket}: {TakingScreen.TicketCount(_ui.Lines)}"),
            Ux.Title(Ux.Price(_ui.Subtotal - _ui.CheckDiscountAmount + _ui.ServiceFeeAmount, _ui.Currency)));
        UIElement left = totals;
        if (openable)
        {
            // The clickable wrapper, without its own card chrome.
            var openCard = Ux.CardButton(totals, accessibilityName: PosAppStrings.PosTicket, onClick: OpenTicketSheet);
            // Opening is allowed only when TakingScreen.CanOpenTicket agrees, which also takes the
            // order-notes option.
            openCard.IsEnabled = TakingScreen.CanOpenTicket(_ui, O.OrderNotes);
            if (openCard.Content is Border sheetCard)
            {
                // CardButton's own card chrome is stripped so the totals look plain.
                sheetCard.BorderThickness = new Thickness(0);
                sheetCard.Background = Brushes.Transparent;
                sheetCard.Padding = new Thickness(4);
            }
            left = openCard;
        }
        // While submitting, the label says so and the button is disabled.
        var submit = Ux.Button(_ui.Submitting ? PosAppStrings.PosTakingSending : SubmitLabel(),
            Ux.Id("taking-send"), Submit, ButtonKind.Primary, CanSubmitNow);
        submit.MinWidth = 180; submit.MinHeight = 52; submit.VerticalAlignment = VerticalAlignment.Center;
        var submitRow = Ux.Split(left, submit);
        // Layout commands sit above the totals and Send.
        var command = CommandRow("ticketBar", "ticketMore", Ux.Id("pos-cmd-ticket-more"));
        // Commands stack above the Send row when the layout defines any.
        UIElement row = command is null ? submitRow : Ux.Column(6, command, submitRow);
        // Only the narrow bar shows the combo suggestion; the wide form shows it in the ticket
        // body instead.
        if (openable && ComboSuggestBanner() is { } suggestion)
            row = Ux.Column(6, suggestion, row);
        var barBorder = new Border { Child = row, Padding = new Thickness(12, 8, 12, 8), BorderThickness = new Thickness(0, 1, 0, 0) };
        barBorder.SetResourceReference(Border.BorderBrushProperty, "Garvora.Brand.Border.Brush");
        barBorder.SetResourceReference(Border.BackgroundProperty, "Garvora.Brand.SurfaceAlt.Brush");
        return barBorder;
    }

    private void OpenTicketSheet()
    {
        // One sheet at a time; a second tap does nothing.
        if (_ticketSheet is not null || !TakingScreen.CanOpenTicket(_ui, O.OrderNotes)) return;
        _ticketSheet = new TicketSheetView(this);
        _ticketSheet.SetBody(TicketBody(includeSubmit: true));
        Shell.Open(_ticketSheet, "ticket", SheetPlacement.Right, 520);
    }

    /// <summary>
    /// The sheet calls this when it closes, so the next tap can open a new one.
    /// </summary>
    internal void TicketSheetClosed() => _ticketSheet = null;
    internal void SubmitFromSheet() => Submit();

    // The ticket column: rows, totals, and Send/Charge; includeSubmit is
    // false in the right column, where Send/Charge lives on the bottom bar.
    private UIElement TicketBody(bool includeSubmit)
    {
        var col = new StackPanel();
        // Draft mode labels the block of new lines.
        if (_ui.DraftMode)
        {
            var tag = Ux.Text(PosAppStrings.PosTakingDraftNewBlock, "Garvora.Text.Section", null, false, true);
            tag.SetResourceReference(TextBlock.ForegroundProperty, "Garvora.Brand.Brand.Brush");
            col.Children.Add(Ux.Group("pos-draft-new-block", tag, tag.Text));
        }
        // The banner shows only while an undo is pending, and Undo restores the line at its stored
        // index.
        if (_undo is { } undo)
        {
            // Undo for the last removed line, while the undo window lasts;
            // it restores the line at its old index.
            var gone = Ux.Text(PosAppStrings.PosTakingLineRemoved(undo.Line.Name), "Garvora.Text.Body", null, false, true);
            gone.VerticalAlignment = VerticalAlignment.Center;
            var undoButton = Ux.Button(PosAppStrings.PosTakingUndo, Ux.Id("pos-undo-remove-action"), () =>
            {
                _undoTimer.Stop(); _undo = null;
                Ctl.RestoreLine(undo.Line, undo.Index);
            });
            var banner = new Border
            {
                Child = Ux.Split(gone, undoButton), Padding = new Thickness(10, 4, 4, 4),
                CornerRadius = new CornerRadius(8), Background = Ux.Rgb(0x1F2937, 0.9),
                Margin = new Thickness(0, 4, 0, 4),
            };
            gone.Foreground = Brushes.White; // literal ink over the banner's dark fill
            col.Children.Add(Ux.Group("pos-undo-remove", banner, gone.Text));
        }
        // Wide form only; TicketBar shows the suggestion in the narrow form.
        if (!includeSubmit && ComboSuggestBanner() is { } rowsSuggestion) col.Children.Add(rowsSuggestion);
        var canSubmit = CanSubmitNow;
        // An empty ticket shows the hint plus the sent block, notes and handoff as with lines; in
        // draft mode Send can still appear with no new lines when CanSubmit allows it.
        if (_ui.Lines.Count == 0)
        {
            col.Children.Add(Ux.Muted(PosAppStrings.PosTicketEmpty));
            if (_ui.DraftMode && _ui.SentLines.Count > 0) col.Children.Add(SentBlock());
            if (OrderNotesOn) col.Children.Add(OrderNotesField());
            if (HandoffBlock() is { } emptyHandoff) col.Children.Add(emptyHandoff);
            if (_ui.DraftMode && canSubmit && includeSubmit)
                col.Children.Add(Ux.Wide(Ux.Button(SubmitLabel(), onClick: Submit, kind: ButtonKind.Primary)));
        }
        else
        {
            // The highlight follows SelectedLine, so the newest line is marked when nothing was
            // picked.
            var selectedId = SelectedLine()?.LineId;
            foreach (var line in _ui.Lines) col.Children.Add(LineRow(line, line.LineId == selectedId));
            if (_ui.DraftMode && _ui.SentLines.Count > 0) col.Children.Add(SentBlock());
            if (OrderNotesOn) col.Children.Add(OrderNotesField());
            if (HandoffBlock() is { } filled) col.Children.Add(filled);
            // Scheduled discount and service fee rows.
            ChargeRows(col);
            // Body totals use the sum of line totals: lines of 12 and 8 with a 2 discount give 18,
            // and a 1.5 fee makes 19.5. The cash price below starts from the same 18 and adds the
            // fee afterwards.
            double subtotal = _ui.Lines.Sum(l => l.LineTotal) - _ui.CheckDiscountAmount;
            double total = subtotal + _ui.ServiceFeeAmount;
            var tot = Ux.Split(Ux.Title(PosAppStrings.PosTotal), Ux.Title(Ux.Price(total, _ui.Currency)));
            tot.Margin = new Thickness(0, 12, 0, 0);
            col.Children.Add(tot);
            // Cash price when the location gives a cash discount.
            if (TakingScreen.CashPrice(subtotal, _ui.Location?.CashDiscountPercent ?? 0) is { } cash)
                col.Children.Add(Ux.Split(
                    Ux.Muted("💵 " + PosAppStrings.PosCashPrice),
                    Ux.Muted(Ux.Price(cash + _ui.ServiceFeeAmount, _ui.Currency))));
            if (includeSubmit)
            {
                var action = Ux.Wide(Ux.Button(SubmitLabel(), onClick: Submit, kind: ButtonKind.Primary, enabled: canSubmit));
                action.Margin = new Thickness(0, 12, 0, 0);
                col.Children.Add(action);
            }
        }
        // The discard button shows only without a screen layout, whose clearTicket command does
        // the same.
        if (O.DiscardTicket && _ui.Lines.Count > 0 && !Scr.HasLayout)
        {
            // Discard the whole draft, after a confirmation.
            var discard = Ux.Wide(Ux.Button(PosAppStrings.PosTakingDraftDeleteAction,
                Ux.Id("pos-draft-delete"), () => _ = DiscardAsync(), ButtonKind.Danger));
            discard.Margin = new Thickness(0, 6, 0, 0);
            col.Children.Add(discard);
        }
        return col;
    }

    // --- Combo suggestion ---

    /// A combo the ticket's lines could become, with its saving; apply
    /// turns the lines into the combo, dismiss hides this suggestion.
    private UIElement? ComboSuggestBanner()
    {
        // Null when the ticket has no combo to suggest, and then no banner.
        var s = PosComboSuggest.ForTicket(_ui);
        if (s is null) return null;
        string title = PosAppStrings.ServiceComboSuggestTitle(s.Name, Ux.Price(s.Savings, _ui.Currency));
        var body = new StackPanel();
        body.Children.Add(Ux.Text("🍔 " + title));
        body.Children.Add(Ux.Caption(PosAppStrings.ServiceComboSuggestHint(PosComboSuggest.ItemsLabel(s, _ui.Lines))));
        // Apply and dismiss both pass the suggestion's signature to the controller.
        var add = Ux.Button(PosAppStrings.ServiceComboSuggestApply, Ux.Id("pos-combo-suggest-apply"),
            () => Ctl.ApplyComboSuggestion(s.Signature), ButtonKind.Primary, enabled: !_ui.Submitting);
        var dismiss = Ux.Button(PosAppStrings.ServiceComboSuggestDismiss, Ux.Id("pos-combo-suggest-dismiss"),
            () => Ctl.DismissComboSuggestion(s.Signature));
        dismiss.Margin = new Thickness(6, 0, 0, 0);
        var row = Ux.Row(add, dismiss);
        row.Margin = new Thickness(0, 6, 0, 0);
        body.Children.Add(row);
        var card = new Border
        {
            Child = body, Padding = new Thickness(10, 8, 10, 8),
            Margin = new Thickness(0, 4, 0, 4), CornerRadius = new CornerRadius(8),
            Background = Ux.Rgb(0x2563EB, 0.10), BorderBrush = Ux.Rgb(0x2563EB, 0.45),
            BorderThickness = new Thickness(1),
        };
        return Ux.Group("pos-combo-suggest", card, title);
    }

    // Scheduled-discount row with its remove button, then the service-fee
    // line.
    private void ChargeRows(StackPanel col)
    {
        if (_ui.ScheduledDiscount is { } disc)
        {
            // Trimmed label with the percentage from PercentLabel; the amount is the check
            // discount.
            var label = PosAppStrings.ServiceScheduledDiscountLine(disc.Label, PosMenuPeriod.PercentLabel(disc.Percent)).Trim();
            var discLine = Ux.Split(Ux.Muted(label), Ux.Muted("−" + Ux.Price(_ui.CheckDiscountAmount, _ui.Currency)));
            discLine.Margin = new Thickness(0, 12, 0, 0);
            col.Children.Add(Ux.Group("pos-scheduled-discount", discLine, label));
            col.Children.Add(Ux.Button(PosAppStrings.ServiceScheduledDiscountRemove,
                Ux.Id("pos-scheduled-discount-remove"), () => Ctl.DismissScheduledDiscount()));
        }
        // The fee line appears only for a positive fee.
        if (_ui.ServiceFeeAmount > 0)
            col.Children.Add(Ux.Group("pos-ticket-service-fee", Ux.Split(Ux.Muted(PosAppStrings.PosFiscalServiceLine), Ux.Muted(Ux.Price(_ui.ServiceFeeAmount, _ui.Currency))), PosAppStrings.PosFiscalServiceLine));
    }

    // --- Order notes + handoff strip ---

    // Order notes need both the option and the screen's setting.
    private bool OrderNotesOn => O.OrderNotes && _ui.View.ShowOrderNote;

    // The handoff lines above the totals, in the same wording the kitchen
    // print uses. Null when there is nothing to show.
    private UIElement? HandoffBlock()
    {
        // Lines worded for the current UI language; none means no block.
        var lines = Garvora.Core.Orders.OrderHandoff.PrintLines(_ui.Handoff, Garvora.Core.Orders.HandoffLabels.ForLanguage(GarvoraLanguage.Current));
        if (lines.Count == 0) return null;
        var col = new StackPanel { Margin = new Thickness(0, 6, 0, 0) };
        foreach (var l in lines) col.Children.Add(Ux.Muted(l));
        return Ux.Group("pos-ticket-handoff", col, string.Join(" · ", lines));
    }

    // A muted multi-line field above Send; the one note box is re-homed
    // into each render.
    private UIElement OrderNotesField()
    {
        (_orderNotes.Parent as Panel)?.Children.Remove(_orderNotes);
        // Same re-homing as the search box: the old parent lets go before the label wraps it.
        var f = Ux.Labeled(PosAppStrings.PosTakingOrderNotesLabel, _orderNotes);
        f.Margin = new Thickness(0, 8, 0, 0);
        return f;
    }

    private void SyncOrderNotes()
    {
        var note = _ui.OrderNotes ?? "";
        // Skipped while focused, so model echoes cannot move text under the caret, and when the
        // text already matches.
        if (_orderNotes.IsKeyboardFocusWithin || _orderNotes.Text == note) return;
        _syncingNotes = true;
        _orderNotes.Text = note;
        _syncingNotes = false;
    }

    // A ticket line: name, options, note (tap to edit when line notes are
    // on), price, guest and course badges, quantity stepper and remove.
    private UIElement LineRow(TicketLine line, bool selected)
    {
        // Companion lines get the compact row with no stepper or remove button.
        if (line.IsCompanion) return CompanionLineRow(line);
        var text = new StackPanel { VerticalAlignment = VerticalAlignment.Center };
        text.Children.Add(Ux.Text(line.Name));
        var opts = line.OptionsText();
        if (opts is { Length: > 0 }) text.Children.Add(Ux.Caption(opts));
        // A trimmed note shows in italics; without one, the add-note hint appears when line notes
        // are on.
        var note = line.Note?.Trim();
        if (note is { Length: > 0 })
        {
            var noteText = Ux.Caption(note);
            noteText.FontStyle = FontStyles.Italic;
            noteText.SetResourceReference(TextBlock.ForegroundProperty, "Garvora.Brand.Brand.Brush");
            text.Children.Add(noteText);
        }
        else if (O.LineNotes)
        {
            var hint = Ux.Caption(PosAppStrings.PosTakingLineNoteAdd);
            hint.Opacity = 0.6;
            text.Children.Add(hint);
        }
        text.Children.Add(Ux.Caption(Ux.Price(line.LineTotal, _ui.Currency)));
        // Guest and course chips each depend on their own TakingScreen check.
        bool showGuest = TakingScreen.LineGuestOn(_ui, O), showCourse = TakingScreen.LineCourseOn(_ui, O);
        if (showGuest || showCourse)
        {
            var chips = new WrapPanel();
            if (showGuest)
            {
                // Tapping cycles the line's guest.
                string guestText = "👤 " + ((line.GuestNo ?? 0) > 0 ? PosAppStrings.PosTakingGuestChip(line.GuestNo!.Value) : PosAppStrings.PosTakingGuestNone);
                // A tap cycles the line's guest through the controller; the chip is highlighted
                // once a guest is set.
                chips.Children.Add(Badge(guestText, (line.GuestNo ?? 0) > 0, Ux.Id("pos-line-guest-" + line.LineId),
                    () => Ctl.CycleLineGuest(line.LineId)));
            }
            if (showCourse)
            {
                // A null or non-positive course reads as course 1, which is not highlighted; 2 and
                // up are.
                int course = line.Course is { } c && c > 0 ? c : 1;
                string courseText = (line.Held ? "🔒 " : "") + CourseName(course)
                    + (line.Held ? " · " + PosAppStrings.PosTakingCourseHeld : "");
                // Held lines get a lock prefix and the held suffix.
                chips.Children.Add(Badge(courseText, course > 1, Ux.Id("pos-line-course-" + line.LineId), () => Ctl.CycleLineCourse(line.LineId)));
            }
            text.Children.Add(chips);
        }
        // The whole row left of the quantity cluster selects the line (and
        // opens its note when line notes are on); the selected row is
        // filled with the soft accent.
        var edit = Ux.CardButton(text,
            testId: O.LineNotes ? Ux.Id("pos-line-note-" + line.LineId) : null,
            accessibilityName: line.Name,
            onClick: () => { _selectedLineId = line.LineId; if (O.LineNotes) OpenLineNote(line.LineId); else RenderTicket(); });
        // The card border is stripped, and the selected row is filled with the soft accent.
        if (edit.Content is Border editCard)
        {
            editCard.BorderThickness = new Thickness(0);
            editCard.Padding = new Thickness(6, 4, 6, 4);
            if (selected) editCard.SetResourceReference(Border.BackgroundProperty, "Garvora.Brand.AccentSoft.Brush");
            else editCard.Background = Brushes.Transparent;
        }
        edit.MinHeight = 48;
        UIElement qty;
        // Weight lines show their weight and no stepper, matching StepSelected, which refuses
        // them.
        if (line.SoldByWeight)
        {
            var weight = Ux.Text(QtyFormat.FormatLineQty(line.Quantity, true), "Garvora.Text.Body", null, true, false);
            weight.VerticalAlignment = VerticalAlignment.Center;
            weight.Margin = new Thickness(8, 0, 8, 0);
            qty = weight;
        }
        else
        {
            var count = Ux.Text(QtyFormat.FormatQty(line.Quantity), "Garvora.Text.Title", null, false, false);
            count.MinWidth = 24;
            count.TextAlignment = TextAlignment.Center;
            count.VerticalAlignment = VerticalAlignment.Center;
            qty = Ux.Row(StepButton("−", PosAppStrings.PosCancel, () => Ctl.ChangeLineQty(line.LineId, -1)), count,
                StepButton("+", PosAppStrings.PosAddToTicket, () => Ctl.ChangeLineQty(line.LineId, +1)));
        }
        // Removal goes through RemoveWithUndo, so it can be undone when the restore option is on.
        var remove = Ux.IconButton("\uE711", PosAppStrings.PosCancel, null, () => RemoveWithUndo(line.LineId));
        remove.Foreground = Ux.Rgb(0xDC2626, 1);
        var rhs = Ux.Row(qty, remove);
        rhs.VerticalAlignment = VerticalAlignment.Center;
        var lineRow = Ux.Split(edit, rhs);
        lineRow.Margin = new Thickness(0, 3, 0, 3);
        return lineRow;
    }

    // One companion (modifier) row, indented under its parent product;
    // no qty/remove (companions travel with their parent).
    private UIElement CompanionLineRow(TicketLine line)
    {
        // Indented by a 16 left margin, faded, with quantity and price only.
        var text = Ux.Caption("↳ " + line.Name);
        text.Opacity = 0.7;
        text.VerticalAlignment = VerticalAlignment.Center;
        var qty = Ux.Caption(QtyFormat.FormatLineQty(line.Quantity, false));
        qty.VerticalAlignment = VerticalAlignment.Center;
        qty.Margin = new Thickness(8, 0, 8, 0);
        var price = Ux.Caption(Ux.Price(line.LineTotal, _ui.Currency));
        price.VerticalAlignment = VerticalAlignment.Center;
        var right = Ux.Row(Ux.Group("pos-companion-qty", qty), price);
        right.VerticalAlignment = VerticalAlignment.Center;
        var split = Ux.Split(text, right);
        split.Margin = new Thickness(16, 0, 0, 6);
        return Ux.Group("pos-companion-line-" + line.LineId, split, line.Name);
    }

    private static Button Badge(string label, bool highlighted, string testId, Action onClick)
    {
        var b = Ux.Button(label, testId, onClick);
        b.Padding = new Thickness(8, 2, 8, 2);
        b.Margin = new Thickness(0, 4, 6, 0);
        b.FontWeight = FontWeights.SemiBold;
        // Highlighted badges use the soft accent fill.
        if (highlighted) b.SetResourceReference(Button.BackgroundProperty, "Garvora.Brand.AccentSoft.Brush");
        return b;
    }

    private string CourseName(int c) => TakingScreen.CourseName(_ui.View.Coursing, c, n => PosAppStrings.PosTakingCourseLabel(n));

    // Lines already sent on this order: a collapsible header row, then one
    // row per line with options, note, guest/course and kitchen status.
    private UIElement SentBlock()
    {
        var col = new StackPanel { Margin = new Thickness(0, 8, 0, 0) };
        // The title counts the sent lines through TakingScreen.SentCount.
        string title = PosAppStrings.PosTakingDraftSentBlock(TakingScreen.SentCount(_ui.SentLines));
        // One tap zone: a card holding the title and the chevron.
        var headerText = Ux.Split(
            Ux.Text(title, "Garvora.Text.Body", null, false, true),
            Ux.Text(_sentExpanded ? "▴" : "▾", "Garvora.Text.Body", null, false, true));
        // Toggling re-renders only the ticket.
        var header = Ux.CardButton(headerText, testId: Ux.Id("pos-draft-sent-block"),
            accessibilityName: title, onClick: () => { _sentExpanded = !_sentExpanded; RenderTicket(); });
        header.MinHeight = 48;
        col.Children.Add(header);
        // Collapsed shows the header only.
        if (!_sentExpanded) return col;
        // Guest text on sent lines depends on ShowSentGuest.
        bool guestOn = TakingScreen.ShowSentGuest(_ui);
        foreach (var line in _ui.SentLines)
        {
            var stack = new StackPanel();
            stack.Children.Add(Ux.Text($"{QtyFormat.FormatLineQty(line.Quantity, line.SoldByWeight)} × {line.Name}", "Garvora.Text.Body", null, false, true));
            var nested = line.OptionsText();
            if (nested is { Length: > 0 }) stack.Children.Add(Ux.Caption(nested));
            var ticketNote = line.Note?.Trim();
            if (ticketNote is { Length: > 0 })
            {
                var noteText = Ux.Caption(ticketNote);
                noteText.FontStyle = FontStyles.Italic;
                stack.Children.Add(noteText);
            }
            var badges = new List<string>();
            if ((line.GuestNo ?? 0) > 0 && guestOn) badges.Add(PosAppStrings.PosTakingGuestChip(line.GuestNo!.Value));
            // The course badge shows only from course 2 up, with the held suffix when held.
            if (line.Course is > 1) badges.Add(CourseName(line.Course!.Value) + (line.Held ? " · " + PosAppStrings.PosTakingCourseHeld : ""));
            if (badges.Count > 0) stack.Children.Add(Ux.Caption(string.Join(" · ", badges)));
            var price = Ux.Caption(Ux.Price(line.LineTotal, _ui.Currency));
            price.Margin = new Thickness(8, 0, 0, 0);
            price.VerticalAlignment = VerticalAlignment.Center;
            // Kitchen status pill to the left of the price.
            var status = StatusBadge(line.WorkflowStatus);
            var row = Ux.Split(stack, Ux.Row(status, price));
            row.Opacity = 0.8;
            row.Margin = new Thickness(0, 4, 0, 4);
            col.Children.Add(Ux.Group("pos-sent-line-" + line.LineId, row, line.Name));
        }
        return col;
    }

    // Kitchen workflow status pill: new / preparing / ready / served /
    // cancelled.
    private static UIElement StatusBadge(string? workflowStatus) =>
        TakingScreen.StatusOf(workflowStatus) switch
        {
            SentLineStatus.Preparing => Ux.Pill(PosAppStrings.PosTakingLineStatusPreparing, 0xFF7C3AED),
            SentLineStatus.Ready => Ux.Pill(PosAppStrings.PosTakingLineStatusReady, 0xFF2563EB),
            SentLineStatus.Served => Ux.Pill(PosAppStrings.PosTakingLineStatusServed, 0xFF6B7280),
            SentLineStatus.Cancelled => Ux.Pill(PosAppStrings.PosTakingLineStatusCancelled, 0xFFDC2626),
            _ => Ux.Pill(PosAppStrings.PosTakingLineStatusNew, 0xFF6B7280),
        };

    // The line the +/-/Delete keys apply to: the explicitly selected line,
    // else the newest one. Companions never take the selection.
    private TicketLine? SelectedLine() =>
        _ui.Lines.FirstOrDefault(l => l.LineId == _selectedLineId && !l.IsCompanion)
            ?? _ui.Lines.LastOrDefault(l => !l.IsCompanion);

    private bool StepSelected(int delta)
    {
        var line = SelectedLine();
        // Weight lines and an empty ticket leave the key unhandled.
        if (line is null || line.SoldByWeight) return false;
        // Pinning the line keeps further presses on it even when other lines are added later.
        _selectedLineId = line.LineId;
        Ctl.ChangeLineQty(line.LineId, delta);
        return true;
    }

    /// <summary>
    /// Delete takes the same undo path as the row's remove button.
    /// </summary>
    private bool RemoveSelected()
    {
        var line = SelectedLine();
        if (line is null) return false;
        RemoveWithUndo(line.LineId);
        return true;
    }

    // Remove a line; with restore enabled, arm the undo banner for the
    // undo window.
    private void RemoveWithUndo(string lineId)
    {
        // Without the restore option, the line is removed with no undo banner.
        if (O.RestoreLine)
        {
            // The index is taken before removal, so removing the third of four lines stores index
            // 2 for RestoreLine.
            int index = _ui.Lines.ToList().FindIndex(l => l.LineId == lineId);
            if (index >= 0)
            {
                _undo = (_ui.Lines[index], index);
                // Stop then Start restarts the window, so each removal gets the full time and
                // replaces the previous offer.
                _undoTimer.Stop();
                _undoTimer.Start();
            }
        }
        // A removed selected line no longer drives the keys.
        if (_selectedLineId == lineId) _selectedLineId = null;
        Ctl.RemoveLine(lineId);
    }

    private async Task DiscardAsync()
    {
        // Cancel leaves the ticket as it is.
        if (!await GarvoraDialogs.ShowAsync(this, new GarvoraDialog
        {
            Title = PosAppStrings.PosTakingDraftDeleteConfirmTitle,
            Content = new TextBlock { Text = PosAppStrings.PosTakingDraftDeleteConfirmText, TextWrapping = TextWrapping.Wrap },
            PrimaryText = PosAppStrings.PosTakingDraftDeleteAction, SecondaryText = PosAppStrings.PosCancel,
            IsDestructive = true, PrimaryTestId = Ux.Id("pos-draft-delete-confirm")
        })) return;
        // The sheet closes before the ticket is discarded.
        if (_ticketSheet is { } sheet) Shell.Close(sheet);
        Ctl.DiscardTicket();
    }

    private void OpenLineNote(string lineId)
    {
        // The line may be gone by the time the tap is handled; then nothing opens.
        var line = _ui.Lines.FirstOrDefault(l => l.LineId == lineId);
        if (line is null) return;
        LineNoteView view = null!;
        // Save sends the note to the controller and closes the sheet; cancel only closes it.
        view = new LineNoteView(line, onSave: note => { Ctl.SetLineNote(lineId, note); Shell.Close(view); },
            onCancel: () => Shell.Close(view));
        Shell.Open(view, "line-note", SheetPlacement.Center, width: 520);
    }
}
