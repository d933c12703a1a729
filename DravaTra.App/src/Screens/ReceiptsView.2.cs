using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using DravaTra.App.Session;
using DravaTra.App.Strings;
using DravaTra.App.Ui;
using DravaTra.Money;
using DravaTra.Sync;
using Garvora.UI.Controls;

namespace DravaTra.App.Screens;

// The receipt history / refund list — the refund flow's own window, like the
// pay flow (Core/win-refund.ts + Core/win-receipts.ts, mobile + desktop). Why not
// a GarvoraDialog: an input-bearing dialog there pins the formation at its
// oversize-guard height (GarvoraApp.xaml.cs retro 0.1.0/0.1.1). So this is a
// drill-down page in this very sheet — the list, its unfinished-refund card, and
// the refund form — with its own scroller and its own live pricing; back from
// the form lands on the list. All behaviour (the search filter, the saga
// continue/discard, the refund commit) lives on PosReceiptsModel — this is just
// its rendering + wiring.
public sealed class ReceiptsView : UserControl, IPosSheet
{
    readonly PosShell _shell;
    readonly PosReceiptsModel _model;
    readonly StackPanel _body = new();

    // The open refund form, keyed by the receipt being edited: the per-row qty
    // boxes (qty 0 = skip the line) and the method. Rebuilding the form would wipe
    // the typing, so the form only remounts for a new target — the same rule as
    // the in-device refund (Core/win-refund.ts), which is the exact mirror here.
    string? _formFor;
    readonly Dictionary<int, TextBox> _qty = new();
    readonly TextBox _reason;
    ReceiptPayMethod _method;
    bool? _restockManual;
    CheckBox? _restock;
    TextBlock? _total;
    UIElement? _exceeds;
    Button? _confirm;
    WrapPanel? _reasonChips;

    // The list filter (Core/win-receipts.ts). The search and the table / item /
    // last-4 boxes live in the page for the sheet's lifetime — a render only
    // REPLACES the filter bar and the list, so a typing / picking pass never
    // remounts the input under the caret.
    readonly StackPanel _filterBar = new();
    readonly StackPanel _list = new();
    readonly TextBox _search;
    readonly TextBox _table;
    readonly TextBox _item;
    readonly TextBox _last4;
    TextBlock? _count;
    Button? _moreBtn;
    bool _moreOpen;

    public ReceiptsView(PosShell shell, PosReceiptsModel model)
    {
        _shell = shell;
        _model = model;
        // The confirm dialog is the view's; the model just asks for one.
        model.AskConfirm = (title, message, ok) => GarvoraDialogs.ShowAsync(this, new GarvoraDialog
        {
            Title = title,
            Content = new TextBlock { Text = message, TextWrapping = TextWrapping.Wrap, MaxWidth = 460 },
            PrimaryText = ok,
            SecondaryText = PosAppStrings.PosCancel,
            IsDestructive = true,
            PrimaryTestId = Ux.Id("refund-sv-confirm"),
        });
        _reason = Ux.Input(Ux.Id("refund-reason"), PosAppStrings.PosRefundReasonPlaceholder);
        // The quick-reason chips track what is typed: a tap fills the reason, a
        // cashier's own text matches none and leaves every chip idle.
        _reason.TextChanged += (_, _) => RenderReasonChips();

        var filter = model.Filter;
        // The extra-filters panel starts open whenever a saved filter already uses one of its
        // fields, so active criteria are never hidden.
        _moreOpen = filter.ExtraCount > 0;
        _search = FilterInput("pos-receipts-search", PosAppStrings.ServiceReceiptsSearch, filter.Query, (f, v) => f with { Query = v });
        _table = FilterInput("pos-receipts-table", PosAppStrings.ServiceReceiptsTable, filter.Table, (f, v) => f with { Table = v });
        _item = FilterInput("pos-receipts-item", PosAppStrings.ServiceReceiptsItem, filter.Item, (f, v) => f with { Item = v });
        _last4 = FilterInput("pos-receipts-last4", PosAppStrings.ServiceReceiptsLast4, filter.Last4, (f, v) => f with { Last4 = v }, digits: true, maxLength: 4);

        Content = PosSheet.Frame(PosAppStrings.PosReceiptsHistory, _body, () => shell.Close(this),
            testId: "receipts-sheet", scrollable: true, flush: true);
        Loaded += (_, _) =>
        {
            // The handler is attached on Loaded and removed on Unloaded, so a closed sheet stops
            // re-rendering. Re-showing the sheet subscribes again and renders fresh.
            model.State.Changed += OnState;
            Render();
        };
        Unloaded += (_, _) => model.State.Changed -= OnState;
    }

