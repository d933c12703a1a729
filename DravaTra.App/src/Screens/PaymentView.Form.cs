using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Threading;
using Garvora.Orders.Bill;
using Garvora.Orders.Pay;
using DravaTra.App.Strings;
using DravaTra.App.Ui;
using DravaTra.Card;
using DravaTra.Catalog;
using DravaTra.Host;
using DravaTra.Icons;
using DravaTra.Money;

namespace DravaTra.App.Screens;

/// <summary>The payment sheet: method, tip, cash tendered with its change, and the shift to book against.
/// Confirm settles the order through the host.</summary>
public sealed partial class PaymentView : UserControl, IPosSheet
{
    UIElement Form(CheckoutUi s, PayingState p)
    {
        string cur = p.Currency;
        var root = new StackPanel();

        root.Children.Add(Ux.Section(PosAppStrings.PosPaymentMethod));
        // The method chips: the three always on offer, then the ones that need the host.
        var primaryChips = new List<(string Method, FrameworkElement Element, string Label, PosIconName? Icon)>();
        foreach (var m in new[] { "cash", "card", "online" })
            primaryChips.Add((m, WithTip(TouchChip(MethodLabel(m), MethodOn(m), null, () => PickMethod(m), MethodIcon(m)), MethodKey(m)), MethodLabel(m), MethodIcon(m)));

        // Offline only the host-free methods are on offer.
        var moreChips = new List<(string Method, FrameworkElement Element, string Label, PosIconName? Icon)>();
        if (!p.Offline)
        {
            moreChips.Add(("giftcard", TouchChip(PosAppStrings.StoredValueGcPayMethod, _method == "giftcard",
                null, () => PickMethod("giftcard"), PosIconName.GiftCard), PosAppStrings.StoredValueGcPayMethod, PosIconName.GiftCard));
            // The corporate chip is offered only while no corporate credit is applied. An applied
            // credit is listed in the summary instead.
            if (_host.CorporateAvailable() && _host.CorporateApplied() is null) moreChips.Add(("corporate", TouchChip(PosAppStrings.StoredValueCorpPayMethod, _method == "corporate",
                "payment-method-corporate", () => PickMethod("corporate"), PosIconName.Corporate), PosAppStrings.StoredValueCorpPayMethod, PosIconName.Corporate));
            moreChips.Add(("debt", TouchChip(PosAppStrings.StoredValueDebtPayMethod, _method == "debt",
                null, () => PickMethod("debt"), PosIconName.Debt), PosAppStrings.StoredValueDebtPayMethod, PosIconName.Debt));
            moreChips.Add(("mixed", TouchChip(MixedTexts.SplitPayment, _method == "mixed",
                "payment-method-mixed", () => PickMethod("mixed"), PosIconName.SplitPayment), MixedTexts.SplitPayment, PosIconName.SplitPayment));
        }
        AddMethodChips(root, p.Order.LocationId, primaryChips, moreChips, !p.Offline);

        // Card: the terminal's label, or a warning when the terminal can't be reached.
        bool cardWaiting = _method == "card" && _host.CardTerminalState() == CardTerminalStatus.Waiting;
        // The terminal label takes precedence, so the unreachable banner shows only when there is
        // no label. cardWaiting still drives the manual-entry button below.
        if (_method == "card" && _host.CardTerminalLabel() is { } cardT) root.Children.Add(Ux.Group(
            "payment-card-terminal", Ux.Caption($"💳 {cardT}"), cardT));
        else if (cardWaiting)
        {
            var unreachable = Ux.Banner($"💳 {PosAppStrings.WinPosCardTerminalUnreachable}", BannerTone.Warning, "payment-card-terminal-unreachable");
            ((FrameworkElement)unreachable).Margin = new Thickness(0, 8, 0, 0);
            root.Children.Add(unreachable);
        }

        // Tips only where the location's screen shows them; otherwise no tip is kept.
        var screen = _checkout.Session.Controller.ViewFor(p.Order.LocationId)?.Screen ?? PosScreenView.None;
        // The tip is reset to 0, not null, because null selects the custom tip. A tip entered
        // earlier isn't carried into a screen that hides tips.
        if (!screen.Shows("tips")) { _tipPercent = 0; if (_customTip.Text.Length > 0) _customTip.Text = ""; }
        else
        {
            var tipHeader = Ux.Section(PosAppStrings.PosTip);
            tipHeader.Margin = new Thickness(0, 12, 0, 0);
            root.Children.Add(tipHeader);
            var percents = Ux.Wrap(CheckoutLogic.TipPercents.Select<int, UIElement>(pct =>
                TouchChip($"{pct}%", _tipPercent == pct, null, () => { _tipPercent = pct; Render(); })).ToArray());
            // A null percentage means the custom amount is selected.
            percents.Children.Add(TouchChip(PosAppStrings.PosTipCustom, _tipPercent is null,
                null, () => { _tipPercent = null; Render(); }));
            root.Children.Add(percents);
            // `_customTip` keeps its text across a Render; it is detached from the previous panel first.
            if (_tipPercent is null) { Detach(_customTip); root.Children.Add(Ux.Labeled($"{PosAppStrings.PosTip} ({cur})", _customTip)); }
        }

        // The cash-discount note and the cash-rounding line, rebuilt from the current figures.
        root.Children.Add(Slot(() => Figures(p),
            () => { var fields = Figures(p); return StackOf([DiscountNoteLine(fields, p), CashRoundingLine(fields, p)]); }));

        AddPaySections(root, s, p, cur, screen.Shows("quickCash"));
        var shiftSection = ShiftSection(requireOpenShift: true);
        if (shiftSection != null) root.Children.Add(shiftSection);
        // This is computed once per build and passed to the sections as their enabled flag. The
        // next Render recomputes it.
        bool payBlocked = CheckoutLogic.PayBlocked(true, _shifts, _shiftId);

        // These methods bring their own section and confirm; no total or Confirm footer follows.
        if (_method == "giftcard")
        {
            root.Children.Add(GiftCardSection(s.GiftCard, cur, () => DueAmount(p)));
            return root;
        }
        if (_method == "corporate")
        {
            root.Children.Add(CorporateSection(s.Corporate, cur, () => DueAmount(p)));
            return root;
        }
        if (_method == "debt")
        {
            root.Children.Add(DebtSection(s.Debt, cur, () => MixedDue(p), enabled: !payBlocked, () => DueAmount(p)));
            return root;
        }
        if (_method == "mixed")
        {
            root.Children.Add(MixedSection(() => MixedDue(p), cur, canPay: !payBlocked));
            return root;
        }

        bool ConfirmEnabled() => !payBlocked;

        var confirm = Ux.Wide(Ux.Button(PayConfirmLabel(p, cur), "payment-confirm", Submit, ButtonKind.Critical, ConfirmEnabled()), 0);
        confirm.ToolTip = PosHotkeys.Titled(PosAppStrings.PosMarkAsPaid, PosHotkey.MarkAsPaid);
        var footer = new StackPanel();
        // Only cash takes a received amount.
        if (_method == "cash") footer.Children.Add(Slot(() => ReceivedField(cur), () => ReceivedGroup(p, cur)));
        footer.Children.Add(Slot(() => CardTerminalStatusLine(p), () => Solo(PosAppStrings.PosTerminalAwaiting)));
        footer.Children.Add(confirm);
        // The button caption is kept current without rebuilding the panel.
        _live.Live(() => confirm.Content = PayConfirmLabel(p, cur));
        _footer = footer;
        // The confirm hotkey gets Submit only while the confirm command can run, and null
        // otherwise.
        _primaryOf = () => confirm.Command?.CanExecute(confirm.CommandParameter) == true ? Submit : null;

        if (cardWaiting)
        {
            // The terminal can't be reached: offer entering the card by hand.
            var manual = Ux.Wide(Ux.Button(
                PosAppStrings.WinPosCardManual, "payment-card-manual", SubmitManualCard, ButtonKind.Normal, ConfirmEnabled()), 0);
            manual.Margin = new Thickness(0, 8, 0, 0);
            footer.Children.Add(manual);
            // Manual entry is then re-evaluated live by ManualEnterReady, which replaces the
            // build-time enabled state.
            _live.Live(() => manual.IsEnabled = ManualEnterReady(p));
            var hint = Ux.Caption(PosAppStrings.WinPosCardManualHint);
            hint.Margin = new Thickness(0, 4, 0, 0);
            footer.Children.Add(hint);
        }
        return root;
    }

