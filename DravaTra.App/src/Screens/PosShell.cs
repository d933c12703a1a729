/*
 * Root point-of-sale control. It builds a header with the device menu button, title, location
 * text, weak-Wi-Fi and offline badges and operator chip, plus a safe-view banner, a sync attention
 * bar, the order-taking screen, a tip-after bar, a design layer, a flash toast and a stack of
 * sheets, with the remote-assistance bar above everything. Open and Close keep _sheets and _layer
 * in the same order, and UpdateKeyboardScope confines Tab navigation to the top overlay. Session
 * events are subscribed on Loaded and dropped on Unloaded, and each one posts RenderHead through
 * the dispatcher. A window-level preview key handler sends back, Enter and confirm keys to an open
 * dialog first, then to design mode, then to the top sheet.
 */
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using Garvora.Core.Models;
using Garvora.Core.Support;
using DravaTra.App;
using DravaTra.App.Design.Blocks;
using DravaTra.App.Design.Shell;
using DravaTra.App.Remote;
using DravaTra.App.Session;
using DravaTra.App.Ui;
using DravaTra.App.Strings;
using DravaTra.Catalog;
using DravaTra.Controller;
using DravaTra.Host;
using DravaTra.Money;
using Garvora.Scan;
using Garvora.Scan.Hid;
using Garvora.Scan.Windows.Hid;
using Media = System.Windows.Media;
using Timer = System.Windows.Threading.DispatcherTimer;

namespace DravaTra.App.Screens;

/// <summary>
///     <see cref="PosWindow" /> 里收银的根界面；<see cref="Open" /> 在它上面盖一张表。
/// </summary>
public sealed class PosShell : UserControl
{
    /// <summary>
    /// One overlay Grid per open sheet. Its children sit at the same indices as _sheets, so an
    /// insert or removal by index keeps the two lists matched.
    /// </summary>
    private readonly Grid _layer = new();
    /// <summary>
    /// Elements beneath the sheet layer that are taken out of keyboard navigation while any sheet
    /// is open.
    /// </summary>
    private readonly List<UIElement> _under = new();
    /// <summary>
    /// Open sheets ordered bottom to top. The last entry is the top sheet, which gets focus and
    /// keys, and Over is its overlay in _layer.
    /// </summary>
    private readonly List<(Grid Over, UIElement Content)> _sheets = new();
    /// <summary>
    /// Route name per sheet, keyed by reference so distinct sheet instances never share an entry.
    /// RemoteScreen reads the route of the top sheet.
    /// </summary>
    private readonly Dictionary<UIElement, string> _routes = new(ReferenceEqualityComparer.Instance);

    /// <summary>
    /// Stays collapsed until ShowRemoteIndicator receives a Hosting state.
    /// </summary>
    private readonly ContentControl _remoteBarHost = new()
    {
        HorizontalAlignment = HorizontalAlignment.Stretch,
        VerticalAlignment = VerticalAlignment.Top,
        Visibility = Visibility.Collapsed,
    };

    /// <summary>
    /// Created on the first Hosting state and reused for later updates, then dropped when the state
    /// leaves Hosting.
    /// </summary>
    private RemoteIndicatorBar? _remoteBar;
    private readonly ContentControl _takingHost = new();
    private readonly TextBlock _place = Ux.Caption("");
    private readonly TextBlock _operatorChip = Ux.Caption("");
    /// <summary>
    /// Filled by MergeHead. As the last child of the header dock panel, it takes all width left
    /// after the left-hand row.
    /// </summary>
    private readonly ContentControl _headSlot = new() { Focusable = false, VerticalAlignment = VerticalAlignment.Center };
    private TextBlock? _title;
    private FrameworkElement? _top;
    private readonly UIElement _offlineBadge;
    private readonly Button _weakWifiBadge;

    /// <summary>
    /// A null Content means hidden. The badge click toggles it, and RenderHead derives its
    /// visibility from whether Content is set.
    /// </summary>
    private readonly ContentControl _weakWifiHint = new()
    {
        Margin = new Thickness(12, 8, 12, 0),
        Visibility = Visibility.Collapsed,
    };

    /// <summary>
    /// Toast area centred near the bottom, lifted 72 units above the bottom edge.
    /// </summary>
    private readonly ContentControl _flashHost = new()
    {
        HorizontalAlignment = HorizontalAlignment.Center,
        VerticalAlignment = VerticalAlignment.Bottom,
        Margin = new Thickness(16, 0, 16, 72),
    };

    /// <summary>
    /// Clears the flash five seconds after OnFlash shows it. Each new message restarts the count.
    /// </summary>
    private readonly Timer _flashTimer = new() { Interval = TimeSpan.FromSeconds(5) };
    /// <summary>
    /// Drives the idle lock check every 15 seconds while the shell is loaded.
    /// </summary>
    private readonly Timer _idleTimer = new() { Interval = TimeSpan.FromMilliseconds(15000) };
    private PosIdleLockWatch? _idleLock;
    private SupportDiagHost? _diag;

    /// <summary>
    /// ShowDesignLayer sets this host's content and visibility together.
    /// </summary>
    private readonly ContentControl _designHost = new()
    {
        Visibility = Visibility.Collapsed,
        Focusable = false,
        IsTabStop = false,
    };

    /// <summary>
    /// Filled or emptied by RenderSafeBanner according to Session.SafeView.
    /// </summary>
    private readonly ContentControl _safeHost = new()
    {
        Visibility = Visibility.Collapsed,
        Focusable = false,
        IsTabStop = false,
    };