    /// <summary>
    /// State changes can arrive off the UI thread, so the render is always marshalled to the
    /// dispatcher and never run inline.
    /// </summary>
    void OnState(ReceiptsUiState _) => Dispatcher.BeginInvoke((Action)Render);

    // Desktop back action (the PosShell handler M17 registers): back from the
    // refund form lands on the list — its confirm dialog interposes first when a
    // refund is filled in.
    public bool OnBack()
    {
        // Returning false lets the shell handle back itself, for example by closing the sheet,
        // when the list is showing.
        if (_model.State.Value.RefundTarget is null) return false;
        _model.CloseRefund();
        return true;
    }

    // Desktop enter action. Only the refund form has a single confirm action.
    public bool OnEnter()
    {
        // The pattern match covers both a null _confirm, which is the case on the list page since
        // Render clears it, and a disabled button.
        if (_confirm is { IsEnabled: true })
        {
            Confirm();
            return true;
        }
        return false;
    }

    void Render()
    {
        // A render rebuilds the pane, so a TextBox that holds focus would be
        // orphaned by the Children.Clear() below. Capture the focused box here
        // and restore its focus afterwards when it is back in the pane.
        var focused = Keyboard.FocusedElement as TextBox;
        var st = _model.State.Value;
        _body.Children.Clear();
        _confirm = null;
        if (st.Error is { } err) _body.Children.Add(Gap(Ux.Banner(err, BannerTone.Error), 8));
        if (st.Message is { } msg) _body.Children.Add(Gap(Ux.Banner(msg, BannerTone.Success), 8));
        if (st.Warning is { } warn) _body.Children.Add(Gap(Ux.Banner(warn, BannerTone.Warning), 8));
        if (st.RefundTarget is { } target)
        {
            RefundPage(st, target);
        }
        else
        {
            _formFor = null;
            ListPage(st);
        }
        // Focus is restored only if the captured box was added back into the tree during this
        // render. A box that was dropped, such as a filter box when the list page gives way to the
        // form, keeps a null Parent and is skipped. The call is queued at Input priority so it
        // runs after layout has placed the box.
        if (focused is { Parent: not null })
            Dispatcher.BeginInvoke((Func<bool>)(() => focused.Focus()), DispatcherPriority.Input);
    }

    // ───────────────────────── receipt list ─────────────────────────

    void ListPage(ReceiptsUiState st)
    {
        if (st.Unfinished.Count > 0) UnfinishedRefunds(st);
        var receipts = st.Receipts;
        if (st.Loading && receipts is null)
        {
            _body.Children.Add(Ux.Muted(PosAppStrings.PosLoading));
            return;
        }
        if (receipts is null || receipts.Count == 0)
        {
            _body.Children.Add(Ux.Muted(PosAppStrings.PosNoReceipts));
            return;
        }
        // The filter bar and the list are long-lived panels reused across renders. Detach them
        // from the just-cleared body, or from wherever they were last placed, before adding them
        // back.
        _body.Children.Add(Detach(_filterBar));
        RenderFilters(receipts);
        _body.Children.Add(Detach(_list));
        RenderList(st);
    }

    void RenderList(ReceiptsUiState st)
    {
        _list.Children.Clear();
        var receipts = st.Receipts;
        if (receipts is null) return;
        var filter = _model.Filter;
        var shown = ReceiptSearch.Filter(receipts, filter, now: null);
        if (_count is not null)
            _count.Text = filter.Active ? PosAppStrings.ServiceReceiptsShownOf(shown.Count, receipts.Count) : "";
        if (_moreBtn is not null) _moreBtn.Content = MoreLabel(filter);
        if (shown.Count == 0)
        {
            _list.Children.Add(Ux.Group("pos-receipts-empty",
                Ux.Muted(PosAppStrings.ServiceReceiptsNoMatches), PosAppStrings.ServiceReceiptsNoMatches));
            _list.Children.Add(Ux.Button(PosAppStrings.ServiceReceiptsReset, Ux.Id("pos-receipts-reset"), ResetFilter));
            return;
        }
        foreach (var r in shown)
        {
            _list.Children.Add(ReceiptRow(r, receipts, st.Busy));
            _list.Children.Add(Ux.Divider());
        }
    }

    // A filter box: every keystroke updates the filter and rebuilds the list only.
    TextBox FilterInput(string testId, string label, string text, Func<ReceiptFilter, string, ReceiptFilter> apply,
        bool digits = false, int maxLength = 0)
    {
        var box = Ux.Input(Ux.Id(testId), label, text, digits, false, maxLength);
        // A keystroke rebuilds only the list, never the bar holding this box, so the caret stays
        // in place.
        box.TextChanged += (_, _) =>
        {
            _model.Filter = apply(_model.Filter, box.Text ?? "");
            RenderList(_model.State.Value);
        };
        return box;
    }

