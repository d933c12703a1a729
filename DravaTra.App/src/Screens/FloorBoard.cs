/*
 * Draws a hall plan that can be zoomed and panned inside a clipped canvas. Each element is drawn
 * either as a place coloured by its status or as decor, and labels, badges, plates and transparent
 * hit buttons are layered on top in a fixed order. Panning only moves the canvas through a
 * translate transform, while zooming, theme changes and layout rebuild every child through Redraw.
 * Mouse, wheel, long-press and two-finger touch handlers all update one shared view. That view and
 * the chosen area are written to a caller-supplied ViewMemory, so a board rebuilt for the same
 * hall restores them. Zoom, pan and hit testing do nothing until Layout has created the viewport
 * on load or on the first width change.
 */
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;
using System.Windows.Threading;
using Garvora.Orders.Hall;
using DravaTra.App.Ui;
using Garvora.UI.Theme;

namespace DravaTra.App.Screens;

internal sealed partial class FloorBoard : Grid
{
    /// <summary>
    /// Factor used by the zoom buttons, which ask ZoomAt for 1.5 or 1/1.5 about the viewport
    /// centre.
    /// </summary>
    private const double ZoomStep = 1.5;

    private readonly HallPlan _hall;
    /// <summary>
    /// Keyed by element id. A bindable element with no entry is drawn with a default status view
    /// and gets no overlay plates or badges.
    /// </summary>
    private readonly IReadOnlyDictionary<string, FloorPlace> _places;
    private readonly Labels _labels;
    /// <summary>
    /// Compared with the hall id in the constructor and cleared on a mismatch, so a stored view or
    /// area is only reapplied to the same hall.
    /// </summary>
    private readonly ViewMemory _memory;
    private readonly Action<FloorElement> _onTap;
    private readonly Action<FloorElement> _onSecondary;
    /// <summary>
    /// Order plates collected during DrawOverlay. They become buttons only after all place targets
    /// exist, so they sit above those targets. The list is cleared on every Redraw.
    /// </summary>
    private readonly List<(FloorElement El, Rect R, string Text)> _orderPlates = [];
    private readonly Action<FloorElement>? _onOrderTap;
    /// <summary>
    /// Elements in the order returned by FloorGeometry.DrawOrder. The same list drives every
    /// drawing pass and the hit test.
    /// </summary>
    private readonly IReadOnlyList<FloorElement> _order;
    /// <summary>
    /// When null, Layout derives the viewport height from the window height instead.
    /// </summary>
    private readonly double? _maxViewportHeight;

    private readonly Border _clip = new() { ClipToBounds = true };
    /// <summary>
    /// A transparent background makes empty canvas areas hit-testable, so the canvas mouse-up
    /// fallback also sees presses that land outside the buttons.
    /// </summary>
    private readonly Canvas _content = new() { IsHitTestVisible = true };
    /// <summary>
    /// Holds the view offset. A mouse pan only changes this transform and rebuilds no children.
    /// </summary>
    private readonly TranslateTransform _pan = new();
    private readonly UIElement _zoomBar;
    private FloorViewport? _vp;
    private FloorView _view;
    /// <summary>
    /// NaN means Layout has not run yet. The Loaded handler relies on this to avoid a second
    /// initial layout.
    /// </summary>
    private double _lastWidth = double.NaN;

    /// <summary>
    /// Plan bounds in cells. They include room for plates under elements when _bottomPlates is set.
    /// </summary>
    private FloorRect _bounds;
    private double? _minCell;
    private bool _multiArea;
    private IReadOnlyList<FloorArea> _areas = [];
    private bool _bottomPlates;
    /// <summary>
    /// Stays null for single-area halls, which also makes RefreshAreaChips a no-op.
    /// </summary>
    private WrapPanel? _areaChips;
    /// <summary>
    /// Start values only. Redraw replaces both from the current theme every time it runs.
    /// </summary>
    private FloorAreaColors _areaColors = FloorAreaColors.Light(0xFEFDFBu);
    private FloorDecorPalette _decor = FloorDecorPalette.Of(DravaTraThemes.Light);

