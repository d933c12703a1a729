using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Threading;
using Garvora.Core.Models;

namespace DravaTra.App.Screens;
// Hosts the open-bills list inside the nearest ancestor scroll viewer. It turns
// the realizer's window of live rows into child elements through the element
// factory, binder and signature delegates supplied by the owner.
//
// _scroll == null doubles as the "not attached" state.
internal sealed class OpenBillsListPanel : Panel
{
    private readonly OpenBillsRowRealizer<UIElement> _realizer;
    private readonly OpenBillsRowHost<UIElement> _host;

    private System.Windows.Controls.ScrollViewer? _scroll;

    // Scroll position requested by a correction. It is used as the current
    // offset until the scroll event it produced arrives.
    private System.Nullable<double> _pendingOffset;

    // Width the rows are measured at. When the available width is infinite,
    // it is taken from the viewport width.
    private double _width = double.NaN;

    public OpenBillsListPanel(
            Func<UIElement> create, Action<UIElement, OrderSummary> bind, Action<UIElement> unbind,
            Func<OrderSummary, string> signature, Func<OrderSummary, string> shape, Func<string, double> estimate)
    {
        _realizer = new OpenBillsRowRealizer<UIElement>(signature, shape, estimate);
        // Rows built by the factory are added as children of this panel so that they can be
        // measured and arranged. Hidden rows stay children too, so the pool needs no re-parenting.
        _host = new OpenBillsRowHost<UIElement>
        {
            Create  = () => { var el = create(); InternalChildren.Add(el); return el; },
            Bind    = bind,
            // Hidden rows stay in the children list.
            Hide    = el => { el.Visibility = Visibility.Collapsed; unbind(el); },
            Show    = el => el.Visibility = Visibility.Visible,
            Remove  = el => { unbind(el); InternalChildren.Remove(el); },
            // Measure at the current width, because row height changes with wrapping.
            Measure = el => { el.Measure(new Size(_width, double.PositiveInfinity)); return el.DesiredSize.Height; },
            Pinned  = el => el.IsKeyboardFocusWithin || el.IsMouseCaptureWithin || el.IsStylusCaptureWithin,
        };
    }

    internal OpenBillsRowRealizer<UIElement> Realizer => _realizer;

    public void SetItems(IReadOnlyList<OrderSummary> items)
    {
        // Before attaching there is no scroll position, and an offset of 0 makes the realizer
        // capture no anchor.
        _realizer.SetItems(items, _scroll is null ? 0 : ActualLocalOffset());
        InvalidateMeasure();
    }

    public void RefreshVisible()
    {
        _realizer.Refresh();
        InvalidateMeasure();
    }

    public void Detach()
    {
        if (_scroll is not null)
        {
            _scroll.ScrollChanged -= OnScrollChanged;
        }
        _scroll = null;
    }

    private void Attach()
    {
        // Detaching first means the handler is never subscribed twice, even when Attach runs
        // again.
        Detach();
        // Walks up the visual tree, and the nearest ScrollViewer wins.
        for (var d = VisualTreeHelper.GetParent(this); d is not null; d = VisualTreeHelper.GetParent(d))
        {
            if (d is ScrollViewer sv)
            {
                _scroll = sv;
                sv.ScrollChanged += OnScrollChanged;
                return;
            }
        }
    }

    private void OnScrollChanged(object sender, ScrollChangedEventArgs e)
    {
        // Only events raised by our own scroll viewer count, not those that
        // bubble up from nested scroll viewers.
        if (!ReferenceEquals(e.OriginalSource, _scroll) || _scroll is null)
        {
            return;
        }
        // A change that moves neither the offset, the viewport nor the extent cannot change the
        // window.
        if (e.VerticalChange == 0 && e.ViewportHeightChange == 0
            && e.ViewportWidthChange == 0 && e.ExtentHeightChange == 0)
        {
            return;
        }
        // Until the viewer reports an offset within 0.5 of the requested one, ActualLocalOffset
        // keeps using the request instead of the offset from before it.
        if (_pendingOffset is { } pending)
        {
            if (Math.Abs(_scroll.VerticalOffset - pending) <= 0.5)
            {
                _pendingOffset = null;
            }
        }
        // Layout is only redone when the window of rows would actually change.
        if (_realizer.NeedsMeasure(ActualLocalOffset(), ActualViewport()))
        {
            InvalidateMeasure();
        }
    }

