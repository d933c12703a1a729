/*
 * Builds the order-taking screen's visual tree once in the constructor: a menu pane with search,
 * top bar, numpad and bottom bar, a bordered ticket pane, a header and a touch-keyboard inset.
 * Loaded subscribes to controller, session, shell and theme events and hooks key, text and scan
 * input, and Unloaded takes down the same set. Nearly every change ends in QueueRender, which
 * folds requests into one dispatcher Render that redraws head, top bar, menu and ticket in that
 * order from the controller's current TakingUi. ApplyWidth picks a layout from geometry and the
 * control's size, then either retunes the ticket where it sits or rebuilds the grid through
 * PlaceTicket. Turning the design view on swaps in a sample TakingUi and unhooks live input until
 * it is turned off.
 */
using System.Diagnostics;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using Garvora.Core.Support;
using DravaTra.App.Ui;
using DravaTra.App.Session;
using DravaTra.App.Strings;
using DravaTra.Catalog;
using DravaTra.Controller;
using DravaTra.Host;
using DravaTra.Money;
using DravaTra.Paper;
using DravaTra.Print;
using DravaTra.Scan;
using DravaTra.Taking;
using Garvora.Scan;
using Garvora.Sync;
using Garvora.UI.Controls;
using Garvora.UI.Theme;

namespace DravaTra.App.Screens;

/// <summary>The order-taking screen: menu plus ticket.</summary>
public sealed partial class OrderTakingView : UserControl
{
    private PosOrderController Ctl => _taking.Controller;
    private PosSession Session => _shell.Session;

    private TakingScreenOptions O => _taking.Options;
    private PosLayout Layout => Session.Prefs.Layout;
    private PosServiceMode ServiceMode => Session.Prefs.ServiceMode;
    private PosCategoryNavMode NavMode => Session.Prefs.CategoryNav;

