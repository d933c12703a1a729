/*
 * Shows the open bills of the current location as a sheet, with an optional search row, kind
 * filter chips, a print button and a list of reusable rows. Render reads the bills from the
 * controller each time it runs. It applies the window design, which can hide, reorder or restyle
 * the tools, then filters by kind and search text, sorts, and hands the result to the list panel.
 * Order changes and typing do not call Render directly; they go through the queue, which runs
 * Render on the dispatcher at Background priority. Loaded and Unloaded attach and detach all of
 * this. A 30-second timer refreshes the visible rows only while an idle time is configured.
 */
using System.Globalization;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using System.Windows.Threading;
using Garvora.Core.Models;
using Garvora.Orders.Logic;
using Garvora.Orders.State;
using DravaTra.App.Design.Windows.Money;
using DravaTra.App.Session;
using DravaTra.App.Strings;
using DravaTra.App.Ui;
using DravaTra.Controller;
using DravaTra.Design.Look;
using DravaTra.Icons;
using DravaTra.Paper;
using DravaTra.Taking;
using Garvora.UI.Input;

namespace DravaTra.App.Screens;

public sealed class OpenBillsView : UserControl, IPosSheet
{
    private readonly PosShell _shell;
    private readonly PosTaking _taking;
    private readonly ContentControl _chips = new() { IsTabStop = false, Focusable = false };
    private readonly OpenBillsListPanel _rows;
    private readonly UIElement _nothing;
    private readonly UIElement _empty;
    private readonly PosOpenBillsTexts _tx;
    private readonly PosOrderPreviewTexts _ptx;
    /// <summary>
    /// Order ids whose item preview is expanded, compared case-insensitively. The set lives as long
    /// as this view and is flipped by TogglePreview.
    /// </summary>
    private readonly HashSet<string> _expanded = new(StringComparer.OrdinalIgnoreCase);
    private readonly TextBox _search;
    private readonly Button _clear;
    private readonly DockPanel _searchRow;
    /// <summary>
    /// Render starts this timer only when an idle limit is configured and stops it otherwise.
    /// </summary>
    private readonly DispatcherTimer _tick = new() { Interval = TimeSpan.FromSeconds(30) };
    private readonly ReceiptsListCoalescer _queue;
    /// <summary>
    /// Set in Loaded and cleared in Unloaded. Render and Tick do nothing while it is false.
    /// </summary>
    private bool _alive;
    /// <summary>
    /// Holds the last kind chip signature, so the chips are rebuilt only when the kinds, their
    /// counts or the selection change.
    /// </summary>
    private string? _chipsSig;
    private readonly StackPanel _column;
    private readonly Button _print;
    private Border? _printBar;
    /// <summary>
    /// Null until ArrangeTools first runs. After that it holds the tool ids joined by commas.
    /// </summary>
    private string? _toolsSig;
    private PosListLook? _look;
    /// <summary>
    /// Set once the print face is applied and never reset, so the face is applied at most once.
    /// </summary>
    private bool _printFaced;
    private string? _currentId;
    private int? _idleMin;
    /// <summary>
    /// Captured once per Render or Tick, so every row timer in a pass is measured against the same
    /// instant.
    /// </summary>
    private long _now;
    private IReadOnlySet<string> _ffIds = new HashSet<string>();

    /// <summary>
    /// Static, so the chosen kind is shared by every instance and kept after the sheet closes. Null
    /// means no explicit pick.
    /// </summary>
    public static OpenBillKind? Kind { get; private set; }

