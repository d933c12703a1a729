using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Threading;
using DravaTra.App.Design.Fit;
using DravaTra.App.Design.Shell;
using DravaTra.App.Screens;
using DravaTra.App.Strings;
using DravaTra.App.Ui;

namespace DravaTra.Design.Session;

/// <summary>
/// The design-mode layer over the sale screen: it finds the screen's selectable elements and zones after each layout
/// (<see cref="Registry"/>, in the shell's coordinates), holds the editors' layers, the design bar, short toasts and
/// the notice of an incoming online order. It takes the taps, so the screen beneath is never operated while designing.
/// </summary>
public sealed class PosDesignOverlay : UserControl
{
    private readonly PosShell _shell;
    private readonly PosDesignMode _mode;
    private readonly Grid _layers = new() { Background = Brushes.Transparent };
    private readonly ContentControl _bar = new() { Focusable = false };
    private readonly ContentControl _incoming = new() { Focusable = false, VerticalAlignment = VerticalAlignment.Top };
    private readonly Border _toast = new()
    {
        Visibility = Visibility.Collapsed, HorizontalAlignment = HorizontalAlignment.Center, VerticalAlignment = VerticalAlignment.Bottom,
        Margin = new Thickness(0, 0, 0, 16), Padding = new Thickness(16, 8, 16, 8), CornerRadius = new CornerRadius(8), IsHitTestVisible = false,
    };
    private readonly Dictionary<string, string> _names = new(StringComparer.Ordinal);
    private DispatcherTimer? _toastTimer;
    private bool _scanQueued;

    public PosDesignOverlay(PosShell shell, PosDesignMode mode)
    {
        _shell = shell;
        _mode = mode;
        _toast.SetResourceReference(Border.BackgroundProperty, "Pos.BgPanel");
        AutomationProperties.SetAutomationId(_toast, "pos-dm-toast");
        var stage = new Grid();
        stage.Children.Add(_layers);
        stage.Children.Add(_incoming);
        stage.Children.Add(_toast);
        var root = new DockPanel { LastChildFill = true };
        DockPanel.SetDock(_bar, Dock.Bottom);
        root.Children.Add(_bar);
        root.Children.Add(stage);
        Content = root;
        AutomationProperties.SetAutomationId(this, "pos-dm-overlay");
        Loaded += (_, _) => { RefreshBar(); Rescan(); };
        SizeChanged += (_, _) => Rescan();
        _mode.Changed += OnModeChanged;
        Unloaded += (_, _) => _mode.Changed -= OnModeChanged;
    }

    /// <summary>The elements and zones found on the screen by the last scan.</summary>
    public PosDesignSurfaceRegistry Registry { get; } = new();

    /// <summary>The element whose coordinates the registry uses, and whose input the editors watch.</summary>
    public FrameworkElement Surface => _shell;

    /// <summary>Items drawn by the editors themselves (the More lists' chips), reported with the screen's.</summary>
    public Func<IEnumerable<(string Id, string Zone, PosDesignBox Box, string Name)>>? ExtraItems { get; set; }

    /// <summary>Zones drawn by the editors themselves.</summary>
    public Func<IEnumerable<(string Zone, PosDesignBox Box)>>? ExtraZones { get; set; }

    /// <summary>Raised after each scan.</summary>
    public event Action? Scanned;

    /// <summary>The automation id an editor-drawn item is reported under, apart from the screen's own.</summary>
    public static string ExtraAutomationId(string id) => "pos-dm-extra-" + PosDesignSurfaceRegistry.Kebab(id);

    public void AddLayer(UIElement layer) => _layers.Children.Add(layer);

    /// <summary>The name the screen gives an element (its accessible name), as found by the last scan.</summary>
    public string? NameOf(string id) => _names.GetValueOrDefault(id);

    /// <summary>Shows a short message above the bar: a step done (<paramref name="ok"/>) or refused.</summary>
    public void Toast(string text, bool ok = true)
    {
        _toast.Child = new TextBlock { Text = text, TextWrapping = TextWrapping.Wrap, MaxWidth = 560 };
        AutomationProperties.SetName(_toast, text);
        AutomationProperties.SetItemStatus(_toast, ok ? "ok" : "refused");
        _toast.Visibility = Visibility.Visible;
        _toastTimer?.Stop();
        _toastTimer = new DispatcherTimer(DispatcherPriority.Normal, Dispatcher) { Interval = TimeSpan.FromSeconds(ok ? 2.5 : 4) };
        _toastTimer.Tick += (_, _) => { _toastTimer?.Stop(); _toast.Visibility = Visibility.Collapsed; };
        _toastTimer.Start();
    }

    /// <summary>Scans the screen again once the current layout pass is done.</summary>
    public void Rescan()
    {
        if (_scanQueued) return;
        _scanQueued = true;
        Dispatcher.BeginInvoke(DispatcherPriority.Loaded, new Action(() =>
        {
            _scanQueued = false;
            Scan();
        }));
    }

