/*
 * Draws one venue day as a grid of tables against hours, with reservations and open orders shown
 * as bars, and lets staff create, inspect, move and edit reservations from it. Data comes from the
 * hall panel state and the order monitor. Whenever either raises an event, the day changes or the
 * user acts, Render rebuilds the whole body from the current state. The view keeps three nested
 * modes in fields: a stacked-reservation picker, a create/edit form and a reservation card. OnBack
 * unwinds them innermost first. Reservation bars take input through transparent overlays whose
 * spans TimelineHitLayout computes per lane, and overlays whose spans share a cluster open the
 * picker.
 */
using System.Text.Json.Nodes;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Automation.Peers;
using System.Windows.Automation.Provider;
using System.Globalization;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;
using Garvora.Orders.Hall;
using DravaTra.App.Session;
using DravaTra.App.Strings;
using DravaTra.App.Ui;
using DravaTra.Hall;
using DravaTra.Hall.Timeline;
using DravaTra.Taking;

namespace DravaTra.App.Screens;

/// <summary>Gantt расписания: столы × время занятости/броней на день venue. Реальные
/// данные — те же лента/монитор, что у сетки столов: брони и открытые заказы — бары
/// (стол, час старта, продолжительность).</summary>
public sealed class TableTimelineView : UserControl, IPosSheet
{
    /// <summary>
    /// Pixels per hour step. The grid width is (hour marks − 1) × 76, so 15 marks give 14 × 76 =
    /// 1064 px. Positions from the model are fractions of that width.
    /// </summary>
    private const double HourWidth = 76;
    /// <summary>
    /// Fixed width of the table-name column. The ruler spacer and the initial auto-scroll offset
    /// also use it, so the lanes line up under the ruler.
    /// </summary>
    private const double NameWidth = 136;
    /// <summary>
    /// Starts from the value for a null resource and is recomputed on every Render, so bar tops and
    /// row heights follow the current touch-target resource.
    /// </summary>
    private double _laneHeight = TimelineHitLayout.LaneHeight(null);
    /// <summary>
    /// Opacity of a pressed reservation bar. It returns to 1 on release, when the pointer leaves,
    /// when touch capture is lost, when the grid scrolls or when the grid is re-rendered.
    /// </summary>
    private const double PressedOpacity = 0.72;

    private readonly PosShell _shell;
    private readonly PosTaking? _taking;
    private readonly HallPanelController _hall;
    private readonly TimeZoneInfo _zone;
    private readonly PosHallTimelineTexts _t;
    private readonly StackPanel _body = new();
    /// <summary>
    /// Venue-local day in yyyy-MM-dd form. The model, the day label and form submission all read
    /// it.
    /// </summary>
    private string _day;
    /// <summary>
    /// Id of the reservation whose card is shown, set by tapping a bar or choosing it in the
    /// picker.
    /// </summary>
    private string? _selectedId;
    private TimelineForm? _form;
    /// <summary>
    /// Reservation ids of a tapped cluster of overlapping hit spans. While set, the picker replaces
    /// the card.
    /// </summary>
    private IReadOnlyList<string>? _pick;
    /// <summary>
    /// Header text for the picker, taken from the table name of the row whose cluster was tapped.
    /// </summary>
    private string _pickTable = "";
    /// <summary>
    /// The bar visual currently dimmed by a press. At most one is dimmed at a time.
    /// </summary>
    private UIElement? _pressed;

    private TableTimelineView(PosShell shell, PosTaking? taking)
    {
        _shell = shell;
        _taking = taking;
        _hall = shell.Session.Hall;
        // Time zone of the current location. Every clock label, the "today" calculation and the
        // conversion of form times to UTC use it.
        _zone = ReservationTimeline.ZoneOf(shell.Session.CurrentLocation);
        _t = PosHallTimelineTexts.ForLocale(shell.Session.Locale);
        // The view opens on the venue's current day, not the machine's local day.
        _day = ReservationTimeline.Today(NowMs(), _zone);
        Content = PosSheet.Frame("🗓️ " + _t.Timeline, _body, () => shell.Close(this),
            titleAutomationId: "pos-timeline-sheet", closeAutomationId: "pos-timeline-close");
        // Subscriptions are attached on Loaded and removed on Unloaded, so a closed sheet stops
        // re-rendering. The first Render also waits for Loaded.
        Loaded += delegate
        {
            _hall.State.Changed += OnState;
            shell.Session.Monitor.OrdersChanged += OnOrders;
            Render();
        };
        Unloaded += delegate
        {
            _hall.State.Changed -= OnState;
            shell.Session.Monitor.OrdersChanged -= OnOrders;
        };
    }

    public static void Open(PosShell shell, PosTaking taking)
    {
        // Starts loading hall data for the current location without awaiting it, then opens the
        // sheet right away. With no location set, the sheet shows whatever hall state already
        // exists.
        if (shell.Session.CurrentLocation?.Id is { } loc) shell.Session.Hall.OpenAsync(loc, shell.Session.Life);
        shell.Open(new TableTimelineView(shell, taking), "table-timeline", SheetPlacement.Right, 980);
    }

    private static long NowMs() => DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
    private HallPanelUiState S => _hall.State.Value;

    /// <summary>
    /// Both handlers ignore their payload and queue Render on the dispatcher, because Render reads
    /// the latest state itself.
    /// </summary>
    private void OnState(HallPanelUiState _) => Dispatcher.BeginInvoke(Render);
    private void OnOrders(Garvora.Orders.State.OrdersUi _) => Dispatcher.BeginInvoke(Render);

    /// <summary>
    /// Closes the innermost open layer: picker, then form, then card. It returns false only when
    /// none is open, so the caller can handle the back action itself.
    /// </summary>
    public bool OnBack()
    {
        if (_pick is not null)
        {
            _pick = null;
            Render();
            return true;
        }
        if (_form is not null)
        {
            _form = null;
            Render();
            return true;
        }
        if (_selectedId is not null)
        {
            _selectedId = null;
            Render();
            return true;
        }
        return false;
    }

    /// <summary>
    /// Enter submits only while a form is open. The submit task is not awaited, and errors show
    /// inside the form.
    /// </summary>
    public bool OnEnter()
    {
        if (_form is null) return false;
        _ = _form.SubmitAsync();
        return true;
    }