    FrameworkElement Summary(CheckoutUi s, PayingState p, PaySheetFigures f)
    {
        string cur = p.Currency;
        var box = new StackPanel { Margin = new Thickness(0, 16, 0, 0) };
        // Bill discount and tax, each only when there is one.
        if (f.Quote is { OrderDiscount: > 0 } quote)
            box.Children.Add(Row2($"{PosAppStrings.BillDiscount}", $"−{Ux.Price(quote.OrderDiscount, cur)}"));
        // When the quote carries no tax caption, "Sales tax" is used.
        if (f.Quote is { Tax: > 0 } q) box.Children.Add(Row2(q.TaxCaption ?? "Sales tax", Ux.Price(q.Tax, cur)));
        box.Children.Add(Row2(PosAppStrings.PosTotal, Ux.Price(f.BillLine, cur)));
        if (f.Tip > 0) box.Children.Add(Row2(PosAppStrings.PosTip, Ux.Price(f.Tip, cur)));
        if (f.DiscountApplied)
            box.Children.Add(Row2("💵 " + PosAppStrings.PosCashDiscount + CheckoutLogic.PercentSuffix(p.CashDiscountPercent),
                $"−{Ux.Price(f.CashDiscount, cur)}"));
        // What the order has already been paid is taken off what's due.
        if (f.Quote is { Paid: > 0 } paid) box.Children.Add(Row2(PosAppStrings.BillPaid, $"−{Ux.Price(paid.Paid, cur)}"));
        var grandTotalRow = Ux.Split(Ux.Text(PosAppStrings.PosGrandTotal, "Pos.Text.Title"), MoneyUx.Hero(Ux.Price(f.Payable, cur)));
        ((FrameworkElement)grandTotalRow.Children[1]).VerticalAlignment = VerticalAlignment.Center;
        grandTotalRow.Margin = new Thickness(0, 8, 0, 0);
        box.Children.Add(grandTotalRow);
        // Cash rounding appears under the grand total it adjusts.
        if (CashRoundingLine(f, p) is { } rounding) box.Children.Add(rounding);
        // An applied corporate credit and each applied gift card, each on its own line.
        if (_host.CorporateApplied() is { } c)
        {
            // Redeemed amounts are held in minor units, so 1250 is shown as 12.50 in a two-decimal currency.
            var corpText = $"🏢 {PosAppStrings.StoredValueCorpTicketLabel}: {Ux.Price(BillMoney.FromMinor(c.RedeemedMinor, cur), cur)} · {c.EmployeeName}"
                + (string.IsNullOrWhiteSpace(c.ClientName) ? "" : " · " + c.ClientName);
            var corp = Ux.Caption(corpText); corp.Margin = new Thickness(0, 2, 0, 0);
            box.Children.Add(Ux.Group("payment-corporate-applied", corp, corpText));
        }
        foreach (var ag in s.GiftCard.Applied)
        {
            // The card suffix appears only when the last four digits are known.
            var text = $"🎁 {PosAppStrings.StoredValueGcTicketLabel}{(ag.Last4 != null ? " ••" + ag.Last4 : "")}: "
                + $"{Ux.Price(BillMoney.FromMinor(ag.AppliedMinor, cur), cur)} · {PosAppStrings.StoredValueGcRemaining}: {Ux.Price(BillMoney.FromMinor(ag.BalanceMinor, cur), cur)}";
            var line = Ux.Caption(text); line.Margin = new Thickness(0, 2, 0, 0);
            box.Children.Add(Ux.Group("payment-giftcard-applied", line, text));
        }
        return box;
    }

