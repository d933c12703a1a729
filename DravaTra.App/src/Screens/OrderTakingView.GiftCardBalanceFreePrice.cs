/*
 * Builds the order-taking screen's money dialogs and command handlers: a read-only gift-card
 * balance check, the fiscal-first pay-confirm command, open-amount items, per-line price overrides
 * and the gift-card load command. Each PosCommandHandler pairs a facts step, which writes keys
 * into the command context, with label, run and hint callbacks keyed by command id. The two
 * free-price dialogs share one pattern. Every edit recomputes a PosFreePrice verdict that drives
 * the refusal banner and the primary button. After the dialog closes, the verdict is checked
 * again, escalated to an approval when it needs a PIN, and only then applied and recorded as a
 * risk event. The balance check and the load command share one lazily created gift-card load
 * model.
 */
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using Garvora.Core.Models;
using Garvora.Orders.Taking;
using DravaTra.App;
using DravaTra.App.Session;
using DravaTra.App.Ui;
using DravaTra.Catalog;
using DravaTra.Controller;
using DravaTra.Host;
using DravaTra.Money;
using DravaTra.Money.FiscalFirst;
using DravaTra.Money.FreePrice;
using DravaTra.Money.GiftCardLoad;
using Garvora.UI.Controls;
using DravaTra.Service.FeatureCommands;
using DravaTra.Scan;
using System.Linq;

namespace DravaTra.App.Screens;

/// <summary>
/// Money commands of the order-taking screen: fiscal-first pay confirmation,
/// open amounts and price overrides, gift-card balance and load.
/// </summary>
public sealed partial class OrderTakingView
{
    // ── Gift-card balance ────────────────────────────────────────────────