    public OpenBillsView(PosShell shell, PosTaking taking)
    {
        _shell = shell;
        _taking = taking;
        _tx = PosOpenBillsTexts.ForLocale(shell.Session.Locale);
        _ptx = PosOrderPreviewTexts.ForLocale(shell.Session.Locale);
        // The first argument schedules an action at Background priority; the second is the work to
        // run, here Render.
        _queue = new ReceiptsListCoalescer(a => Dispatcher.BeginInvoke(DispatcherPriority.Background, a), Render);

        _search = Ux.Input(Ux.Id("pos-open-orders-search"), _tx.Search);
        _search.TextChanged += (_, _) => _queue.Request();
        _clear = Ux.Button("✕", Ux.Id("pos-open-orders-search-clear"),
            () => { _search.Text = ""; _search.Focus(); });
        AutomationProperties.SetName(_clear, _tx.Clear);
        _clear.ToolTip = _tx.Clear;
        _searchRow = Ux.Split(_search, _clear);
        // Starts collapsed; Render decides its visibility.
        _searchRow.Visibility = Visibility.Collapsed;
        _tick.Tick += (_, _) => Tick();

        _nothing = Ux.Group("pos-open-orders-nothing", Ux.Muted(_tx.Nothing), _tx.Nothing);
        _empty = Ux.Group("pos-open-bills-empty", Ux.Muted(OrdersStrings.OpenBillsEmpty), OrdersStrings.OpenBillsEmpty);
        _nothing.Visibility = Visibility.Collapsed;
        _empty.Visibility = Visibility.Collapsed;

        // The factory sets each cell's Tag to its BillRowView, so the bind and unbind callbacks
        // can find the row through BillRowView.Of. The signature, shape and estimate callbacks
        // describe each bill to the panel.
        _rows = new OpenBillsListPanel(
            () => new BillRowView(this).Cell,
            (el, o) => BillRowView.Of(el).Bind(o),
            el => BillRowView.Of(el).Unbind(),
            RowSignature, RowShape, RowEstimate);

        // _print is null when there is no location or the location's business type has no
        // open-bills paper document. Later code checks for null before using it.
        _print = PrintButton()!;
        _column = Ux.Column(8, _searchRow, _chips, _nothing, _empty, _rows);
        Content = PosSheet.Frame(OrdersStrings.OpenBillsTitle, _column, () => shell.Close(this), "pos-open-bills",
            _print, null, null, true, true);

        Loaded += (_, _) =>
        {
            // Loaded can fire again after Unloaded. The flag keeps a second OrdersChanged
            // subscription from being added while the view is live.
            if (_alive) return;
            _alive = true;
            shell.Session.Monitor.OrdersChanged += OnOrders;
            Render();
        };
        Unloaded += (_, _) =>
        {
            _alive = false;
            shell.Session.Monitor.OrdersChanged -= OnOrders;
            // Stopping the timer, cancelling any queued render and detaching the rows ensures
            // nothing runs against the list while it is off screen. A later Loaded subscribes
            // again and renders.
            _tick.Stop();
            _queue.Cancel();
            _rows.Detach();
        };
    }

    /// <summary>
    /// The event argument is ignored because Render reads fresh state from the controller. The
    /// handler only requests a render on the dispatcher.
    /// </summary>
    private void OnOrders(OrdersUi _) => Dispatcher.BeginInvoke(_queue.Request);

    /// <summary>
    /// Counts every open bill of the current location, regardless of the kind filter or search
    /// text.
    /// </summary>
    public static string MenuLabel(PosTaking taking)
        => "🧾 " + OrdersStrings.OpenBillsMenu(taking.Controller.OpenBills(taking.Controller.Taking.Value.Location?.Id).Count);

    private Button? PrintButton()
    {
        var loc = _taking.Controller.Taking.Value.Location;
        if (loc is null || !PosPaperDocs.ForVertical("money.open-bills", loc.BusinessType)) return null;
        Button? b = null;
        b = Ux.Button(PosPaperDocs.Label("money.open-bills"), Ux.Id("pos-open-bills-print"),
            async () =>
            {
                // b is captured before it is assigned, hence the null check. The disabled state
                // prevents a second print while one is running, and finally turns the button back
                // on even if printing throws.
                if (b is null || !b.IsEnabled) return;
                b.IsEnabled = false;
                try
                {
                    // The bills are fetched at click time, for the location captured when the
                    // button was built.
                    await PosPaperDocs.OpenBillsAsync(_shell.Session, loc, _taking.Controller.OpenBills(loc.Id));
                }
                finally { b.IsEnabled = true; }
            }, ButtonKind.Quiet);
        return b;
    }

    /// <summary>
    /// Any kind not listed, including future values, falls back to the dine-in label.
    /// </summary>
    internal static string KindLabel(OpenBillKind k) => k switch
    {
        OpenBillKind.Takeout => OrdersStrings.BillKindTakeout,
        OpenBillKind.Delivery => OrdersStrings.BillKindDelivery,
        OpenBillKind.Online => OrdersStrings.BillKindOnline,
        _ => OrdersStrings.BillKindDineIn,
    };

