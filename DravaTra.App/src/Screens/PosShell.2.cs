/*
 * Hosts the point-of-sale screen, which has a header, a swappable taking area, a transient flash
 * message and a stack of modal sheets drawn over everything. The constructor builds the visual
 * tree and wires each feature view to its model. It subscribes to session events only while the
 * control is loaded. Session changes are marshalled to the dispatcher and funnel into RenderHead,
 * which recomputes the header from current session state. Sheets are pushed with Open and popped
 * with Close, and the list and the layer grid are kept in the same bottom-to-top order. Keyboard
 * back and Enter are routed to the topmost sheet.
 */
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using Garvora.Core.Models;
using Garvora.Core.Support;
using DravaTra.App.Session;
using DravaTra.App.Strings;
using DravaTra.App.Ui;
using DravaTra.Money;
using DravaTra.Scan;
using Garvora.Scan;
using Garvora.Scan.Hid;
using Garvora.Scan.Windows.Hid;

namespace DravaTra.App.Screens;

/// <summary>
/// The single-window shell (ADR 0010): a TopBar, the taking area, and one
/// full-window focus layer for every PinPad-era surface.
/// </summary>
public sealed class PosShell : UserControl
{
    /// <summary>
    /// Overlay grid holding one backdrop per open sheet; it is added to the root last, so sheets
    /// cover the taking area, the tip bar and the flash.
    /// </summary>
    private readonly Grid _layer = new();
    /// <summary>
    /// Stack of open sheets, bottom first; the last entry is the topmost sheet and receives back
    /// and Enter keys. Its order mirrors _layer.Children.
    /// </summary>
    private readonly List<(Grid Backdrop, UIElement Sheet)> _sheets = [];
    private readonly ContentControl _takingHost = new();
    private readonly TextBlock _place = Ux.Caption("");
    private readonly TextBlock _operatorChip = Ux.Caption("");
    private readonly UIElement _offlineBadge;
    private readonly Button _weakWifiBadge;

    /// <summary>Weak‑Wi‑Fi hint below the header.</summary>
    private readonly ContentControl _weakWifiHint = new()
    {
        Margin = new Thickness(12, 8, 12, 0),
        Visibility = Visibility.Collapsed,
    };
    /// <summary>
    /// Bottom-centred host for the flash pill, lifted 72 units so it sits above the sync bar docked
    /// at the bottom.
    /// </summary>
    private readonly ContentControl _flashHost = new()
    {
        HorizontalAlignment = System.Windows.HorizontalAlignment.Center,
        VerticalAlignment = VerticalAlignment.Bottom,
        Margin = new Thickness(16, 0, 16, 72),
    };
    /// <summary>
    /// One-shot auto-hide for the flash: the Tick handler stops the timer before clearing, so each
    /// message gets a single five-second run.
    /// </summary>
    private readonly System.Windows.Threading.DispatcherTimer _flashTimer = new()
    {
        Interval = TimeSpan.FromSeconds(5),
    };

