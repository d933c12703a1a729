/*
 * Shows a WPF sheet for one school family account, where the cashier can pay an invoice or an
 * advance, or refund an earlier payment. Attach listens to the model's state snapshots and moves
 * each one onto the UI thread. It opens the view on the first non-null snapshot and closes it on
 * null. Render stores each snapshot and resets the per-account choices only when the account id
 * changes. Rerender then rebuilds the body and footer from that snapshot plus the view's own
 * fields (tab, target, tender, refund entry and method, tried flag). The submit methods check the
 * amounts in minor units and hand drafts to the model's async calls, whose results come back as
 * new snapshots.
 */
using System.Linq;
using System.Windows.Controls;
using DravaTra.App.Session;
using DravaTra.App.Ui;
using DravaTra.Service.School;
using Garvora.UI.Input;
using Ux = DravaTra.App.Ui.Ux;
using Key = System.Windows.Input.Key;
using KeyEventArgs = System.Windows.Input.KeyEventArgs;
using Thickness = System.Windows.Thickness;
using TextChangedEventArgs = System.Windows.Controls.TextChangedEventArgs;
using FrameworkElement = System.Windows.FrameworkElement;
using UIElement = System.Windows.UIElement;

namespace DravaTra.App.Screens;

// School balance and family payment sheet: the model owns the payment flow
// (pay + refund); this view only renders and posts. A payment that was
// charged but not saved can be retried from here.
internal sealed class SchoolPayView : UserControl, IPosSheet
{
    /// <summary>
    /// Target id that means no invoice is chosen; Invoice then finds nothing, so the pay draft
    /// carries a null invoice ref.
    /// </summary>
    private const string Advance = "__advance";
    private readonly PosSchoolPayModel _model;
    /// <summary>
    /// These boxes are built once and reused on every rebuild, so typed text survives; Rerender
    /// must detach them before placing them again, because a WPF element can have only one parent.
    /// </summary>
    private readonly TextBox _search, _amount, _splitCash, _refundAmount, _reason;
    private readonly StackPanel _body = new();
    /// <summary>
    /// Holds the action buttons, which are replaced on every render; it is not focusable itself, so
    /// the focus order passes straight to its buttons.
    /// </summary>
    private readonly ContentControl _footer = new() { IsTabStop = false, Focusable = false };

    /// <summary>
    /// Last snapshot received, null until the first Render; every handler reads it instead of
    /// asking the model.
    /// </summary>
    private SchoolPayUi? _ui;
    /// <summary>
    /// Account whose choices are currently loaded; Render compares it with the incoming account so
    /// that selections reset only on a new account.
    /// </summary>
    private string? _accountId;
    private string _tab = "pay";
    private string _target = Advance;
    private string _tender = "cash";
    private string _refundEntry = "";
    private string _refundMethod = "cash";
    /// <summary>
    /// Set by a submit attempt so that validation messages appear only after the cashier tried;
    /// cleared on an account change and on a tab switch.
    /// </summary>
    private bool _tried;

    public static void Attach(PosShell shell, PosSchoolPayModel model)
    {
        SchoolPayView? view = null;
        // Every state change is queued through BeginInvoke, so the view is built and changed only
        // on the UI thread, in dispatch order.
        model.State.Changed += ui => shell.Dispatcher.BeginInvoke(() =>
        {
            if (ui is null)
            {
                // The captured view is cleared before Close, so a later null state finds no view
                // and does not close it a second time.
                if (view is not null) { var gone = view; view = null; shell.Close(gone); }
                return;
            }
            // The first non-null state creates the single view and opens it on the right at width
            // 560; later states reuse the same instance.
            if (view is null) { view = new SchoolPayView(model); shell.Open(view, "school-pay", SheetPlacement.Right, 560); }
            view.Render(ui);
        });
    }