    void PickMethod(string m)
    {
        // The debt data is requested only on switching to debt, not when debt is picked again. The
        // call isn't awaited.
        if (m == "debt" && _method != "debt") _host.DebtOpenAsync();
        ClearOptionsFor(m);
        _method = m;
        Render();
        // Focus is placed after Render because the rebuilt panel is the one that holds the field.
        if (m == "cash") FocusCash();
    }

    void FocusCash()
    {
        if (_shell.Window.AppTheme.Touch) return; // touch mode uses the on-screen pad
        // The focus is queued at Input priority, so it runs after the new panel has been laid out.
        Dispatcher.BeginInvoke(DispatcherPriority.Input, () =>
        {   // The panel may have been rebuilt, the method changed or focus already placed in the meantime.
            if (_method != "cash" || !_cash.IsVisible || _cash.IsKeyboardFocusWithin) return;
            _cash.Focus(); _cash.CaretIndex = _cash.Text.Length;
        });
    }

    static T WithTip<T>(T c, string? tip) where T : FrameworkElement { if (tip != null) c.ToolTip = tip; return c; }

    // A touch-sized chip with an optional icon.
    static ToggleButton TouchChip(string label, bool selected, string? testId, Action onClick, PosIconName? icon = null)
        => MoneyUx.Target(icon is { } glyph
            ? PosActionIcon.With(Ux.Chip(label, selected, testId, onClick), glyph)
            : Ux.Chip(label, selected, testId, onClick));