    void RenderFilters(IReadOnlyList<Receipt> receipts)
    {
        var filter = _model.Filter;
        _filterBar.Children.Clear();
        // The search box is moved, not recreated, so its text and caret survive a re-render of the
        // bar.
        _filterBar.Children.Add(Ux.Labeled(PosAppStrings.ServiceReceiptsSearch, Detach(_search)));
        var periods = new WrapPanel();
        foreach (var p in ReceiptSearch.Periods)
            periods.Children.Add(Ux.Chip(PeriodLabel(p), filter.Period == p, Ux.Id("pos-receipts-period-" + ReceiptSearch.Id(p)),
                () => Pick(_model.Filter with { Period = p })));
        _filterBar.Children.Add(Ux.Group("pos-receipts-period", periods, PosAppStrings.CashShiftHistoryPeriod));
        _count = Ux.Caption("");
        _filterBar.Children.Add(Ux.Group("pos-receipts-count", _count, null));
        if (filter.Period == ReceiptPeriod.Custom)
            _filterBar.Children.Add(Ux.Group("pos-receipts-custom-dates", Ux.Row(
                DateField("pos-receipts-from", PosAppStrings.ServiceReceiptsFrom, filter.From, d => _model.Filter with { From = d }),
                DateField("pos-receipts-to", PosAppStrings.ServiceReceiptsTo, filter.To, d => _model.Filter with { To = d })), null));
        // Toggling More rebuilds the bar, because the panel's presence changes. The list is
        // rebuilt too, so the count and label stay in step.
        _moreBtn = Ux.Button(MoreLabel(filter), Ux.Id("pos-receipts-more"), () =>
        {
            _moreOpen = !_moreOpen;
            // A null receipt list is treated as empty, so the bar can still render.
            RenderFilters(_model.State.Value.Receipts ?? Array.Empty<Receipt>());
            RenderList(_model.State.Value);
        });
        _filterBar.Children.Add(_moreBtn);
        if (!_moreOpen) return;
        var panel = new StackPanel();
        var pays = new WrapPanel();
        // The "any" chip is selected when Pay is empty. Tapping an already selected mode clears it
        // back to "any".
        pays.Children.Add(Ux.Chip(PosAppStrings.ServiceReceiptsAnyPayment, filter.Pay.Length == 0, Ux.Id("pos-receipts-pay-any"), () => Pick(_model.Filter with { Pay = "" })));
        foreach (var mode in ReceiptSearch.PayModes(receipts, filter.Pay))
            pays.Children.Add(Ux.Chip(PayLabel(mode), filter.Pay == mode, Ux.Id("pos-receipts-pay-" + mode),
                () => Pick(_model.Filter with { Pay = _model.Filter.Pay == mode ? "" : mode })));
        panel.Children.Add(Ux.Caption(PosAppStrings.ServiceReceiptsPayment));
        panel.Children.Add(Ux.Group("pos-receipts-pay", pays, PosAppStrings.ServiceReceiptsPayment));
        panel.Children.Add(Ux.Labeled(PosAppStrings.ServiceReceiptsTable + " (" + PosAppStrings.ServiceReceiptsTablePlaceholder + ")", Detach(_table)));
        panel.Children.Add(Ux.Labeled(PosAppStrings.ServiceReceiptsItem + " (" + PosAppStrings.ServiceReceiptsItemPlaceholder + ")", Detach(_item)));
        panel.Children.Add(Ux.Labeled(PosAppStrings.ServiceReceiptsLast4, Detach(_last4)));
        panel.Children.Add(Ux.Caption(PosAppStrings.ServiceReceiptsLast4Hint));
        panel.Children.Add(Ux.Chip(PosAppStrings.ServiceReceiptsDiscount, filter.Discount, Ux.Id("pos-receipts-discount"),
            () => Pick(_model.Filter with { Discount = !_model.Filter.Discount })));
        _filterBar.Children.Add(Ux.Group("pos-receipts-more-panel", panel, null));
    }

    // A field change renders the bar again; rebuild the list, never the bar the
    // caret is still typing in.
    void Pick(ReceiptFilter next)
    {
        _model.Filter = next;
        var st = _model.State.Value;
        RenderFilters(st.Receipts ?? Array.Empty<Receipt>());
        RenderList(st);
    }

    void ResetFilter()
    {
        // The text boxes are cleared before the filter is replaced. Each clear fires TextChanged,
        // which writes into the old filter; Pick then overwrites all of it with a fresh default.
        _search.Text = _table.Text = _item.Text = _last4.Text = "";
        Pick(new ReceiptFilter());
    }

    static string MoreLabel(ReceiptFilter f) =>
        f.ExtraCount > 0 ? PosAppStrings.ServiceReceiptsMoreCount(f.ExtraCount) : PosAppStrings.ServiceReceiptsMore;