    /// <summary>
    /// Builds a fresh model on each call from the viewed day, the zone, the table codes, the
    /// reservations, the open orders of the current location and the current time, so the layout
    /// never lags behind the state.
    /// </summary>
    private ReservationTimelineModel Model()
    {
        var state = S;
        var orders = _shell.Session.Monitor.Orders.Orders;
        var input = new ReservationTimelineInput(
            _day,
            _zone,
            ReservationTimeline.TablesOf(state.TableCodes),
            state.Reservations,
            ReservationTimeline.OpenOrdersOf(orders, state.LocationId),
            NowMs(),
            10,
            24);
        return ReservationTimeline.Build(input);
    }

    /// <summary>
    /// Clears the form, card and picker on a day change. The form resolves its typed time against
    /// _day at submit time, so a form kept open would silently move its draft to the new day.
    /// </summary>
    private void SetDay(string day)
    {
        _day = day;
        _form = null;
        _selectedId = null;
        _pick = null;
        Render();
    }

    /// <summary>
    /// Rebuilds in a fixed order: error banner, load-failure retry or data-age caption, day
    /// navigation, hint, progress bar, then at most one of form, picker or card, and finally the
    /// grid.
    /// </summary>
    private void Render()
    {
        var state = S;
        var now = NowMs();
        var tl = Model();
        // Bar overlays and lane heights are sized from this value, so a theme with larger touch
        // targets gives taller lanes.
        _laneHeight = TimelineHitLayout.LaneHeight(TryFindResource("Pos.Size.Target") as double?);
        // Dimmed visuals from the previous render are discarded, so the pressed reference is
        // dropped without restoring opacity.
        _pressed = null;
        // The form object survives re-renders, which keeps typed text. Its root is detached from
        // its old parent before being added to the new body again.
        if (_form is not null) _form.Detach();
        _body.Children.Clear();
        if (state.Error is not null)
        {
            var panel = Ux.Split(ScreenTone.Error(state.Error),
                Ux.Button(PosAppStrings.PosCancel, Ux.Id("pos-timeline-error-close"), _hall.ClearError));
            _body.Children.Add(Ux.Group("pos-timeline-error", Spaced(panel), state.Error));
        }
        // Load failure and the data-age caption exclude each other. The copy time shows only when
        // loading did not fail.
        if (state.LoadFailed)
        {
            var retry = Ux.Button(PosAppStrings.PosOnlineRetry, Ux.Id("pos-timeline-retry"), () => _hall.RefreshAsync(_shell.Session.Life));
            _body.Children.Add(Ux.Group("pos-timeline-load-failed", Spaced(Ux.Split(ScreenTone.Error(PosAppStrings.SyncLoadFailed), retry)),
                PosAppStrings.SyncLoadFailed));
        }
        else if (state.CopyAtMs is { } copyAt)
        {
            var copy = Ux.CopyFrom(copyAt);
            _body.Children.Add(Ux.Group("pos-timeline-copy-freshness", Spaced(Ux.Caption(copy)), copy));
        }

        var previous = Ux.Button("‹", Ux.Id("pos-timeline-prev"), () => SetDay(ReservationTimeline.ShiftDay(_day, -1)));
        AutomationProperties.SetName(previous, _t.PrevDay);
        previous.MinWidth = 48;
        // "Today" is fixed at this render's clock. The button is disabled while the view already
        // shows that day.
        var today = ReservationTimeline.Today(now, _zone);
        var todayButton = Ux.Button(_t.Today, Ux.Id("pos-timeline-today"), () => SetDay(today), enabled: _day != today);
        todayButton.Margin = new Thickness(6, 0, 6, 0);
        var next = Ux.Button("›", Ux.Id("pos-timeline-next"), () => SetDay(ReservationTimeline.ShiftDay(_day, 1)));
        AutomationProperties.SetName(next, _t.NextDay);
        next.MinWidth = 48;
        var dayLabel = DayLabel(_day);
        var day = Ux.Group("pos-timeline-day", Ux.Text(dayLabel, "Garvora.Text.Body", bold: true), dayLabel);
        day.Margin = new Thickness(12, 0, 12, 0);
        day.VerticalAlignment = VerticalAlignment.Center;
        // Fills the "n" placeholder with the model's reservation count, formatted invariantly so
        // the digits do not depend on the UI culture.
        var countText = PosHallTimelineTexts.Fill(_t.Count, "n", tl.ReservationCount.ToString(CultureInfo.InvariantCulture));
        var count = Ux.Group("pos-timeline-count", Ux.Caption(countText), countText);
        count.VerticalAlignment = VerticalAlignment.Center;
        _body.Children.Add(Spaced(Ux.Row(previous, todayButton, next, day, count)));
        _body.Children.Add(Spaced(Ux.Caption(_t.Hint)));
        if (state.Loading)
            _body.Children.Add(new ProgressBar { IsIndeterminate = true, Height = 4, Margin = new Thickness(0, 0, 0, 8) });

        if (_form is not null)
            _body.Children.Add(_form.Root);
        else if (_pick is { } pickIds)
            _body.Children.Add(Pick(pickIds, state));
        else if (_selectedId is { } sel
                 && state.Reservations.FirstOrDefault(r => r.Id == sel) is { } card)
            _body.Children.Add(Card(card, state));

        // With no rows the grid is skipped. Any form, picker or card added above still shows.
        if (tl.Rows.Count == 0)
        {
            _body.Children.Add(Ux.Group("pos-timeline-no-tables", Ux.Muted(_t.NoTables), _t.NoTables));
            return;
        }
        _body.Children.Add(Grid(tl, now));
    }

    /// <summary>Краткая дата дня для шапки — локаль интерфейса (<see cref="CultureInfo.CurrentUICulture"/>).</summary>
    private string DayLabel(string day)
    {
        // Parses the stored day exactly. An unparseable value is shown as is, and a valid one is
        // formatted as short weekday, day number and short month in the UI culture.
        if (!DateTime.TryParseExact(day, "yyyy-MM-dd", CultureInfo.InvariantCulture, DateTimeStyles.None,
                out var d))
            return day;
        return d.ToString("ddd, d MMM", CultureInfo.CurrentUICulture);
    }