    /// <param name="taking">The register's taking pillar — the host that owns this screen's
    /// lifetime and bindings. The screen reads its options and binds its scan sink through it.</param>
    public OrderTakingView(PosShell shell, PosTaking taking)
    {
        _shell = shell;
        _taking = taking;
        _search = Ux.Input(
            Ux.Id("pos-search"),
            PosAppStrings.PosSearch,
            "",
            false,
            false,
            120);
        _search.MinWidth = 240;
        // Typing only calls OnSearchInput; the query itself is applied by the search timer below.
        _search.TextChanged += (_, _) => OnSearchInput();
        // Each tick refreshes the controller's price date, but redraws only when the menu has
        // schedules, so menus without them are not redrawn on every tick.
        _scheduleTimer.Tick += (_, _) =>
        {
            Ctl.RefreshPriceDate();
            if (TakingScreen.HasMenuSchedules(_ui)) QueueRender();
        };
        // One-shot timer: it stops itself first and reads the box's text at fire time, so the
        // latest text is the one applied.
        _searchTimer.Tick += (_, _) =>
        {
            _searchTimer.Stop();
            ApplyQuery(_search.Text);
        };
        _orderNotes = new TextBox
        {
            AcceptsReturn = true,
            TextWrapping = TextWrapping.Wrap,
            MinHeight = 56,
            MaxHeight = 120,
            Padding = new Thickness(8, 6, 8, 6),
            MaxLength = 500,
            VerticalScrollBarVisibility = ScrollBarVisibility.Auto
        };
        _orderNotes.SetResourceReference(StyleProperty, "Pos.TextBox");
        _orderNotes.VerticalContentAlignment = VerticalAlignment.Top;
        AutomationProperties.SetAutomationId(_orderNotes, "pos-order-notes");
        AutomationProperties.SetName(_orderNotes, PosAppStrings.PosTakingOrderNotesLabel);
        // _syncingNotes is raised while code writes the box, so that write is not echoed back into
        // the controller; empty text is sent as null to clear the notes.
        _orderNotes.TextChanged += (_, _) =>
        {
            if (_syncingNotes) return;
            Ctl.SetOrderNotes(_orderNotes.Text.Length != 0 ? _orderNotes.Text : null);
        };
        // One-shot: when it fires, the pending undo is dropped and the ticket redrawn without it.
        _undoTimer.Tick += (_, _) =>
        {
            _undoTimer.Stop();
            _undo = null;
            RenderTicket();
        };
        // DockPanel docks children in add order and the last child fills the rest, so the bottom
        // bar, the top scroller and the numpad are placed first and _menu takes the remaining
        // space.
        DockPanel.SetDock(_bar, Dock.Bottom);
        _menuPane.Children.Add(_bar);
        var topScroll = new ScrollViewer
        {
            Content = _top,
            VerticalScrollBarVisibility = ScrollBarVisibility.Auto,
            HorizontalScrollBarVisibility = ScrollBarVisibility.Disabled,
            Focusable = false,
            IsTabStop = false,
            PanningMode = PanningMode.VerticalOnly,
        };
        DockPanel.SetDock(topScroll, Dock.Top);
        _menuPane.Children.Add(topScroll);
        DockPanel.SetDock(_menuNumpad, Dock.Bottom);
        _menuPane.Children.Add(_menuNumpad);
        _menuPane.Children.Add(_menu);
        // Only width changes reach OnMenuWidth; any size change of the pane or the bar
        // redistributes the leftover space.
        _menu.SizeChanged += (_, e) => { if (e.WidthChanged) OnMenuWidth(); };
        _menuPane.SizeChanged += (_, _) => RedistributeRest();
        _bar.SizeChanged += (_, _) => RedistributeRest();
        // Starts with a left edge; PlaceTicket resets the thickness for the chosen side or for the
        // under placement.
        _sideBorder = new Border { BorderThickness = new Thickness(1, 0, 0, 0), Child = _side };
        _sideBorder.SizeChanged += (_, _) => CheckRowsFit();
        AutomationProperties.SetAutomationId(_sideBorder, "pos-ticket-pane");
        _sideBorder.SetResourceReference(Border.BorderBrushProperty, "Pos.Border");
        _sideBorder.SetResourceReference(Border.BackgroundProperty, "Pos.BgPanel");
        _menuPane.SetResourceReference(Panel.BackgroundProperty, "Pos.BgPanel");
        _body.Children.Add(_menuPane);
        _body.Children.Add(_sideBorder);
        var frame = new DockPanel();
        DockPanel.SetDock(_head, Dock.Top);
        frame.Children.Add(_head);
        var headLine = Ux.Divider();
        _headLine = headLine;
        headLine.Margin = new Thickness(0);
        DockPanel.SetDock(headLine, Dock.Top);
        frame.Children.Add(headLine);
        // Zero-height strip docked at the bottom whose height TrackInset sets from the touch
        // keyboard's inset, pushing _body up; it never takes hits, so touches pass through it.
        var keyboardSpace = new Border { Height = 0, IsHitTestVisible = false };
        DockPanel.SetDock(keyboardSpace, Dock.Bottom);
        frame.Children.Add(keyboardSpace);
        TouchKeyboard.TrackInset(frame, v => keyboardSpace.Height = v);
        frame.Children.Add(_body);
        frame.SetResourceReference(BackgroundProperty, "Pos.BgApp");
        Content = frame;
        VoidAskView.Attach(shell, taking);
        AgeCheckView.Attach(shell, taking);
        SerialCaptureView.Attach(shell, taking);
        WeighView.Attach(shell, taking);
        MoveLinesView.Attach(shell, taking.MoveLines);
        BillMergeAskView.Attach(shell, taking);
        // Uses the adjust location's id, or an empty string when there is none.
        AdjustOrderSource = async (id, ct) => await Ctl.PaymentAdjustOrderAsync(AdjustLocation?.Id ?? "", id, ct);
        // The view itself takes focus in Loaded, and its focus rectangle is hidden.
        Focusable = true;
        FocusVisualStyle = null;
        // Order matters: head and bar extras are refitted first, then the narrow-height check,
        // then the layout and row fit, and OnPadWidth runs only when the width changed.
        SizeChanged += (_, e) =>
        {
            if (HeadMergedNow != _shell.HeadMerged) RenderHead();
            FitBarExtras();
            // Crossing the narrow-height line changes the menu's top bar; the width
            // trigger would miss it until the next Render.
            if (e.HeightChanged && !_wide && _ui.View.Screen.Pad != null)
            {
                var fromH = e.PreviousSize.Height;
                // The previous height counts as narrow only if it was above zero. For 500 to 470
                // the sides are false and true, so a render is queued; for 470 to 460 both are
                // true and nothing is queued.
                if ((fromH > 0 && fromH < 480) != e.NewSize.Height < 480)
                    QueueRender();
            }
            ApplyWidth();
            CheckRowsFit();
            if (!e.WidthChanged) return;
            OnPadWidth();
        };
        // Snapshots of the shift and orders inputs are taken before their handlers are subscribed,
        // so the first change has a baseline to compare against.
        Loaded += (_, _) =>
        {
            if (Session.RefreshScreenSize()) Ctl.ReapplyViewSettings(null);
            _scheduleTimer.Start();
            Ctl.Taking.Changed += OnTaking;
            Session.Network.Online.Changed += OnOnline;
            Session.SyncStatus.Changed += OnSync;
            Session.Lan.Source.Changed += OnFeedSource;
            _shell.ViewSettingsChanged += OnViewSettings;
            _shiftCommandInputs = PosRenderInputs.ShiftCommands(_shell.Models.Shift.State.Value);
            _shell.Models.Shift.State.Changed += OnShiftInputs;
            Session.Operator.Changed += OnCommandInputs;
            Session.Operator.Changed += OnForeignInputs;
            _ordersInputs = OrdersInputs.Of(Session.Monitor.Orders);
            Session.Monitor.OrdersChanged += OnOrdersInputs;
            _shell.Models.TipAfter.State.Changed += OnCommandInputs;
            GarvoraTheme.Changed += OnUiTheme;
            // Design view gets no live key, text or scan input.
            if (!DesignActive)
            {
                _shell.PreviewKeyDown += OnKey;
                // handledEventsToo is true, so text already handled by a child still reaches
                // OnTyped.
                _shell.AddHandler(PreviewTextInputEvent, (TextCompositionEventHandler)OnTyped, true);
                _taking.AttachScans(OnScanResult, KeypadMacro);
            }
            Ctl.ComboAddRequested += OnComboAddRequested;
            AttachNumpad();
            ApplyWidth();
            Render();
            // Focus is left alone while a sheet is open, so the sheet keeps it.
            if (!_shell.HasSheets) Focus();
        };
        // Mirrors Loaded; without it the session, shell and controller would keep calling into a
        // view that is gone.
        Unloaded += (_, _) =>
        {
            // A header merged into the shell is handed back before the view leaves.
            if (_shell.HeadMerged) _shell.MergeHead(null);
            _scheduleTimer.Stop();
            Ctl.Taking.Changed -= OnTaking;
            Session.Network.Online.Changed -= OnOnline;
            Session.SyncStatus.Changed -= OnSync;
            Session.Lan.Source.Changed -= OnFeedSource;
            _shell.ViewSettingsChanged -= OnViewSettings;
            _shell.Models.Shift.State.Changed -= OnShiftInputs;
            Session.Operator.Changed -= OnCommandInputs;
            Session.Operator.Changed -= OnForeignInputs;
            Session.Monitor.OrdersChanged -= OnOrdersInputs;
            _shell.Models.TipAfter.State.Changed -= OnCommandInputs;
            Ctl.ComboAddRequested -= OnComboAddRequested;
            DetachNumpad();
            GarvoraTheme.Changed -= OnUiTheme;
            _shell.PreviewKeyDown -= OnKey;
            _shell.RemoveHandler(PreviewTextInputEvent, (TextCompositionEventHandler)OnTyped);
            _taking.DetachScans();
        };
    }