    static string PeriodLabel(ReceiptPeriod p) => p switch
    {
        ReceiptPeriod.Today => PosAppStrings.ServiceReceiptsPeriodToday,
        ReceiptPeriod.Yesterday => PosAppStrings.ServiceReceiptsPeriodYesterday,
        ReceiptPeriod.Week => PosAppStrings.ServiceReceiptsPeriodWeek,
        ReceiptPeriod.Month => PosAppStrings.ServiceReceiptsPeriodMonth,
        ReceiptPeriod.Custom => PosAppStrings.ServiceReceiptsPeriodCustom,
        _ => PosAppStrings.ServiceReceiptsPeriodAll,
    };

    static string PayLabel(string mode) => mode switch
    {
        "cash" => PosAppStrings.ServiceReceiptsPayCash,
        "card" => PosAppStrings.ServiceReceiptsPayCard,
        "other" => PosAppStrings.ServiceReceiptsPayOther,
        "giftcard" => PosAppStrings.ServiceReceiptsPayGiftcard,
        "debt" => PosAppStrings.ServiceReceiptsPayDebt,
        _ => mode,
    };

    UIElement DateField(string testId, string label, DateOnly? value, Func<DateOnly?, ReceiptFilter> apply)
    {
        var picker = new DatePicker { SelectedDate = value?.ToDateTime(TimeOnly.MinValue), MinHeight = 48 };
        AutomationProperties.SetAutomationId(picker, Ux.Id(testId));
        AutomationProperties.SetName(picker, label);
        picker.SelectedDateChanged += (_, _) =>
        {
            // Clearing the picker sets the bound to null, which leaves that end of the custom
            // range open.
            _model.Filter = apply(picker.SelectedDate is { } d ? DateOnly.FromDateTime(d) : null);
            RenderList(_model.State.Value);
        };
        return Ux.Labeled(label, picker);
    }

    UIElement ReceiptRow(Receipt r, IReadOnlyList<Receipt> all, bool busy)
    {
        var sale = r.Type == "sale";
        // Refund state is computed only for sales, against the whole receipt list. Refund receipts
        // get null and show no refund badge.
        var state = sale ? ReceiptsMath.RefundStateOf(r, all) : (RefundState?)null;
        // Decorated by the unique receipt number. The per-terminal
        // ownLocalCounter is NOT shown — two terminals share a number only in the
        // offline window before their shifts merge.
        var head = new StackPanel();
        head.Children.Add(Ux.Text($"{PosAppStrings.PosReceiptNumberLabel} #{r.Number}", "Garvora.Text.Body", bold: true));
        var sub = new List<string> { IssuedAt(r.IssuedAt) };
        if (!string.IsNullOrWhiteSpace(r.Cashier.Name)) sub.Add(r.Cashier.Name);
        if (!string.IsNullOrWhiteSpace(r.Audit?.Operator?.Name)) sub.Add(r.Audit!.Operator!.Name!);
        if (!string.IsNullOrWhiteSpace(r.TableLabel)) sub.Add(r.TableLabel!);
        head.Children.Add(Ux.Caption(string.Join(" · ", sub)));
        if (state == RefundState.Partial) head.Children.Add(Ux.Caption(PosAppStrings.PosPartiallyRefunded));
        else if (state == RefundState.Full) head.Children.Add(Ux.Caption(PosAppStrings.PosFullyRefunded));
        var total = Ux.Text(Ux.Price(r.Total, _model.Currency), "Garvora.Text.Body", bold: true,
            color: r.Total < 0 ? Ux.Rgb(0xb91c1c) : null);
        var row = Ux.Split(head, total);
        var group = new StackPanel { Margin = new Thickness(0, 8, 0, 8) };
        group.Children.Add(row);
        var reprint = Ux.Button("🧾 " + PosAppStrings.ServiceReceiptCopy, Ux.Id("receipt-copy-" + r.Id),
            () => _ = _model.PrintCopyAsync(r), enabled: !busy);
        // Non-sale receipts and fully refunded sales get only the reprint action. The next block
        // is the exact complement and adds refund and exchange.
        if (!sale || state == RefundState.Full)
        {
            // A refund copy and a fully refunded sale: copy only, no refund action.
            var lone = Ux.Row(reprint);
            lone.Margin = new Thickness(0, 6, 0, 0);
            group.Children.Add(lone);
        }
        if (sale && state != RefundState.Full)
        {
            var start = Ux.Button(PosAppStrings.PosRefund, Ux.Id("receipt-refund-" + r.Id),
                () => _model.OpenRefund(r, RefundMode.Refund), enabled: !busy);
            start.Margin = new Thickness(8, 0, 0, 0);
            var buttons = new List<UIElement> { reprint, start };
            // Exchange is offered only while the shell has an order in progress to take the
            // exchanged items.
            if (_shell.Taking is not null)
            {
                var exchange = Ux.Button(PosAppStrings.PosExchange, Ux.Id("receipt-exchange-" + r.Id),
                    () => _model.OpenRefund(r, RefundMode.Exchange), enabled: !busy);
                exchange.Margin = new Thickness(8, 0, 0, 0);
                buttons.Add(exchange);
            }
            var actions = Ux.Row(buttons.ToArray());
            actions.Margin = new Thickness(0, 6, 0, 0);
            group.Children.Add(actions);
        }
        // Loyalty claim by phone. A phone on the
        // bill: earn now; no phone — claim by phone later, here.
        if (sale && state != RefundState.Full && _model.CanClaimLoyalty(r))
        {
            var claim = Ux.Button("🎁 " + PosAppStrings.LoyaltyClaimButton, Ux.Id("pos-receipt-loyalty-claim-" + r.Id),
                () => _ = AskLoyaltyClaimAsync(r), enabled: !busy);
            var claimRow = Ux.Row(claim);
            claimRow.Margin = new Thickness(0, 6, 0, 0);
            group.Children.Add(claimRow);
        }
        return Ux.Group("receipt-row-" + r.Id, group, $"{PosAppStrings.PosReceiptNumberLabel} #{r.Number}");
    }