    public PosShell(PosWindow window, PosSession session)
    {
        Window = window;
        Session = session;
        Models = new PosModels(session);
        Scans = new ScanHub(0, session.DeviceId);
        // Hands this control to the scan hub for HID input, so it must run after Scans is assigned
        // and before any view uses Scans.
        Scans.AttachHid(this);

        var menu = Ux.IconButton(
            "\uE700",
            PosAppStrings.WinMenu,
            onClick: OpenDeviceMenu);
        // The offline pill uses the same colour value as the weak Wi-Fi pill; RenderHead alone
        // decides which of the two is visible.
        _offlineBadge = Ux.Pill(
            PosAppStrings.PosOfflineBadge,
            0xFFD97706u,
            null);
        _weakWifiBadge = WeakWifiBadge();
        var brand = Ux.Title("DravaTra");
        brand.Margin = new Thickness(8, 0, 12, 0);
        var left = Ux.Row(menu, brand, _place);
        _place.VerticalAlignment = VerticalAlignment.Center;
        brand.VerticalAlignment = VerticalAlignment.Center;
        // Right-hand header order is weak Wi-Fi badge, offline badge, then the operator name.
        var right = Ux.Row(_weakWifiBadge, _offlineBadge, _operatorChip);
        _operatorChip.Margin = new Thickness(12, 0, 4, 0);
        _operatorChip.VerticalAlignment = VerticalAlignment.Center;

        var timeBar = Ux.Split(left, right);
        timeBar.Margin = new Thickness(8, 6, 12, 6);
        var sync = new SyncAttentionBar(this);

        // DockPanel gives the last child, the taking host, whatever space is left, so the header,
        // divider and hint must be added before it.
        var taking = new DockPanel();
        DockPanel.SetDock(timeBar, Dock.Top);
        taking.Children.Add(timeBar);
        var divider = Ux.Divider();
        divider.Margin = new Thickness(0);
        DockPanel.SetDock(divider, Dock.Top);
        taking.Children.Add(divider);
        DockPanel.SetDock(_weakWifiHint, Dock.Top);
        taking.Children.Add(_weakWifiHint);
        DockPanel.SetDock(sync, Dock.Bottom);
        taking.Children.Add(sync);
        taking.Children.Add(_takingHost);

        // Grid children overlap in insertion order, so z-order runs taking area, tip bar, flash,
        // then the sheet layer on top.
        var root = new Grid();
        root.Children.Add(taking);
        root.Children.Add(TipAfterView.Bar(this, Models.TipAfter));
        root.Children.Add(_flashHost);
        root.Children.Add(_layer);
        root.SetResourceReference(BackgroundProperty, "Garvora.Brand.Bg.Brush");
        Content = root;

        // Clears the session's flash value rather than the host directly; when that change reaches
        // OnFlash, a null text empties the host.
        _flashTimer.Tick += (_, _) =>
        {
            _flashTimer.Stop();
            Session.Flash.Value = null;
        };

        // Each Attach connects a feature view to its model on this shell; the Open methods for
        // tips, stations and shift change depend on these hookups.
        PinPadView.Attach(this, Models.Operator);
        StaffCredentialsView.Attach(this, Session.StaffCredentials);
        CardChargeView.Attach(this, Models.Card);
        StandaloneSaleViews.Attach(this, Models.Standalone);
        TipAfterView.Attach(this, Models.TipAfter);
        TipDeclareView.Attach(this, Models.TipDeclare);
        StationSetView.Attach(this, Models.StationSet);
        PosItemEditView.Attach(this, Models.ItemEdit);
        PosBarcodeBindView.Attach(this, Models.BarcodeBind);
        PosWriteoffView.Attach(this, Models.Writeoff);
        PosMenuPeriodView.Attach(this, Models.MenuPeriod);
        PosRemoteLockView.Attach(this, Models.Register);
        ShiftChangeView.Attach(this, Models.ShiftChange);

        // Checkout is assigned before the first taking object is built and installed through
        // SetTaking.
        Checkout = new PosCheckout(this);
        var taking0 = new PosTaking(this);
        SetTaking(taking0, new OrderTakingView(this, taking0));

        Models.Receipts.ExchangeStarted += () =>
        {
            // Marshalled onto the dispatcher so the receipts sheet is closed on the UI thread
            // whatever thread raises ExchangeStarted.
            Dispatcher.BeginInvoke(new Action(() =>
            {
                CloseAll<ReceiptsView>();
            }));
        };
        PreviewKeyDown += OnPreviewKeyDown;

        // Subscriptions are made on Loaded and removed on Unloaded in matching pairs. WPF can
        // raise Loaded more than once, and RenderHead and Models.Start then run again each time.
        Loaded += (_, _) =>
        {
            Session.Flash.Changed += OnFlash;
            Session.Operator.Changed += OnOperator;
            Session.Me.Changed += OnMe;
            Session.Network.Online.Changed += OnOnline;
            // Weak Wi-Fi changes share the online handler because both feed the same badge logic
            // in RenderHead.
            Session.WifiSignal.Weak.Changed += OnOnline;
            Session.LocationsChanged += OnLocations;
            RenderHead();
            Models.Start();
        };
        Unloaded += (_, _) =>
        {
            Session.Flash.Changed -= OnFlash;
            Session.Operator.Changed -= OnOperator;
            Session.Me.Changed -= OnMe;
            Session.Network.Online.Changed -= OnOnline;
            Session.WifiSignal.Weak.Changed -= OnOnline;
            Session.LocationsChanged -= OnLocations;
        };
    }

    public PosWindow Window { get; }

    public PosSession Session { get; }

    public PosModels Models { get; }

    public ScanHub Scans { get; }