    /// <summary>The gift-card balance dialog: reads a card's balance without
    /// changing it.</summary>
    private async Task OpenGiftCardBalanceAsync()
    {
        // Without a location the dialog is not opened at all. The screen's own location wins over
        // the session's current one.
        var location = _ui.Location ?? Session.CurrentLocation;
        if (location is null) return;
        var f = FeatTexts;
        var t = PosGiftCardLoadTexts.ForLocale(Session.Locale);
        // When the location itself carries no currency, the session's per-location currency is
        // used instead. It only affects how the balance is formatted.
        var cur = location.Currency ?? Session.CurrencyOf(location.Id);

        var number = DravaTra.App.Ui.Ux.Input(DravaTra.App.Ui.Ux.Id("pos-giftcard-balance-number"),
            f.GcNumber, maxLength: 40);
        var result = new ContentControl { IsTabStop = false, Focusable = false };
        // Guards against overlapping reads. It is set while a lookup is in flight, so keystrokes
        // and presses arriving meanwhile are dropped, and the finally block picks up the latest
        // text instead.
        var checking = false;
        // Declared before assignment so the click lambda can refer to CheckAsync, which in turn
        // disables and re-enables this same button.
        Button check = null!;
        check = DravaTra.App.Ui.Ux.Button(f.GcCheck, DravaTra.App.Ui.Ux.Id("pos-giftcard-balance-check"),
            () => _ = CheckAsync(), DravaTra.App.Ui.ButtonKind.Primary, false);
        check.Margin = new Thickness(8, 0, 0, 0);
        var from = new DockPanel { LastChildFill = true };
        DockPanel.SetDock(check, Dock.Right);
        from.Children.Add(check);
        from.Children.Add(number);
        // Every edit triggers a lookup, so a scanned number is checked without pressing anything;
        // incomplete input just clears the result area.
        number.TextChanged += (_, _) => _ = CheckAsync();
        number.PreviewKeyDown += (_, e) =>
        {
            // Enter goes through the same guards as typing, so it cannot start a second read while
            // one is running.
            if (e.Key == System.Windows.Input.Key.Enter) _ = CheckAsync();
        };

        var body = DravaTra.App.Ui.Ux.Column(10);
        body.Children.Add(DravaTra.App.Ui.Ux.Labeled(f.GcNumber, from));
        var hint = DravaTra.App.Ui.Ux.Caption(f.GcReadOnly);
        hint.TextWrapping = TextWrapping.Wrap;
        body.Children.Add(hint);
        body.Children.Add(result);

        var dlg = new GarvoraDialog
        {
            Title = f.GiftCardBalance,
            Content = body,
            PrimaryText = f.Close,
            ShowSecondary = false,
            PrimaryTestId = DravaTra.App.Ui.Ux.Id("pos-giftcard-balance-close"),
        };
        dlg.TestId("pos-giftcard-balance-modal");
        // Focus the number field once the dialog is up so the cashier can
        // scan straight into it.
        Dispatcher.BeginInvoke(() => number.Focus());
        // Only a close button is offered, so the dialog's result is ignored; all lookups run from
        // the field's events while it is open.
        await GarvoraDialogs.ShowAsync(this, dlg);

        async Task CheckAsync()
        {
            // Also skips while the shared load model is busy, so a balance read never overlaps a
            // gift-card load operation.
            if (checking || GcLoad.Busy.Value) return;
            // The previous result is cleared before parsing, so a stale balance never stays under
            // a changed number.
            result.Content = null;
            result.IsTabStop = false;
            result.Focusable = false;
            // A null parse with a problem message shows an error box; a null parse without a
            // message leaves the area empty.
            var parsed = PosGiftCardLoadParse.Check(number.Text, out var problem);
            // No line below the field before a valid read — the cashier is
            // still typing or has entered a faulty code.
            if (parsed is null)
            {
                if (problem is not null)
                    result.Content = DravaTra.App.Ui.Ux.Group("pos-giftcard-balance-problem",
                        MoneyUx.ToneBox(
                            DravaTra.App.Ui.Ux.Text(problem, "Garvora.Text.Body", wrap: true, bold: true),
                            BannerTone.Error),
                        problem);
                return;
            }

            checking = true;
            check.IsEnabled = false;
            // Snapshot of the text this lookup is for, compared after the await to tell whether
            // the cashier typed or scanned something new meanwhile.
            var read = number.Text;
            try
            {
                var r = await GcLoad.CheckAsync(parsed.CardNumber);
                // A number changed during the read gets its own read below.
                if (number.Text != read) return;
                // A null outcome is shown as the no-session message; otherwise the outcome subtype
                // decides what appears below the field.
                if (r is null)
                    result.Content = DravaTra.App.Ui.Ux.Group("pos-giftcard-balance-no-session",
                        MoneyUx.ToneBox(
                            DravaTra.App.Ui.Ux.Text(t.NoSession, "Garvora.Text.Body", wrap: true, bold: true),
                            BannerTone.Error),
                        t.NoSession);
                else if (r is PosGiftCardLoadModel.Outcome.Ok ok)
                    result.Content = BalanceBox(f, ok.Result, cur);
                else if (r is PosGiftCardLoadModel.Outcome.Refused re)
                    MoneyUx.RefusedBanner(result, LoadRefusalNames.Message(re.Reason,
                        f.LoadWire, f.LoadPosControl, f.LoadFiscalAsk, f.LoadFiscalOff,
                        f.LoadRefused, f.LoadRefusedDaily, f.LoadLimit,
                        f.LoadLast4Mismatch, f.LoadUnsupported), t);
                else if (r is PosGiftCardLoadModel.Outcome.Sold sold)
                    MoneyUx.SoldBanner(result, f.GcBalanceLine(sold.BalanceMinor, cur),
                        MoneyUx.DetailLines(sold.CardLastFour, null, null, null));
                else if (r is PosGiftCardLoadModel.Outcome.Failed fa)
                    result.Content = DravaTra.App.Ui.Ux.Group("pos-giftcard-balance-failed",
                        MoneyUx.ToneBox(
                            DravaTra.App.Ui.Ux.Text(LoadRefusalNames.FailureMessage(fa.Failure, t),
                                "Garvora.Text.Body", wrap: true, bold: true),
                            BannerTone.Error),
                        LoadRefusalNames.FailureMessage(fa.Failure, t));
            }
            finally
            {
                // Runs even after the early return above, so the flag and button are always
                // restored. If the text moved on during the read, one new lookup starts for the
                // current text, for example a number scanned while an earlier read was pending.
                checking = false;
                check.IsEnabled = true;
                if (number.Text != read) _ = CheckAsync();
            }
        }
    }

