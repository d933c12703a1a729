/*
 * Builds the close-shift page and the denomination counting grid that the open-shift page also
 * uses. ClosePage lays out the expected-cash summary, a checklist of leftovers to handle before
 * closing, a recount banner, the counted-cash field, the grid, a live discrepancy line and the
 * reason choices. Its confirm button runs through AskCloseAsync, which shows either the
 * over-tolerance dialog from AskBigDiffAsync or a plain confirmation, then calls the model's
 * CloseAsync. A CountGrid keeps a draft of counts per denomination and writes the total into its
 * owner's amount field through callbacks. GridCount attaches that breakdown to a request only when
 * it still matches the submitted amount.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using Garvora.Core.Models;
using Garvora.Core.Support;
using DravaTra.App.Ui;
using DravaTra.Money;
using DravaTra.Money.FiscalFirst;
using DravaTra.App.Strings;
using DravaTra.ShiftClose;
using Garvora.UI.Controls;
using static DravaTra.App.Ui.Ux;
using static DravaTra.App.Screens.MoneyUx;

namespace DravaTra.App.Screens;

/// <summary>
///     Close-shift page. The X report is prepared when the cashier enters the page
///     (<c>PrepareCloseAsync</c>); closing asks for confirmation, then sends the count,
///     note, denomination breakdown and reason in one call.
/// </summary>
public sealed partial class CashShiftView
{
    /// <summary>
    /// The page is built from the X report that was prepared on entry, or from offline mode when no
    /// report can exist. Without either, there is nothing to count against, so the page shows only
    /// a status line, a retry and Back.
    /// </summary>
    private void ClosePage(CashShiftUiState st)
    {
        var x = st.CloseXReport;
        PageTitle(PosAppStrings.PosCloseShiftTitle);
        ErrorLine(st.Error);
        // With no X report and no offline mode, a busy model is still preparing the report;
        // otherwise preparing failed, and the retry button calls PrepareCloseAsync again.
        if (x == null && !st.CloseOffline)
        {
            Add(Muted(st.Busy ? PosAppStrings.PosLoading : PosAppStrings.PosShiftLoadError));
            if (!st.Busy)
                Add(Wide(Ux.Button(PosAppStrings.PosTakingRetry, Id("shift-close-retry"),
                    () => _model.PrepareCloseAsync(), ButtonKind.Primary, true), 8));
            Back();
            return;
        }

        // Confirm runs later, on a click or on Enter, so it reads the model's current state rather
        // than the st snapshot captured at render time. The checks run in order: the count must
        // parse and any active grid must be free of errors, the model must be idle, and when the
        // location defines close reasons one must be picked. Without a reason, a flash message
        // asks for one and nothing is sent.
        void Confirm()
        {
            if (!CanClose()) return;
            if (CashShiftMath.ParseCountedCash(_counted.Text) is not { } counted || _model.State.Value.Busy) return;
            if (_model.State.Value.CloseReasons is { Count: > 0 } && _reason == null)
            {
                _shell.Session.ShowFlash(PosAppStrings.CashShiftReasonRequired);
                return;
            }

            // The dialogs and the close call continue asynchronously. Before closing, they check
            // again that the model is idle and that the page is still Close.
            _ = AskCloseAsync(counted);
        }

        if (x != null)
        {
            // The local-figures caption appears only for a provisional report on a non-blind
            // shift. A blind report gets the blind note below instead.
            if (st.CloseXProvisional && !x.Blind)
                Add(Group("shift-close-local", Caption(PosAppStrings.AutonomyShiftCloseLocal),
                    PosAppStrings.AutonomyShiftCloseLocal));
            // Counted cash and discrepancy are left out of this summary because the count is still
            // being typed; the live line further down shows the difference.
            Add(Summary(x, false));
            if (x.Blind) Add(BlindNote());
        }
        else
            Add(Group("shift-close-offline", Text(PosAppStrings.SyncShiftCloseOffline, "Garvora.Text.Body", null, false, true),
                PosAppStrings.SyncShiftCloseOffline));

        // ChecklistBlock returns null when nothing is pending, so no empty warning box is added.
        if (ChecklistBlock(st) is { } checklist) Add(checklist);
        if (st.CloseRecount is { } recount) Add(RecountBanner(recount));
        // The counted field holds the value that is submitted; when the grid is active, the grid
        // writes its total into this field.
        Add(Labeled(PosAppStrings.PosCountedCash + " (" + Currency + ")", Detach(_counted)));
        Add(Caption(PosAppStrings.PosCountedCashHint));
        // AddGrid adds nothing unless the state enables denomination counting.
        AddGrid(st, _closeGrid);
        // UpdateLive refills this holder with the discrepancy box after every edit of the count.
        Add(_live);
        if (st.CloseReasons is { Count: > 0 } reasons) AddReasons(reasons);
        Add(Labeled(PosAppStrings.PosNoteOptional, Detach(_closeNote)));
        var go = Ux.Button(PosAppStrings.PosConfirmClose, Id("shift-confirm-close-btn"), Confirm, ButtonKind.Danger, true);
        // Confirmed puts the button into the fixed footer, lets UpdateLive enable it through
        // CanClose and registers Confirm as the primary action. On this page OnEnter turns that
        // action into focusing the button.
        Confirmed(go, CanClose, Confirm);
        Back();
    }

    /// <summary>
    /// Info box shown on blind shifts, where Summary hides the expected cash.
    /// </summary>
    private UIElement BlindNote()
    {
        var box = ToneBox(ToneLine(PosAppStrings.CashShiftShiftBlindNote, BannerTone.Info, "Pos.Text.Body", false),
            BannerTone.Info);
        box.Margin = new Thickness(0, 8, 0, 0);
        return Group("shift-blind-note", box, PosAppStrings.CashShiftShiftBlindNote);
    }

    /// <summary>
    /// When AskBigDiffAsync asked about an over-tolerance difference, its answer is final and the
    /// plain confirmation is skipped. Otherwise a destructive confirmation summarising the count is
    /// shown. Both paths close only if the model is idle and the page is still Close when the
    /// dialog returns, so a state change during the dialog drops the close.
    /// </summary>
    private async Task AskCloseAsync(double counted)
    {
        var x = _model.State.Value.CloseXReport;
        if (await AskBigDiffAsync(counted, x) is { } confirmed)
        {
            // Back from the big-difference question means "recount": the stale count goes.
            if (!confirmed && _bigDiffRecount && _page == Page.Close)
            {
                // Only an explicit back press sets _bigDiffRecount. A dialog closed any other way
                // also returns false but keeps the typed count and the grid.
                _counted.Text = "";
                _closeGrid.Clear();
            }

            if (confirmed && !_model.State.Value.Busy && _page == Page.Close)
            {
                // The reason is sent only when the location defines reasons, so a _reason left
                // over from an earlier list is never sent without one.
                var closeReasons = _model.State.Value.CloseReasons;
                await _model.CloseAsync(counted, Note(_closeNote), GridCount(_closeGrid, counted),
                    closeReasons is { Count: > 0 } ? _reason : null);
            }

            return;
        }

        // The message names the count. For a non-blind report it adds either exact match, or
        // shortage or overage with the amount from CashShiftMath.Discrepancy. Blind reports show
        // the count alone.
        var message = PosAppStrings.PosCountedCash + ": " + Price(counted, Currency);
        if (x != null && !x.Blind)
        {
            var diff = CashShiftMath.Discrepancy(counted, x.ExpectedCash);
            message += diff.Kind == DiscrepancyKind.Exact
                ? " · " + PosAppStrings.PosExactMatch
                : " · " + (diff.Kind == DiscrepancyKind.Shortage ? PosAppStrings.PosShortage : PosAppStrings.PosOverage)
                        + " " + Price(diff.Amount, Currency);
        }

        var dialog = new GarvoraDialog
        {
            Title = PosAppStrings.CashShiftShiftCloseAsk,
            Content = GarvoraDialogs.Message(message),
            PrimaryText = PosAppStrings.PosConfirmClose,
            SecondaryText = PosAppStrings.CashShiftShiftCloseAskCancel,
            IsDestructive = true,
            PrimaryTestId = "shift-close-ask-confirm",
            SecondaryTestId = "shift-close-ask-cancel"
        };
        if (await GarvoraDialogs.ShowAsync(this, dialog.TestId("shift-close-ask"))
            && !_model.State.Value.Busy && _page == Page.Close)
        {
            var reasons = _model.State.Value.CloseReasons;
            await _model.CloseAsync(counted, Note(_closeNote), GridCount(_closeGrid, counted),
                reasons is { Count: > 0 } ? _reason : null);
        }
    }

    /// <summary>
    /// Resolved from the session locale on every access, so a locale change appears on the next
    /// render.
    /// </summary>
    private CloseChecklistTexts CloseTexts => CloseChecklistTexts.ForLocale(_shell.Session.Locale);

    /// <summary>
    /// Builds the warning box of things to handle before closing: open bills, waiting or failed
    /// sync items, fiscal problems plus payment-adjust debts, and fiscal-first orders still
    /// awaiting. Each Open button closes the sheet and jumps to where that item is handled.
    /// </summary>
    private UIElement ChecklistBlock(CashShiftUiState st)
    {
        // Every lookup is scoped to the state's location, falling back to the session's current
        // location; a null location is passed through unchanged.
        var loc = st.LocationId ?? _shell.Session.CurrentLocation?.Id;
        IReadOnlyList<OrderSummary> bills;
        // A failure to list open bills is logged and treated as an empty list, so the close page
        // still renders.
        try
        {
            bills = _shell.Session.Controller.OpenBills(loc);
        }
        catch (Exception e)
        {
            _shell.Session.Log.Warn("shift", "открытые счета для чек-листа закрытия", e);
            bills = [];
        }

        var sync = _shell.Session.SyncStatus.Value;
        var latest = _shell.Session.FiscalSales.Latest;
        // The latest fiscal sale counts only when it belongs to this location, or when no location
        // is known.
        var fiscal = latest != null && (loc == null || latest.LocationId == loc);
        var debts = _shell.Session.Controller.PaymentAdjustDebts(loc).Count;
        // The fiscal slot adds the one latest fiscal sale to the payment-adjust debts: a fiscal
        // sale here plus 2 debts gives 3. This view passes 0 for the second and last slots.
        var items = CloseChecklist.Items(new CloseChecklistInput(bills.Count, 0, sync.Waiting, sync.Failed,
            (fiscal ? 1 : 0) + debts, 0));
        var ffAwaiting = _shell.Session.Controller.FiscalFirstAwaiting(loc);
        // If CloseChecklist lists nothing and no fiscal-first order is awaiting, no box is shown
        // at all.
        if (items.Count == 0 && ffAwaiting.Count == 0) return null;

        var texts = CloseTexts;
        var panel = new StackPanel();
        panel.Children.Add(ToneLine("⚠\uFE0F " + texts.Title, BannerTone.Warning, "Pos.Text.Body", true));
        foreach (var item in items)
        {
            var label = CloseChecklist.Label(item, texts);
            UIElement line = ToneLine(label, BannerTone.Warning, "Pos.Text.Body", false);
            // The fiscal item's button opens the fiscal error view when a fiscal sale for this
            // location exists. When the count came only from payment-adjust debts, it opens the
            // receipts list instead.
            if (item.Kind == CloseChecklistKind.Fiscal)
                line = Split(line, Ux.Button(texts.Open, Id("pos-close-checklist-open-fiscal"), () =>
                {
                    _shell.Close(this);
                    if (fiscal)
                    {
                        FiscalErrorView.Show(_shell, null, "", null);
                        return;
                    }

                    _shell.OpenReceipts();
                }, ButtonKind.Quiet, !st.Busy));
            panel.Children.Add(Group("pos-close-checklist-" + CloseChecklist.Wire(item.Kind), line, label));
        }

        if (ffAwaiting.Count > 0)
        {
            var text = PosFiscalFirstTexts.Fill(PosFiscalFirstTexts.ForLocale(_shell.Session.Locale).Checklist,
                ("n", ffAwaiting.Count.ToString(CultureInfo.InvariantCulture)));
            UIElement line = ToneLine(text, BannerTone.Warning, "Pos.Text.Body", false);
            // The Open button appears only when an awaiting fiscal-first order is among the open
            // bills, matched on order id ignoring case. The first matching bill is reopened for
            // adding items.
            var ffBill = bills.FirstOrDefault(o =>
                ffAwaiting.Any(p => string.Equals(p.OrderId, o.OrderId, StringComparison.OrdinalIgnoreCase)));
            if (ffBill != null)
                line = Split(line, Ux.Button(texts.Open, Id("pos-close-checklist-fiscal-first-open"), () =>
                {
                    _shell.Close(this);
                    _shell.Session.Controller.StartAddItems(ffBill, null);
                }, ButtonKind.Quiet, !st.Busy));
            panel.Children.Add(Group("pos-close-checklist-fiscal-first", line, text));
        }

        // At most six open bills get a button, each labelled by CloseChecklist.BillLabel with the
        // order number when it is positive. An ellipsis marks any further bills; nine open bills
        // show six buttons and "…".
        if (bills.Count > 0)
        {
            var buttons = bills.Take(6).Select<OrderSummary, UIElement>(o => Ux.Button(
                "#" + CloseChecklist.BillLabel(o.OrderId,
                    o.OrderNumber > 0 ? o.OrderNumber.ToString(CultureInfo.InvariantCulture) : null),
                Id("pos-close-checklist-bill-" + o.OrderId), () =>
                {
                    _shell.Close(this);
                    _shell.Session.Controller.StartAddItems(o, null);
                }, ButtonKind.Quiet, !st.Busy)).ToList();
            if (bills.Count > 6) buttons.Add(Muted("…"));
            panel.Children.Add(Wrap(buttons.ToArray()));
        }

        panel.Children.Add(Caption(texts.Hint));
        var box = ToneBox(panel, BannerTone.Warning);
        box.Margin = new Thickness(0, 8, 0, 0);
        return Group("pos-close-checklist", box, texts.Title);
    }

    /// <summary>
    ///     Asks about a count beyond the tolerance. Null when no such question was needed;
    ///     otherwise whether the cashier confirmed the difference.
    /// </summary>
    private async Task<bool?> AskBigDiffAsync(double counted, CashReport x)
    {
        var st = _model.State.Value;
        // A pending recount's tolerance takes precedence over the location's configured count
        // tolerance.
        var tolerance = st.CloseRecount?.Tolerance ?? _shell.Session.TakingSettings.CountToleranceOf(st.LocationId);
        // Returns null when there is no X report or when ConfirmDiff finds no confirmation is
        // needed. ConfirmDiff also receives the blind flag. On null, AskCloseAsync falls back to
        // its plain dialog.
        if (x == null || !CloseChecklist.ConfirmDiff(counted, x.ExpectedCash, tolerance, x.Blind)) return null;

        var texts = CloseTexts;
        var diff = CashShiftMath.Discrepancy(counted, x.ExpectedCash);
        // DiffBody placeholders are filled by name with formatted amounts and the shortage or
        // overage word. A null tolerance is shown as zero.
        var body = CloseChecklistTexts.Fill(texts.DiffBody,
            ("counted", Price(counted, Currency)),
            ("expected", Price(x.ExpectedCash, Currency)),
            ("kind", diff.Kind == DiscrepancyKind.Shortage ? PosAppStrings.PosShortage : PosAppStrings.PosOverage),
            ("diff", Price(diff.Amount, Currency)),
            ("tolerance", Price(tolerance ?? 0, Currency)));
        var dialog = new GarvoraDialog
        {
            Title = texts.DiffTitle,
            Content = GarvoraDialogs.Message(body),
            PrimaryText = texts.DiffOk,
            SecondaryText = texts.DiffBack,
            IsDestructive = true,
            PrimaryTestId = Tid("shift-close-confirm-diff-ok"),
            SecondaryTestId = Tid("shift-close-confirm-diff-back")
        };
        var ok = await GarvoraDialogs.ShowAsync(this, dialog.TestId(Tid("shift-close-confirm-diff")));
        // Records whether the back button was explicitly picked, as opposed to the dialog closing
        // some other way.
        _bigDiffRecount = !ok && dialog.SecondaryPicked;
        return ok;
    }

    private static string Tid(string testId) => testId;

    /// <summary>
    /// Returns null while the counted text does not parse, so the live line disappears. An exact
    /// match uses the success tone; shortage and overage use the warning tone.
    /// </summary>
    private UIElement Discrepancy(CashReport x)
    {
        if (CashShiftMath.ParseCountedCash(_counted.Text) is not { } counted) return null;
        var diff = CashShiftMath.Discrepancy(counted, x.ExpectedCash);
        var label = diff.Kind switch
        {
            DiscrepancyKind.Exact => PosAppStrings.PosExactMatch,
            DiscrepancyKind.Shortage => PosAppStrings.PosShortage,
            _ => PosAppStrings.PosOverage
        };
        var tone = diff.Kind == DiscrepancyKind.Exact ? BannerTone.Success : BannerTone.Warning;
        var amount = Amount(Price(diff.Amount, Currency), "LineTotal", tone);
        amount.VerticalAlignment = VerticalAlignment.Center;
        var box = ToneBox(Split(ToneLine(label, tone, "Pos.Text.Body", true), amount), tone);
        box.Margin = new Thickness(0, 8, 0, 0);
        return Group("shift-discrepancy", box, label + " " + Price(diff.Amount, Currency));
    }

    private CashCountTexts CountTexts => CashCountTexts.ForLocale(_shell.Session.Locale);

    /// <summary>
    /// The grid counts only when the state enables denomination counting, the currency has a
    /// denomination table and the grid is not in manual mode. In every other case the typed amount
    /// stands alone.
    /// </summary>
    private bool GridActive(CountGrid g) =>
        _model.State.Value.CashDenominationCount && CashCounting.DenominationsFor(Currency) != null && !g.Manual;

    /// <summary>
    /// Rule shared by open and close: the amount must parse, and an active grid must also have no
    /// draft errors. An inactive or manual grid never blocks.
    /// </summary>
    private bool CanOpen() =>
        CashShiftMath.ParseOpeningFloat(_float.Text).HasValue
        && (!GridActive(_openGrid) || !CashCounting.Errors(_openGrid.Draft).Any);

    private bool CanClose() =>
        CashShiftMath.ParseCountedCash(_counted.Text).HasValue
        && (!GridActive(_closeGrid) || !CashCounting.Errors(_closeGrid.Draft).Any);

    /// <summary>The denomination breakdown to send, only when it adds up to the submitted amount.</summary>
    private CashCount GridCount(CountGrid g, double amount)
    {
        // The half-cent window absorbs floating-point noise. A grid total of 1250.00 sent with
        // amount 1250 passes. If the cashier then overwrites the amount with 1300, the 50 gap
        // drops the breakdown and only the amount is sent.
        if (!GridActive(g)) return null;
        var count = CashCounting.Sendable(g.Draft, Currency);
        return count != null && Math.Abs(count.Total - amount) < 0.005 ? count : null;
    }

    private void AddGrid(CashShiftUiState st, CountGrid g)
    {
        // When the currency has no denomination table, a muted notice naming the currency takes
        // the grid's place.
        if (!st.CashDenominationCount) return;
        var texts = CountTexts;
        var denominations = CashCounting.DenominationsFor(Currency);
        if (denominations == null)
        {
            Add(Muted(CashCountTexts.Fill(texts.NoTable, "cur", Currency)));
            return;
        }

        // Passing busy disables every control in the grid while the model is working.
        Add(g.Build(denominations, Currency, texts, _shell.Session.Locale, st.Busy));
    }

    private void OnGridChanged(CountGrid g, TextBox amount)
    {
        // The amount is rewritten only while the draft has no errors, so an invalid grid leaves
        // the last good amount in place. The total is formatted invariantly with at most two
        // decimals: 1250.50 becomes "1250.5". An empty count clears the field.
        if (!CashCounting.Errors(g.Draft).Any)
        {
            var count = CashCounting.FromDraft(g.Draft, Currency);
            amount.Text = CashCounting.IsEmpty(count) ? "" : count.Total.ToString("0.##", CultureInfo.InvariantCulture);
        }

        // Writing amount.Text already triggers UpdateLive through the field's TextChanged handler.
        // When errors skip the write, this call still refreshes the confirm button and the live
        // line.
        UpdateLive();
    }

    private void OnGridMode(CountGrid g, TextBox amount)
    {
        // Both directions start from an empty amount. Returning to the grid refills the amount
        // from the kept draft, then Render rebuilds either the grid or the back-to-grid button.
        amount.Text = "";
        if (!g.Manual) OnGridChanged(g, amount);
        Render();
    }

    private UIElement RecountBanner(CloseRecount r)
    {
        // With a known discrepancy, the body shows its absolute size against the tolerance, so -40
        // appears as 40. A blind recount states only the tolerance. The first counted amount is
        // shown for comparison.
        var tolerance = Price(r.Tolerance ?? 0, Currency);
        var body = r.Discrepancy is { } diff
            ? PosAppStrings.CashShiftRecountBody(Price(Math.Abs(diff), Currency), tolerance)
            : PosAppStrings.CashShiftRecountBodyBlind(tolerance);
        var box = ToneBox(new StackPanel
        {
            Children =
            {
                ToneLine(PosAppStrings.CashShiftRecountTitle, BannerTone.Warning, "Pos.Text.Body", true),
                ToneLine(body, BannerTone.Warning, "Pos.Text.Body", false),
                ToneLine(PosAppStrings.CashShiftRecountFirst(Price(r.FirstCounted, Currency)), BannerTone.Warning,
                    "Pos.Text.Body", false)
            }
        }, BannerTone.Warning);
        box.Margin = new Thickness(0, 0, 0, 8);
        return Group("pos-close-recount-required", box, PosAppStrings.CashShiftRecountTitle + ". " + body);
    }

    private void AddReasons(IReadOnlyList<string> reasons)
    {
        // A previously chosen reason that is missing from the current list is dropped, so Confirm
        // asks again.
        if (_reason != null && !reasons.Contains(_reason)) _reason = null;
        Add(Labeled(PosAppStrings.CashShiftReasonLabel, Segmented("pos-close-discrepancy-reason",
            PosAppStrings.CashShiftReasonLabel,
        [
            .. reasons.Select<string, (string, bool, Action)>(r => (r, _reason == r, () =>
            {
                _reason = r;
                Render();
            }))
        ])));
        // This placeholder stays while no reason is picked; Confirm refuses to close in that
        // state.
        if (_reason == null) Add(Muted(PosAppStrings.CashShiftReasonPlaceholder));
    }

    /// <summary>
    ///     The denomination counting grid. The amount field is what gets submitted; the grid
    ///     writes it, and <see cref="Draft" /> keeps the per-denomination detail that is sent
    ///     along when it matches the amount.
    /// </summary>
    private sealed class CountGrid
    {
        public CountGrid(GridIds ids, Action changed, Action modeChanged)
        {
            _ids = ids;
            _changed = changed;
            _modeChanged = modeChanged;
            Draft = CashCountDraft.Empty;
        }

        private readonly GridIds _ids;
        private readonly Action _changed;
        private readonly Action _modeChanged;
        /// <summary>
        /// Inputs persist across builds, keyed by CashCounting.Key, so typed counts and their
        /// handlers survive re-renders.
        /// </summary>
        private readonly Dictionary<string, TextBox> _inputs = new(StringComparer.Ordinal);
        /// <summary>
        /// Rebuilt on every Build: one entry per rendered denomination, holding the row's value,
        /// total text and minus button, which Refresh updates in place.
        /// </summary>
        private readonly List<(double Value, TextBlock Total, Button Minus)> _rows = new();
        private TextBox _rest;
        private TextBlock _total;
        private TextBlock _invalid;
        private Button _clear;
        /// <summary>
        /// Set while code writes into the inputs, so their TextChanged handlers neither re-parse
        /// the text into the draft nor fire the change callback.
        /// </summary>
        private bool _writing;
        private string _currency = "";

        public CashCountDraft Draft { get; private set; }
        public bool Manual { get; private set; }

        /// <summary>A fresh shift gets a visibly empty count and the grid, not a leftover mode.</summary>
        public void Reset()
        {
            Manual = false;
            Clear();
        }

        /// <summary>
        /// Clears the draft and every input under the _writing guard, then refreshes. It does not
        /// fire the owner's change callback itself; the Clear button calls it afterwards.
        /// </summary>
        public void Clear()
        {
            Draft = CashCountDraft.Empty;
            _writing = true;
            foreach (var input in _inputs.Values) input.Text = "";
            if (_rest != null) _rest.Text = "";
            _writing = false;
            Refresh();
        }

        /// <summary>
        /// In manual mode the grid collapses to a single button back to grid entry. Otherwise a
        /// section for bills and one for coins are built, skipping empty ones, followed by the rest
        /// field, error line, running total and the clear and manual buttons.
        /// </summary>
        public UIElement Build(Denominations d, string currency, CashCountTexts t, string locale, bool busy)
        {
            _currency = currency;
            if (Manual)
            {
                var toGrid = Ux.Button(t.ByDenomination, _ids.ModeGrid, () =>
                {
                    Manual = false;
                    _modeChanged();
                }, ButtonKind.Quiet, !busy);
                toGrid.HorizontalAlignment = HorizontalAlignment.Left;
                return toGrid;
            }

            _rows.Clear();
            var col = new StackPanel { Margin = new Thickness(0, 4, 0, 4) };
            Section(t.Bills, d.Bills);
            Section(t.Coins, CashCounting.CoinsBesideBills(d));
            void Section(string title, IEnumerable<double> values)
            {
                var list = values.ToList();
                if (list.Count == 0) return;
                var head = Caption(title);
                head.Margin = new Thickness(0, 6, 0, 2);
                col.Children.Add(head);
                foreach (var value in list) col.Children.Add(RowOf(value, t, locale, busy));
            }

            // The rest field is created once and reused; its label, tooltip and enabled state are
            // refreshed on every build.
            _rest ??= RestInput();
            AutomationProperties.SetName(_rest, t.Rest);
            _rest.ToolTip = t.RestHint;
            _rest.IsEnabled = !busy;
            col.Children.Add(Labeled(t.Rest, Detach(_rest)));
            col.Children.Add(Caption(t.RestHint));

            // The error line, total and clear button are replaced on each build, and Refresh
            // updates the new ones.
            _invalid = ToneLine(t.Invalid, BannerTone.Error, "Pos.Text.Caption", false);
            col.Children.Add(_invalid);
            _total = Text("", "Garvora.Text.Body", null, bold: true, numeric: true);
            AutomationProperties.SetAutomationId(_total, _ids.Total);
            col.Children.Add(Split(Text(t.Total, "Garvora.Text.Body", null, bold: true, numeric: true), _total));

            _clear = Ux.Button(t.Clear, _ids.Clear, () =>
            {
                Clear();
                _changed();
            }, ButtonKind.Quiet, !busy);
            _clear.HorizontalAlignment = HorizontalAlignment.Left;
            var manual = Ux.Button(t.Manual, _ids.ModeManual, () =>
            {
                // Switching to manual keeps the draft. The owner's mode callback then clears the
                // amount and re-renders.
                Manual = true;
                _modeChanged();
            }, ButtonKind.Quiet, !busy);
            manual.HorizontalAlignment = HorizontalAlignment.Left;
            col.Children.Add(Row(_clear, manual));
            Refresh();
            return Group(_ids.Panel, col, t.ByDenomination);
        }

        private UIElement RowOf(double value, CashCountTexts t, string locale, bool busy)
        {
            var key = CashCounting.Key(value);
            var label = CashCounting.FormatDenomination(value, locale);
            // The first build of a denomination creates its input seeded from the draft; later
            // builds reuse it.
            if (!_inputs.TryGetValue(key, out var input))
            {
                input = Input(_ids.Input(key), "", Draft.CountOf(value), true, maxLength: 7);
                input.Width = 72;
                input.TextAlignment = TextAlignment.Center;
                input.TextChanged += (_, _) =>
                {
                    if (_writing) return;
                    // SetCount parses the typed text into the draft. Refresh then updates the row
                    // and the total, and the owner's callback rewrites the amount field.
                    Draft = CashCounting.SetCount(Draft, value, input.Text);
                    Refresh();
                    _changed();
                };
                _inputs[key] = input;
            }

            AutomationProperties.SetName(input, CashCountTexts.Fill(t.CountAria, "n", label));
            input.ToolTip = CashCountTexts.Fill(t.CountAria, "n", label);
            input.IsEnabled = !busy;
            var denom = Text(label, "Garvora.Text.Body", null, bold: true, numeric: true);
            denom.Width = 80;
            denom.TextAlignment = TextAlignment.Right;
            denom.VerticalAlignment = VerticalAlignment.Center;
            denom.Margin = new Thickness(0, 0, 8, 0);

            // +/- step the count by one — large touch targets for counting without a keyboard.
            var minus = Ux.Button("−", _ids.Minus(key), () => StepBy(value, -1), ButtonKind.Normal, !busy);
            var plus = Ux.Button("+", _ids.Plus(key), () => StepBy(value, 1), ButtonKind.Normal, !busy);
            AutomationProperties.SetName(minus, t.Minus + ": " + label);
            AutomationProperties.SetName(plus, t.Plus + ": " + label);
            foreach (var step in new Button[] { minus, plus })
            {
                step.MinWidth = 44;
                step.Margin = new Thickness(4, 0, 4, 0);
            }

            var rowTotal = Text("", "Garvora.Text.Body", null, numeric: true);
            rowTotal.VerticalAlignment = VerticalAlignment.Center;
            // Kept per build so Refresh updates the row total and the minus button in place.
            _rows.Add((value, rowTotal, minus));
            var line = Split(Row(denom, minus, Detach(input), plus), rowTotal);
            line.Margin = new Thickness(0, 2, 0, 2);
            return Group(_ids.Row(key), line, label);
        }

        /// <summary>
        /// The rest text is stored unparsed in the draft through a with-expression.
        /// CashCounting.Errors and FromDraft read it from there.
        /// </summary>
        private TextBox RestInput()
        {
            var rest = Input(_ids.Rest, "", Draft.Rest, decimalInput: true, maxLength: 12);
            rest.TextChanged += (_, _) =>
            {
                if (_writing) return;
                Draft = Draft with { Rest = rest.Text };
                Refresh();
                _changed();
            };
            return rest;
        }

        /// <summary>
        /// The draft changes first. The input is then rewritten under _writing, so its handler does
        /// not run SetCount again on the text just produced.
        /// </summary>
        private void StepBy(double value, int delta)
        {
            Draft = CashCounting.Step(Draft, value, delta);
            if (_inputs.TryGetValue(CashCounting.Key(value), out var input))
            {
                _writing = true;
                input.Text = Draft.CountOf(value);
                _writing = false;
            }

            Refresh();
            _changed();
        }

        private void Refresh()
        {
            // Row totals show only when positive. Errors decides whether the invalid line is
            // visible.
            var errors = CashCounting.Errors(Draft);
            foreach (var (value, rowTotal, minus) in _rows)
            {
                var count = Draft.CountOf(value);
                var sum = CashCounting.RowSum(value, count);
                rowTotal.Text = sum > 0 ? Ux.Price(sum, _currency) : "";
                // − is enabled only once the row holds a count; + never dims.
                minus.IsEnabled = sum > 0 || (count.Length > 0 && count != "0");
            }

            if (_invalid != null) _invalid.Visibility = errors.Any ? Visibility.Visible : Visibility.Collapsed;
            // The total comes from FromDraft without a currency and is formatted with the grid's
            // currency only for display.
            if (_total != null) _total.Text = Ux.Price(CashCounting.FromDraft(Draft, null).Total, _currency);
            // The clear button is visible only while the draft holds any input.
            if (_clear != null) _clear.Visibility = Draft.HasInput ? Visibility.Visible : Visibility.Collapsed;
        }
    }

    /// <summary>Automation ids of one counting grid, so the open and close grids never share ids.</summary>
    private sealed record GridIds(string Panel, Func<string, string> Row, Func<string, string> Input,
        Func<string, string> Minus, Func<string, string> Plus, string Rest, string Total, string Clear,
        string ModeGrid, string ModeManual);

    /// <summary>
    /// Fixed id sets; the row, input, minus and plus ids append the denomination key to a prefix.
    /// </summary>
    private static readonly GridIds CloseIds = new(Id("pos-close-count"),
        k => Id("pos-close-count-row-" + k), k => Id("pos-close-count-input-" + k),
        k => Id("pos-close-count-minus-" + k), k => Id("pos-close-count-plus-" + k),
        Id("pos-close-count-rest"), Id("pos-close-count-total"), Id("pos-close-count-clear"),
        Id("pos-close-count-mode-grid"), Id("pos-close-count-mode-manual"));

    // Distinct ids: the open-shift float count is independent of the close count.
    private static readonly GridIds OpenIds = new(Id("pos-open-count"),
        k => Id("pos-open-count-row-" + k), k => Id("pos-open-count-input-" + k),
        k => Id("pos-open-count-minus-" + k), k => Id("pos-open-count-plus-" + k),
        Id("pos-open-count-rest"), Id("pos-open-count-total"), Id("pos-open-count-clear"),
        Id("pos-open-count-mode-grid"), Id("pos-open-count-mode-manual"));
}
