/*
 * Attaches a per-mode state object to the design overlay that tracks the fitted layout and whether
 * the screen or list view is shown, and that owns the cover, banner and list layers drawn over the
 * overlay. Attach puts its key handler in front of the existing hook and subscribes to mode, scan
 * and size changes, which all go through Queue. Queue merges these triggers into one background
 * dispatcher pass that recomputes the layout and redraws list, banners and cover. Render then
 * schedules an idle-time audit that logs a summary line only when it differs from the last one.
 */
using Garvora.Core.Support;
using DravaTra.App.Design.Commands;
using DravaTra.App.Design.Fit;
using DravaTra.App.Design.Inspector;
using DravaTra.App.Design.Shell;
using DravaTra.App.Strings;
using DravaTra.App.Ui;
using DravaTra.Design.Model;
using DravaTra.Design.Session;
using System.Globalization;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;

namespace DravaTra.App.Design.ListMode;

/// <summary>
/// Էկրանի/ցուցակի դիտումը մի կարգաբերելու նստաշրջանի՝ նայելու սահմաններին համապատասխան
/// (<see cref="PosDesignFitLayout"/>)։ Կցում է նույն գործառույթը կատարող տարրերը (<c>pos-dm-…</c>)։
/// </summary>
public sealed class PosDesignViewState
{
    private readonly PosDesignMode _mode;
    private readonly PosDesignOverlay _overlay;
    private readonly PosDesignEditor _editor;
    private readonly PosDesignListView _list;
    private readonly Grid _banners;
    private readonly ContentControl _cover;
    /// <summary>
    /// Set in Attach and cleared in Detach; queued callbacks, key handling and For all check it, so
    /// work left over after unload does nothing.
    /// </summary>
    private bool _attached;
    private bool _sizeUnknownClosed;
    /// <summary>
    /// Once the narrow-layout hint has been shown, any later render that no longer shows it sets
    /// _hintClosed, so the hint never returns.
    /// </summary>
    private bool _hintShown;
    private bool _hintClosed;
    /// <summary>
    /// Prevents more than one pending background render pass at a time.
    /// </summary>
    private bool _queued;
    /// <summary>
    /// Null until the first Relayout, so the first computed layout never counts as a mode change
    /// that overrides View.
    /// </summary>
    private PosDesignLayoutMode? _lastMode;
    private bool _auditQueued;
    private string? _lastAudit;

    /// <summary>
    /// The weak table holds the state without keeping the mode alive, so the entry goes away with
    /// the mode.
    /// </summary>
    private static readonly ConditionalWeakTable<PosDesignMode, PosDesignViewState> All = new();

    /// <summary>
    /// Returns null after Detach even though the table entry remains.
    /// </summary>
    public static PosDesignViewState? For(PosDesignMode mode) =>
        All.TryGetValue(mode, out var v) && v._attached ? v : null;

    private PosDesignViewState(
        PosDesignMode mode,
        PosDesignOverlay overlay,
        PosDesignEditor editor)
    {
        _mode = mode;
        _overlay = overlay;
        _editor = editor;
        _list = new PosDesignListView(this);
        _banners = new Grid { VerticalAlignment = VerticalAlignment.Top };
        _cover = new ContentControl { Focusable = false, IsTabStop = false, Visibility = Visibility.Collapsed };
        // Gives Layout a value from a fixed 1024×768 non-touch size and a 36 target, so it is set
        // before Attach runs Relayout with the overlay's real size.
        Layout = PosDesignFit.Of(1024, 768, null, false, null, 36);
    }

    public static PosDesignViewState Attach(PosDesignMode mode, PosDesignOverlay overlay, PosDesignEditor editor)
    {
        var v = new PosDesignViewState(mode, overlay, editor);
        // A second Attach for the same mode replaces the entry, so For returns the newest state.
        All.AddOrUpdate(mode, v);
        v._attached = true;
        // The layers are added as cover, banners, list; banners get z-index 5 here, and
        // RenderCover lifts the cover to 10 when it is shown.
        overlay.AddLayer(v._cover);
        overlay.AddLayer(v._banners);
        Panel.SetZIndex(v._banners, 5);
        overlay.AddLayer(v._list);
        var next = mode.KeyHook;
        // This state sees each key first; the earlier hook runs only when TryKey returns false,
        // and with no earlier hook the result is false.
        mode.KeyHook = (chord, key) => v.TryKey(chord, key) || (next?.Invoke(chord, key) ?? false);
        mode.Changed += v.Queue;
        overlay.Scanned += v.Queue;
        overlay.SizeChanged += (_, _) => v.Queue();
        // Pushes the list down by the banner height so the banners never cover the top of the
        // list.
        v._banners.SizeChanged += (_, _) => v._list.Margin = new Thickness(0, v._banners.ActualHeight, 0, 0);
        overlay.Unloaded += (_, _) => v.Detach();
        // Relayout runs before StartView so the initial view is chosen from the real layout mode
        // together with the saved preference.
        v.Relayout();
        v.View = PosDesignFit.StartView(v.Layout.Mode, mode.Shell.Session.Prefs.DesignView);
        v.Queue();
        return v;
    }