    // Claim the loyalty card by the guest's phone: the sum already
    // counts toward whatever tier the bill's total put them in; the holder number
    // is noted on the receipt (loyaltyHolder), audited and synced; points from
    // the next receipt.
    async Task AskLoyaltyClaimAsync(Receipt r)
    {
        var phone = Ux.Input(Ux.Id("pos-loyalty-claim-phone"), PosAppStrings.LoyaltyClaimPhoneLabel);
        var content = new StackPanel { MaxWidth = 460 };
        content.Children.Add(Ux.Text(
            PosAppStrings.LoyaltyClaimReceiptLine(r.Number > 0 ? r.Number.ToString(System.Globalization.CultureInfo.InvariantCulture) : "—"),
            "Garvora.Text.Body", bold: true));
        content.Children.Add(Gap(phone, 6));
        content.Children.Add(Ux.Caption(PosAppStrings.LoyaltyClaimPhoneFormat));
        content.Children.Add(Ux.Caption(PosAppStrings.LoyaltyClaimHint));
        var dialog = new GarvoraDialog
        {
            Title = PosAppStrings.LoyaltyClaimTitle,
            Content = content,
            PrimaryText = PosAppStrings.LoyaltyClaimSubmit,
            SecondaryText = PosAppStrings.LoyaltyClaimCancel,
            IsPrimaryEnabled = false,
            PrimaryTestId = Ux.Id("pos-loyalty-claim-submit"),
        };
        // Submit stays disabled until the model accepts the typed phone. A null result means the
        // phone is unusable.
        phone.TextChanged += (_, _) => dialog.IsPrimaryEnabled = _model.LoyaltyClaimPhone(r, phone.Text ?? "") is not null;
        if (await GarvoraDialogs.ShowAsync(this, dialog))
            await _model.ClaimLoyaltyAsync(r, phone.Text ?? "");
    }