    public IPosTaking? Taking { get; private set; }

    public IPosCheckout? Checkout { get; set; }

    public bool HasSheets => _sheets.Count > 0;

    /// <summary>Density/font settings changed; taking-line heights are stale
    /// until the lists re-render.</summary>
    public event Action? ViewSettingsChanged;

    public void NotifyViewSettingsChanged() => ViewSettingsChanged?.Invoke();

    /// <summary>
    /// Keeps the receipts model pointed at the same taking object the shell exposes, so both always
    /// refer to the current order screen.
    /// </summary>
    public void SetTaking(IPosTaking taking, UIElement screen)
    {
        Taking = taking;
        Models.Receipts.Taking = taking;
        _takingHost.Content = screen;
    }

    /// <summary>
    /// Session events may arrive off the UI thread; each handler only queues RenderHead on the
    /// dispatcher.
    /// </summary>
    private void OnOperator(OperatorUiState _) => Dispatcher.BeginInvoke(RenderHead);

    private void OnMe(StaffIdentity? _) => Dispatcher.BeginInvoke(RenderHead);

    private void OnOnline(bool _) => Dispatcher.BeginInvoke(RenderHead);

    private void OnLocations() => Dispatcher.BeginInvoke(RenderHead);

    /// <summary>
    /// Rebuilds the whole header from session state, so it is idempotent and safe to call after any
    /// change.
    /// </summary>
    private void RenderHead()
    {
        _place.Text = Session.CurrentLocation?.DisplayName ?? "";
        // The operator chip prefers the PIN-pad operator's label, falls back to the signed-in
        // staff name, and is empty when neither exists.
        _operatorChip.Text = Session.Operator.Value.Operator is { } op
            ? PosAppStrings.PosOperatorChipLabel(op.Name)
            : Session.Me.Value?.Name ?? "";
        _offlineBadge.Visibility = Session.Network.IsOnline()
            ? Visibility.Collapsed
            : Visibility.Visible;
        // The weak badge needs both online and weak, so offline shows only the offline pill. For
        // example, online with weak false collapses the badge and the hint.
        var weak = Session.Network.IsOnline() && Session.WifiSignal.Weak.Value;
        _weakWifiBadge.Visibility = weak
            ? Visibility.Visible
            : Visibility.Collapsed;
        // An open hint is discarded once the signal recovers or the device goes offline, so it
        // cannot linger after its cause is gone.
        if (!weak)
        {
            _weakWifiHint.Content = null;
        }
        // Hint visibility follows only whether content is set, which lets the badge and the OK
        // button toggle it by setting or clearing Content and calling RenderHead.
        _weakWifiHint.Visibility = _weakWifiHint.Content is null
            ? Visibility.Collapsed
            : Visibility.Visible;
    }

    /// <remarks>A warning pill with the Wi‑Fi glyph. Clicking toggles a hint
    /// <em>below the header</em> — not a sheet. Focusable and reachable
    /// without colour: AT gets a name, keyboard gets a Button.</remarks>
    private Button WeakWifiBadge()
    {
        var text = $"📶 {PosAppStrings.PosWeakWifiBadge}";
        // The template is a bare ContentPresenter, which drops the standard button chrome so only
        // the pill is drawn while Button focus and Click behaviour remain.
        var template = new ControlTemplate(typeof(Button))
        {
            VisualTree = new FrameworkElementFactory(typeof(ContentPresenter)),
        };
        var badge = new Button
        {
            Content = Ux.Pill(text, 0xFFD97706u, null),
            Template = template,
            Background = Brushes.Transparent,
            BorderThickness = new Thickness(0),
            Cursor = Cursors.Hand,
            Margin = new Thickness(0, 0, 8, 0),
            VerticalAlignment = VerticalAlignment.Center,
            Visibility = Visibility.Collapsed,
            ToolTip = PosAppStrings.PosWeakWifiHint,
        };
        AutomationProperties.SetAutomationId(badge, "pos-weak-wifi");
        AutomationProperties.SetName(badge, text);
        badge.Click += (_, _) =>
        {
            // Each click alternates between building a fresh hint and removing it. RenderHead then
            // updates the visibility, and it also clears the hint if the signal is no longer weak.
            _weakWifiHint.Content = _weakWifiHint.Content is null
                ? WeakWifiHint()
                : null;
            RenderHead();
        };

        return badge;
    }