    public FloorBoard(
        HallPlan hall,
        IReadOnlyDictionary<string, FloorPlace> places,
        Labels labels,
        ViewMemory memory,
        Action<FloorElement> onTap,
        Action<FloorElement> onSecondary,
        double? maxViewportHeight = null,
        Action<FloorElement>? onOrderTap = null)
    {
        _maxViewportHeight = maxViewportHeight;
        _onOrderTap = onOrderTap;
        TouchScrolling.SetOwnsTouch(this, true);
        _hall = hall;
        _places = places;
        _labels = labels;
        _memory = memory;
        _onTap = onTap;
        _onSecondary = onSecondary;
        // Discarding memory from another hall keeps its view offsets and area id from being
        // applied to a different plan.
        if (memory.HallId != hall.Id)
        {
            memory.HallId = hall.Id;
            memory.View = null;
            memory.UserMoved = false;
            memory.Area = null;
        }
        _order = FloorGeometry.DrawOrder(hall.Elements);
        // Any hold, amount or order label means plates are drawn below elements, so the scheme
        // bounds reserve space for them.
        _bottomPlates = places.Values.Any(p => p.HoldLabel != null || p.AmountLabel != null || p.OrderLabel != null);
        _multiArea = FloorAreas.IsMultiArea(hall);
        _areas = FloorAreas.AreasOf(hall);
        _bounds = FloorAreas.SchemeBounds(hall, _bottomPlates);
        _minCell = FloorGeometry.MinTargetCells(hall);

        // Resource references let the frame follow theme changes without being rebuilt.
        _clip.SetResourceReference(Border.BackgroundProperty, "Pos.BgSurface");
        _clip.SetResourceReference(Border.BorderBrushProperty, "Pos.Border");
        _clip.SetResourceReference(Border.BorderThicknessProperty, "Pos.BorderThickness");
        _clip.SetResourceReference(Border.CornerRadiusProperty, "Pos.RadiusMd");
        _content.RenderTransform = _pan;
        _content.Background = Brushes.Transparent;
        _clip.Child = _content;
        Children.Add(_clip);

        _zoomBar = ZoomBar();
        // With several areas, a toolbar row sits above the plan: the zoom bar is docked right and
        // the area chips fill the rest. With one area, the zoom bar shares the clip's cell and
        // overlays it at the top right.
        if (_multiArea)
        {
            RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
            Grid.SetRow(_clip, 1);

            _areaChips = new WrapPanel { Margin = new Thickness(0, 0, 0, 6) };
            AutomationProperties.SetAutomationId(_areaChips, "pos-hall-scheme-area-chips");

            ((FrameworkElement)_zoomBar).Margin = new Thickness(6, 0, 0, 6);
            ((FrameworkElement)_zoomBar).VerticalAlignment = VerticalAlignment.Top;
            DockPanel.SetDock(_zoomBar, Dock.Right);
            var toolbar = new DockPanel { LastChildFill = true };
            toolbar.Children.Add(_zoomBar);
            toolbar.Children.Add(_areaChips);
            Grid.SetRow(toolbar, 0);
            Children.Add(toolbar);
            RefreshAreaChips();
        }
        else
        {
            Children.Add(_zoomBar);
        }

        HorizontalAlignment = HorizontalAlignment.Stretch;

        // Only width changes trigger layout, because Layout computes the height itself. Changes
        // under half a pixel are ignored to avoid redundant rebuilds.
        SizeChanged += (_, e) =>
        {
            if (Math.Abs(e.NewSize.Width - _lastWidth) < 0.5) return;
            _lastWidth = e.NewSize.Width;
            Layout(e.NewSize.Width);
        };
        // Lays out here only when SizeChanged has not already done so, which is what the NaN check
        // detects.
        Loaded += (_, _) =>
        {
            PosTheme.Changed += OnThemeChanged;
            if (ActualWidth > 0 && double.IsNaN(_lastWidth))
            {
                _lastWidth = ActualWidth;
                Layout(ActualWidth);
            }
        };
        // Unsubscribing keeps an unloaded board from being redrawn on theme changes.
        Unloaded += (_, _) => PosTheme.Changed -= OnThemeChanged;

        PreviewMouseWheel += OnWheel;
        PreviewMouseLeftButtonDown += OnDown;
        PreviewMouseMove += OnMove;
        PreviewMouseLeftButtonUp += OnUp;
        // Fallback tap for releases no target button handled, resolved by geometric hit testing
        // over all elements. A finished pan marks the preview event handled, and multi-touch is
        // skipped, so neither ends as a tap.
        _content.MouseLeftButtonUp += (_, e) =>
        {
            if (e.Handled || _vp == null || _multi) return;
            var p = e.GetPosition(_clip);
            var el = Hit(p);
            if (el != null) _onTap(el);
        };
        // Right-click over any element opens the secondary action, and marks the event handled
        // once an element is found.
        _content.MouseRightButtonUp += (_, e) =>
        {
            if (e.Handled || _vp == null) return;
            var el = Hit(e.GetPosition(_clip));
            if (el != null)
            {
                e.Handled = true;
                _onSecondary(el);
            }
        };
        PreviewTouchDown += OnTouchDown;
        PreviewTouchMove += OnTouchMove;
        PreviewTouchUp += OnTouchUp;
        // A lost touch capture is treated like the contact lifting, so pinch state stays in step.
        LostTouchCapture += (_, e) => Forget(e.TouchDevice.Id);
        // Any key press clears multi-touch mode, so a flag left behind by a missed touch-up cannot
        // keep blocking taps.
        PreviewKeyDown += (_, _) => _multi = false;
        // Stops a pending long-press timer so it cannot fire after the board is gone.
        Unloaded += (_, _) => CancelHold();
    }

    /// <summary>
    /// Returns fill, stroke and glow colours per status. Glow is used as the label text colour for
    /// bound places in DrawOverlay. Statuses not listed fall to the last tuple.
    /// </summary>
    public static (uint Fill, uint Stroke, uint Glow) Colors(TableFloorStatus s) => s switch
    {
        TableFloorStatus.Free => (0xDBEAFEu, 0x2563EBu, 0x1E3A8Au),
        TableFloorStatus.Booked => (0xDBEAFEu, 0x15803Du, 0x1E3A8Au),
        TableFloorStatus.Arriving => (0xE5E7EBu, 0x4B5563u, 0x374151u),
        TableFloorStatus.Occupied => (0xE0F2FEu, 0x0284C7u, 0x0C4A6Eu),
        TableFloorStatus.Ordered => (0xFEF3C7u, 0xB45309u, 0x78350Fu),
        TableFloorStatus.Invoiced => (0xFFFBEBu, 0xD97706u, 0x92400Eu),
        _ => (0xFFFFFFu, 0x64748Bu, 0x1F2937u),
    };

    /// <summary>
    /// Mirrors how PlaceShape draws a status. The dot is solid in the stroke colour, except
    /// Invoiced, which uses its fill colour with a dotted outline, echoing the dashed invoiced
    /// outline.
    /// </summary>
    public static UIElement LegendItem(string text, TableFloorStatus status)
    {
        var (fill, stroke, _) = Colors(status);
        var dot = new Ellipse
        {
            Width = 12,
            Height = 12,
            Fill = Ux.Rgb(status == TableFloorStatus.Invoiced ? fill : stroke),
            Stroke = Ux.Rgb(stroke),
            StrokeThickness = 2,
            Margin = new Thickness(0, 0, 5, 0),
            VerticalAlignment = VerticalAlignment.Center,
        };
        if (status == TableFloorStatus.Invoiced) dot.StrokeDashArray = [1.5, 1.0];
        var row = Ux.Row(dot, Ux.Caption(text));
        row.Margin = new Thickness(0, 3, 12, 3);
        return row;
    }

    /// <summary>
    /// Uses the same colour as the hold halo and hold plate drawn in DrawOverlay.
    /// </summary>
    public static UIElement LegendAttention(string text)
    {
        var dot = new Ellipse
        {
            Width = 12,
            Height = 12,
            Fill = Ux.Rgb(0xDC2626u),
            Margin = new Thickness(0, 0, 5, 0),
            VerticalAlignment = VerticalAlignment.Center,
        };
        var row = Ux.Row(dot, Ux.Caption(text));
        row.Margin = new Thickness(0, 3, 12, 3);
        return row;
    }

    /// <summary>
    /// Posted to the dispatcher, and redraws only once a viewport exists. Redraw reads
    /// PosTheme.Current for its palettes.
    /// </summary>
    private void OnThemeChanged(object? sender, EventArgs e) => Dispatcher.BeginInvoke(() =>
    {
        if (_vp != null) Redraw();
    });