    private SchoolPayView(PosSchoolPayModel model)
    {
        _model = model;
        var t = model.T;
        _search = Ux.Input(Ux.Id("pos-school-pay-search"), t.SearchLabelAny, "", false, false, 64);
        // Enter in the search box starts the search directly and marks the key handled; the task
        // is not awaited, and its result arrives as new state.
        _search.KeyDown += (_, e) => { if (e.Key != Key.Enter) return; e.Handled = true; _ = _model.SearchAsync(_search.Text); };
        // Rerenders so the search button's enabled state follows the text, which must be non-blank
        // after trimming.
        _search.TextChanged += (_, _) => Rerender();
        _amount = Ux.Input(Ux.Id("pos-school-pay-amount"), t.AmountLabel, "");
        _splitCash = Ux.Input(Ux.Id("pos-school-pay-split-cash"), t.SplitCashLabel, "");
        _refundAmount = Ux.Input(Ux.Id("pos-school-pay-refund-amount"), t.AmountLabel, "");
        _reason = Ux.Input(Ux.Id("pos-school-pay-refund-reason"), t.RefundReasonLabel, "", false, false, 200);
        // Each keystroke rebuilds the view so that the overpay note, the split remainder and the
        // confirm label follow the typed value.
        foreach (var field in new[] { _amount, _splitCash, _refundAmount })
            field.TextChanged += (_, _) => Rerender();
        Content = PosSheet.Frame(t.Title, Ux.Group("pos-school-pay", _body), _model.Dismiss,
            "pos-school-pay-sheet", _footer, "pos-school-pay-close");
        Loaded += (_, _) => _search.Focus();
    }

    /// <summary>
    /// Blocks closing while the model or the card step is busy; with no snapshot yet, `_ui?.Busy !=
    /// true` is true, so only the card flag can block it.
    /// </summary>
    public bool CanDismiss => _ui?.Busy != true && !_model.CardBusy;
    public void OnClosed() => _model.Dismiss();
    /// <summary>
    /// Chooses Enter's action from the state: finish screen closes, no account searches, refund tab
    /// with a payments list refunds, otherwise pay; it returns false only when there is no
    /// snapshot.
    /// </summary>
    public bool OnEnter()
    {
        var s = _ui;
        if (s is null) return false;
        if (s.Done is not null) _model.FinishDone();
        else if (s.Account is null) _ = _model.SearchAsync(_search.Text);
        else if (_tab == "refund" && s.Account.Payments is not null) SubmitRefund();
        else SubmitPay();
        return true;
    }
    public bool OnBack()
    {
        var s = _ui;
        // Back goes to the family choice only when an account is open, nothing is busy and the
        // search returned more than one family; otherwise false leaves Back to the caller.
        if (s is null || s.Account is null || s.Busy || s.Families is not { Count: > 1 }) return false;
        _model.OtherFamily();
        return true;
    }

    private void Render(SchoolPayUi ui)
    {
        _ui = ui;
        var acc = ui.Account;
        if (acc is not null && acc.Id != _accountId)
        {
            _accountId = acc.Id;
            _tried = false;
            _tab = "pay";
            // The matched invoice is kept only if it is in the list, else the first invoice, else
            // advance; for example matched "I7" with invoices [I3, I5] picks I3.
            var target = acc.MatchedInvoiceId is { } m && acc.Invoices.Any(i => i.Id == m)
                ? m : acc.Invoices.FirstOrDefault()?.Id ?? Advance;
            PickTarget(target, acc);
            // Preselects the first payment for refund and fills its refundable amount; with no
            // payments both the entry and the amount are empty.
            var pay = acc.Payments?.FirstOrDefault();
            _refundEntry = pay?.EntryId ?? "";
            _refundAmount.Text = pay is null ? "" : PosSchoolPay.MajorText(pay.RefundableMinor);
        }
        else if (ui.Account is null) _accountId = null;
        Rerender();
    }

    /// <summary>
    /// Prefills the amount with the chosen invoice's remaining balance, or empty for advance, and
    /// clears split cash so an old split does not carry over to a new amount.
    /// </summary>
    private void PickTarget(string id, SchoolPosAccount? acc = null)
    {
        _target = id;
        var inv = (acc ?? _ui?.Account)?.Invoices.FirstOrDefault(i => i.Id == id);
        _amount.Text = inv is null ? "" : PosSchoolPay.MajorText(inv.RemainingMinor);
        _splitCash.Text = "";
    }
    private void PickPayment(SchoolPosPayment p)
    {
        _refundEntry = p.EntryId;
        _refundAmount.Text = PosSchoolPay.MajorText(p.RefundableMinor);
    }