    internal OpenBillsRowRealizer<UIElement> Realizer => _rows.Realizer;

    private void Render()
    {
        // Cancels any pending queued request, because this pass already covers it.
        _queue.Cancel();
        if (!_alive) return;
        var st = _taking.Controller.Taking.Value;
        var locId = st.Location?.Id;
        var all = _taking.Controller.OpenBills(locId);
        var wd = WindowDesign(locId);
        ArrangeTools(wd);
        _look = wd.List("openBills", LookInput(), false);
        // A tool counts as hidden if either its own id or the whole tools group is hidden by the
        // design.
        var noSearch = wd.Hides("openBillsSearch", "openBillsTools");
        var noKind = wd.Hides("openBillsKind", "openBillsTools");
        // When the design hides search, the typed text is ignored, so a leftover query cannot
        // filter the rows.
        var search = noSearch ? "" : _search.Text;
        var searching = !noSearch && PosOpenBills.ShowSearch(all, search);
        _searchRow.Visibility = searching ? Visibility.Visible : Visibility.Collapsed;
        _clear.Visibility = string.IsNullOrEmpty(search) ? Visibility.Collapsed : Visibility.Visible;
        _idleMin = PosOpenBills.TableIdleOf(st.View.AppearanceJson);
        // The timer is started only if it is not already running, so each render does not restart
        // its 30-second interval.
        if (_idleMin is null) _tick.Stop();
        else if (!_tick.IsEnabled) _tick.Start();
        _now = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
        _currentId = st.TargetOrder?.OrderId;
        _ffIds = _taking.Controller.FiscalFirstAwaitingIds(st.Location?.Id);
        var kinds = noKind ? [] : PosOpenBills.Kinds(all);
        var selected = noKind ? null : PosOpenBills.EffectiveKind(all, Kind);
        // Example: kinds Takeout with 2 bills and Delivery with 1, with Takeout selected, give
        // "Takeout:2|Delivery:1#Takeout". One kind or none gives "", which removes the chips.
        var sig = kinds.Count <= 1
            ? ""
            : string.Join('|', kinds.Select(k => $"{k.Item1}:{k.Item2}")) + "#" + selected;
        if (sig != _chipsSig)
        {
            _chipsSig = sig;
            _chips.Content = kinds.Count > 1
                ? Ux.Segmented(Ux.Id("pos-open-orders-kind"), OrdersStrings.BillKindLabel,
                    kinds.Select(k => ($"{KindLabel(k.Item1)} · {k.Item2}", selected == k.Item1,
                        (Action)(() => Pick(selected == k.Item1 ? null : k.Item1)))).ToList())
                : null;
        }
        // The kind filter comes first, then search, then sorting by the look's sort key using
        // label, total and opened time.
        var rows = PosOpenBills.Rows(all, selected);
        var sorted = PosMoneyWindowLists.SortBills(searching ? PosOpenBills.Search(rows, search) : rows, _look?.Sort,
            PosStaleBills.Label, o => o.TotalAmount, OpenedMs);
        // _nothing means filters matched nothing while bills exist. _empty means there are no
        // bills at all. Example: 3 bills and a search with no hits shows only _nothing.
        _nothing.Visibility = sorted.Count == 0 && rows.Count > 0 ? Visibility.Visible : Visibility.Collapsed;
        _empty.Visibility = sorted.Count == 0 && rows.Count == 0 ? Visibility.Visible : Visibility.Collapsed;
        _rows.SetItems(sorted);
    }

    private void Tick()
    {
        // The timer stops itself if the view has gone or the idle setting was removed since the
        // last render.
        if (!_alive || _idleMin is null) { _tick.Stop(); return; }
        _now = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
        // Row signatures include the timer badge text, which depends on _now, so refreshing lets
        // rows whose badge text changed be updated.
        _rows.RefreshVisible();
    }

    private void Pick(OpenBillKind? kind)
    {
        Kind = kind;
        Render();
    }

