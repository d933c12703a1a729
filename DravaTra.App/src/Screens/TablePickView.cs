/*
 * Builds a sheet for choosing a table: a flat list of tables, or a floor scheme showing one hall
 * at a time. Each rebuild reads fresh data through the Host delegates and replaces the body
 * content in full. View mode, shown hall and the spot whose orders are listed live in fields, so
 * they survive rebuilds. Taps on tables, orders or "no table" all end in Done, which closes the
 * sheet once and then passes the pick to the host. A change in window height of more than 24
 * pixels rebuilds the sheet so the floor viewport fits again.
 */
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Threading;
using Garvora.Core.Models;
using Garvora.Orders.Hall;
using DravaTra.App.Strings;
using DravaTra.App.Ui;
using DravaTra.Catalog;
using DravaTra.Taking;

namespace DravaTra.App.Screens;

public sealed class TablePickView : UserControl, IPosSheet
{
    private readonly Host _host;
    private readonly PosTableFloorTexts _tx;
    private readonly ContentControl _body;
    /// <summary>
    /// The same instance goes to every FloorBoard built in Scheme, so whatever the board keeps in
    /// it outlives each Render.
    /// </summary>
    private readonly FloorBoard.ViewMemory _floorView = new();

    /// <summary>
    /// Null means the model's DefaultView is used.
    /// </summary>
    private PosTablePickView? _view;
    /// <summary>
    /// Null means the model's StartHall; any value is clamped into range when used.
    /// </summary>
    private int? _hallIdx;
    /// <summary>
    /// Element id of the spot whose orders are listed instead of the scheme or list.
    /// </summary>
    private string? _ordersOf;
    /// <summary>
    /// Set once a pick is made; after that Refresh and Done do nothing.
    /// </summary>
    private bool _done;
    /// <summary>
    /// Starts as NaN, and any comparison with NaN is false. So resize and load events only rebuild
    /// after ViewportBudget has stored a height, which happens only in scheme view.
    /// </summary>
    private double _budgetWinH = double.NaN;

    internal TablePickView(Host host)
    {
        _host = host;
        _tx = PosTableFloorTexts.For(host.Locale);
        _body = new ContentControl { IsTabStop = false, Focusable = false };
        Content = PosSheet.Frame("🪑 " + PosTicketDockTexts.For(host.Locale).TablePick, _body, host.Close, "pos-table-sheet", null, "pos-table-close");
        // A height change of 24 pixels or less keeps the current layout and avoids rebuilding on
        // small resizes.
        SizeChanged += (_, _) => { if (Math.Abs(WinH() - _budgetWinH) > 24) { Render(); } };
        Loaded += (_, _) => { if (Math.Abs(WinH() - _budgetWinH) > 24) { Render(); } };
        Render();
    }

    public void Refresh()
    {
        if (!_done)
        {
            Render();
        }
    }

    private void Render()
    {
        var model = _host.Model();
        // Without a scheme the list is forced, whatever _view holds.
        var view = model.HasScheme ? _view ?? model.DefaultView : PosTablePickView.List;
        var col = new StackPanel();
        var bar = new WrapPanel();
        bar.Children.Add(Cell(PosAppStrings.PosNoTable, _host.SelectedTableId() is null, "pos-table-option-none", () => Done(null)));
        if (model.HasScheme)
        {
            bar.Children.Add(Toggle("🗺 " + _tx.Scheme, view == PosTablePickView.Scheme, "pos-table-view-scheme", PosTablePickView.Scheme));
            bar.Children.Add(Toggle("☰ " + _tx.List, view == PosTablePickView.List, "pos-table-view-list", PosTablePickView.List));
        }

        var cancel = Ux.Button(PosAppStrings.PosCancel, Ux.Id("pos-table-cancel"), _host.Close, ButtonKind.Normal, fill: true);
        cancel.VerticalAlignment = VerticalAlignment.Top;
        col.Children.Add(Ux.Split(bar, cancel));

        // The orders view is kept only while that spot still has more than one order; otherwise
        // the field is cleared and the normal view is drawn.
        if (_ordersOf is not null && model.SpotOf(_ordersOf) is { Orders.Count: > 1 } spot)
        {
            Orders(spot, col);
            _body.Content = col;
            return;
        }
        _ordersOf = null;

        if (view == PosTablePickView.Scheme)
        {
            Scheme(model, col);
        }
        else
        {
            // One table can sit in several spots or halls, so tables are deduplicated by Id.
            // Unplaced tables are appended after them without that check.
            col.Children.Add(List([.. model.Halls.SelectMany(h => h.Spots.Values.Select(s => s.Table)).DistinctBy(t => t.Id), .. model.Unplaced]));
        }

        _body.Content = col;
    }

    private UIElement Toggle(string text, bool on, string testId, PosTablePickView v) => Cell(text, on, testId, () => { _view = v; Render(); }, 0);