    private UIElement ZoomBar() => new StackPanel
    {
        Orientation = Orientation.Horizontal,
        HorizontalAlignment = HorizontalAlignment.Right,
        VerticalAlignment = VerticalAlignment.Top,
        Margin = new Thickness(0, 6, 6, 0),
        Children =
        {
            ZoomButton("−", _labels.ZoomOut, "pos-hall-scheme-zoom-out", () => ZoomBy(1 / ZoomStep)),
            ZoomButton("+", _labels.ZoomIn,  "pos-hall-scheme-zoom-in",  () => ZoomBy(ZoomStep)),
            ZoomButton("⤢ " + _labels.FitAll, _labels.FitAll, "pos-hall-scheme-fit", FitAll),
        },
    };

    /// <summary>
    /// Click is marked handled so it does not bubble on. OnDown separately ignores presses inside
    /// the zoom bar, so clicking a button neither pans nor arms a long-press.
    /// </summary>
    private static Button ZoomButton(string glyph, string name, string testId, Action onClick)
    {
        var b = new Button
        {
            Content = glyph,
            Margin = new Thickness(4, 0, 0, 0),
            ToolTip = name,
        };
        b.SetResourceReference(StyleProperty, "Pos.Button.Secondary");
        AutomationProperties.SetAutomationId(b, testId);
        AutomationProperties.SetName(b, name);
        b.Click += (_, e) =>
        {
            e.Handled = true;
            onClick();
        };
        return b;
    }

    /// <summary>
    /// Height comes from the explicit maximum if given, else 62% of the window height with a floor
    /// of 320. For example, a 1000 px window gives 620, a 400 px window gives 320, and no window
    /// gives 900 × 0.62 = 558.
    /// </summary>
    private void Layout(double width)
    {
        if (width <= 0) return;
        var window = Window.GetWindow(this);
        var winHeight = window?.ActualHeight;
        var screenHeight = winHeight is > 0 ? winHeight.Value : 900;
        _vp = FloorViewport.Of(_bounds, _minCell, width,
            _maxViewportHeight ?? Math.Max(320, screenHeight * 0.62));
        _clip.Height = _vp.ViewportHeight;
        // Picks the view in priority order: a named area that still resolves is focused, "" means
        // an explicit fit-all, then a user-moved stored view is kept, and otherwise the start view
        // is used. An area id that no longer resolves falls through to the stored view.
        _view = _memory.Area is { Length: > 0 } area
                && FloorAreas.FocusRect(_hall, area, _bottomPlates) is { } r
            ? _vp.Focus(r)
            : _memory.Area == ""
                ? _vp.Fit()
                : _memory.UserMoved && _memory.View is { } mine
                    ? _vp.Keep(mine)
                    : _vp.Start();
        Redraw();
    }

    /// <summary>
    /// Every user move stores the view and marks it as user-moved. Pan and zoom pass null, which
    /// clears any area focus. Chips are rebuilt when the area changes or when an area is given, so
    /// reselecting the same area still refreshes them.
    /// </summary>
    private void Remember(string? area = null)
    {
        _memory.View = _view;
        _memory.UserMoved = true;
        var was = _memory.Area;
        _memory.Area = area;
        if (was != area || area != null) RefreshAreaChips();
    }

    /// <summary>
    /// An area id without a focus rectangle, or a call made before layout, leaves the view
    /// unchanged.
    /// </summary>
    private void FocusArea(string id)
    {
        if (_vp is null || FloorAreas.FocusRect(_hall, id, _bottomPlates) is not { } r) return;
        _view = _vp.Focus(r);
        Remember(id);
        Redraw();
    }


    /// <summary>
    /// Rebuilt from scratch each time. The "all" chip is highlighted only when Area is "", and each
    /// area chip only when its id matches. The loop-local area variable gives each chip's callback
    /// its own id.
    /// </summary>
    private void RefreshAreaChips()
    {
        if (_areaChips is null) return;
        _areaChips.Children.Clear();
        _areaChips.Children.Add(Ux.Chip(_labels.FitAll, _memory.Area == "", "pos-hall-scheme-area-all", FitAll));
        for (var i = 0; i < _areas.Count; i++)
        {
            var area = _areas[i];
            _areaChips.Children.Add(Ux.Chip(
                FloorAreas.Label(area, i, _hall.Name),
                _memory.Area == area.Id,
                "pos-hall-scheme-area-" + area.Id,
                () => FocusArea(area.Id)));
        }
    }

    /// <summary>
    /// Zooms about the viewport centre, so the middle of what is visible stays in place.
    /// </summary>
    private void ZoomBy(double factor)
    {
        if (_vp == null) return;
        _view = _vp.ZoomAt(_view, _vp.ViewportWidth / 2, _vp.ViewportHeight / 2, factor);
        Remember();
        Redraw();
    }

    /// <summary>
    /// Stores "" rather than null, so later Layout calls fit the whole plan again instead of
    /// keeping an old view.
    /// </summary>
    private void FitAll()
    {
        if (_vp == null) return;
        _view = _vp.Fit();
        Remember("");
        Redraw();
    }

    /// <summary>
    /// The factor is 1.15 raised to the power notches, with 120 units per notch. One notch forward
    /// gives 1.15, one back gives about 0.87, and a 240 delta gives 1.3225. The event is handled so
    /// a parent does not scroll as well.
    /// </summary>
    private void OnWheel(object sender, MouseWheelEventArgs e)
    {
        if (_vp == null) return;
        e.Handled = true;
        var p = e.GetPosition(_clip);
        _view = _vp.ZoomAt(_view, p.X, p.Y, Math.Pow(1.15, e.Delta / 120.0));
        Remember();
        Redraw();
    }

    /// <summary>
    /// Press position in clip coordinates, or null when no press is being tracked. Pans are
    /// computed from _downView using the total delta since the press, so rounding does not
    /// accumulate across moves.
    /// </summary>
    private Point? _down;
    private FloorView _downView;
    private bool _panning;

    /// <summary>
    /// Dead touch devices are pruned first. A real mouse press with no touches left clears a stale
    /// multi-touch flag. Presses during a pinch or on the zoom bar are ignored.
    /// </summary>
    private void OnDown(object sender, MouseButtonEventArgs e)
    {
        PruneTouches();
        if (e.StylusDevice == null && _touches.Count == 0) _multi = false;
        if (_vp == null || _pinch is not null || _multi
            || IsInZoomBar(e.OriginalSource)) return;
        _down = e.GetPosition(_clip);
        _downView = _view;
        _panning = false;
        CancelHold();
        // The long-press is armed only for presses without a stylus device, so presses promoted
        // from touch or pen do not start this timer.
        if (e.StylusDevice == null && Hit(_down.Value) is { } el) ArmHold(el);
    }