    private UIElement Grid(ReservationTimelineModel tl, long now)
    {
        // Clamps to one hour step, so zero or one hour mark still gives a 76 px canvas.
        var width = Math.Max(1, tl.Hours.Count - 1) * HourWidth;
        var content = new StackPanel();
        var ruler = new Canvas { Width = width, Height = 22 };
        foreach (var hour in tl.Hours)
        {
            var label = Ux.Caption(hour.Label);
            // Label x = fraction × width + 2. A mark at 0.5 on a 1064 px grid sits at 534 px.
            Canvas.SetLeft(label, hour.At * width + 2);
            ruler.Children.Add(label);
        }
        // An empty border as wide as the name column shifts the ruler so that it lines up over the
        // lanes.
        content.Children.Add(Ux.Row(new Border { Width = NameWidth }, ruler));
        foreach (var row in tl.Rows) content.Children.Add(TableRow(tl, row, width, now));
        var scroll = new ScrollViewer { Content = content, HorizontalScrollBarVisibility = ScrollBarVisibility.Auto, VerticalScrollBarVisibility = ScrollBarVisibility.Disabled };
        // Any scroll clears the pressed dimming, so a drag that scrolls the grid does not leave a
        // bar half-transparent.
        scroll.ScrollChanged += (_, _) => Unpress();
        if (tl.Now is { } nowAt)
            scroll.Loaded += (_, _) => scroll.ScrollToHorizontalOffset(Math.Max(0, NameWidth + nowAt * width - 152));
        return Ux.Group("pos-timeline-grid", scroll, _t.Timeline);
    }

    /// <summary>
    /// A row with an empty table id collects bars without a table. It gets the no-table name, no
    /// add button, no tap-to-create and the automation key "none".
    /// </summary>
    private UIElement TableRow(ReservationTimelineModel tl, TimelineRow row, double width, long now)
    {
        var tableName = row.TableId.Length == 0 ? _t.NoTable : row.Name;
        // Row height = lanes × lane height + 6. Two lanes at a 48 px lane height give 102 px.
        var height = row.Lanes * _laneHeight + 6;
        var name = Ux.Text(tableName, "Garvora.Text.Body", bold: row.BusyNow);
        name.VerticalAlignment = VerticalAlignment.Center;
        name.TextTrimming = TextTrimming.CharacterEllipsis;
        var meta = new DockPanel { Width = NameWidth, Height = height };
        if (row.TableId.Length > 0)
        {
            // The slot for the add button is computed once per render, so its label and the form
            // it opens agree on the time.
            var slot = ReservationTimeline.DefaultSlot(tl, now);
            var addLabel = PosHallTimelineTexts.Fill(PosHallTimelineTexts.Fill(_t.NewAt, "table", tableName),
                "t", ReservationTimeline.Clock(slot, _zone));
            var add = Ux.Button("＋", Ux.Id("pos-timeline-new-" + row.TableId),
                () => OpenForm(row.TableId, tableName, slot));
            AutomationProperties.SetName(add, addLabel);
            add.Margin = new Thickness(0, 2, 6, 2);
            DockPanel.SetDock(add, Dock.Right);
            meta.Children.Add(add);
        }
        meta.Children.Add(name);
        if (row.BusyNow) AutomationProperties.SetHelpText(meta, _t.BusyNow);

        // An empty Canvas receives mouse input only when it has a non-null background. The
        // transparent brush gives it one before the theme resource reference replaces it.
        var lane = new Canvas { Width = width, Height = height, Background = Brushes.Transparent, ClipToBounds = true };
        lane.SetResourceReference(Panel.BackgroundProperty, "Pos.BgSurfaceAlt");
        foreach (var hour in tl.Hours)
        {
            var grid = new Rectangle { Width = 1, Height = height, Opacity = 0.35 };
            grid.SetResourceReference(Shape.FillProperty, "Pos.Divider");
            Canvas.SetLeft(grid, hour.At * width);
            lane.Children.Add(grid);
        }
        if (row.TableId.Length > 0)
        {
            var tableId = row.TableId;
            // Accepts only presses whose original source is the lane itself. Presses on grid
            // lines, hit-testable bars or overlays do not open a form.
            Tap(lane, e => e.OriginalSource == lane, e =>
            {
                // Converts the tap to a fraction of the day width for SlotStart. A tap at x 532 on
                // 1064 px gives 0.5.
                var at = e.GetPosition(lane).X / width;
                OpenForm(tableId, tableName, ReservationTimeline.SlotStart(tl, at));
            });
            lane.Cursor = Cursors.Hand;
        }
        // Visual box per bar: left = fraction × width + 1, width = fraction × width − 2, never
        // below 10 px. A 0.01 bar on 1064 px gives 8.64, raised to 10.
        var boxes = row.Bars.Select(b => new TimelineHitLayout.BarBox(
            b.Left * width + 1, Math.Max(10, b.Width * width - 2))).ToList();
        var hits = new TimelineHitLayout.HitSpan[row.Bars.Count];
        var clusters = new Dictionary<(int Lane, int Cluster), List<string>>();
        // Hit spans are laid out separately for each lane, because bars in different lanes never
        // compete for the same vertical space.
        foreach (var groupByLane in Enumerable.Range(0, row.Bars.Count).GroupBy(i => row.Bars[i].Lane))
        {
            var ids = groupByLane.ToList();
            var spans = TimelineHitLayout.Layout([.. ids.Select(i => boxes[i])], width, 44);
            for (var k = 0; k < ids.Count; k++)
            {
                hits[ids[k]] = spans[k];
                // Only reservation bars with a non-negative cluster index are grouped, keyed by
                // lane and cluster. Open-order bars never join a picker.
                if (spans[k].Cluster < 0 || row.Bars[ids[k]].Reservation is not { } res) continue;
                var clusterKey = (groupByLane.Key, spans[k].Cluster);
                if (!clusters.TryGetValue(clusterKey, out var stack)) clusters[clusterKey] = stack = [];
                stack.Add(res.Id);
            }
        }
        var overlays = new List<UIElement>();
        for (var i = 0; i < row.Bars.Count; i++)
        {
            var b = row.Bars[i];
            // A stack is passed only when the cluster holds more than one reservation. A
            // single-member cluster behaves like a plain bar and selects directly.
            var stack = hits[i].Cluster >= 0 && clusters.TryGetValue((b.Lane, hits[i].Cluster), out var list) && list.Count > 1
                ? list
                : null;
            var (visual, over) = Bar(b, boxes[i], hits[i], stack, tableName);
            lane.Children.Add(visual);
            if (over is not null) overlays.Add(over);
        }
        // Overlays are added after every visual, so in z-order they sit above all bars of the row,
        // including neighbours their wider hit spans may cover.
        foreach (var over in overlays) lane.Children.Add(over);
        if (tl.Now is { } nowAt)
        {
            // The now line ignores hit testing, so taps on it reach the lane or the overlays
            // underneath.
            var line = new Rectangle { Width = 2, Height = height, IsHitTestVisible = false };
            line.SetResourceReference(Shape.FillProperty, "Pos.Danger");
            // The 2 px line is shifted by 1 px so that it is centred on the current time.
            Canvas.SetLeft(line, nowAt * width - 1);
            lane.Children.Add(line);
        }

        var meta2 = Ux.Row(meta, lane);
        meta2.Margin = new Thickness(0, 0, 0, 2);
        var key = row.TableId.Length == 0 ? "none" : row.TableId;
        var rowName = row.BusyNow ? tableName + " · " + _t.BusyNow : tableName;
        return Ux.Group("pos-timeline-row-" + key, meta2, rowName);
    }