    private SchoolPosInvoice? Invoice => _ui?.Account?.Invoices.FirstOrDefault(i => i.Id == _target);
    /// <summary>
    /// Split carries its cash part in minor units, and empty or unparsable cash becomes 0; cash and
    /// card carry 0.
    /// </summary>
    private SchoolPosTender Tender => _tender == "split"
        ? new SchoolPosTender("split", PosSchoolPay.ToMinor(_splitCash.Text) ?? 0)
        : new SchoolPosTender(_tender, 0);
    private SchoolPosPayment? Payment =>
        _ui?.Account?.Payments?.FirstOrDefault(p => p.EntryId == _refundEntry);

    private void SubmitPay()
    {
        _tried = true;
        var ui = _ui;
        // `Busy != false` rejects both a missing snapshot and a busy one; a rejected submit only
        // rerenders, so the messages enabled by _tried appear.
        if (ui?.Busy != false || ui.Account is not { } acc) { Rerender(); return; }
        var amount = PosSchoolPay.ToMinor(_amount.Text);
        // The amount must be positive, and Split must accept the tender for that amount; an
        // unparsable amount gives null and is rejected here.
        if (amount is null or <= 0 || PosSchoolPay.Split(Tender, amount.Value) is null)
        { Rerender(); return; }
        _ = _model.PayAsync(new SchoolPosDraft(acc.Id, acc.Label, Invoice?.Ref,
            amount.Value, Tender));
    }

    private void SubmitRefund()
    {
        _tried = true;
        var ui = _ui;
        // Refund also needs a selected payment that is still in the current account's list.
        if (ui?.Busy != false || ui.Account is not { } acc || Payment is not { } p) { Rerender(); return; }
        var amount = PosSchoolPay.ToMinor(_refundAmount.Text);
        // The amount must be in (0, refundable]: for example, 6000 minor units against a
        // refundable 5000 is rejected, while 5000 passes.
        if (amount is null or <= 0 || amount > p.RefundableMinor) { Rerender(); return; }
        _ = _model.RefundAsync(new SchoolPosRefundDraft(acc.Id, acc.Label, p.Target,
            amount.Value, _refundMethod), _reason.Text);
    }

    /// <summary>
    /// Removes an element from whichever of the three parent kinds it sits in; any other parent is
    /// left as it is.
    /// </summary>
    private static void Detach(FrameworkElement el)
    {
        if (el.Parent is Panel p) p.Children.Remove(el);
        else if (el.Parent is Decorator d) d.Child = null;
        else if (el.Parent is ContentControl c) c.Content = null;
    }
    private static UIElement Spaced(UIElement el, double top = 8)
    {
        // Replaces the whole margin, so any side margins the element had are lost.
        if (el is FrameworkElement fe) fe.Margin = new Thickness(0, top, 0, 0);
        return el;
    }

