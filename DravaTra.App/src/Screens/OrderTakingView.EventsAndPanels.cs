/*
 * Connects OrderTakingView to its session, controller and shell, and supplies small layout helpers
 * for its panels. OnLoaded takes snapshots of shift and order inputs, subscribes handlers to many
 * change events, attaches input and numpad hooks, and then renders. OnUnloaded removes the same
 * subscriptions and hooks. The size-changed handlers re-run width and fit checks, and queue or
 * perform a render only when the head-merge state or the pad's height threshold flips.
 * UniformGrid2 and HeaderFlowRow place tiles and header items into rows, and the records bundle
 * values that are compared or passed as one.
 */
namespace DravaTra.App.Screens;

using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using Catalog;
using Garvora.Orders.Hall;
using Garvora.Orders.State;
using Garvora.UI.Dialogs;
using Garvora.UI.Theme;
using Controller;
using Money;
using Session;
using Sync;

public sealed partial class OrderTakingView : UserControl
{
    /// <summary>
    /// SameAs compares Orders and Locations by reference, because they are typed as object, and
    /// compares LocationFilter by string value. A new collection instance with equal contents still
    /// counts as a change.
    /// </summary>
    private sealed record OrdersInputs(
        object Orders,
        object Locations,
        string LocationFilter)
    {
        public static OrdersInputs Of(OrdersUi u) =>
            new(u.Orders, u.Locations, u.LocationFilter);

        public bool SameAs(OrdersInputs o) =>
            Orders == o.Orders
            && Locations == o.Locations
            && LocationFilter == o.LocationFilter;
    }

    private void OnMenuColumnSizeChanged(object sender, SizeChangedEventArgs e)
    {
        // Only a width change affects the menu column, so height-only resizes are ignored here.
        if (e.WidthChanged) OnMenuWidth();
    }

    private void OnRowsSizeChanged(object sender, SizeChangedEventArgs e) => CheckRowsFit();

    private void OnViewSizeChanged(object sender, SizeChangedEventArgs e)
    {
        // The head is rebuilt only when the merge state computed for the current size differs from
        // the one the shell holds.
        if (HeadMergedNow != _shell.HeadMerged) RenderHead();
        FitBarExtras();
        // The pad appears/leaves by its own height threshold, which
        // nobody else notices — a resize across it left the pad's
        // space on a view that could no longer show it until the next
        // unrelated render. Decided from the height alone, so it
        // cannot loop.
        if (e.HeightChanged && !_wide && _ui.View.Screen.Pad != null)
        {
            double was = e.PreviousSize.Height;
            // A previous height of 0, as on first layout, counts as "not below 480". Resizing
            // 600→450 gives false vs true and queues a render. Resizing 0→600 gives false vs false
            // and does nothing.
            if ((was > 0 && was < 480) != e.NewSize.Height < 480)
                QueueRender();
        }
        ApplyWidth();
        CheckRowsFit();
        // ApplyWidth and CheckRowsFit run on every resize, but the pad width is only recomputed
        // when the width actually changed.
        if (!e.WidthChanged) return;
        OnPadWidth();
    }
#pragma warning disable CA1068 // WPF Loaded handler signature: (object, RoutedEventArgs).
    private void OnLoaded(object sender, RoutedEventArgs e)
#pragma warning restore CA1068
    {
        // View settings are reapplied only when RefreshScreenSize returns true.
        if (Session.RefreshScreenSize())
            Ctl.ReapplyViewSettings(null);
        _scheduleTimer.Start();
        Ctl.Taking.Changed += OnTaking;
        Session.Network.Online.Changed += OnOnline;
        Session.SyncStatus.Changed += OnSync;
        Session.Lan.Source.Changed += OnFeedSource;
        _shell.ViewSettingsChanged += OnViewSettings;
        // The snapshot is taken before subscribing, so the first change event has a baseline to
        // compare against.
        _shiftCommandInputs = PosRenderInputs.ShiftCommands(_shell.Models.Shift.State.Value);
        _shell.Models.Shift.State.Changed += OnShiftInputs;
        Session.Operator.Changed += OnCommandInputs<OperatorUiState>;
        Session.Operator.Changed += OnForeignInputs;
        // The baseline for OrdersInputs comparisons is captured here at load time.
        _ordersInputs = OrdersInputs.Of(Session.Monitor.Orders);
        Session.Monitor.OrdersChanged += OnOrdersInputs;
        _shell.Models.TipAfter.State.Changed += OnCommandInputs<TipAfterUiState>;
        GarvoraTheme.Changed += OnUiTheme;
        // Keyboard, text and scan hooks are attached only outside design mode. OnUnloaded removes
        // them either way.
        if (!DesignActive)
        {
            _shell.PreviewKeyDown += OnKey;
            // Passing true for handledEventsToo lets OnTyped receive text input even after a child
            // element has marked it handled.
            _shell.AddHandler(
                PreviewTextInputEvent,
                (TextCompositionEventHandler)OnTyped,
                true);
            _taking.AttachScans(OnScanResult, KeypadMacro);
        }
        Ctl.ComboAddRequested += OnComboAddRequested;
        AttachNumpad();
        ApplyWidth();
        Render();
        // Keyboard focus is taken only when the shell has no sheets open.
        if (!_shell.HasSheets) Focus();
    }

#pragma warning disable CA1068
    private void OnUnloaded(object sender, RoutedEventArgs e)
#pragma warning restore CA1068
    {
        // Across a tab switch (and in the design gallery, which
        // builds and discards a tile per scenario) the merged head bar
        // used to stay on the shell. Left with the view.
        if (_shell.HeadMerged) _shell.MergeHead(null);
        // Each subscription made in OnLoaded has its removal here. A handler added there but not
        // removed here would keep this view referenced by the session's events after it leaves.
        _scheduleTimer.Stop();
        Ctl.Taking.Changed -= OnTaking;
        Session.Network.Online.Changed -= OnOnline;
        Session.SyncStatus.Changed -= OnSync;
        Session.Lan.Source.Changed -= OnFeedSource;
        _shell.ViewSettingsChanged -= OnViewSettings;
        _shell.Models.Shift.State.Changed -= OnShiftInputs;
        Session.Operator.Changed -= OnCommandInputs<OperatorUiState>;
        Session.Operator.Changed -= OnForeignInputs;
        Session.Monitor.OrdersChanged -= OnOrdersInputs;
        _shell.Models.TipAfter.State.Changed -= OnCommandInputs<TipAfterUiState>;
        Ctl.ComboAddRequested -= OnComboAddRequested;
        DetachNumpad();
        GarvoraTheme.Changed -= OnUiTheme;
        _shell.PreviewKeyDown -= OnKey;
        _shell.RemoveHandler(
            PreviewTextInputEvent,
            (TextCompositionEventHandler)OnTyped);
        _taking.DetachScans();
    }