    public PosShell(PosWindow window, PosSession session)
    {
        Window = window;
        Session = session;
        Models = new PosModels(session);
        // The hub is tied to this device's id, and its HID receiver is attached to this control,
        // so scanner input is received through the shell.
        Scans = new ScanHub(0L, session.DeviceId);
        Hid = Scans.AttachHid(this);

        var device = Ux.IconButton("\uE700", PosAppStrings.WinMenu, "pos-device-menu", OpenDeviceMenu);
        _offlineBadge = Ux.Pill(PosAppStrings.PosOfflineBadge, BannerTone.Warning);
        _weakWifiBadge = WeakWifiBadge();
        _title = Ux.Title("DravaTra");
        _title.Margin = new Thickness(8, 0, 12, 0);
        var left = Ux.Row(device, _title, _place);
        _place.VerticalAlignment = VerticalAlignment.Center;
        _title.VerticalAlignment = VerticalAlignment.Center;
        var right = Ux.Row(_weakWifiBadge, _offlineBadge, _operatorChip);
        _operatorChip.Margin = new Thickness(12, 0, 4, 0);
        _operatorChip.VerticalAlignment = VerticalAlignment.Center;
        // LastChildFill lets _headSlot, added after the left-docked row, stretch across the
        // remaining header width.
        var split = new DockPanel { LastChildFill = true };
        DockPanel.SetDock(left, Dock.Left);
        split.Children.Add(left);
        split.Children.Add(_headSlot);
        _top = Ux.Split(split, right);
        _top.Margin = new Thickness(8, 6, 12, 6);
        var headRow = new Border { Child = _top };
        // Resource references rather than fixed brushes, so a theme change restyles the header
        // without rebuilding it.
        headRow.SetResourceReference(Border.BackgroundProperty, "Pos.BgPanel");
        headRow.SetResourceReference(Border.BorderBrushProperty, "Pos.Divider");
        headRow.SetResourceReference(Border.BorderThicknessProperty, "Pos.Divider.Thickness");
        var attention = new SyncAttentionBar(this);
        // The header row, weak-Wi-Fi hint and safe banner dock at the top, and the attention bar
        // docks at the bottom. _takingHost is added last, so it fills the middle.
        var head = new DockPanel();
        DockPanel.SetDock(headRow, Dock.Top);
        head.Children.Add(headRow);
        DockPanel.SetDock(_weakWifiHint, Dock.Top);
        head.Children.Add(_weakWifiHint);
        DockPanel.SetDock(_safeHost, Dock.Top);
        head.Children.Add(_safeHost);
        DockPanel.SetDock(attention, Dock.Bottom);
        head.Children.Add(attention);
        head.Children.Add(_takingHost);

        // Later Grid children draw above earlier ones. The order here (content, tip bar, design
        // layer, flash, sheets, identify host, remote bar) is the z-order.
        var root = new Grid();
        root.Children.Add(head);
        var tipAfterBar = TipAfterView.Bar(this, Models.TipAfter);
        root.Children.Add(tipAfterBar);

        // The flash host is not in this list, so it keeps its tab behaviour when sheets open. The
        // content, the tip bar and the design layer lose theirs.
        _under.Add(head);
        _under.Add(tipAfterBar);
        root.Children.Add(_designHost);
        _under.Add(_designHost);
        root.Children.Add(_flashHost);
        root.Children.Add(_layer);
        DravaTra.App.Views.Identify.PosIdentifyHost.Attach(this, root);
        // 远程协助条压在最顶层，不被表遮住。
        root.Children.Add(_remoteBarHost);
        root.SetResourceReference(BackgroundProperty, "Pos.BgApp");
        Content = root;

        Design = PosDesignMode.For(this);
        // Later changes are posted to the dispatcher queue, and the direct call renders the state
        // as it stands now.
        Session.SafeViewChanged += _ =>
            Dispatcher.BeginInvoke(new Action(RenderSafeBanner));
        RenderSafeBanner();
        // One-shot: the tick stops the timer, then clears the session's flash text.
        _flashTimer.Tick += (_, _) =>
        {
            _flashTimer.Stop();
            Session.Flash.Value = null;
        };
        // Each feature view attaches to this shell with its model. All of them are attached before
        // Checkout and the order-taking screen are created.
        PinPadView.Attach(this, Models.Operator);
        Models.Operator.RestoreLock();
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
        Models.Register.ScreenDiagSeen += d =>
            Dispatcher.BeginInvoke(new Action(() => Session.SetScreenManualDiag(d)));
        ShiftChangeView.Attach(this, Models.ShiftChange);
        BridgeInstallPromptView.Attach(this);

        PosLocationPicker.Attach(this, _place);

        // Checkout must exist before the idle lock is built, because the lock's busy check reads
        // it.
        Checkout = new PosCheckout(this);

        // Busy check. With && binding tighter than ||, it is true when Checkout is a PosCheckout
        // whose state has Paying set or Progress at Sending, or whenever the card flow is busy.
        // The card-flow condition holds even if Checkout is some other type.
        _idleLock = new PosIdleLockWatch(Session.Prefs, Models.Operator, () =>
            Checkout is PosCheckout { Host.State.Value: { } state } &&
            (state.Paying is not null || state.Progress is Garvora.Orders.Pay.PaymentProgress.Sending) ||
            Models.Card.Flow.Busy);
        _idleTimer.Tick += (_, _) => _idleLock?.Tick();

        // Default order-taking pair. SetTaking can replace it later.
        var taking = new PosTaking(this);
        SetTaking(taking, new OrderTakingView(this, taking));
        // Closes the lowest ReceiptsView sheet, and with it every sheet above that one.
        Models.Receipts.ExchangeStarted += () =>
            Dispatcher.BeginInvoke(new Action(() => CloseAll<ReceiptsView>()));
        // Each window handler is removed before it is added, so a repeated Loaded never subscribes
        // twice. PreviewKeyDown carries both the key router and the idle-activity handler.
        Loaded += (_, _) =>
        {
            Window.PreviewKeyDown -= OnPreviewKeyDown;
            Window.PreviewKeyDown += OnPreviewKeyDown;
            Window.PreviewMouseDown -= OnIdleActivity;
            Window.PreviewMouseDown += OnIdleActivity;
            Window.PreviewTouchDown -= OnIdleActivity;
            Window.PreviewTouchDown += OnIdleActivity;
            Window.PreviewMouseWheel -= OnIdleActivity;
            Window.PreviewMouseWheel += OnIdleActivity;
            Window.PreviewKeyDown -= OnIdleActivity;
            Window.PreviewKeyDown += OnIdleActivity;
            // Counts loading as activity, so the idle countdown starts from this moment.
            _idleLock?.NoteActivity();
            _idleTimer.Start();
            Session.Flash.Changed += OnFlash;
            Session.Operator.Changed += OnOperator;
            Session.Me.Changed += OnMe;
            Session.Network.Online.Changed += OnOnline;
            Session.WifiSignal.Weak.Changed += OnOnline;
            Session.LocationsChanged += OnLocations;
            Session.Controller.Taking.Changed += OnTakingTheme;
            // Changed reports only later values, so the current taking state is applied here once.
            OnTakingTheme(Session.Controller.Taking.Value);
            RenderHead();
            Models.Start();
            // Created only if absent. Unloaded disposes it and sets it to null, so the next Loaded
            // builds a fresh one.
            _diag ??= new SupportDiagHost(this);
            DravaTra.App.Remote.PosRemoteSupport.Attach(this);
        };
        // Mirrors Loaded: each subscription and timer started there is undone here, and the models
        // are stopped.
        Unloaded += (_, _) =>
        {
            _diag?.Dispose();
            _diag = null;
            Window.PreviewKeyDown -= OnPreviewKeyDown;
            Window.PreviewMouseDown -= OnIdleActivity;
            Window.PreviewTouchDown -= OnIdleActivity;
            Window.PreviewMouseWheel -= OnIdleActivity;
            Window.PreviewKeyDown -= OnIdleActivity;
            _idleTimer.Stop();
            Session.Flash.Changed -= OnFlash;
            Session.Operator.Changed -= OnOperator;
            Session.Me.Changed -= OnMe;
            Session.Network.Online.Changed -= OnOnline;
            Session.WifiSignal.Weak.Changed -= OnOnline;
            Session.LocationsChanged -= OnLocations;
            Session.Controller.Taking.Changed -= OnTakingTheme;
            Models.Stop();
        };
    }