    /// <summary>Rebuilds the design bar from the session's state.</summary>
    public void RefreshBar()
    {
        var session = _mode.Session;
        if (session is not { Closed: false }) { _bar.Content = null; return; }
        Button Plain(string text, string id)
        {
            var b = new Button { Content = text, IsEnabled = false };
            AutomationProperties.SetAutomationId(b, id);
            return b;
        }
        var title = Ux.Text(_mode.Title(), "Garvora.Text.Section");
        title.VerticalAlignment = VerticalAlignment.Center;
        var parts = new PosDesignBarParts(
            Ux.Button(PosAppStrings.DesignModeCancel, "pos-dm-cancel", _mode.Cancel, ButtonKind.Quiet),
            title,
            Ux.Pill(PosAppStrings.DesignModeSample, BannerTone.Info, "pos-dm-sample"),
            Plain(PosAppStrings.DesignModeViewScreen, "pos-dm-view-screen"),
            Plain(PosAppStrings.DesignModeViewList, "pos-dm-view-list"),
            Ux.Button("↶ " + PosAppStrings.DesignModeUndo, "pos-dm-undo", _mode.Undo, ButtonKind.Normal, session.CanUndo),
            Ux.Button("↷ " + PosAppStrings.DesignModeRedo, "pos-dm-redo", _mode.Redo, ButtonKind.Normal, session.CanRedo),
            Ux.Button(PosAppStrings.DesignModeHelp, "pos-dm-help", _mode.OpenHelp, ButtonKind.Quiet),
            Ux.Button(PosAppStrings.DesignModeDefer, "pos-dm-defer", () => _mode.Exit(PosDesignExitKind.Apply), ButtonKind.Normal, session.Dirty),
            Ux.Button(PosAppStrings.DesignModeSave, "pos-dm-save", _mode.OpenSave, ButtonKind.Primary, session.Dirty));
        _bar.Content = PosDesignFitBar.Arrange(_mode, parts);
    }

    /// <summary>Tells the cashier an online order came in, with the way out to the orders.</summary>
    public void ShowIncoming()
    {
        var row = new DockPanel { Margin = new Thickness(12, 8, 12, 0) };
        var actions = new StackPanel { Orientation = Orientation.Horizontal, VerticalAlignment = VerticalAlignment.Center };
        actions.Children.Add(Ux.Button(PosAppStrings.DesignModeIncomingExit, "pos-dm-incoming-exit", () =>
        {
            _incoming.Content = null;
            _mode.IncomingExit();
        }, ButtonKind.Primary));
        actions.Children.Add(Ux.Button(PosAppStrings.DesignModeIncomingLater, "pos-dm-incoming-later", () => _incoming.Content = null));
        DockPanel.SetDock(actions, Dock.Right);
        row.Children.Add(actions);
        row.Children.Add(Ux.Banner(PosAppStrings.DesignModeIncoming, BannerTone.Info, "pos-dm-incoming"));
        _incoming.Content = row;
    }

    private void OnModeChanged()
    {
        RefreshBar();
        Rescan();
    }

    /// <summary>Finds the design's elements and zones on the screen by their automation ids.</summary>
    private void Scan()
    {
        Registry.Clear();
        _names.Clear();
        if (_mode.Session is not { Closed: false } session || !IsLoaded) return;
        var design = session.Resolve();
        var zoneOf = new Dictionary<string, string>(StringComparer.Ordinal);
        foreach (var (zone, ids) in design.Zones)
            foreach (var id in ids) zoneOf.TryAdd(id, zone);
        var commands = PosDesignSurfaceRegistry.AutomationMap(zoneOf.Keys.Select(id => ("sale", id)));
        var elements = zoneOf.Keys.ToDictionary(PosDesignSurfaceRegistry.ElementId, id => id, StringComparer.Ordinal);
        var zoneIds = zoneOf.Values.Distinct().ToDictionary(PosDesignSurfaceRegistry.ZoneId, z => z, StringComparer.Ordinal);
        Walk(_shell.TakingView ?? (DependencyObject)_shell, fe =>
        {
            var aid = AutomationProperties.GetAutomationId(fe);
            if (string.IsNullOrEmpty(aid)) return;
            var box = BoxOf(fe);
            if (PosDesignSurfaceRegistry.ZoneContainers.TryGetValue(aid, out var container) || zoneIds.TryGetValue(aid, out container))
                Registry.ReportZone(container, box);
            var id = commands.TryGetValue(aid, out var command) ? command.CommandId : elements.GetValueOrDefault(aid);
            if (id is null || !zoneOf.TryGetValue(id, out var at)) return;
            if (Registry.Report(id, at, box, aid) && AutomationProperties.GetName(fe) is { Length: > 0 } name) _names.TryAdd(id, name);
        });
        foreach (var (zone, box) in ExtraZones?.Invoke() ?? []) Registry.ReportZone(zone, box);
        foreach (var (id, zone, box, name) in ExtraItems?.Invoke() ?? [])
            if (Registry.Report(id, zone, box, ExtraAutomationId(id))) _names.TryAdd(id, name);
        Scanned?.Invoke();
    }

    private void Walk(DependencyObject node, Action<FrameworkElement> visit)
    {
        if (ReferenceEquals(node, this)) return;
        if (node is FrameworkElement fe)
        {
            if (!fe.IsVisible || fe.ActualWidth <= 0 || fe.ActualHeight <= 0) return;
            visit(fe);
        }
        for (var i = 0; i < VisualTreeHelper.GetChildrenCount(node); i++) Walk(VisualTreeHelper.GetChild(node, i), visit);
    }

    private PosDesignBox BoxOf(FrameworkElement fe)
    {
        try
        {
            var r = fe.TransformToAncestor(_shell).TransformBounds(new Rect(0, 0, fe.ActualWidth, fe.ActualHeight));
            return new PosDesignBox(r.X, r.Y, r.Width, r.Height);
        }
        catch (InvalidOperationException)
        {
            return new PosDesignBox(0, 0, 0, 0);
        }
    }
}