    void UnfinishedRefunds(ReceiptsUiState st)
    {
        var card = new StackPanel { Margin = new Thickness(0, 0, 0, 12) };
        card.Children.Add(Ux.Section(PosAppStrings.WinRefundUnfinished));
        foreach (var saga in st.Unfinished)
        {
            var group = new StackPanel { Margin = new Thickness(0, 6, 0, 6) };
            // The amount comes from the refund receipt when one exists, as an absolute value
            // because refund totals are negative. Otherwise it comes from the saga's own amount.
            var amount = saga.Refund is { } refund ? Math.Abs(refund.Total) : saga.Amount;
            group.Children.Add(Ux.Split(
                Ux.Text($"{PosAppStrings.PosRefundForReceipt} #{saga.Sale?.Number.ToString(System.Globalization.CultureInfo.InvariantCulture) ?? "—"}",
                    "Garvora.Text.Body", bold: true),
                Ux.Text(Ux.Price(amount, _model.Currency), "Garvora.Text.Body", bold: true)));
            var steps = new List<string> { $"{PosAppStrings.WinRefundPhaseRegistry} {Mark(saga.Registry)}" };
            // The cash step is listed only when it applies to this refund.
            if (saga.Cash != RefundStep.NotApplicable) steps.Add($"{PosAppStrings.WinRefundPhaseCash} {Mark(saga.Cash)}");
            steps.Add($"{PosAppStrings.WinRefundPhaseFiscal} {Mark(saga.Fiscal)}");
            group.Children.Add(Ux.Caption(IssuedAt(saga.CreatedAt) + " · " + string.Join(" · ", steps)));

            var actions = new List<UIElement>
            {
                Ux.Button(PosAppStrings.WinRefundContinue, Ux.Id("refund-saga-continue-" + saga.Id),
                    () => _ = _model.ContinueRefundAsync(saga), ButtonKind.Primary, enabled: !st.Busy),
            };
            // Discard is offered only before the registry has accepted the refund. After
            // acceptance, the only path is Continue.
            if (!saga.RegistryAccepted)
            {
                var discard = Ux.Button(PosAppStrings.WinRefundDiscard, Ux.Id("refund-saga-discard-" + saga.Id),
                    () => _ = _model.DiscardRefundAsync(saga), enabled: !st.Busy);
                discard.Margin = new Thickness(8, 0, 0, 0);
                actions.Add(discard);
            }
            var row = Ux.Row(actions.ToArray());
            row.Margin = new Thickness(0, 6, 0, 0);
            group.Children.Add(row);
            card.Children.Add(Ux.Group("refund-saga-" + saga.Id, group, PosAppStrings.WinRefundUnfinished));
            card.Children.Add(Ux.Divider());
        }
        _body.Children.Add(Ux.Group("refund-sagas", card, PosAppStrings.WinRefundUnfinished));
    }

    /// <summary>
    /// Unknown and Indeterminate share "?", and Skipped and NotApplicable share "—". Any other
    /// value shows "…".
    /// </summary>
    static string Mark(RefundStep step) => step switch
    {
        RefundStep.Done => "✓",
        RefundStep.InFlight => "⏳",
        RefundStep.Unknown or RefundStep.Indeterminate => "?",
        RefundStep.Failed => "✕",
        RefundStep.Skipped or RefundStep.NotApplicable => "—",
        _ => "…",
    };

    // ───────────────────────── the refund form ─────────────────────────

