/*
 * Shows the location's hall panel from one HallPanelUiState snapshot at a time. Render clears the
 * body and rebuilds it on every change: banners for errors or a failed load, the two tab chips,
 * then either the floor scheme or the day's reservations. Hall and order events are subscribed
 * only while the panel is loaded, and each one queues a full Render on the dispatcher. A table tap
 * or a reservation button calls into the shell's taking view or the hall controller. Opening a
 * bill or starting an order also closes the panel.
 */
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using Garvora.Core.Models;
using Garvora.Orders.Hall;
using DravaTra.App.Session;
using DravaTra.App.Strings;
using DravaTra.App.Ui;
using DravaTra.Catalog;
using DravaTra.Hall;
using DravaTra.Hall.Timeline;
using DravaTra.Taking;

namespace DravaTra.App.Screens;

/// <summary>
/// The hall panel of the current location, over <see cref="HallPanelController"/>: the floor scheme with the
/// tables' state (a tap opens the table's bill or starts an order there) and the day's reservations with
/// what each allows in its status. New bookings are made in the table timeline.
/// </summary>
public sealed class HallPanelView : UserControl, IPosSheet
{
    private readonly PosShell _shell;
    private readonly HallPanelController _hall;
    private readonly StackPanel _body = new();
    /// <summary>
    /// One instance is handed to every FloorBoard that Scheme builds, so whatever the board keeps
    /// in it outlasts the re-render that replaces the board.
    /// </summary>
    private readonly FloorBoard.ViewMemory _floorView = new();
    /// <summary>
    /// Index into the built floor's Halls of the hall on show; Scheme clamps it whenever the hall
    /// count changes.
    /// </summary>
    private int _hallIdx;
    /// <summary>
    /// When false, the list hides bookings that are no longer editable or whose time is already
    /// over; the past chip flips it.
    /// </summary>
    private bool _showPast;

    public HallPanelView(PosShell shell)
    {
        _shell = shell;
        _hall = shell.Session.Hall;
        Content = PosSheet.Frame("🪑 " + PosAppStrings.PosHallPanelTitle, _body, () => shell.Close(this), "pos-hall-panel",
            closeId: "pos-hall-panel-close", scrolls: true);
        // Subscribed while shown only, so the long-lived hall state does not keep a closed panel alive.
        Loaded += (_, _) =>
        {
            _hall.State.Changed += OnState;
            shell.Session.Monitor.OrdersChanged += OnOrders;
            Render();
        };
        Unloaded += (_, _) =>
        {
            _hall.State.Changed -= OnState;
            shell.Session.Monitor.OrdersChanged -= OnOrders;
        };
        // Rendering here gives the panel content before it loads; Loaded renders again because
        // state may have changed while nothing was subscribed.
        Render();
    }

    private HallPanelUiState S => _hall.State.Value;
    private static long NowMs() => DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
    /// <summary>
    /// Both handlers ignore the event's value, since Render rereads S. BeginInvoke queues the
    /// render on the panel's dispatcher instead of running it inside the raising call.
    /// </summary>
    private void OnState(HallPanelUiState _) => Dispatcher.BeginInvoke(Render);
    private void OnOrders(Garvora.Orders.State.OrdersUi _) => Dispatcher.BeginInvoke(Render);

    private void Render()
    {
        // Read once, so every part of this render comes from the same state.
        var s = S;
        _body.Children.Clear();
        if (s.Error is { } error)
            _body.Children.Add(Spaced(Ux.Group("pos-hall-error", Ux.Split(ScreenTone.Error(error),
                Ux.Button(PosAppStrings.PosCancel, Ux.Id("pos-hall-error-close"), _hall.ClearError)), error)));
        // A failed load replaces the copy-time caption; the two never show together. Retry runs
        // under the session's lifetime token.
        if (s.LoadFailed)
            _body.Children.Add(Spaced(Ux.Group("pos-hall-load-failed", Ux.Split(ScreenTone.Error(PosAppStrings.PosHallLoadError),
                Ux.Button(PosAppStrings.PosOnlineRetry, Ux.Id("pos-hall-retry"), () => _hall.RefreshAsync(_shell.Session.Life))),
                PosAppStrings.PosHallLoadError)));
        else if (s.CopyAtMs is { } copyAt)
            _body.Children.Add(Spaced(Ux.Caption(Ux.CopyFrom(copyAt))));

        // The calls tab has no feed on this register, so the panel offers the scheme and the reservations.
        var reservations = s.Tab == HallTab.Reservations;
        _body.Children.Add(Spaced(Ux.Row(
            Tab(PosAppStrings.PosHallTabScheme, !reservations, HallTab.Scheme),
            Tab(PosAppStrings.PosHallTabReservations, reservations, HallTab.Reservations))));
        // The bar is added above the content built from the current state, so the old data stays
        // visible while loading.
        if (s.Loading) _body.Children.Add(new ProgressBar { IsIndeterminate = true, Height = 4, Margin = new Thickness(0, 0, 0, 8) });
        if (reservations) Reservations(s);
        else Scheme(s);
    }

