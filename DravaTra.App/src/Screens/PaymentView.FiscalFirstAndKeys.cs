using System;
using System.Buffers;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using DravaTra.App.Design.Windows.Money;
using DravaTra.Icons;
using DravaTra.Money;
using DravaTra.Money.GiftReceipt;
using DravaTra.Money.FiscalFirst;
using DravaTra.Taking;
using DravaTra.Host;
using Garvora.UI.Input;

using DravaTra.App.Session;
using DravaTra.App.Ui;
using DravaTra.Design.Look;

namespace DravaTra.App.Screens;

public sealed partial class PaymentView : UserControl, IPosSheet
{
    /// <summary>Open the gift-receipt card for the just-paid receipt, or flash when none is allowed.</summary>
    async System.Threading.Tasks.Task OpenPaidGiftReceiptAsync(OrderTakingView taking)
    {
        // Without both an order and its location there is nothing to look up.
        if (_orderId is not { } orderId || _orderLocationId is not { } loc) return;
        Receipt? paid = await FindPaidReceiptAsync(orderId, loc, Session.Life);
        // The not-found flash also covers a receipt that cannot be found at all.
        if (paid is null || !PosGiftReceipt.Allowed(paid))
        {
            Session.ShowFlash(PosGiftReceiptTexts.ForLocale(Session.Locale).PickNotFound);
            return;
        }

        taking.OpenGiftReceiptFor(paid.Id);
    }

    /// <summary>Refind the just-paid receipt, then open the send dialog.</summary>
    void OpenReceiptSend(bool qr)
    {
        if (_orderId is not { } orderId || _orderLocationId is not { } loc) return;
        ReceiptSendDialog.ShowAsync(this, Session, loc,
            ct => FindPaidReceiptAsync(orderId, loc, ct), qr);
    }

    // The raw host reason behind the generic FiscalFailed prefix.
    string FiscalRaw(string flash)
    {
        string prefix = Session.Controller.Texts.FiscalFailed + ": ";
        // Compared ordinally. With a FiscalFailed text of "X", the flash "X: timeout" gives
        // "timeout". A flash without the prefix is returned unchanged.
        return flash.StartsWith(prefix, StringComparison.Ordinal) ? flash[prefix.Length..] : flash;
    }

    // One terminal-result line: a glyph + copy, optionally tone-colored, grouped under an optional AutomationId.
    static FrameworkElement ResultLine(string icon, string text, BannerTone? tone = null, string? id = null)
    {
        var box = Ux.Text(icon + "  " + text, "Garvora.Text.Body", null, bold: true);
        if (tone is { } tn) MoneyUx.Toned(box, tn);
        box.Margin = new Thickness(0, 4, 0, 0);
        return Ux.Group(id, box, text);
    }

    // The money surface's design for the order's location; None when there is no location.
    PosWindowDesign WindowDesign(string? locationId) => locationId is null
        ? PosWindowDesign.None
        : PosWindowDesign.Of(Session.Controller.ViewFor(locationId));

    // Screen facts for the design look.
    PosLookInput LookInput() => new(_shell.Window.AppTheme.Touch, Session.ScreenDipPerMm,
        Session.ScreenSize.Class, _shell.Window.AppTheme.Large);