    /// <remarks>Non‑blocking notice below the header: the level is weak, the
    /// sale continues. Acknowledging collapses the hint.</remarks>
    private UIElement WeakWifiHint()
    {
        // The acknowledge button reuses the back label and clears the hint the same way a second
        // badge click would.
        var ok = Ux.Button(
            PosAppStrings.PosBack,
            "pos-weak-wifi-ok",
            () =>
            {
                _weakWifiHint.Content = null;
                RenderHead();
            },
            secondary: true);
        ok.Margin = new Thickness(8, 0, 0, 0);

        return Ux.Split(
            Ux.Banner(
                PosAppStrings.PosWeakWifiHint,
                BannerTone.Warning,
                "pos-weak-wifi-hint"),
            ok);
    }

    private void OnFlash(string? text) => Dispatcher.BeginInvoke(() =>
    {
        // Stopping first means a new message restarts the full five seconds instead of inheriting
        // the previous message's remaining time.
        _flashTimer.Stop();
        // Null or empty text clears the flash without restarting the timer.
        if (string.IsNullOrEmpty(text))
        {
            _flashHost.Content = null;
            return;
        }

        var label = new TextBlock
        {
            Text = text,
            TextWrapping = TextWrapping.Wrap,
            Foreground = Brushes.White,
            MaxWidth = 560,
        };
        var pill = new Border
        {
            Child = label,
            CornerRadius = new CornerRadius(8),
            Padding = new Thickness(16, 12, 16, 12),
            Background = Ux.Rgb(0x1F2937, 0.94),
        };
        // The text is also passed to the group, alongside a fixed automation id.
        _flashHost.Content = Ux.Group("pos-offline-flash", pill, text);
        _flashTimer.Start();
    });

    /// <remarks>A sheet that is already open is not opened again; sheets
    /// stack. Esc and a scrim click close.</remarks>
    public void Open(
        UIElement sheet,
        string route,
        SheetPlacement placement = SheetPlacement.Right,
        double width = 520)
    {
        // Reopening the same instance is ignored, which protects the parallel stack and layer from
        // duplicate entries.
        if (IsOpen(sheet))
        {
            return;
        }

        var backdrop = new Grid();
        var scrim = new Border { Background = Ux.Rgb(0x000000, 0.35) };
        scrim.MouseLeftButtonDown += (_, e) =>
        {
            // The click is marked handled so it does not reach the taking area under the scrim,
            // even when the sheet refuses to close.
            e.Handled = true;
            // A sheet that cannot be dismissed does not close (ADR 0006).
            if (sheet is IPosSheet dismissable && !dismissable.CanDismiss)
            {
                return;
            }

            Close(sheet);
        };
        backdrop.Children.Add(scrim);

        // Absolute screen positions (ADR 0010): flush to a window edge, floating
        // for short content messages.
        HorizontalAlignment alignment;
        if (placement == SheetPlacement.Left)
        {
            alignment = System.Windows.HorizontalAlignment.Left;
        }
        else if (placement == SheetPlacement.Center)
        {
            alignment = System.Windows.HorizontalAlignment.Center;
        }
        else
        {
            alignment = System.Windows.HorizontalAlignment.Right;
        }
        // Width is clamped to the current control size. For example, at an ActualWidth of 1000 the
        // cap is 968, so 520 fits, while at 300 the cap floors at 320. Centred sheets also cap
        // their height at ActualHeight minus 48, with a floor of 360, while edge sheets stretch to
        // the full height.
        var panel = new Border
        {
            Child = sheet,
            HorizontalAlignment = alignment,
            VerticalAlignment = placement == SheetPlacement.Center
                ? System.Windows.VerticalAlignment.Center
                : System.Windows.VerticalAlignment.Stretch,
            Width = width,
            MaxWidth = Math.Max(320, ActualWidth - 32),
            MaxHeight = placement == SheetPlacement.Center
                ? Math.Max(360, ActualHeight - 48)
                : double.PositiveInfinity,
            CornerRadius = placement == SheetPlacement.Center
                ? new CornerRadius(12)
                : new CornerRadius(0),
            ClipToBounds = true,
            BorderThickness = new Thickness(1),
        };
        panel.SetResourceReference(Border.BackgroundProperty, "Garvora.Brand.Surface.Brush");
        panel.SetResourceReference(Border.BorderBrushProperty, "Garvora.Brand.Border.Brush");
        backdrop.Children.Add(panel);

        // The list and the layer grow together, so index i in _sheets matches the backdrop added
        // i-th to _layer.
        _sheets.Add((backdrop, sheet));
        _layer.Children.Add(backdrop);
        // Every open records the route both as a telemetry breadcrumb and as a log line.
        Window.Telemetry.AddBreadcrumb("navigation", route);
        Window.Log.Info("nav", route);

        // Focus is deferred to Input priority so the sheet has been added to the tree before focus
        // moves to its first focusable element.
        Dispatcher.BeginInvoke(
            System.Windows.Threading.DispatcherPriority.Input,
            () => sheet?.MoveFocus(new TraversalRequest(FocusNavigationDirection.First)));
    }