    private void Detach()
    {
        _attached = false;
        // The size and unload lambdas stay subscribed, but Queue returns at once once _attached is
        // false.
        _mode.Changed -= Queue;
        _overlay.Scanned -= Queue;
    }

    internal PosDesignMode Mode => _mode;

    internal PosDesignEditor Editor => _editor;

    internal PosDesignOverlay Overlay => _overlay;

    public PosDesignFitLayout Layout { get; private set; }

    public PosDesignViewKind View { get; private set; }

    public bool ListActive =>
        _attached && View == PosDesignViewKind.List && Layout.Mode != PosDesignLayoutMode.TooSmall;

    internal bool Touch => _mode.Shell.Window.AppTheme.Touch;

    internal double? DipPerMm => SizeUnknown ? null : _mode.Shell.Session.ScreenDipPerMm;

    internal bool SizeUnknown => PosDesignFit.SizeUnknown(Touch, _mode.Shell.Session.ScreenSize.Source);

    public void SetView(PosDesignViewKind view, bool remember = true)
    {
        // With remember true the preference is written even when the view does not change; with
        // false it is left alone.
        if (remember)
        {
            _mode.Shell.Session.Prefs.DesignView = PosDesignFit.ViewCode(view);
        }
        if (View == view) return;
        View = view;
        _editor.Deselect();
        Render();
        _overlay.RefreshBar();
    }

    internal void Locate(string id)
    {
        SetView(PosDesignViewKind.Screen);
        _mode.Select(id, true);
    }