    /// <summary>
    /// Without a location no design applies, and every tool keeps its default.
    /// </summary>
    private PosWindowDesign WindowDesign(string? locationId)
        => locationId is null ? PosWindowDesign.None : PosWindowDesign.Of(_shell.Session.Controller.ViewFor(locationId));

    private PosLookInput LookInput() => new(_shell.Window.AppTheme.Touch, _shell.Session.ScreenDipPerMm,
        _shell.Session.ScreenSize.Class, _shell.Window.AppTheme.Large);

    /// <summary>
    /// Uses the first of session start, created and updated that parses to milliseconds, or null if
    /// none does.
    /// </summary>
    private static long? OpenedMs(OrderSummary o)
        => new[] { o.SessionStart, o.CreatedAt, o.UpdatedAt }.Select(PosStaleBills.ParseMs).FirstOrDefault(x => x.HasValue);

    private void ArrangeTools(PosWindowDesign wd)
    {
        // The print id is dropped from the default order when there is no print button, so the
        // design cannot place it.
        var order = PosMoneyWindowIds.TodayOpenBillsTools.Where(id => id != "openBillsPrint" || _print is not null).ToList();
        var tools = wd.Arrange("openBillsTools", order);
        var sig = string.Join(',', tools);
        // When the arrangement is unchanged, or this is the first run and it matches the default
        // order, the existing column is kept and only the print face is checked.
        if (sig == _toolsSig || (_toolsSig is null && tools.SequenceEqual(order, StringComparer.Ordinal)))
        {
            _toolsSig = sig;
            FacePrint(wd);
            return;
        }
        _toolsSig = sig;
        // Print moves into the tool column when it is listed and not last. When it is last, it
        // stays in the sheet frame's bar.
        var inRow = _print is not null && tools.Contains("openBillsPrint") && tools[^1] != "openBillsPrint";
        if (_print is not null)
        {
            _print.Visibility = tools.Contains("openBillsPrint") ? Visibility.Visible : Visibility.Collapsed;
            // Moving into the column detaches the button from the frame's Border, hides that
            // Border, and remembers it so the button can move back later.
            if (inRow && _print.Parent is Border pb)
            {
                pb.Child = null;
                pb.Visibility = Visibility.Collapsed;
                _printBar = pb;
            }
            else if (!inRow && _printBar is { } bar && (_print.Parent is null or Panel))
            {
                // Moving back takes the button out of the column and puts it into the remembered
                // bar with no margin.
                if (_print.Parent is Panel host) host.Children.Remove(_print);
                bar.Child = _print;
                bar.Visibility = Visibility.Visible;
                _print.Margin = new Thickness(0);
            }
        }
        var tools_ = new List<UIElement>();
        foreach (var id in tools)
        {
            switch (id)
            {
                case "openBillsSearch": tools_.Add(_searchRow); break;
                case "openBillsKind": tools_.Add(_chips); break;
                case "openBillsPrint" when inRow: tools_.Add(_print!); break;
            }
        }
        if (!tools.Contains("openBillsSearch")) _searchRow.Visibility = Visibility.Collapsed;
        // Listed tools come first in design order, then the search row and chips if unlisted, then
        // the fixed parts. Example: Kind, Print (in the column), Search gives chips, print,
        // search, nothing, empty, rows.
        var all = tools_.Concat(new UIElement[] { _searchRow, _chips }
            .Where(x => !tools_.Contains(x)))
            .Concat(new UIElement[] { _nothing, _empty, _rows }).ToList();
        _column.Children.Clear();
        for (var i = 0; i < all.Count; i++)
        {
            // The first child gets no top gap and every later one gets 8. The other sides of each
            // margin are kept.
            if (all[i] is FrameworkElement f) f.Margin = new Thickness(f.Margin.Left, i == 0 ? 0 : 8, f.Margin.Right, f.Margin.Bottom);
            _column.Children.Add(all[i]);
        }
        FacePrint(wd);
    }

    private void FacePrint(PosWindowDesign wd)
    {
        if (_print is null || _printFaced) return;
        var label = PosPaperDocs.Label("money.open-bills");
        var face = wd.Face("openBillsPrint", "openBillsTools", PosMoneyFace.Name(label), LookInput());
        // With no face, the button keeps its default look, and a later render tries again.
        if (face is null) return;
        PosMoneyFace.Apply(_print, face, label, null);
        _printFaced = true;
    }

