/*
 * Shows the open bills for the current taking location as a sheet, optionally filtered by bill
 * kind through segmented chips, and tapping a bill's total closes the sheet and opens that order.
 * While loaded, it listens for order changes from the session monitor and rebuilds the chips and
 * rows from the controller's open bills on each change. The chosen kind is static, so every
 * instance of the view shares it.
 */
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Garvora.Core.Models;
using DravaTra.App.Strings;
using DravaTra.App.Ui;
using DravaTra.App.Session;
using DravaTra.Taking;
using Garvora.Orders.Logic;
using Garvora.Orders.State;

namespace DravaTra.App.Screens;

/// <summary>Pedidos abiertos; un toque abre la cuenta.</summary>
public sealed class OpenBillsView : UserControl, IPosSheet
{
    private readonly PosShell _shell;
    private readonly PosTaking _taking;
    private readonly ContentControl _chips = new() { IsTabStop = false, Focusable = false };
    private readonly StackPanel _list = new();

    /// <summary>
    /// Null means no explicit pick; Render passes it through PosOpenBills.EffectiveKind to get the
    /// filter actually applied.
    /// </summary>
    public static OpenBillKind? Kind { get; private set; }

    public OpenBillsView(PosShell shell, PosTaking taking)
    {
        _shell = shell;
        _taking = taking;

        Content = PosSheet.Frame(OrdersStrings.OpenBillsTitle,
            Ux.Column(8, _chips, _list),
            () => shell.Close(this),
            "pos-open-bills", null, null, null, true, true);

        Loaded += (_, _) =>
        {
            // Subscribing on Loaded and removing the handler on Unloaded keeps a view that is off
            // screen from rendering on order changes.
            shell.Session.Monitor.OrdersChanged += OnOrders;
            Render();
        };
        Unloaded += (_, _) => shell.Session.Monitor.OrdersChanged -= OnOrders;
    }

    /// <summary>
    /// Queues Render on the view's dispatcher rather than running it inline, since Render rebuilds
    /// UI elements.
    /// </summary>
    private void OnOrders(OrdersUi _) => Dispatcher.BeginInvoke((System.Action)Render);

    /// <summary>Fila del menú con el número de cuentas abiertas.</summary>
    public static string MenuLabel(PosTaking taking) =>
        "🧾 " + OrdersStrings.OpenBillsMenu(taking.Controller.OpenBills(taking.Controller.Taking.Value.Location?.Id).Count);

    /// <summary>
    /// Any kind not matched here, including dine-in, gets the dine-in label.
    /// </summary>
    internal static string KindLabel(OpenBillKind k) => k switch
    {
        OpenBillKind.TakeOut => OrdersStrings.BillKindTakeout,
        OpenBillKind.Delivery => OrdersStrings.BillKindDelivery,
        OpenBillKind.Online => OrdersStrings.BillKindOnline,
        _ => OrdersStrings.BillKindDineIn,
    };

    private void Render()
    {
        var ui = _taking.Controller.Taking.Value;
        var bills = _taking.Controller.OpenBills(ui.Location?.Id);
        var kinds = PosOpenBills.Kinds(bills);
        var selected = PosOpenBills.EffectiveKind(bills, Kind);

        // Chips appear only when there are at least two kinds; tapping the already selected chip
        // picks null, clearing the filter.
        _chips.Content = kinds.Count > 1
            ? Ux.Segmented(Ux.Id("pos-open-orders-kind"), OrdersStrings.BillKindLabel, kinds
                .Select(k => ($"{KindLabel(k.Item1)} · {k.Item2}",
                    selected == k.Item1, (System.Action)(() => Pick(selected == k.Item1 ? null : k.Item1)))).ToList())
            : null;

        _list.Children.Clear();
        var rows = PosOpenBills.Rows(bills, selected);
        // An empty list shows one muted group and no dividers.
        if (rows.Count == 0)
        {
            _list.Children.Add(Ux.Group("pos-open-bills-empty", Ux.Muted(OrdersStrings.OpenBillsEmpty),
                OrdersStrings.OpenBillsEmpty));
            return;
        }

        // The current order is matched ignoring case, and its row gets a check mark and the
        // opposite button flag to the others.
        var current = ui.TargetOrder?.OrderId;
        foreach (var o in rows)
        {
            _list.Children.Add(BillRow(o, string.Equals(o.OrderId, current, System.StringComparison.OrdinalIgnoreCase)));
            _list.Children.Add(Ux.Divider());
        }
    }

    private void Pick(OpenBillKind? kind)
    {
        // Writing the shared static kind also sets the filter for later instances of this view.
        Kind = kind;
        Render();
    }

    private UIElement BillRow(OrderSummary o, bool current)
    {
        var label = PosStaleBills.Label(o);
        var info = Ux.Column(2,
            Ux.Text(label, "Garvora.Text.Body", null, current, true),
            Ux.Caption(KindLabel(PosOpenBills.KindOf(o)) + (current ? " · ✓" : "")));
        var total = Ux.Button(Ux.Price(o.TotalAmount, _shell.Session.CurrencyOf(o.LocationId)),
            Ux.Id("pos-open-bill-" + o.OrderId), () => Open(o), ButtonKind.Normal, !current);
        var row = Ux.Split(info, total);
        row.Margin = new Thickness(0, 6, 0, 6);
        return row;
    }

    private void Open(OrderSummary o)
    {
        // The sheet is closed before the order is opened.
        _shell.Close(this);
        _taking.OpenOrder(o);
    }
}