    /// <remarks>Closing a sheet closes anything stacked above it (ADR 0010
    /// §6); focus returns to the sheet below, or to the taking area.</remarks>
    public void Close(UIElement sheet)
    {
        // Sheets are matched by reference, so only the exact instance passed to Open is found; an
        // unknown sheet is a no-op.
        var index = _sheets.FindIndex(s => ReferenceEquals(s.Sheet, sheet));
        if (index < 0)
        {
            return;
        }

        // Pops from the top down to the target. For example, with a stack of A, B, C, calling
        // Close(B) removes C, then B, calls OnClosed on each IPosSheet, and leaves A.
        for (var i = _sheets.Count - 1; i >= index; i--)
        {
            var popped = _sheets[i];
            _sheets.RemoveAt(i);
            _layer.Children.Remove(popped.Backdrop);
            (popped.Sheet as IPosSheet)?.OnClosed();
        }

        if (_sheets.Count > 0)
        {
            Dispatcher.BeginInvoke(
                System.Windows.Threading.DispatcherPriority.Input,
                () =>
                {
                    // The count is checked again because more sheets may be closed before this
                    // queued callback runs.
                    if (_sheets.Count > 0)
                    {
                        _sheets[^1].Sheet.MoveFocus(
                            new TraversalRequest(FocusNavigationDirection.First));
                    }
                });
            return;
        }

        Dispatcher.BeginInvoke(
            System.Windows.Threading.DispatcherPriority.Input,
            () =>
            {
                // The taking area is focused only if no sheet was opened meanwhile and focus is
                // not already inside it, so a focused field keeps its caret.
                if (_sheets.Count == 0
                    && _takingHost.Content is UIElement taking
                    && !taking.IsKeyboardFocusWithin)
                {
                    taking.Focus();
                }
            });
    }

    public void CloseAll<T>() where T : UIElement
    {
        // Takes the lowest sheet of type T; because Close pops everything above it, any higher
        // sheets of type T close as well. Does nothing when none is open.
        var sheet = _sheets.FirstOrDefault(s => s.Sheet is T).Sheet;
        if (sheet is not null)
        {
            Close(sheet);
        }
    }

    public bool IsOpen(UIElement sheet) => _sheets.Any(s => ReferenceEquals(s.Sheet, sheet));

    private void OnPreviewKeyDown(object sender, KeyEventArgs e)
    {
        // With no sheets open, keys go to the taking area untouched.
        if (_sheets.Count == 0)
        {
            return;
        }

        var sheet = _sheets[^1].Sheet;
        // WPF reports Alt combinations as Key.System with the real key in SystemKey, so Alt+Left
        // is detected through SystemKey. Esc and the browser-back key are treated the same way.
        if (e.Key == Key.Escape
            || (e.Key == Key.System && e.SystemKey == Key.Left && Keyboard.Modifiers == ModifierKeys.Alt)
            || e.Key == Key.BrowserBack)
        {
            e.Handled = true;
            // A sheet first clears its own stage; a disabled close keeps a
            // payment total on screen behind it (ADR 0006).
            if (sheet is IPosSheet posSheet && (posSheet.OnBack() || !posSheet.CanDismiss))
            {
                return;
            }

            Close(sheet);
            return;
        }

        // Enter goes to the top sheet only without modifiers, and not from a multi-line text box
        // or a focused button, so newlines and button activation keep their normal behaviour.
        if (e.Key == Key.Return && Keyboard.Modifiers == ModifierKeys.None
            && sheet is IPosSheet mutable
            && Keyboard.FocusedElement is not TextBox { AcceptsReturn: true }
            and not System.Windows.Controls.Primitives.ButtonBase)
        {
            // The key is marked handled only when the sheet acts on it; otherwise Enter continues
            // to the focused element.
            if (mutable.OnEnter())
            {
                e.Handled = true;
            }
        }
    }