    /// <summary>
    /// Any other method, such as online, has no icon.
    /// </summary>
    internal static PosIconName? MethodIcon(string method) => method switch
    {
        "cash" => PosIconName.Cash,
        "card" => PosIconName.Card,
        _ => null,
    };

    static FrameworkElement Row2(string label, string value, bool bold = false) => MoneyUx.AmountRow(label, value, bold ? "Pos.Text.Body" : "Pos.Text.Label", null, bold);

    // ---- cash tender + change ----
    FrameworkElement CashSection(PayingState p, string cur, bool quickCash)
    {
        var box = new StackPanel { Margin = new Thickness(0, 12, 0, 0) };

        // A WPF element can have only one logical parent. The shared field must leave the previous
        // panel before it is added, or the add throws.
        Detach(_cash);
        box.Children.Add(Ux.Labeled($"{PosAppStrings.CashTenderReceived} ({cur})", _cash));
        _live.Live(() => ReceivedGroup(p, cur).Rebind());
        box.Children.Add(Ux.Caption(PosAppStrings.CashTenderReceivedHint));

        // Quick-cash presets fill the field; the keys are collected afresh on every build.
        var quickKeys = new List<(ToggleButton Key, double Amount)>();
        box.Children.Add(Slot(() => quickCash, () => QuickCashPresets(quickCash, cur, quickKeys)));
        // The presets follow the centre of the rounded cash settlement and fall back to the payable
        // (after the cash discount, with tip) when there is no rounding.
        _live.Live(() => RefreshQuickPresets(quickKeys, RenderRoundedSettlement(p).Center ?? Figures(p).Payable));
        // This slot is keyed on the field text, so the change or shortfall box is rebuilt on every
        // keystroke.
        box.Children.Add(Slot(() => _cash.Text,
            () => TenderBox(CashTender.Resolve(_cash.Text, Figures(p).Payable), Figures(p).Payable, cur)));

        // Touch mode: an on-screen keypad feeds the field.
        if (_shell.Window.AppTheme.Touch)
        {
            var decimals = StoredValueRefund.Decimals(cur);
            // Before a key is applied, the current text is parsed against the currency's
            // decimals. Text that doesn't parse becomes empty.
            box.Children.Add(CashPad.Panel(decimals, key => _cash.Text =
                CashPad.Press(StoredValueRefund.ParseAmount(_cash.Text, decimals) is null ? "" : _cash.Text, key, decimals)));
        }

        return box;
    }

    static FrameworkElement TenderBox(CashTender.Result tender, double due, string cur)
    {
        if (tender.Enough)
        {
            var line = MoneyUx.Numeric(MoneyUx.ToneLine(PosAppStrings.CashTenderChange(Ux.Price(tender.Change, cur)),
                BannerTone.Success, "Pos.Text.Total", false));
            var box = MoneyUx.ToneBox(line, BannerTone.Success);
            box.Margin = new Thickness(0, 8, 0, 0);
            return Ux.Group("payment-cash-change", box, line.Text);
        }
        var shortLine = MoneyUx.Numeric(MoneyUx.ToneLine(
            "⚠ " + PosAppStrings.CashTenderNotEnough(Ux.Price(DualPricing.Round2(due - tender.Received), cur)),
            BannerTone.Error, "Pos.Text.Title", false));
        var shortBox = MoneyUx.ToneBox(shortLine, BannerTone.Error);
        shortBox.Margin = new Thickness(0, 8, 0, 0);
        return Ux.Group("payment-cash-short", shortBox, shortLine.Text);
    }

