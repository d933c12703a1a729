/*
 * Shows the receipts history sheet: a filtered, sorted list of receipts, a refund or exchange page
 * for one receipt, and a flow for refunding without a receipt. Two state sources drive it, the
 * receipts model's `State` and the no-receipt flow's `State`, both subscribed while the control is
 * loaded; each change is marshalled to the dispatcher and either rebuilds `_body` through `Render`
 * or patches the live numbers in place. Long-lived text boxes and panels are created once and
 * moved between rebuilt parents with `Detach`, so typed text survives a rebuild. List rows are
 * recycled `ReceiptRowView` cells that a `ReceiptsListPanel` binds through delegates, and the
 * window design (`_wd`, `_look`) decides filter order, row button order and visible columns.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Threading;
using Garvora.Core.Support;
using DravaTra.Controller;
using DravaTra.Catalog;
using DravaTra.Design.Look;
using DravaTra.Money;
using DravaTra.Money.GiftReceipt;
using Garvora.Orders.Pay;
using DravaTra.Money.NetworkReturn;
using DravaTra.Money.PaymentAdjust;
using DravaTra.Money.StoreCredit;
using DravaTra.App.Design.Windows.Money;
using Garvora.Scan;
using DravaTra.Scan;
using DravaTra.App.Session;
using DravaTra.App.Strings;
using DravaTra.App.Ui;
using DravaTra.Icons;
using DravaTra.Sync;
using Garvora.Sync;
using Garvora.UI.Controls;
using Garvora.UI.Input;

namespace DravaTra.App.Screens;

// История чеков: фильтры, список, возврат и обмен, возврат без чека. Вся логика фильтра —
// `ReceiptSearch`; здесь только показ на `PosSheet`-сцене.
public sealed class ReceiptsView : UserControl, IPosSheet
{
    private readonly PosShell _shell;
    private readonly PosReceiptsModel _model;
    /// <summary>
    /// Id of the receipt the refund form was last opened for; when `RefundPage` sees a different
    /// id, it resets the quantity boxes, the reason, the restock override and the method.
    /// </summary>
    private string? _formFor;
    /// <summary>
    /// Quantity boxes of the refund form, keyed by receipt item `Idx`; they are kept across
    /// rebuilds so typed amounts survive, and `Form` reads their text each time it is called.
    /// </summary>
    private readonly Dictionary<int, TextBox> _qty = new();
    private readonly TextBox _reason;
    /// <summary>
    /// Row-layout signature built by `RefreshDesign`; it goes into each `RowSignature` and is
    /// compared by `ReceiptRowView.Lay` to decide whether the row's buttons need restyling.
    /// </summary>
    private string _rowSig = "";
    /// <summary>
    /// Index over the current receipts list; `RenderList` rebuilds it only when the model hands
    /// over a different list instance.
    /// </summary>
    private ReceiptsRegistryIndex _index = ReceiptsRegistryIndex.Empty;
    private ReceiptPayMethod _method;
    /// <summary>
    /// Null means the restock box follows the form's suggested value; after the cashier clicks it,
    /// this holds their choice and `UpdateLive` stops overwriting it.
    /// </summary>
    private bool? _restockManual;
    private CheckBox? _restock;
    private TextBlock? _total, _count;
    private UIElement? _exceeds;
    private Button? _confirm, _moreBtn;
    private WrapPanel? _reasonChips;
    private readonly StackPanel _body = new();
    private readonly StackPanel _filterBar = new(), _list = new();
    private readonly ReceiptsListPanel _rows;
    private readonly ReceiptsListCoalescer _listQueue;
    private readonly TextBox _search, _table, _item, _last4;
    private bool _moreOpen;
    private PosWindowDesign _wd = PosWindowDesign.None;
    private PosListLook? _look;
    private readonly RefundNoReceiptFlow _free;
    private readonly TextBox _freeSearch, _freeReason;
    private TextBlock? _freeTotal;
    private Button? _freeConfirm;
    /// <summary>
    /// Last `FreeShape` that was rendered; `OnFreeState` compares against it to choose between a
    /// full rebuild and `FreeLive`.
    /// </summary>
    private string _freeShape = "";
    /// <summary>
    /// Scanner claim held only while the no-receipt form is open; `ClaimFreeScans` creates and
    /// disposes it.
    /// </summary>
    private IDisposable? _freeScan;
    private readonly Dictionary<string, TextBox> _freeQty = new();
    private readonly Dictionary<string, TextBox> _freePrice = new();
    private readonly Dictionary<string, TextBox> _freeName = new();
    // Поле e-mail для выдачи кредита создаётся при первом обращении.
    private TextBox? _creditEmailBox;
    private TextBox _creditEmail => _creditEmailBox ??= Ux.Input(
        Ux.Id("pos-refund-credit-email"), _model.CreditTexts.EmailPlaceholder);

    public ReceiptsView(PosShell shell, PosReceiptsModel model)
    {
        _shell = shell;
        _model = model;
        // The no-receipt flow has to exist before its inputs, because their handlers write into
        // its form via `Edit`.
        _free = new RefundNoReceiptFlow(FreePorts(shell, model));
        var ftexts = _free.T;
        _freeSearch = Ux.Input(Ux.Id("refund-free-search"), ftexts.SearchLabel);
        _freeSearch.TextChanged += (_, _) =>
        { var q = _freeSearch.Text; _free.Edit(f => f.Query == q ? f : f with { Query = q }); };
        _freeReason = Ux.Input(Ux.Id("refund-reason"), ftexts.Reason);
        _freeReason.TextChanged += (_, _) =>
        { var r = _freeReason.Text; _free.Edit(f => f.Reason == r ? f : f with { Reason = r }); };
        // The model asks for destructive confirmations through this delegate, which shows a dialog
        // with a confirm button and a cancel button.
        model.AskConfirm = (title, message, ok) => GarvoraDialogs.ShowAsync(this, new GarvoraDialog
        {
            Title = title,
            Content = new TextBlock { Text = message, TextWrapping = TextWrapping.Wrap, MaxWidth = 460 },
            PrimaryText = ok,
            SecondaryText = PosAppStrings.PosCancel,
            IsDestructive = true,
            PrimaryTestId = Ux.Id("refund-sv-confirm")
        });
        // The default confirmation is the local dialog; the public setter of `AskRefundAsync` lets
        // a different prompt be supplied instead.
        AskRefundAsync = ShowRefundAskAsync;
        model.ShowCreditIssued = ShowCreditIssuedAsync;
        // List redraws from filter typing go through a coalescer that dispatches at Background
        // priority; the callback redraws only when no refund target is open, so a queued redraw
        // never paints the list over the refund page.
        _listQueue = new ReceiptsListCoalescer(
            a => Dispatcher.BeginInvoke(DispatcherPriority.Background, a),
            () =>
            {
                var s = _model.State.Value;
                if (s.RefundTarget is null) RenderList(s);
            });
        // The panel receives six callbacks: create, bind and unbind a recycled cell, plus the row
        // signature, shape and height estimate defined below.
        _rows = new ReceiptsListPanel(CreateRow, BindRow, UnbindRow, RowSignature, RowShape, RowEstimate);
        _reason = Ux.Input(Ux.Id("refund-reason"), PosAppStrings.PosRefundReasonPlaceholder);
        // Redrawing the chips on each reason change keeps the highlighted chip in step with the
        // typed text.
        _reason.TextChanged += (_, _) => RenderReasonChips();

        var f = model.Filter;
        // The extra-filters section starts open when the saved filter already uses any of its
        // conditions.
        _moreOpen = f.ExtraCount > 0;
        _search = FilterInput("pos-receipts-search", PosAppStrings.ServiceReceiptsSearch, f.Query,
            (x, v) => x with { Query = v });
        _table = FilterInput("pos-receipts-table", PosAppStrings.ServiceReceiptsTable, f.Table,
            (x, v) => x with { Table = v });
        _item = FilterInput("pos-receipts-item", PosAppStrings.ServiceReceiptsItem, f.Item,
            (x, v) => x with { Item = v });
        _last4 = FilterInput("pos-receipts-last4", PosAppStrings.ServiceReceiptsLast4, f.Last4,
            (x, v) => x with { Last4 = v }, digits: true, maxLength: 4);

        // The shell-level close action removes this sheet; the remaining arguments configure the
        // `PosSheet` frame.
        Content = PosSheet.Frame(PosAppStrings.PosReceiptsHistory, _body, () => shell.Close(this),
            "receipts-sheet", null, null, null, true, true);
        // Subscriptions live only while the control is loaded, and `Render` runs on each load so a
        // reopened sheet shows current state.
        Loaded += (_, _) =>
        {
            model.State.Changed += OnState;
            _free.State.Changed += OnFreeState;
            Render();
        };
        Unloaded += (_, _) =>
        {
            model.State.Changed -= OnState;
            _free.State.Changed -= OnFreeState;
            // Detaching the rows panel on unload lets it release its recycled cells.
            _rows.Detach();
        };
    }

    // Движок ре-рендерит при любой смене состояния; фильтр всё равно применяется локально.
    private void OnState(ReceiptsUiState a) => Dispatcher.BeginInvoke(Render);

    // Возврат без чека живёт за пределами state фильтра: её кнопки должны появляться в текущем
    // списке чеков, а не только после внешнего обновления движка.
    private void OnFreeState(RefundNoReceiptUi a) => Dispatcher.BeginInvoke(() =>
    {
        // Quantity and price typing leaves the shape unchanged and only refreshes the numbers;
        // opening, closing, adding or removing lines changes it and triggers a full rebuild.
        if (FreeShape(_free.State.Value) != _freeShape) Render();
        else FreeLive();
    });

    /// <summary>
    /// Back closes the innermost page first: the no-receipt form, then the refund page. Returning
    /// false from the list lets the shell handle Back itself.
    /// </summary>
    public bool OnBack()
    {
        if (_free.State.Value.Form is not null) { _free.Close(); return true; }
        if (_model.State.Value.RefundTarget is null) return false;
        _model.CloseRefund();
        return true;
    }

    // Enter: в поиске возврата без чека — подобрать; иначе подтвердить возврат, если открыта
    // страница возврата и форма может быть применена.
    public bool OnEnter()
    {
        if (_free.State.Value.Form is { } ff)
        {
            // Enter in the search box looks up the typed query as a scan. Anywhere else it submits
            // when the confirm button is enabled. The key counts as handled while the form is
            // open, even if nothing happened.
            if (_freeSearch.IsKeyboardFocusWithin && ff.Query.Trim().Length > 0) _free.Scan(ff.Query);
            else if (_freeConfirm is { IsEnabled: true }) _ = SubmitFreeAsync();
            return true;
        }
        // When there is no enabled confirm button (list page, busy, or invalid form), Enter is
        // left to the caller.
        if (_confirm is not { IsEnabled: true }) return false;
        Confirm();
        return true;
    }

    // Пока возврат без чека выполняется — шторка не закрывается.
    public bool CanDismiss => _free.State.Value.Form is not { Busy: true };

    /// <summary>
    /// Closing always releases the scanner. If a no-receipt refund is recorded but payout or fiscal
    /// printing is still outstanding, a warning with both flags is logged.
    /// </summary>
    public void OnClosed()
    {
        ClaimFreeScans(false);
        if (_free.State.Value.Form is { Progress: { } p })
            _shell.Session.Log.Warn("receipts",
                $"возврат без чека {p.Refund.Id}: окно закрыто до выплаты/ККТ (cash={p.CashDone}, fiscal={p.FiscalDone})");
    }

    /// <summary>
    /// Rebuilds the whole sheet. The no-receipt form takes precedence over everything. Otherwise
    /// banners come first, followed by either the refund page or the list page.
    /// </summary>
    private void Render()
    {
        // Снимок фокуса до перестройки: после перерисовки фокус возвращается в то же поле ввода.
        var focused = Keyboard.FocusedElement as TextBox;
        var st = _model.State.Value;
        // The button and total references are cleared with the children, so `OnEnter`,
        // `UpdateLive` and `FreeLive` never act on controls from the previous tree.
        _body.Children.Clear();
        _confirm = null;
        _freeConfirm = null;
        _freeTotal = null;
        var free = _free.State.Value;
        _freeShape = FreeShape(free);
        // The scanner is claimed only while the no-receipt form is open and released on any render
        // without it.
        ClaimFreeScans(free.Form is not null);
        if (free.Form is { } fr) FreePage(fr);
        else
        {
            // Leaving the no-receipt form drops its per-line boxes, so a reopened form starts with
            // fresh fields.
            ClearFreeBoxes();
            if (st.Error is { } err) _body.Children.Add(Gap(Ux.Banner(err, BannerTone.Error), 8));
            if (st.Message is { } msg) _body.Children.Add(Gap(Ux.Banner(msg, BannerTone.Success), 8));
            if (st.Warning is { } warn) _body.Children.Add(Gap(Ux.Banner(warn, BannerTone.Warning), 8));
            if (st.RefundTarget is { } refund)
                RefundPage(st, refund);
            else
            {
                // Clearing `_formFor` makes the next refund page, even for the same receipt, start
                // with an empty form.
                _formFor = null;
                ListPage(st);
            }
        }

        // Focus is restored at Input priority, which runs after the rebuilt tree is laid out, and
        // only when the box still has a parent.
        if (focused is not null && focused.Parent is not null)
            Dispatcher.BeginInvoke(DispatcherPriority.Input, () => focused.Focus());
    }

    private void ListPage(ReceiptsUiState st)
    {
        // The design is refreshed first because `Arrange` and the row signature depend on the
        // current location's view.
        RefreshDesign();
        var arrange = _wd.Arrange("receiptsFilters", PosMoneyWindowIds.TodayReceiptsFilters).ToList();
        var freeBeforeSearch = arrange.Contains("receiptsNoReceiptRefund");
        // The no-receipt entry goes next to the list when its id is arranged after
        // `receiptsPeriod` and both ids are present. If only its own id is present, it goes at the
        // top. If its id is absent, no entry button is shown.
        var freeFirst = freeBeforeSearch
            && arrange.IndexOf("receiptsNoReceiptRefund") > arrange.IndexOf("receiptsPeriod")
            && arrange.Contains("receiptsPeriod");
        if (freeBeforeSearch && !freeFirst) FreeEntry();
        if (st.Unfinished.Count > 0) UnfinishedRefunds(st);
        PaymentAdjustDebts(st, _body);
        var list = st.Receipts;
        // With an empty or missing list the method returns before the filter bar, so a list-side
        // entry has to be added here or it would never appear.
        if (freeFirst && (list is null || list.Count == 0)) FreeEntry();
        // The loading note appears only while there is no list yet; a reload over an existing list
        // keeps showing that list.
        if (st.Loading && list is null)
        {
            _body.Children.Add(Ux.Muted(PosAppStrings.PosLoading));
            return;
        }

        if (list is null || list.Count is 0)
        {
            _body.Children.Add(Ux.Muted(PosAppStrings.PosNoReceipts));
            return;
        }

        // The filter bar and list panels are reused across renders and must be detached from the
        // previous `_body` children before being added again.
        _body.Children.Add(Detach(_filterBar));
        // `RenderFilters` runs before `RenderList` because it creates the `_count` and `_moreBtn`
        // controls that `RenderList` then fills in.
        RenderFilters(list);
        if (freeFirst) FreeEntry();
        _body.Children.Add(Detach(_list));
        RenderList(st);
    }

    private void RenderList(ReceiptsUiState st)
    {
        // Any queued redraw is dropped because this call draws the current filter immediately.
        _listQueue.Cancel();
        var receipts = st.Receipts;
        if (receipts is null)
        {
            _list.Children.Clear();
            _rows.SetItems([]);
            return;
        }

        if (!ReferenceEquals(_index.Source, receipts)) _index = new ReceiptsRegistryIndex(receipts);
        var f = _model.Filter;
        RefreshDesign();
        // The receipts are filtered by `ReceiptSearch` and then sorted by the list look's sort,
        // using `Total` as the amount key. With no look, `_look?.Sort` passes null.
        var matched = PosMoneyWindowLists.SortReceipts(
            ReceiptSearch.Filter(receipts, f), _look?.Sort, r => r.Total);
        // The count appears only for an active filter, for example 3 matches out of 20 receipts
        // gives the "shown 3 of 20" text; an inactive filter shows nothing.
        if (_count is not null)
            _count.Text = f.Active ? PosAppStrings.ServiceReceiptsShownOf(matched.Count, receipts.Count) : "";
        if (_moreBtn is not null) _moreBtn.Content = MoreLabel(f);
        // When nothing matches, the rows panel is emptied and replaced by a message and a reset
        // button.
        if (matched.Count is 0)
        {
            _rows.SetItems([]);
            _list.Children.Clear();
            _list.Children.Add(Ux.Group("pos-receipts-empty", Ux.Muted(PosAppStrings.ServiceReceiptsNoMatches),
                PosAppStrings.ServiceReceiptsNoMatches));
            _list.Children.Add(Ux.Button(PosAppStrings.ServiceReceiptsReset, Ux.Id("pos-receipts-reset"),
                ResetFilter));
            return;
        }

        // The rows panel is put back only when it is not already the sole child, so ordinary
        // filter changes just swap items.
        if (_list.Children.Count != 1 || !ReferenceEquals(_list.Children[0], _rows))
        {
            _list.Children.Clear();
            _list.Children.Add(Detach(_rows));
        }
        _rows.SetItems(matched);
    }

    // Состояние возврата берётся из индекса реестра: обычно O(1), куда дешевле ручного прохода по строкам.
    private RefundState? RefundOf(Receipt r) => _index.StateOf(r);

    private UIElement CreateRow() => new ReceiptRowView(this).Cell;

    private static void BindRow(UIElement cell, Receipt r) => ((ReceiptRowView)((FrameworkElement)cell).Tag).Bind(r);

    private static void UnbindRow(UIElement cell) => ((ReceiptRowView)((FrameworkElement)cell).Tag).Unbind();

    /// <summary>
    /// Everything that changes how a row looks is joined with the unit separator into one string:
    /// receipt fields, refund state, busy flag, whether order taking exists, loyalty and send
    /// availability, `_rowSig`, and payment-adjust count and visibility. A change in any of them
    /// yields a different signature.
    /// </summary>
    private string RowSignature(Receipt r)
        => string.Join('\u001f',
               r.Number.ToString(CultureInfo.InvariantCulture),
               r.Type,
               r.IssuedAt,
               r.Cashier.Name ?? "",
               r.Audit?.Operator?.Name ?? "",
               r.TableLabel ?? "",
               r.Total.ToString("R", CultureInfo.InvariantCulture),
               _model.Currency,
               RefundOf(r)?.ToString() ?? "-",
               _model.State.Value.Busy ? "1" : "0",
               _shell.Taking is null ? "0" : "1",
               _model.CanClaimLoyalty(r) ? "1" : "0",
               // Доступность отправки входит в подпись строки, иначе кнопка могла бы не перестроиться.
               ReceiptSendRules.Sendable(r) ? "s" : "-",
               _rowSig,
               r.PaymentAdjustments.Count.ToString(CultureInfo.InvariantCulture),
               (_shell.TakingView?.PaymentAdjustVisible ?? false) ? "a" : "-");

    /// <summary>
    /// Sales are split by refund state because partially and fully refunded sales show an extra
    /// refund caption; every non-sale receipt shares the shape "other".
    /// </summary>
    private string RowShape(Receipt r) => r.Type == "sale"
        ? _index.StateOf(r) switch { RefundState.Partial => "sale-partial", RefundState.Complete => "sale-full", _ => "sale" }
        : "other";

    /// <summary>
    /// Height estimate per shape: a partially or fully refunded sale is estimated at 150 for its
    /// extra caption line, any other row at 130.
    /// </summary>
    private static double RowEstimate(string shape) => shape is "sale-partial" or "sale-full" ? 150 : 130;

    /// <summary>
    /// Each filter box writes its text into the model filter through `apply` and then queues a
    /// coalesced list redraw instead of redrawing on every keystroke.
    /// </summary>
    private TextBox FilterInput(string testId, string label, string text,
        Func<ReceiptFilter, string, ReceiptFilter> apply, bool digits = false, int maxLength = 0)
    {
        var box = Ux.Input(Ux.Id(testId), label, text, digits, false, maxLength);
        box.TextChanged += (_, _) =>
        {
            _model.Filter = apply(_model.Filter, box.Text ?? "");
            _listQueue.Request();
        };
        return box;
    }

    // Строка условий: Поиск (всегда), период-чипы, остальное — под «Ещё …».
    private void RenderFilters(IReadOnlyList<Receipt> receipts)
    {
        var f = _model.Filter;
        _filterBar.Children.Clear();
        _filterBar.Children.Add(Ux.Labeled(PosAppStrings.ServiceReceiptsSearch, Detach(_search)));
        var arrange = _wd.Arrange("receiptsFilters", PosMoneyWindowIds.TodayReceiptsFilters).ToList();
        var periods = new WrapPanel();
        foreach (var p in ReceiptSearch.Periods)
            periods.Children.Add(Ux.Chip(PeriodLabel(p), f.Period == p, Ux.Id("pos-receipts-period-" + ReceiptSearch.Id(p)),
                () => Pick(_model.Filter with { Period = p })));
        // Period chips appear only when the design arranges `receiptsPeriod`; the search box is
        // always added.
        if (arrange.Contains("receiptsPeriod"))
            _filterBar.Children.Add(Ux.Group("pos-receipts-period", periods,
                PosAppStrings.CashShiftHistoryPeriod));

        // A fresh empty caption is created on each call; `RenderList` writes the match count into
        // it.
        _count = Ux.Caption("");
        _filterBar.Children.Add(Ux.Group("pos-receipts-count", _count));
        if (f.Period is ReceiptPeriod.Custom)
            _filterBar.Children.Add(Ux.Group("pos-receipts-custom-dates", Ux.Row(
                DateField("pos-receipts-from", PosAppStrings.ServiceReceiptsFrom, f.From,
                    d => _model.Filter with { From = d }),
                DateField("pos-receipts-to", PosAppStrings.ServiceReceiptsTo, f.To,
                    d => _model.Filter with { To = d }))));
        // The "More" button flips `_moreOpen` and redraws both the filters, to show or hide the
        // panel, and the list, to refresh the button label.
        _moreBtn = Ux.Button(MoreLabel(f), Ux.Id("pos-receipts-more"), () =>
        {
            _moreOpen = !_moreOpen;
            RenderFilters(_model.State.Value.Receipts ?? []);
            RenderList(_model.State.Value);
        });
        _filterBar.Children.Add(_moreBtn);
        if (!_moreOpen) return;

        var panel = new StackPanel();
        var payments = new WrapPanel();
        // The "any payment" chip is selected when `Pay` is empty. Payment modes come from
        // `ReceiptSearch.PayModes` over the current receipts and selected mode, and tapping the
        // selected mode again clears it back to any.
        payments.Children.Add(Ux.Chip(PosAppStrings.ServiceReceiptsAnyPayment, f.Pay.Length is 0,
            Ux.Id("pos-receipts-pay-any"), () => Pick(_model.Filter with { Pay = "" })));
        foreach (var mode in ReceiptSearch.PayModes(receipts, f.Pay))
            payments.Children.Add(Ux.Chip(PayLabel(mode), f.Pay == mode, Ux.Id("pos-receipts-pay-" + mode),
                () => Pick(_model.Filter with { Pay = _model.Filter.Pay == mode ? "" : mode })));
        // The discount chip goes before the payment group only when both ids are arranged and
        // discount comes first; otherwise it is appended after the last-4 field, and only if it is
        // arranged at all.
        var discountFirst = arrange.Contains("receiptsDiscount") && arrange.Contains("receiptsPay")
            && arrange.IndexOf("receiptsDiscount") < arrange.IndexOf("receiptsPay");
        if (discountFirst) panel.Children.Add(DiscountChip(f));
        if (arrange.Contains("receiptsPay"))
        {
            panel.Children.Add(Ux.Caption(PosAppStrings.ServiceReceiptsPayment));
            panel.Children.Add(Ux.Group("pos-receipts-pay", payments, PosAppStrings.ServiceReceiptsPayment));
        }
        panel.Children.Add(Ux.Labeled(PosAppStrings.ServiceReceiptsTable + " (" + PosAppStrings.ServiceReceiptsTablePlaceholder + ")", Detach(_table)));
        panel.Children.Add(Ux.Labeled(PosAppStrings.ServiceReceiptsItem + " (" + PosAppStrings.ServiceReceiptsItemPlaceholder + ")", Detach(_item)));
        panel.Children.Add(Ux.Labeled(PosAppStrings.ServiceReceiptsLast4, Detach(_last4)));
        panel.Children.Add(Ux.Caption(PosAppStrings.ServiceReceiptsLast4Hint));
        if (!discountFirst && arrange.Contains("receiptsDiscount")) panel.Children.Add(DiscountChip(f));
        _filterBar.Children.Add(Ux.Group("pos-receipts-more-panel", panel));
    }

    private UIElement DiscountChip(ReceiptFilter f) => Ux.Chip(PosAppStrings.ServiceReceiptsDiscount,
        f.Discount, Ux.Id("pos-receipts-discount"), () => Pick(_model.Filter with { Discount = !_model.Filter.Discount }));

    /// <summary>
    /// Collects the touch mode, the screen density per millimetre, the screen size class and the
    /// large-theme flag that the design uses to pick list looks and button faces.
    /// </summary>
    private PosLookInput LookInput()
    {
        var n = _shell.Window.AppTheme.Touch;
        return new PosLookInput(n, _shell.Session.ScreenDipPerMm, _shell.Session.ScreenSize.Class, _shell.Window.AppTheme.Large);
    }

    /// <summary>
    /// Without a current location no window design applies. `_rowSig` combines the arranged row
    /// ids, the column ids with density (or "-" without a look), and each row id's look, so any
    /// design change alters every row signature.
    /// </summary>
    private void RefreshDesign()
    {
        var location = _shell.Session.CurrentLocation?.Id;
        _wd = location is null
            ? PosWindowDesign.None
            : PosWindowDesign.Of(_shell.Session.Controller.ViewFor(location));
        _look = _wd.List("receipts", LookInput());
        var ids = _wd.Arrange("receiptRow", PosMoneyWindowIds.TodayReceiptRow);
        var columns = _look is null ? "-" : string.Join(',', _look.Columns.Select(c => c.Id)) + ":" + _look.Density;
        _rowSig = $"{string.Join(',', ids)}|{columns}|" +
            string.Join(',', PosMoneyWindowIds.TodayReceiptRow.Select(id => _wd.Design.Look(id)?.ToString() ?? ""));
    }

    private bool Shows(string field) => PosMoneyWindowLists.Shows(_look, field);

    /// <summary>
    /// Chip picks update the model filter and redraw synchronously, so the tapped chip shows its
    /// new selected state at once.
    /// </summary>
    private void Pick(ReceiptFilter next)
    {
        _model.Filter = next;
        var st = _model.State.Value;
        RenderFilters(st.Receipts ?? []);
        RenderList(st);
    }

    private void ResetFilter()
    {
        // Clearing the boxes raises their `TextChanged` handlers, which queue redraws; the
        // `RenderList` inside `Pick` then calls `_listQueue.Cancel` before drawing the reset
        // filter.
        _search.Text = _table.Text = _item.Text = _last4.Text = "";
        Pick(new ReceiptFilter());
    }

    /// <summary>
    /// The label carries a count only when extra conditions are set: `ExtraCount` 2 gives the
    /// counted variant, and 0 or less gives the plain label.
    /// </summary>
    private static string MoreLabel(ReceiptFilter f) => f.ExtraCount <= 0
        ? PosAppStrings.ServiceReceiptsMore
        : PosAppStrings.ServiceReceiptsMoreCount(f.ExtraCount);

    private static string PeriodLabel(ReceiptPeriod p) => p switch
    {
        ReceiptPeriod.Today => PosAppStrings.ServiceReceiptsPeriodToday,
        ReceiptPeriod.Yesterday => PosAppStrings.ServiceReceiptsPeriodYesterday,
        ReceiptPeriod.Week => PosAppStrings.ServiceReceiptsPeriodWeek,
        ReceiptPeriod.Month => PosAppStrings.ServiceReceiptsPeriodMonth,
        ReceiptPeriod.Custom => PosAppStrings.ServiceReceiptsPeriodCustom,
        _ => PosAppStrings.ServiceReceiptsPeriodAll,
    };

    /// <summary>
    /// Any payment mode without its own label is shown under its raw code.
    /// </summary>
    private static string PayLabel(string mode) => mode switch
    {
        "cash" => PosAppStrings.ServiceReceiptsPayCash,
        "card" => PosAppStrings.ServiceReceiptsPayCard,
        "other" => PosAppStrings.ServiceReceiptsPayOther,
        "giftcard" => PosAppStrings.ServiceReceiptsPayGiftcard,
        "debt" => PosAppStrings.ServiceReceiptsPayDebt,
        _ => mode,
    };

    private UIElement DateField(string testId, string label, DateOnly? value, Func<DateOnly?, ReceiptFilter> apply)
    {
        // The `DateOnly` value is shown as midnight of that day; clearing the picker sets the
        // bound to null, which removes that end of the range.
        var picker = new DatePicker { SelectedDate = value?.ToDateTime(TimeOnly.MinValue), MinHeight = 48 };
        AutomationProperties.SetAutomationId(picker, Ux.Id(testId));
        AutomationProperties.SetName(picker, label);
        picker.SelectedDateChanged += (_, _) =>
        {
            var picked = picker.SelectedDate;
            _model.Filter = apply(picked is null ? null : DateOnly.FromDateTime(picked.Value));
            _listQueue.Request();
        };
        return Ux.Labeled(label, picker);
    }

    // Заявить программу бонусов на номер этого чека: телефон проверяется до подтверждения.
    private async Task AskLoyaltyClaimAsync(Receipt r)
    {
        // The claim dialog starts with its submit button disabled and enables it only while
        // `LoyaltyClaimPhone` accepts the typed number.
        var phone = Ux.Input(Ux.Id("pos-loyalty-claim-phone"), PosAppStrings.LoyaltyClaimPhoneLabel);
        var content = new StackPanel { MaxWidth = 460 };
        // Receipts with a number of 0 or below show a dash instead of a number.
        content.Children.Add(Ux.Text(PosAppStrings.LoyaltyClaimReceiptLine(
            r.Number > 0 ? r.Number.ToString(CultureInfo.InvariantCulture) : "—"), wrap: true));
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
        phone.TextChanged += (_, _) => dialog.IsPrimaryEnabled = _model.LoyaltyClaimPhone(r, phone.Text ?? "") is not null;
        // The claim is sent only if the dialog is confirmed, and it uses the phone text as typed
        // at that moment.
        if (await GarvoraDialogs.ShowAsync(this, dialog)) await _model.ClaimLoyaltyAsync(r, phone.Text ?? "");
    }

    // Незавершённые возвраты: продолжение по шагам; сброс — только пока реестр не принял возврат.
    private void UnfinishedRefunds(ReceiptsUiState st)
    {
        var list = new StackPanel { Margin = new Thickness(0, 0, 0, 12) };
        list.Children.Add(Ux.Section(PosAppStrings.WinRefundUnfinished));
        foreach (var saga in st.Unfinished)
        {
            var item = new StackPanel { Margin = new Thickness(0, 6, 0, 6) };
            // The amount comes from the saga's refund receipt when one exists, taken as an
            // absolute value because refund totals are negative; otherwise the saga's own amount
            // is used.
            var amount = saga.Refund is { } refund ? Math.Abs(refund.Total) : saga.Amount;
            item.Children.Add(Ux.Split(
                Ux.Text(PosAppStrings.PosRefundForReceipt + " #" + (saga.Sale?.Number.ToString(CultureInfo.InvariantCulture) ?? "—")),
                Ux.Text(Ux.Price(amount, _model.Currency))));
            var marks = new List<string> { PosAppStrings.WinRefundPhaseRegistry + " " + Mark(saga.Registry) };
            // The cash phase is listed only for sagas that involve cash; registry and fiscal
            // phases are always listed.
            if (saga.Cash != RefundStep.NotForCash)
                marks.Add(PosAppStrings.WinRefundPhaseCash + " " + Mark(saga.Cash));
            marks.Add(PosAppStrings.WinRefundPhaseFiscal + " " + Mark(saga.Fiscal));
            item.Children.Add(Ux.Caption(IssuedAt(saga.CreatedAt) + " · " + string.Join(" · ", marks)));
            var buttons = new List<UIElement>
            {
                Ux.Button(PosAppStrings.WinRefundContinue, Ux.Id("refund-saga-continue-" + saga.Id),
                    () => _model.ContinueRefundAsync(saga), ButtonKind.Primary, !st.Busy)
            };
            // Discard is offered only before the registry accepts the refund; after that only
            // continuing is possible. Both buttons are disabled while the model is busy.
            if (!saga.RegistryAccepted)
            {
                var discard = Ux.Button(PosAppStrings.WinRefundDiscard, Ux.Id("refund-saga-discard-" + saga.Id),
                    () => _model.DiscardRefundAsync(saga), ButtonKind.Normal, !st.Busy);
                discard.Margin = new Thickness(8, 0, 0, 0);
                buttons.Add(discard);
            }
            var row = Ux.Row([.. buttons]);
            row.Margin = new Thickness(0, 6, 0, 0);
            item.Children.Add(row);
            list.Children.Add(Ux.Group("refund-saga-" + saga.Id, item));
            list.Children.Add(Ux.Divider());
        }
        _body.Children.Add(Ux.Group("refund-sagas", list));
    }

    // Unfinished payment adjustments: resume continues the saved operation.
    private void PaymentAdjustDebts(ReceiptsUiState st, Panel into)
    {
        // Nothing is shown without the order-taking view or when it reports no unfinished payment
        // adjustments here.
        var taking = _shell.TakingView;
        if (taking is null) return;
        var debts = taking.PaymentAdjustDebtsHere();
        if (debts.Count is 0) return;
        var t = PosPaymentAdjustTexts.ForLocale(_shell.Session.Locale);
        var list = new StackPanel { Margin = new Thickness(0, 0, 0, 12) };
        list.Children.Add(Ux.Section("🔄 " + t.RuResumeTitle));
        foreach (var d in debts)
        {
            var item = new StackPanel { Margin = new Thickness(0, 6, 0, 6) };
            item.Children.Add(Ux.Split(
                Ux.Text($"#{d.ReceiptNumber.ToString(CultureInfo.InvariantCulture)} · {t.MethodLabel(d.Verdict.FromMethod ?? "")} → {t.MethodLabel(d.Verdict.ToMethod ?? "")}", wrap: true),
                Ux.Text(Ux.Price(d.Verdict.Amount, _model.Currency), wrap: true)));
            item.Children.Add(Ux.Caption(IssuedAt(d.CreatedAt) + " · " + PaymentAdjustDebtView.DocsText(d, t)));
            item.Children.Add(Ux.Caption(PaymentAdjustDebtView.StateText(d, t)));
            // Resume hands the saved operation back to the order-taking view; the button is
            // disabled while the receipts model is busy.
            var row = Ux.Row(Ux.Button(t.RuResume, Ux.Id("pos-payment-adjust-debt-resume-" + d.OpId),
                () => taking.ResumePaymentAdjust(d), ButtonKind.Primary, !st.Busy));
            row.Margin = new Thickness(0, 6, 0, 0);
            item.Children.Add(row);
            list.Children.Add(Ux.Group("pos-payment-adjust-debt-" + d.OpId, item, t.RuResumeTitle));
            list.Children.Add(Ux.Divider());
        }
        into.Children.Add(Ux.Group("pos-payment-adjust-debts", list, t.RuResumeTitle));
    }

    /// <summary>
    /// Both unknown and uncertain steps show "?". Abandoned and not-for-cash steps show a dash, and
    /// any unlisted step shows an ellipsis.
    /// </summary>
    private static string Mark(RefundStep step) => step switch
    {
        RefundStep.Done => "✓",
        RefundStep.Pending => "⏳",
        RefundStep.Unknown or RefundStep.Uncertain => "?",
        RefundStep.Failed => "✕",
        RefundStep.Abandoned or RefundStep.NotForCash => "—",
        _ => "…",
    };

    private void RefundPage(ReceiptsUiState st, Receipt target)
    {
        var exchange = st.RefundMode == RefundMode.Exchange;
        if (_formFor != target.Id)
        {
            _formFor = target.Id;
            _qty.Clear();
            _reason.Text = "";
            _restockManual = null;
            // The default method comes from a form built with no quantities; `CreditFormOpened`
            // may then switch it to store credit.
            _method = RefundForm.Of(target, _model.RefundBasis(target), new Dictionary<int, string>(), null).DefaultMethod;
            CreditFormOpened(target);
        }

        var form = Form(target);
        var title = Ux.Text(exchange ? PosAppStrings.PosExchange : PosAppStrings.PosRefund, "Pos.Text.Title");
        title.Margin = new Thickness(12, 0, 0, 0);
        title.VerticalAlignment = VerticalAlignment.Center;
        _body.Children.Add(Ux.Row(
            Ux.Button("← " + PosAppStrings.PosBack, null, _model.CloseRefund, ButtonKind.Quiet),
            title));
        _body.Children.Add(Ux.Caption($"{PosAppStrings.PosRefundForReceipt} #{target.Number}"));
        // A network-origin receipt gets a note with its origin's rules and, when the chosen method
        // is blocked for it, an error line.
        if (_model.NetworkOrigin is { } origin)
        {
            var t = _model.NetworkTexts;
            var note = Ux.Column(4, Ux.Text("🏬 " + PosNetworkReturnTexts.Fill(t.OriginNote, "name", origin.Name)),
                Ux.Caption(t.OriginRules));
            if (_model.NetworkBlockText(target, _method) is { } blocked)
                note.Children.Add(Ux.Group("pos-refund-network-block", MoneyUx.ToneLine(blocked, BannerTone.Error), blocked));
            _body.Children.Add(Gap(Ux.Group("pos-refund-network-origin", note, t.Title), 8));
        }
        _body.Children.Add(Gap(Ux.Caption(exchange ? PosAppStrings.PosExchangeHint : PosAppStrings.PosRefundHint), 12));
        // "Refund all" types each line's remaining quantity into its box. Fully refunded lines
        // have no box, so `TryGetValue` skips them.
        _body.Children.Add(Ux.Wide(Ux.Button(PosAppStrings.PosRefundFull, Ux.Id("refund-all"), () =>
        {
            foreach (var it in target.Items)
                if (_qty.TryGetValue(it.Idx, out var box)) box.Text = Qty(form.Remaining.GetValueOrDefault(it.Idx));
        }), 12));
        foreach (var it in target.Items)
        {
            var left = form.Remaining.GetValueOrDefault(it.Idx);
            // Lines with nothing left to refund (remaining at most 1e-9, to absorb float noise)
            // get no row and no box.
            if (left <= 1e-9) continue;
            if (!_qty.TryGetValue(it.Idx, out var box))
            {
                // The box is created once per item and kept in `_qty`, so switching method (which
                // calls `Render`) keeps the typed amounts.
                box = MoneyUx.AmountField(Ux.Input(Ux.Id("refund-qty-" + it.Idx), it.Name, "", false, true));
                box.Width = 96;
                box.TextChanged += (_, _) => UpdateLive(target);
                // Stored-value receipts start with the full remaining quantity already filled in.
                if (StoredValueRefund.KindOf(target) is not null) box.Text = Qty(left);
                _qty[it.Idx] = box;
            }
            Detach(box);

            var line = new StackPanel { Children = { Ux.Text(it.Name) } };
            var meta = new List<string>();
            if (!string.IsNullOrWhiteSpace(it.Options)) meta.Add(it.Options);
            meta.Add(Qty(left) + " " + PosAppStrings.PosRefundRemaining);
            meta.Add(Ux.Price(it.UnitPrice, _model.Currency));
            line.Children.Add(Ux.Caption(string.Join(" · ", meta)));
            var row = Ux.Split(line, box);
            row.Margin = new Thickness(0, 4, 0, 4);
            _body.Children.Add(row);
        }

        _body.Children.Add(Gap(Ux.Section(PosAppStrings.PosRefundMethod), 0, 12));
        var methods = new List<(string, bool, Action)>
        {
            (PosAppStrings.PosPaymentCash, _method is ReceiptPayMethod.Cash, () => SetMethod(ReceiptPayMethod.Cash)),
            (PosAppStrings.PosPaymentCard, _method is ReceiptPayMethod.Card, () => SetMethod(ReceiptPayMethod.Card))
        };
        // Cash and card are always offered; the store-credit option is added only when credit is
        // not blocked for this receipt.
        methods.AddRange(CreditOptions(target));
        _body.Children.Add(Ux.Segmented(Ux.Id("refund-method"), PosAppStrings.PosRefundMethod, methods));
        CreditDetails(target);

        _restock = null;
        // An exchange shows no restock choice, and `ConfirmAsync` passes null restock for it.
        if (!exchange)
        {
            var restock = new CheckBox { IsChecked = form.Restock, VerticalAlignment = VerticalAlignment.Center, Margin = new Thickness(0, 0, 8, 0) };
            // After the first click the box no longer follows the form's suggestion; see
            // `_restockManual`.
            restock.Click += (_, _) => _restockManual = restock.IsChecked == true;
            // Текст рядом с флажком; имя флажка для a11y задаётся отдельно.
            var text = Ux.Column(0, Ux.Text(PosAppStrings.RefundRestockLabel),
                Ux.Caption(PosAppStrings.RefundRestockHint!));
            var panel = new DockPanel { Margin = new Thickness(0, 8, 0, 0) };
            DockPanel.SetDock(restock, Dock.Left);
            panel.Children.Add(restock);
            panel.Children.Add(text);
            AutomationProperties.SetName(restock, PosAppStrings.RefundRestockLabel);
            _body.Children.Add(Ux.Group("refund-restock", panel, PosAppStrings.RefundRestockLabel));
            _restock = restock;
        }

        _reasonChips = new WrapPanel { Margin = new Thickness(0, 12, 0, 0) };
        _body.Children.Add(_reasonChips);
        RenderReasonChips();
        _body.Children.Add(Ux.Labeled(PosAppStrings.PosRefundReasonPlaceholder, Detach(_reason)));

        _total = MoneyUx.Amount("", "Total");
        _total.VerticalAlignment = VerticalAlignment.Center;
        var totalLabel = Ux.Text(PosAppStrings.PosRefundTotal, "Pos.Text.Title");
        totalLabel.VerticalAlignment = VerticalAlignment.Center;
        _body.Children.Add(Gap(Ux.Split(totalLabel, Ux.Group("refund-total", _total, PosAppStrings.PosRefundTotal)), 0, 12));
        _exceeds = MoneyUx.ToneLine(PosAppStrings.PosRefundExceeds, BannerTone.Error);
        _body.Children.Add(_exceeds);
        // While the model is busy, the confirm button shows only an ellipsis. `UpdateLive` then
        // sets whether it is enabled.
        _confirm = Ux.Button(st.Busy ? "…" : (exchange ? PosAppStrings.PosExchangeProceed : PosAppStrings.PosRefundConfirm),
            Ux.Id("refund-confirm"), Confirm, ButtonKind.Critical);
        _body.Children.Add(Gap(Ux.Wide(_confirm), 0, 12));
        UpdateLive(target);
    }

    /// <summary>
    /// Rebuilt from the current box texts and restock override on each call, so the total, limits
    /// and `Wanted` always reflect what is on screen.
    /// </summary>
    private RefundForm Form(Receipt target)
        => RefundForm.Of(target, _model.RefundBasis(target), _qty.ToDictionary(kv => kv.Key, kv => kv.Value.Text), _restockManual);

    // Живые цифры формы: строка «Итого», превышение остатка и замок подтверждения.
    private void UpdateLive(Receipt target)
    {
        var form = Form(target);
        if (_total is not null) _total.Text = Ux.Price(form.Total, _model.Currency);
        // The over-limit warning shows only when the form names a line whose typed quantity
        // exceeds its remainder, and only that line's box gets the danger border.
        if (_exceeds is not null) _exceeds.Visibility = form.ExceededLine is null ? Visibility.Collapsed : Visibility.Visible;
        foreach (var (idx, box) in _qty)
            if (form.ExceededLine == idx) box.SetResourceReference(Border.BorderBrushProperty, "Pos.Danger");
            else box.ClearValue(Border.BorderBrushProperty);
        if (_restock is not null && _restockManual is null) _restock.IsChecked = form.Restock;
        if (_confirm is not null) _confirm.IsEnabled = form.CanConfirm(_model.State.Value.Busy);
    }

    private void Confirm() => _ = ConfirmAsync();

    /// <summary>
    /// Method and reason are captured before any await, so edits made while a dialog is open do not
    /// change what is submitted.
    /// </summary>
    private async Task ConfirmAsync()
    {
        if (_model.State.Value.RefundTarget is not { } target) return;
        var form = Form(target);
        if (!form.CanConfirm(_model.State.Value.Busy)) return;
        var exchange = _model.State.Value.RefundMode == RefundMode.Exchange;
        var reason = _reason.Text;
        var method = _method;
        var confirmText = exchange ? PosAppStrings.PosExchangeProceed : PosAppStrings.PosRefundConfirm;

        // Выдача подарочного кредита подтверждается отдельным экраном с кодом (ShowCreditIssued).
        if (method is ReceiptPayMethod.Giftcard)
        {
            // The store-credit path skips the amount prompt and passes the e-mail from the credit
            // details box.
            await _model.ConfirmRefundAsync(form.Wanted, form.Full, reason, method,
                form.Restock, _creditEmail.Text);
            return;
        }

        // Перед возвратом — подтверждение суммы и способа; после ответа состояние перечитываем.
        var methodLabel = method is ReceiptPayMethod.Card ? PosAppStrings.PosPaymentCard : PosAppStrings.PosPaymentCash;
        if (!await AskRefundAsync(RefundAskText(PosAppStrings.PosRefundTotal,
                Ux.Price(form.Total, _model.Currency), methodLabel), confirmText, PosAppStrings.PosCancel)) return;
        // The form may have changed or closed during the dialog, so the refund proceeds only if
        // the same receipt is still open and the model is not busy.
        if (_model.State.Value.RefundTarget?.Id != target.Id || _model.State.Value.Busy) return;
        await _model.ConfirmRefundAsync(form.Wanted, form.Full, reason, method,
            exchange ? null : form.Restock);
    }

    /// <summary>
    /// Formats the confirmation line, for example "Total", "12.00" and "Card" give "Total: 12.00 ·
    /// Card".
    /// </summary>
    public static string RefundAskText(string totalLabel, string amount, string methodLabel)
        => $"{totalLabel}: {amount} · {methodLabel}";

    public Func<string, string, string, Task<bool>> AskRefundAsync { get; set; }

    private Task<bool> ShowRefundAskAsync(string text, string ok, string cancel)
        => GarvoraDialogs.ShowAsync(this, new GarvoraDialog
        {
            Title = ok,
            Content = new TextBlock { Text = text, TextWrapping = TextWrapping.Wrap, MaxWidth = 460,
                FontWeight = FontWeights.Bold },
            PrimaryText = ok,
            SecondaryText = cancel,
            IsDestructive = true,
            PrimaryTestId = Ux.Id("refund-confirm-ask-ok"),
            SecondaryTestId = Ux.Id("refund-confirm-ask-cancel"),
        }.TestId("refund-confirm-ask"));

    /// <summary>
    /// The amount prompt appears only on the first submit. Once a refund is in progress, pressing
    /// the button continues it without asking again.
    /// </summary>
    private async Task SubmitFreeAsync()
    {
        var ff = _free.State.Value.Form;
        if (ff is null) return;
        if (ff.Progress is null)
        {
            var rt = _free.T;
            var cur = _model.Currency;
            if (!await AskRefundAsync(RefundAskText(rt.Total,
                    Ux.Price(RefundNoReceipt.Total(ff.Lines, cur), cur),
                    ff.Method == ReceiptPayMethod.Card ? rt.Card : rt.Cash),
                rt.Confirm, rt.Cancel)) return;
        }
        await _free.SubmitAsync();
    }

    /// <summary>
    /// A full render follows because the method decides the credit details card and the network
    /// block line.
    /// </summary>
    private void SetMethod(ReceiptPayMethod m)
    {
        _method = m;
        Render();
    }

    // Фокусируемая строка — один UIA-лист.
    private sealed class ReceiptRowView
    {
        private readonly ReceiptsView _view;
        private readonly UserControl _group;
        private readonly TextBlock _title, _meta, _refundCaption;
        private readonly TextBlock _amount, _amountRefund;
        private readonly Button _copy, _send, _refund, _exchange, _claim;
        private readonly StackPanel _claimRow, _box, _giftFound, _actions;
        private readonly Button _gift, _adjust;
        private readonly TextBlock _adjusted;
        /// <summary>
        /// Original button labels, recorded before a design face may replace a button's content, so
        /// faces are always applied to the original text.
        /// </summary>
        private readonly Dictionary<Button, string> _full = new();
        private Receipt? _current;
        /// <summary>
        /// The `_rowSig` this cell was last laid out for; empty before the first layout.
        /// </summary>
        private string _laid = "";

        public ReceiptRowView(ReceiptsView view)
        {
            _view = view;
            var text = new StackPanel();
            _title = Ux.Text("", "Garvora.Text.Body", wrap: true);
            _meta = Ux.Caption("");
            _refundCaption = Ux.Caption("");
            text.Children.Add(_title);
            text.Children.Add(_meta);
            text.Children.Add(_refundCaption);
            _amount = MoneyUx.Amount("", "LineTotal");
            _amountRefund = MoneyUx.Amount("", "LineTotal", BannerTone.Error);
            var amounts = new Grid();
            amounts.Children.Add(_amount);
            amounts.Children.Add(_amountRefund);
            _box = new StackPanel { Margin = new Thickness(0, 8, 0, 8) };
            _box.Children.Add(Ux.Split(text, amounts));
            // Every action goes through `Act`, so it runs on the latest copy of the bound receipt
            // and does nothing on an unbound cell.
            _copy = Ux.Button("🧾 " + PosAppStrings.ServiceReceiptCopy, null, () => Act(r => _view._model.PrintCopyAsync(r)));
            var sendRowTexts = ReceiptSendTexts.ForLocale(view._shell.Session.Locale);
            _send = Ux.Button("✉️ " + sendRowTexts.SendButton, null,
                () => Act(r => ReceiptSendDialog.ShowAsync(_view, _view._shell.Session, r.LocationId, _ => Task.FromResult(r), false)));
            _send.Margin = new Thickness(8, 0, 0, 0);
            _refund = Ux.Button(PosAppStrings.PosRefund, null, () => Act(r => _view._model.OpenRefund(r, RefundMode.Refund)));
            _refund.Margin = new Thickness(8, 0, 0, 0);
            _exchange = Ux.Button(PosAppStrings.PosExchange, null, () => Act(r => _view._model.OpenRefund(r, RefundMode.Exchange)));
            _exchange.Margin = new Thickness(8, 0, 0, 0);
            var giftTexts = PosGiftReceiptTexts.ForLocale(view._shell.Session.Locale);
            _gift = Ux.Button("🎁 " + giftTexts.Button, null, () => Act(r => _view._shell.TakingView?.OpenGiftReceiptFor(r.Id)));
            _gift.Margin = new Thickness(8, 0, 0, 0);
            var adjustTexts = PosPaymentAdjustTexts.ForLocale(view._shell.Session.Locale);
            _adjust = Ux.Button("🔄 " + adjustTexts.Title, null, () => Act(r => _view._shell.TakingView?.OpenPaymentAdjustFor(r)));
            _adjust.Margin = new Thickness(8, 0, 0, 0);
            _adjusted = Ux.Caption("");
            text.Children.Add(_adjusted);
            _actions = Ux.Row(_copy, _send, _refund, _exchange, _gift, _adjust);
            _actions.Margin = new Thickness(0, 6, 0, 0);
            _box.Children.Add(_actions);
            _claim = Ux.Button("🎁 " + PosAppStrings.LoyaltyClaimButton, null, () => Act(r => _view.AskLoyaltyClaimAsync(r)));
            _claimRow = Ux.Row(_claim);
            _claimRow.Margin = new Thickness(0, 6, 0, 0);
            _box.Children.Add(_claimRow);
            // Табличка «подарочный чек найден» — видна при совпадении поиска (см. Bind).
            var giftTag = PosGiftReceiptTexts.ForLocale(view._shell.Session.Locale);
            _giftFound = new StackPanel { Margin = new Thickness(0, 6, 0, 0) };
            _giftFound.Children.Add(Ux.Text("🎁 " + giftTag.FoundTag, wrap: true));
            _giftFound.Children.Add(Ux.Caption(giftTag.FoundHint));
            _box.Children.Add(_giftFound);
            _group = Ux.Group("receipt-row", _box);
            // `Tag` points back to this object, which lets the static `BindRow` and `UnbindRow`
            // find the row from the panel's cell.
            Cell = new StackPanel { Tag = this };
            Cell.Children.Add(_group);
            Cell.Children.Add(Ux.Divider());
        }

        public StackPanel Cell { get; }

        private void Act(Action<Receipt> act)
        {
            // `_index.Fresh` swaps in the index's current version of the receipt, so an action
            // never uses an outdated copy held since binding.
            if (_current is { } cur) act(_view._index.Fresh(cur));
        }

        public void Bind(Receipt r)
        {
            _current = r;
            var v = _view;
            var model = v._model;
            var busy = model.State.Value.Busy;
            var saleCopy = r.Type == "sale";
            var state = v.RefundOf(r);
            var completeRefund = state == RefundState.Complete;
            var number = $"{PosAppStrings.PosReceiptNumberLabel} #{r.Number}";
            _title.Text = number;
            // The layout is refreshed before visibility is set, because `Lay` may reorder the
            // buttons that `Show` then hides or reveals.
            Lay();
            var parts = new List<string>();
            if (v.Shows("issuedAt")) parts.Add(ReceiptsView.IssuedAt(r.IssuedAt));
            if (v.Shows("cashier") && !string.IsNullOrWhiteSpace(r.Cashier.Name)) parts.Add(r.Cashier.Name);
            // When the receipt records an operator name, it is shown after the cashier's, under
            // the same "cashier" column setting.
            if (v.Shows("cashier") && !string.IsNullOrWhiteSpace(r.Audit?.Operator?.Name)) parts.Add(r.Audit!.Operator!.Name!);
            if (v.Shows("table") && !string.IsNullOrWhiteSpace(r.TableLabel)) parts.Add(r.TableLabel!);
            _meta.Text = string.Join(" · ", parts);
            _meta.Visibility = parts.Count is 0 ? Visibility.Collapsed : Visibility.Visible;
            _refundCaption.Text = state is RefundState.Partial ? PosAppStrings.PosPartiallyRefunded
                : state is RefundState.Complete ? PosAppStrings.PosFullyRefunded : "";
            _refundCaption.Visibility = state is RefundState.Partial or RefundState.Complete && v.Shows("refundState")
                ? Visibility.Visible : Visibility.Collapsed;
            var amount = Ux.Price(r.Total, model.Currency);
            _amount.Text = amount;
            _amountRefund.Text = amount;
            // Two overlaid amounts share one grid cell, and exactly one is visible: negative
            // totals use the error-toned text, zero and positive use the normal one.
            _amount.Visibility = r.Total >= 0 ? Visibility.Visible : Visibility.Collapsed;
            _amountRefund.Visibility = r.Total < 0 ? Visibility.Visible : Visibility.Collapsed;
            AutomationProperties.SetAutomationId(_group, "receipt-row-" + r.Id);
            AutomationProperties.SetName(_group, number);
            var design = v._wd;
            Show(_copy, !design.Hides("receiptCopy", "receiptRow"), busy, "receipt-copy-" + r.Id);
            Show(_send, ReceiptSendRules.Sendable(r) && !design.Hides("receiptRowSend", "receiptRow"), busy, "receipt-send-" + r.Id);
            // Refund and exchange are offered only on sales that are not fully refunded; exchange
            // also needs an order-taking screen.
            var legal = saleCopy && !completeRefund;
            Show(_refund, legal && !design.Hides("receiptRefund", "receiptRow"), busy, "receipt-refund-" + r.Id);
            Show(_exchange, legal && v._shell.Taking is not null && !design.Hides("receiptExchange", "receiptRow"), busy,
                "receipt-exchange-" + r.Id);
            var claim = legal && model.CanClaimLoyalty(r) && !design.Hides("receiptLoyaltyClaim", "receiptRow");
            Show(_claim, claim, busy, "pos-receipt-loyalty-claim-" + r.Id);
            _claimRow.Visibility = claim ? Visibility.Visible : Visibility.Collapsed;
            // Номер сверяется по `PosGiftReceipt.Matches`; табличка не подчиняется раскладке кнопок `receiptRow`.
            var giftFound = PosGiftReceipt.Matches(r, model.Filter.Query);
            _giftFound.Visibility = giftFound ? Visibility.Visible : Visibility.Collapsed;
            if (giftFound) AutomationProperties.SetAutomationId(_giftFound, "pos-receipt-gift-found-" + r.Id);
            else _giftFound.ClearValue(AutomationProperties.AutomationIdProperty);
            // The gift receipt button follows its own rules instead of the design's row hiding:
            // not fully refunded, allowed for the receipt, and the order-taking view reports gift
            // receipts placed.
            Show(_gift, state != RefundState.Complete && PosGiftReceipt.Allowed(r)
                && (v._shell.TakingView?.GiftReceiptPlaced ?? false), busy, "pos-receipt-gift-receipt-" + r.Id);
            Show(_adjust, OrderTakingView.PaymentAdjustRowAllowed(r, state) && (v._shell.TakingView?.PaymentAdjustVisible ?? false) && !design.Hides("receiptPaymentAdjust", "receiptRow"),
                busy, "pos-receipt-payment-adjust-" + r.Id);
            var adjTexts = PosPaymentAdjustTexts.ForLocale(v._shell.Session.Locale);
            _adjusted.Text = r.PaymentAdjustments.Count is 0 ? ""
                : "🔄 " + adjTexts.History + ": " + string.Join(" + ", DravaTra.Money.PaymentAdjust.PosPaymentAdjust.ReceiptTendersNow(r).Select(t => adjTexts.MethodLabel(t.Method)));
            _adjusted.Visibility = r.PaymentAdjustments.Count is 0 ? Visibility.Collapsed : Visibility.Visible;
            if (r.PaymentAdjustments.Count > 0) AutomationProperties.SetAutomationId(_adjusted, "pos-receipt-payment-adjusted-" + r.Id);
            else _adjusted.ClearValue(AutomationProperties.AutomationIdProperty);
        }

        /// <summary>
        /// Clears the test ids so a recycled cell waiting for reuse does not carry the previous
        /// receipt's ids.
        /// </summary>
        public void Unbind()
        {
            _current = null;
            AutomationProperties.SetAutomationId(_group, "receipt-row");
            foreach (var b in new[] { _copy, _send, _refund, _exchange, _claim, _gift, _adjust }) b.ClearValue(AutomationProperties.AutomationIdProperty);
            _adjusted.ClearValue(AutomationProperties.AutomationIdProperty);
            _giftFound.ClearValue(AutomationProperties.AutomationIdProperty);
        }

        private void Lay()
        {
            // Layout runs only when the design signature changed since this cell's last layout.
            if (_laid == _view._rowSig) return;
            var first = _laid.Length is 0;
            _laid = _view._rowSig;
            var design = _view._wd;
            var input = _view.LookInput();
            var rowButtons = new Dictionary<string, Button>(StringComparer.Ordinal)
            {
                ["receiptCopy"] = _copy,
                ["receiptRowSend"] = _send,
                ["receiptRefund"] = _refund,
                ["receiptExchange"] = _exchange,
                ["receiptLoyaltyClaim"] = _claim
            };
            foreach (var (id, button) in rowButtons)
            {
                if (!_full.ContainsKey(button) && button.Content is string content) _full[button] = content;
                // The design may give a button a different face per id; the face is computed from
                // the recorded original label.
                if (_full.TryGetValue(button, out var full) && design.Face(id, "receiptRow", PosMoneyFace.Name(full), input) is { } p)
                    PosMoneyFace.Apply(button, p, full);
            }
            // The loyalty button is styled with the others but lives in its own row, so it is left
            // out of the action ordering.
            var declared = PosMoneyWindowIds.TodayReceiptRow.Where(id => id is not "receiptLoyaltyClaim").ToList();
            // Hidden ids are appended after the arranged ones so their buttons stay in the panel,
            // where `Show` collapses them.
            var arranged = design.Arrange("receiptRow", declared).Concat(declared.Where(id => design.Hides(id, "receiptRow"))).ToList();
            var defaultOrder = declared.SequenceEqual(arranged, StringComparer.Ordinal);
            // On the first layout with the default order, the constructor's button order is
            // already right and the panel is left untouched.
            if (first && defaultOrder) return;
            _actions.Children.Clear();
            var index = 0;
            foreach (var id in arranged)
            {
                var button = rowButtons[id];
                // The first button gets no left margin and each later one an 8-unit gap.
                button.Margin = new Thickness(index++ == 0 ? 0 : 8, 0, 0, 0);
                _actions.Children.Add(button);
            }
            // Gift and adjust buttons are not part of the arrangement and always come last.
            _gift.Margin = new Thickness(8, 0, 0, 0);
            _actions.Children.Add(_gift);
            _adjust.Margin = new Thickness(8, 0, 0, 0);
            _actions.Children.Add(_adjust);
        }

        /// <summary>
        /// Hidden buttons lose their test id. Visible buttons are disabled while the model is busy.
        /// </summary>
        private static void Show(Button b, bool visible, bool busy, string testId)
        {
            b.Visibility = visible ? Visibility.Visible : Visibility.Collapsed;
            if (visible) AutomationProperties.SetAutomationId(b, testId);
            else b.ClearValue(AutomationProperties.AutomationIdProperty);
            b.IsEnabled = !busy;
        }
    }
    /// <summary>
    /// ISO timestamps are shown in local time as day, month and time; a string that does not parse
    /// is shown unchanged.
    /// </summary>
    private static string IssuedAt(string iso)
        => DateTimeOffset.TryParse(iso, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind, out var at)
            ? at.ToLocalTime().ToString("dd.MM HH:mm", CultureInfo.InvariantCulture) : iso;

    /// <summary>
    /// A WPF element can have only one logical parent, so a reused control must be removed from its
    /// old panel before it is added anywhere else.
    /// </summary>
    private static T Detach<T>(T el) where T : FrameworkElement
    {
        if (el.Parent is Panel p) p.Children.Remove(el);
        return el;
    }

    /// <summary>
    /// Replaces the whole margin with only top and bottom spacing, dropping any horizontal margin
    /// the element had.
    /// </summary>
    private static UIElement Gap(UIElement el, double bottom, double top = 0)
    {
        if (el is FrameworkElement fe) fe.Margin = new Thickness(0, top, 0, bottom);
        return el;
    }

    /// <summary>
    /// Values within 1e-9 of a whole number print as integers, for example 2.0000000001 prints "2";
    /// other values go through `CashShiftMath.Round2` before printing.
    /// </summary>
    private static string Qty(double v) => Math.Abs(v - Math.Round(v)) < 1e-9
        ? Math.Round(v).ToString(CultureInfo.InvariantCulture)
        : CashShiftMath.Round2(v).ToString(CultureInfo.InvariantCulture);

    // Открытие формы возврата: e-mail сбрасывается; намерение выдать кредит сразу выбирает
    // способ «🎁», если кредит здесь доступен.
    private void CreditFormOpened(Receipt target)
    {
        // The credit intent is used once: it can preselect store credit for this opening and is
        // then cleared, so later openings start from the default method.
        _creditEmail.Text = "";
        if (_model.CreditIntent && _model.State.Value.RefundMode is RefundMode.Refund
            && _model.NetworkOrigin is null && _model.CreditBlock(target) is null)
            _method = ReceiptPayMethod.Giftcard;
        _model.CreditIntent = false;
    }

    // Способ «кредит» в выборе — только если кредит для чека не заблокирован.
    private IEnumerable<(string Label, bool On, Action Act)> CreditOptions(Receipt target)
    {
        if (_model.CreditBlock(target) is not null) return [];
        return [("🎁 " + _model.CreditTexts.Method, _method is ReceiptPayMethod.Giftcard,
            () => SetMethod(ReceiptPayMethod.Giftcard))];
    }

    /// <summary>
    /// The origin block shows nothing here because the network note already explains it. Any other
    /// block shows a one-line reason. With store credit chosen, it shows the hint and the e-mail
    /// field.
    /// </summary>
    private void CreditDetails(Receipt target)
    {
        var t = _model.CreditTexts;
        if (_model.CreditBlock(target) is { } block)
        {
            if (block == StoreCreditBlock.Origin) return; // техтекст в сетевой заметке выше
            var line = "🎁 " + t.Method + " — " + PosStoreCredit.BlockText(t, block);
            _body.Children.Add(Ux.Group("pos-refund-method-giftcard-blocked", Ux.Caption(line), line));
            return;
        }
        if (_method != ReceiptPayMethod.Giftcard) return;
        var hint = Ux.Caption(_model.CreditHint);
        hint.TextWrapping = TextWrapping.Wrap;
        var column = Ux.Column(6, hint, Ux.Labeled(t.EmailLabel, Detach(_creditEmail)));
        var card = new Border { Child = column, Margin = new Thickness(0, 8, 0, 0),
            Padding = new Thickness(10, 8, 10, 8) };
        card.SetResourceReference(FrameworkElement.StyleProperty, "Pos.Banner.Warning");
        _body.Children.Add(Ux.Group("pos-refund-credit-details", card, t.Method));
    }

    // Выданный подарочный кредит: код показывается целиком, моноширинным жирным шрифтом.
    private Task ShowCreditIssuedAsync(string code, string amount, bool emailed) => Dispatcher.InvokeAsync(async () =>
    {
        var t = _model.CreditTexts;
        // The message is split around the first "{code}" placeholder, so the code can be set in
        // its own bold monospaced run; without a placeholder the code follows the whole text.
        var parts = PosStoreCredit.Fill(t.IssuedMessage, ("amount", amount)).Split("{code}");
        var body = new TextBlock { TextWrapping = TextWrapping.Wrap, MaxWidth = 460 };
        body.Inlines.Add(new Run(parts[0]));
        body.Inlines.Add(new Run(code) { FontFamily = new System.Windows.Media.FontFamily("Consolas"), FontWeight = FontWeights.Bold });
        if (parts.Length > 1) body.Inlines.Add(new Run(parts[1]));
        if (emailed) body.Inlines.Add(new Run("\n" + t.IssuedEmailed));
        await GarvoraDialogs.ShowAsync(this, new GarvoraDialog
        {
            Title = t.IssuedTitle,
            Content = Ux.Group("pos-refund-credit-issued", body, t.IssuedTitle),
            ShowSecondary = false,
            PrimaryTestId = Ux.Id("pos-refund-credit-issued-ok"),
        });
    }).Task.Unwrap();

    // Порты потока возврата без чека: сессия, смена, оператор и контроллер.
    private static RefundNoReceiptPorts FreePorts(PosShell shell, PosReceiptsModel model)
    {
        // Each port is a closure that reads the session or models when called, so the flow always
        // sees the current location, operator and shift.
        var sess = shell.Session;
        var models = shell.Models;
        return new RefundNoReceiptPorts
        {
            LocationId = () => sess.CurrentLocation?.Id,
            Currency = () => sess.CurrencyOf(sess.CurrentLocation?.Id),
            Locale = () => sess.Locale,
            StationMode = () => sess.StationMode.Value,
            Online = () => sess.Network.IsOnline(),
            OpenShiftId = () => models.Shift.State.Value.Current is { IsOpen: true } s ? s.Id : null,
            Permissions = () => sess.Operator.Value.Permissions,
            PermissionsOfRole = role => PosPermissions.Of(role, sess.Permissions),
            Country = () => sess.CurrentLocation?.Country,
            Menu = () => sess.Controller.Taking.Value.Categories.Concat(sess.Controller.Taking.Value.CategoryNodes),
            Inventory = async ct => await sess.Controller.RefundInventoryIndexAsync(ct),
            RequestApproval = detail => models.Operator.RequestApprovalAsync(ApprovalKind.Refund, detail),
            BuildAudit = a => models.Operator.BuildAudit(a),
            Submit = (req, progress, ct) => sess.Controller.RefundWithoutReceiptAsync(req, progress, ct),
            FiscalMessage = f => sess.Controller.FiscalFlashMessage(f),
            Recorded = async method =>
            {
                // Only cash refunds refresh the shift, and that refresh is not awaited; the
                // receipts refresh is awaited for every method.
                if (method is ReceiptPayMethod.Cash) _ = models.Shift.RefreshAsync();
                await model.RefreshAfterRecordAsync();
            },
            NewOpBase = () => Uuid7.Generate(DateTimeOffset.UtcNow.ToUnixTimeMilliseconds()),
            Log = (e, what) => sess.Log.Warn("receipts", what, e),
            Life = sess.Life,
        };
    }

    private void ClaimFreeScans(bool on)
    {
        if (on)
        {
            // `??=` keeps a single claim while the form stays open, and every scan is posted to
            // the dispatcher before reaching the flow.
            _freeScan ??= _shell.Scans.Claim(e => Dispatcher.BeginInvoke(() =>
                _free.Scan(PosScanInput.CodeOf(e, null))));
        }
        else
        {
            _freeScan?.Dispose();
            _freeScan = null;
        }
    }

    private void ClearFreeBoxes()
    {
        _freeQty.Clear();
        _freePrice.Clear();
        _freeName.Clear();
    }

    private void FreePage(NoReceiptRefundForm f)
    {
        var t = _free.T;
        var cur = f.Currency;
        // Once the flow is busy or a refund has progress, the form is locked: the fields, lines
        // and back button are disabled.
        var locked = f.Busy || f.Progress is not null;
        var page = new StackPanel();
        var back = Ux.Button("← " + t.Back, null, _free.Close, ButtonKind.Quiet);
        back.IsEnabled = f.Progress is null && !f.Busy;
        var header = Ux.Text(t.Title, "Pos.Text.Title");
        header.Margin = new Thickness(12, 0, 0, 0);
        header.VerticalAlignment = VerticalAlignment.Center;
        page.Children.Add(Ux.Row(back, header));
        page.Children.Add(Gap(Ux.Caption(t.Intro), 12));
        if (f.NeedsSenior && f.Progress is null)
            page.Children.Add(Gap(Ux.Banner(t.SeniorNeeded, BannerTone.Info, Ux.Id("refund-free-limit")), 8));
        if (f.Progress is not null)
            page.Children.Add(Gap(Ux.Banner(PosAppStrings.WinRefundIncomplete, BannerTone.Warning), 8));
        if (f.Error is { } err) page.Children.Add(Gap(Ux.Banner(err, BannerTone.Error, Ux.Id("refund-free-error")), 8));

        // Search and catalog picks are shown only before the refund has progress; a recorded
        // refund can only be continued.
        if (f.Progress is null)
        {
            // Текст поиска сверяем с формой, не перезаписывая совпадающий ввод.
            SyncText(_freeSearch, f.Query);
            page.Children.Add(Ux.Labeled(t.SearchLabel, Detach(_freeSearch)));
            // At most eight catalog matches are shown; "no matches" appears only for a non-blank
            // query.
            var found = RefundNoReceipt.Search(f.Catalog, f.Query, 8);
            if (f.Query.Trim().Length > 0 && found.Count is 0)
                page.Children.Add(Gap(Ux.Muted(t.NoMatches), 4));
            foreach (var c in found)
            {
                // Variant items get the id and variant joined with "~" in their test id, so two
                // variants of one item stay distinct.
                var code = string.IsNullOrEmpty(c.VariantId) ? c.Id : c.Id + "~" + c.VariantId;
                var item = c;
                page.Children.Add(Ux.Wide(Ux.Button($"{c.Name} · {Ux.Price(c.Price, cur)}",
                    Ux.Id("refund-free-pick-" + code),
                    () => _free.Edit(x => RefundNoReceipt.Pick(x, item)), ButtonKind.Quiet), 4));
            }
            page.Children.Add(Ux.Wide(Ux.Button("＋ " + t.AddFree, Ux.Id("refund-free-add-amount"),
                () => _free.Edit(x => RefundNoReceipt.AddFree(x, t.FreeLineName))), 12));
        }

        if (f.Lines.Count is 0) page.Children.Add(Gap(Ux.Muted(t.Empty), 8));
        var keys = f.Lines.Select(l => l.Key).ToHashSet(StringComparer.Ordinal);
        // Удалённая строка не должна воскреснуть прежним полем, если ключ снова окажется тем же.
        foreach (var map in new[] { _freeQty, _freePrice, _freeName })
            foreach (var key in map.Keys.Where(k => !keys.Contains(k)).ToList()) map.Remove(key);
        foreach (var line in f.Lines) page.Children.Add(FreeLine(line, locked, t));
        page.Children.Add(Gap(Ux.Section(t.Method), 0, 12));
        page.Children.Add(Ux.Segmented(Ux.Id("refund-method"), t.Method, [
            (t.Cash, f.Method == ReceiptPayMethod.Cash, () => _free.Edit(x => x with { Method = ReceiptPayMethod.Cash })),
            (t.Card, f.Method == ReceiptPayMethod.Card, () => _free.Edit(x => x with { Method = ReceiptPayMethod.Card }))
        ]));
        // A card refund shows an extra hint under the method choice.
        if (f.Method == ReceiptPayMethod.Card) page.Children.Add(Ux.Caption(t.CardHint));
        // Возврат на склад — только если есть позиции из каталога.
        if (f.Lines.Any(l => !l.Free))
        {
            var restock = new CheckBox { IsChecked = f.Restock, IsEnabled = !locked, VerticalAlignment = VerticalAlignment.Center, Margin = new Thickness(0, 0, 8, 0) };
            restock.Click += (_, _) => _free.Edit(x => x with { Restock = restock.IsChecked == true });
            AutomationProperties.SetName(restock, t.Restock);
            var text = Ux.Column(0, Ux.Text(t.Restock), Ux.Caption(t.RestockHint));
            var panel = new DockPanel { Margin = new Thickness(0, 8, 0, 0) };
            DockPanel.SetDock(restock, Dock.Left);
            panel.Children.Add(restock);
            panel.Children.Add(text);
            page.Children.Add(Ux.Group("refund-restock", panel, t.Restock));
        }
        SyncText(_freeReason, f.Reason);
        _freeReason.IsEnabled = !locked;
        page.Children.Add(Gap(Ux.Labeled(t.Reason, Detach(_freeReason)), 0, 8));
        _freeTotal = MoneyUx.Amount(Ux.Price(RefundNoReceipt.Total(f.Lines, cur), cur), "Total");
        _freeTotal.VerticalAlignment = VerticalAlignment.Center;
        var totalLabel = Ux.Text(t.Total, "Pos.Text.Title");
        totalLabel.VerticalAlignment = VerticalAlignment.Center;
        page.Children.Add(Gap(Ux.Split(totalLabel, Ux.Group("refund-total", _freeTotal, t.Total)), 0, 12));
        // The button reads "Continue" once the refund has progress and shows an ellipsis while
        // busy; `_free.CanSubmit` decides whether it is enabled.
        _freeConfirm = Ux.Button(f.Busy ? "…" : f.Progress is not null ? PosAppStrings.WinRefundContinue
                : t.Confirm, Ux.Id("refund-confirm"), () => _ = SubmitFreeAsync(),
            ButtonKind.Critical, _free.CanSubmit);
        page.Children.Add(Gap(Ux.Wide(_freeConfirm), 0, 12));
        // The cancel button is offered only before any progress, and is disabled while busy.
        if (f.Progress is null)
            page.Children.Add(Gap(Ux.Wide(Ux.Button(t.Cancel, Ux.Id("refund-free-cancel"), _free.Close, ButtonKind.Quiet, !f.Busy), 0), 0, 8));
        _body.Children.Add(Ux.Group("refund-free-sheet", page, t.Title));
    }

    private UIElement FreeLine(NoReceiptLine l, bool locked, RefundNoReceiptTexts t)
    {
        var key = l.Key;
        // The quantity, price and name boxes are kept per line key, and each edit is written back
        // through the matching `RefundNoReceipt` setter.
        var qty = FreeBox(_freeQty, key, "refund-qty-" + key, t.Qty, l.QtyText,
            (x, v) => RefundNoReceipt.SetQty(x, key, v));
        qty.Width = 72;
        qty.IsEnabled = !locked;
        var price = FreeBox(_freePrice, key, "refund-free-price-" + key, t.Price, l.PriceText,
            (x, v) => RefundNoReceipt.SetPrice(x, key, v));
        price.Width = 104;
        price.IsEnabled = !locked;
        UIElement name;
        // Only free-amount lines have an editable name; catalog lines show their fixed name.
        if (l.Free)
        {
            var nameBox = FreeBox(_freeName, key, null, t.LineName, l.Name,
                (x, v) => RefundNoReceipt.SetName(x, key, v), false);
            nameBox.IsEnabled = !locked;
            name = Ux.Labeled(t.LineName, nameBox);
        }
        else name = Ux.Text(l.Name, wrap: true);
        var remove = Ux.Button(t.Remove, Ux.Id("refund-free-remove-" + key), () =>
            _free.Edit(x => RefundNoReceipt.Remove(x, key)), ButtonKind.Quiet);
        remove.IsEnabled = !locked;
        remove.VerticalAlignment = VerticalAlignment.Bottom;
        var amount = Ux.Labeled(t.Qty, qty);
        var amount2 = Ux.Labeled(t.Price, price);
        amount2.Margin = new Thickness(12, 4, 12, 4);
        var body = Ux.Column(2, name, Ux.Row(amount, amount2, remove));
        body.Margin = new Thickness(0, 6, 0, 6);
        return Ux.Group("refund-free-item-" + key, body, l.Name);
    }

    // Поле строки создаётся один раз на ключ; ввод сразу уходит в форму.
    private TextBox FreeBox(Dictionary<string, TextBox> boxes, string key, string? testId, string label,
        string text, Func<NoReceiptRefundForm, string, NoReceiptRefundForm> edit, bool numeric = true)
    {
        // A new box is created only for a new key, so the cashier's box survives a rebuild and
        // keeps its text.
        if (!boxes.TryGetValue(key, out var box))
        {
            box = Ux.Input(testId, label, text, false, numeric);
            if (numeric) box = MoneyUx.AmountField(box);
            box.TextChanged += (_, _) =>
            {
                // The text is captured before `Edit` runs, so the edit uses the value that
                // triggered the handler.
                var v = box.Text;
                _free.Edit(x => edit(x, v));
            };
            boxes[key] = box;
        }
        // Form text is written only when it differs, so a box already showing the value is not
        // rewritten.
        SyncText(box, text);
        return Detach(box);
    }

    // Живые числа формы без перестройки: поля строк, итог и доступность подтверждения.
    private void FreeLive()
    {
        // Updates the line boxes, total and confirm state without rebuilding, so the box being
        // typed in is not replaced.
        if (_free.State.Value.Form is not { } f) return;
        foreach (var line in f.Lines)
        {
            if (_freeQty.TryGetValue(line.Key, out var qty)) SyncText(qty, line.QtyText);
            if (_freePrice.TryGetValue(line.Key, out var price)) SyncText(price, line.PriceText);
        }
        if (_freeTotal is not null) _freeTotal.Text = Ux.Price(RefundNoReceipt.Total(f.Lines, f.Currency), f.Currency);
        if (_freeConfirm is not null) _freeConfirm.IsEnabled = _free.CanSubmit;
    }

    private static void SyncText(TextBox box, string text)
    {
        // Writing only on a difference keeps the box's own `TextChanged` handler from firing again
        // for a value the form already has.
        if (box.Text != text) box.Text = text;
    }

    private void RenderReasonChips()
    {
        // The chip panel exists only on the refund page; reason edits made before it is built are
        // ignored here.
        if (_reasonChips is null) return;
        _reasonChips.Children.Clear();
        foreach (var reason in new[]
                 {
                     PosAppStrings.PosReasonCashierError, PosAppStrings.PosReasonGuestDecline,
                     PosAppStrings.PosReasonDishDefect, PosAppStrings.PosReasonLongWait,
                     PosAppStrings.PosReasonTestTraining
                 })
            _reasonChips.Children.Add(Ux.Chip(reason, _reason.Text == reason, null, () => { _reason.Text = reason; }));
    }

    // Вход в возврат без чека: итог прошлого возврата и кнопка открытия формы.
    private void FreeEntry()
    {
        var state = _free.State.Value;
        // The finished refund's result and warning banners stay above the entry button until a new
        // form is opened.
        if (state.Done is { } done) _body.Children.Add(Gap(Ux.Banner(done, BannerTone.Success), 8));
        if (state.Warning is { } towk) _body.Children.Add(Gap(Ux.Banner(towk, BannerTone.Warning), 8));
        _body.Children.Add(Ux.Wide(Ux.Button("↩ " + _free.T.Entry, Ux.Id("pos-refund-no-receipt"), () =>
        {
            // The previous result is cleared before opening so its banner does not come back when
            // the form closes.
            _free.ClearDone();
            _free.Open();
        }), 12));
    }

    // Форма свободного возврата перестраивается только при смене этой подписи; прочие изменения
    // обновляются на месте (FreeLive).
    private static string FreeShape(RefundNoReceiptUi ui)
        => ui.Form is { } f
            ? string.Join("|", f.Query, string.Join(",", f.Lines.Select(l => l.Key)),
                f.Busy, f.Error ?? "", f.Progress is null, f.Method, f.Restock, f.NeedsSenior, f.Catalog.Count)
            : "closed|" + ui.Done + "|" + ui.Warning;
}