    void RefundPage(ReceiptsUiState st, Receipt target)
    {
        var exchange = st.RefundMode == RefundMode.Exchange;
        // The form state is reset only when the target receipt changes. A re-render for the same
        // receipt, such as a method pick or a busy flip, keeps the typed quantities, reason and
        // restock override.
        if (_formFor != target.Id)
        {
            // A fresh receipt: nothing typed or picked carries over.
            _formFor = target.Id;
            _qty.Clear();
            _reason.Text = "";
            _restockManual = null;
            // The method default comes from a form built with no quantities and no restock
            // override. It is computed once per target, so a later SetMethod is not overwritten.
            _method = RefundForm.Of(target, st.Receipts, new Dictionary<int, string>(), null).DefaultMethod;
        }
        var form = Form(target);

        var back = Ux.Button("← " + PosAppStrings.PosBack, action: _model.CloseRefund);
        var title = Ux.Text(exchange ? PosAppStrings.PosExchange : PosAppStrings.PosRefund, "Garvora.Text.Title", bold: true);
        title.Margin = new Thickness(12, 0, 0, 0);
        title.VerticalAlignment = VerticalAlignment.Center;
        _body.Children.Add(Ux.Row(back, title));
        _body.Children.Add(Ux.Caption($"{PosAppStrings.PosRefundForReceipt} #{target.Number}"));
        _body.Children.Add(Gap(Ux.Caption(exchange ? PosAppStrings.PosExchangeHint : PosAppStrings.PosRefundHint), 12));
        _body.Children.Add(Ux.Wide(Ux.Button(PosAppStrings.PosRefundFull, Ux.Id("refund-all"),
            () =>
            {
                // Refund All fills each existing box with its remaining quantity. Setting Text
                // raises TextChanged, which reprices through UpdateLive rather than through a
                // render. The remaining quantities come from the form built for this render.
                foreach (var line in target.Items)
                    if (_qty.TryGetValue(line.Idx, out var box))
                        box.Text = Qty(form.Remaining.GetValueOrDefault(line.Idx));
            }), 12));
        foreach (var line in target.Items)
        {
            var left = form.Remaining.GetValueOrDefault(line.Idx);
            // Lines with nothing left to refund, within a 1e-9 tolerance for floating quantities,
            // get no row and no qty box. Such lines are also absent from _qty, so Refund All skips
            // them.
            if (left <= 1e-9) continue;
            if (!_qty.TryGetValue(line.Idx, out var box))
            {
                box = Ux.Input(Ux.Id("refund-qty-" + line.Idx), line.Name, "", false, true);
                box.Width = 96;
                box.TextChanged += (_, _) => UpdateLive(target);
                // A stored-value line (gift card or certificate)
                // refunds whole: no partial qty, the whole amount handed back.
                if (StoredValueRefund.KindOf(target) != null)
                    box.Text = Qty(left);
                _qty[line.Idx] = box;
            }
            // The qty box is reused across renders of the same receipt, so it may still be
            // parented from the previous pass. Detaching it keeps the typed quantity without a
            // parent conflict.
            Detach(box);
            var inner = new StackPanel();
            inner.Children.Add(Ux.Text(line.Name, "Garvora.Text.Body", bold: true, wrap: false));
            var parts = new List<string>();
            if (!string.IsNullOrWhiteSpace(line.Options)) parts.Add(line.Options!);
            parts.Add(Qty(left) + " " + PosAppStrings.PosRefundRemaining);
            parts.Add(Ux.Price(line.UnitPrice, _model.Currency));
            inner.Children.Add(Ux.Caption(string.Join(" · ", parts)));
            var rowGroup = Ux.Split(inner, box);
            rowGroup.Margin = new Thickness(0, 4, 0, 4);
            _body.Children.Add(rowGroup);
        }

        _body.Children.Add(Gap(Ux.Section(PosAppStrings.PosRefundMethod), 0, 12));
        _body.Children.Add(Ux.Segmented(Ux.Id("refund-method"), PosAppStrings.PosRefundMethod,
            (PosAppStrings.PosPaymentCash, _method == ReceiptPayMethod.Cash, () => SetMethod(ReceiptPayMethod.Cash)),
            (PosAppStrings.PosPaymentCard, _method == ReceiptPayMethod.Card, () => SetMethod(ReceiptPayMethod.Card))));

        // An exchange shows no restock checkbox. Confirm then passes restock as null instead of
        // the form's value.
        _restock = null;
        if (!exchange)
        {
            // The restock choice: the checkbox starts from the form's default and
            // a cashier's click overrides it. The retro panel
            // (Core/win-refund.ts): a checkbox with a one-line caption.
            var box = new CheckBox { IsChecked = form.Restock, VerticalAlignment = VerticalAlignment.Center, Margin = new Thickness(0, 0, 8, 0) };
            // Any click pins the restock choice. After that, UpdateLive stops syncing the checkbox
            // to the form's computed default, and the manual value is passed into RefundForm.Of.
            box.Click += (_, _) => _restockManual = box.IsChecked == true;
            var checkRow = new DockPanel { Margin = new Thickness(0, 8, 0, 0) };
            DockPanel.SetDock(box, Dock.Left);
            checkRow.Children.Add(box);
            var caption = Ux.Column(0,
                Ux.Text(PosAppStrings.RefundRestockLabel, "Garvora.Text.Body", bold: true, wrap: false),
                Ux.Caption(PosAppStrings.RefundRestockHint));
            checkRow.Children.Add(caption);
            AutomationProperties.SetName(box, PosAppStrings.RefundRestockLabel);
            _body.Children.Add(Ux.Group("refund-restock", checkRow, PosAppStrings.RefundRestockLabel));
            _restock = box;
        }

        // Quick reasons: common complaint / write-off reasons one tap
        // away — they fill the reason box, which stays free text. The chips
        // render (and highlight) off the TYPED reason, so they keep it when a
        // receipt is opened again or the page re-renders.
        _reasonChips = new WrapPanel { Margin = new Thickness(0, 12, 0, 0) };
        _body.Children.Add(_reasonChips);
        RenderReasonChips();
        _body.Children.Add(Ux.Labeled(PosAppStrings.PosRefundReasonPlaceholder, Detach(_reason)));

        _total = Ux.Text("", "Garvora.Text.Section", bold: true);
        var totalCaption = Ux.Text(PosAppStrings.PosRefundTotal, "Garvora.Text.Section", wrap: false);
        var totalGroup = Ux.Split(totalCaption, Ux.Group("refund-total", _total, PosAppStrings.PosRefundTotal));
        totalGroup.Margin = new Thickness(0, 12, 0, 0);
        _body.Children.Add(totalGroup);
        _exceeds = Ux.Text(PosAppStrings.PosRefundExceeds, "Garvora.Text.Caption", wrap: false,
            color: Ux.Rgb(0xb91c1c));
        _body.Children.Add(_exceeds);
        _confirm = Ux.Button(st.Busy ? "…" : exchange ? PosAppStrings.PosExchangeProceed : PosAppStrings.PosRefundConfirm,
            Ux.Id("refund-confirm"), Confirm, ButtonKind.Primary);
        _body.Children.Add(Gap(Ux.Wide(_confirm), 0, 12));
        UpdateLive(target);
    }

    RefundForm Form(Receipt target)
    {
        var wanted = _qty.ToDictionary(kv => kv.Key, kv => kv.Value.Text);
        return RefundForm.Of(target, _model.State.Value.Receipts, wanted, _restockManual);
    }