    /// <summary>
    /// When the timer fires, it gives up if the press ended, a pan or pinch started, the board is
    /// hidden, the button is up, or the pointer moved more than 12 px on either axis.
    /// </summary>
    private void ArmHold(FloorElement el)
    {
        _hold = new DispatcherTimer(DispatcherPriority.Input, Dispatcher)
        {
            Interval = PosTouch.HoldDelay,
        };
        _hold.Tick += (_, _) =>
        {
            CancelHold();
            if (_down is not { } start || _panning || _pinch is not null || _multi
                || !IsVisible || Mouse.LeftButton != MouseButtonState.Pressed) return;
            var p = Mouse.GetPosition(_clip);
            if (Math.Abs(p.X - start.X) > 12
                || Math.Abs(p.Y - start.Y) > 12) return;
            // Mouse capture held by the board or a descendant is released. Clearing _down stops
            // the following moves from panning, and the next left-up is swallowed so releasing
            // after the long-press is not also a tap.
            if (Mouse.Captured is UIElement captor && (captor == this || IsAncestorOf(captor)))
                captor.ReleaseMouseCapture();
            _down = null;
            PosTouch.SwallowNextLeftUp();
            _onSecondary(el);
        };
        _hold.Start();
    }

    private void CancelHold()
    {
        _hold?.Stop();
        _hold = null;
    }

    /// <summary>
    /// Panning starts once the horizontal plus vertical movement reaches 6 px. For example, 4 px
    /// right and 3 px down gives 7, so the pan starts. Capturing the mouse keeps moves arriving
    /// when the pointer leaves the board.
    /// </summary>
    private void OnMove(object sender, MouseEventArgs e)
    {
        if (_vp == null || _down is not { } start
            || e.LeftButton != MouseButtonState.Pressed || _pinch is not null) return;
        var p = e.GetPosition(_clip);
        if (!_panning)
        {
            if (Math.Abs(p.X - start.X) + Math.Abs(p.Y - start.Y) < 6) return;
            _panning = true;
            CancelHold();
            CaptureMouse();
            Cursor = Cursors.SizeAll;
        }
        // Only the offset is applied here. The view is not saved to memory until OnUp.
        _view = _vp.PanBy(_downView, p.X - start.X, p.Y - start.Y);
        ApplyOffset();
    }

    /// <summary>
    /// After a pan, the preview mouse-up is marked handled. That keeps target buttons from clicking
    /// and stops the canvas fallback tap.
    /// </summary>
    private void OnUp(object sender, MouseButtonEventArgs e)
    {
        CancelHold();
        if (_panning)
        {
            e.Handled = true;
            ReleaseMouseCapture();
            Cursor = null;
            Remember();
        }
        _down = null;
        _panning = false;
    }

    /// <summary>
    /// Live contact positions and devices, keyed by touch id. _pinch holds the previous finger
    /// distance and midpoint. _multi stays set from the second contact until a later first contact,
    /// a key press, or a touch-free mouse press clears it.
    /// </summary>
    private readonly Dictionary<int, Point> _touches = [];
    private readonly Dictionary<int, TouchDevice> _devices = [];
    private (double Dist, Point Mid)? _pinch;
    private bool _multi;
    private DispatcherTimer? _hold;

    /// <summary>
    /// A single touch is left unhandled so it can be promoted to mouse events for taps and pans. A
    /// second contact marks the event handled, enters multi mode and records the pinch baseline.
    /// </summary>
    private void OnTouchDown(object? sender, TouchEventArgs e)
    {
        PruneTouches();
        if (_touches.Count == 0) _multi = false;
        _touches[e.TouchDevice.Id] = e.GetTouchPoint(_clip).Position;
        _devices[e.TouchDevice.Id] = e.TouchDevice;
        if (_touches.Count < 2) return;
        e.Handled = true;
        if (!_multi) BeginMulti();
        _pinch = PinchOf();
    }

    /// <summary>
    /// Cancels any mouse pan and long-press, and drops mouse capture. Every active, uncaptured
    /// touch device is then captured to the board, so finger moves keep arriving even outside it.
    /// </summary>
    private void BeginMulti()
    {
        _multi = true;
        _down = null;
        CancelHold();
        if (_panning) { Cursor = null; _panning = false; }
        if (Mouse.Captured is UIElement captor && (captor == this || IsAncestorOf(captor)))
            captor.ReleaseMouseCapture();
        foreach (var d in _devices.Values)
            if (d.IsActive && d.Captured == null) d.Capture(this);
    }

    /// <summary>
    /// The zoom factor is the ratio of the new finger distance to the previous one. For example,
    /// fingers 100 px apart moving to 150 px give 1.5 about the new midpoint, then the view pans by
    /// the midpoint shift.
    /// </summary>
    private void OnTouchMove(object? sender, TouchEventArgs e)
    {
        if (!_touches.ContainsKey(e.TouchDevice.Id)) return;
        _touches[e.TouchDevice.Id] = e.GetTouchPoint(_clip).Position;
        if (_multi) e.Handled = true;
        if (_vp == null || _pinch is not { } prev || _touches.Count < 2) return;
        var now = PinchOf();
        // A previous distance of 1 px or less uses a factor of 1, so near-coincident fingers
        // cannot produce a huge zoom.
        var factor = prev.Dist > 1 ? now.Dist / prev.Dist : 1;
        _view = _vp.ZoomAt(_view, now.Mid.X, now.Mid.Y, factor);
        _view = _vp.PanBy(_view, now.Mid.X - prev.Mid.X, now.Mid.Y - prev.Mid.Y);
        _pinch = now;
        Remember();
        Redraw();
    }

    /// <summary>
    /// In multi mode the promoted left-up is swallowed, so lifting the fingers after a pinch does
    /// not tap an element.
    /// </summary>
    private void OnTouchUp(object? sender, TouchEventArgs e)
    {
        Forget(e.TouchDevice.Id);
        if (_multi)
        {
            e.Handled = true;
            PosTouch.SwallowNextLeftUp();
        }
    }

    /// <summary>
    /// When a tracked contact goes, an active pinch is rebased on the remaining contacts if at
    /// least two are left, or ended otherwise. This way the next move measures against fresh
    /// positions and does not jump.
    /// </summary>
    private void Forget(int id)
    {
        _devices.Remove(id);
        if (!_touches.Remove(id)) return;
        _pinch = _pinch is not null && _touches.Count >= 2 ? PinchOf() : null;
    }