    /// <summary>The balance in one success-toned box: the card line and the
    /// amount.</summary>
    private static UIElement BalanceBox(PosFeatureCommandsTexts t,
        PosFeatureCommands.BalanceOutcome.Ok ok, string cur)
    {
        var body = new StackPanel();
        var balanceLine = PosFeatureCommandsTexts.Fill(t.GcBalanceOf, "last4", ok.Last4);
        body.Children.Add(DravaTra.App.Ui.Ux.Text(balanceLine, "Garvora.Text.Body", null, false, true));
        // The balance arrives in minor units and is divided by 100 for display. For example, 2550
        // becomes 25.5 before it is formatted in the location currency.
        var amountLine = DravaTra.App.Ui.Ux.Price(ok.BalanceMinor / 100.0, cur);
        body.Children.Add(DravaTra.App.Ui.Ux.Text(amountLine, "Garvora.Text.Title", null, false, true));
        // The group also receives both lines joined into one text, card line first, then the
        // amount.
        return DravaTra.App.Ui.Ux.Group("pos-giftcard-balance-result",
            MoneyUx.ToneBox(body, BannerTone.Success), balanceLine + ": " + amountLine);
    }

    // ── Fiscal-first ─────────────────────────────────────────────────────

    /// <summary>The fiscal-first payment still awaited for the target order,
    /// if any.</summary>
    private FiscalFirstPending? FiscalFirstAwaitingHere
    {
        get
        {
            // Returns null when there is no target order. Otherwise the controller is asked by
            // location and order id, so the answer follows whichever order the screen is on.
            var order = _ui.TargetOrder;
            if (order is null) return null;
            return Ctl.FiscalFirstAwaitingOf(order.LocationId, order.OrderId);
        }
    }

    private PosCommandHandler FiscalFirstCommands()
    {
        // The facts mark the screen and whether a payment awaits. The run step accepts only the
        // pay-confirm id, and only while a fiscal-first payment is still pending; it then starts
        // Pay. Any other id returns false.
        return new PosCommandHandler(
            c => c.With("payConfirmReceived.screen", true)
                  .With("payConfirmReceived.awaiting", FiscalFirstAwaitingHere is not null),
            id => PosFiscalFirstCommands.Label(id, PosFiscalFirstTexts.ForLocale(Session.Locale)),
            id =>
            {
                if (id != "payConfirmReceived" || FiscalFirstAwaitingHere is null) return false;
                Pay();
                return true;
            },
            id => PosFiscalFirstCommands.Hint(id, PosFiscalFirstTexts.ForLocale(Session.Locale)));
    }

    // ── Free price: open amount and price override ───────────────────────

    private PosFreePriceTexts FreePriceTexts => PosFreePriceTexts.ForLocale(Session.Locale);

    private PosFreePriceSettings FreePriceNow
    {
        get
        {
            var settings = Session.TakingSettings;
            var location = _ui.Location ?? Session.CurrentLocation;
            // Settings are read fresh on each access, for the screen's location or else the
            // session's, so a setting change shows up on the next dialog or facts refresh.
            return settings.FreePriceOf(location?.Id);
        }
    }

    private PosCommandHandler FreePriceCommands()
    {
        // The hint uses the cached command context, or an empty one when none is cached, together
        // with the refusal for the currently selected line.
        return new PosCommandHandler(
            FreePriceFacts,
            id => PosFreePriceCommands.Label(id, FreePriceTexts),
            RunFreePrice,
            id => PosFreePriceCommands.Hint(id, CommandContextCache ?? new PosCommandContext(),
                FreePriceTexts, FreePriceLineRefusal()));
    }

    /// <summary>The selected line when its price may be changed: not a
    /// companion line, not cancelled or rejected.</summary>
    private TicketLine? FreePriceLine()
    {
        // Companion lines and lines in cancelled or rejected status are excluded. Any other
        // status, including none, keeps the line usable.
        var line = SelectedLine();
        var usable = line is not null && !line.IsCompanion;
        if (usable)
        {
            var status = line!.WorkflowStatus;
            usable = !(status == "cancelled" || status == "rejected");
        }
        return usable ? line : null;
    }

    private string? FreePriceLineRefusal()
    {
        var line = FreePriceLine();
        // With no usable line there is no line-specific refusal; the missing line is reported
        // through the freePrice.line fact instead.
        if (line is null) return null;
        return PosFreePrice.LineRefusal(PosOrderController.PriceLineOf(line));
    }

