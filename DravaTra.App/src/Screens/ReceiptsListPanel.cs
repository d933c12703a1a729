using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Threading;
using DravaTra.Money;

namespace DravaTra.App.Screens;

/// <summary>
/// DravaTra.App.Screens.ReceiptsListPanel — панель истории чеков с виртуализацией.
/// Дочерние элементы — только видимые строки ± буфер. Позиционирование — на Arrange,
/// освежение набора детей при скролле — инвалидацией Measure.
/// </summary>
/// <remarks>
/// Обёртка ScrollViewer ищется вверх по визуальному дереву от панели.
/// </remarks>
internal sealed class ReceiptsListPanel: Panel
{
    private readonly ReceiptsRowRealizer<UIElement> _realizer;
    private readonly ReceiptsRowHost<UIElement> _host;
    private ScrollViewer? _scroll;
    /// <summary>
    /// Offset the panel itself asked the wrapper to scroll to. It stands in for the wrapper's own
    /// offset until the wrapper reports reaching it within half a pixel, or until the
    /// Loaded-priority callback clears it.
    /// </summary>
    private double? _pendingOffset;
    /// <summary>
    /// NaN until the first measure, so the first measure never resets heights.
    /// </summary>
    private double _width = double.NaN;

    public ReceiptsListPanel(
        Func<UIElement> create, Action<UIElement, Receipt> bind, Action<UIElement> unbind,
        Func<Receipt, string> signature, Func<Receipt, string> shape, Func<string, double> estimate)
    {
        _realizer = new ReceiptsRowRealizer<UIElement>(signature, shape, estimate);
        _host = new ReceiptsRowHost<UIElement>
        {
            Create = () => { var el = create(); InternalChildren.Add(el); return el; },
            Bind = bind,
            // Hide — скрыть строку и отвязать обработчики; из панели она не удаляется.
            Hide = el => { el.Visibility = Visibility.Collapsed; unbind(el); },
            Show = el => el.Visibility = Visibility.Visible,
            Remove = el => { unbind(el); InternalChildren.Remove(el); },
            Measure = el => { el.Measure(new Size(_width, double.PositiveInfinity)); return el.DesiredSize.Height; },
            Pinned = el => el.IsKeyboardFocusWithin || el.IsMouseCaptureWithin || el.IsStylusCaptureWithin,
        };
    }

    /// <summary>Отладочный срез для тестов.</summary>
    internal ReceiptsRowRealizer<UIElement> Realizer => _realizer;

    /// <summary>Новый набор строк с учётом текущего смещения (<see cref="LocalOffset"/>).</summary>
    public void SetItems(IReadOnlyList<Receipt> items)
    {
        // Before the first measure no wrapper is attached, so the offset starts at 0.
        _realizer.SetItems(items, _scroll == null ? 0 : LocalOffset());
        InvalidateMeasure();
    }

    /// <summary>Снять обработчик прокрутки обёртки.</summary>
    public void Detach()
    {
        if (_scroll != null) _scroll.ScrollChanged -= OnScrollChanged;
        _scroll = null;
    }

    /// <summary>Найти обёртку среди предков и подписаться на её прокрутку.</summary>
    private void Attach()
    {
        // Detaching first keeps at most one ScrollChanged subscription.
        Detach();
        for (DependencyObject? p = VisualTreeHelper.GetParent(this); p != null; p = VisualTreeHelper.GetParent(p))
            if (p is ScrollViewer scroll)
            {
                _scroll = scroll;
                scroll.ScrollChanged += OnScrollChanged;
                return;
            }
    }

    private void OnScrollChanged(object? sender, ScrollChangedEventArgs e)
    {
        // ScrollChanged всплывает по дереву, а у страницы свои ScrollViewer'ы:
        // реагировать разрешается только на ЭТУ обёртку.
        if (e.OriginalSource != _scroll || _scroll == null) return;
        // Реагирование — только на смену смещения, области просмотра и высоты содержимого.
        if (e.VerticalChange == 0 && e.ViewportHeightChange == 0 && e.ViewportWidthChange == 0 && e.ExtentHeightChange == 0) return;
        // Ожидаемое смещение достигнуто — дальше берётся фактическое смещение обёртки.
        if (_pendingOffset is {} pending && Math.Abs(_scroll.VerticalOffset - pending) <= 0.5)
            _pendingOffset = null;
        // Measure is invalidated only when the realizer asks for it, so scrolling inside the
        // realized buffer costs no layout pass.
        if (_realizer.NeedsMeasure(LocalOffset(), Viewport()))
            InvalidateMeasure();
    }

    /// <summary>
    /// Верх панели в координатах содержимого обёртки.
    /// </summary>
    private double PanelTop()
    {
        Visual? model = (_scroll as ContentControl)?.Content as Visual;
        // Offsets are taken relative to the panel. With 120 px of content above the panel, a
        // wrapper offset of 300 is 180 inside the panel.
        if (model != null && model.IsAncestorOf(this))
        {
            Point origin = TransformToAncestor(model).Transform(new Point(0, 0));
            return origin.Y;
        }
        return 0;
    }

    /// <summary>Смещение относительно панели: смещение обёртки без верха панели.</summary>
    private double LocalOffset() => (_pendingOffset ?? _scroll?.VerticalOffset ?? 0) - PanelTop();

    private double Viewport()
    {
        if (_scroll is { ViewportHeight: > 0 } s) return s.ViewportHeight;
        // Пока ViewportHeight ещё не измерен — высота обёртки, без неё — высота экрана.
        if (_scroll is { ActualHeight: > 0 } s2) return s2.ActualHeight;
        return SystemParameters.PrimaryScreenHeight;
    }

    protected override Size MeasureOverride(Size available)
    {
        if (_scroll == null) Attach();
        // При бесконечной доступной ширине — ширина области просмотра обёртки
        // (без неё — собственная) за вычетом полей.
        double width = double.IsInfinity(available.Width)
            ? Math.Max(0, (_scroll?.ViewportWidth ?? ActualWidth) - Margin.Left - Margin.Right)
            : available.Width;
        // Row heights depend on width, so a change of more than half a pixel discards the measured
        // heights. Smaller changes are treated as rounding.
        if (!double.IsNaN(_width) && Math.Abs(width - _width) > 0.5)
            _realizer.ResetHeights(LocalOffset());
        _width = width;

        // Read before Realize so the panel-local shift converts back to wrapper coordinates. A
        // shift of 400 with the panel top at 120 scrolls the wrapper to 520.
        double topCompensate = PanelTop();
        double? shift = _realizer.Realize(LocalOffset(), Viewport(), _host);
        if (shift is { } s && _scroll is { } scroll)
        {
            {
                // Keeping the target as pending makes ScrollChanged events that arrive before the
                // wrapper catches up work from the target, not the old offset.
                _pendingOffset = s + topCompensate;
                scroll.ScrollToVerticalOffset(s + topCompensate);
            }
            // Clears the target after layout in case the wrapper never reaches it, for example
            // when the offset is clamped to the extent.
            base.Dispatcher.BeginInvoke(
                DispatcherPriority.Loaded,
                new Func<double?>(() => { _pendingOffset = null; return null; }));
        }

        InvalidateArrange();
        // Height is the realizer's total for all rows, so the wrapper's extent and scrollbar also
        // cover rows that are not realized.
        return new Size(double.IsInfinity(available.Width) ? width : available.Width, _realizer.TotalHeight);
    }

    protected override Size ArrangeOverride(Size final)
    {
        foreach (var (el, top, height) in _realizer.Placed())
            el.Arrange(new Rect(0, top, final.Width, height));
        return final;
    }
}