    /// <summary>
    /// Forgets devices that are no longer active, for example when their up event was never seen.
    /// It then drops positions whose device is already gone.
    /// </summary>
    private void PruneTouches()
    {
        foreach (var (id, d) in _devices.ToArray())
            if (!d.IsActive) Forget(id);
        foreach (var id in _touches.Keys.Where(id => !_devices.ContainsKey(id)).ToArray())
            _touches.Remove(id);
    }

    /// <summary>
    /// Uses the first two contacts in dictionary order and needs at least two, which every caller
    /// checks. For example, (0,0) and (30,40) give distance 50 and midpoint (15,20).
    /// </summary>
    private (double Dist, Point Mid) PinchOf()
    {
        var pts = _touches.Values.Take(2).ToArray();
        var dx = pts[1].X - pts[0].X;
        var dy = pts[1].Y - pts[0].Y;
        return (Math.Sqrt(dx * dx + dy * dy),
            new Point((pts[0].X + pts[1].X) / 2, (pts[0].Y + pts[1].Y) / 2));
    }

    public void HideZoomBar() => _zoomBar.Visibility = Visibility.Collapsed;

    private bool IsInZoomBar(object? source)
        => source is Visual v && _zoomBar.IsAncestorOf(v);

    /// <summary>
    /// Converts the clip point to plan cells. The 22 px tolerance is expressed in cells, so at a
    /// scale of 44 px per cell it becomes 0.5 cells.
    /// </summary>
    private FloorElement? Hit(Point p)
    {
        if (_vp == null) return null;
        var (cx, cy) = _vp.ToCells(_view, p.X, p.Y);
        return FloorGeometry.HitTest(_order, cx, cy, 22.0 / _view.Scale);
    }

    private void ApplyOffset()
    {
        _pan.X = _view.OffsetX;
        _pan.Y = _view.OffsetY;
    }

    /// <summary>
    /// Layer order matters because later children sit on top. Area fills and edges come first, then
    /// shapes, area labels, overlays, place buttons, and last the order-plate buttons. Palettes are
    /// reread from the current theme on every call.
    /// </summary>
    private void Redraw()
    {
        _decor = FloorDecorPalette.Of(PosTheme.Current);
        _areaColors = AreaColorsOf(PosTheme.Current);
        _content.Children.Clear();
        _orderPlates.Clear();
        ApplyOffset();
        if (_multiArea) DrawAreas();
        foreach (var el in _order) DrawShape(el);
        if (_multiArea) DrawAreaLabels();
        foreach (var el in _order) DrawOverlay(el);
        foreach (var el in _order) if (el.IsBoundPlace) AddTarget(el);
        foreach (var (el, r, text) in _orderPlates) AddOrderTarget(el, r, text);
    }

    /// <summary>
    /// The button is at least 48×40 and centred on the plate. For example, a 30×20 plate gets a
    /// 48×40 button starting 9 px left of and 10 px above it. Clicks are ignored in multi-touch
    /// mode.
    /// </summary>
    private void AddOrderTarget(FloorElement el, Rect r, string text)
    {
        const double minW = 48, minH = 40;
        var h = Math.Max(minH, r.Height);
        var w = Math.Max(minW, r.Width);
        var t = new Button
        {
            Width = w,
            Height = h,
            Cursor = Cursors.Hand,
            ToolTip = text,
            Focusable = true,
        };
        Target(t);
        AutomationProperties.SetAutomationId(t, "pos-table-floor-order-" + el.Id);
        AutomationProperties.SetName(t, text);
        t.Click += (_, _) =>
        {
            if (!_multi) _onOrderTap?.Invoke(el);
        };
        Place(t, r.X + r.Width / 2 - w / 2, r.Y + r.Height / 2 - h / 2);
        _content.Children.Add(t);
    }

    /// <summary>
    /// Masking with 0xFFFFFF keeps only the low 24 bits of each theme colour, which drops the top
    /// byte before they are passed to FloorAreaColors.
    /// </summary>
    private static FloorAreaColors AreaColorsOf(DravaTraTheme t)
        => t.Base == "dark"
            ? FloorAreaColors.Dark(t.BgPanel & 0xFFFFFFu, t.BgSurface & 0xFFFFFFu, t.BorderStrong & 0xFFFFFFu, t.TextMuted & 0xFFFFFFu)
            : FloorAreaColors.Light(t.BgSurface & 0xFFFFFFu);

    /// <summary>
    /// Sets the clip background to the street colour. All fills are drawn before any edges, so an
    /// adjacent area's fill cannot cover a border.
    /// </summary>
    private void DrawAreas()
    {
        _clip.Background = Ux.Rgb(_areaColors.Street);
        foreach (var area in _areas)
        {
            var fill = new Rectangle
            {
                Width = area.W * _view.Scale,
                Height = area.H * _view.Scale,
                IsHitTestVisible = false,
                Fill = Ux.Rgb(area.IsOutdoor ? _areaColors.OutdoorFill : _areaColors.IndoorFill),
            };
            Place(fill, Sx(area.X), Sy(area.Y));
            _content.Children.Add(fill);
        }
        foreach (var area in _areas)
        {
            // Outdoor edges are max(1, 0.08 × scale) and indoor edges max(1.5, 0.12 × scale), so
            // at scale 40 they are 3.2 and 4.8 px.
            var border = area.IsOutdoor ? Math.Max(1, 0.08 * _view.Scale) : Math.Max(1.5, 0.12 * _view.Scale);
            var edge = new Rectangle
            {
                Width = area.W * _view.Scale + border,
                Height = area.H * _view.Scale + border,
                StrokeThickness = border,
                IsHitTestVisible = false,
                Stroke = Ux.Rgb(area.IsOutdoor ? _areaColors.OutdoorStroke : _areaColors.IndoorStroke),
            };
            if (area.IsOutdoor) edge.StrokeDashArray = [4.0, 3.0];
            // A WPF Rectangle draws its stroke inside its bounds. Growing the rectangle by the
            // border width and shifting it by half centres the stroke on the area outline.
            Place(edge, Sx(area.X) - border / 2, Sy(area.Y) - border / 2);
            _content.Children.Add(edge);
        }
    }

    private static void Place(FrameworkElement fe, double left, double top)
    {
        Canvas.SetLeft(fe, left);
        Canvas.SetTop(fe, top);
    }