    /// <summary>
    /// Returns the drawn bar and, for reservations only, a separate overlay that receives taps and
    /// automation. Open-order bars carry their own tooltip and automation name instead.
    /// </summary>
    private (FrameworkElement Visual, FrameworkElement? Overlay) Bar(
        TimelineBar bar, TimelineHitLayout.BarBox box, TimelineHitLayout.HitSpan hit,
        IReadOnlyList<string>? stack, string tableName)
    {
        string caption, fg, resource;
        if (bar.Kind == TimelineBarKind.Reservation)
            (caption, fg, resource) = StatusTone(bar.Status);
        else
            (caption, fg, resource) = (_t.Seating, "Pos.OnAccent", "Pos.Accent");
        var resv = bar.Reservation;
        var label = resv is not null
            ? $"{ReservationTimeline.Clock(bar.StartMs, _zone)} {resv.Name} · {resv.PartySize}"
            : ReservationTimeline.Clock(bar.StartMs, _zone) + " " + caption;
        // Conflicting bars get a warning prefix. The same prefixed label then feeds the tooltip
        // and the automation name.
        if (bar.Conflict) label = "⚠ " + label;
        var text = new TextBlock { Text = label, TextTrimming = TextTrimming.CharacterEllipsis, VerticalAlignment = VerticalAlignment.Center, Margin = new Thickness(6, 0, 6, 0) };
        text.SetResourceReference(TextBlock.ForegroundProperty, fg);
        var top = bar.Lane * _laneHeight + 4;
        var height = _laneHeight - 4;
        var selected = resv is not null && resv.Id == _selectedId;
        var tip = bar.Conflict ? label + " · " + _t.Conflict : label + " · " + caption;
        // Reservation visuals are plain borders that ignore hit testing, because their overlay
        // handles input. Open-order bars use BarBorder without an invoke action, so their
        // automation peer reports Custom and offers no Invoke pattern.
        Border bare = bar.Reservation is not null ? new Border() : new BarBorder();
        bare.Width = box.Width;
        bare.Height = height;
        // A 2 px border marks a conflict or the selected reservation. The brush is the danger
        // colour for conflicts and the focus ring otherwise.
        bare.BorderThickness = new Thickness(bar.Conflict || selected ? 2 : 0);
        if (bar.Reservation is not null)
            bare.IsHitTestVisible = false; // interaction on transparent overlay
        var visual = bare;
        visual.Child = text;
        visual.SetResourceReference(Border.BackgroundProperty, resource);
        visual.SetResourceReference(Border.BorderBrushProperty, bar.Conflict ? "Pos.Danger" : "Pos.FocusRing");
        visual.SetResourceReference(Border.CornerRadiusProperty, "Pos.RadiusSm");
        Canvas.SetLeft(visual, box.Left);
        Canvas.SetTop(visual, top);
        FrameworkElement? overlay = null;
        if (bar.Reservation is not null)
        {
            var rsv = bar.Reservation;
            // Selecting closes any form or picker, so only the card shows.
            void Select()
            {
                _form = null;
                _pick = null;
                _selectedId = rsv.Id;
                Render();
            }
            // The overlay's width and left come from the hit layout rather than the visual box, so
            // it can be wider than the drawn bar.
            overlay = new BarBorder
            {
                Width = hit.Width,
                Height = height,
                Background = Brushes.Transparent,
                Cursor = Cursors.Hand,
                ToolTip = tip,
                OnInvoke = Select
            };
            Canvas.SetLeft(overlay, hit.Left);
            Canvas.SetTop(overlay, top);
            AutomationProperties.SetAutomationId(overlay, "pos-timeline-bar-" + bar.Id);
            AutomationProperties.SetName(overlay, tip);
            // Accepts every press and dims the drawn visual while pressed. A clustered bar opens
            // the picker for its stack, and a lone bar selects directly. Automation Invoke always
            // selects this bar's reservation and bypasses the picker.
            Tap(overlay, _ => true, _ =>
            {
                if (stack is null) Select();
                else
                {
                    _form = null;
                    _selectedId = null;
                    _pick = stack;
                    _pickTable = tableName;
                    Render();
                }
            }, pressedVisual: visual);
        }
        else
        {
            AutomationProperties.SetAutomationId(visual, "pos-timeline-bar-" + bar.Id);
            AutomationProperties.SetName(visual, tip);
            visual.ToolTip = tip;
            visual.Cursor = Cursors.Arrow;
        }
        return (visual, overlay);
    }

