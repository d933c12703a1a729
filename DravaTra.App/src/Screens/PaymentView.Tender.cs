using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using Garvora.Orders.Pay;
using DravaTra.App.Strings;
using DravaTra.App.Ui;
using DravaTra.Card;
using DravaTra.Host;
using DravaTra.Money;

namespace DravaTra.App.Screens;

public sealed partial class PaymentView : UserControl, IPosSheet
{
    const int QuickKeyCount = 5;   // the exact amount, then up to four banknote amounts above it
    ReceivedLine? _receivedLine;
    int _receivedBuild = -1;

    /// <summary>Manual card entry is open under the same rule as confirm, read against the current figures.</summary>
    bool ManualEnterReady(PayingState p) => PayCanConfirm(p, CheckoutLogic.PayBlocked(true, _shifts, _shiftId));

    /// <summary>
    /// The cash settlement after rounding: <c>Center</c> is the rounded payable when cash rounding moved this bill,
    /// null when it did not (then the payable stands).
    /// </summary>
    (double? Center, double Correction) RenderRoundedSettlement(PayingState p)
    {
        var f = Figures(p);
        return _method == "cash" && f.Quote?.CashRounding is { } r && r != 0 ? (f.Payable, r) : (null, 0d);
    }

    /// <summary>The quick-cash keys: the exact amount first, then the banknote amounts above it. Keys are
    /// collected into <paramref name="keys"/> so live updates can re-point them without a rebuild.</summary>
    UIElement? QuickCashPresets(bool quickCash, string cur, List<(ToggleButton Key, double Amount)> keys)
    {
        keys.Clear();
        if (!quickCash || _host.State.Value.Paying is not { } p) return null;
        var row = new WrapPanel { Margin = new Thickness(0, 4, 0, 0) };
        for (var i = 0; i < QuickKeyCount; i++)
        {
            var index = i;
            // The click reads the key's amount at press time, so a refreshed amount is the one typed in.
            var key = MoneyUx.QuickKey("", false, "payment-cash-quick-" + i,
                () => { _cash.Text = CashTender.PlainAmount(keys[index].Amount); RenderLive(); });
            keys.Add((key, 0d));
            row.Children.Add(key);
        }
        RefreshQuickPresets(keys, RenderRoundedSettlement(p).Center ?? Figures(p).Payable);
        return row;
    }

    /// <summary>Re-points the quick keys at a due: new amounts and labels, the key matching the typed cash checked,
    /// keys without an amount hidden.</summary>
    void RefreshQuickPresets(List<(ToggleButton Key, double Amount)> keys, double due)
    {
        var cur = _host.State.Value.Paying?.Currency ?? "";
        List<double> amounts = due > 0 ? [Math.Round(due, 2), .. CashTender.QuickOptions(due)] : [];
        var typed = CashTender.Parse(_cash.Text);
        for (var i = 0; i < keys.Count; i++)
        {
            var key = keys[i].Key;
            if (i >= amounts.Count) { key.Visibility = Visibility.Collapsed; continue; }
            var amount = amounts[i];
            keys[i] = (key, amount);
            var label = i == 0 ? PosAppStrings.CashTenderExact : Ux.Price(amount, cur);
            if (!Equals(key.Content, label)) { key.Content = label; System.Windows.Automation.AutomationProperties.SetName(key, label); }
            key.IsChecked = typed is { } t && Math.Abs(t - amount) < 0.005;
            key.Visibility = Visibility.Visible;
        }
    }

    /// <summary>The key of the footer's received line: the field's caption, stable for the sheet's currency —
    /// the line itself is refreshed in place by the cash section's live part.</summary>
    string ReceivedField(string cur) => $"{PosAppStrings.CashTenderReceived} ({cur})";

    /// <summary>The footer's received line of the current form build, bound to this bill. One line per build:
    /// the slot places it and the live part refreshes it.</summary>
    ReceivedLine ReceivedGroup(PayingState p, string cur)
    {
        if (_receivedLine is null || _receivedBuild != _live.Builds)
        {
            _receivedLine = new ReceivedLine(this);
            _receivedBuild = _live.Builds;
        }
        _receivedLine.Bind(p, cur);
        return _receivedLine;
    }

    /// <summary>The key of the terminal line: the method and what the card terminal is doing.</summary>
    object CardTerminalStatusLine(PayingState p) =>
        (_method, p.Order.OrderId, _method == "card" ? _host.CardTerminalState() : CardTerminalStatus.None);

    /// <summary>The lone terminal line: the text, only while the card terminal waits for the card.</summary>
    UIElement? Solo(string text)
    {
        if (_method != "card" || _host.CardTerminalState() != CardTerminalStatus.Waiting) return null;
        var line = Ux.Caption("⏳ " + text);
        line.Margin = new Thickness(0, 0, 0, 6);
        return Ux.Group("payment-card-terminal-awaiting", line, text);
    }

    /// <summary>The ＋ of a split row: that field takes what the due leaves after the other one.</summary>
    void FillMixFrom(bool cash)
    {
        if (_host.State.Value.Paying is not { } p) return;
        double Due() => MixedDue(p);
        if (!cash) { FillMixedRemaining(Due); return; }
        // The cash takes the due less the card the cashier typed; an untouched card follows the rest by itself.
        var card = _mixCardTouched ? CashTender.Parse(MixCard.Text) ?? 0d : 0d;
        MixCash.Text = CashTender.PlainAmount(Math.Max(0, Math.Round(Due() - card, 2)));
    }

    /// <summary>The given lines stacked, the missing ones left out.</summary>
    static UIElement StackOf(IEnumerable<UIElement?> lines)
    {
        var stack = new StackPanel();
        foreach (var line in lines)
            if (line is not null) stack.Children.Add(line);
        return stack;
    }

    /// <summary>The cash-discount note: on another method, a reminder that cash pays the location's discount less.</summary>
    UIElement? DiscountNoteLine(PaySheetFigures f, PayingState p)
    {
        if (p.CashDiscountPercent <= 0 || f.DiscountApplied || _method == "cash") return null;
        var text = "💵 " + PosAppStrings.PosCashDiscount + CheckoutLogic.PercentSuffix(p.CashDiscountPercent);
        var line = Ux.Caption(text);
        line.Margin = new Thickness(0, 8, 0, 0);
        return Ux.Group("payment-cash-discount-note", line, text);
    }

    /// <summary>The footer line with the cash received and the change it gives; empty while the cash gives no change.</summary>
    private sealed class ReceivedLine(PaymentView view) : Border
    {
        private PayingState? _p;
        private string _cur = "";

        public void Bind(PayingState p, string cur)
        {
            var first = _p is null;
            _p = p;
            _cur = cur;
            if (first) Rebind();
        }

        /// <summary>Rebuilds the line from the cash typed now.</summary>
        public ReceivedLine Rebind()
        {
            Child = _p is null ? null : view.CashChangeView(_p, _cur);
            return this;
        }
    }
}