    /// <summary>
    /// Unknown kinds use the Unknown decor style. Bindable kinds use the place's status shape, or a
    /// default view when the place has no entry. All other kinds use decor chosen by kind.
    /// </summary>
    private void DrawShape(FloorElement el)
    {
        var w = el.W * _view.Scale;
        var h = el.H * _view.Scale;
        FrameworkElement shape;
        if (!el.IsKnownKind)
            shape = Decor(_decor.Style(FloorDecor.Unknown, el.ResolvedKind), w, h);
        else if (el.IsBindable)
        {
            var pv = _places.GetValueOrDefault(el.Id)?.View ?? new TableFloorView(default, []);
            shape = PlaceShape(el, w, h, pv);
        }
        else
            shape = Decor(_decor.Style(FloorDecor.Of(el.ResolvedKind), el.ResolvedKind), w, h);
        shape.Width = w;
        shape.Height = h;
        shape.IsHitTestVisible = false;
        // Rotation is about the element's centre. Shapes are not hit-testable; taps go through the
        // target buttons and the geometric hit test instead.
        if (el.Rotation is { } deg && deg != 0)
            shape.RenderTransform = new RotateTransform(deg, w / 2, h / 2);
        Place(shape, Sx(el.X), Sy(el.Y));
        _content.Children.Add(shape);
    }

    /// <summary>
    /// Stroke width is 5% of the smaller side, clamped to 1.5–3 and doubled for Booked. For
    /// example, 40×80 gives 2 (4 when booked) and 200×200 gives 3.
    /// </summary>
    private static FrameworkElement PlaceShape(FloorElement el, double w, double h, TableFloorView view)
    {
        var (fill, stroke, _) = Colors(view.Status);
        var sw = Math.Min(w, h) * 0.05;
        sw = Math.Clamp(sw, 1.5, 3);
        if (view.Status == TableFloorStatus.Booked) sw *= 2;
        // StrokeDashArray is measured in multiples of the stroke thickness, so dividing by sw
        // keeps the invoiced dashes about 6 px long with 4 px gaps.
        DoubleCollection? dash = view.Status == TableFloorStatus.Invoiced ? [6.0 / sw, 4.0 / sw] : null;
        Shape Outline(Shape s)
        {
            s.Fill = Ux.Rgb(fill);
            s.Stroke = Ux.Rgb(stroke);
            s.StrokeThickness = sw;
            if (dash != null) s.StrokeDashArray = dash;
            return s;
        }
        switch (el.ResolvedKind)
        {
            case "room":
                return Outline(new Rectangle());
            // A bed is an outlined frame plus a seat band inset 12% from the sides, 20% of the
            // height, placed near the top and coloured from SeatOf.
            case "bed":
            {
                var r = Math.Min(w, h) * 0.12;
                var stage = new Canvas();
                var frame = Outline(new Rectangle { RadiusX = r, RadiusY = r, Width = w, Height = h });
                var seat = new Rectangle { Width = w * 0.76, Height = h * 0.20, RadiusX = r, RadiusY = r, Fill = Ux.Rgb(SeatOf(view.Status)) };
                Canvas.SetLeft(seat, w * 0.12);
                Canvas.SetTop(seat, h * 0.06);
                stage.Children.Add(frame);
                stage.Children.Add(seat);
                return stage;
            }
            default:
            if (!el.IsRound)
            {
                var r = Math.Min(w, h) * 0.12;
                return Outline(new Rectangle { RadiusX = r, RadiusY = r });
            }
            return Outline(new Ellipse());
        }
    }

    private static uint SeatOf(TableFloorStatus s) => s switch
    {
        TableFloorStatus.Free => 0xBFDBFEu,
        TableFloorStatus.Booked => 0xBFDBFEu,
        TableFloorStatus.Arriving => 0xD1D5DBu,
        TableFloorStatus.Occupied => 0xBAE6FDu,
        TableFloorStatus.Ordered => 0xFDE68Au,
        TableFloorStatus.Invoiced => 0xFEF3C7u,
        _ => 0xE5E7EBu,
    };

    /// <summary>
    /// A transparent style yields an empty canvas. A plain style returns the bare shape, which
    /// DrawShape sizes. With Steps above 1, the shape is wrapped in a canvas and crossed by Steps −
    /// 1 lines that split the height into equal bands.
    /// </summary>
    private static FrameworkElement Decor(FloorDecorStyle st, double w, double h)
    {
        if (st.Transparent) return new Canvas();
        var rect = (Shape)(st.Ellipse ? new Ellipse() : new Rectangle());
        rect.Fill = Ux.Rgb(st.Fill);
        if (st.Stroke is { } sc)
        {
            rect.Stroke = Ux.Rgb(sc);
            rect.StrokeThickness = 1.5;
            if (st.Dashed) rect.StrokeDashArray = [3.0, 2.0];
        }
        if (st.Steps <= 1) return rect;
        var stage = new Canvas();
        rect.Width = w;
        rect.Height = h;
        stage.Children.Add(rect);
        for (var i = 1; i < st.Steps; i++)
        {
            // For example, Steps 4 at h 80 draws lines at y 20, 40 and 60.
            var line = new Line { X1 = 0, X2 = w, Y1 = h * i / st.Steps, Y2 = h * i / st.Steps, StrokeThickness = 1 };
            if (st.Stroke is { } c2) line.Stroke = Ux.Rgb(c2);
            else line.SetResourceReference(Shape.StrokeProperty, "Pos.TextMuted");
            stage.Children.Add(line);
        }
        return stage;
    }

    public sealed record Labels(string ZoomIn, string ZoomOut, string FitAll, string Bar, string Kitchen);

    /// <summary>
    /// Mutable state the caller passes in; Area is null for no area focus and "" for an explicit
    /// fit-all.
    /// </summary>
    public sealed class ViewMemory
    {
        public string? HallId;
        public FloorView? View;
        public bool UserMoved;
        public string? Area;
    }

