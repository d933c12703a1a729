using System;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using Garvora.Core.Config;
using Garvora.Core.Support;
using Garvora.Orders.Bill;
using Garvora.Orders.Pay;
using DravaTra.App.Ui;
using DravaTra.Catalog;
using DravaTra.Host;
using DravaTra.Icons;
using DravaTra.Money;
using DravaTra.Taking;

namespace DravaTra.App.Screens;

using Strings = DravaTra.App.Strings.PosAppStrings;

public sealed partial class PaymentView : UserControl, IPosSheet
{
    /// <summary>The mixed split: a cash field and a card field, the confirm button in the footer.</summary>
    FrameworkElement MixedSection(Func<double> due, string cur, bool canPay)
    {
        StackPanel stack = new() { Margin = new Thickness(0, 12, 0, 0), Children = { Ux.Caption(MixedTexts.SplitHint) } };
        // Both split fields enable and disable together, following canPay on every live refresh.
        _live.Live(() => MixCash.IsEnabled = MixCard.IsEnabled = canPay);
        stack.Children.Add(MixRow(PosIconName.MonetizationOn, MixedTexts.SplitCash, cur, MixCash, "payment-mixed-cash-fill", () => FillMixFrom(true)));
        stack.Children.Add(MixRow(PosIconName.CreditCard, MixedTexts.SplitCard, cur, MixCard, "payment-mixed-card-fill", () => FillMixFrom(false)));
        // Only a split that parses but fails the check warns; an empty or unreadable split (null
        // tender) shows no line.
        stack.Children.Add(Slot(
            () => (MixCash.Text, MixCard.Text, due()),
            () => MixTender(due()) is not { } gap || PosMixed.CanConfirm(due(), gap) ? null
                : MoneyUx.ToneLine(MixedTexts.SplitMismatch, BannerTone.Warning)));
        // The 0.005 tolerance absorbs floating-point residue: with 10.00 due, a card of 10.004
        // passes silently, but 10.01 warns.
        stack.Children.Add(Slot(
            () => (MixCard.Text, due()),
            () => MixTender(due()) is { Card: { } card } && card - due() > 0.005
                ? MoneyUx.ToneLine(MixedTexts.SplitCardOver, BannerTone.Warning) : null));
        bool CanConfirm() => canPay && MixTender(due()) is { } mix && PosMixed.CanConfirm(due(), mix);
        string ConfirmLabel() => MixedTexts.SplitConfirm + " · " + Ux.Price(due(), cur);
        Button confirm = Ux.Wide(Ux.Button(ConfirmLabel(), "payment-confirm", SubmitMixed, ButtonKind.Critical, CanConfirm()));
        confirm.ToolTip = PosHotkeys.Titled(MixedTexts.SplitConfirm, PosHotkey.SaveVisit);
        StackPanel foot = new();
        // The footer amount is hidden once nothing is due.
        foot.Children.Add(Slot(
            () => due(),
            () => due() <= 0d ? null : MoneyUx.Numeric(Ux.Caption(Ux.Price(due(), cur)))));
        foot.Children.Add(confirm);
        // The button was built with the initial label and state; this keeps both current as the
        // fields change.
        _live.Live(() => { confirm.Content = ConfirmLabel(); confirm.IsEnabled = CanConfirm(); });
        _footer = foot;
        // The primary action goes null once submitted or while the split cannot confirm, so the
        // hotkey does nothing rather than resubmitting.
        _primaryOf = () => !_submitted && CanConfirm() ? SubmitMixed : null;
        return stack;
    }