    // The shift block: loading, a gate or a warning when no shift is open, the one open shift, or a pick among several.
    FrameworkElement ShiftSection(bool requireOpenShift)
    {
        FrameworkElement section;
        switch (CheckoutLogic.ShiftSection(_shifts, requireOpenShift))
        {
            case ShiftSectionKind.Loading:
                section = Ux.Group("shift-loading",
                    Ux.Column(4, [Ux.Caption(PosAppStrings.PosLoading), MoneyUx.Busy()]), PosAppStrings.PosLoading);
                break;
            case ShiftSectionKind.Gate:
                // No open shift: offer to open one and come back here afterwards.
                var open = Ux.Wide(Ux.Button(PosAppStrings.PosOpenShift, "shift-open-cta",
                    () => _shell.OpenCashShift(true), ButtonKind.Primary, true), 0);
                open.Margin = new Thickness(0, 8, 0, 0);
                section = Ux.Group("shift-required-gate", Ux.Column(0,
                    [Ux.Banner(PosAppStrings.PosShiftRequired, BannerTone.Error, null), open]),
                    PosAppStrings.PosShiftRequired);
                break;
            case ShiftSectionKind.Warning:
                section = (FrameworkElement)Ux.Banner(PosAppStrings.PosShiftNoOpenWarning, BannerTone.Warning, "shift-warning-none");
                break;
            case ShiftSectionKind.AutoSelected:
                // AutoSelected means the list holds exactly one shift.
                var only = _shifts![0];
                var auto = Ux.Caption(PosAppStrings.PosShiftAutoSelected(only.Cashier.Name ?? only.Cashier.Sub));
                section = Ux.Group("shift-auto-selected", auto, auto.Text);
                break;
            default:
                var pick = new StackPanel();
                pick.Children.Add(Ux.Section(PosAppStrings.PosShiftChoosePrompt));
                foreach (var shift in _shifts!)
                {
                    // Radios: exactly one shift is picked.
                    var radio = new RadioButton
                    {
                        Content = $"{PosAppStrings.PosShiftCashierLabel}: {shift.Cashier.Name ?? shift.Cashier.Sub}",
                        IsChecked = _shiftId == shift.Id, VerticalContentAlignment = VerticalAlignment.Center,
                        GroupName = "pay-shift",
                    };
                    MoneyUx.Target(radio);
                    AutomationProperties.SetAutomationId(radio, $"shift-option-{shift.Id}");
                    var id = shift.Id;
                    // The handler is attached after IsChecked is set, so a pre-checked radio
                    // doesn't fire it while being built. The id check stops the radio that a
                    // Render re-checks from starting another Render.
                    radio.Checked += (_, _) => { if (_shiftId != id) { _shiftId = id; Render(); } };
                    pick.Children.Add(radio);
                }
                section = Ux.Group("shift-picker", pick, PosAppStrings.PosShiftChoosePrompt);
                break;
        }
        section.Margin = new Thickness(0, 12, 0, 0);
        return section;
    }

    void Submit()
    {
        if (_submitted || _host.State.Value.Paying is not { } p) return;
        var f = Figures(p);
        // The tender is resolved against the same Payable as the change box, so the cash confirmed
        // matches the change the cashier saw.
        var tender = CashTender.Resolve(_cash.Text, f.Payable);
        // The enabled state of the button was fixed when the panel was built, so the shift gate,
        // the method, the tender and the method options are checked again here against current
        // values.
        if (!CheckoutLogic.CanConfirm(CheckoutLogic.PayBlocked(true, _shifts, _shiftId), false, _method, tender) || !PayOptionsReady(p))
            return;
        // _submitted is set before the confirm call goes out, so a second tap or hotkey press
        // during the round trip stops at the first check instead of settling the order twice.
        _submitted = true;
        // When _shiftId matches no loaded shift, the shift id and cashier are passed as null.
        var shift = _shifts?.FirstOrDefault(x => x.Id == _shiftId);
        var (method, cash, extras) = PayOptionsChoice(p, f.Payable, tender);
        ConfirmThenRearmAsync(_host.ConfirmAsync(new(f.Tip, method, shift?.Id, shift?.Cashier.Sub, cash, extras)));
        Render();
    }
}