    internal void Queue()
    {
        // Several triggers in the same frame, such as a scan and a resize, lead to a single
        // relayout and render.
        if (_queued || !_attached) return;
        _queued = true;
        _overlay.Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() =>
        {
            _queued = false;
            if (!_attached || _mode.Session is not { Closed: false }) return;
            // The bar is refreshed only when the layout mode changed; Render runs on every pass.
            if (Relayout())
            {
                _overlay.RefreshBar();
            }
            Render();
        }));
    }

    private bool Relayout()
    {
        // Before the overlay has been measured its ActualWidth is 0, so the shell's size is used
        // instead.
        var width = _overlay.ActualWidth > 0 ? _overlay.ActualWidth : _mode.Shell.ActualWidth;
        var height = _overlay.ActualHeight > 0 ? _overlay.ActualHeight : _mode.Shell.ActualHeight;
        // Uses the Pos.Size.Target resource when it holds a double, otherwise 36.
        var target = _overlay.TryFindResource("Pos.Size.Target") is double t ? t : 36;
        var session = _mode.Shell.Session;
        Layout = PosDesignFit.Of(width, height, session.ScreenSize.Id, Touch, DipPerMm, target);
        var changed = _lastMode != Layout.Mode;
        // The view follows the new layout's default only on a real mode change after the first
        // layout, and only if the saved preference does not parse as a view, so an explicit choice
        // always wins.
        if (changed && _lastMode.HasValue && PosDesignFit.ParseView(session.Prefs.DesignView) is null)
        {
            View = Layout.DefaultView;
        }
        _lastMode = Layout.Mode;
        return changed;
    }

    private void Render()
    {
        // The list stays collapsed in the too-small mode even when View is List.
        _list.Visibility = ListActive ? Visibility.Visible : Visibility.Collapsed;
        if (ListActive)
        {
            _list.Render();
        }
        RenderBanners();
        RenderCover();
        QueueAudit();
    }

    public string? LastAudit => _lastAudit;

    private void QueueAudit()
    {
        if (_auditQueued) return;
        _auditQueued = true;
        // ApplicationIdle lets the audit measure the tree after layout has finished; _auditQueued
        // merges repeated requests.
        _overlay.Dispatcher.BeginInvoke(DispatcherPriority.ApplicationIdle, new Action(() =>
        {
            _auditQueued = false;
            if (!_attached || _mode.Session is not { Closed: false }) return;
            // Audits the whole window content when the overlay is in a window, otherwise only the
            // overlay.
            var root = Window.GetWindow(_overlay)?.Content as FrameworkElement ?? _overlay;
            // An unmeasured root is skipped; the next Render queues another audit.
            if (root.ActualWidth < 1) return;
            var targets = PosDesignFitAudit.Targets(root);
            var problems = PosDesignFit.Audit(targets, root.ActualWidth, root.ActualHeight, Layout.MinTargetDip);
            var line = PosDesignFitAudit.Line(Layout, View, targets.Count, problems);
            if (line == _lastAudit) return;
            _lastAudit = line;
            _mode.Shell.Window.Log.Info("pos.design", line);
        }));
    }

    public IReadOnlyList<PosDesignWarning> Warnings()
    {
        var rules = _editor.Rules;
        if (rules is null) return Array.Empty<PosDesignWarning>();
        // Each fitted zone that the overlay registered is judged by ZoneFit using the rules'
        // order, with OnScreen filtering the ids.
        var fits = PosDesignListRules.FittedZones
            .Where(z => _overlay.Registry.Zones.ContainsKey(z))
            .Select(z => PosDesignFit.ZoneFit(z, rules.Order(z), OnScreen))
            .ToList();
        // Design zones outside the fitted set get a fit holding only their on-screen ids and an
        // empty second list.
        foreach (var zone in rules.Design.Zones.Keys.Where(z =>
                     !PosDesignListRules.FittedZones.Contains(z) && _overlay.Registry.Zones.ContainsKey(z)))
        {
            fits.Add(new PosDesignZoneFit(zone, [.. rules.Order(zone).Where(OnScreen)], []));
        }
        var sizes = new Dictionary<string, (double, double)>(StringComparer.Ordinal);
        // If an id is registered twice, the later item's size is the one kept.
        foreach (var item in _overlay.Registry.Items)
        {
            sizes[item.Id] = (item.Box.W, item.Box.H);
        }
        var session = _mode.Shell.Session;
        var warnings = PosDesignFit.Warnings(Touch, session.ScreenSize.Source, session.ScreenDipPerMm, fits, sizes,
            id => PosDesignCatalog.Element(id)?.Money ?? false).ToList();
        // Every id that overflows the function pad becomes an Overflow warning for the functionPad
        // zone.
        foreach (var id in rules.Design.Pad?.Overflow ?? Array.Empty<string>())
        {
            warnings.Add(new PosDesignWarning(PosDesignWarningKind.Overflow, id, "functionPad", null, false));
        }
        return warnings;
    }

    internal bool OnScreen(string id)
    {
        var surface = _overlay.Registry.Find(id);
        // An id that is registered under its extra automation id counts as not on screen.
        return surface is not null && surface.AutomationId != PosDesignOverlay.ExtraAutomationId(id);
    }

    internal (double, double)? SizeOf(string id)
    {
        if (!OnScreen(id)) return null;
        var surface = _overlay.Registry.Find(id);
        return surface is null ? null : (surface.Box.W, surface.Box.H);
    }

    /// <summary>
    /// Overflow text depends on whether the zone is the function pad; every other kind that is not
    /// SizeUnknown falls to the small-size text, with separate wording for money elements.
    /// </summary>
    internal string WarningText(PosDesignWarning w) => w.Kind switch
    {
        PosDesignWarningKind.Overflow when w.Zone == "functionPad" =>
            _editor.NameOf(w.Id) + " — " + PosAppStrings.DesignModeWarnOverflowPad,
        PosDesignWarningKind.Overflow =>
            _editor.NameOf(w.Id) + " — " + PosAppStrings.DesignModeWarnOverflow,
        PosDesignWarningKind.SizeUnknown => PosAppStrings.DesignModeWarnSizeUnknown,
        _ => _editor.NameOf(w.Id) + " — " + (w.Money
            ? PosAppStrings.DesignModeWarnSmallMoney(Mm(w.Mm))
            : PosAppStrings.DesignModeWarnSmall(Mm(w.Mm)))
    };

    /// <summary>
    /// A null value formats as 0; for example 7.24 gives 7.2 and 6.0 gives 6, using the current
    /// culture's decimal separator.
    /// </summary>
    internal static string Mm(double? mm) =>
        mm.GetValueOrDefault().ToString("0.#", CultureInfo.CurrentCulture);

    internal void OpenWarnings() =>
        _mode.Shell.Open(new PosDesignWarningsSheet(this), "design-warnings", SheetPlacement.Right, 420);

    internal void Pick(PosDesignWarning w)
    {
        // A warning with no element to select opens the screen-size choice instead.
        if (w.Kind == PosDesignWarningKind.SizeUnknown || w.Id is null)
        {
            OpenSizeChoice();
            return;
        }
        // The list row gets focus before the selection, so both views point at the same element.
        if (ListActive)
        {
            _list.FocusKey(w.Id);
        }
        _mode.Select(w.Id, true);
    }

    internal void OpenSizeChoice() =>
        _mode.Shell.Open(new PosDesignSizeSheet(this), "design-screen-size", SheetPlacement.Center, 480);

    internal void SetSizeClass(string id)
    {
        // The value auto clears the explicit size class by passing null.
        _mode.Shell.Session.SetScreenSizeClass(id == "auto" ? null : id);
        _mode.Shell.TakingView?.RefreshDesign();
        // The rescan runs before Queue so that the relayout and warnings use the new registry.
        _overlay.Rescan();
        Queue();
        _overlay.RefreshBar();
    }

    private void RenderBanners()
    {
        // The banners are rebuilt from scratch on every call, and their flags decide what is
        // shown.
        _banners.Children.Clear();
        var stack = new StackPanel
        {
            Margin = new Thickness(8, 6, 8, 0),
            HorizontalAlignment = HorizontalAlignment.Center,
            MaxWidth = 720
        };
        // This banner is left out in the too-small mode because the cover is shown there; closing
        // it only rebuilds the banners.
        if (Layout.Mode != PosDesignLayoutMode.TooSmall && SizeUnknown && !_sizeUnknownClosed)
        {
            stack.Children.Add(PosDesignFitBar.Plate(
                PosAppStrings.DesignModeWarnSizeUnknown,
                "pos-dm-size-unknown",
                Ux.Button(PosAppStrings.DesignModeSizeUnknownSet, "pos-dm-size-unknown-set", OpenSizeChoice, ButtonKind.Tonal, true),
                () =>
                {
                    _sizeUnknownClosed = true;
                    RenderBanners();
                },
                Layout.MinTargetDip));
        }
        // The hint is shown only for the narrow layout in screen view until it has been closed.
        if (Layout.Mode == PosDesignLayoutMode.Narrow && View == PosDesignViewKind.Screen && !_hintClosed)
        {
            _hintShown = true;
            stack.Children.Add(PosDesignFitBar.Plate(
                PosAppStrings.DesignModeHintList,
                "pos-dm-hint-list",
                Ux.Button(PosAppStrings.DesignModeViewList, null, () =>
                {
                    _hintClosed = true;
                    SetView(PosDesignViewKind.List);
                }, ButtonKind.Tonal, true),
                () =>
                {
                    _hintClosed = true;
                    RenderBanners();
                },
                Layout.MinTargetDip));
        }
        else if (_hintShown)
        {
            _hintClosed = true;
        }
        if (stack.Children.Count > 0)
        {
            _banners.Children.Add(stack);
        }
        // An empty banner layer stops hit testing so clicks reach the overlay below it.
        _banners.IsHitTestVisible = stack.Children.Count > 0;
    }

    private void RenderCover()
    {
        if (Layout.Mode != PosDesignLayoutMode.TooSmall)
        {
            _cover.Visibility = Visibility.Collapsed;
            _cover.Content = null;
            return;
        }
        _cover.Content = PosDesignFitBar.TooSmall(() => _mode.OpenSite(), _mode.Cancel, Layout.MinTargetDip);
        _cover.Visibility = Visibility.Visible;
        Panel.SetZIndex(_cover, 10);
    }

    private bool TryKey(string chord, Key key)
    {
        if (!_attached || _mode.Session is not { Closed: false }) return false;
        // In the too-small mode every key is swallowed except Escape, which passes on to the
        // earlier hook.
        if (Layout.Mode == PosDesignLayoutMode.TooSmall)
        {
            return chord != "Escape";
        }
        // The view shortcuts work in any layout that is not too small, whether or not the list is
        // active.
        switch (chord)
        {
            case "Ctrl+1":
                SetView(PosDesignViewKind.Screen);
                return true;
            case "Ctrl+2":
                SetView(PosDesignViewKind.List);
                return true;
        }
        if (!ListActive) return false;
        // Keys pressed while focus is inside the action panel are left for that panel to handle.
        if (Keyboard.FocusedElement is DependencyObject focused && Within<PosDesignActionPanel>(focused))
        {
            return false;
        }
        return _list.TryKey(chord);
    }

    private static bool Within<T>(DependencyObject start)
    {
        // Visual elements climb through visual parents and all others through logical parents, so
        // elements such as text runs still reach their host.
        for (var d = start; d is not null;
             d = d is Visual ? VisualTreeHelper.GetParent(d) : LogicalTreeHelper.GetParent(d))
        {
            if (d is T) return true;
        }
        return false;
    }
}