    private UIElement Tab(string text, bool on, string tab)
    {
        var chip = Ux.Chip(text, on, Ux.Id("pos-hall-tab-" + tab), () => _hall.SetTab(tab));
        chip.Margin = new Thickness(0, 0, 8, 0);
        return chip;
    }

    // ── Scheme ───────────────────────────────────────────────────

    private void Scheme(HallPanelUiState s)
    {
        var loc = s.LocationId;
        // The open bills come from the session controller for this location, and reservations are
        // judged against the current time.
        var floor = PosTableFloor.Build(s.Floorplan, s.TableCodes, _shell.Session.Controller.OpenBills(loc),
            s.Reservations, NowMs(), null, PosTablePickView.Scheme);
        if (floor.Halls.Count == 0)
        {
            _body.Children.Add(Ux.Group("pos-hall-scheme-empty", Ux.Muted(PosAppStrings.PosHallSchemeEmpty), PosAppStrings.PosHallSchemeEmpty));
            return;
        }
        // A hall count that dropped since the pick falls back to the last hall.
        _hallIdx = Math.Clamp(_hallIdx, 0, floor.Halls.Count - 1);
        if (floor.Halls.Count > 1)
        {
            var halls = new WrapPanel();
            for (var i = 0; i < floor.Halls.Count; i++)
            {
                // A copy per pass, because the for variable is shared: capturing i would give
                // every chip the final count at tap time.
                var pick = i;
                halls.Children.Add(HallChip(floor.Halls[i].Hall.Name, i == _hallIdx, "pos-hall-floor-" + floor.Halls[i].Hall.Id,
                    () => { _hallIdx = pick; Render(); }));
            }
            _body.Children.Add(Spaced(halls));
        }
        var legend = new WrapPanel();
        foreach (var (status, text) in new[]
        {
            (TableFloorStatus.Free, PosAppStrings.PosHallSchemeLegendFree),
            (TableFloorStatus.Occupied, PosAppStrings.PosHallSchemeLegendOccupied),
            (TableFloorStatus.Reserved, PosAppStrings.PosHallSchemeLegendReserved),
            (TableFloorStatus.Soon, PosAppStrings.TableStatusReservationSoon),
        })
            legend.Children.Add(FloorBoard.LegendItem(text, status));
        _body.Children.Add(Ux.Group("pos-hall-legend", legend));
        _body.Children.Add(Spaced(Ux.Caption(PosAppStrings.PosHallSchemeStartOrder)));

        var shown = floor.Halls[_hallIdx];
        // Places are keyed by the spot's element id. A spot with a badge adds the badge text to
        // its label and gets an order label made of the badge and the price of its orders' summed
        // TotalAmount. A spot without a badge has no order label.
        var places = shown.Spots.Values.ToDictionary(p => p.ElementId, p => new FloorPlace(
            PosTableChips.Label(p.Table, p.Busy, Price) + (p.Badge is { } b ? " · " + b : ""), p.View, Selected: p.Selected,
            OrderLabel: p.Badge is { } badge ? badge + " · " + Price(p.Orders.Sum(o => o.TotalAmount)) : null));
        // Tapping a table goes through TapElement. Tapping an order label uses the element's spot,
        // and does nothing when the element has none.
        var board = new FloorBoard(shown.Hall, places,
            new FloorBoard.Labels(PosAppStrings.TableStatusZoomIn, PosAppStrings.TableStatusZoomOut, PosAppStrings.TableStatusFitAll,
                PosAppStrings.TableStatusKindBar, PosAppStrings.TableStatusKindKitchen),
            _floorView, el => Open(PosTableFloor.TapElement(floor, el.Id, 0, false), loc), _ => { },
            onOrderTap: el => Open(floor.SpotOf(el.Id) is { } spot ? PosTableFloor.TapOrders(spot) : null, loc));
        _body.Children.Add(Ux.Group("pos-hall-floor-plan", board, shown.Hall.Name));
    }

    private static UIElement HallChip(string text, bool on, string id, Action act)
    {
        var chip = Ux.Chip(text, on, Ux.Id(id), act);
        chip.Margin = new Thickness(0, 0, 8, 8);
        return chip;
    }