    // Top of this panel inside the scroll viewer's content, or 0 when it is not inside it.
    private double PanelTop()
    {
        // TransformToAncestor needs a real ancestor, so the panel's position is taken only when
        // the content contains it.
        if (_scroll?.Content is Visual content && content.IsAncestorOf(this))
        {
            return TransformToAncestor(content).Transform(new Point()).Y;
        }
        return 0;
    }

    // Scroll position in this panel's own coordinates.
    private double ActualLocalOffset() => (_pendingOffset ?? _scroll?.VerticalOffset ?? 0) - PanelTop();

    // Viewport height. If that is unknown, the viewer's ActualHeight is used,
    // and failing that the screen height.
    private double ActualViewport()
    {
        if (_scroll is { ViewportHeight: > 0 } s)
        {
            return s.ViewportHeight;
        }
        return _scroll is { ActualHeight: > 0 } sv ? sv.ActualHeight : SystemParameters.PrimaryScreenHeight;
    }

    protected override Size MeasureOverride(Size available)
    {
        if (_scroll is null)
        {
            // Attaching waits for the first measure, when the visual parent chain exists.
            Attach();
        }
        // With an infinite width, rows are measured at the viewport width less this panel's
        // margins. For example, a 400 viewport with 8 on each side gives 384.
        var width = double.IsInfinity(available.Width) ? Math.Max(0, (_scroll?.ViewportWidth ?? ActualWidth) - Margin.Left - Margin.Right) : available.Width;
        // On the first measure _width is NaN, so nothing is reset. Changes of 0.5 or less are also
        // ignored.
        if (!double.IsNaN(_width) && Math.Abs(width - _width) > 0.5)
        {
            // Rows wrap differently at a new width, so the measured heights no longer hold.
            _realizer.ResetHeights(ActualLocalOffset());
        }
        _width = width;
        // Realize works in panel coordinates. Adding the panel's top gives a viewer offset: a
        // result of 1200 with the panel at 80 scrolls to 1280.
        var panelTop = PanelTop();

        if (_realizer.Realize(ActualLocalOffset(), ActualViewport(), _host) is { } realizeOffset
            && _scroll is { } s)
        {
            var target = realizeOffset + panelTop;
            // The pending offset is set before the scroll is requested, so reads made before the
            // viewer catches up already see the target.
            _pendingOffset = target;
            s.ScrollToVerticalOffset(target);
            // Drop the pending offset once layout has settled, even if no scroll event came.
            Dispatcher.BeginInvoke(DispatcherPriority.Loaded,
                new Func<double?>(() => _pendingOffset = null));
        }
        // Row positions can move even when the panel size stays the same.
        InvalidateArrange();
        // The height covers every row, with unrealized rows at their cached or estimated height,
        // so the scroll extent spans the whole list.
        return new Size(double.IsInfinity(available.Width) ? width : available.Width, _realizer.TotalHeight);
    }

    protected override Size ArrangeOverride(Size final)
    {
        // Only live rows are arranged. Pooled rows are collapsed and take no space.
        foreach (var (el, top, height) in _realizer.Placed())
        {
            el.Arrange(new Rect(0, top, final.Width, height));
        }
        return final;
    }
}

// The realizer's element effects as delegates. T is the pooled row view.
internal sealed class OpenBillsRowHost<T> where T : class
{
    public required Func<T> Create { get; init; }

    public required Action<T, OrderSummary> Bind { get; init; }

    public required Action<T> Hide { get; init; }

    public required Action<T> Show { get; init; }

    /// <summary>
    /// Called when the pool is full. The element leaves the panel for good.
    /// </summary>
    public required Action<T> Remove { get; init; }

    public required Func<T, double> Measure { get; init; }

    /// <summary>
    /// A pinned row stays live outside the window, so focus or capture inside it is not lost.
    /// </summary>
    public required Func<T, bool> Pinned { get; init; }
}
