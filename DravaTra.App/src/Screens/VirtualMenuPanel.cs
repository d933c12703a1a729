using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using DravaTra.App.Session;
using DravaTra.App.Strings;
using DravaTra.App.Ui;

namespace DravaTra.App.Screens;

/// <summary>
/// Virtualizing menu panel: realizes only the rows inside the enclosing scroll
/// viewer's viewport, laid out as tiles or as a list.
/// </summary>
internal sealed class VirtualMenuPanel : Panel
{
    private readonly VirtualMenuRealizer<UIElement> _realizer;
    private readonly bool _tiles;
    private readonly double _cell;
    private readonly Func<VirtualRow, UIElement> _build;
    private readonly Action<UIElement> _release;
    private ScrollViewer? _scroll;

    /// <summary>Column count of the list layout for the available width; without it
    /// the list keeps one column.</summary>
    private readonly Func<double, int>? _listColumns;

    public VirtualMenuPanel(
        System.Func<int, IReadOnlyList<VirtualRow>> plan,
        bool tiles,
        double cell,
        Func<VirtualRow, UIElement> build,
        Action<UIElement> release,
        Dictionary<string, double> shapes,
        Func<VirtualRow, double> fallback,
        Func<double, int>? listColumns = null)
    {
        _listColumns = listColumns;
        _realizer = new VirtualMenuRealizer<UIElement>(plan, shapes, fallback);
        _tiles = tiles;
        _cell = cell;
        _build = build;
        _release = release;
        // The ancestor scroll viewer only exists once the panel is loaded. Unloaded drops the
        // subscription so a detached panel stops reacting to scrolling.
        Loaded += (_, _) => { Attach(); InvalidateMeasure(); };
        Unloaded += (_, _) => Detach();
    }

    /// <summary>Reports the realized and total row counts after each measure.</summary>
    public Action<int /* realized */, int /* total */>? Status { get; set; }

    private void Attach()
    {
        // Detach first so repeated calls never subscribe twice.
        Detach();
        for (var p = VisualTreeHelper.GetParent(this); p != null; p = VisualTreeHelper.GetParent(p))
            if (p is ScrollViewer sv) { _scroll = sv; sv.ScrollChanged += OnScrollChanged; return; }
    }

    private void Detach()
    {
        if (_scroll is not null) _scroll.ScrollChanged -= OnScrollChanged;
        _scroll = null;
    }

    /// <summary>A vertical-offset or viewport change re-measures when the realizer
    /// needs it; horizontal offset changes are ignored.</summary>
    private void OnScrollChanged(object sender, ScrollChangedEventArgs e)
    {
        // ScrollChanged bubbles up from nested scroll viewers. Only the attached viewer's own
        // events count.
        if (e.OriginalSource != _scroll || _scroll is null) return;
        if (e.VerticalChange == 0 && e.ViewportHeightChange == 0 && e.ViewportWidthChange == 0) return;
        if (_realizer.NeedsMeasure(_scroll.VerticalOffset, Viewport())) InvalidateMeasure();
    }

    private double Viewport()
    {
        var s = _scroll;
        // Falls back to ActualHeight, then to the primary screen height, until the viewer has been
        // laid out.
        if (s is not null && s.ViewportHeight > 0) return s.ViewportHeight;
        if (s is not null && s.ActualHeight > 0) return s.ActualHeight;
        return SystemParameters.PrimaryScreenHeight;
    }

    /// <summary>Focused or captured rows are pinned OUT of the recycle pool — pressed
    /// feedback can't race with release.</summary>
    private static bool Pinned(UIElement el) => el.IsKeyboardFocusWithin || el.IsMouseCaptureWithin || el.IsStylusCaptureWithin;

    protected override Size MeasureOverride(Size available)
    {
        if (_scroll is null) Attach();
        // Under infinite width the viewer's width minus this panel's margins is used, e.g. 800 −
        // 12 − 12 = 776.
        var width = double.IsInfinity(available.Width)
            ? Math.Max(0, (_scroll?.ViewportWidth ?? ActualWidth) - Margin.Left - Margin.Right)
            : available.Width;
        // The list keeps at least one column even if the callback returns 0 or less.
        var columns = _tiles ? TakingVirtualMenu.Columns(width, _cell) : Math.Max(1, _listColumns?.Invoke(width) ?? 1);
        // Infinite height lets each row report its natural height to the realizer.
        var child = new Size(width, double.PositiveInfinity);

        // Realize the rows in view; a returned offset corrects the scroll position.
        double? correct = _realizer.Realize(
            columns,
            _scroll?.VerticalOffset ?? 0,
            Viewport(),
            row =>
            {
                var el = _build(row);
                InternalChildren.Add(el);
                return el;
            },
            (_, el) => { InternalChildren.Remove(el); _release(el); },
            el => { el.Measure(child); return el.DesiredSize.Height; },
            Pinned);
        if (correct is { } offset) _scroll?.ScrollToVerticalOffset(offset);

        var layout = _realizer.Layout;
        Status?.Invoke(_realizer.Live.Count, layout.Count);
        // The desired height is the whole layout's height, so the scroll extent covers rows that
        // are not realized.
        return new Size(double.IsInfinity(available.Width) ? width : available.Width, layout.Total);
    }

    protected override Size ArrangeOverride(Size final)
    {
        var layout = _realizer.Layout;
        // There is no layout until the first measure.
        if (layout is null) return final;
        foreach (var (index, el) in _realizer.Live)
            el.Arrange(new Rect(0, layout.Top(index), final.Width, layout.Height(index)));
        return final;
    }
}