    private void OnTaking(TakingUi ui)
    {
        // The armed quantity is applied at once, while the redraw waits for the next dispatcher
        // pass.
        ApplyArmedQty(ui);
        QueueRender();
    }
    private void OnOnline(bool _) => QueueRender();
    private void OnSync(SyncStatus _) => QueueRender();
    private void OnFeedSource(LanFeedSource _) => QueueRender();
    private void OnViewSettings()
    {
        // Drops the cached menu key and ticket rows so the next render builds both under the new
        // settings.
        _menuKey = null;
        ForgetTicketRows();
        QueueRender();
    }

    /// <summary>One render per UI beat.</summary>
    private void QueueRender()
    {
        // The flag stays up until the queued pass runs, so three events in one beat give one
        // Render; it is cleared before Render so changes raised during the render queue another
        // pass.
        if (_renderQueued) return;
        _renderQueued = true;
        Dispatcher.BeginInvoke(DispatcherPriority.Render, () =>
        {
            _renderQueued = false;
            Render();
        });
    }

    private void Render()
    {
        var watch = Stopwatch.StartNew();
        // The menu key is captured first so the slow-render log can tell, by reference, whether
        // RenderMenu kept or rebuilt the menu.
        var key = _menuKey;
        SyncChoice();
        // SyncChoice runs before _ui is read; in design view the sample function maps the live
        // value into what is shown.
        _ui = _designView is { } design ? design(Ctl.Taking.Value) : Ctl.Taking.Value;
        // Layout is settled before any part renders, since it decides where the ticket lives.
        ApplyWidth();
        ApplyScreenStyle();
        RenderHead();
        RenderTop();
        RenderMenu();
        RenderTicket();
        SyncItemOptions();
        // Only renders at or over SlowRenderMs are logged, with tile and ticket-row counts.
        if (watch.ElapsedMilliseconds >= SlowRenderMs)
            _shell.Window.Log.Info("pos.render",
                $"ms={watch.ElapsedMilliseconds} menu={(ReferenceEquals(key, _menuKey) ? "kept" : "rebuilt")} tiles={_qtySinks.Count} rows={TicketRowsLast}");
    }