    private void Rerender()
    {
        // Without a snapshot there is nothing to draw; otherwise the body is cleared and built
        // again in order: finish screen, search row, family choice, then account sections.
        if (_ui is not { } ui) return;
        var t = _model.T;
        string M(long minor) => PosSchoolPayModel.Money(minor, ui.Currency);
        foreach (var el in new FrameworkElement[] { _search, _amount, _splitCash, _refundAmount, _reason })
            Detach(el);
        _body.Children.Clear();

        // Finish screen: never a silent auto-close.
        if (ui.Done is { } done)
        {
            var body = Ux.Column(6,
                Ux.Text(done.Kind == "payment" ? t.DonePaid : t.DoneRefunded, "Garvora.Text.Body", bold: true),
                Ux.Title(M(done.AmountMinor)),
                Ux.Caption(PosSchoolPayTexts.Fill(t.Family, "label", done.AccountLabel) + " · "
                    + (done.InvoiceNumber is { } n ? PosSchoolPayTexts.Fill(t.DoneInvoice, "number", n) : t.DoneAdvance)));
            // Each outcome flag adds its own caption or warning, so several can show at once.
            if (done.Queued) body.Children.Add(Ux.Caption(t.DoneQueued));
            if (done.FiscalFailed) body.Children.Add(Ux.Banner(t.DoneNoFiscal, BannerTone.Warning, Ux.Id("pos-school-pay-done-no-fiscal")));
            if (done.FiscalUnsupported) body.Children.Add(Ux.Banner(t.DoneFiscalUnsupported, BannerTone.Warning, Ux.Id("pos-school-pay-done-fiscal-unsupported")));
            if (done.RegistryMissing) body.Children.Add(Ux.Banner(t.DoneNoRegistry, BannerTone.Warning, Ux.Id("pos-school-pay-done-no-registry")));
            if (done.MovementFailed) body.Children.Add(Ux.Banner(t.DoneMovementFailed, BannerTone.Warning, Ux.Id("pos-school-pay-done-movement")));
            _body.Children.Add(Ux.Group("pos-school-pay-done", body));
            _footer.Content = PosSheet.Actions(Ux.Button(t.Done, Ux.Id("pos-school-pay-done-button"),
                _model.FinishDone, ButtonKind.Primary, true));
            return;
        }

        // NumberOnly switches the tooltip, the accessible name and the label together, so screen
        // readers get the same prompt as sighted users.
        _search.ToolTip = ui.NumberOnly ? t.SearchLabel : t.SearchLabelAny;
        System.Windows.Automation.AutomationProperties.SetName(_search, ui.NumberOnly ? t.SearchLabel : t.SearchLabelAny);
        var find = Ux.Button(t.SearchButton, Ux.Id("pos-school-pay-search-button"),
            () => _ = _model.SearchAsync(_search.Text),
            ButtonKind.Normal, !ui.Searching && _search.Text.Trim().Length > 0);
        _body.Children.Add(Ux.Labeled(ui.NumberOnly ? t.SearchLabel : t.SearchLabelAny, Ux.Split(Wide(_search), find)));
        if (ui.Searching) _body.Children.Add(Ux.Caption("…"));
        if (ui.LookupError is { } lookupError)
            _body.Children.Add(Ux.Banner(lookupError, BannerTone.Error, Ux.Id("pos-school-pay-lookup-error")));
        else if (ui.NumberOnly) _body.Children.Add(Ux.Caption(t.SearchNumberOnly));

        // Disambiguation: every family returned by search, never a silent first.
        if (ui.Account is null && ui.Families is { Count: > 1 } families)
        {
            var list = Ux.Column(6);
            foreach (var f in families)
            {
                var title = PosSchoolPayTexts.Fill(t.Family, "label", f.Label);
                var body = Ux.Column(2, Ux.Split(Ux.Text(title, "Garvora.Text.Body", bold: true),
                    f.DebtMinor > 0 ? Ux.Caption(PosSchoolPayTexts.Fill(t.BalanceDebt, "amount", M(f.DebtMinor))) : new TextBlock()));
                if (f.Students.Count > 0)
                    body.Children.Add(Ux.Caption(string.Join(", ", f.Students.Select(s => s.Name))));
                var id = f.AccountId;
                var card = Ux.CardButton(body, Ux.Id("pos-school-pay-family-" + id), title,
                    () => _ = _model.OpenFamilyAsync(id));
                // Family cards are disabled while a search runs, so a second open cannot start.
                card.IsEnabled = !ui.Searching;
                AddItem(list, card);
            }
            _body.Children.Add(Spaced(Ux.Labeled(t.FamiliesLabel, Ux.Group("pos-school-pay-families", list)), 8));
            // When the server reports more families than were returned, both numbers are filled
            // in, for example 12 total and 5 shown.
            if (ui.FamiliesTotal > families.Count)
                _body.Children.Add(Ux.Caption(PosSchoolPayTexts.Fill(
                    PosSchoolPayTexts.Fill(t.FamiliesMore, "count", ui.FamiliesTotal.ToString()),
                    "shown", families.Count.ToString())));
        }

        if (ui.Account is not { } acc)
        {
            // With no open account the footer has only Cancel; the body keeps the search row and
            // any family list.
            _footer.Content = PosSheet.Actions(Ux.Button(t.Cancel, Ux.Id("pos-school-pay-cancel"), _model.Dismiss, ButtonKind.Quiet));
            return;
        }

        var head = Ux.Row(Ux.Text(PosSchoolPayTexts.Fill(t.Family, "label", acc.Label), "Garvora.Text.Body", bold: true));
        // Positive balance shows as credit and negative as debt, shown as its absolute value (for
        // example -2500 shows a debt of 2500); zero shows neither, and debt over the limit is
        // tinted danger.
        if (acc.BalanceMinor > 0) head.Children.Add(Spaced(Ux.Caption("  " + PosSchoolPayTexts.Fill(t.BalanceCredit, "amount", M(acc.BalanceMinor))), 0));
        if (acc.BalanceMinor < 0) { var b = Ux.Caption("  " + PosSchoolPayTexts.Fill(t.BalanceDebt, "amount", M(-acc.BalanceMinor))); if (acc.DebtOverLimit) b.SetResourceReference(TextBlock.ForegroundProperty, "Pos.DangerText"); head.Children.Add(b); }
        UIElement line = head;
        if (ui.Families is { Count: > 1 })
            line = Ux.Split(head, Ux.Button(t.OtherFamily, Ux.Id("pos-school-pay-other-family"),
                _model.OtherFamily, ButtonKind.Quiet, !ui.Busy));
        _body.Children.Add(Spaced(Ux.Group("pos-school-pay-family", line), 12));
        // Both match banners insert the searched text as the invoice number.
        if (acc.MatchedStatus == "paid") _body.Children.Add(Spaced(Ux.Banner(
            PosSchoolPayTexts.Fill(t.MatchedPaid, "number", ui.Searched!), BannerTone.Info), 8));
        if (acc.MatchedStatus == "void") _body.Children.Add(Spaced(Ux.Banner(
            PosSchoolPayTexts.Fill(t.MatchedVoid, "number", ui.Searched!), BannerTone.Warning), 8));

        // The refund tab appears whenever the account carries a payments list, even an empty one;
        // switching tabs clears _tried so old errors vanish.
        var refund = acc.Payments is not null;
        if (refund)
            _body.Children.Add(Spaced(Ux.Segmented(Ux.Id("pos-school-pay-tab"), t.Title, (t.TabPay, _tab == "pay", () =>
            {
                _tab = "pay"; _tried = false; Rerender();
            }), (t.TabRefund, _tab == "refund", () =>
            {
                _tab = "refund"; _tried = false; Rerender();
            })), 8));

        if (ui.Error is { } error)
        {
            _body.Children.Add(Spaced(Ux.Banner(
                ui.ChargedRetry ? t.ChargedTitle + ". " + t.ChargedMessage + " — " + error : error,
                BannerTone.Error, Ux.Id("pos-school-pay-error")), 8));
            if (ui.ChargedRetry) _body.Children.Add(Spaced(Ux.Button(t.Retry, Ux.Id("pos-school-pay-retry"),
                () => _ = _model.RetryChargedAsync(), ButtonKind.Primary, !ui.Busy), 4));
        }
        // Without a payments list the pay form shows even if _tab still says refund.
        if (!refund || _tab != "refund")
            RenderPay(ui, acc, t, M);
        else RenderRefund(ui, acc, t, M);
    }