    /// <summary>
    /// Tap detection: press records the pointer position relative to the whole view. Release counts
    /// only if accept still holds and TimelineHitLayout.IsTap allows the movement. Leaving the
    /// element or losing touch capture cancels. A counted tap marks the event handled before
    /// acting.
    /// </summary>
    private void Tap(FrameworkElement el, Func<MouseButtonEventArgs, bool> accept, Action<MouseButtonEventArgs> act, UIElement? pressedVisual = null)
    {
        Point? down = null;
        void Cancel()
        {
            down = null;
            // Restores opacity only if this element's visual is still the pressed one, so
            // cancelling one bar never clears another bar's press.
            if (pressedVisual is not null && ReferenceEquals(_pressed, pressedVisual))
                Unpress();
        }
        el.MouseLeftButtonDown += (_, e) =>
        {
            if (!accept(e)) return;
            down = e.GetPosition(this);
            if (pressedVisual is null) return;
            // Clears any earlier press first, which keeps at most one bar dimmed.
            Unpress();
            _pressed = pressedVisual;
            pressedVisual.Opacity = PressedOpacity;
        };
        el.MouseLeave += (_, _) => Cancel();
        el.LostTouchCapture += (_, _) => Cancel();
        el.MouseLeftButtonUp += (_, e) =>
        {
            var was = down;
            // Cancels before any check, so the dimming is cleared on every release, tap or not.
            Cancel();
            if (was is not { } start || !accept(e)) return;
            var end = e.GetPosition(this);
            if (!TimelineHitLayout.IsTap(end.X - start.X, end.Y - start.Y)) return;
            e.Handled = true;
            act(e);
        };
    }

    private void Unpress()
    {
        if (_pressed is null) return;
        _pressed.Opacity = 1;
        _pressed = null;
    }

    /// <summary>
    /// Border whose automation peer exposes the Invoke pattern and the Button control type only
    /// while OnInvoke is set. Invoke is queued on the dispatcher instead of running inside the
    /// automation call.
    /// </summary>
    private sealed class BarBorder : Border
    {
        public Action? OnInvoke { get; set; }
        protected override AutomationPeer OnCreateAutomationPeer() => new BarPeer(this);

        private sealed class BarPeer(BarBorder owner) : FrameworkElementAutomationPeer(owner), IInvokeProvider
        {
            protected override AutomationControlType GetAutomationControlTypeCore() =>
                owner.OnInvoke is not null ? AutomationControlType.Button : AutomationControlType.Custom;
            public override object? GetPattern(PatternInterface patternInterface) =>
                patternInterface == PatternInterface.Invoke && owner.OnInvoke is not null ? this : base.GetPattern(patternInterface);
            public void Invoke() => owner.Dispatcher.BeginInvoke(() => owner.OnInvoke?.Invoke());
        }
    }

    /// <summary>
    /// Lists the reservations of a tapped cluster. Ids no longer in the state are skipped, and an
    /// unparseable start is treated as 0 ms. Choosing an entry closes the picker and opens that
    /// reservation's card.
    /// </summary>
    private UIElement Pick(IReadOnlyList<string> ids, HallPanelUiState s)
    {
        var panel = new StackPanel();
        panel.Children.Add(Ux.Section(_pickTable));
        foreach (var id in ids)
        {
            if (s.Reservations.FirstOrDefault(x => x.Id == id) is not { } r) continue;
            var start = HallLogic.ParseIsoMillis(r.Start) ?? 0;
            var (status, _, _) = StatusTone(r.Status);
            var label = $"{ReservationTimeline.Clock(start, _zone)}  {r.Name} · {r.PartySize} {PosAppStrings.PosHallRsvGuests} · {status}";
            var rid = r.Id;
            panel.Children.Add(Ux.Wide(Ux.ListItem(label, Ux.Id("pos-timeline-pick-" + rid), () =>
            {
                _pick = null;
                _selectedId = rid;
                Render();
            }), 4));
        }
        // OnBack closes only the picker here, because _pick is the first layer it checks.
        var back = Ux.Button(PosAppStrings.PosCancel, Ux.Id("pos-timeline-pick-close"), () => OnBack());
        back.Margin = new Thickness(0, 8, 0, 0);
        back.HorizontalAlignment = HorizontalAlignment.Left;
        panel.Children.Add(back);
        var box = new Border { Child = panel, Margin = new Thickness(0, 0, 0, 12) };
        box.SetResourceReference(StyleProperty, "Pos.Surface");
        return Ux.Group("pos-timeline-pick", box, _pickTable);
    }

    /// <summary>Семантика статусов ТОЛЬКО как в доме (<see cref="PosHallPanel.StatusPill"/>):
    /// warning/info/accent/success.</summary>
    private static (string Text, string Fg, string Resource) StatusTone(string status) => status switch
    {
        "pending" => (PosAppStrings.PosHallRsvStatusPending, "Pos.OnWarning", "Pos.Warning"),
        "confirmed" => (PosAppStrings.PosHallRsvStatusConfirmed, "Pos.OnInfo", "Pos.Info"),
        "seated" => (PosAppStrings.PosHallRsvStatusSeated, "Pos.OnAccent", "Pos.Accent"),
        "completed" => (PosAppStrings.PosHallRsvStatusCompleted, "Pos.OnSuccess", "Pos.Success"),
        _ => (status ?? "", "Pos.TextSecondary", "Pos.BgSurface"),
    };