    // In-place pricing + validation (win-refund.ts updateLive): the total, the
    // stock hint, the exceeds line, the confirm button — never a render that
    // would cost the focused input its place.
    void UpdateLive(Receipt target)
    {
        var form = Form(target);
        if (_total is not null) _total.Text = Ux.Price(form.Total, _model.Currency);
        if (_exceeds is not null) _exceeds.Visibility = form.ExceededLine is not null ? Visibility.Visible : Visibility.Collapsed;
        foreach (var (idx, box) in _qty)
        {
            // Only the exceeding line gets the red border. Every other box is reset to its style
            // default rather than to a fixed colour.
            if (form.ExceededLine == idx)
                box.BorderBrush = Ux.Rgb(0xb91c1c);
            else
                box.ClearValue(BorderBrushProperty);
        }
        // The checkbox follows the computed default only until the cashier has clicked it.
        if (_restock is not null && _restockManual is null) _restock.IsChecked = form.Restock;
        if (_confirm is not null) _confirm.IsEnabled = form.CanConfirm(_model.State.Value.Busy);
    }

    void Confirm()
    {
        var target = _model.State.Value.RefundTarget;
        if (target is null) return;
        var form = Form(target);
        // Validity is re-checked at commit time against the current busy flag. An Enter press or a
        // stale enabled button cannot commit a form that is invalid now.
        if (!form.CanConfirm(_model.State.Value.Busy)) return;
        var exchange = _model.State.Value.RefundMode == RefundMode.Exchange;
        _ = _model.ConfirmRefundAsync(form.Wanted, form.Full, _reason.Text, _method,
            restock: exchange ? null : form.Restock);
    }

    void SetMethod(ReceiptPayMethod m)
    {
        _method = m;
        // A full render is used so the segmented control shows the new selection. The qty boxes
        // and reason box are reused, so typed input survives.
        Render();
    }

    // The quick-reason chips: common complaint / write-off reasons one tap
    // away — the chip fills the reason box, the tap highlights, and a changed
    // box drops the highlight, so a cashier's own text always wins. The reasons
    // are microcopy — every mobile language (po/win-refund.po / core-i18n.ts).
    void RenderReasonChips()
    {
        // Before the first refund form is built, this runs from reason TextChanged with no chip
        // panel to draw into.
        if (_reasonChips is null) return;
        _reasonChips.Children.Clear();
        foreach (var reason in new[]
        {
            PosAppStrings.PosReasonCashierError, PosAppStrings.PosReasonGuestDecline,
            PosAppStrings.PosReasonDishDefect, PosAppStrings.PosReasonLongWait,
            PosAppStrings.PosReasonTestTraining
        })
        {
            // A chip is highlighted only on an exact text match, so any edit to a chosen reason
            // clears every highlight.
            _reasonChips.Children.Add(Ux.Chip(reason, _reason.Text == reason,
                action: () => _reason.Text = reason));
        }
    }

    /// <summary>
    /// Whole values print without decimals, and others are rounded to two places. For example,
    /// 2.0000000001 prints "2" and 1.257 prints "1.26".
    /// </summary>
    static string Qty(double v) => Math.Abs(v - Math.Round(v)) < 1e-9
        ? Math.Round(v).ToString(System.Globalization.CultureInfo.InvariantCulture)
        : CashShiftMath.Round2(v).ToString(System.Globalization.CultureInfo.InvariantCulture);

    /// <summary>
    /// Unparseable timestamps are shown raw rather than dropped. Parsed ones are shown in local
    /// time as "dd.MM HH:mm".
    /// </summary>
    static string IssuedAt(string iso) =>
        DateTimeOffset.TryParse(iso, System.Globalization.CultureInfo.InvariantCulture,
            System.Globalization.DateTimeStyles.RoundtripKind, out var dt)
            ? dt.ToLocalTime().ToString("dd.MM HH:mm", System.Globalization.CultureInfo.InvariantCulture)
            : iso;

    /// <summary>
    /// Removes the element from its current parent Panel so it can be added to a new one. WPF
    /// allows only one logical parent, so adding a box that still sits in the old pane would throw.
    /// A parent that is not a Panel is left alone.
    /// </summary>
    static T Detach<T>(T el) where T : FrameworkElement
    {
        if (el.Parent is Panel p) p.Children.Remove(el);
        return el;
    }

    /// <summary>
    /// The margin is replaced, not added to, so any earlier margin on the element is lost.
    /// </summary>
    static UIElement Gap(UIElement el, double bottom, double top = 0)
    {
        if (el is FrameworkElement f) f.Margin = new Thickness(0, top, 0, bottom);
        return el;
    }
}