    /// <summary>The design view is on.</summary>
    internal bool DesignActive => _designView != null;

    /// <summary>
    /// Input hooks change only when the active state flips while loaded; a null sample turns the
    /// view off.
    /// </summary>
    internal void SetDesignView(Func<TakingUi, TakingUi>? sample)
    {
        var wasActive = _designView != null;
        _designView = sample;
        if (wasActive != (sample != null) && IsLoaded)
        {
            if (sample != null)
            {
                // Entering design view closes the ticket sheet and unhooks keys, text and scans.
                CloseTicketSheet();
                _shell.PreviewKeyDown -= OnKey;
                _shell.RemoveHandler(PreviewTextInputEvent, (TextCompositionEventHandler)OnTyped);
                _taking.DetachScans();
            }
            else
            {
                // Each handler is removed before it is added again so a repeated add cannot leave
                // two subscriptions.
                _shell.PreviewKeyDown -= OnKey;
                _shell.PreviewKeyDown += OnKey;
                _shell.RemoveHandler(PreviewTextInputEvent, (TextCompositionEventHandler)OnTyped);
                _shell.AddHandler(PreviewTextInputEvent, (TextCompositionEventHandler)OnTyped, true);
                _taking.AttachScans(OnScanResult, KeypadMacro);
            }
        }
        // Rows and a render are redone on every call, even when the state did not flip.
        ForgetTicketRows();
        QueueRender();
    }

    internal void RefreshDesign() => QueueRender();

    internal void SaveBillForDesign(Action then) => SaveBillThenAsync(then);