    /// <summary>A busy table opens its bill, a free one starts an order there; the panel then makes way for the ticket.</summary>
    private void Open(PosTablePick? pick, string? loc)
    {
        // Nothing happens without a pick or without a taking view on the shell.
        if (pick is null || _shell.Taking is not { } taking) return;
        // A busy pick that carries a bill opens it. Otherwise an order is started, which needs a
        // location; with neither, the method returns and the panel stays open.
        if (pick.Kind == PosTablePickKind.Busy && pick.Busy is { } bill) taking.OpenOrder(bill);
        else if (loc is not null) taking.StartOrderAt(pick.Table, loc);
        else return;
        _shell.Close(this);
    }

    /// <summary>
    /// Prices use the currency of the state's location at the time of formatting.
    /// </summary>
    private string Price(double amount) => Ux.Price(amount, _shell.Session.CurrencyOf(S.LocationId ?? ""));

    // ── Reservations ─────────────────────────────────────────────

    private void Reservations(HallPanelUiState s)
    {
        // The zone of the current location decides what counts as today, so the day boundary
        // follows the venue rather than the machine.
        var zone = ReservationTimeline.ZoneOf(_shell.Session.CurrentLocation);
        var now = NowMs();
        var today = ReservationTimeline.Today(now, zone);
        var tools = new WrapPanel();
        // The new-booking button appears only when the shell's taking view is a PosTaking, which
        // the timeline needs.
        if (_shell.Taking is PosTaking taking)
            tools.Children.Add(Gap(Ux.Button("＋ " + PosAppStrings.PosHallRsvNew, Ux.Id("pos-hall-rsv-new"),
                () => TableTimelineView.Open(_shell, taking), ButtonKind.Primary)));
        tools.Children.Add(Gap(Ux.Chip(PosAppStrings.PosHallRsvShowPast, _showPast, Ux.Id("pos-hall-rsv-past"),
            () => { _showPast = !_showPast; Render(); })));
        _body.Children.Add(tools);
        _body.Children.Add(Ux.Section(PosAppStrings.PosHallRsvToday));

        // The venue day's bookings by start; finished ones and those already over only on request.
        var list = s.Reservations
            .Select(r => (R: r, Start: HallLogic.ParseIsoMillis(r.Start)))
            .Where(x => x.Start is { } at && ReservationTimeline.Today(at, zone) == today)
            .Where(x => _showPast || (TimelineBooking.Editable(x.R) && x.Start!.Value + Math.Max(x.R.DurationMinutes, 0) * 60_000L >= now))
            .OrderBy(x => x.Start).ToList();
        if (list.Count == 0)
        {
            _body.Children.Add(Ux.Group("pos-hall-rsv-empty", Ux.Muted(PosAppStrings.PosHallRsvEmpty), PosAppStrings.PosHallRsvEmpty));
            return;
        }
        // start cannot be null here, because the day filter only keeps parsed starts.
        foreach (var (r, start) in list) _body.Children.Add(Row(r, start!.Value, zone, s));
    }