    /// <summary>
    /// Elements go into the drill panel when one exists, and otherwise into the list panel.
    /// </summary>
    private static void AddToLevel(UIElement element, ref CategoryPanels panels)
    {
        if (panels.drill != null)
            panels.drill.Children.Add(element);
        else
            panels.list.Children.Add(element);
    }
    private void SelectDefaultGuest()
    {
        Ctl.SelectGuest(0);
    }
    private void OpenGuestBill()
    {
        // The returned task is discarded, so this method returns without waiting for the bill to
        // be shown.
        _ = ShowGuestBillAsync();
    }

    internal sealed record DesignCategoryLevelInfo(
        IReadOnlyList<CdnCategory> Kids,
        IReadOnlyList<CdnCategory> Trail,
        bool PlaceHas);


#pragma warning disable CA1727
    /// <summary>
    /// Fills a Grid row by row with equal star-width columns. The columns are created on the first
    /// Add, and Auto-height rows are added as the count needs them.
    /// </summary>
    private sealed class UniformGrid2
#pragma warning restore CA1727
    {
        private int _cols;
        private int _n;

        public UniformGrid2(int cols)
        {
            _cols = cols;
            Panel = new Grid { Margin = new Thickness(0, 4, 0, 0) };
        }

        public Grid Panel { get; }

        public void Add(FrameworkElement el)
        {
            if (_n == 0)
                for (int c = 0; c < _cols; c++)
                    Panel.ColumnDefinitions.Add(new ColumnDefinition
                    {
                        Width = new GridLength(1, GridUnitType.Star),
                    });
            int r = _n / _cols;
            if (r >= Panel.RowDefinitions.Count)
                Panel.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            // The margins leave a 6px gap between neighbours and none at the outer edges. With 3
            // columns, item 0 gets (0,0,3,0), item 4 (row 1, col 1) gets (3,6,3,0), and item 5
            // gets (3,6,0,0).
            el.Margin = new Thickness(
                _n % _cols == 0 ? 0 : 3,
                r == 0 ? 0 : 6,
                _n % _cols == _cols - 1 ? 0 : 3,
                0);
            el.HorizontalAlignment = HorizontalAlignment.Stretch;
            Grid.SetRow(el, r);
            Grid.SetColumn(el, _n % _cols);
            Panel.Children.Add(el);
            _n++;
        }
    }