    private PosCommandContext FreePriceFacts(PosCommandContext c)
    {
        var s = FreePriceNow;
        var line = FreePriceLine();
        // Each key is recomputed from the current settings and selection whenever facts are
        // gathered. lineBlocked is true only when a usable line exists and PosFreePrice refuses
        // its price state.
        return c.With("freePrice.screen", true)
            .With("freePrice.openAmount", s.OpenAmount)
            .With("freePrice.priceOverride", s.PriceOverride)
            .With("freePrice.locked", Ctl.FreePriceOrderState().Locked)
            .With("freePrice.line", line is not null)
            .With("freePrice.lineBlocked", line is not null
                && PosFreePrice.LineRefusal(PosOrderController.PriceLineOf(line)) is not null);
    }

    private bool RunFreePrice(string id)
    {
        switch (id)
        {
            case "openAmountItem":
                // The ticket sheet is closed first. The dialog task is started without awaiting,
                // so the command reports handled at once while the dialog runs.
                CloseTicketSheet();
                OpenAmountAsync(null);
                return true;
            case "linePriceOverride":
                CloseTicketSheet();
                var line = FreePriceLine();
                // Without a usable selected line the cashier is told to pick one instead of seeing
                // the dialog; the command still counts as handled.
                if (line is null)
                    Session.ShowFlash(FreePriceTexts.PickLine);
                else
                    PriceOverrideAsync(line.LineId);
                return true;
            default:
                return false;
        }
    }

    /// <summary>The current operator's free-price rights: the operator's own
    /// permissions, else those of the signed-in role.</summary>
    private FreePriceOperator FreePriceOperator()
    {
        var state = Session.Operator.Value;
        // Role permissions are derived only when no operator is set and the signed-in user has a
        // non-empty role. An operator without permissions of its own therefore yields null.
        var permissions = state.Permissions
            ?? (state.Operator is null && Session.Me.Value?.Role is { Length: > 0 } role
                ? PosPermissions.Of(role, Session.Permissions)
                : null);
        // The subject follows the same order: the operator first, then the signed-in user.
        var sub = state.Operator?.Sub ?? Session.Me.Value?.Sub;
        return Ctl.FreePriceOperatorOf(permissions, sub);
    }

    /// <summary>The reason picker and free-text field shared by the
    /// free-price dialogs.</summary>
    private (UIElement, Func<string?>, TextBox) FreePriceReasons(PosFreePriceSettings s, string prefix,
        Action changed, string? initial = null)
    {
        var t = FreePriceTexts;
        // An initial reason is kept only if the settings list it. For example, the no_card preset
        // from the open-amount dialog is dropped when the location's reasons lack it.
        var code = initial != null && s.Reasons.Contains(initial) ? initial : null;
        var holder = new ContentControl { IsTabStop = false, Focusable = false };
        var text = DravaTra.App.Ui.Ux.Input(DravaTra.App.Ui.Ux.Id(prefix + "-reason-text"),
            t.ReasonText, "", false, false, 200);
        Render();
        text.TextChanged += (_, _) => changed();
        // Returns the picker host, a getter for the current reason code and the free-text box. The
        // getter reads the captured code, so it reflects the latest toggle.
        return (holder, () => code, text);

        void Render()
        {
            var row = new WrapPanel();
            foreach (var reason in s.Reasons)
            {
                var r = reason;
                var button = DravaTra.App.Ui.Ux.Button(t.ReasonLabel(r),
                    DravaTra.App.Ui.Ux.Id(prefix + "-reason-" + r),
                    () =>
                    {
                        // Clicking the selected reason clears it, and clicking another one selects
                        // it. With code a, pressing a gives null and pressing b gives b.
                        code = code == r ? null : r;
                        // The whole row is rebuilt so the Primary highlight moves to the new
                        // choice; changed then lets the dialog recompute its verdict.
                        Render();
                        changed();
                    },
                    r == code ? DravaTra.App.Ui.ButtonKind.Primary : DravaTra.App.Ui.ButtonKind.Normal, false);
                button.Margin = new Thickness(0, 0, 6, 6);
                row.Children.Add(button);
            }
            holder.Content = row;
        }
    }