    /// <summary>Карточка брони: статус (<see cref="PosHallPanel.StatusPill"/>), стол —
    /// <see cref="ComboBox"/> для переноса, действия по статусу. Пока бронь в работе,
    /// кнопки неактивны.</summary>
    private UIElement Card(Garvora.Orders.Hall.Reservation r, HallPanelUiState s)
    {
        // Every write uses the session lifetime token, so the requests are not tied to this sheet
        // staying open.
        var ct = _shell.Session.Life;
        // While a reservation is in progress, its table picker and action buttons are disabled to
        // prevent overlapping requests.
        var busy = s.BusyReservationIds.Contains(r.Id);
        var (statusText, statusFg, statusFill) = StatusTone(r.Status);
        var start = HallLogic.ParseIsoMillis(r.Start) ?? 0;
        var panel = new StackPanel();
        panel.Children.Add(Ux.Split(Ux.Section(_t.EditTitle), ScreenTone.Pill(statusText, statusFg, statusFill,
            Ux.Id("pos-timeline-card-status-" + r.Id))));
        var info = $"{ReservationTimeline.Clock(start, _zone)}  {r.Name} · {r.PartySize} {PosAppStrings.PosHallRsvGuests}";
        panel.Children.Add(Ux.Text(info, "Garvora.Text.Body", null, true, true));
        if (!string.IsNullOrWhiteSpace(r.Phone)) panel.Children.Add(Ux.Caption("📞 " + r.Phone));
        if (!string.IsNullOrWhiteSpace(r.Comment)) panel.Children.Add(Ux.Caption("💬 " + r.Comment));
        if (_hall.Overlaps(r)) panel.Children.Add(Ux.Caption("⚠ " + _t.OverlapWarning));
        // A reservation that is no longer editable shows only a hint. It gets no table picker or
        // actions, but the close button is still added.
        if (!TimelineBooking.Editable(r))
        {
            panel.Children.Add(Ux.Group("pos-timeline-card-finished-" + r.Id, Ux.Muted(_t.CompletedHint), _t.CompletedHint));
        }
        else
        {
            var pick = new ComboBox { MinWidth = 220, MinHeight = 48, IsEnabled = !busy, Margin = new Thickness(0, 6, 0, 0), HorizontalAlignment = HorizontalAlignment.Left };
            AutomationProperties.SetAutomationId(pick, Ux.Id("pos-timeline-card-table-" + r.Id));
            AutomationProperties.SetName(pick, PosAppStrings.PosHallRsvTable);
            // Index 0 is the "any table" entry with no Tag, so table codes start at index 1.
            pick.Items.Add(new ComboBoxItem { Content = PosAppStrings.PosHallRsvAnyTable });
            foreach (var code in s.TableCodes)
            {
                // The reservation's current table is always enabled. Other tables are enabled only
                // if TimelineBooking.CanMoveTo allows the move, and blocked ones get a warning
                // mark.
                var fits = code.Id == r.CodeId ||
                           TimelineBooking.CanMoveTo(r, code.Id, s.Reservations);
                pick.Items.Add(new ComboBoxItem
                {
                    Content = fits ? code.Name : code.Name + " ⚠",
                    Tag = code,
                    IsEnabled = fits
                });
            }
            // Maps the current table to its list index + 1. No match gives −1 + 1 = 0, the "any
            // table" entry. It is set before SelectionChanged is attached, so the initial
            // selection sends no request.
            pick.SelectedIndex = s.TableCodes.ToList().FindIndex(c => c.Id == r.CodeId) + 1;
            pick.SelectionChanged += (_, _) =>
            {
                var code = (pick.SelectedItem as ComboBoxItem)?.Tag as TableCode;
                // Null ids are compared as empty, so reselecting the current table, or "any" for
                // an unassigned reservation, does nothing. Picking "any" for an assigned one
                // passes a null code.
                if ((code?.Id ?? "") == (r.CodeId ?? "")) return;
                _hall.AssignReservationTableAsync(r, code, ct);
            };
            panel.Children.Add(Ux.Labeled(PosAppStrings.PosHallRsvTable, pick));
            var actions = new WrapPanel { Margin = new Thickness(0, 8, 0, 0) };
            actions.Children.Add(Gap(Ux.Button("✏️ " + _t.Edit, Ux.Id("pos-timeline-card-edit-" + r.Id), () => OpenEditForm(r, s),
                ButtonKind.Normal, enabled: !busy)));
            // The actions model decides which status buttons appear. Opening a ticket also needs
            // the order-taking service this view was given.
            var actionsModel = HallPanelLogic.ReservationActions(r);
            if (actionsModel.CanConfirm)
                actions.Children.Add(Gap(Ux.Button(PosAppStrings.PosHallRsvActionConfirm, Ux.Id("pos-timeline-card-confirm-" + r.Id),
                    () => _hall.ConfirmReservationAsync(r, ct),
                    ButtonKind.Primary, enabled: !busy)));
            if (actionsModel.CanSeat)
                actions.Children.Add(Gap(Ux.Button(PosAppStrings.PosHallRsvActionSeat, Ux.Id("pos-timeline-card-seat-" + r.Id),
                    () => SeatAsync(r, ct),
                    ButtonKind.Primary, enabled: !busy)));
            if (actionsModel.CanOpenTicket && _taking is not null)
                actions.Children.Add(Gap(Ux.Button(PosAppStrings.PosHallRsvOpenTicket, Ux.Id("pos-timeline-card-open-ticket-" + r.Id),
                    () => StartAt(r), ButtonKind.Normal, enabled: !busy)));
            if (actionsModel.CanComplete)
                actions.Children.Add(Gap(Ux.Button(PosAppStrings.PosHallRsvActionComplete, Ux.Id("pos-timeline-card-complete-" + r.Id),
                    () => _hall.CompleteReservationAsync(r, ct),
                    enabled: !busy)));
            if (actionsModel.CanNoShow)
                actions.Children.Add(Gap(Ux.Button(PosAppStrings.PosHallRsvActionNoShow, Ux.Id("pos-timeline-card-noshow-" + r.Id),
                    () => _hall.NoShowReservationAsync(r, ct),
                    enabled: !busy)));
            if (actionsModel.CanCancel)
                actions.Children.Add(Gap(Ux.Button(PosAppStrings.PosHallRsvActionCancel, Ux.Id("pos-timeline-card-cancel-" + r.Id),
                    () => _hall.CancelReservationAsync(r, ct),
                    ButtonKind.Danger, enabled: !busy)));
            panel.Children.Add(actions);
        }
        var close = Ux.Button(PosAppStrings.PosCancel, Ux.Id("pos-timeline-card-close"), () => OnBack());
        close.Margin = new Thickness(0, 8, 0, 0);
        close.HorizontalAlignment = HorizontalAlignment.Left;
        panel.Children.Add(close);
        var box = new Border { Child = panel, Margin = new Thickness(0, 0, 0, 12) };
        box.SetResourceReference(StyleProperty, "Pos.Surface");
        return Ux.Group("pos-timeline-card-" + r.Id, box, info);
    }

    /// <summary>
    /// The location is read before the await. The preorder is released only when seating succeeds,
    /// a location is known and the reservation is eligible.
    /// </summary>
    private async Task SeatAsync(Garvora.Orders.Hall.Reservation r, CancellationToken ct)
    {
        var loc = S.LocationId;
        if (await _hall.SeatReservationAsync(r, ct) && loc is not null && ReservationPreorder.Eligible(r))
            _shell.Session.Controller.ReleasePreorderOnArrival(r, loc);
    }