    /// <summary>
    /// The font is capped at 22 and the label is dropped below 12. An oversized label shrinks in
    /// proportion. For example, size 20 measuring 150 px against a 100 px limit becomes 13.3. The
    /// same label measuring 200 px would need 10, so null is returned.
    /// </summary>
    private static TextBlock? FitLabel(string text, double maxWidth, double wantPx, uint? color)
    {
        var size = Math.Min(wantPx, 22);
        if (size < 12) return null;
        var tb = new TextBlock { Text = text, FontSize = size, IsHitTestVisible = false, TextWrapping = TextWrapping.Wrap };
        tb.SetResourceReference(TextBlock.FontFamilyProperty, "Pos.Font.Ui");
        tb.SetResourceReference(TextBlock.FontWeightProperty, "Pos.Weight.Bold");
        if (color is { } c) tb.Foreground = Ux.Rgb(c);
        else tb.SetResourceReference(TextBlock.ForegroundProperty, "Pos.TextMuted");
        tb.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
        if (tb.DesiredSize.Width > maxWidth && tb.DesiredSize.Width > 0)
        {
            size *= maxWidth / tb.DesiredSize.Width;
            if (size < 12) return null;
            tb.FontSize = size;
            tb.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
        }
        return tb;
    }

    /// <summary>
    /// Positions come from the element's bounding box, so rotated elements are covered too. Room
    /// labels sit at the top left at 22% of the smaller side. Other labels are centred at 38%.
    /// Bound places use their status glow colour, others the muted theme colour.
    /// </summary>
    private void DrawOverlay(FloorElement el)
    {
        var place = el.IsBoundPlace ? _places.GetValueOrDefault(el.Id) : null;
        var aabb = FloorGeometry.ElementAabb(el);
        var x1 = Sx(aabb.X0);
        var y1 = Sy(aabb.Y0);
        var x2 = Sx(aabb.X1);
        var y2 = Sy(aabb.Y1);
        var w = x2 - x1;
        var h = y2 - y1;
        var label = !string.IsNullOrWhiteSpace(el.Label)
            ? el.Label
            : FloorGeometry.DefaultLabel(el, _labels.Bar, _labels.Kitchen);
        var bound = el.IsBindable && el.IsKnownKind;
        var tone = bound ? Colors((place?.View ?? new TableFloorView(default, [])).Status).Glow : (uint?)null;
        if (label != null && (bound || FloorDecor.ShowsLabel(el.ResolvedKind)))
        {
            if (el.ResolvedKind == "room")
            {
                if (FitLabel(label, w * 0.9, Math.Min(w, h) * 0.22, tone) is { } h1)
                {
                    Place(h1, x1 + 4, y1 + 3);
                    _content.Children.Add(h1);
                }
            }
            else if (FitLabel(label, w * 0.9, Math.Min(w, h) * 0.38, tone) is { } hb)
            {
                Place(hb, x1 + (w - hb.DesiredSize.Width) / 2, y1 + (h - hb.DesiredSize.Height) / 2);
                _content.Children.Add(hb);
            }
        }
        // Only bound places with an entry get halos, rings, plates and badges.
        if (place == null) return;

        var view = place.View;
        // Badge radius is 30% of the smaller side, clamped to 8–11. For example, a 20 px box gives
        // 8.
        var badgeR = Math.Clamp(Math.Min(w, h) * 0.30, 8, 11);
        if (place.HoldLabel is { } hold)
        {
            var halo = new Rectangle
            {
                Width = w + 8,
                Height = h + 8,
                RadiusX = 8,
                RadiusY = 8,
                Stroke = Ux.Rgb(0xDC2626u),
                StrokeThickness = 2.5,
                IsHitTestVisible = false,
            };
            Place(halo, x1 - 4, y1 - 4);
            _content.Children.Add(halo);
            Plate(hold, x1 + w / 2, y2 + 6, above: false, fill: 0xDC2626u, textColor: 0xFFFFFFu, stroke: null);
        }
        if (place.Selected)
        {
            var ring = new Rectangle
            {
                Width = w + 10,
                Height = h + 10,
                RadiusX = 9,
                RadiusY = 9,
                StrokeThickness = 3,
                IsHitTestVisible = false,
            };
            ring.SetResourceReference(Shape.StrokeProperty, "Pos.Accent");
            Place(ring, x1 - 5, y1 - 5);
            _content.Children.Add(ring);
        }
        // A hold hides both the order plate and the amount plate. The order plate takes precedence
        // over the amount, and it is only registered for a tap button when an order callback
        // exists.
        if (place.OrderLabel is { } order && place.HoldLabel == null)
        {
            var plate = Plate(order, x1 + w / 2, y2 + 6, above: false, fill: 0x2563EBu, textColor: 0xFFFFFFu, stroke: null, large: true);
            if (_onOrderTap is not null)
                _orderPlates.Add((el, new Rect(Canvas.GetLeft(plate), Canvas.GetTop(plate),
                    plate.DesiredSize.Width, plate.DesiredSize.Height), order));
        }
        else if (place.AmountLabel is { } money && place.HoldLabel == null)
        {
            Plate(money, x1 + w / 2, y2 + 6, above: false, fill: 0x2563EBu, textColor: 0xFFFFFFu, stroke: null);
        }
        // The soon-reservation bell is placed above the element and raises topY, so the
        // reservation plate stacks above the bell instead of overlapping it.
        var topY = y1;
        if (view.Badges.Contains(TableFloorBadge.ReservationSoon))
        {
            var ay = y1 - badgeR - 2;
            Glyph(x1 + w / 2, ay, badgeR, 0xDC2626u, "🔔");
            topY = ay - badgeR;
        }
        if (place.ReservationBadge is { } reservedBy)
        {
            // The reservation plate uses the light styling only while the place is reserved and
            // not arriving.
            var current = view.Badges.Contains(TableFloorBadge.Reserved) && !view.Badges.Contains(TableFloorBadge.Arriving);
            Plate(reservedBy, x1 + w / 2, topY - 2, above: true, fill: current ? 0xFFFBEBu : 0xB45309u,
                textColor: current ? 0x92400Eu : 0xFFFFFFu, stroke: current ? 0xD97706u : null);
        }
        // Badge corners are fixed: blocked or attention at top right (blocked wins), ready-to-pay
        // at bottom left, and waiter initials at bottom right, cut to two characters.
        if (view.Badges.Contains(TableFloorBadge.Blocked)) Glyph(x2, y1, badgeR, 0x4B5563u, "⛔");
        else if (view.Badges.Contains(TableFloorBadge.NeedsAttention)) Glyph(x2, y1, badgeR, 0x0369A1u, "🧹");
        if (view.Badges.Contains(TableFloorBadge.ReadyToPay)) Glyph(x1, y2, badgeR, 0x15803Du, "✓");
        if (place.WaiterInitials is { Length: > 0 } initials)
            Glyph(x2, y2, badgeR, WaiterColor(initials), initials.Length > 2 ? initials[..2] : initials);
    }