    // Lay out the method chips: each chip gets its design face, then the row follows the design's
    // arrangement. When the design keeps the default order, the plain wrap rows are built unchanged.
    void AddMethodChips(StackPanel col, string? locationId,
        IReadOnlyList<(string Tag, FrameworkElement View, string Tip, PosIconName? Icon)> first,
        IReadOnlyList<(string Tag, FrameworkElement View, string Tip, PosIconName? Icon)> second,
        bool withSecond)
    {
        var design = WindowDesign(locationId);
        var all = first.Concat(second).ToList();
        var input = LookInput();
        foreach (var (tag, view, tip, icon) in all)
        {
            string? name = PosMoneyWindowIds.MethodElement(tag);
            if (name != null && view is ContentControl cc)
                PosMoneyFace.Apply(cc, design.Face(name, "payMethods", PosMoneyFace.Name(tip), input), tip, icon);
        }

        // An entry is null for a tag that has no design element.
        IReadOnlyList<string?> always = all.Select(x => PosMoneyWindowIds.MethodElement(x.Tag)).ToList();
        IReadOnlyList<string?> placed = design.Arrange("payMethods", always);
        // Default order: one wrap row per group, as without a design.
        if (placed.SequenceEqual(always, StringComparer.Ordinal))
        {
            col.Children.Add(Ux.Wrap(first.Select(x => x.View).ToArray()));
            if (withSecond) col.Children.Add(Ux.Wrap(second.Select(x => x.View).ToArray()));
            return;
        }

        var byId = all.Select(x => (Element: PosMoneyWindowIds.MethodElement(x.Tag), x.View))
            .Where(p => p.Element != null)
            .ToDictionary(p => p.Element!, p => p.View, StringComparer.Ordinal);
        // When the design changes the order, all chips go into one wrap row in the design's order,
        // and ids the design leaves out are not shown.
        col.Children.Add(Ux.Wrap(placed.Where(id => id != null).Select(id => byId[id!]).ToArray()));
    }

    // Registers a finish-screen button so ArrangeDone can apply its design face and placement.
    T DoneButton<T>(string id, T button, string full, PosIconName? icon = null) where T : FrameworkElement
    {
        // Registering an id again replaces the earlier button for it.
        _doneButtons[id] = (button, full, icon);
        return button;
    }

    void ArrangeDone(StackPanel lines, string? locationId)
    {
        if (_doneButtons.Count == 0) return;
        var design = WindowDesign(locationId);
        var input = LookInput();
        foreach (var (id, (view, full, icon)) in _doneButtons)
            if (view is ContentControl cc)
                PosMoneyFace.Apply(cc, design.Face(id, "payDone", PosMoneyFace.Name(full), input), full, icon);

        // The ids keep the TodayDone order, limited to the buttons that were registered.
        List<string> always = PosMoneyWindowIds.TodayDone.Where(_doneButtons.ContainsKey).ToList();
        IReadOnlyList<string?> placed = design.Arrange("payDone", always);
        // In the default order the buttons stay where they were built.
        if (placed.SequenceEqual(always, StringComparer.Ordinal)) return;

        // A WPF element can have only one logical parent. Every registered button leaves its
        // original panel before it is re-added below. A panel this leaves empty is collapsed so it
        // leaves no blank gap.
        foreach (string id in always)
        {
            FrameworkElement view = _doneButtons[id].View;
            var parent = view.Parent as Panel;
            Detach(view);
            if (parent?.Children is { Count: 0 }) parent.Visibility = Visibility.Collapsed;
        }

        var arranged = new StackPanel { Margin = new Thickness(0, 12, 0, 0) };
        for (int i = 0; i < placed.Count; i++)
        {
            FrameworkElement view = _doneButtons[placed[i]!].View;
            // The first button has no top margin and each following one has 8.
            view.Margin = new Thickness(0, i == 0 ? 0 : 8, 0, 0);
            view.HorizontalAlignment = HorizontalAlignment.Stretch;
            arranged.Children.Add(view);
        }
        lines.Children.Add(arranged);
    }