    /// <summary>Открывает заказ на столе брони (<see cref="PosTaking.StartOrderAt"/>) и
    /// закрывает расписание.</summary>
    private void StartAt(Garvora.Orders.Hall.Reservation r)
    {
        // Returns without effect when there is no order-taking service or the reservation has no
        // table code.
        if (_taking is null) return;
        var locationId = S.LocationId;
        var code = r.CodeId ?? "";
        if (code.Length == 0) return;
        // If the code is missing from the current table list, a minimal TableCode is built from
        // the code and the reservation's table label, so the order can still open.
        var table = S.TableCodes.FirstOrDefault(c => c.Id == code)
                    ?? new TableCode(code, r.TableLabel ?? code, locationId ?? "", false, "percentage", 0);
        _taking.StartOrderAt(table, locationId);
        // The sheet closes after the order starts, leaving the order screen in front.
        _shell.Close(this);
    }

    /// <summary>
    /// Opening a form closes any card or picker. Focus is requested after Render has put the form
    /// root in the tree.
    /// </summary>
    private void OpenForm(string tableId, string tableName, long startMs)
    {
        _selectedId = null;
        _pick = null;
        _form = new TimelineForm(this, tableId, tableName, startMs);
        Render();
        _form.Focus();
    }

    /// <summary>Правка брони: черновик формы берётся из брони (<see cref="TimelineBooking.DraftOf"/>),
    /// сохранение — PATCH-диффом (<see cref="TimelineBooking.EditPatch"/>).</summary>
    private void OpenEditForm(Garvora.Orders.Hall.Reservation r, HallPanelUiState s)
    {
        // Table name comes from the state's table codes, then the reservation's own label, then
        // empty.
        var tableName = s.TableCodes.FirstOrDefault(c => c.Id == r.CodeId)?.Name ?? r.TableLabel ?? "";
        var draft = TimelineBooking.DraftOf(r, tableName);
        _selectedId = null;
        _pick = null;
        _form = new TimelineForm(this, draft.TableId, draft.TableName, draft.StartMs, r);
        Render();
        _form.Focus();
    }

    /// <summary>
    /// Both helpers overwrite the element's margin and return the same element for inline use.
    /// </summary>
    private static UIElement Gap(FrameworkElement e) { e.Margin = new Thickness(0, 0, 6, 6); return e; }
    private static FrameworkElement Spaced(FrameworkElement e) { e.Margin = new Thickness(0, 0, 0, 8); return e; }

    /// <summary>Форма создания/правки брони в сетке: стол задан кнопкой или тапом по ряду.</summary>
    private sealed class TimelineForm
    {
        /// <summary>
        /// The owner supplies the zone, the viewed day, the hall controller and the session, and it
        /// is told to drop the form and re-render when the form closes.
        /// </summary>
        private readonly TableTimelineView _owner;
        private readonly TextBox _time;
        private readonly global::System.Windows.Controls.ComboBox _duration = new() { MinHeight = 48, MinWidth = 140 };
        private readonly TextBox _party;
        private readonly TextBox _name;
        private readonly TextBox _phone;
        private readonly TextBlock _error = ScreenTone.Error("");
        private readonly Button _submit;
        private readonly string _tableId;
        private readonly string _tableName;
        /// <summary>
        /// Null for a new reservation. When set, submit sends a patch against this reservation
        /// instead of creating one.
        /// </summary>
        private readonly Garvora.Orders.Hall.Reservation? _editing;

        public TimelineForm(TableTimelineView owner, string tableId, string tableName, long startMs,
            Garvora.Orders.Hall.Reservation? editing = null)
        {
            _owner = owner;
            _editing = editing;
            _tableId = tableId;
            _tableName = tableName;
            _time = Ux.Input(Ux.Id("pos-timeline-form-time"), PosAppStrings.PosHallRsvTime,
                ReservationTimeline.Clock(startMs, owner._zone), maxLength: 5);
            AutomationProperties.SetAutomationId(_duration, Ux.Id("pos-timeline-form-duration"));
            AutomationProperties.SetName(_duration, PosAppStrings.PosHallRsvDuration);
            foreach (var mins in TimelineBooking.Durations)
                _duration.Items.Add(new ComboBoxItem { Content = $"{mins} {PosAppStrings.PosHallRsvMinutes}", Tag = mins });
            // New reservations, and edits whose duration is not positive, default to 120 minutes.
            var duration = editing is { DurationMinutes: > 0 } ? editing.DurationMinutes : 120;
            // Длительность брони может не быть в фикс-списке формы — добавляем её,
            // иначе submit ушёл бы с 120.
            if (!TimelineBooking.Durations.Contains(duration))
                _duration.Items.Add(new ComboBoxItem
                    { Content = $"{duration} {PosAppStrings.PosHallRsvMinutes}", Tag = duration });
            // Selects the item whose Tag matches the duration, falling back to the first item when
            // none does.
            _duration.SelectedIndex = Math.Max(0, _duration.Items.Cast<ComboBoxItem>().ToList()
                .FindIndex(i => i.Tag is int m && m == duration));
            // A new reservation defaults to a party of 2.
            var party = (editing?.PartySize ?? 2).ToString(CultureInfo.InvariantCulture);
            _party = Ux.Input(Ux.Id("pos-timeline-form-party"), PosAppStrings.PosHallRsvPartySize, party,
                digits: true, maxLength: 2);
            _name = Ux.Input(Ux.Id("pos-timeline-form-name"), PosAppStrings.PosHallRsvGuestName, editing?.Name ?? "");
            // Typing a name clears any shown error, including ones unrelated to the name.
            _name.TextChanged += (_, _) => _error.Text = "";
            _phone = Ux.Input(Ux.Id("pos-timeline-form-phone"), PosAppStrings.PosHallRsvPhone, editing?.Phone ?? "");
            // Cancel goes through OnBack. The picker is always cleared when a form opens, so this
            // closes the form.
            var cancel = Ux.Button(PosAppStrings.PosCancel, Ux.Id("pos-timeline-form-cancel"), () => owner.OnBack());
            _submit = Ux.Button(editing is null ? PosAppStrings.PosHallRsvSubmit : owner._t.Save,
                Ux.Id("pos-timeline-form-submit"), () => _ = SubmitAsync(), ButtonKind.Primary);
            var title = editing is null
                ? PosHallTimelineTexts.Fill(PosHallTimelineTexts.Fill(owner._t.NewAt, "table", tableName),
                    "t", ReservationTimeline.Clock(startMs, owner._zone))
                : "✏️ " + owner._t.Edit + " · " + editing.Name;
            var grid = new UniformGrid { Columns = 3 };
            grid.Children.Add(Pad(Ux.Labeled(PosAppStrings.PosHallRsvTime, _time)));
            grid.Children.Add(Pad(Ux.Labeled(PosAppStrings.PosHallRsvDuration, _duration)));
            grid.Children.Add(Pad(Ux.Labeled(PosAppStrings.PosHallRsvPartySize, _party)));
            var panel = Ux.Column(6, Ux.Section(title), grid, Ux.Labeled(PosAppStrings.PosHallRsvGuestName, _name),
                Ux.Labeled(PosAppStrings.PosHallRsvPhone, _phone),
                Ux.Group("pos-timeline-form-error", _error), PosSheet.Actions(cancel, _submit));
            var box = new Border { Child = panel, Margin = new Thickness(0, 0, 0, 12) };
            box.SetResourceReference(StyleProperty, "Pos.Surface");
            Root = Ux.Group("pos-timeline-form", box, title);
        }