    /// <summary>
    /// Detaches remote support and disposes the models. It then closes only the autonomy pick and
    /// setup sheets, calling OnClosed on each, and leaves other sheets in place.
    /// </summary>
    public void Release()
    {
        DravaTra.App.Remote.PosRemoteSupport.Detach(this);
        Models.Dispose();
        // ToList snapshots the matches, so _sheets can be changed inside the loop.
        foreach (var entry in _sheets
                     .Where(s => s.Content is AutonomyPickView or AutonomySetupView)
                     .ToList())
        {
            _sheets.Remove(entry);
            _layer.Children.Remove(entry.Over);
            (entry.Content as IPosSheet)?.OnClosed();
        }
    }

    public PosWindow Window { get; }
    public PosSession Session { get; }
    public PosModels Models { get; }

    /// <summary>The shell sits behind an explanation the cashier must read first; actions that save wait until it closes.</summary>
    public bool IsBackground { get; set; }

    /// <summary>扫描中心。</summary>
    public ScanHub Scans { get; }

    /// <summary>
    /// Attached to this control in the constructor through Scans.AttachHid.
    /// </summary>
    public WpfHidScanReceiver Hid { get; }

    /// <summary>
    /// Changed only through SetTaking.
    /// </summary>
    public IPosTaking? Taking { get; private set; }

    public IPosCheckout? Checkout { get; set; }

    public bool HasSheets => _sheets.Count > 0;

    /// 设计模式壳。
    public PosDesignMode Design { get; }

    /// 点单界面。
    public OrderTakingView? TakingView
    {
        // Null when the taking screen is not an OrderTakingView.
        get => _takingHost.Content as OrderTakingView;
    }