    // Fiscal-first bar: confirm / retry terminal / other method / refund; primary = confirm.
    // The refund ask uses the error tone, the other-method ask the warning tone.
    UIElement FiscalFirstPanel(CheckoutUi s, PayingState p, FiscalFirstPending ff)
    {
        PosFiscalFirstTexts t = PosFiscalFirstTexts.ForLocale(Session.Locale);
        string curr = s.Paying?.Currency ?? p.Currency;
        string method = ff.Method == "card" ? t.MethodCard : t.MethodCash;
        string amount = Ux.Price(ff.Amount, curr);
        // The fiscal number is appended only when there is one.
        var title = MoneyUx.ToneLine(t.BarTitle + (string.IsNullOrEmpty(ff.FiscalNo) ? "" : " · №" + ff.FiscalNo),
            BannerTone.Warning, "Pos.Text.Body", bold: true);
        var body = MoneyUx.ToneLine(PosFiscalFirstTexts.Fill(t.BarDesc, ("method", method), ("amount", amount)),
            BannerTone.Warning, "Pos.Text.Caption");
        var copy = Ux.Column(2, title, body);

        var stack = new StackPanel();
        stack.Children.Add(MoneyUx.ToneBox(copy, BannerTone.Warning));

        // While a fiscal-first action or the card flow is busy, every bar button is disabled and
        // no primary action is set.
        bool anyBusy = s.FiscalFirstBusy || _checkout.Models.Card.Flow.Busy;
        // The first shift with no close time. This is null when none is open or the shifts have
        // not loaded.
        CashShiftRecord? shift = _shifts?.FirstOrDefault(x => x.Closed == null);

        // Ask modes are keyed by order id, so an ask left over from another order is not shown.
        if (_ffRefundAsk == ff.OrderId)
        {
            var ask = MoneyUx.ToneLine(PosFiscalFirstTexts.Fill(t.RefundAsk, ("amount", amount)),
                BannerTone.Error, "Pos.Text.Body");
            var yes = Ux.Wide(Ux.Button(t.Refund, "pos-fiscal-first-refund-yes",
                () => _checkout.OnFiscalFirstRefundConfirmed(OnPaymentDone, shift), ButtonKind.DangerSolid, !anyBusy), 8);
            var no = Ux.Wide(Ux.Button(t.Cancel, "pos-fiscal-first-refund-no",
                () => { _ffRefundAsk = null; Render(); }));
            yes.Margin = new Thickness(0, 12, 0, 8);
            stack.Children.Add(Ux.Column(0, MoneyUx.ToneBox(ask, BannerTone.Error), yes, no));
            // No keyboard primary while asking, so Enter or a quick confirm cannot trigger the
            // refund.
            _primary = null;
        }
        else if (_ffOtherAsk == ff.OrderId)
        {
            var ask = MoneyUx.ToneLine(Session.Controller.FiscalFirstOtherAsk(ff, CheckoutHost.FiscalFirstOtherTo(ff)),
                BannerTone.Warning, "Pos.Text.Body");
            var yes = Ux.Wide(Ux.Button(t.OtherMethod, "pos-fiscal-first-other-yes",
                () => _checkout.OnFiscalFirstOtherMethodConfirmed(OnPaymentDone, PosFiscalFirstMoneyGuard.NextView(Session)),
                ButtonKind.Critical, !anyBusy), 8);
            var no = Ux.Wide(Ux.Button(t.Cancel, "pos-fiscal-first-other-no",
                () => { _ffOtherAsk = null; Render(); }));
            yes.Margin = new Thickness(0, 12, 0, 8);
            stack.Children.Add(Ux.Column(0, MoneyUx.ToneBox(ask, BannerTone.Warning), yes, no));
            _primary = null;
        }
        else
        {
            var actions = new StackPanel { Margin = new Thickness(0, 12, 0, 0) };
            // Retry is offered only for a card payment with a known terminal. Then retry is the
            // primary-styled button and confirm drops to Normal.
            bool showRetry = ff.Method == "card" && _host.FiscalFirstTerminalKnown();
            if (showRetry)
                actions.Children.Add(Ux.Wide(Ux.Button(t.RetryTerminal, "pos-fiscal-first-retry-terminal",
                    () => _checkout.OnFiscalFirstRetryTerminal(OnPaymentDone, s.Paying!), ButtonKind.Primary, !anyBusy), 8));
            actions.Children.Add(Ux.Wide(Ux.Button(t.Confirm, "pos-fiscal-first-confirm",
                () => _checkout.OnFiscalFirstConfirmed(OnPaymentDone, shift),
                showRetry ? ButtonKind.Normal : ButtonKind.Primary, !anyBusy), 8));
            actions.Children.Add(Ux.Text(t.ConfirmHint, "Garvora.Text.Body", null, bold: true));
            if (_host.FiscalFirstOtherAvailable())
            {
                string otherTo = CheckoutHost.FiscalFirstOtherTo(ff);
                var other = Ux.Wide(Ux.Button(t.OtherMethod + " → " + (otherTo == "card" ? t.MethodCard : t.MethodCash),
                    "pos-fiscal-first-other", () => { _ffOtherAsk = ff.OrderId; Render(); }, ButtonKind.Normal, !anyBusy));
                other.Margin = new Thickness(0, 12, 0, 0);
                actions.Children.Add(other);
            }
            var refund = Ux.Wide(Ux.Button(t.Refund, "pos-fiscal-first-refund",
                () => { _ffRefundAsk = ff.OrderId; Render(); }, ButtonKind.Danger, !anyBusy));
            refund.Margin = new Thickness(0, 12, 0, 0);
            actions.Children.Add(refund);
            stack.Children.Add(actions);
            // Enter confirms only when no retry is offered and nothing is busy.
            _primary = showRetry || anyBusy ? null : new System.Action(() =>
                _checkout.OnFiscalFirstConfirmed(OnPaymentDone, shift));
        }

        MoneyTargets(stack);
        return Ux.Group("pos-fiscal-first-bar", stack, t.BarTitle);
    }