    /// <summary>One split row: the field with its icon-led caption, and a ＋ fill button docked on the right.</summary>
    static FrameworkElement MixRow(PosIconName icon, string label, string cur, TextBox box, string fillTestId, Action fill)
    {
        // The same TextBox is placed again on every render, and a WPF element may have only one
        // parent, so it is detached first.
        Detach(box);
        Button target = MoneyUx.SquareTarget(Ux.Button("＋", fillTestId, fill));
        target.Margin = new Thickness(8, 0, 0, 0);
        target.ToolTip = label;
        StackPanel field = Ux.Labeled(label + " (" + cur + ")", box);
        // The icon leads the caption inside the field column.
        if (field.Children[0] is TextBlock caption)
        {
            // Only a leading TextBlock caption is swapped for the icon row; any other first child
            // is left as is.
            field.Children.RemoveAt(0);
            field.Children.Insert(0, PosActionIcon.Row(icon, caption));
        }
        DockPanel row = new() { Margin = new Thickness(0, 8, 0, 0), LastChildFill = true };
        // The button is docked right and added before the field, so the field, added last, fills
        // the remaining width under LastChildFill.
        DockPanel.SetDock(target, Dock.Right);
        target.VerticalAlignment = VerticalAlignment.Bottom;
        row.Children.Add(target);
        row.Children.Add(field);
        return row;
    }

    void SubmitMixed()
    {
        if (_submitted || _host.State.Value.Paying is not { } p) return;
        PaySheetFigures f = Figures(p);
        PosMixedTender? mix = MixTender(f.Payable);
        // Recomputed from the live bill rather than the captured due, so a stale sheet or a hotkey
        // cannot confirm a split that no longer matches.
        if (CheckoutLogic.PayBlocked(true, _shifts, _shiftId) || !PosMixed.CanConfirm(f.Payable, mix)) return;
        // Set before the confirm call, which is not awaited, so a second tap or hotkey cannot
        // submit the same split twice; Render then sees it.
        _submitted = true;
        // With no matching shift, a null id and cashier are passed.
        CashShiftRecord? sh = _shifts?.FirstOrDefault(x => x.Id == _shiftId);
        _host.ConfirmMixedAsync(f.Tip, sh?.Id, sh?.Cashier.Sub, mix, CheckoutPayOptions.Extras(OptCtx(p), _opts, BaseDue(p), _fxBox?.Text));
        Render();
    }

    /// <summary>The "received physical" amount input — created on first use (only the foreign cash
    /// section needs it).</summary>
    TextBox FxReceived
    {
        get
        {
            // Created once and reused, so the TextChanged handler is attached only once however
            // often the sheet renders.
            if (_fxBox is not null) return _fxBox;
            _fxBox = MoneyUx.AmountField(Ux.Input(Ux.Id("pos-foreign-cash-input"), PayT.FxSection));
            _fxBox.TextChanged += (_, _) => RenderLive();
            return _fxBox;
        }
    }
    PayOptionsTexts PayT => PayOptionsTexts.ForLocale(Session.Locale);

    /// <summary>The pay-options context of one bill: the location's settings, the shown sections, the method,
    /// offline state, whether card was already paid, the country, the currency and whether this operator
    /// may configure the point.</summary>
    PayOptionsContext OptCtx(PayingState p)
    {
        string locId = p.Order.LocationId;
        return new(Session.TakingSettings.PayOptionsOf(locId), CheckoutPayOptions.ShownOf(Session.Controller.ViewFor(locId)), _method,
            p.Offline, (_host.Quote("card", 0d)?.Paid ?? 0) > 0, CountryOf(locId), p.Currency, PayManager);
    }

    /// <summary>Owners and managers may configure the pay options.</summary>
    bool PayManager
    {
        get
        {
            // The operator's role wins, falling back to the signed-in user's; a null or any other
            // role is not a manager.
            string? role = Session.Operator.Value.Operator?.Role ?? Session.Me.Value?.Role;
            return role is "owner" or "manager";
        }
    }

    /// <summary>A section's heading line plus, for a manager, the "configure on the back office" handoff.</summary>
    UIElement SectionHead(string title, string section, PayOptionsContext c, PayingState p, string configureLabel, string testId) =>
        !c.Manager ? Ux.Section(title)
            : Ux.Split(Ux.Section(title),
                       Ux.Button("⚙ " + configureLabel, testId, () => _ = OpenConfigureAsync(section, p.Order.LocationId)));