        public FrameworkElement Root { get; }

        public void Focus()
        {
            // Focus is deferred through the dispatcher so the name box is in the visual tree
            // before it is focused.
            _owner.Dispatcher.BeginInvoke(() => _name.Focus());
        }

        public void Detach()
        {
            // Removes the root only from a Panel parent. Any other parent leaves it attached.
            if (Root.Parent is Panel panel) panel.Children.Remove(Root);
        }

        private static FrameworkElement Pad(FrameworkElement e) { e.Margin = new Thickness(0, 0, 8, 0); return e; }

        public async Task SubmitAsync()
        {
            // Skips submission while the hall state reports a reservation being created, so
            // repeated Enter presses do not create duplicates.
            if (_owner.S.CreatingReservation) return;
            // Accepts "9:30" or "09:30" and rejects anything at or past 24 hours. A bad time shows
            // the HH:mm hint and focuses the time box.
            if (!TimeSpan.TryParseExact(_time.Text.Trim(), ["h\\:mm", "hh\\:mm"], CultureInfo.InvariantCulture, out var span)
                || span.TotalHours >= 24)
            {
                _error.Text = PosAppStrings.PosHallRsvTime + ": HH:mm";
                _time.Focus();
                return;
            }
            // The typed wall-clock time is placed on the viewed day in the venue zone and
            // converted to UTC milliseconds.
            var startMs = ReservationTimeline.VenueLocalToUtc(
                _owner._day, span.Hours, span.Minutes, _owner._zone);
            // Falls back to 120 minutes when no duration item is selected.
            var minutes = (_duration.SelectedItem as ComboBoxItem)?.Tag is int mins ? mins : 120;
            // Unparseable party text becomes 0 and is left to validation to reject.
            var party = int.TryParse(_party.Text, NumberStyles.Integer, CultureInfo.InvariantCulture, out var n) ? n : 0;
            var draft = new TimelineDraft(
                _tableId, _tableName, startMs, minutes, party, _name.Text, _phone.Text,
                _editing?.Comment);
            var entries = _owner.S.Reservations;
            // Passes the edited reservation's id, or null for a new one, along with all
            // reservations. Results not listed below fall through to saving.
            switch (TimelineBooking.Validate(draft, entries, _editing?.Id))
            {
                case TimelineDraftError.NameRequired:
                    _error.Text = PosAppStrings.PosHallRsvGuestNameRequired;
                    _name.Focus();
                    return;
                case TimelineDraftError.Overlap:
                    _error.Text = "⚠ " + _owner._t.OverlapWarning;
                    _time.Focus();
                    return;
                case TimelineDraftError.PartyRange:
                    // The party-size message shows the allowed range 1–50.
                    _error.Text = PosAppStrings.PosHallRsvPartySize + ": 1–" +
                                  50.ToString(CultureInfo.InvariantCulture);
                    _party.Focus();
                    return;
                case TimelineDraftError.DurationRange:
                    // The duration error shows only the field label and moves no focus.
                    _error.Text = PosAppStrings.PosHallRsvDuration;
                    return;
            }
            if (_editing is { } editing)
            {
                await SaveEditAsync(editing, draft);
                return;
            }
            // Submit is disabled for the create request and re-enabled in finally, even when the
            // request fails.
            _submit.IsEnabled = false;
            try
            {
                var created = await _owner._hall.CreateReservationAsync(TimelineBooking.Input(draft), _owner._shell.Session.Life);
                // A null result keeps the form open with an error, so the typed data is not lost.
                if (created is null)
                {
                    _error.Text = PosAppStrings.PosHallRsvCreateError;
                    return;
                }
                // On success the form is dropped before Render, so the re-render shows the grid
                // without it.
                _owner._form = null;
                _owner._shell.Session.ShowFlash(PosAppStrings.PosHallRsvCreated);
                _owner.Render();
            }
            finally
            {
                _submit.IsEnabled = true;
            }
        }

        /// <summary>PATCH-дифф формы: пустой — форма просто закрывается; отказ — текст ошибки
        /// в форме; успех — flash и закрытие формы.</summary>
        private async Task SaveEditAsync(Garvora.Orders.Hall.Reservation editing, TimelineDraft draft)
        {
            var owner = _owner;
            // A null patch means nothing changed, so the form closes without sending a request.
            var patch = TimelineBooking.EditPatch(editing, draft);
            if (patch is null)
            {
                owner._form = null;
                owner.Render();
                return;
            }
            // The button is re-enabled before the result is checked, so a rejected edit can be
            // retried at once.
            _submit.IsEnabled = false;
            bool ok;
            try
            {
                ok = await owner._hall.EditReservationAsync(editing, patch, owner._shell.Session.Life);
            }
            finally
            {
                _submit.IsEnabled = true;
            }
            if (!ok)
            {
                // A rejected patch keeps the form and its values, with the rejection text shown.
                _error.Text = owner._t.UpdateRejected;
                return;
            }
            owner._form = null;
            owner._shell.Session.ShowFlash(owner._t.Updated);
            owner.Render();
        }
    }
}