    // Every button in the money bar gets a touch-sized minimum height, nested panels included.
    static void MoneyTargets(Panel root)
    {
        foreach (object child in root.Children)
        {
            if (child is Button button)
                button.MinHeight = 48;
            else if (child is Panel panel)
                MoneyTargets(panel);
        }
    }

    void OnPayKey(object sender, KeyEventArgs e)
    {
        // While the payment sheet is open it owns single-key cash/card picking and the confirm key.
        if (!_shell.Session.Prefs.WorkChoice.KeyboardShortcuts.Value) return;
        // Key repeats are ignored, so holding a key cannot fire the primary action again and
        // again.
        if (!e.IsRepeat && OrderTakingView.Stroke(e) is { } k
            && PosHotkeys.ResolvePayment(k) is { } hk)
        {
            if (_host.State.Value.Paying == null && hk != PosHotkey.Confirm) return; // done screen: only Confirm acts
            switch (hk)
            {
                case PosHotkey.PayCash:
                    _method = "cash";
                    // Picking cash by key starts with an empty tendered amount.
                    _cash.Text = "";
                    ArmQuickConfirm("cash");
                    Render();
                    break;

                case PosHotkey.PayCard:
                    ArmQuickConfirm("card");
                    PickMethod("card");
                    break;
            }

            // Every resolved payment key ends here, the method keys included. The key is marked
            // handled; only the confirm key runs the current primary action, if one exists.
            e.Handled = true;
            if (hk == PosHotkey.Confirm) _primary?.Invoke();
        }
    }

    // Quick-pay arm: the next render of the payment screen for this method confirms it (or focuses the
    // confirm when quick-pay confirms are off), as long as it happens within QuickConfirmWindowMs.
    internal static void ArmQuickConfirm(string method)
        => _quick = (method, Environment.TickCount64, false);

    /// <summary>Arm a quick card confirm that first checks for a card terminal.</summary>
    internal static void ArmCardTerminal() => _quick = ("card", Environment.TickCount64, true);