    /// <summary>
    /// Lays out children on wrapped lines using positions from PosWebLayouts.HeaderFlow, with an
    /// 8px gap between items and between lines.
    /// </summary>
    private sealed class HeaderFlowRow : Panel
    {
        private readonly List<(double MinWidth, bool Grow)> _spec = [];
        private readonly List<Rect> _rects = [];

        /// <summary>
        /// _spec is indexed in parallel with Children, so children must be added through this
        /// method and not straight into Children. The anchor flag is stored as the item's Grow
        /// value.
        /// </summary>
        public void Add(UIElement el, double min = 0, bool anchor = false)
        {
            if (el is FrameworkElement fe)
                fe.VerticalAlignment = VerticalAlignment.Center;
            Children.Add(el);
            _spec.Add((min, anchor));
        }

        protected override Size MeasureOverride(Size available)
        {
            // The first pass measures each child with no constraint to get its natural width for
            // the flow calculation.
            Size free = new(double.PositiveInfinity, double.PositiveInfinity);
            List<PosFlowItem> items = new(Children.Count);
            for (int i = 0; i < Children.Count; i++)
            {
                Children[i].Measure(free);
                items.Add(new PosFlowItem(Children[i].DesiredSize.Width, _spec[i].MinWidth, _spec[i].Grow));
            }
            // With unbounded width, the limit is the sum of each item's larger of width and
            // minimum, plus 8 per gap. For example, widths 100 and 50 with a minimum of 80 on the
            // second give 100 + 80 + 8 = 188.
            double limit = double.IsInfinity(available.Width)
                ? items.Sum(x => Math.Max(x.Width, x.MinWidth)) + 8 * Math.Max(0, items.Count - 1)
                : available.Width;
            IReadOnlyList<PosFlowPlace> places = PosWebLayouts.HeaderFlow(items, limit, 8);
            // The line count is the highest line index plus one. This relies on places holding one
            // entry per child, in child order.
            int lines = places.Count == 0 ? 0 : places.Max(p => p.Line) + 1;
            double[] height = new double[lines];
            for (int i = 0; i < Children.Count; i++)
            {
                // The second pass measures each child at its assigned width, and each line's
                // height becomes the tallest child on that line.
                Children[i].Measure(new Size(places[i].Width, double.PositiveInfinity));
                height[places[i].Line] = Math.Max(height[places[i].Line], Children[i].DesiredSize.Height);
            }
            double[] top = new double[lines];
            for (int i = 1; i < lines; i++) top[i] = top[i - 1] + height[i - 1] + 8;
            _rects.Clear();
            for (int i = 0; i < Children.Count; i++)
            {
                PosFlowPlace p = places[i];
                double h = Children[i].DesiredSize.Height;
                // Each child is centred vertically within its line. A 30px child on a 40px line is
                // offset 5px from the line's top.
                _rects.Add(new Rect(p.X, top[p.Line] + (height[p.Line] - h) / 2, p.Width, h));
            }
            // The line count is exposed through ItemStatus so automation can read how many lines
            // the header wrapped to.
            AutomationProperties.SetItemStatus(this, "lines=" + lines.ToString(CultureInfo.InvariantCulture));
            return new Size(limit, lines == 0 ? 0 : top[lines - 1] + height[lines - 1]);
        }

        protected override Size ArrangeOverride(Size final)
        {
            // The bound on _rects covers an arrange pass that arrives before any measure has
            // filled it.
            for (int i = 0; i < Children.Count && i < _rects.Count; i++)
                Children[i].Arrange(_rects[i]);
            return final;
        }
    }

    private sealed partial record MenuKey(
        IReadOnlyList<CdnCategory> Categories,
        IReadOnlyList<CdnCategory> Nodes,
        bool Loading,
        bool Failed,
        string Location,
        PosLayout Layout,
        PosCategoryNavMode Nav,
        string? ActiveId,
        bool Subtree,
        string Query,
        string OffSchedule,
        string Arrange,
        PosTileLook Look,
        double TileW,
        int ListCols = 1);
}