    private void Scheme(PosTableFloorModel m, StackPanel col)
    {
        // For example, _hallIdx 5 with 3 halls shows hall index 2.
        var idx = Math.Clamp(_hallIdx ?? m.StartHall, 0, m.Halls.Count - 1);
        var shown = m.Halls[idx];

        if (m.Halls.Count > 1)
        {
            var halls = new WrapPanel { Margin = new Thickness(0, 2, 0, 0) };
            for (var i = 0; i < m.Halls.Count; i++)
            {
                var pick = i;
                halls.Children.Add(Cell(m.Halls[i].Hall.Name, i == idx, "pos-table-floor-hall-" + m.Halls[i].Hall.Id, () => { _hallIdx = pick; Render(); }, 0));
            }

            col.Children.Add(Ux.Group("pos-table-floor-halls", halls));
        }

        var legend = new WrapPanel();
        foreach (var s in new[] { TableFloorStatus.Free, TableFloorStatus.Occupied, TableFloorStatus.Reserved, TableFloorStatus.Soon })
        {
            legend.Children.Add(FloorBoard.LegendItem(StatusLabel(s), s));
        }

        col.Children.Add(Ux.Group("pos-table-floor-legend", legend));

        // Keys are the spots' ElementId, which must be unique within a hall or ToDictionary
        // throws.
        var plan = shown.Spots.Values.ToDictionary(
            s => s.ElementId,
            s => new FloorPlace(
                PosTableChips.Label(s.Table, s.Busy, _host.Price) + " · " + StatusLabel(s.View.Status)
                    + (s.Badge is { } b ? " · " + b : ""),
                s.View, Selected: s.Selected, OrderLabel: OrderPlate(s)));
        if (shown.Empty)
        {
            var empty = Ux.Caption(_tx.EmptyHall);
            empty.TextWrapping = TextWrapping.Wrap;
            empty.Margin = new Thickness(0, 6, 0, 2);
            col.Children.Add(Ux.Group("pos-table-floor-empty", empty));
        }

        var board = new FloorBoard(
            shown.Hall,
            plan,
            new FloorBoard.Labels(PosAppStrings.TableStatusZoomIn, PosAppStrings.TableStatusZoomOut, PosAppStrings.TableStatusFitAll, PosAppStrings.TableStatusKindBar, PosAppStrings.TableStatusKindKitchen),
            _floorView,
            el => Tap(m, el),
            _ => { },
            maxViewportHeight: ViewportBudget(m.Halls.Count > 1, FloorAreas.IsMultiArea(shown.Hall), m.Unplaced.Count > 0) - (shown.Empty ? 44 : 0),
            onOrderTap: el => TapOrder(m, el));
        var plan0 = Ux.Group("pos-table-floor-plan", board, shown.Hall.Name);
        plan0.Margin = new Thickness(0, 6, 0, 6);
        col.Children.Add(plan0);

        if (m.Unplaced.Count > 0)
        {
            var boxed = new WrapPanel();
            var caption = Ux.Caption(_tx.NotOnScheme + ":");
            caption.VerticalAlignment = VerticalAlignment.Center;
            caption.Margin = new Thickness(0, 0, 8, 8);
            boxed.Children.Add(caption);
            foreach (var t in m.Unplaced)
            {
                boxed.Children.Add(TableChip(t, 48, 72));
            }

            var scroll = new ScrollViewer { Content = boxed, VerticalScrollBarVisibility = ScrollBarVisibility.Auto, PanningMode = PanningMode.VerticalOnly, MaxHeight = 116 };
            col.Children.Add(Ux.Group("pos-table-floor-unplaced", scroll, _tx.NotOnScheme));
        }
    }

    /// <summary>
    /// Only spots with a badge get a plate; its amount is the sum of all the spot's orders.
    /// </summary>
    private string? OrderPlate(PosTableFloorSpot s) => s.Badge is { } b ? b + " · " + _host.Price(s.Orders.Sum(o => o.TotalAmount)) : null;

    private void TapOrder(PosTableFloorModel m, FloorElement el)
    {
        if (m.SpotOf(el.Id) is not { } spot)
        {
            return;
        }

        // A direct pick closes the sheet. With more than one order, the sheet switches to the
        // orders list. Otherwise the tap does nothing.
        if (PosTableFloor.TapOrders(spot) is { } direct)
        {
            Done(direct);
        }
        else if (spot.Orders.Count > 1)
        {
            _ordersOf = spot.ElementId;
            Render();
        }
    }