    /// <summary>
    /// A null layer collapses the host. The focus hand-back is posted at Input priority rather than
    /// run inline.
    /// </summary>
    public void ShowDesignLayer(UIElement? layer)
    {
        _designHost.Content = layer;
        _designHost.Visibility = layer is null ? Visibility.Collapsed : Visibility.Visible;
        // 关掉设计层且没有表时，把焦点还给点单界面。
        if (layer is null && _sheets.Count == 0 && _takingHost.Content is UIElement screen)
        {
            Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Input,
                () => screen.Focus());
        }
    }

    /// <summary>
    /// Rebuilds the whole banner on each call. One button opens design mode from the banner, and
    /// the other turns safe view off with the reason "banner".
    /// </summary>
    private void RenderSafeBanner()
    {
        if (!Session.SafeView)
        {
            _safeHost.Content = null;
            _safeHost.Visibility = Visibility.Collapsed;
            return;
        }
        var safe = Ux.Button(PosAppStrings.DesignModeSafeConfigure,
            Ux.Id("pos-dm-safe-configure"),
            () => Design.OpenEntry(PosDesignVia.SafeBanner));
        var off = Ux.Button(PosAppStrings.DesignModeSafeOff, Ux.Id("pos-dm-safe-off"),
            () => Design.SetSafeView(false, "banner"), ButtonKind.Primary);
        safe.Margin = new Thickness(8, 0, 0, 0);
        off.Margin = new Thickness(8, 0, 0, 0);
        var text = Ux.Text(PosAppStrings.DesignModeSafeBanner, "Pos.Text.Body", null, false, true);
        text.VerticalAlignment = VerticalAlignment.Center;
        text.TextWrapping = TextWrapping.Wrap;
        var bar = new DockPanel { Margin = new Thickness(12, 6, 12, 6) };
        var btns = Ux.Row(safe, off);
        DockPanel.SetDock(btns, Dock.Right);
        bar.Children.Add(btns);
        bar.Children.Add(text);
        var frame = new Border();
        frame.SetResourceReference(Border.BackgroundProperty, "Pos.WarningSoft");
        frame.Child = bar;
        _safeHost.Content = Ux.Group("pos-dm-safe-banner", frame, PosAppStrings.DesignModeSafeBanner);
        _safeHost.Visibility = Visibility.Visible;
    }

    /// <summary>
    /// Raised only through NotifyViewSettingsChanged. The shell itself adds no subscriber.
    /// </summary>
    public event Action? ViewSettingsChanged;
    public void NotifyViewSettingsChanged() => ViewSettingsChanged?.Invoke();

    /// <summary>
    /// The receipts model receives the same taking instance, so the model and the shell refer to
    /// one order-taking object.
    /// </summary>
    public void SetTaking(IPosTaking taking, UIElement screen)
    {
        Taking = taking;
        Models.Receipts.Taking = taking;
        _takingHost.Content = screen;
    }

    /// <summary>
    /// Example: for a non-null head, the title collapses, the header's vertical margin drops from 6
    /// to 2, HeadMerged becomes true and RenderHead hides the offline badge. For null, all of this
    /// reverses.
    /// </summary>
    public void MergeHead(UIElement? head)
    {
        _headSlot.Content = head;
        var merged = head is not null;
        if (_title is not null)
        {
            _title.Visibility = merged ? Visibility.Collapsed : Visibility.Visible;
        }

        if (_top is not null)
        {
            _top.Margin = merged
                ? new Thickness(8, 2, 12, 2)
                : new Thickness(8, 6, 12, 6);
        }

        HeadMerged = merged;
        RenderHead();
    }

    /// 头是否已合并；合并时离线标记不显示。
    public bool HeadMerged { get; private set; }

    /// <summary>
    /// These four handlers ignore their argument and post a full header redraw to the dispatcher.
    /// </summary>
    private void OnOperator(OperatorUiState _) =>
        Dispatcher.BeginInvoke(new Action(RenderHead));

    private void OnMe(StaffIdentity? _) =>
        Dispatcher.BeginInvoke(new Action(RenderHead));

    private void OnOnline(bool _) =>
        Dispatcher.BeginInvoke(new Action(RenderHead));

    private void OnLocations() =>
        Dispatcher.BeginInvoke(new Action(RenderHead));

    /// <summary>
    /// Recomputes the whole header from session state on each call, so any change event can simply
    /// call it.
    /// </summary>
    private void RenderHead()
    {
        _place.Text = PosLocationPicker.HeadText(Session);
        var op = Session.Operator.Value.Operator;
        // Shows the operator label when an operator is set. Otherwise it shows Me's name only when
        // IsPersonName is true, and an empty string in all other cases.
        _operatorChip.Text = op is not null
            ? PosAppStrings.PosOperatorChipLabel(op.Name)
            : Session.Me.Value?.IsPersonName == true ? Session.Me.Value.Name : "";
        _offlineBadge.Visibility = Session.Network.IsOnline() || HeadMerged
            ? Visibility.Collapsed
            : Visibility.Visible;
        // The weak-signal badge shows only while online. Example: offline with a weak signal hides
        // the badge and clears any open hint.
        var showWeak = Session.Network.IsOnline() && Session.WifiSignal.Weak.Value;
        _weakWifiBadge.Visibility = showWeak ? Visibility.Visible : Visibility.Collapsed;
        if (!showWeak)
        {
            _weakWifiHint.Content = null;
        }

        // Hint visibility follows its content, which both the badge click and the branch above
        // set.
        _weakWifiHint.Visibility = _weakWifiHint.Content is null ? Visibility.Collapsed : Visibility.Visible;
    }

    /// <summary>
    /// A button styled as a warning pill. Clicking it toggles the hint open or closed and redraws
    /// the header.
    /// </summary>
    private Button WeakWifiBadge()
    {
        var caption = "📶 " + PosAppStrings.PosWeakWifiBadge;
        var button = new Button
        {
            Content = Ux.Pill(caption, BannerTone.Warning),
            Padding = new Thickness(0),
            MinWidth = 0,
            Margin = new Thickness(0, 0, 8, 0),
            Visibility = Visibility.Collapsed,
            VerticalAlignment = VerticalAlignment.Center,
            ToolTip = PosAppStrings.PosWeakWifiHint
        };
        button.SetResourceReference(StyleProperty, "Pos.Button.Quiet");
        button.SetResourceReference(Garvora.UI.Theme.PosVisual.CornerRadiusProperty, "Pos.Radius.Badge");
        button.SetResourceReference(FrameworkElement.MinHeightProperty, "Pos.Size.Chip");
        AutomationProperties.SetAutomationId(button, "pos-weak-wifi");
        AutomationProperties.SetName(button, caption);
        button.Click += (_, _) =>
        {
            _weakWifiHint.Content = _weakWifiHint.Content is null ? WeakWifiHint() : null;
            RenderHead();
        };
        return button;
    }

    /// <summary>
    /// The hint banner carries a back button that clears the hint and redraws the header.
    /// </summary>
    private UIElement WeakWifiHint()
    {
        var ok = Ux.Button(PosAppStrings.PosBack,
            "pos-weak-wifi-ok",
            () =>
            {
                _weakWifiHint.Content = null;
                RenderHead();
            });
        ok.Margin = new Thickness(8, 0, 0, 0);
        return Ux.Split(
            Ux.Banner(PosAppStrings.PosWeakWifiHint, BannerTone.Warning, "pos-weak-wifi-hint"),
            ok);
    }

    /// <summary>
    /// Runs on the dispatcher. Each call first stops the timer: null or empty text removes the
    /// toast and leaves the timer stopped, and other text replaces the toast and restarts the
    /// five-second timer.
    /// </summary>
    private void OnFlash(string? text) =>
        Dispatcher.BeginInvoke(new Action(() =>
        {
            _flashTimer.Stop();
            if (string.IsNullOrEmpty(text))
            {
                _flashHost.Content = null;
                return;
            }
            // The text is capped at 560 wide and wraps. Its colours are swapped, with the surface
            // colour on the primary text colour.
            var label = new TextBlock { Text = text, TextWrapping = TextWrapping.Wrap, MaxWidth = 560 };
            label.SetResourceReference(StyleProperty, "Pos.Text.Body");
            label.SetResourceReference(TextBlock.ForegroundProperty, "Pos.BgSurface");
            var frame = new Border { Child = label, Padding = new Thickness(16, 12, 16, 12) };
            frame.SetResourceReference(Border.BackgroundProperty, "Pos.TextPrimary");
            frame.SetResourceReference(Border.CornerRadiusProperty, "Pos.RadiusMd");
            _flashHost.Content = Ux.Group("pos-offline-flash", frame, text);
            _flashTimer.Start();
        }));

    /// <summary>
    /// Formats with invariant culture and uses "-" for null. Example: 8.5 gives "8.5" even where
    /// the current culture writes 8,5.
    /// </summary>
    internal static string Screen(double? v) =>
        v?.ToString(System.Globalization.CultureInfo.InvariantCulture) ?? "-";

    /// <summary>
    /// Opening an instance that is already open does nothing. Otherwise the sheet is wrapped in a
    /// dimmed overlay and placed left, right or centred.
    /// </summary>
    public void Open(UIElement sheet, string route,
        SheetPlacement placement = SheetPlacement.Right, double width = 520)
    {
        if (IsOpen(sheet))
        {
            return;
        }

        var overlay = new Grid();
        var dim = new Border();
        dim.SetResourceReference(Border.BackgroundProperty, "Pos.BgOverlay");
        // The click is marked handled even when the sheet refuses dismissal. Close also closes any
        // sheets stacked above this one.
        dim.MouseLeftButtonDown += (_, e) =>
        {
            e.Handled = true; // 不会漏到下层元素。
            if (sheet is IPosSheet dismissible && !dismissible.CanDismiss)
            {
                return;
            }

            Close(sheet);
        };
        overlay.Children.Add(dim);

        // The width is capped to the shell. Example: an ActualWidth of 1000 gives MaxWidth 968,
        // while an ActualWidth of 300 is floored at 320.
        var layout = new Grid
        {
            Width = width,
            MaxWidth = System.Math.Max(320, ActualWidth - 32),
            HorizontalAlignment = placement switch
            {
                SheetPlacement.Left => HorizontalAlignment.Left,
                SheetPlacement.Center => HorizontalAlignment.Center,
                _ => HorizontalAlignment.Right,
            },
            VerticalAlignment = placement == SheetPlacement.Center
                ? VerticalAlignment.Center
                : VerticalAlignment.Stretch,
        };
        var frame = new Border
        {
            Child = sheet,
            ClipToBounds = true,
        };
        frame.SetResourceReference(Border.BackgroundProperty, "Pos.BgPanel");
        frame.SetResourceReference(Border.BorderBrushProperty, "Pos.Border");
        frame.SetResourceReference(Border.BorderThicknessProperty, "Pos.BorderThickness");
        // Only centred sheets get a height cap, max(360, ActualHeight − 48), along with rounded
        // corners and a shadow layer drawn behind the frame.
        if (placement == SheetPlacement.Center)
        {
            layout.MaxHeight = System.Math.Max(360, ActualHeight - 48);
            frame.SetResourceReference(Border.CornerRadiusProperty, "Pos.RadiusXl");
            var shadow = new Border();
            shadow.SetResourceReference(StyleProperty, "Pos.Shadow.Sheet");
            layout.Children.Add(shadow);
        }

        layout.Children.Add(frame);
        overlay.Children.Add(layout);

        // The sheet, route and overlay all go in at the same index, so _sheets, _routes and _layer
        // stay in step before keyboard scope is recomputed.
        var index = Below(sheet);
        _routes[sheet] = route;
        _sheets.Insert(index, (overlay, sheet));
        _layer.Children.Insert(index, overlay);
        UpdateKeyboardScope();
        Window.Telemetry.AddBreadcrumb("navigation", route);
        Window.Log.Info("nav", route);
        // 只给最上层的表移焦点。
        if (index == _sheets.Count - 1)
        {
            Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Input,
                () => sheet?.MoveFocus(new TraversalRequest(FocusNavigationDirection.First)));
        }
    }

    /// 新表落在哪个下标：非置顶的表排在 [`IPosSheet.StaysOnTop`] 的表下面。
    private int Below(UIElement sheet)
    {
        var index = _sheets.Count;
        if (sheet is IPosSheet { StaysOnTop: true })
        {
            return index;
        }

        while (index > 0 && _sheets[index - 1].Content is IPosSheet { StaysOnTop: true })
        {
            index--;
        }

        return index;
    }

    /// <summary>
    /// A sheet that is not open is ignored. Otherwise the sheet and everything above it are removed
    /// from all three collections, with OnClosed raised on each.
    /// </summary>
    public void Close(UIElement sheet)
    {
        var at = _sheets.FindIndex(s => ReferenceEquals(s.Content, sheet));
        if (at < 0)
        {
            return;
        }

        // 上面压着的表一起关，由上往下收。
        for (var i = _sheets.Count - 1; i >= at; i--)
        {
            var (over, surface) = _sheets[i];
            _sheets.RemoveAt(i);
            _routes.Remove(surface);
            _layer.Children.Remove(over);
            (surface as IPosSheet)?.OnClosed();
        }

        UpdateKeyboardScope();
        // Focus moves after the closes, at Input priority. Each posted action re-checks the sheet
        // count, because sheets may be opened or closed before it runs.
        if (_sheets.Count > 0)
        {
            Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Input,
                () =>
                {
                    if (_sheets.Count == 0) return;
                    _sheets[^1].Content.MoveFocus(new TraversalRequest(FocusNavigationDirection.First));
                });
        }
        else
        {
            Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Input, () =>
            {
                if (_sheets.Count != 0) return;
                if (_takingHost.Content is not UIElement u) return;
                // Focuses the taking screen only if focus is not already inside it, so a focused
                // child keeps its focus.
                if (!u.IsKeyboardFocusWithin) u.Focus();
            });
        }
    }

    /// <summary>
    /// When a sheet is open, every underlying element and every lower overlay leave tab order. The
    /// top overlay cycles Tab and Ctrl+Tab and keeps arrow navigation inside itself. With no
    /// sheets, the underlying elements get their defaults back.
    /// </summary>
    private void UpdateKeyboardScope()
    {
        var top = _sheets.Count > 0 ? _sheets[^1].Over : null;
        foreach (var under in _under)
        {
            SetOutOfTab(under, top is not null);
        }

        foreach (var (over, _) in _sheets)
        {
            if (!ReferenceEquals(over, top))
            {
                SetOutOfTab(over, true);
            }
            else
            {
                over.ClearValue(KeyboardNavigation.IsTabStopProperty);
                KeyboardNavigation.SetTabNavigation(over, KeyboardNavigationMode.Cycle);
                KeyboardNavigation.SetControlTabNavigation(over, KeyboardNavigationMode.Cycle);
                KeyboardNavigation.SetDirectionalNavigation(over, KeyboardNavigationMode.Contained);
            }
        }
    }

    /// <summary>
    /// Clearing the values restores inherited defaults rather than setting explicit ones.
    /// </summary>
    private static void SetOutOfTab(DependencyObject el, bool outOfTab)
    {
        if (outOfTab)
        {
            KeyboardNavigation.SetTabNavigation(el, KeyboardNavigationMode.None);
            KeyboardNavigation.SetControlTabNavigation(el, KeyboardNavigationMode.None);
            KeyboardNavigation.SetDirectionalNavigation(el, KeyboardNavigationMode.None);
            KeyboardNavigation.SetIsTabStop(el, false);
        }
        else
        {
            el.ClearValue(KeyboardNavigation.TabNavigationProperty);
            el.ClearValue(KeyboardNavigation.ControlTabNavigationProperty);
            el.ClearValue(KeyboardNavigation.DirectionalNavigationProperty);
            el.ClearValue(KeyboardNavigation.IsTabStopProperty);
        }
    }

    /// <summary>
    /// Finds the lowest sheet of type T. Close then removes it and every sheet above it, whatever
    /// their types. FirstOrDefault yields a tuple with a null Content when none matches.
    /// </summary>
    public void CloseAll<T>() where T : UIElement
    {
        var sheet = _sheets.FirstOrDefault(s => s.Content is T).Content;
        if (sheet is not null)
        {
            Close(sheet);
        }
    }

    public bool IsOpen(UIElement sheet) =>
        _sheets.Exists(s => ReferenceEquals(s.Content, sheet));

    /// <summary>
    /// Passes the top sheet's route, or null when no sheet is open, together with the paying flag,
    /// to PosRemoteScreens.
    /// </summary>
    public string? RemoteScreen()
    {
        var named = _sheets.Count > 0 && _routes.TryGetValue(_sheets[^1].Content, out var r) ? r : null;
        return PosRemoteScreens.Screen(named, Checkout?.IsPaying == true);
    }

    /// 在收银器的根，没开表、没开对话框。
    public bool RemoteAtRoot => _sheets.Count == 0 && !DialogOpen;

    /// <summary>
    /// Returns false only when a dialog is open or no sheet is open. The top sheet closes only if
    /// OnBack returns false and CanDismiss is true, yet the method still returns true in the other
    /// cases.
    /// </summary>
    public bool RemoteBack()
    {
        if (DialogOpen || _sheets.Count == 0)
        {
            return false;
        }

        var top = _sheets[^1].Content;
        if (top is IPosSheet sheet && (sheet.OnBack() || !sheet.CanDismiss))
        {
            return true;
        }

        Close(top);
        return true;
    }

    /// 远程协助进行中时显示远程条，其它状态收起。
    public void ShowRemoteIndicator(Garvora.RemoteSession.RemoteUiState state)
    {
        if (state is not Garvora.RemoteSession.RemoteUiState.Hosting h)
        {
            _remoteBarHost.Visibility = Visibility.Collapsed;
            _remoteBarHost.Content = null;
            _remoteBar = null;
            return;
        }

        _remoteBar ??= new RemoteIndicatorBar(() =>
        {
            DravaTra.App.Remote.PosRemoteSupport.Of(Window)?.Remote.Cancel();
        });
        _remoteBar.Update(h);
        _remoteBarHost.Content = _remoteBar;
        _remoteBarHost.Visibility = Visibility.Visible;
    }

    /// <summary>
    /// Priority order: an open dialog takes only confirm keys; with no sheets open, design mode may
    /// take keys from inside this shell; and keys from outside the shell, or with no sheet open,
    /// pass through.
    /// </summary>
    private void OnPreviewKeyDown(object sender, KeyEventArgs e)
    {
        if (DialogOpen)
        {
            DialogConfirmKey(e);
            return;
        }

        if (_sheets.Count == 0 && IsSheetKey(e.OriginalSource) && Design.TryKey(e))
        {
            e.Handled = true;
            return;
        }

        if (_sheets.Count == 0 || !IsSheetKey(e.OriginalSource))
        {
            return;
        }

        var top = _sheets[^1].Content;
        // Back is Escape, Alt+Left (which arrives as Key.System with SystemKey Left) or the
        // browser back key.
        var back = e.Key == Key.Escape
                   || e.Key == Key.System && e.SystemKey == Key.Left && Keyboard.Modifiers == ModifierKeys.Alt
                   || e.Key == Key.BrowserBack;
        if (back)
        {
            e.Handled = true;
            if (top is IPosSheet backSheet && (backSheet.OnBack() || !backSheet.CanDismiss))
            {
                return;
            }

            Close(top);
            return;
        }

        if (e.Key == Key.Enter && Keyboard.Modifiers == ModifierKeys.None && top is IPosSheet enterSheet)
        {
            // Multi-line text boxes and buttons keep Enter for themselves.
            if (Keyboard.FocusedElement is TextBox { AcceptsReturn: true } or ButtonBase)
            {
                return;
            }

            // A direct-input sheet may let the HID receiver finish pending scanner input on Enter.
            // Otherwise the scan session is reset before the sheet's OnEnter.
            if (top is IHidDirectInput direct && Hid.CompleteOnEnter(direct))
            {
                e.Handled = true;
                return;
            }

            Hid.Session.Reset();
            if (enterSheet.OnEnter())
            {
                e.Handled = true;
            }

            return;
        }

        if (top is IPosSheet confirmSheet && SheetConfirmKey(top, e))
        {
            // An auto-repeated confirm key is swallowed, so holding it down confirms only once.
            if (e.IsRepeat)
            {
                e.Handled = true;
                return;
            }

            Hid.Session.Reset();
            if (confirmSheet.OnEnter())
            {
                e.Handled = true;
            }
        }
    }

    /// <summary>
    /// Payment sheets never take the shortcut confirm key, and the keyboard-shortcuts preference
    /// must be on.
    /// </summary>
    private bool SheetConfirmKey(UIElement top, KeyEventArgs e) =>
        top is not PaymentView && Session.Prefs.WorkChoice.KeyboardShortcuts.Value && ConfirmKey(e);

    /// <summary>
    /// Presses the dialog's primary button for a confirm key pressed inside the current dialog.
    /// Repeats are swallowed.
    /// </summary>
    private void DialogConfirmKey(KeyEventArgs e)
    {
        var dialog = Dialogs?.Current;
        if (dialog is null || !IsDialogKey(dialog, e.OriginalSource) || !ConfirmKey(e))
        {
            return;
        }

        if (e.IsRepeat)
        {
            e.Handled = true;
            return;
        }

        if (dialog.TryPressPrimary())
        {
            e.Handled = true;
        }
    }

    /// <summary>
    /// A source that is not a DependencyObject, or is the window itself, counts as inside.
    /// Otherwise the tree is walked upward until it meets the dialog.
    /// </summary>
    private bool IsDialogKey(Garvora.UI.Controls.GarvoraDialog dialog, object source)
    {
        if (source is not DependencyObject start || ReferenceEquals(start, Window))
        {
            return true;
        }

        for (var node = start; node is not null; node = ParentOf(node))
        {
            if (ReferenceEquals(node, dialog))
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Classifies the focused control as a multi-line field, a single-line field (text box,
    /// password box or editable combo box) or none. PosHotkeys then decides whether the stroke
    /// confirms in that context.
    /// </summary>
    private bool ConfirmKey(KeyEventArgs e)
    {
        if (!Session.Prefs.WorkChoice.KeyboardShortcuts.Value)
        {
            return false;
        }

        if (OrderTakingView.Stroke(e) is not { } stroke)
        {
            return false;
        }

        var field = Keyboard.FocusedElement switch
        {
            TextBox { AcceptsReturn: true } => PosKeyField.MultiLine,
            TextBox or PasswordBox or ComboBox { IsEditable: true } => PosKeyField.SingleLine,
            _ => PosKeyField.None,
        };
        return PosHotkeys.IsDialogConfirm(stroke, field);
    }

    /// <summary>
    /// Same walk as IsDialogKey, but it looks for this shell as the ancestor.
    /// </summary>
    private bool IsSheetKey(object source)
    {
        if (source is not DependencyObject start || ReferenceEquals(start, Window))
        {
            return true;
        }

        for (var node = start; node is not null; node = ParentOf(node))
        {
            if (ReferenceEquals(node, this))
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Visual parents are tried first for visuals, falling back to the logical parent. Elements
    /// that are not visuals use only the logical tree.
    /// </summary>
    private static DependencyObject? ParentOf(DependencyObject node) =>
        node is Media.Visual or Media.Media3D.Visual3D
            ? Media.VisualTreeHelper.GetParent(node) ?? LogicalTreeHelper.GetParent(node)
            : LogicalTreeHelper.GetParent(node);

    private bool DialogOpen => Dialogs?.IsOpen ?? false;

    /// <summary>
    /// Walks the visual ancestors on every access and returns the Dialogs of the nearest
    /// ScreenScaffold, or null when there is none.
    /// </summary>
    private Garvora.UI.Controls.DialogHost? Dialogs
    {
        get
        {
            for (var node = Media.VisualTreeHelper.GetParent(this); node is not null;
                 node = Media.VisualTreeHelper.GetParent(node))
            {
                if (node is Garvora.UI.Controls.ScreenScaffold scaffold)
                {
                    return scaffold.Dialogs;
                }
            }

            return null;
        }
    }

    public void OpenDeviceMenu() =>
        Open(new DeviceMenuView(this), "device-menu", SheetPlacement.Left, 400);

    public void OpenCashShift(bool startOnOpenShift = false) =>
        OpenCashShift(startOnOpenShift ? CashShiftEntry.Open : CashShiftEntry.Main);

    /// <summary>
    /// The refresh, and for the Close entry the close preparation, are started without being
    /// awaited, so the sheet opens at once.
    /// </summary>
    public void OpenCashShift(CashShiftEntry entry)
    {
        Models.Shift.RefreshAsync();
        if (entry == CashShiftEntry.Close)
        {
            Models.Shift.PrepareCloseAsync();
        }

        Open(new CashShiftView(this, Models.Shift, entry), "cash-shift");
    }

    public void OpenFiscalOps() =>
        Open(new FiscalOpsView(this), "fiscal-ops");

    /// <summary>
    /// Opens the main cash-shift sheet first, then starts the X report.
    /// </summary>
    public void OpenXReport()
    {
        OpenCashShift(CashShiftEntry.Main);
        Models.Shift.XReportAsync();
    }

    public void OpenReceipts()
    {
        Models.Receipts.LoadAsync();
        Open(new ReceiptsView(this, Models.Receipts), "receipts", width: 600);
    }

    /// <summary>
    /// Does nothing unless the taking object is a PosTaking.
    /// </summary>
    public void OpenOpenBills()
    {
        if (Taking is PosTaking taking)
        {
            Open(new OpenBillsView(this, taking), "open-bills", width: 560);
        }
    }

    public void OpenOnlineOrders(bool handoffOnly = true)
    {
        Models.Receipts.LoadAsync();
        Open(new OnlineOrdersView(this, Models.Receipts, handoffOnly), "online-orders", width: 600);
    }

    /// <summary>
    /// Starts opening the hall only when a current location is known. The panel opens either way.
    /// </summary>
    public void OpenHall()
    {
        var locationId = Session.CurrentLocation?.Id;
        if (locationId is not null)
        {
            Session.Hall.OpenAsync(locationId);
        }

        Open(new HallPanelView(this), "hall-panel", width: 720);
    }

    /// <summary>
    /// The tab is set before the hall opens.
    /// </summary>
    public void OpenReservations()
    {
        Session.Hall.SetTab(DravaTra.Hall.HallTab.Reservations);
        OpenHall();
    }

    /// <summary>
    /// The variable is declared first so the close callback can capture it. The callback runs only
    /// after the assignment.
    /// </summary>
    public void OpenBridge()
    {
        UIElement? sheet = null;
        sheet = PosSheet.Frame(PosAppStrings.AppBridgeSection, new BridgeSettingsView(Session.Bridge),
            () => Close(sheet!), "pos-cmd-bridge-sheet");
        Open(sheet, "bridge");
    }

    public void OpenSyncStatus() =>
        Open(new PosSyncStatusView(this), "sync-status");

    /// <summary>
    /// These three only start the model's OpenAsync. No sheet is opened here.
    /// </summary>
    public void OpenTipDeclare() => Models.TipDeclare.OpenAsync();

    public void OpenStationSet() => Models.StationSet.OpenAsync();

    public void OpenShiftChange() => Models.ShiftChange.OpenAsync();

    /// <summary>
    /// Release closes these autonomy sheets along with the models.
    /// </summary>
    public void OpenAutonomy() =>
        Open(new AutonomySetupView(this), "autonomy-setup", width: 560);

    public void OpenAutonomyPick() =>
        Open(new AutonomyPickView(this), "autonomy-pick", SheetPlacement.Center, 440);

    public void OpenScan(Func<string, Task<DravaTra.Scan.ScanFeedback>> onScan) =>
        Open(new ScanView(this, onScan), "scan", width: 560);

    private void OnIdleActivity(object sender, RoutedEventArgs e)
    {
        _idleLock?.NoteActivity();
    }

    /// <summary>
    /// Returns at once when there is no location. Scale and tile radius are read on the calling
    /// thread, and Apply then runs inline on the UI thread or is posted to it.
    /// </summary>
    private void OnTakingTheme(TakingUi ui)
    {
        if (ui.Location is not { } loc)
        {
            return;
        }

        var view = ui.View;
        var site = view.ThemeSource;
        var large = Session.Prefs.TakingGeometry(PosDesignGeometryRules.WithDesign(view).Geometry).UiScale ==
                    PosUiScale.Large;
        var radius = view.TileLook.RadiusDip;
        var queued = System.Diagnostics.Stopwatch.GetTimestamp();
        if (Dispatcher.CheckAccess())
        {
            Apply();
        }
        else
        {
            Dispatcher.BeginInvoke(new Action(Apply));
        }

        void Apply()
        {
            // Skips the theme when the controller no longer has a view for that location.
            if (Session.Controller.ViewFor(loc.Id) is null)
            {
                return;
            }

            var theme = Window.AppTheme;
            // Logs only when size or radius changes, including the wait in ms since queueing.
            // SetLook and SetSite still run on every Apply.
            if (theme.Large != large || theme.TileRadius != radius)
            {
                Window.Log.Info("pos.theme",
                    $"look large={theme.Large}>{large} tileRadius={Screen(theme.TileRadius)}>{Screen(radius)} src={view.Source} " +
                    $"origin={view.TileLookOrigin} waitMs={(long)System.Diagnostics.Stopwatch.GetElapsedTime(queued).TotalMilliseconds}");
            }

            theme.SetLook(large, radius);
            theme.SetSite(site);
        }
    }
}
