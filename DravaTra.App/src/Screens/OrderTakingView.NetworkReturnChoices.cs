/*
 * These small helper classes nest inside the order-taking screen. Each one holds the state a
 * callback needs and exposes methods that are bound as handlers. Caller lookup fetches a caller
 * identity, then goes through the dispatcher to cache it and rebuild the list. The network return
 * search keeps loading, error and result state, renders it into the dialog body, and uses a
 * sequence counter to drop stale responses; choosing Refund or Exchange records the pick and
 * closes the dialog. Other classes carry order type, quantity and sticky choice handling, guest
 * payment actions, fitting of the top area's height, and the customer sheet's controls.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Garvora.Core.Models;
using Garvora.Core.Support;
using Garvora.Orders.Bill;
using Garvora.Orders.Taking;
using DravaTra.App.Session;
using DravaTra.App.Strings;
using DravaTra.App.Ui;
using DravaTra.Design.Look;
using DravaTra.Design.Texts;
using DravaTra.Catalog;
using DravaTra.Money;
using DravaTra.Money.NetworkReturn;
using DravaTra.Taking;
using Garvora.UI.Controls;
using LastCaller = DravaTra.Service.LastCaller;

namespace DravaTra.App.Screens;

public sealed partial class OrderTakingView {
  private sealed partial class CallerLookup {
    /// <summary>
    /// The identity is fetched first, then applied through Dispatcher.InvokeAsync, so the cache
    /// update and the content rebuild run on the view's dispatcher.
    /// </summary>
    internal async Task LookupAsync() {
      IdentityReady ready = new IdentityReady();
      ready.lookup = this;
      ready.idt = await owner.view.LcClient.IdentityAsync(owner.loc, phone, owner.view.Session.Life);
      await owner.view.Dispatcher.InvokeAsync(ready.Apply);
    }
  }

  private sealed class IdentityReady {
    public LastCaller.CallerIdentity idt;
    public CallerLookup lookup;

    internal void Apply() {
      // The identity is cached under the phone even when the owner is no longer alive; only the
      // list rebuild is skipped. A repeated lookup for the same phone overwrites the earlier
      // entry.
      lookup.owner.identities[lookup.phone] = idt;
      if (lookup.owner.alive) lookup.owner.host.Content = lookup.owner.BuildList();
    }
  }

  private sealed class CallerPickName {
    public string name;
    public RecentCallsDialog owner;
  }

  private sealed class CallerPick {
    public LastCaller.CallerCandidate cand;
    public LastCaller.CallerTicketMode mode;
    public CallerPickName scope;

    /// <summary>
    /// Starts the ticket with the candidate and mode of this pick and the name held in the shared
    /// scope object.
    /// </summary>
    internal void Run() {
      scope.owner.StartTicketAsync(cand, mode, scope.name);
    }
  }

  private sealed class NetworkReturnSearch {
    public IReadOnlyList<(string Id, string Name)> locations;

    public PosNetworkReturnTexts t;

    public TextBox search;

    /// <summary>
    /// A null value means the search covers all locations; otherwise it holds one location id.
    /// </summary>
    public string where;

    public ContentControl whereHost;

    public Button find;

    public bool loading;

    public NetworkLookupError? error;

    public NetworkLookupResult result;

    public ContentControl body;

    public PosReceiptsModel model;

    /// <summary>
    /// Set only by Pick; it records the chosen match and whether it is a full refund or an
    /// exchange.
    /// </summary>
    public (NetworkMatch X1, RefundMode X2)? picked;

    public GarvoraDialog dlg;

    /// <summary>
    /// Incremented on each started search, so a finishing search can tell whether a newer one has
    /// replaced it.
    /// </summary>
    public int seq;

    public OrderTakingView view;

    /// <summary>
    /// When no id matches, FirstOrDefault yields the default tuple with a null Name, so an unknown
    /// id and an empty name both fall back to UnknownLocation.
    /// </summary>
    internal string LocationName(string id) {
      string text = locations.FirstOrDefault(l => l.Id == id).Name;
      return ((text != null && text.Length > 0) ? text : t.UnknownLocation);
    }

    internal void StartSearch() {
      SearchAsync();
    }

    /// <summary>
    /// Null text counts as empty, and trimming makes a whitespace-only query empty as well, which
    /// keeps Find disabled.
    /// </summary>
    internal string Query() {
      return (search.Text ?? "").Trim();
    }

    /// <summary>
    /// The selector is shown only when there are two or more locations; otherwise whereHost is left
    /// untouched. The "all" entry is selected when where is null. For locations A and B with where
    /// = "B", the entries are (all, false), (A, false), (B, true).
    /// </summary>
    internal void RenderWhere() {
      if (locations.Count < 2) {
        return;
      }
      List<(string, bool, Action)> list = new List<(string, bool, Action)> {
        (t.WhereAll, where == null, ChooseAll)
      };
      foreach (var location in locations) {
        // Each location gets its own WhereChoice, so its Choose callback holds that location's id.
        WhereChoice choice = new WhereChoice();
        choice.dialog = this;
        choice.id = location.Id;
        string name = location.Name;
        list.Add((name, where == choice.id, choice.Choose));
      }
      whereHost.Content = Ux.Column(4, Ux.Caption(t.WhereLabel), Ux.Segmented("pos-network-return-where", t.WhereLabel, list));
    }

    /// <summary>
    /// Only the selector is redrawn; the current result stays until the next search runs.
    /// </summary>
    internal void ChooseAll() {
      where = null;
      RenderWhere();
    }

    /// <summary>
    /// Rebuilds the body from state in a fixed order: loading first, then error, then result. When
    /// none of these is set, only the intro is shown.
    /// </summary>
    internal void Render() {
      find.IsEnabled = !loading && Query().Length > 0;
      StackPanel stackPanel = new StackPanel();
      stackPanel.Children.Add(Spaced(Ux.Caption(t.Intro), 8.0, 0.0));
      if (loading) {
        stackPanel.Children.Add(Ux.Group("pos-network-return-loading", Ux.Caption(t.Searching)));
      }
      else if (error.HasValue) {
        NetworkLookupError networkLookupError = error.Value;
        StackPanel child = Ux.Column(8, Ux.Caption(PosNetworkReturn.LookupErrorText(t, networkLookupError)));
        // Every error except NO_TARGET_SCOPE gets a button that runs the search again.
        if (networkLookupError != NetworkLookupError.NO_TARGET_SCOPE) {
          child.Children.Add(Ux.Button(t.Search, "pos-network-return-retry", delegate { SearchAsync(); }));
        }
        stackPanel.Children.Add(Ux.Group("pos-network-return-error", child));
      }
      else if (result != null) {
        NetworkLookupResult networkLookupResult = result;
        // Failed locations are reported as a count (two failures fill "count" with "2"), and the
        // matches that did arrive are still listed below.
        if (networkLookupResult.Failed.Count > 0) {
          stackPanel.Children.Add(Ux.Group("pos-network-return-partial", Ux.Caption(PosNetworkReturnTexts.Fill(t.Partial, "count", networkLookupResult.Failed.Count.ToString(CultureInfo.InvariantCulture)))));
        }
        if (networkLookupResult.Truncated) {
          stackPanel.Children.Add(Ux.Caption(t.Truncated));
        }
        if (networkLookupResult.Matches.Count == 0) {
          stackPanel.Children.Add(Ux.Group("pos-network-return-empty", Ux.Caption(t.NothingFound)));
        }
        foreach (var match in networkLookupResult.Matches) {
          stackPanel.Children.Add(Spaced(MatchRow(match), 8.0, 0.0));
        }
      }
      // The list scrolls inside a 460-unit height cap instead of growing the dialog.
      body.Content = new ScrollViewer {
        Content = stackPanel,
        MaxHeight = 460.0,
        VerticalScrollBarVisibility = ScrollBarVisibility.Auto
      };
    }

    internal FrameworkElement MatchRow(NetworkMatch m) {
      MatchActions actions = new MatchActions();
      actions.dialog = this;
      actions.m = m;
      Receipt receipt = m.Receipt;
      // Receipt numbers of zero or below show as a dash. The order number suffix is added only
      // when present, so receipt 42 at "North" with order "A7" reads as ReceiptOf filled with 42
      // and North, followed by " · #A7".
      string text = PosNetworkReturnTexts.Fill(PosNetworkReturnTexts.Fill(t.ReceiptOf, "number", (receipt.Number > 0) ? receipt.Number.ToString(CultureInfo.InvariantCulture) : "—"), "name", LocationName(m.LocationId)) + (string.IsNullOrEmpty(receipt.OrderNumber) ? "" : (" · #" + receipt.OrderNumber));
      // Amounts use the receipt's currency and fall back to the model's currency when the receipt
      // has none.
      StackPanel stackPanel = Ux.Column(2, Ux.Split(Ux.Text(text, "Garvora.Text.Body"), Ux.Text(BillMoney.Format(receipt.Total, receipt.Currency ?? model.Currency), "Garvora.Text.Body")));
      List<string> list = new List<string> { When(receipt.IssuedAt) };
      string name = receipt.Cashier.Name;
      if (name != null && name.Length > 0) {
        list.Add(name);
      }
      // The refunded-so-far amount appears only while something remains to refund; with nothing
      // remaining, the FullyRefunded marker appears instead.
      bool flag = PosNetworkReturn.HasRemaining(m);
      if (m.Refunded > 0.0 && flag) {
        list.Add(PosNetworkReturnTexts.Fill(t.RefundedSoFar, "amount", BillMoney.Format(m.Refunded, receipt.Currency ?? model.Currency)));
      }
      if (!flag) {
        list.Add(t.FullyRefunded);
      }
      // Parts are filtered through HasText before being joined with " · ".
      stackPanel.Children.Add(Ux.Caption(string.Join(" · ", list.Where(NetworkReturnLambdas.Instance.HasText))));
      // At most six items are listed. Quantities show up to three decimals in invariant culture,
      // so 1.5 gives "1.5" and 2 gives "2".
      foreach (ReceiptItem item in receipt.Items.Take(6)) {
        stackPanel.Children.Add(Ux.Caption("• " + item.Name + " × " + item.Qty.ToString("0.###", CultureInfo.InvariantCulture)));
      }
      // Refund and Exchange buttons appear only while the receipt still has something to refund.
      if (flag) {
        stackPanel.Children.Add(Spaced(Ux.Row(Ux.Button(t.Refund, "pos-network-return-refund", actions.Refund), Ux.Button(t.Exchange, "pos-network-return-exchange", actions.Exchange)), 0.0, 6.0));
      }
      return Ux.Group("pos-network-return-row", stackPanel, text);
    }

    /// <summary>
    /// If dlg is null, the pick is only recorded and nothing is closed.
    /// </summary>
    internal void Pick(NetworkMatch m, RefundMode mode) {
      picked = (m, mode);
      dlg?.RequestClose(true);
    }

    /// <summary>
    /// An empty query does nothing. If searches 1 and 2 overlap and search 1 finishes last, its num
    /// of 1 no longer equals seq, which is 2, so its result is ignored and loading stays set until
    /// search 2 finishes.
    /// </summary>
    internal async Task SearchAsync() {
      string text = Query();
      if (text.Length != 0) {
        int num = ++seq;
        loading = true;
        error = null;
        result = null;
        Render();
        try {
          // Resuming on the captured context means the state fields and Render are updated back on
          // the context the search started from.
          NetworkLookupResult networkLookupResult = await model.NetworkLookupAsync(text, where).ConfigureAwait(continueOnCapturedContext: true);
          if (num == seq) {
            result = networkLookupResult;
          }
        }
        catch (NetworkLookupFailure ex) {
          if (num == seq) {
            error = ex.Reason;
          }
        }
        catch (Exception ex) when (!(ex is OperationCanceledException)) {
          CoreLogExtensions.Warn(view.Session.Log, "network-return", "поиск чека в других точках", ex);
          if (num == seq) {
            error = NetworkLookupError.UNAVAILABLE;
          }
        }
        if (num == seq) {
          loading = false;
          Render();
        }
      }
    }

    /// <summary>
    /// Typing only refreshes the Find button's enabled state; it never starts a search.
    /// </summary>
    internal void OnSearchChanged(object a, TextChangedEventArgs b) {
      find.IsEnabled = !loading && Query().Length > 0;
    }

    internal void OnSearchKey(object a, KeyEventArgs e) {
      // Enter starts a search and is marked handled, so other handlers see the key as consumed.
      if (e.Key == Key.Return) {
        e.Handled = true;
        _ = SearchAsync();
      }
    }
  }

  private sealed class WhereChoice {
    public string id;

    public NetworkReturnSearch dialog;

    /// <summary>
    /// Only the scope and the selector change; the results shown are not refreshed.
    /// </summary>
    internal void Choose() {
      dialog.where = id;
      dialog.RenderWhere();
    }
  }

  private sealed class MatchActions {
    public NetworkMatch m;

    public NetworkReturnSearch dialog;

    /// <summary>
    /// Refund picks RefundMode.ALL, and Exchange picks RefundMode.RETURN.
    /// </summary>
    internal void Refund() {
      dialog.Pick(m, RefundMode.ALL);
    }

    internal void Exchange() {
      dialog.Pick(m, RefundMode.RETURN);
    }
  }

  private sealed class OrderTypeChoiceState {
    public string mc;

    public List<PosChoiceItem> items;

    public OrderTakingView view;

    public string current;

    internal bool IsChosen(PosChoiceItem i) {
      return i.Value == mc;
    }

    internal string LabelOf(string v) {
      // First throws InvalidOperationException when no item has the value v.
      return items.First(i => i.Value == v).Label;
    }

    /// <summary>
    /// Because of short-circuiting, StartDeliveryTicket is called only when the ticket is not
    /// already a delivery ticket. The render and delivery editing follow only when that call
    /// returns true; an existing delivery ticket leads to no action.
    /// </summary>
    internal void Choose(PosChoiceItem i) {
      if (i.Value == "delivery") {
        if (!(view.Ctl.Taking.Value.IsDeliveryTicket || !view.Ctl.StartDeliveryTicket())) {
          view.QueueRender();
          view.EditDeliveryAsync();
        }
      }
      else {
        view.Ctl.ChooseOrderType(i.Value);
      }
    }

    /// <summary>
    /// Puts back the order type captured in current and reports false.
    /// </summary>
    internal bool Revert() {
      view.Ctl.ChooseOrderType(current);
      return false;
    }
  }

  private sealed class ChoiceBuilder {
    public string tid;

    public PosChoiceTexts t;

    public PosCommandState c;

    public string tail;

    public OrderTakingView view;

    public PosChoiceHost host;

    /// <summary>
    /// Test ids derive from tid and tail, so tid "qty" gives the choice id "qty-choice".
    /// </summary>
    internal PosChoiceSpec Spec(string label, bool armed, IReadOnlyList<PosChoiceItem> items) {
      return new PosChoiceSpec(tid + "-choice", t.GroupName(c.Id), label, armed, items) {
        CurrentTestId = tid,
        MoreTestId = Ux.Id(tail + "-more"),
        ListTestId = Ux.Id(tail + "-list"),
        ArrowMinDip = view.ChoiceArrowDip,
        MinHeight = view.ChoiceTargetDip
      };
    }

    internal bool QtyPrimaryTap() {
      // The pending armed quantity and the last chosen quantity are passed as invariant strings,
      // and PresetPrimary decides the next state.
      var (state, action) = PosChoiceStyles.PresetPrimary(new PosChoicePresetState(view._qtyArm.Pending?.ToString(CultureInfo.InvariantCulture), host.QtyLast?.ToString(CultureInfo.InvariantCulture)));
      // OPEN_OTHER returns true without changing the arm or queuing a render.
      if (action == PosChoicePresetAction.OPEN_OTHER) {
        return true;
      }
      if (action == PosChoicePresetAction.DISARM_QTY) {
        view._qtyArm.Disarm();
      }
      else if (int.TryParse(state.Armed, NumberStyles.Integer, CultureInfo.InvariantCulture, out var qty)) {
        view._qtyArm.Arm(qty, view._ui.Lines);
      }
      view.QueueRender();
      return false;
    }

    internal void QtyChosen(PosChoiceItem i) {
      // "other" opens the custom quantity flow and does not update QtyLast.
      if (i.Value == "other") {
        view.QtyOtherAsync(host);
        return;
      }
      // Any other value must be an integer, or int.Parse throws FormatException.
      int num = int.Parse(i.Value, CultureInfo.InvariantCulture);
      view._qtyArm.Arm(num, view._ui.Lines);
      host.QtyLast = num;
      view.QueueRender();
    }

    internal bool StickyPrimaryTap() {
      if (view.Ctl.StickyPrimaryTap() == PosChoicePresetAction.OPEN_OTHER) {
        return true;
      }
      view.QueueRender();
      return false;
    }
  }

  private sealed class StickyChoicePick {
    public IReadOnlyList<PosStickyChoice> choices;

    public ChoiceBuilder builder;

    internal void Choose(PosChoiceItem i) {
      PosStickyChoice posStickyChoice = null;
      // When the key is OtherKey or no choice has the key, the variant flow opens. When several
      // choices share a key, the first one wins.
      if (i.Value != OtherKey) {
        StickyKeyMatch match = new StickyKeyMatch();
        match.i = i;
        posStickyChoice = choices.FirstOrDefault(match.Matches);
      }
      if (posStickyChoice != null) {
        builder.view.Ctl.ArmSticky([posStickyChoice]);
      }
      else {
        builder.view.StickyVariantAsync();
      }
      builder.view.QueueRender();
    }
  }

  private sealed class StickyKeyMatch {
    public PosChoiceItem i;

    internal bool Matches(PosStickyChoice x) {
      return x.Key == i.Value;
    }
  }

  private sealed class GuestPayDialog {
    public Func<Task> after;

    public OrderTakingView view;

    public GarvoraDialog dlg;

    public OrderSummary order;

    /// <summary>
    /// Shows the unsent notice and completes at once, so it can stand in for a payment action.
    /// </summary>
    internal Task FlashUnsent() {
      view.Session.ShowFlash(PosAppStrings.ServiceGuestPayUnsent);
      return Task.CompletedTask;
    }
  }

  private sealed class GuestPayRow {
    public int guestNo;

    public bool unsent;

    public GuestPayDialog dialog;

    public Func<Task> precheck;

    public Func<Task> pay;

    internal bool IsGuestLine(TicketLine l) {
      // Lines without a guest number count as guest 0.
      return l.GuestNo.GetValueOrDefault() == guestNo;
    }

    internal void Close(Func<Task> act) {
      // When the guest has unsent lines, the requested action is swapped for the unsent notice
      // before being stored in after.
      dialog.after = (unsent ? new Func<Task>(dialog.FlashUnsent) : act);
      dialog.dlg.RequestClose(false);
    }

    internal void PrintPrecheck() {
      // The delegate is created once and cached, so repeated taps reuse the same instance.
      Close(precheck ?? (precheck = PrecheckAsync));
    }

    internal Task PrecheckAsync() {
      return dialog.view._shell.Models.GuestPay.PrintPrecheckAsync(dialog.order, guestNo);
    }

    internal void Pay() {
      Close(pay ?? (pay = PayAsync));
    }

    internal Task PayAsync() {
      return dialog.view.GuestPayAsync(dialog.order, guestNo);
    }
  }

  private sealed class LayoutFit {
    public ScrollViewer topScroll;

    public DockPanel left;

    public Border keyboardSpace;

    public OrderTakingView view;

    /// <summary>
    /// The cap is max(TopMinHeight, floor((left height − bar height) × share)), using the short
    /// share only when the view height is positive and below ShortHeight. With left 900, bar 100
    /// and a share of 0.4, the cap is 320 unless TopMinHeight is larger.
    /// </summary>
    internal void FitTop() {
      ScrollViewer obj = topScroll;
      double topMinHeight = TopMinHeight;
      double actualHeight = left.ActualHeight;
      double actualHeight2 = view._bar.ActualHeight;
      double num = view.ActualHeight;
      obj.MaxHeight = Math.Max(topMinHeight, Math.Floor((actualHeight - actualHeight2) * ((num > 0.0 && num < ShortHeight) ? TopMaxShareShort : TopMaxShare)));
    }

    /// <summary>
    /// Either size change recomputes the cap from current measurements.
    /// </summary>
    internal void OnFirstSizeChanged(object a, SizeChangedEventArgs b) {
      FitTop();
    }

    internal void OnSecondSizeChanged(object a, SizeChangedEventArgs b) {
      FitTop();
    }

    internal void SetKeyboardInset(double inset) {
      // The spacer's height reserves room below the content for the on-screen keyboard inset.
      keyboardSpace.Height = inset;
    }
  }

  private sealed partial class CustomerSheetFields {
    /// <summary>
    /// These fields hold the customer sheet's busy flag, search term, dialog and the host controls
    /// filled for its sections.
    /// </summary>
    public bool busy;

    public OrderTakingView view;

    public PosCustomerTexts st;

    public string term;

    public GarvoraDialog dlg;

    public ContentControl dirHost;

    public TextBox search;

    public ContentControl hitsHost;

    public TextBox newPhone;

    public TextBox newName;

    public ContentControl attachHost;

    public ContentControl lockedHost;

    public StackPanel findPanel;

    public ContentControl tabsHost;

    public ContentControl bodyHost;
  }
}