    public void OpenDeviceMenu() =>
        Open(new DeviceMenuView(this), "device-menu", SheetPlacement.Left, width: 400);

    /// <summary>
    /// Maps the flag to an entry point: true opens at the open-shift step, false at the main view.
    /// </summary>
    public void OpenCashShift(bool startOnOpenShift = false) =>
        OpenCashShift(startOnOpenShift ? CashShiftEntry.Open : CashShiftEntry.Main);

    public void OpenCashShift(CashShiftEntry entry)
    {
        // The refresh and the close preparation are started without awaiting, so the sheet opens
        // at once while its data loads.
        Models.Shift.RefreshAsync();
        if (entry == CashShiftEntry.Close)
        {
            Models.Shift.PrepareCloseAsync();
        }

        Open(new CashShiftView(this, Models.Shift, entry), "cash-shift", width: 520);
    }

    public void OpenXReport()
    {
        OpenCashShift(CashShiftEntry.Main);
        // The X report is requested after the cash-shift sheet is opened on its main entry.
        Models.Shift.XReportAsync();
    }

    public void OpenReceipts()
    {
        Models.Receipts.LoadAsync();
        Open(new ReceiptsView(this, Models.Receipts), "receipts", width: 600);
    }

    public void OpenOpenBills()
    {
        // Open bills need the concrete PosTaking; any other taking implementation silently opens
        // nothing.
        if (Taking is not PosTaking taking)
        {
            return;
        }

        Open(
            new OpenBillsView(this, taking),
            "open-bills",
            width: 560);
    }

    public void OpenOnlineOrders(bool handoffOnly = true)
    {
        Models.Receipts.LoadAsync();
        Open(
            new OnlineOrdersView(this, Models.Receipts, handoffOnly),
            "online-orders",
            width: 600);
    }

    public void OpenHall()
    {
        // The hall is loaded only when a current location has an id, but the panel opens either
        // way.
        if (Session.CurrentLocation?.Id is { } location)
        {
            Session.Hall.OpenAsync(location);
        }

        Open(new HallPanelView(this), "hall-panel", width: 720);
    }

    public void OpenReservations()
    {
        // The reservations tab is selected before the hall opens, so the panel opens on that tab.
        Session.Hall.SetTab(Hall.HallTab.Res);
        OpenHall();
    }

    public void OpenBridge()
    {
        // The variable is declared before it is assigned so the close callback can capture it; it
        // is set before the frame can be shown or clicked.
        UIElement? sheet = null;
        sheet = PosSheet.Frame(
            PosAppStrings.AppBridgeSection,
            new BridgeSettingsView(Session.Bridge),
            () => Close(sheet!),
            automationId: "pos-cmd-bridge-sheet",
            canDismiss: true,
            showClose: true);
        Open(sheet, "bridge", width: 520);
    }

    public void OpenSyncStatus() =>
        Open(new PosSyncStatusView(this), "sync-status", width: 520);

    /// <summary>
    /// These open indirectly: the model's OpenAsync runs, and the view attached to it in the
    /// constructor reacts on this shell.
    /// </summary>
    public void OpenTipDeclare() => Models.TipDeclare.OpenAsync();

    public void OpenStationSet() => Models.StationSet.OpenAsync();

    public void OpenShiftChange() => Models.ShiftChange.OpenAsync();

    public void OpenAutonomy() =>
        Open(new AutonomySetupView(this), "autonomy-setup", width: 560);

    /// <summary>
    /// The only centred, floating sheet opened here; the others dock to the right edge, or to the
    /// left for the device menu.
    /// </summary>
    public void OpenAutonomyPick() =>
        Open(new AutonomyPickView(this), "autonomy-pick", SheetPlacement.Center, width: 440);

    /// <summary>
    /// The callback is handed to the scan view, which reports each scanned string to it and
    /// receives feedback asynchronously.
    /// </summary>
    public void OpenScan(Func<string, Task<ScanFeedback>> onScan) =>
        Open(new ScanView(this, onScan), "scan", width: 560);
}