    /// <summary>
    /// Hashes the string with multiplier 31. Because + binds tighter than &amp;, each step masks
    /// the sum to a non-negative int. Equal initials therefore always get the same colour.
    /// </summary>
    private static uint WaiterColor(string seed)
    {
        var h = 0;
        foreach (var c in seed) h = h * 31 + c & 0x7FFFFFFF;
        // The hue sector comes from hash mod 360. Chroma 0.341 and offset m = 0.209 keep every
        // channel between 0.209 and 0.55, which is 53 to 140 after scaling by 255.
        var hue = h % 360 / 60.0;
        const double ch = 0.341;
        var x = ch * (1 - Math.Abs(hue % 2 - 1));
        const double m = 0.55 - ch;
        // For example, "A" hashes to 65, giving hue 1.083 and sector 1. Then x = 0.341 × (1 −
        // 0.083) ≈ 0.313, so the channels are (133, 140, 53).
        var (r, g, b) = (int)hue switch
        {
            0 => (ch, x, 0.0), 1 => (x, ch, 0.0), 2 => (0.0, ch, x),
            3 => (0.0, x, ch), 4 => (x, 0.0, ch), _ => (ch, 0.0, x),
        };
        return (uint)Math.Round((r + m) * 255) << 16 | (uint)Math.Round((g + m) * 255) << 8
            | (uint)Math.Round((b + m) * 255);
    }

    /// <summary>
    /// Draws a filled circle of radius r centred on (cx, cy) with a surface-coloured rim. The glyph
    /// font is about 1.05 r, and the text is centred using its measured size.
    /// </summary>
    private void Glyph(double cx, double cy, double r, uint fill, string glyph, uint textColor = 0xFFFFFF)
    {
        var dot = new Ellipse
        {
            Width = r * 2,
            Height = r * 2,
            Fill = Ux.Rgb(fill),
            StrokeThickness = 1.5,
            IsHitTestVisible = false,
        };
        dot.SetResourceReference(Shape.StrokeProperty, "Pos.BgSurface");
        Place(dot, cx - r, cy - r);
        _content.Children.Add(dot);
        var tb = new TextBlock
        {
            Text = glyph,
            FontSize = r * 1.05,
            Foreground = Ux.Rgb(textColor),
            IsHitTestVisible = false,
        };
        tb.SetResourceReference(TextBlock.FontFamilyProperty, "Pos.Font.Ui");
        tb.SetResourceReference(TextBlock.FontWeightProperty, "Pos.Weight.Bold");
        tb.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
        Place(tb, cx - tb.DesiredSize.Width / 2, cy - tb.DesiredSize.Height / 2);
        _content.Children.Add(tb);
    }

    /// <summary>
    /// Measured before placement so it can be centred on cx, and hung above y when above is set.
    /// DrawOverlay reads the returned plate's position and size to size the order tap target.
    /// </summary>
    private Border Plate(string text, double cx, double y, bool above, uint fill, uint textColor, uint? stroke,
        bool large = false)
    {
        var tb = new TextBlock { Text = text, Foreground = Ux.Rgb(textColor) };
        tb.SetResourceReference(TextBlock.FontFamilyProperty, "Pos.Font.Ui");
        tb.SetResourceReference(TextBlock.FontSizeProperty, large ? "Pos.FontSize.Body" : "Pos.FontSize.Caption");
        tb.SetResourceReference(TextBlock.FontWeightProperty, "Pos.Weight.Bold");
        var plate = new Border
        {
            Child = tb,
            Background = Ux.Rgb(fill),
            BorderBrush = stroke is { } s ? Ux.Rgb(s) : null,
            BorderThickness = new Thickness(stroke is null ? 0 : 1.5),
            Padding = large ? new Thickness(10, 3, 10, 3) : new Thickness(6, 1, 6, 1),
            IsHitTestVisible = false,
        };
        plate.SetResourceReference(Border.CornerRadiusProperty, "Pos.Radius.Badge");
        plate.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
        Place(plate, cx - plate.DesiredSize.Width / 2, above ? y - plate.DesiredSize.Height : y);
        _content.Children.Add(plate);
        return plate;
    }

    /// <summary>
    /// A transparent button covers the element's bounding box, at least 1×1. Its tooltip and
    /// automation name come from the place description, falling back to the label and then the id.
    /// </summary>
    private void AddTarget(FloorElement el)
    {
        _places.TryGetValue(el.Id, out var place);
        var aabb = FloorGeometry.ElementAabb(el);
        var x1 = Sx(aabb.X0);
        var y1 = Sy(aabb.Y0);
        var w = (aabb.X1 - aabb.X0) * _view.Scale;
        var h = (aabb.Y1 - aabb.Y0) * _view.Scale;
        var t = new Button
        {
            Width = Math.Max(1, w),
            Height = Math.Max(1, h),
            Cursor = Cursors.Hand,
            ToolTip = place?.Description,
            Focusable = true,
        };
        Target(t);
        AutomationProperties.SetAutomationId(t, "pos-hall-scheme-el-" + el.Id);
        AutomationProperties.SetName(t, place?.Description ?? el.Label ?? el.Id);
        t.Click += (_, _) =>
        {
            if (!_multi) _onTap(el);
        };
        // Marking the right-click handled here keeps the canvas fallback from opening the
        // secondary action a second time.
        t.MouseRightButtonUp += (_, e) =>
        {
            e.Handled = true;
            _onSecondary(el);
        };
        Place(t, x1, y1);
        _content.Children.Add(t);
    }

    /// <summary>
    /// Removes every visible part of the style, including hover, press and padding, so the button
    /// adds only focus and click handling over the drawing.
    /// </summary>
    private static void Target(Button t)
    {
        t.SetResourceReference(StyleProperty, "Pos.Button.Quiet");
        t.MinWidth = 0;
        t.MinHeight = 0;
        t.Padding = new Thickness(0);
        t.BorderThickness = new Thickness(0);
        t.Background = Brushes.Transparent;
        PosVisual.SetHoverBackground(t, Brushes.Transparent);
        PosVisual.SetHoverBorderBrush(t, Brushes.Transparent);
        t.SetValue(PosVisual.PressedBackgroundProperty, Brushes.Transparent);
        t.SetValue(PosVisual.PressedBorderBrushProperty, Brushes.Transparent);
        t.SetValue(PosVisual.HoverEffectProperty, null);
        t.SetValue(PosVisual.PressTransformProperty, null);
    }
}