    private bool Shows(string field) => PosMoneyWindowLists.Shows(_look, field);

    private bool IsCurrent(OrderSummary o)
        => string.Equals(o.OrderId, _currentId, StringComparison.OrdinalIgnoreCase);

    private PosBillTimer? TimerOf(OrderSummary o) => PosOpenBills.TimerAtTable(o, _now, _idleMin);

    private string RowSignature(OrderSummary o)
    {
        var tm = TimerOf(o);
        // The fields are joined with the unit separator character. The total uses "R" with
        // invariant culture, so any change in amount, including tiny ones, changes the signature.
        return string.Join('\u001F', [
            PosStaleBills.Label(o), PosOpenBills.KindOf(o).ToString(), IsCurrent(o) ? "1" : "0",
            o.TotalAmount.ToString("R", CultureInfo.InvariantCulture), _shell.Session.CurrencyOf(o.LocationId),
            tm is null ? "-" : PosOpenBills.Badge(_tx, tm),
            tm is null ? "" : PosOpenBills.Describe(_tx, tm),
            PreviewSignature(o), FiscalFirstBadge(o) ?? "",
        ]);
    }

    private string? FiscalFirstBadge(OrderSummary o)
        => o.OrderId is { } id && _ffIds.Contains(id) ? _taking.Controller.FiscalFirstBadge(o.LocationId, id) : null;

    private PosOrderPreview PreviewOf(OrderSummary o)
        => PosOrderPreview.Of(o.ItemIds, _taking.Controller.PreviewItemName);

    private bool IsExpanded(OrderSummary o) => o.OrderId is { } id && _expanded.Contains(id);

    private string PreviewSignature(OrderSummary o)
    {
        var pv = PreviewOf(o);
        if (pv.Lines.Count == 0) return "";
        // The "+" or "-" prefix records the expansion state. Void lines are marked with "x", and
        // lines are joined with the record separator character.
        return (IsExpanded(o) ? "+" : "-")
            + string.Join('\u001E', pv.Lines.Select(l => (l.Void ? "x" : "") + PosOrderPreview.Text(l, _ptx.Unknown)));
    }

    private string RowShape(OrderSummary o)
    {
        var pv = PreviewOf(o);
        var shown = pv.Shown(IsExpanded(o)).Count;
        // Example: a row with a timer showing 3 lines and more hidden gives "timer:3+"; one with
        // no timer and no lines gives "plain:0".
        return TimerOf(o) is null ? $"plain:{shown}{(pv.More > 0 ? "+" : "")}" : $"timer:{shown}{(pv.More > 0 ? "+" : "")}";
    }

    private void TogglePreview(OrderSummary o)
    {
        if (o.OrderId is not { } id) return;
        // Remove returns false when the id is absent, and then the id is added, so each call flips
        // the state.
        if (!_expanded.Remove(id)) _expanded.Add(id);
        _rows.RefreshVisible();
    }

    private static double RowEstimate(string shape)
    {
        var parts = shape.Split(':');
        var n = parts.Length > 1 && int.TryParse(parts[1].TrimEnd('+'), NumberStyles.Integer,
            CultureInfo.InvariantCulture, out var v) ? v : 0;
        // Example: "timer:3+" parses 3 from "3+", giving 84 + 54 + 56 = 194. "plain:0" gives 84. A
        // shape that cannot be parsed counts as 0 lines.
        return 84 + n * 18 + (shape.EndsWith('+') ? 56 : 0);
    }

    private void Open(OrderSummary o)
    {
        // The sheet closes before the order opens.
        _shell.Close(this);
        _taking.OpenOrder(o);
    }

    /// <summary>
    /// One reusable row per realized cell. Bind fills it from a bill summary, and Unbind hides the
    /// badges, preview and more button and clears their automation ids, so a recycled cell shows
    /// nothing from its previous bill.
    /// </summary>
    private sealed class BillRowView
    {
        private readonly OpenBillsView _view;
        private readonly TextBlock _title;
        private readonly TextBlock _caption;
        private readonly Border _idle, _calm, _ff;
        private readonly Button _open;
        private readonly StackPanel _lines;
        private readonly Button _more;
        private OrderSummary? _current;
        private FrameworkElement _row;