    private void ApplyWidth()
    {
        var view = WithDesignGeometry(Ctl.Taking.Value.View);
        var look = view.TileLook;
        var geom = Session.Prefs.TakingGeometry(view.Geometry);
        var scale = PosTakingLayouts.TokenScale(geom.UiScale);
        var lay = TakingLayoutFor(geom, ActualWidth, ActualHeight);
        // An equal layout means nothing to do; this check keeps size events cheap.
        if (lay == _lay) return;
        // Same placement and side means the ticket's host stays; only width, status and, on a
        // geometry key change, the rows are redone.
        var sameHost = _lay != null && _lay.Placement == lay.Placement
            && _lay.TicketSide == lay.TicketSide;
        _lay = lay;
        if (sameHost)
        {
            // The ticket keeps its host: re-set its width and status, no teardown
            // of the live ticket.
            if (_ticketColumn != null) _ticketColumn.Width = new GridLength(lay.TicketWidth);
            TicketStatus(lay);
            if (GeomKeyChanged(lay)) RenderTicket();
            return;
        }
        // A new host: the grid is rebuilt, the side pane shown only when the ticket is inline, and
        // an open ticket sheet closed because the ticket is now on screen.
        PlaceTicket(lay);
        _wide = lay.TicketInline;
        _sideBorder.Visibility = _wide ? Visibility.Visible : Visibility.Collapsed;
        if (_wide && _ticketSheet is { } sheetOpen) _shell.Close(sheetOpen);
        // Clearing _scrFit makes the next fit check run afresh for the new layout.
        _scrFit = null;
        RenderTicket();
    }

    /// <summary>The ticket is shown inline and not under the menu.</summary>
    private bool TicketBeside => _wide && _lay is not { Placement: PosTicketPlacement.Under };

    /// <summary>Lays out the menu and the ticket for the placement: side by side, or the
    /// ticket under the menu.</summary>
    private void PlaceTicket(PosTakingLayout lay)
    {
        // Definitions and cell positions are reset first; any placement other than Beside or Under
        // leaves no definitions, so both panes share the single cell.
        _body.ColumnDefinitions.Clear();
        _body.RowDefinitions.Clear();
        _ticketColumn = null;
        Grid.SetRow(_menuPane, 0);
        Grid.SetRow(_sideBorder, 0);
        Grid.SetColumn(_menuPane, 0);
        Grid.SetColumn(_sideBorder, 0);
        switch (lay.Placement)
        {
            case PosTicketPlacement.Beside:
                // Ticket column has the layout's fixed width and the menu takes the star rest; on
                // the left side the ticket is column 0 and its border moves to its right edge.
                var colW = new ColumnDefinition { Width = new GridLength(lay.TicketWidth) };
                var menuW = new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) };
                _ticketColumn = colW;
                var ticketFirst = lay.TicketSide == PosTicketSide.Left;
                _body.ColumnDefinitions.Add(ticketFirst ? colW : menuW);
                _body.ColumnDefinitions.Add(ticketFirst ? menuW : colW);
                Grid.SetColumn(_menuPane, ticketFirst ? 1 : 0);
                Grid.SetColumn(_sideBorder, ticketFirst ? 0 : 1);
                _sideBorder.BorderThickness = ticketFirst
                    ? new Thickness(0, 0, 1, 0)
                    : new Thickness(1, 0, 0, 0);
                break;
            case PosTicketPlacement.Under:
                // Rows split by share: with 0.4 the menu gets 0.6* and the ticket 0.4*, the ticket
                // in row 1 with a top border.
                _body.RowDefinitions.Add(new RowDefinition
                { Height = new GridLength(1 - lay.TicketHeightShare, GridUnitType.Star) });
                _body.RowDefinitions.Add(new RowDefinition
                { Height = new GridLength(lay.TicketHeightShare, GridUnitType.Star) });
                Grid.SetRow(_sideBorder, 1);
                _sideBorder.BorderThickness = new Thickness(0, 1, 0, 0);
                break;
        }
        TicketStatus(lay);
    }

    /// <summary>The states a UI test reads off the ticket pane: placement, side, width and
    /// whether a fallback was taken.</summary>
    private void TicketStatus(PosTakingLayout lay)
    {
        // Gives a string such as "placement=beside side=… width=320 fallback=no" plus GeomStatus;
        // invariant culture keeps 320.5 from being written as 320,5.
        AutomationProperties.SetItemStatus(_sideBorder,
            $"placement={lay.Placement.ToString().ToLowerInvariant()} "
            + $"side={PosLookCodes.Code(lay.TicketSide)} "
            + $"width={lay.TicketWidth.ToString(System.Globalization.CultureInfo.InvariantCulture)} "
            + $"fallback={(lay.Fallback ? "yes" : "no")}"
            + GeomStatus(lay));
    }
}
