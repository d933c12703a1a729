/*
 * Builds a WPF sheet that lists a location's orders from the session monitor, showing either the
 * handoff queue or all orders, filtered by the search box, sorted by an optional list look and
 * capped at 50 rows. RenderAll rebuilds the header (the filter segment with the queue count, plus
 * a refresh-failure banner) and then calls RenderList, which rebuilds only the rows. Monitor order
 * changes trigger RenderAll, while receipt-state changes and typing trigger RenderList. Each row
 * offers hand-over, refund and print buttons depending on payment state and session. Event
 * subscriptions are attached on Loaded and detached on Unloaded.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using Garvora.Core.Models;
using Garvora.Orders.State;
using DravaTra.App.Design.ServiceWindows;
using DravaTra.App.Design.Windows.Money;
using DravaTra.App.Session;
using DravaTra.App.Strings;
using DravaTra.App.Ui;
using DravaTra.Catalog;
using DravaTra.Design.Look;
using DravaTra.Design.Model;
using DravaTra.Money;
using OrdersOrderDisplay = Garvora.Orders.Logic.OrderDisplay;
using PrintPaperDocs = DravaTra.App.Session.PosPaperDocs;

namespace DravaTra.App.Screens;

/// <summary>
/// Handoff queue: paid server orders — pickup / delivery / dine-in,
/// including orders typed via PosWeb. One tap marks handed over (AC-S-22).
/// </summary>
public sealed class OnlineOrdersView : UserControl, IPosSheet
{
  private readonly PosShell _shell;
  private readonly PosReceiptsModel _receipts;
  private readonly StackPanel _list = new();
  private readonly ContentControl _head = new() { IsTabStop = false, Focusable = false };
  private readonly TextBox _search;
  /// <summary>
  /// True shows only the handoff queue and false shows every order for the location; it is set by
  /// the constructor and by SetFilter.
  /// </summary>
  private bool _handoffOnly = true;

  public OnlineOrdersView(PosShell shell, PosReceiptsModel receipts, bool handoffOnly = true)
  {
    _shell = shell;
    _receipts = receipts;
    _handoffOnly = handoffOnly;

    _search = Ux.Input(
      Ux.Id("online-orders-search"),
      PosAppStrings.PosOnlineSearchHint);
    // Typing redraws only the rows, so the header and its filter stay as they are.
    _search.TextChanged += (_, _) => RenderList();

    // Phase Plan (§3.4 / task 55/54) — service-window area + parts.
    StackPanel searchField = Ux.Labeled(PosAppStrings.PosOnlineSearchHint, _search);
    // Plan is read once here, so the search field's visibility is fixed when the sheet is built.
    PosWindowArrange.HideIfHidden(searchField, Plan, "onlineSearch");

    UIElement body = Ux.Column(8,
      searchField,
      _head,
      _list);

    Content = PosSheet.Frame(PosAppStrings.PosOnlineOrders, body,
      onClose: () => shell.Close(this), id: "online-orders-sheet");

    Loaded += (_, _) =>
    {
      // Idempotent subscribe — we can be re-opened without an Unload.
      _shell.Session.Monitor.OrdersChanged -= OnOrders;
      _shell.Session.Monitor.OrdersChanged += OnOrders;
      receipts.State.Changed -= OnReceipts;
      receipts.State.Changed += OnReceipts;
      // Rendering on every load makes the sheet reflect the monitor's current state even after it
      // has been reopened.
      RenderAll();
      _search.Focus();
    };
    Unloaded += (_, _) =>
    {
      _shell.Session.Monitor.OrdersChanged -= OnOrders;
      receipts.State.Changed -= OnReceipts;
    };
  }

  /// <summary>
  /// BeginInvoke queues the redraw on this control's dispatcher thread, which WPF element changes
  /// require. The event arguments are ignored and the current state is re-read.
  /// </summary>
  private void OnOrders(OrdersUi _) => Dispatcher.BeginInvoke(new Action(RenderAll));
  private void OnReceipts(ReceiptsUiState _) => Dispatcher.BeginInvoke(new Action(RenderList));

  /// <summary>
  /// Null when the session has no current location; it is passed to the OmniOrders filters and
  /// makes ListLook return null.
  /// </summary>
  private string? LocationId => _shell.Session.CurrentLocation?.Id;

  /// <summary>Phase Plan (§3.4 / task 55/54) — the service window's effective plan.</summary>
  private PosWindowPlan Plan => PosWindowArrange.PlanOf(_shell, "onlineOrders");

  /// <summary>The aligned list look for the local online-orders list row.</summary>
  private PosListLook? ListLook()
  {
    string? locationId = LocationId;
    if (locationId is null)
    {
      // No look means rows use the default layout and the sort gets a null key.
      return null;
    }

    PosScreenDesign design = PosWindowDesign.Of(_shell.Session.Controller.ViewFor(locationId)).Design;
    // The look input mixes theme touch/large flags with screen density and size class, and it is
    // recomputed on every RenderList.
    PosLookInput input = new(_shell.Window.AppTheme.Touch, _shell.Session.ScreenDipPerMm,
      _shell.Session.ScreenSize.Class, _shell.Window.AppTheme.Large);
    return PosServiceWindowLists.Look(design, "onlineOrders", input, false);
  }

  private void RenderAll()
  {
    OrdersUi o = _shell.Session.Monitor.Orders;
    // The queue is computed here only for the count on the handoff segment label: 3 queued orders
    // give "<handoff> (3)", and zero shows no count.
    IReadOnlyList<OrderSummary> queue = OmniOrders.HandoffQueue(o.Orders, LocationId);

    StackPanel head = new();
    head.Children.Add(Ux.Segmented(Ux.Id("online-orders-filter"), PosAppStrings.PosOnlineFilterHandoff, new[]
    {
      (label: $"{PosAppStrings.PosOnlineFilterHandoff}{(queue.Count > 0 ? $" ({queue.Count})" : "")}", on: _handoffOnly, (Action)(() => SetFilter(true))),
      (label: PosAppStrings.PosOnlineFilterAll, on: !_handoffOnly, (Action)(() => SetFilter(false)))
    }));

    // Refresh failure with retry (COMPLETION.md §26.4). Shown fresh or
    // stale — never as an empty "nothing here" when we don't know.
    if (o.Error is not null)
    {
      StackPanel failed = Ux.Column(0,
        Ux.Text(PosAppStrings.PosOnlineRefreshFailed, "Garvora.Text.Body", bold: true),
        Ux.Caption(o.Error));
      // The refresh task is not awaited; the rows change when the monitor raises OrdersChanged,
      // which calls RenderAll.
      Button retry = Ux.Button(PosAppStrings.PosOnlineRetry, testId: null,
        onClick:
 () => _shell.Session.Monitor.RefreshAsync(), kind: ButtonKind.Normal);
      head.Children.Add(Ux.Group("online-orders-refresh-failed",
        ScreenTone.Soft(Ux.Split(failed, retry), "Pos.DangerSoft",
          new Thickness(12, 6, 12, 6), new Thickness(0, 8, 0, 0),
          "Pos.DangerText"),
        PosAppStrings.PosOnlineRefreshFailed));
    }

    // Children[0] is always the filter segment because it is added first, so the failure banner is
    // not affected by this call.
    PosWindowArrange.HideIfHidden(head.Children[0], Plan, "onlineFilter");

    // The header is replaced wholesale and the rows are then redrawn, which keeps the filter state
    // and the rows in step.
    _head.Content = head;
    RenderList();
  }

  private void SetFilter(bool handoff)
  {
    _handoffOnly = handoff;
    // A full render is needed because the segment's on flags and count label are built only in
    // RenderAll.
    RenderAll();
  }

  private void RenderList()
  {
    OrdersUi o = _shell.Session.Monitor.Orders;
    IReadOnlyList<OrderSummary> source = _handoffOnly
      ? OmniOrders.HandoffQueue(o.Orders, LocationId)
      : OmniOrders.OrdersForLocation(o.Orders, LocationId);
    PosListLook? look = ListLook();
    // Search runs first, then the look's sort using ScheduledFor and OrderNumber as keys, then the
    // cap. With 80 matches, only the first 50 after sorting appear.
    List<OrderSummary> rows = PosServiceWindowLists.SortOnline(
      OmniOrders.Search(source, _search.Text).ToList(), look?.Sort,
      order => order.ScheduledFor, order => order.OrderNumber).Take(50).ToList();

    // Hand-over and refund buttons are disabled while the receipts model is busy or loading; print
    // buttons ignore this flag.
    bool printBusy = _receipts.State.Value.Busy || _receipts.State.Value.Loading;
    _list.Children.Clear();
    if (rows.Count == 0)
    {
      _list.Children.Add(Ux.Muted(PosAppStrings.PosOnlineNoResults));
      return;
    }

    // Every row, including the last, is followed by a divider.
    foreach (OrderSummary order in rows)
    {
      _list.Children.Add(OrderRow(order, printBusy, look));
      _list.Children.Add(Ux.Divider());
    }
  }

  private UIElement OrderRow(OrderSummary o, bool busy, PosListLook? look)
  {
    bool paid = OmniOrders.IsPaid(o);
    bool refunded = OmniOrders.IsRefunded(o);
    // Any other order type, dine-in included, gets the plate icon.
    string typeIcon = o.OrderType switch
    {
      "pickup" => "🥡",
      "delivery" => "🛵",
      _ => "🍽️"
    };
    // Without an order number (0), the first six characters of OrderId are shown; Min keeps a
    // shorter id such as "abc" whole.
    string number = o.OrderNumber != 0 ? $"#{o.OrderNumber}" : o.OrderId.Substring(0, Math.Min(6, o.OrderId.Length));
    string title = typeIcon + " " + number +
                   (string.IsNullOrWhiteSpace(o.CustomerName) ? "" : " · " + o.CustomerName);
    // A blank status is looked up as "new".
    string status = OrdersOrderDisplay.StatusLabel(
      _shell.Session.Monitor.Strings,
      string.IsNullOrWhiteSpace(o.Status) ? "new" : o.Status,
      o.OrderType);
    // Refunded takes precedence over paid, so a refunded order never shows the paid badge.
    string payBadge = refunded ? PosAppStrings.PosRefundedBadge :
      paid ? PosAppStrings.PosPaidBadge : PosAppStrings.PosUnpaidBadge;

    List<string> meta = new() { status, payBadge };
    if (o.HandedOver)
    {
      meta.Add("✓ " + PosAppStrings.PosHandedOverBadge);
    }
    if (!string.IsNullOrWhiteSpace(o.ScheduledFor))
    {
      meta.Add("🕒 " + Scheduled(o.ScheduledFor));
    }

    string currency = _shell.Session.CurrencyOf(o.LocationId);
    string total = Ux.Price(o.TotalAmount, currency);

    // Phase Plan (§3.4) — the aligned look: which parts show and in
    // what order, each filled from the same model. No look → none of
    // this, identical to the default list above.
    if (look is not null)
    {
      // With a look, the title and meta are rebuilt only from the look's FieldIds, in their order.
      // Unknown ids are skipped, and customer, handed-over and scheduled add nothing when empty.
      // The default title built above is discarded.
      List<(string text, bool emphasise)> titleParts = new();
      meta = new List<string>();
      foreach (string field in look.FieldIds)
      {
        switch (field)
        {
          case "type": titleParts.Add((typeIcon, true)); break;
          case "number": titleParts.Add((number, false)); break;
          case "customer":
            if (string.IsNullOrWhiteSpace(o.CustomerName)) break;
            titleParts.Add((o.CustomerName, false)); break;
          case "status": meta.Add(status); break;
          case "paid": meta.Add(payBadge); break;
          case "handedOver":
            if (!o.HandedOver) break;
            meta.Add("✓ " + PosAppStrings.PosHandedOverBadge); break;
          case "scheduled":
            if (string.IsNullOrWhiteSpace(o.ScheduledFor)) break;
            meta.Add("🕒 " + Scheduled(o.ScheduledFor)); break;
        }
      }

      title = "";
      bool lastEmphasised = false;
      foreach ((string text, bool emphasise) in titleParts)
      {
        // An emphasised part (the type icon) is followed by a plain space and others by " · ", so
        // [type, number, customer] gives "🥡 #12 · <customer>".
        title = title.Length == 0 ? text : title + (lastEmphasised ? " " : " · ") + text;
        lastEmphasised = emphasise;
      }
    }

    bool showTotal = PosServiceWindowLists.Shows(look, "total");
    StackPanel inner = new()
    {
      Margin = new Thickness(0, PosServiceWindowLists.RowPad(look) ?? 8,
        0, PosServiceWindowLists.RowPad(look) ?? 8)
    };
    double? minHeight = PosMoneyWindowLists.RowMinHeight(look);
    if (minHeight is { } min)
    {
      inner.MinHeight = min;
    }

    inner.Children.Add(showTotal
      ? Ux.Split(
          Ux.Column(2,
            Ux.Text(title, "Garvora.Text.Body", null, true, true),
            Ux.Caption(string.Join(" · ", meta))),
          Ux.Text(total, "Garvora.Text.Body", null, true, true))
      : Ux.Column(2,
          Ux.Text(title, "Garvora.Text.Body", null, true, true),
          Ux.Caption(string.Join(" · ", meta))));

    // Hand-over needs OmniOrders' approval and either payment or a taking screen to collect it, so
    // an unpaid order with no taking screen gets no button; this matches HandOver's early return.
    bool canHandOver = OmniOrders.CanHandOver(o) && (paid || _shell.Taking is not null);
    bool canRefund = paid && !refunded;
    if (canHandOver || canRefund)
    {
      List<UIElement> actions = new();
      if (canHandOver)
      {
        actions.Add(Ux.Button("🥡 " + PosAppStrings.PosHandOver, Ux.Id("online-handover-" + o.OrderId),
          () => HandOver(o), ButtonKind.Primary, !busy));
      }
      if (canRefund)
      {
        Button refund = Ux.Button(PosAppStrings.PosRefund, Ux.Id("online-refund-" + o.OrderId),
          () => RefundAsync(o), ButtonKind.Normal, !busy);
        if (actions.Count > 0)
        {
          // The left gap is added only when the refund follows a hand-over button.
          refund.Margin = new Thickness(8, 0, 0, 0);
        }
        actions.Add(refund);
      }
      StackPanel row = Ux.Row(actions.ToArray());
      row.Margin = new Thickness(0, 6, 0, 0);
      // The plan decides how the action row is arranged.
      PosWindowArrange.Apply(row, Plan, "onlineRow", _shell);
      inner.Children.Add(row);
    }

    UIElement? printRow = PrintRow(o);
    if (printRow is not null)
    {
      inner.Children.Add(printRow);
    }
    // The group is keyed by order id and labelled with the same title as the row.
    return Ux.Group("online-order-" + o.OrderId, inner, title);
  }

  /// <summary>
  /// 24-R2: reprint the ONLINE order summary and the driver slip for
  /// delivery — both exist server-side now. Hidden for receipt-designed
  /// profiles and on a terminal-less machine.
  /// </summary>
  private UIElement? PrintRow(OrderSummary o)
  {
    PosSession session = _shell.Session;
    List<UIElement> buttons = new();
    // Each print button depends on its own PosPaperDocs check and stays enabled even while
    // receipts are busy.
    if (PrintPaperDocs.OnlineOrderOn(session, o))
    {
      buttons.Add(Ux.Button(PrintPaperDocs.Label("delivery.online-order"),
        Ux.Id("online-print-order-" + o.OrderId),
        () => PrintPaperDocs.OnlineOrderAsync(session, o), ButtonKind.Tonal, true));
    }
    if (PrintPaperDocs.DeliverySlipOn(session, o))
    {
      Button slip = Ux.Button(PrintPaperDocs.Label("delivery.slip"),
        Ux.Id("online-print-slip-" + o.OrderId),
        () => PrintPaperDocs.DeliverySlipAsync(session, o), ButtonKind.Tonal, true);
      if (buttons.Count > 0)
      {
        slip.Margin = new Thickness(8, 0, 0, 0);
      }
      buttons.Add(slip);
    }
    if (buttons.Count == 0)
    {
      // Null lets OrderRow skip the row entirely instead of adding an empty one.
      return null;
    }
    StackPanel row = Ux.Row(buttons.ToArray());
    row.Margin = new Thickness(0, 6, 0, 0);
    return row;
  }

  /// <summary>
  /// One-tap handoff for a PAID order (AC-S-22). Unpaid dine-in loads the
  /// tab for payment instead; unpaid pickup/delivery/online also loads the
  /// tab but auto-hands-over the moment payment completes.
  /// </summary>
  private void HandOver(OrderSummary o)
  {
    if (OmniOrders.IsPaid(o))
    {
      // The task is not awaited; the row is redrawn when the receipts state changes.
      _receipts.MarkHandedOverAsync(o);
      return;
    }

    // An unpaid order goes to the taking screen, and the sheet closes so that screen is visible.
    // Without a taking screen nothing happens, which matches OrderRow hiding the button in that
    // case.
    IPosTaking? taking = _shell.Taking;
    if (taking is null)
    {
      return;
    }
    taking.HandOverAfterPay(o);
    _shell.Session.ShowFlash(PosAppStrings.PosHandOverLoadedPay);
    _shell.Close(this);
  }

  private async Task RefundAsync(OrderSummary o)
  {
    // A false result leaves this sheet open; on success it closes and the receipts sheet opens on
    // the right.
    if (!await _receipts.RefundOnlineOrderAsync(o))
    {
      return;
    }
    _shell.Close(this);
    _shell.Open(new ReceiptsView(_shell, _receipts), "receipts",
      SheetPlacement.Right, 600);
  }

  private static string Scheduled(string iso)
  {
    // The string is parsed with the invariant culture, and unparseable input is shown unchanged. A
    // parsed time is converted to the machine's local clock, so 09:30 at offset +00:00 shows as
    // "11:30" on a machine two hours ahead.
    if (!DateTimeOffset.TryParse(iso,
          CultureInfo.InvariantCulture,
          DateTimeStyles.RoundtripKind, out DateTimeOffset when))
    {
      return iso;
    }
    return when.ToLocalTime().ToString("HH:mm", CultureInfo.InvariantCulture);
  }
}
