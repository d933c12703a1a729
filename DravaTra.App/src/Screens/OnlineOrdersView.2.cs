/*
 * Lists omnichannel orders for the session's current location, with a toggle between the handoff
 * queue and all orders, free-text search and a cap of 50 rows. Each row can offer hand-over and
 * refund actions. The sheet subscribes to order-monitor and receipts notifications only while
 * loaded and queues each redraw onto the dispatcher. Order changes rebuild the filter header and
 * the list. Receipts changes rebuild only the list, because that state only decides whether the
 * action buttons are disabled. A paid hand-over or refund goes through the receipts model. An
 * unpaid hand-over is passed to the taking screen and closes this sheet.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using Garvora.Core.Models;
using Garvora.Orders.Logic;
using Garvora.Orders.State;
using DravaTra.App.Session;
using DravaTra.App.Strings;
using DravaTra.App.Ui;
using DravaTra.Catalog;
using DravaTra.Money;

namespace DravaTra.App.Screens;

/// <summary>Omnichannel orders by status — hand over or refund.</summary>
public sealed class OnlineOrdersView : UserControl, IPosSheet
{
    private readonly PosShell _shell;
    private readonly PosReceiptsModel _receipts;
    private readonly StackPanel _list = new();
    private readonly ContentControl _head = new() { IsTabStop = false, Focusable = false };
    private readonly TextBox _search;
    /// <summary>
    /// The true initializer is always replaced by the constructor argument.
    /// </summary>
    private bool _handoffOnly = true;

    public OnlineOrdersView(PosShell shell, PosReceiptsModel receipts, bool handoffOnly = true)
    {
        _shell = shell;
        _receipts = receipts;
        _handoffOnly = handoffOnly;
        _search = Ux.Input(
            Ux.Id("online-orders-search"),
            PosAppStrings.PosOnlineSearchHint,
            "",
            false,
            false,
            0);
        // Each keystroke re-filters and redraws the list only; the header stays as it is.
        _search.TextChanged += (_, _) => RenderList();
        StackPanel body = Ux.Column(
            8,
            Ux.Labeled(PosAppStrings.PosOnlineSearchHint, _search),
            _head,
            _list);
        Content = PosSheet.Frame(
            PosAppStrings.PosOnlineOrders,
            body,
            () => shell.Close(this),
            "online-orders-sheet",
            isModal: true,
            dimBackdrop: true);
        // Pairing the subscriptions with Loaded and Unloaded ties the handlers to the sheet's time
        // in the visual tree, and the initial render picks up whatever state already exists.
        Loaded += (_, _) =>
        {
            shell.Session.Monitor.OrdersChanged += OnOrders;
            receipts.State.Changed += OnReceipts;
            RenderAll();
            _search.Focus();
        };
        Unloaded += (_, _) =>
        {
            shell.Session.Monitor.OrdersChanged -= OnOrders;
            receipts.State.Changed -= OnReceipts;
        };
    }

    private void OnOrders(OrdersUi _)
    {
        // Queued onto the dispatcher so the controls are only touched from the UI thread.
        Dispatcher.BeginInvoke(RenderAll);
    }

    private void OnReceipts(ReceiptsUiState _)
    {
        Dispatcher.BeginInvoke(RenderList);
    }

    private string? LocationId => _shell.Session.CurrentLocation?.Id;

    private void RenderAll()
    {
        OrdersUi o = _shell.Session.Monitor.Orders;
        // The queue is computed here only for the count in the filter label, e.g. three waiting
        // orders give "(3)" after the label; a count of zero adds nothing.
        IReadOnlyList<OrderSummary> queue = OmniOrders.HandoffQueue(o.Orders, LocationId);
        StackPanel head = new();
        head.Children.Add(Ux.Segmented(
            Ux.Id("online-orders-filter"),
            PosAppStrings.PosOnlineFilterHandoff,
            (PosAppStrings.PosOnlineFilterHandoff
                + (queue.Count > 0 ? $" ({queue.Count})" : ""), _handoffOnly,
                () => SetFilter(true)),
            (PosAppStrings.PosOnlineFilterAll, !_handoffOnly,
                () => SetFilter(false))));
        string? error = o.Error;
        if (error is not null)
        {
            StackPanel copy = Ux.Column(
                0,
                Ux.Text(PosAppStrings.PosOnlineRefreshFailed, "Garvora.Text.Body", null, false, true),
                Ux.Caption(error));
            Button retry = Ux.Button(
                PosAppStrings.PosOnlineRetry,
                enabled: true,
                onClick: () => _ = _shell.Session.Monitor.RefreshAsync());
            DockPanel bar = Ux.Split(copy, retry);
            Border strip = new()
            {
                Child = bar,
                Padding = new Thickness(12, 6, 12, 6),
                CornerRadius = new CornerRadius(8),
                Background = Ux.Rgb(0xDC2626, 0.12),
                Margin = new Thickness(0, 8, 0, 0),
            };
            head.Children.Add(Ux.Group("online-orders-refresh-failed", strip, PosAppStrings.PosOnlineRefreshFailed));
        }

        _head.Content = head;
        RenderList();
    }

    private void SetFilter(bool handoff)
    {
        _handoffOnly = handoff;
        RenderAll();
    }

    private void RenderList()
    {
        OrdersUi o = _shell.Session.Monitor.Orders;
        // The search is applied on top of whichever source the filter selects.
        IReadOnlyList<OrderSummary> orders = OmniOrders.Search(
            _handoffOnly
                ? OmniOrders.HandoffQueue(o.Orders, LocationId)
                : OmniOrders.OrdersForLocation(o.Orders, LocationId),
            _search.Text);
        // Only the first 50 matches are rendered.
        List<OrderSummary> shown = [.. orders.Take(50)];
        ReceiptsUiState rcState = _receipts.State.Value;
        // Loading or busy receipts state disables every row's action buttons.
        bool busy = rcState.Busy || rcState.Loading;
        _list.Children.Clear();
        if (shown.Count == 0)
        {
            _list.Children.Add(Ux.Muted(PosAppStrings.PosOnlineNoResults));
            return;
        }

        foreach (OrderSummary order in shown)
        {
            _list.Children.Add(OrderRow(order, busy));
            _list.Children.Add(Ux.Divider());
        }
    }

    private UIElement OrderRow(OrderSummary order, bool busy)
    {
        bool done = OmniOrders.IsPaid(order);
        bool refunded = OmniOrders.IsRefunded(order);
        string headline = (order.OrderType switch
            {
                "pickup" => "🥡",
                "delivery" => "🛵",
                _ => "🍽\uFE0F",
            })
            + " "
            + (order.OrderNumber != 0 ? $"#{order.OrderNumber}" : order.OrderId[..Math.Min(6, order.OrderId.Length)])
            + (string.IsNullOrWhiteSpace(order.CustomerName) ? "" : " · " + order.CustomerName);
        List<string> caption =
        [
            OrderDisplay.StatusLabel(
                _shell.Session.Monitor.Strings,
                string.IsNullOrWhiteSpace(order.Status) ? "new" : order.Status,
                order.OrderType),
            refunded ? PosAppStrings.PosRefundedBadge : done ? PosAppStrings.PosPaidBadge : PosAppStrings.PosUnpaidBadge,
        ];
        if (order.HandedOver)
        {
            caption.Add("✓ " + PosAppStrings.PosHandedOverBadge);
        }

        if (!string.IsNullOrWhiteSpace(order.ScheduledFor))
        {
            caption.Add("🕒 " + Scheduled(order.ScheduledFor));
        }

        StackPanel info = Ux.Column(
            2,
            Ux.Text(headline, "Garvora.Text.Body", null, true, true),
            Ux.Caption(string.Join(" · ", caption)));
        string currency = _shell.Session.CurrencyOf(order.LocationId);
        StackPanel body = new();
        body.Margin = new Thickness(0, 8, 0, 8);
        body.Children.Add(Ux.Split(
            info,
            Ux.Text(Ux.Price(order.TotalAmount, currency), "Garvora.Text.Body", null, true, true)));
        // A hand-over needs OmniOrders.CanHandOver and either a paid order, which is marked
        // directly, or a taking screen that can collect payment first. These two routes match the
        // branches in HandOver.
        bool canHandOver = OmniOrders.CanHandOver(order) && (done || _shell.Taking is not null);
        // A refund is offered only on a paid order that has not been refunded yet.
        bool canRefund = done && !refunded;
        if (canHandOver || canRefund)
        {
            List<UIElement> actions = [];
            if (canHandOver)
            {
                actions.Add(Ux.Button(
                    "🥡 " + PosAppStrings.PosHandOver,
                    Ux.Id("online-handover-" + order.OrderId),
                    () => HandOver(order),
                    ButtonKind.Primary,
                    !busy));
            }

            if (canRefund)
            {
                Button refund = Ux.Button(
                    PosAppStrings.PosRefund,
                    Ux.Id("online-refund-" + order.OrderId),
                    () => _ = RefundAsync(order),
                    enabled: !busy);
                // The spacing is added only when a hand-over button comes before the refund
                // button.
                if (actions.Count > 0)
                {
                    refund.Margin = new Thickness(8, 0, 0, 0);
                }

                actions.Add(refund);
            }

            StackPanel row = Ux.Row(actions.ToArray());
            row.Margin = new Thickness(0, 6, 0, 0);
            body.Children.Add(row);
        }

        return Ux.Group("online-order-" + order.OrderId, body, headline);
    }

    private void HandOver(OrderSummary order)
    {
        // A paid order is marked handed over in place, and the sheet stays open.
        if (OmniOrders.IsPaid(order))
        {
            _ = _receipts.MarkHandedOverAsync(order);
            return;
        }

        // For an unpaid order without a taking screen, nothing happens; the button is not rendered
        // in that case anyway.
        IPosTaking? taking = _shell.Taking;
        if (taking is null)
        {
            return;
        }

        // Loads the order for payment, shows a flash message and closes this sheet, so the cashier
        // lands on the taking screen.
        taking.HandOverAfterPay(order);
        _shell.Session.ShowFlash(PosAppStrings.PosHandOverLoadedPay);
        _shell.Close(this);
    }

    private async Task RefundAsync(OrderSummary order)
    {
        // A failed refund leaves the sheet open; a successful one replaces it with the receipts
        // sheet.
        if (!await _receipts.RefundOnlineOrderAsync(order))
        {
            return;
        }

        _shell.Close(this);
        _shell.Open(
            new ReceiptsView(_shell, _receipts),
            "receipts",
            SheetPlacement.Right,
            600);
    }

    private static string Scheduled(string iso)
    {
        // A string that does not parse is shown as it came in. A parsed time is converted to local
        // time and shown as hours and minutes only.
        if (!DateTimeOffset.TryParse(iso, System.Globalization.CultureInfo.InvariantCulture,
                System.Globalization.DateTimeStyles.RoundtripKind, out DateTimeOffset at))
        {
            return iso;
        }

        return at.ToLocalTime().ToString("HH:mm", System.Globalization.CultureInfo.InvariantCulture);
    }
}