    private UIElement FreePriceRefusalBanner(string code, PosFreePriceSettings s, string prefix)
    {
        var t = FreePriceTexts;
        // Unknown refusal codes fall back to the feature-off text.
        var text = t.RefusalText(code) ?? t.RefusalFeatureOff;
        if (code == "amount.limit")
        {
            var max = s.MaxAmount is double m ? DravaTra.App.Ui.Ux.Price(m, _ui.Currency) : "";
            // When the settings have no maximum, the placeholder is filled with an empty string,
            // and any leftover " ()" is removed so the sentence does not end in empty brackets.
            text = PosFreePriceTexts.Fill(text, "max", max).Replace(" ()", "", StringComparison.Ordinal);
        }
        return DravaTra.App.Ui.Ux.Banner(text, BannerTone.Error, DravaTra.App.Ui.Ux.Id(prefix + "-refusal"));
    }

    /// <summary>Adds an item sold at a typed amount, also for an unknown
    /// scanned barcode.</summary>
    private async Task OpenAmountAsync(string? barcode = null)
    {
        var loc = _ui.Location ?? Session.CurrentLocation;
        if (loc is null) return;
        var t = FreePriceTexts;
        var s = FreePriceNow;
        // The feature switch is checked before any dialog is built; with open amount disabled,
        // only the feature-off refusal is flashed.
        if (!s.OpenAmount)
        {
            Session.ShowFlash(t.RefusalFeatureOff);
            return;
        }
        var op = FreePriceOperator();
        // The id is allocated once, before the dialog, so every verdict computed while typing and
        // the finally added line share it.
        var lineId = Ctl.NewFreePriceLineId();
        var unknown = barcode == null ? null : PosBarcodeUnknownTexts.ForLocale(Session.Locale);
        // For an unknown barcode, the default name embeds the scanned code and the reason is
        // preset to no_card. Otherwise the configured open-amount name or the localized default is
        // used. The default also becomes the label when the name field is left blank.
        var defaultName = unknown is null
            ? s.OpenAmountName ?? t.DefaultName
            : PosBarcodeUnknownTexts.Fill(unknown.SellName, "code", barcode!);
        // Computed once from the location's country and carried in every input built for the
        // verdict.
        var ruMarking = RuMarking.IsRuMarkingCountry(loc.Country);

        var refusal = new ContentControl { IsTabStop = false, Focusable = false };
        var amount = DravaTra.App.Ui.Ux.Input(DravaTra.App.Ui.Ux.Id("pos-open-amount-amount"),
            t.Amount, "", false, true, 12);
        var qty = DravaTra.App.Ui.Ux.Input(DravaTra.App.Ui.Ux.Id("pos-open-amount-qty"),
            t.Qty, "1", true, false, 4);
        var name = DravaTra.App.Ui.Ux.Input(DravaTra.App.Ui.Ux.Id("pos-open-amount-name"),
            defaultName, "", false, false, 80);
        GarvoraDialog? dlg = null;
        (UIElement, Func<string?>, TextBox) reasons = default;
        // reasons is set to default on the line above because passing Refresh as a delegate here
        // requires every variable it captures to be definitely assigned, reasons included.
        reasons = FreePriceReasons(s, "pos-open-amount", Refresh, barcode == null ? null : "no_card");
        amount.TextChanged += (_, _) => Refresh();
        qty.TextChanged += (_, _) => Refresh();

        var body = DravaTra.App.Ui.Ux.Column(8,
            DravaTra.App.Ui.Ux.Labeled(t.Amount, amount),
            DravaTra.App.Ui.Ux.Labeled(t.Qty, qty),
            DravaTra.App.Ui.Ux.Labeled(t.Name, name),
            DravaTra.App.Ui.Ux.Labeled(t.Reason, reasons.Item1),
            DravaTra.App.Ui.Ux.Labeled(t.ReasonText, reasons.Item3),
            refusal);
        // The PIN note appears when the operator lacks the open-amount right or the settings
        // demand a PIN every time. The actual requirement still comes from the verdict.
        if (!op.CanOpenAmount || s.PinAlways)
            body.Children.Add(DravaTra.App.Ui.Ux.Caption(t.PinNote));

        // The add button starts disabled and turns on only when Refresh finds the input
        // acceptable, outright or with a PIN, so a first edit is needed to enable it.
        dlg = new GarvoraDialog
        {
            Title = unknown is not null
                ? "✏\uFE0F " + unknown.SellByPrice + " · " + barcode
                : "✏\uFE0F " + t.OpenAmount,
            Content = body,
            PrimaryText = t.Add,
            SecondaryText = t.Cancel,
            IsPrimaryEnabled = false,
            PrimaryTestId = DravaTra.App.Ui.Ux.Id("pos-open-amount-add"),
            SecondaryTestId = DravaTra.App.Ui.Ux.Id("pos-open-amount-cancel"),
        }.TestId("pos-open-amount-modal");
        // Keeps the dialog open on a refused input. A verdict that only needs a PIN still lets it
        // close, since the approval is requested afterwards.
        dlg.BeforePrimary = () =>
        {
            var v = Verdict(null);
            return v.Ok || v.NeedsPin;
        };
        Dispatcher.BeginInvoke(() => amount.Focus());
        if (!await GarvoraDialogs.ShowAsync(this, dlg)) return;

        // The verdict is recomputed from the final field values instead of relying on the last
        // Refresh.
        var verdict = Verdict(null);
        ReceiptApproval? approval = null;
        var label = string.IsNullOrWhiteSpace(name.Text) ? defaultName : name.Text.Trim();
        var input = Input(null);
        if (verdict.NeedsPin)
        {
            // The approval prompt shows the line total, with quantities below 1 counted as 1.
            // Amount 2.5 with qty 3 gives 7.5, and qty 0 gives 2.5.
            var what = label + " · " + DravaTra.App.Ui.Ux.Price(
                PosFreePrice.Round2(input.Amount * Math.Max(1, input.Qty)), _ui.Currency);
            // A missing approval aborts. A granted one re-checks the input with the approver's
            // subject, so the verdict can now pass.
            approval = TakingApprovals.ToTaking(await _shell.Models.Operator.RequestApprovalAsync(
                ApprovalKind.FreePrice, t.OpenAmount + ": " + what));
            if (approval is null) return;
            verdict = Verdict(new FreePriceApprover(approval.BySub, true));
        }
        if (!verdict.Ok)
        {
            Session.ShowFlash(t.RefusalText(verdict.Refusal) ?? t.RefusalFeatureOff);
            return;
        }
        // If the controller does not add the line, nothing is recorded and no toast is shown.
        if (!Ctl.AddOpenAmountLine(verdict, label, reasons.Item3.Text, PosFreePrice.TaxProfileOf(s))) return;
        Ctl.RecordFreePriceRisk(verdict, label, approval, reasons.Item3.Text);
        // The toast shows the amount of the verdict's first risk event.
        Session.ShowFlash(PosFreePriceTexts.Fill(t.AddedToast, "amount",
            DravaTra.App.Ui.Ux.Price(verdict.RiskEvents[0].Amount, _ui.Currency)));

        // Builds the input from the live field texts each time, so Refresh and the final check see
        // exactly what is typed. The approver is null except after a PIN approval.
        OpenAmountInput Input(FreePriceApprover? approver) => new OpenAmountInput(
            lineId, PosFreePrice.ParseMoney(amount.Text), PosFreePrice.ParseQty(qty.Text), name.Text,
            reasons.Item2(), reasons.Item3.Text, barcode, ruMarking, approver);

        FreePriceVerdict Verdict(FreePriceApprover? approver) =>
            PosFreePrice.CheckOpenAmount(Input(approver), s, op, loc.Id);

        void Refresh()
        {
            var v = Verdict(null);
            // The banner shows only for a real refusal. An acceptable input, one that just needs a
            // PIN, or a verdict without a refusal code leaves it empty.
            refusal.Content = v.Ok || v.NeedsPin || v.Refusal is null
                ? null
                : FreePriceRefusalBanner(v.Refusal, s, "pos-open-amount");
            // The primary button follows the same rule as BeforePrimary.
            if (dlg is not null) dlg.IsPrimaryEnabled = v.Ok || v.NeedsPin;
        }
    }