        public BillRowView(OpenBillsView view)
        {
            _view = view;
            _title = Ux.Text("", "Garvora.Text.Body", null, false, true);
            _caption = Ux.Caption("");
            var start = Ux.Column(2, _title, _caption);
            // Opens the latest summary the realizer holds for this bill, falling back to the one
            // bound to the row.
            _open = Ux.Button("", null, () => { if (_current is { } o) _view.Open(_view._rows.Realizer.Fresh(o) ?? o); });
            _idle = Ux.Pill("", BannerTone.Error);
            _calm = MoneyUx.NeutralPill("");
            _ff = Ux.Pill("", BannerTone.Warning);
            _ff.Margin = new Thickness(0, 0, 8, 0);
            // All three pills share the fiscal pill's 8-unit right margin.
            _calm.Margin = _idle.Margin = _ff.Margin;
            var head = Ux.Split(start, Ux.Row(_ff, _idle, _calm, _open));
            head.Margin = new Thickness(0, 6, 0, 6);
            _row = head;
            _lines = new StackPanel { Margin = new Thickness(0, 0, 0, 4) };
            AutomationProperties.SetName(_lines, _view._ptx.Aria);
            _more = Ux.Button("", null, () => { if (_current is { } o) _view.TogglePreview(o); }, ButtonKind.Quiet);
            _more.HorizontalAlignment = HorizontalAlignment.Left;
            _more.Padding = new Thickness(8, 0, 8, 0);
            _more.SetResourceReference(FrameworkElement.MinHeightProperty, "Pos.Size.Target");
            _more.SetResourceReference(Control.FontSizeProperty, "Pos.FontSize.Caption");
            _more.SetResourceReference(Control.ForegroundProperty, "Pos.TextSecondary");
            Cell = new StackPanel { Tag = this };
            Cell.Children.Add(head);
            Cell.Children.Add(_lines);
            Cell.Children.Add(_more);
            Cell.Children.Add(Ux.Divider());
            // Unbinding at once makes a new cell start with its badges, preview and more button
            // hidden.
            Unbind();
        }

        public StackPanel Cell { get; }
        /// <summary>
        /// Expects a cell created by the constructor, whose Tag holds its BillRowView.
        /// </summary>
        public static BillRowView Of(UIElement cell) => (BillRowView)((FrameworkElement)cell).Tag;

        public void Bind(OrderSummary o)
        {
            _current = o;
            var current = _view.IsCurrent(o);
            _title.Text = PosStaleBills.Label(o);
            // Bold text and the check mark appear only for the bill already being edited, and only
            // if the look shows "current".
            var now = current && _view.Shows("current");
            // Compact density uses 2 above and below, comfortable uses 10, and any other value
            // uses 6.
            _row.Margin = _view._look?.Density == "compact" ? new Thickness(0, 2, 0, 2)
                : _view._look?.Density == "comfortable" ? new Thickness(0, 10, 0, 10) : new Thickness(0, 6, 0, 6);
            if (PosMoneyWindowLists.RowMinHeight(_view._look) is { } h) _row.MinHeight = h;
            else _row.ClearValue(FrameworkElement.MinHeightProperty);
            if (now) _title.SetResourceReference(TextBlock.FontWeightProperty, "Pos.Weight.Bold");
            else _title.ClearValue(TextBlock.FontWeightProperty);
            _caption.Text = _view.Shows("kind")
                ? KindLabel(PosOpenBills.KindOf(o)) + (now ? " · ✓" : "")
                : now ? "✓" : "";
            _caption.Visibility = _caption.Text.Length == 0 ? Visibility.Collapsed : Visibility.Visible;
            var price = Ux.Price(o.TotalAmount, _view._shell.Session.CurrencyOf(o.LocationId));
            _open.Content = price;
            // The bill already open cannot be opened again from here.
            _open.IsEnabled = !current;
            AutomationProperties.SetName(_open, price);
            AutomationProperties.SetAutomationId(_open, "pos-open-bill-" + o.OrderId);
            // When the look shows timers, an idle timer fills the error pill and any other timer
            // fills the neutral pill, so at most one of them is visible.
            var tm = _view.Shows("timer") ? _view.TimerOf(o) : null;
            Badge(_idle, tm is { Idle: true } ? tm : null, o);
            Badge(_calm, tm is { Idle: false } ? tm : null, o);
            FiscalFirst(_view.FiscalFirstBadge(o), o);
            BindPreview(o);
        }