    private void RenderPay(SchoolPayUi ui, SchoolPosAccount acc, PosSchoolPayTexts t, System.Func<long, string> M)
    {
        var invoices = Ux.Column(6);
        foreach (var inv in acc.Invoices)
        {
            var number = PosSchoolPayTexts.Fill(t.InvoiceRow, "number", inv.Number)
                + (inv.Period is { Length: > 0 } per ? " · " + per : "");
            UIElement caption = inv.Overdue
                ? Ux.Split(Ux.Text(number, "Garvora.Text.Body"), Toned(Ux.Caption(t.Overdue)))
                : Ux.Text(number, "Garvora.Text.Body");
            var inner = Ux.Column(2, caption,
                Ux.Caption(PosSchoolPayTexts.Fill(t.InvoiceRemaining, "amount", M(inv.RemainingMinor))));
            // Clicking a chip sets the target, which refills the amount, and then rebuilds so the
            // selection highlight moves.
            AddItem(invoices, Ux.Chip(inner, number, _target == inv.Id,
                Ux.Id("pos-school-pay-invoice-" + inv.Id), () => { PickTarget(inv.Id); Rerender(); }));
        }
        AddItem(invoices, Ux.Chip(Ux.Column(2,
                Ux.Text(t.AdvanceOption, "Garvora.Text.Body"),
                Ux.Caption(t.AdvanceOptionHint)),
            t.AdvanceOption, _target == Advance, Ux.Id("pos-school-pay-advance"),
            () => { PickTarget(Advance); Rerender(); }));
        _body.Children.Add(Spaced(Ux.Labeled(t.InvoicesLabel, invoices), 8));

        var amount = PosSchoolPay.ToMinor(_amount.Text);
        bool amountValid = amount is > 0;
        var due = Invoice;
        // Overpay is measured only for a selected invoice that is not a topup: remaining 4000 with
        // 5000 entered gives 1000 over; advance and topup give 0.
        long over = due is not null && amountValid && due.Kind != "topup"
            ? amount!.Value - due.RemainingMinor : 0;
        _amount.IsEnabled = !ui.Busy;
        _body.Children.Add(Ux.Labeled(t.AmountLabel, _amount));
        // The invalid-amount message wins over the overpay note, and it shows only after a submit
        // attempt.
        if (_tried && !amountValid) _body.Children.Add(Toned(Ux.Caption(t.AmountInvalid)));
        else if (over > 0) _body.Children.Add(Ux.Caption(
            PosSchoolPayTexts.Fill(t.OverpayNote, "amount", M(over))));

        _body.Children.Add(Spaced(Ux.Labeled(t.TenderLabel, Ux.Segmented(Ux.Id("pos-school-pay-tender"), t.TenderLabel,
            ("💵 " + t.PayCash, _tender == "cash", () => { _tender = "cash"; Rerender(); }),
            ("💳 " + t.PayCard, _tender == "card", () => { _tender = "card"; Rerender(); }),
            (t.PaySplit, _tender == "split", () => { _tender = "split"; Rerender(); }))), 8));
        // Split is computed only for a valid amount; null means the split is rejected, and that is
        // reported only after a submit attempt.
        var split = amountValid ? PosSchoolPay.Split(Tender, amount!.Value) : null;
        if (_tried && amountValid && split is null) _body.Children.Add(Toned(Ux.Caption(t.SplitInvalid)));
        if (_tender == "split")
        {
            _splitCash.IsEnabled = !ui.Busy;
            _body.Children.Add(Ux.Labeled(t.SplitCashLabel, _splitCash));
            if (split is not null)
                _body.Children.Add(Ux.Caption(PosSchoolPayTexts.Fill(t.SplitCardRest, "amount", M(split.CardMinor))));
        }
        _body.Children.Add(Spaced(Ux.Banner(t.LiabilityHint, BannerTone.Warning), 8));
        if (ui.Busy) _body.Children.Add(Spaced(Ux.Caption(t.Saving), 8));
        // The confirm label shows the amount, or a dash when it is invalid; the button stays
        // enabled, so SubmitPay does the final check.
        var confirm = ui.Busy ? t.Saving
            : PosSchoolPayTexts.Fill(t.ConfirmPay, "amount", amountValid ? M(amount!.Value) : "—");
        _footer.Content = PosSheet.Actions(
            Ux.Button(t.Cancel, Ux.Id("pos-school-pay-cancel"), _model.Dismiss, ButtonKind.Quiet, !ui.Busy),
            Ux.Button(confirm, Ux.Id("pos-school-pay-confirm"), SubmitPay, ButtonKind.Critical, !ui.Busy));
    }