    void QuickConfirmAfterRender()
    {
        // Returns when nothing is armed. The positional pattern only matches a non-null arm, and
        // it binds the method, the arm time and the terminal flag.
        if (_quick is not var (method, at, terminal)) return;
        // Not on a payment screen yet: leave the arm for the next render.
        if (_host.State.Value.Paying == null) return;
        // A stale arm, or one armed for a different method, is dropped rather than kept. For
        // example, an arm older than QuickConfirmWindowMs ticks never fires.
        if (Environment.TickCount64 - at > QuickConfirmWindowMs || _method != method) { _quick = null; return; }
        if (_shifts == null) return; // the shifts are still loading — it will Render again
        // The arm is cleared before acting, so a later render cannot confirm the same payment a
        // second time.
        _quick = null;
        if (terminal)
        {
            // No card terminal: leave it untouched.
            if (_host.CardTerminalLabel() == null) return;
            // Queued at Input priority so the action runs after this render finishes. _submitted
            // stops it from firing on a payment already sent.
            if (_primary is { } tp && !_submitted) Dispatcher.BeginInvoke(DispatcherPriority.Input, tp);
            return;
        }

        if (!PosHotkeys.QuickPayConfirms(_shell.Session.Prefs.WorkChoice.Site.InstantPayKeys))
        {
            FocusConfirm(); // focus the confirm; the next Enter confirms
            return;
        }

        if (_primary is { } p && !_submitted) Dispatcher.BeginInvoke(DispatcherPriority.Input, p);
    }

    // Focus the confirm button once the dispatcher reaches it.
    void FocusConfirm()
        => Dispatcher.BeginInvoke(DispatcherPriority.Input, () =>
        {
            // Runs at Input priority after the render. A disabled confirm is not focused.
            if (FindConfirm(this) is UIElement c && c.IsEnabled) c.Focus();
        });

    // The confirm is the one control with AutomationId "payment-confirm".
    static DependencyObject? FindConfirm(DependencyObject root)
    {
        // Depth-first over the logical tree. The first match wins.
        if (AutomationProperties.GetAutomationId(root) == "payment-confirm") return root;
        foreach (object child in LogicalTreeHelper.GetChildren(root))
            if (child is DependencyObject d && FindConfirm(d) is { } hit) return hit;

        return null;
    }

    /// <summary>
    /// Methods other than cash and card have no shortcut hint.
    /// </summary>
    static string? MethodKey(string method) => method switch
    {
        "cash" => PosHotkeys.Hint(PosHotkey.PayCash),
        "card" => PosHotkeys.Hint(PosHotkey.PayCard),
        _ => null
    };

    // ── mixed-tender picker (card + cash) ────────────────
    PosMixedTexts MixedTexts => PosMixedTexts.ForLocale(Session.Locale);

    // Amount fields, created on first use.
    TextBox MixCash => _mixCashBox ??= MixInput("payment-mixed-cash", card: false);
    TextBox MixCard => _mixCardBox ??= MixInput("payment-mixed-card", card: true);

    TextBox MixInput(string testId, bool card)
    {
        TextBox box = Ux.Input(Ux.Id(testId),
            card ? MixedTexts.SplitCard : MixedTexts.SplitCash, "", false, true, 12);
        MoneyUx.AmountField(box);
        box.TextChanged += (_, _) =>
        {
            // Set while the fields are being cleared, so clearing neither marks the card as
            // touched nor re-renders.
            if (_mixSuppress) return;
            // The card box counts as touched only when its text differs from the last auto-filled
            // value. A programmatic fill therefore never marks it as a user edit.
            if (card && (box.Text ?? "") != _mixAutoCard) _mixCardTouched = true;
            RenderLive();
        };
        return box;
    }

    void ResetMixedInputs()
    {
        // The flag is reset in finally, so a throw while clearing cannot leave the boxes deaf to
        // later edits.
        _mixSuppress = true;
        try
        {
            if (_mixCashBox != null) _mixCashBox.Text = "";
            if (_mixCardBox != null) _mixCardBox.Text = "";
        }
        finally
        {
            _mixSuppress = false;
        }

        // After a reset the card amount is again treated as auto-filled.
        _mixCardTouched = false;
        _mixAutoCard = "";
    }

    PosMixedTender MixTender(double due) => PosMixed.Tender(due, MixCash.Text, MixCard.Text, _mixCardTouched);
}