    private UIElement Row(Reservation r, long start, TimeZoneInfo zone, HallPanelUiState s)
    {
        var ct = _shell.Session.Life;
        // While the reservation's id is in BusyReservationIds, every action button on its row is
        // disabled.
        var busy = s.BusyReservationIds.Contains(r.Id);
        // The table name comes from the table codes, falling back to the booking's own label. The
        // info line leaves out the table part when both are empty.
        var table = s.TableCodes.FirstOrDefault(c => c.Id == r.CodeId)?.Name ?? r.TableLabel;
        var info = $"{ReservationTimeline.Clock(start, zone)}  {r.Name} · {r.PartySize.ToString(CultureInfo.InvariantCulture)} {PosAppStrings.PosHallRsvGuests}"
                   + (table is { Length: > 0 } ? " · " + PosAppStrings.PosHallRsvTable + " " + table : "");
        var panel = new StackPanel();
        panel.Children.Add(Ux.Split(Ux.Text(info, "Garvora.Text.Body", null, true, true),
            ScreenTone.Pill(StatusText(r.Status), "Pos.TextSecondary", "Pos.BgSurface", Ux.Id("pos-hall-rsv-status-" + r.Id))));
        if (!string.IsNullOrWhiteSpace(r.Phone)) panel.Children.Add(Ux.Caption("📞 " + r.Phone));
        if (!string.IsNullOrWhiteSpace(r.Comment)) panel.Children.Add(Ux.Caption("💬 " + r.Comment));
        if (_hall.Overlaps(r)) panel.Children.Add(Ux.Caption("⚠ " + PosAppStrings.PosHallRsvOverlapWarning));

        // ReservationActions decides which buttons exist. Act adds one only when it is shown, and
        // starts its task without awaiting it.
        var can = HallPanelLogic.ReservationActions(r);
        var actions = new WrapPanel { Margin = new Thickness(0, 6, 0, 0) };
        void Act(bool shown, string text, string id, Func<Task> run, ButtonKind kind = ButtonKind.Normal)
        {
            if (shown) actions.Children.Add(Gap(Ux.Button(text, Ux.Id($"pos-hall-rsv-{id}-{r.Id}"), () => _ = run(), kind, enabled: !busy)));
        }
        Act(can.CanConfirm, PosAppStrings.PosHallRsvActionConfirm, "confirm", () => _hall.ConfirmReservationAsync(r, ct), ButtonKind.Primary);
        Act(can.CanSeat, PosAppStrings.PosHallRsvActionSeat, "seat", () => SeatAsync(r, ct), ButtonKind.Primary);
        // Opening a ticket also requires the booking to name a table code.
        Act(can.CanOpenTicket && !string.IsNullOrEmpty(r.CodeId), PosAppStrings.PosHallRsvOpenTicket, "open-ticket",
            () => { StartAt(r, s); return Task.CompletedTask; });
        Act(can.CanComplete, PosAppStrings.PosHallRsvActionComplete, "complete", () => _hall.CompleteReservationAsync(r, ct));
        Act(can.CanNoShow, PosAppStrings.PosHallRsvActionNoShow, "noshow", () => _hall.NoShowReservationAsync(r, ct));
        Act(can.CanCancel, PosAppStrings.PosHallRsvActionCancel, "cancel", () => _hall.CancelReservationAsync(r, ct), ButtonKind.Danger);
        if (actions.Children.Count > 0) panel.Children.Add(actions);
        var box = new Border { Child = panel, Margin = new Thickness(0, 0, 0, 8) };
        box.SetResourceReference(StyleProperty, "Pos.Surface");
        // The info line doubles as the group's accessible name.
        return Ux.Group("pos-hall-rsv-" + r.Id, box, info);
    }

    /// <summary>
    /// A null or unrecognised status shows as pending.
    /// </summary>
    private static string StatusText(string? status) => status switch
    {
        "confirmed" => PosAppStrings.PosHallRsvStatusConfirmed,
        "seated" => PosAppStrings.PosHallRsvStatusSeated,
        "completed" => PosAppStrings.PosHallRsvStatusCompleted,
        "cancelled" => PosAppStrings.PosHallRsvStatusCancelled,
        "no_show" => PosAppStrings.PosHallRsvStatusNoShow,
        _ => PosAppStrings.PosHallRsvStatusPending,
    };

    /// <summary>Seats the guest; a preorder waiting for their arrival goes to the kitchen then.</summary>
    private async Task SeatAsync(Reservation r, CancellationToken ct)
    {
        var loc = S.LocationId;
        // The location is read before the await. The preorder is released only when seating
        // succeeds, a location is known and the booking is eligible.
        if (await _hall.SeatReservationAsync(r, ct) && loc is not null && ReservationPreorder.Eligible(r))
            _shell.Session.Controller.ReleasePreorderOnArrival(r, loc);
    }

    /// <summary>Starts the order at the booking's table (one missing from the list is built from the booking).</summary>
    private void StartAt(Reservation r, HallPanelUiState s)
    {
        // All three are required; if any is missing, no order starts and the panel stays open.
        if (_shell.Taking is not { } taking || s.LocationId is not { } loc || r.CodeId is not { Length: > 0 } code) return;
        // A code absent from the list is turned into a table from the booking: its label, or the
        // code when there is no label, at this location.
        var table = s.TableCodes.FirstOrDefault(c => c.Id == code)
                    ?? new TableCode(code, r.TableLabel ?? code, loc, false, "percentage", 0);
        taking.StartOrderAt(table, loc);
        _shell.Close(this);
    }

    /// <summary>
    /// Right and bottom spacing for items inside a WrapPanel.
    /// </summary>
    private static FrameworkElement Gap(FrameworkElement e) { e.Margin = new Thickness(0, 0, 6, 6); return e; }
    /// <summary>
    /// Bottom spacing between stacked sections of the body.
    /// </summary>
    private static FrameworkElement Spaced(FrameworkElement e) { e.Margin = new Thickness(0, 0, 0, 8); return e; }
}