    /// <summary>Opens this point's pay-section back-office page in the OS browser; no URL ⇒ nothing happens.</summary>
    async Task OpenConfigureAsync(string section, string locationId)
    {
        // The RuCis circuit always opens the admin page in "ru"; every other brand uses the
        // terminal's locale.
        string handoffAdminLocale = Session.Auth.Sessions.Brand.Circuit == BrandCircuit.RuCis ? "ru" : Session.Locale;
        string? toUrl = await Session.Controller.PaySectionConfigureUrlAsync(section, locationId,
            Session.Auth.Sessions.Brand.AdminWebBase,
            handoffAdminLocale,
            Session.Life);
        if (toUrl is null) return;
        // UseShellExecute is required for a URL to open in the default browser; the .NET default
        // of false would fail.
        try { _ = System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(toUrl) { UseShellExecute = true }); }
        catch (Exception e) when (e is System.ComponentModel.Win32Exception or InvalidOperationException or PlatformNotSupportedException)
        {
            // The flash carries the URL itself.
            Session.ShowFlash(Strings.WinDesignBrowserFailed(toUrl ?? ""));
        }
    }

    /// <summary>How a cash rounding landed on this bill (when one did and the cashier is on cash with no
    /// picked tender): the signed correction, plus a note when rounding is down-only.</summary>
    UIElement? CashRoundingLine(PaySheetFigures f, PayingState p)
    {
        // Shown only on plain cash with no tender shortcut and a nonzero correction.
        if (_method != "cash" || _opts.TenderId is not null || f.Quote?.CashRounding is not { } r || r == 0) return null;
        PayOptionsTexts t = PayT;
        string s = PayOptionsTexts.Fill(t.RoundingLine, ("amount", PosCashRounding.Signed(r, v => Ux.Price(v, p.Currency))))
            + (_host.CashRoundingDownOnly() ? " · " + t.RoundingDownOnly : "");
        TextBlock line = MoneyUx.Numeric(Ux.Caption(s));
        line.HorizontalAlignment = HorizontalAlignment.Right;
        return Ux.Group("pos-cash-rounding-line", line, s);
    }

    /// <summary>A new bill: start on the settings defaults and close any open per-method input box.</summary>
    void ResetPayOptions(string? locationId)
    {
        _opts = PaySheetOptions.None;
        if (_fxBox is not null) _fxBox.Text = "";   // a per-method choice never bleeds into the next bill
        if (locationId is null || _optsWarmed == locationId) return;   // warm once per location
        _optsWarmed = locationId;
        if (Session.TakingSettings.IsLoaded(locationId)) return;       // already on hand
        _ = WarmPayOptionsAsync(locationId);                           // fetch, then repaint
    }

    async System.Threading.Tasks.Task WarmPayOptionsAsync(string locationId)
    {
        // A failed warm is only logged; a cancellation escapes, which also skips the repaint.
        try { await Session.TakingSettings.WarmAsync(locationId, Session.Life); }
        catch (Exception e) when (e is not OperationCanceledException) { Session.Log.Warn("checkout", "настройки окна оплаты точки", e); }
        // Repaint only if this pay bill is still the one on screen.
        if (_orderLocationId == locationId && Session.TakingSettings.IsLoaded(locationId))
            Dispatcher.BeginInvoke(Render);
    }

    /// <summary>The priced method for this bill under the chosen method and options.</summary>
    string PriceMethod(PayingState p) => CheckoutPayOptions.PriceMethod(OptCtx(p), _opts);
    double BaseDue(PayingState p) => BaseFigures(p).Payable;
    /// <summary>
    /// A picked tender shortcut overrides the method, so no method shows as on while one is picked.
    /// </summary>
    bool MethodOn(string m) => _method == m && _opts.TenderId is null;

    /// <summary>Picking a method drops any picked tender shortcut; picking cash also drops the foreign currency.</summary>
    void ClearOptionsFor(string m) => _opts = _opts with { TenderId = null, FxCode = m == "cash" ? null : _opts.FxCode };

    /// <summary>The pay option sections, stacked in the configured order.</summary>
    void AddPaySections(StackPanel col, CheckoutUi s, PayingState p, string cur, bool quickCash)
    {
        PayOptionsContext c = OptCtx(p);
        foreach (string id in CheckoutPayOptions.Sections(CheckoutPayOptions.Order(Session.Controller.ViewFor(p.Order.LocationId)), c, _opts,
            ReceiptContactShown(p.Order.LocationId)))
        {
            // Ids with no builder are skipped, as are sections that build nothing.
            FrameworkElement? el = id switch
            {
                "tenderShortcuts" => TenderShortcutsSection(c, p),
                "currencyTender" => CurrencySection(c, p, cur),
                "donationRoundUp" => DonationSection(c, p, cur),
                "quickCash" => CashSection(p, cur, quickCash),
                "receiptContact" => ReceiptContactSection(p),
                _ => null,
            };
            if (el is not null) col.Children.Add(el);
        }
    }

    /// <summary>Tender shortcuts — each configured tender is a one-tap chip; an empty list shows a note.</summary>
    FrameworkElement TenderShortcutsSection(PayOptionsContext c, PayingState p)
    {
        StackPanel col = new() { Margin = new Thickness(0, 12, 0, 0) };
        col.Children.Add(SectionHead(PayT.TenderSection, "tenderShortcuts", c, p, PayT.TenderConfigure, "pos-tender-shortcuts-configure"));
        if (CheckoutPayOptions.Tenders(c).Count == 0)
        {
            col.Children.Add(Ux.Group("pos-tender-shortcuts-empty", Ux.Caption(PayT.TenderEmpty), null));
            return Ux.Group("pos-tender-shortcuts", col, PayT.TenderSection);
        }
        // A wrapping flow, not one long row, so the chips stay tappable.
        WrapPanel chips = Ux.Wrap(CheckoutPayOptions.Tenders(c).Select(t =>
        {
            string txt = t.Icon is null ? t.Name : t.Icon + " " + t.Name;
            // Tapping an already picked chip keeps it picked; picking a method is what clears it.
            bool picked = _opts.TenderId == t.Id;
            return TouchChip(txt, picked, "pos-tender-" + t.Id,
                () => { _opts = _opts with { TenderId = t.Id }; Render(); },
                t.Icon is null ? PosIconName.StickyNote2 : null);
        }).ToArray());
        col.Children.Add(chips);
        return Ux.Group("pos-tender-shortcuts", col, PayT.TenderSection);
    }

    /// <summary>Foreign cash — pick a currency other than the local one; the rate line, a stale-rate
    /// warning and the received foreign amount follow.</summary>
    FrameworkElement CurrencySection(PayOptionsContext c, PayingState p, string cur)
    {
        PayOptionsTexts t = PayT;
        StackPanel col = new() { Margin = new Thickness(0, 12, 0, 0) };
        col.Children.Add(SectionHead("💱 " + t.FxSection, "currencyTender", c, p, t.FxConfigure, "pos-foreign-cash-configure"));
        if (CheckoutPayOptions.Currencies(c, _opts).Count == 0)
        {
            col.Children.Add(Ux.Group("pos-foreign-cash-empty", Ux.Caption(t.FxEmpty), null));
            return Ux.Group("pos-foreign-cash", col, t.FxSection);
        }
        // The local-currency chip comes first and is selected while no foreign code is chosen; an
        // empty code shows a dash.
        WrapPanel chips = Ux.Wrap(new UIElement[]
        {
            TouchChip(string.IsNullOrEmpty(cur) ? "—" : cur, _opts.FxCode is null, "pos-foreign-cash-local", () => { _opts = _opts with { FxCode = null }; Render(); }),
        });
        foreach (ForeignCashCurrency x in CheckoutPayOptions.Currencies(c, _opts))
            chips.Children.Add(TouchChip(x.Code, _opts.FxCode == x.Code, "pos-foreign-cash-" + x.Code, () => { _opts = _opts with { FxCode = x.Code }; Render(); }));
        col.Children.Add(chips);
        ForeignCashCurrency? fx = CheckoutPayOptions.Fx(c, _opts);
        if (fx is not null)
        {
            string today = ForeignCash.TodayLocal();
            StackPanel body = new() { Margin = new Thickness(0, 8, 0, 0) };
            body.Children.Add(Slot(() => (c.Offline, fx.RateDate),
                () => c.Offline && c.Settings.FxQuoteOf(fx.Code) is { } kept ? Ux.Caption(t.FxOfflineRate + " · " + ForeignCash.ShortDate(kept.RateDate, today)) : null));
            // The rate is formatted with the invariant culture so the decimal separator does not
            // follow the operator's locale.
            body.Children.Add(Ux.Group("pos-foreign-cash-rate",
                Ux.Caption(PayOptionsTexts.Fill(t.FxRateLine, ("code", fx.Code), ("rate", fx.Rate.ToString(System.Globalization.CultureInfo.InvariantCulture)), ("local", cur), ("date", ForeignCash.ShortDate(fx.RateDate, today)))),
                null));
            if (ForeignCash.RateStale(fx.RateDate, today))
                body.Children.Add(Ux.Group("pos-foreign-cash-stale", MoneyUx.ToneLine("⚠️ " + t.FxRateStale, BannerTone.Warning, "Pos.Text.Caption", false), null));
            // Same reason as the split fields: the reused box must leave its previous parent
            // before it is labeled again.
            Detach(FxReceived);
            body.Children.Add(Ux.Labeled(PayOptionsTexts.Fill(t.FxReceived, ("code", fx.Code)), FxReceived));
            // Shows the "needs received" note until the received amount covers the bill.
            body.Children.Add(Slot(
                () => FxReceived.Text,
                () => PayOptionsReady(p) ? null : Ux.Group("pos-foreign-cash-due-ready", Ux.Caption(Session.Text["posAppPaymentForeignCashNeedsReceived", "Enter the foreign cash received first."]), null)));
            body.Children.Add(Slot(() => FxReceived.Text,
                () => FxFootLine(p, cur) is not { } line ? null : Ux.Group("pos-foreign-cash-foot-line", MoneyUx.ToneLine(line, BannerTone.Neutral), line)));
            col.Children.Add(Ux.Group("pos-foreign-cash-panel", body, null));
        }
        return Ux.Group("pos-foreign-cash", col, t.FxSection);
    }

    /// <summary>Donation round-up — the settings' fund; a toggle adds the round-up to this payment.</summary>
    FrameworkElement DonationSection(PayOptionsContext c, PayingState p, string cur)
    {
        PayOptionsTexts t = PayT;
        StackPanel col = new() { Margin = new Thickness(0, 12, 0, 0) };
        // With no enabled fund the section is only a note and a configure link.
        if (!c.Settings.Donation.Enabled)
        {
            col.Children.Add(Ux.Split(Ux.Group("pos-donation-no-fund", Ux.Caption("💚 " + t.DonateNoFund), null),
                Ux.Button(t.DonateConfigure, "pos-donation-configure", () => _ = OpenConfigureAsync("donationRoundUp", p.Order.LocationId))));
            return Ux.Group("pos-donation-roundup", col, null);
        }
        // Keyed on both the quote and the toggle so the chip redraws when either changes.
        col.Children.Add(Slot(() => (CheckoutPayOptions.DonationQuote(c, _opts, BaseDue(p)), _opts.DonateOn), () =>
        {
            double dueBase = BaseDue(p), donation = CheckoutPayOptions.DonationQuote(c, _opts, dueBase);
            // A zero or negative round-up shows a note instead of the toggle.
            if (donation <= 0) return Ux.Group("pos-donation-none", Ux.Caption("💚 " + t.DonateNone), null);
            // Rounded to two places so float residue does not leak into the shown total.
            double total = DualPricing.Round2(dueBase + donation);
            return TouchChip("💚 " + PayOptionsTexts.Fill(t.DonateButton, ("total", Ux.Price(total, cur)), ("fund", c.Settings.Donation.FundName)) + "   "
                + (_opts.DonateOn ? "✓ " : "") + PayOptionsTexts.Fill(t.DonateTail, ("amount", Ux.Price(donation, cur))),
                _opts.DonateOn, "pos-donation-toggle", () => { _opts = _opts with { DonateOn = !_opts.DonateOn }; Render(); });
        }));
        if (c.Manager)
        {
            Button cfg = Ux.Button(t.DonateConfigure, "pos-donation-configure", () => _ = OpenConfigureAsync("donationRoundUp", p.Order.LocationId));
            cfg.HorizontalAlignment = HorizontalAlignment.Right;
            col.Children.Add(cfg);
        }
        return Ux.Group("pos-donation-roundup", col, null);
    }

    /// <summary>The "received · change" line for a foreign-cash amount that covers the bill, else null.</summary>
    string? FxFootLine(PayingState p, string cur)
    {
        PayOptionsContext c = OptCtx(p);
        double dueBase = BaseDue(p);
        ForeignCashQuote? q = CheckoutPayOptions.FxQuote(c, _opts, dueBase, FxReceived.Text);
        // A line appears only when some foreign cash was received and it covers the bill; an
        // unresolved currency also yields none.
        if (q is not { Received: > 0, ShortForeign: <= 0 } || CheckoutPayOptions.Fx(c, _opts) is not { } fx) return null;
        return $"{Strings.CashTenderReceived}: {ForeignCash.Format(q.Received, fx.Code)} · {Strings.CashTenderChange(Ux.Price(q.Change, cur))}";
    }

    /// <summary>The pay method, the received amount on cash and the extras stamped onto the payment.</summary>
    (string Method, double? FxReceived, PosPayExtras? Extras) PayOptionsChoice(PayingState p, double payable, CashTender.Result tender)
    {
        PayOptionsContext c = OptCtx(p);
        double dueBase = BaseDue(p);
        // Reads _fxBox directly, not FxReceived, so this never creates the box; the text is null
        // when the foreign section never showed.
        PosPayExtras? extras = CheckoutPayOptions.Extras(c, _opts, dueBase, _fxBox?.Text);
        string method = CheckoutPayOptions.PayMethod(c, _opts);
        // On cash, a custom extra books the full payable, otherwise the foreign amount's local
        // value, otherwise the local cash received; any other method gets null.
        double? fxReceived = method == "cash"
            ? (extras?.Custom is not null ? payable : extras?.Fx?.Local ?? tender.Received)
            : null;   // null when not on cash
        return (method, fxReceived, extras);
    }

    /// <summary>May Pay actuate? Not while foreign cash is opened but not yet covered.</summary>
    bool PayOptionsReady(PayingState p) => CheckoutPayOptions.FxEnough(OptCtx(p), _opts, BaseDue(p), _fxBox?.Text);

    /// <summary>Re-renders live as the stored-value and debt inputs change; the debt phone takes only
    /// digits, spaces, '+' and '-'.</summary>
    void WireStoredValueInputs()
    {
        // Wire once per set of boxes; each call adds another handler to every box.
        _gcCode.TextChanged += (_, _) => RenderLive();
        _gcAmount.TextChanged += (_, _) => RenderLive();
        _corpCode.TextChanged += (_, _) => RenderLive();
        _corpAmount.TextChanged += (_, _) => RenderLive();
        _debtSearch.TextChanged += (_, _) => RenderLive();
        _debtName.TextChanged += (_, _) => RenderLive();
        // Editing the phone clears its error before repainting.
        _debtPhone.TextChanged += (_, _) => { _phoneError = false; RenderLive(); };
        // Digits, spaces, '+' and '-' only.
        _debtPhone.PreviewTextInput += (_, e) => e.Handled = e.Text.Any(static c => !char.IsDigit(c) && c is not (' ' or '+' or '-'));
        DataObject.AddPastingHandler(_debtPhone, (_, e) =>
        {   // paste is filtered too
            // A paste containing any disallowed character is cancelled whole, not stripped.
            if (e.DataObject.GetData(DataFormats.UnicodeText) is string t
                && t.Any(static c => !char.IsDigit(c) && c is not (' ' or '+' or '-'))) e.CancelCommand();
        });
    }
}