    private void Orders(PosTableFloorSpot spot, StackPanel col)
    {
        var caption = Ux.Caption(string.Format(CultureInfo.InvariantCulture, _tx.OrdersOfTable, spot.Table.Name));
        caption.Margin = new Thickness(0, 8, 0, 6);
        col.Children.Add(caption);
        var list = Ux.Wrap([]);
        foreach (var o in spot.Orders)
        {
            list.Children.Add(Cell(PosTableFloor.OrderLabel(o.OrderNumber, o.OrderId) + " · " + _host.Price(o.TotalAmount), false, "pos-table-floor-order-option-" + o.OrderId, () => Done(PosTableFloor.PickOrder(spot, o))));
        }

        list.Children.Add(Cell("← " + _tx.Back, false, "pos-table-floor-orders-back", () => { _ordersOf = null; Render(); }));
        col.Children.Add(Ux.Group("pos-table-floor-orders", list));
    }

    private double WinH()
    {
        var w = Window.GetWindow(this)?.ActualHeight;
        // A null window, or one not yet laid out (height 0), fails the > 0 test, so the primary
        // screen height is used.
        return w > 0 ? w.Value : SystemParameters.PrimaryScreenHeight;
    }

    private double ViewportBudget(bool halls, bool areas, bool unplaced)
    {
        // The height is stored here so later resize events can compare against the height this
        // budget was computed for.
        var wh = _budgetWinH = WinH();
        // With hall tabs and unplaced tables but no areas, chrome is 234+58+66+16 = 374. A
        // 900-pixel window gives 526, and a 500-pixel window falls to the 220 floor.
        var chrome = 234 + (halls ? 58 : 0) + (areas ? 56 : 0) + (unplaced ? 66 : 0) + 16;
        return Math.Max(220, wh - chrome);
    }

    private void Tap(PosTableFloorModel m, FloorElement el)
    {
        // A null result leaves the sheet open.
        if (PosTableFloor.TapElement(m, el.Id, _host.TicketLines(), _host.Appending()) is { } pick)
        {
            Done(pick);
        }
    }

    private UIElement List(IReadOnlyList<TableCode> tables)
    {
        var list = Ux.Wrap([]);
        foreach (var t in tables)
        {
            list.Children.Add(TableChip(t, 64, 132));
        }

        var scroll = new ScrollViewer { Content = list, VerticalScrollBarVisibility = ScrollBarVisibility.Auto, PanningMode = PanningMode.VerticalOnly, Margin = new Thickness(0, 8, 0, 0) };
        return Ux.Group("pos-table-list", scroll);
    }

    private UIElement TableChip(TableCode t, double minHeight, double minWidth = 132)
    {
        // The busy bill is looked up per chip from the current bills, so labels and tap results
        // reflect the latest orders.
        var busy = PosTableChips.BusyBill(_host.Bills(), t);
        // Ids are compared ignoring case.
        var selected = string.Equals(_host.SelectedTableId(), t.Id, StringComparison.OrdinalIgnoreCase);
        return Cell(PosTableChips.Label(t, busy, _host.Price), selected, "pos-table-option-" + t.Id, () => Done(PosTableFloor.Tap(t, busy, _host.TicketLines(), _host.Appending())), minWidth, minHeight);
    }

    private UIElement Cell(string text, bool selected, string testId, System.Action act, double minWidth = 132, double minHeight = 64)
    {
        var t = Ux.Chip(text, selected, testId, act);
        // Height never drops below 48 pixels, even when a smaller minimum is asked for.
        t.MinHeight = Math.Max(48, minHeight);
        t.MinWidth = minWidth;
        t.Margin = new Thickness(0, 0, 8, 8);
        return t;
    }

    /// <summary>
    /// The guard stops double taps from delivering two picks. Close runs before Pick, so the host
    /// gets the result with the sheet already closed.
    /// </summary>
    private void Done(PosTablePick? pick)
    {
        if (_done)
        {
            return;
        }

        _done = true;
        _host.Close();
        _host.Pick(pick);
    }

    /// <summary>
    /// Free and any status not listed fall back to the free label.
    /// </summary>
    private static string StatusLabel(TableFloorStatus s) => s switch
    {
        TableFloorStatus.Occupied => PosAppStrings.PosHallSchemeLegendOccupied,
        TableFloorStatus.Reserved => PosAppStrings.PosHallSchemeLegendReserved,
        TableFloorStatus.Soon => PosAppStrings.TableStatusReservationSoon,
        _ => PosAppStrings.PosHallSchemeLegendFree,
    };

    /// <summary>
    /// Every member except Locale is a delegate called at use time, so each Render and tap sees the
    /// host's current model, bills and ticket state.
    /// </summary>
    internal sealed record Host(
        Func<PosTableFloorModel> Model,
        Func<IReadOnlyList<OrderSummary>> Bills,
        Func<double, string> Price,
        Func<int> TicketLines,
        Func<bool> Appending,
        Func<string?> SelectedTableId,
        Action<PosTablePick?> Pick,
        Action Close,
        string Locale);
}