    /// <summary>Changes the price of one ticket line, or resets an earlier
    /// override to the base price.</summary>
    private async Task PriceOverrideAsync(string lineId)
    {
        // The line is looked up again by id; if it is no longer on the ticket, the call does
        // nothing.
        var line = _ui.Lines.FirstOrDefault(l => l.LineId == lineId);
        if (line is null) return;
        var t = FreePriceTexts;
        var s = FreePriceNow;
        var cur = _ui.Currency;
        var op = FreePriceOperator();
        var state = PosOrderController.PriceLineOf(line);
        // A line whose price state is refused never gets the dialog. The flash shows the refusal
        // text, or the pick-line text when the code has none.
        var lineRefusal = PosFreePrice.LineRefusal(state);
        if (lineRefusal != null)
        {
            Session.ShowFlash(t.RefusalText(lineRefusal) ?? t.PickLine);
            return;
        }
        // Shown for reference in the dialog and restored into the field by Reset.
        var basePrice = PosFreePrice.BasePrice(state);

        var refusal = new ContentControl { IsTabStop = false, Focusable = false };
        // Prefilled with the current item price. The 0.## format drops trailing zeros, so 12.50
        // shows as 12.5 and 3.00 as 3.
        var price = DravaTra.App.Ui.Ux.Input(DravaTra.App.Ui.Ux.Id("pos-price-override-price"), t.NewPrice,
            line.ItemPrice.ToString("0.##", CultureInfo.InvariantCulture), false, true, 12);
        var delta = DravaTra.App.Ui.Ux.Text("", "Garvora.Text.Body", null, true, true);
        // Set only by the reset button; from then on it is passed in every input built for the
        // verdict.
        var reset = false;
        GarvoraDialog? dlg = null;
        (UIElement, Func<string?>, TextBox) reasons = default;
        reasons = FreePriceReasons(s, "pos-price-override", Refresh, null);
        price.TextChanged += (_, _) => Refresh();

        var caption = DravaTra.App.Ui.Ux.Caption(line.Name);
        var baseBox = DravaTra.App.Ui.Ux.Group("pos-price-override-base",
            DravaTra.App.Ui.Ux.Text(
                PosFreePriceTexts.Fill(t.BasePrice, "price", DravaTra.App.Ui.Ux.Price(basePrice, cur)),
                "Garvora.Text.Body", null, false, true),
            null);
        var body = DravaTra.App.Ui.Ux.Column(8,
            caption,
            baseBox,
            DravaTra.App.Ui.Ux.Labeled(t.NewPrice, price),
            delta,
            DravaTra.App.Ui.Ux.Labeled(t.Reason, reasons.Item1),
            DravaTra.App.Ui.Ux.Labeled(t.ReasonText, reasons.Item3),
            refusal);
        // Reset is offered only when the line already carries an override.
        if (line.PriceOverride != null)
        {
            var resetButton = DravaTra.App.Ui.Ux.Button("↺ " + t.ResetPrice,
                DravaTra.App.Ui.Ux.Id("pos-price-override-reset"), Reset,
                DravaTra.App.Ui.ButtonKind.Normal, true);
            resetButton.Margin = new Thickness(0, 4, 0, 0);
            body.Children.Add(resetButton);
        }
        if (!op.CanPriceOverride || s.PinAlways)
            body.Children.Add(DravaTra.App.Ui.Ux.Caption(t.PinNote));

        dlg = new GarvoraDialog
        {
            Title = "🏷\uFE0F " + t.PriceOverride,
            Content = body,
            PrimaryText = t.Apply,
            SecondaryText = t.Cancel,
            PrimaryTestId = DravaTra.App.Ui.Ux.Id("pos-price-override-apply"),
            SecondaryTestId = DravaTra.App.Ui.Ux.Id("pos-price-override-cancel"),
        }.TestId("pos-price-override-modal");
        dlg.BeforePrimary = () =>
        {
            var v = Verdict(null);
            return v.Ok || v.NeedsPin;
        };
        // Refresh runs before showing, so the delta text and the apply button already reflect the
        // prefilled price.
        Refresh();
        // Focusing and selecting the price lets typing replace the prefilled value.
        Dispatcher.BeginInvoke(() =>
        {
            price.Focus();
            price.SelectAll();
        });
        if (!await GarvoraDialogs.ShowAsync(this, dlg)) return;

        var verdict = Verdict(null);
        ReceiptApproval? approval = null;
        var newPrice = Input(null).Price;
        if (verdict.NeedsPin)
        {
            approval = TakingApprovals.ToTaking(await _shell.Models.Operator.RequestApprovalAsync(
                ApprovalKind.FreePrice,
                t.PriceOverride + ": " + line.Name + " · " + DravaTra.App.Ui.Ux.Price(newPrice, cur)));
            if (approval is null) return;
            verdict = Verdict(new FreePriceApprover(approval.BySub, true));
        }
        if (!verdict.Ok)
        {
            Session.ShowFlash(t.RefusalText(verdict.Refusal) ?? t.RefusalFeatureOff);
            return;
        }

        var operatorState = Session.Operator.Value;
        // Same permission lookup as FreePriceOperator, repeated here to decide on a discount
        // approval.
        var permissions = operatorState.Permissions
            ?? (operatorState.Operator is null && Session.Me.Value?.Role is { Length: > 0 } role
                ? PosPermissions.Of(role, Session.Permissions)
                : null);
        // A price cut may also need a discount approval. It is asked for only when no PIN approval
        // was taken, the direction is down, permissions are known and they require approval at
        // this percentage. With null permissions the step is skipped.
        if (approval is null && verdict.Direction == "down" && permissions is not null
            && PosPermissions.DiscountNeedsApproval(permissions, verdict.Percent))
        {
            approval = TakingApprovals.ToTaking(await _shell.Models.Operator.RequestApprovalAsync(
                ApprovalKind.Discount, PosFreePrice.PercentText(verdict.Percent) + "% · " + line.Name));
            if (approval is null) return;
            verdict = Verdict(new FreePriceApprover(approval.BySub, true));
            // If the re-check fails after the discount approval, the change is dropped without a
            // message.
            if (!verdict.Ok) return;
        }

        // The controller applies the verdict with any approval. A failed result is reported
        // through CompFlash, and no risk event is recorded.
        var comp = await Ctl.SetLinePriceAsync(verdict, approval);
        if (!comp.Ok)
        {
            CompFlash(comp, t.ChangedToast);
            return;
        }
        // The risk text joins the line name, the price shown in the dialog and the new price with
        // an arrow.
        Ctl.RecordFreePriceRisk(verdict,
            line.Name + " · " + DravaTra.App.Ui.Ux.Price(line.ItemPrice, cur) + "→" + DravaTra.App.Ui.Ux.Price(newPrice, cur),
            approval, reasons.Item3.Text);
        Session.ShowFlash(t.ChangedToast);

        PriceOverrideInput Input(FreePriceApprover? approver) => new PriceOverrideInput(
            lineId, PosFreePrice.ParseMoney(price.Text), reset, reasons.Item2(), reasons.Item3.Text, approver);

        FreePriceVerdict Verdict(FreePriceApprover? approver) =>
            PosFreePrice.CheckPriceOverride(state, Input(approver), s, op);

        void Refresh()
        {
            var v = Verdict(null);
            // Shows the direction and size of the change: a down verdict renders a minus sign, the
            // percent text and %. No direction leaves it blank.
            delta.Text = v.Direction is null
                ? ""
                : (v.Direction == "down" ? "−" : "+") + PosFreePrice.PercentText(v.Percent) + "% · " + t.NewPrice;
            refusal.Content = v.Ok || v.NeedsPin || v.Refusal is null
                ? null
                : FreePriceRefusalBanner(v.Refusal, s, "pos-price-override");
            if (dlg is not null) dlg.IsPrimaryEnabled = v.Ok || v.NeedsPin;
        }

        void Reset()
        {
            // If the field already holds the base price, no change event fires, so Refresh is also
            // called directly below.
            reset = true;
            price.Text = basePrice.ToString("0.##", CultureInfo.InvariantCulture);
            Refresh();
        }
    }

    // ── Gift-card load ───────────────────────────────────────────────────

    private PosGiftCardLoadModel GcLoad =>
        _gcLoad ??= new PosGiftCardLoadModel(Session, _shell.Models.Shift, _shell.Models.Card, _shell.Models.Operator);

    private PosGiftCardLoadTexts GcLoadTexts => PosGiftCardLoadTexts.ForLocale(Session.Locale);

    private PosCommandHandler GiftCardLoadCommands()
    {
        // The busy fact reads the model only if it already exists, so gathering facts never
        // creates it; before first use the command counts as not busy.
        return new PosCommandHandler(
            c => c.With("giftCardLoad.on", true).With("giftCardLoad.busy", _gcLoad?.Busy.Value ?? false),
            id => id == "giftCardLoad" ? "💳 " + GcLoadTexts.Command : null,
            id =>
            {
                // Only the giftCardLoad id is handled. The run step closes the ticket sheet and
                // starts the load dialog without awaiting, and no hint is supplied.
                if (id != "giftCardLoad") return false;
                CloseTicketSheet();
                OpenGiftCardLoadAsync();
                return true;
            },
            null);
    }
}