        private void BindPreview(OrderSummary o)
        {
            var pv = _view.PreviewOf(o);
            var expanded = _view.IsExpanded(o);
            var shown = pv.Shown(expanded);
            // The existing text blocks are reused: the list grows or shrinks to the number of
            // lines shown, then each block is updated.
            while (_lines.Children.Count < shown.Count)
            {
                var t = Ux.Text("", "Pos.Text.Caption");
                t.SetResourceReference(TextBlock.ForegroundProperty, "Pos.TextSecondary");
                _lines.Children.Add(t);
            }
            while (_lines.Children.Count > shown.Count) _lines.Children.RemoveAt(_lines.Children.Count - 1);
            for (var i = 0; i < shown.Count; i++)
            {
                var t = (TextBlock)_lines.Children[i];
                var line = shown[i];
                t.Text = PosOrderPreview.Text(line, _view._ptx.Unknown);
                t.TextDecorations = line.Void ? TextDecorations.Strikethrough : null;
                t.Opacity = line.Void ? 0.6 : 1;
            }
            _lines.Visibility = shown.Count > 0 ? Visibility.Visible : Visibility.Collapsed;
            if (shown.Count > 0) AutomationProperties.SetAutomationId(_lines, "pos-oo-lines-" + o.OrderId);
            else _lines.ClearValue(AutomationProperties.AutomationIdProperty);
            if (pv.More > 0)
            {
                // An expanded row offers "less"; a collapsed one offers the count of hidden lines.
                var text = expanded ? _view._ptx.Less : _view._ptx.MoreText(pv.More);
                _more.Content = text;
                AutomationProperties.SetName(_more, text);
                AutomationProperties.SetAutomationId(_more, "pos-oo-more-" + o.OrderId);
                _more.Visibility = Visibility.Visible;
            }
            else
            {
                _more.Visibility = Visibility.Collapsed;
                _more.ClearValue(AutomationProperties.AutomationIdProperty);
            }
        }

        public void Unbind()
        {
            _current = null;
            _open.ClearValue(AutomationProperties.AutomationIdProperty);
            Badge(_idle, null, null);
            Badge(_calm, null, null);
            FiscalFirst(null, null);
            // Removing the line blocks means the next Bind builds them again for its own bill.
            _lines.Children.Clear();
            _lines.Visibility = Visibility.Collapsed;
            _lines.ClearValue(AutomationProperties.AutomationIdProperty);
            _more.Visibility = Visibility.Collapsed;
            _more.ClearValue(AutomationProperties.AutomationIdProperty);
        }

        private void FiscalFirst(string? text, OrderSummary? o)
        {
            // Expects the pill's child to be a TextBlock.
            var label = (TextBlock)_ff.Child;
            if (text is null || o is null)
            {
                _ff.Visibility = Visibility.Collapsed;
                label.ClearValue(AutomationProperties.AutomationIdProperty);
                return;
            }
            // Only the visible text gets the hourglass prefix; the accessible name carries the
            // plain badge text.
            label.Text = "⏳ " + text;
            AutomationProperties.SetAutomationId(label, "pos-oo-fiscal-first-" + o.OrderId);
            AutomationProperties.SetName(label, text);
            _ff.Visibility = Visibility.Visible;
        }

        private void Badge(Border pill, PosBillTimer? t, OrderSummary? o)
        {
            var label = (TextBlock)pill.Child;
            if (t is null || o is null)
            {
                pill.Visibility = Visibility.Collapsed;
                label.ClearValue(AutomationProperties.AutomationIdProperty);
                return;
            }
            var text = PosOpenBills.Badge(_view._tx, t);
            label.Text = text;
            AutomationProperties.SetAutomationId(label, "pos-oo-timer-" + o.OrderId);
            AutomationProperties.SetName(label, text);
            // The help text carries the longer timer description, while the name holds the short
            // badge.
            AutomationProperties.SetHelpText(label, PosOpenBills.Describe(_view._tx, t));
            pill.Visibility = Visibility.Visible;
        }
    }
}