    private void RenderRefund(SchoolPayUi ui, SchoolPosAccount acc, PosSchoolPayTexts t, System.Func<long, string> M)
    {
        var payments = acc.Payments;
        // A null or empty payments list shows the empty message with only Cancel in the footer.
        if (payments is null || payments.Count == 0)
        {
            _body.Children.Add(Spaced(Ux.Group("pos-school-pay-refund-empty", Ux.Caption(t.RefundEmpty)), 12));
            _footer.Content = PosSheet.Actions(Ux.Button(t.Cancel, Ux.Id("pos-school-pay-cancel"), _model.Dismiss, ButtonKind.Quiet, !ui.Busy));
            return;
        }
        var list = Ux.Column(6);
        foreach (var p in payments)
        {
            var inv = p.InvoiceId is { } iid ? acc.Invoices.FirstOrDefault(i => i.Id == iid) : null;
            // Shows the first 10 characters of the payment's timestamp, or all of it when shorter,
            // then the amount and any linked invoice number.
            var title = (p.At.Length > 10 ? p.At[..10] : p.At) + " · " + M(p.AmountMinor)
                + (inv is null ? "" : " · " + PosSchoolPayTexts.Fill(t.InvoiceRow, "number", inv.Number));
            var body = Ux.Column(2, Ux.Text(title, "Garvora.Text.Body"),
                Ux.Caption(PosSchoolPayTexts.Fill(t.RefundLeft, "amount", M(p.RefundableMinor))));
            AddItem(list, Ux.Chip(body, title, _refundEntry == p.EntryId,
                Ux.Id("pos-school-pay-refund-payment-" + p.EntryId), () => { PickPayment(p); Rerender(); }));
        }
        _body.Children.Add(Spaced(Ux.Labeled(t.RefundPaymentsLabel, list), 8));
        var p0 = Payment;
        var amount = PosSchoolPay.ToMinor(_refundAmount.Text);
        // Mirrors SubmitRefund's check: a selected payment and an amount in (0, refundable].
        bool ok = p0 is not null && amount is > 0 && amount <= p0.RefundableMinor;
        _refundAmount.IsEnabled = _reason.IsEnabled = !ui.Busy;
        _body.Children.Add(Ux.Labeled(t.AmountLabel, _refundAmount));
        // After a submit attempt, this one message covers every failed amount, including zero and
        // negative ones.
        if (_tried && p0 is not null && !ok)
            _body.Children.Add(Toned(Ux.Caption(PosSchoolPayTexts.Fill(t.RefundExceeds, "amount", M(p0.RefundableMinor)))));
        _body.Children.Add(Spaced(Ux.Labeled(t.RefundMethodLabel, Ux.Segmented(Ux.Id("pos-school-pay-refund-method"),
            t.RefundMethodLabel,
            ("💵 " + t.RefundCash, _refundMethod == "cash", () => { _refundMethod = "cash"; Rerender(); }),
            ("💳 " + t.RefundCard, _refundMethod == "card", () => { _refundMethod = "card"; Rerender(); }))), 8));
        if (_refundMethod == "card")
            _body.Children.Add(Ux.Caption(t.RefundCardHint));
        _body.Children.Add(Ux.Labeled(t.RefundReasonLabel, _reason));
        if (ui.Busy) _body.Children.Add(Spaced(Ux.Caption(t.Saving), 8));
        var confirm = ui.Busy ? t.Saving
            : PosSchoolPayTexts.Fill(t.ConfirmRefund, "amount", ok ? M(amount!.Value) : "—");
        _footer.Content = PosSheet.Actions(
            Ux.Button(t.Cancel, Ux.Id("pos-school-pay-cancel"), _model.Dismiss, ButtonKind.Quiet, !ui.Busy),
            Ux.Button(confirm, Ux.Id("pos-school-pay-refund-confirm"), SubmitRefund, ButtonKind.Danger,
                !ui.Busy && p0 is not null));
    }

    private static void AddItem(Panel list, FrameworkElement item)
    {
        // Every item but the first gets a 6-unit top gap, and items stretch to the list width.
        if (list.Children.Count > 0) item.Margin = new Thickness(0, 6, 0, 0);
        item.HorizontalAlignment = System.Windows.HorizontalAlignment.Stretch;
        if (item is Control c) c.HorizontalContentAlignment = System.Windows.HorizontalAlignment.Stretch;
        list.Children.Add(item);
    }
    /// <summary>
    /// Tints the text with the theme's danger colour through a resource reference, so it follows
    /// theme changes.
    /// </summary>
    private static TextBlock Toned(TextBlock t) { t.SetResourceReference(TextBlock.ForegroundProperty, "Pos.DangerText"); return t; }
    private static FrameworkElement Wide(FrameworkElement el) { el.HorizontalAlignment = System.Windows.HorizontalAlignment.Stretch; return el; }
}
