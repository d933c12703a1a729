/*
 * Turns theme-owned face data into the live screen's button contents, and wires three command
 * groups: line comps and the staff meal, equal bill splitting, and the kitchen pause. Each group
 * is a PosCommandHandler built from four delegates: facts, label, run and hint. Each run delegate
 * closes the ticket sheet and starts an async flow without awaiting it, so the command returns at
 * once. The flows share _ui, Session and _shell, plus lazily created helpers (_equalPay,
 * _kpClient) that live as long as the view. The kitchen pause also keeps poll bookkeeping in
 * _kpPolling and _kpPolledAt.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text.Json.Nodes;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using Garvora.Core.Models;
using Garvora.Orders.Taking;
using Garvora.UI.Controls;
using DravaTra.App.Session;
using DravaTra.App.Ui;
using DravaTra.Catalog;
using DravaTra.Controller;
using DravaTra.Design.Look;
using DravaTra.Design.Model;
using DravaTra.Host;
using DravaTra.Money;
using DravaTra.Money.Comp;
using DravaTra.OrderLifecycle;
using DravaTra.Service.KitchenPause;
using DravaTra.Taking;
using DravaTra.Icons;

namespace DravaTra.App.Screens;

/// <summary>
/// Order-taking screen: renders the controller's ``TakingUi`` and routes catalog commands through it.
/// </summary>
public sealed partial class OrderTakingView : UserControl
{
    #region Text resolution

    /// <summary>Theme-owned button contents for the live screen, rendered like the study pages (bounded slots).</summary>
    private void ApplyFace(Button b, PosCommandState c, PosCommandFace f)
    {
        // The resolved command text is split into glyph and label only for built-in commands;
        // custom button ids keep the whole text as the label, with no glyph.
        var text = CommandLabel(c.Id);
        string? glyph, label;
        if (!PosCustomButtons.IsId(c.Id)) (glyph, label) = PosDesignHost.SplitGlyph(text);
        else { label = text; glyph = null; }
        if (!PosDesignHost.Changed(f, label)) return;   // nothing visual moved — keep the widget untouched
        var badge = c.Badge > 0 ? " · " + c.Badge : "";    // badges (line counts) are order state, never a style
        var m = f.Metrics;
        // An absent or unparsable icon name yields null, which sends the button down the text-only
        // paths below.
        var iconId = f.Icon is null ? null : (PosIcons.TryParse(f.Icon, out var n) ? (PosIconName?)n : null);
        var text0 = new TextBlock { Text = f.Label + badge, VerticalAlignment = VerticalAlignment.Center };
        if (!m.ShowLabel)    // icon-only: a glyph per command, or a 2-char slice of the label. The label stays for
        {                    //            read-back/a11y — a tile has an AccessibleName too — but out of the picture
            if (iconId is { } icon)
            {
                // The glyph size follows the tile height with a floor of 12: height 48 gives
                // round(17.28) = 17, and height 30 gives round(10.8) = 11, which is raised to 12.
                text0.FontSize = Math.Max(12, Math.Round(m.Height * 0.36));
                // The glyph is built from the label block, and both sit in one Grid, so the
                // collapsed label remains part of the button's content.
                var g = PosActionIcon.Glyph(icon, text0); g.Margin = new Thickness(0);
                text0.Visibility = Visibility.Collapsed;
                b.Content = new Grid { Children = { text0, g } };
            }
            else b.Content = new TextBlock { Text = (glyph ?? f.Label[..Math.Min(2, f.Label.Length)]) + badge, VerticalAlignment = VerticalAlignment.Center };
            // Zero padding and centring apply to both icon-only variants, whether a glyph or a
            // two-character slice fills the tile.
            b.Padding = new Thickness(0); b.HorizontalContentAlignment = HorizontalAlignment.Center;
        }
        else if (iconId is { } ic) b.Content = PosActionIcon.Row(ic, text0);
        else b.Content = (glyph is null ? "" : glyph + " ") + f.Label + badge;
        // VALUES, not family: an unchosen face keeps the OS-native button the day shipped (a configured look ≠ legacy look)
        if (!m.Today)
        {
            // When Width is set, it is applied as both width and height, so the tile becomes a
            // square of that side.
            b.MinHeight = m.Height; b.MinWidth = m.MinWidth;
            if (m.Width is { } side) { b.Width = side; b.Height = side; }
            // Only the horizontal padding is configurable; the vertical padding is fixed at 4.
            if (m.PaddingX > 0) b.Padding = new Thickness(m.PaddingX, 4, m.PaddingX, 4);
            // The 0.001 tolerance leaves a scale of 1 on the inherited font size; for example, a
            // body size of 16 with scale 1.2 gives round(19.2) = 19.
            if (Math.Abs(m.FontScale - 1) > 0.001 && TryFindResource("Pos.FontSize.Body") is double s) b.FontSize = Math.Round(s * m.FontScale);
        }
        // The badge is appended to the accessible name too, so a count of 3 is read as "name · 3".
        var aut = f.AccessibleName + badge;
        AutomationProperties.SetName(b, aut);
        if (f.Tooltip is not null) b.ToolTip = aut;   // override text, else the accessible name is too long to float
        // This non-empty ItemStatus is the marker Faced looks for, so tiles painted here are
        // skipped by the generic repaint.
        AutomationProperties.SetItemStatus(b, PosDesignHost.ItemStatus(f, iconId is not null, label));
    }

    /// <summary>
    /// Accepts either a bare Button or a Border wrapping one; any other element, or a command with
    /// no face in this zone, is left as it is.
    /// </summary>
    private void FaceRow(UIElement el, PosCommandState c, string zone)
    {
        if ((el as Button ?? (el as Border)?.Child as Button) is { } b && FaceOf(c.Id, zone) is { } f) ApplyFace(b, c, f);
    }

    /// <summary>
    /// Only plain Buttons take a face. When the command has no computed state, an enabled state for
    /// the id is used, so the face still renders.
    /// </summary>
    private void ApplySheetFace(string id, System.Windows.Controls.Primitives.ButtonBase b, string zone)
    {
        if (b is not Button w || FaceOf(id, zone) is not { } f) return;   // no face → the OS-native control the day shipped
        ApplyFace(w, PosScreenCommands.State(id, CommandContext()) ?? new PosCommandState(id, true), f);
    }

    // A tile that owns its own face (in EITHER direction) carries a status marker the generic repaint must not
    // overwrite.

    private static bool Faced(UIElement el) =>
        (el as Button ?? (el as Border)?.Child as Button) is { } b &&
        !string.IsNullOrEmpty(AutomationProperties.GetItemStatus(b));

    #endregion Rendering

    #region Comp — staff comps and the staff meal (free merchandise for the house)

    // Two commands (``PosCompCommands``): ``compItem`` comps or uncomps the selected line with a reason,
    // ``staffMealOrder`` opens the staff meal. Past the role's discount cap an approval is required.
    private PosCompTexts CompTexts => PosCompTexts.ForLocale(Session.Locale);

    /// <summary>
    /// The four delegates are, in order, facts, label, run and hint.
    /// </summary>
    private PosCommandHandler CompCommands() => new(CompFacts, CompLabel, CompRun, CompHint);

    /// <summary>
    /// Marks the context as coming from this screen, then lets PosCompCommands add facts derived
    /// from _ui and the currently selected line.
    /// </summary>
    private PosCommandContext CompFacts(PosCommandContext c) => PosCompCommands.WithFacts(c.With("comp.screen", true), _ui, SelectedLine());

    /// <summary>
    /// Returns null for any id other than the two comp commands.
    /// </summary>
    private string? CompLabel(string id) => id switch
    {
        "compItem" => "🆓 " + CompTexts.Comp,
        "staffMealOrder" => "🍱 " + CompTexts.StaffMeal,
        _ => null
    };

    /// <summary>
    /// Hints exist only for the two comp ids; any WhyOff reason not mapped here produces no hint.
    /// </summary>
    private string? CompHint(string id) => id is not ("compItem" or "staffMealOrder") ? null : PosCompCommands.WhyOff(id, CommandContext()) switch
    {
        PosCompCommands.Why.NoLine => CompTexts.CompPickLine,
        PosCompCommands.Why.NeedsNetwork => CompTexts.NeedsNetwork,
        PosCompCommands.Why.Paid => CompTexts.BlockedPaid,
        PosCompCommands.Why.Delivery => CompTexts.BlockedDelivery,
        PosCompCommands.Why.Unsent => CompTexts.UnsentFirst,
        _ => null
    };

    /// <summary>
    /// Returns true only for the ids it owns. The comp flows run unawaited after the ticket sheet
    /// is closed.
    /// </summary>
    private bool CompRun(string id)
    {
        switch (id)
        {
            case "compItem": CloseTicketSheet(); CompItemAsync(); return true;
            case "staffMealOrder": CloseTicketSheet(); StaffMealAsync(); return true;
            default: return false;
        }
    }

    private async Task CompItemAsync()
    {
        var t = CompTexts; var st = SaleTexts;
        var line = SelectedLine();
        // A missing or ineligible selection ends the flow with a flash before any dialog is built.
        if (line is null || !PosLineComp.Eligible(line)) { Session.ShowFlash(t.CompPickLine); return; }
        var comped = PosLineComp.IsComped(line);
        var defaultReason = st.ReasonLabel("reasonComplimentary");
        // An already comped line reopens with its stored "reason" (or empty if none is stored); a
        // fresh comp starts from the complimentary reason label.
        var reasonDefault = comped ? line.LineDiscount?["reason"]?.GetValue<string>() ?? "" : defaultReason;
        // Set only by the Remove button and cleared again by any reason edit or chip pick; it
        // decides whether a confirmed dialog means uncomp or apply.
        var removed = false;
        GarvoraDialog? dlg = null;
        // Fills the "name" and "sum" placeholders; the sum is PosLineComp.Damage for the line,
        // formatted in the order's currency.
        var total = Ux.Caption(PosCompTexts.Fill(PosCompTexts.Fill(t.CompConfirm, "name", line.Name), "sum", Ux.Price(PosLineComp.Damage(line), _ui.Currency)));
        total.TextWrapping = TextWrapping.Wrap;
        var reason = Ux.Input(Ux.Id("pos-comp-item-reason"), t.CompReason, reasonDefault);
        var chips = new System.Windows.Controls.ContentControl { IsTabStop = false };
        chips.Focusable = false;
        // The chip callbacks clear removed and recheck the reason. dlg is assigned further down,
        // before the dialog can be shown or clicked.
        chips.Content = ReasonChips(st.ReasonChips, reason, () => removed = false, () => dlg!.PrimaryEnabled = PosLineComp.Validate(reason.Text) is null);
        // Apply is enabled only while PosLineComp.Validate returns null for the typed reason.
        reason.TextChanged += (_, _) => { removed = false; dlg.PrimaryEnabled = PosLineComp.Validate(reason.Text) is null; };
        var perm = Session.Operator.Value!.Permissions;
        var panel = Ux.Column(8, total, Ux.Labeled(t.CompReason, chips), reason);
        // The over-limit warning is shown up front. {max} is replaced with the role's
        // MaxDiscountPercent, using ordinal matching.
        if (PosLineComp.NeedsApproval(perm)) panel.Children.Add(Ux.Banner(st.DiscountOverLimit.Replace("{max}", PosMenuPeriodLabel(perm.MaxDiscountPercent), StringComparison.Ordinal), BannerTone.Warning, Ux.Id("pos-comp-item-over-limit")));
        if (comped)
        {
            // Remove closes the dialog with a true result, so ShowAsync reports success and the
            // removed branch below runs.
            var remove = Ux.Button("✕ " + t.CompRemove, Ux.Id("pos-comp-item-remove"), () => { removed = true; dlg!.RequestClose(true); }, ButtonKind.Danger);
            remove.Margin = new Thickness(0, 8, 0, 0);
            panel.Children.Add(remove);
        }
        dlg = new GarvoraDialog
        {
            Title = "🆓 " + t.Comp,
            Content = panel,
            PrimaryText = t.CompApply,
            SecondaryText = t.Cancel,
            PrimaryTestId = Ux.Id("pos-comp-item-apply"),
            SecondaryTestId = Ux.Id("pos-comp-item-cancel")
        }.TestId("pos-comp-item-sheet");
        // Cancel returns here with no change made to the line.
        if (!await GarvoraDialogs.ShowAsync(this, dlg)) return;
        // A null rule asks the controller to clear the comp on the line.
        if (removed) { CompFlash(await Ctl.SetLineCompAsync(line.LineId, null), t.CompRemoved); return; }
        // The rule is built from the typed reason and the reason labels; its "reason" value feeds
        // the approval and risk detail.
        var rule = PosLineComp.Rule(reason.Text, st.ReasonLabels);
        var free = rule["reason"]?.GetValue<string>();
        var detail = PosLineComp.Detail(line.Name, free);
        ReceiptApproval? approval = null;
        // Past the role's cap an approval is collected before the comp is applied.
        if (PosLineComp.NeedsApproval(perm))
        {
            // The approval request carries the Discount kind and the line detail; a null approval
            // aborts before SetLineCompAsync is called.
            approval = TakingApprovals.ToTaking(await _shell.Models.Operator.RequestApprovalAsync(ApprovalKind.Discount, detail));
            if (approval is null) return;
        }
        var res = await Ctl.SetLineCompAsync(line.LineId, rule, approval);
        CompFlash(res, t.CompDone);
        // Risk is recorded only for a successful comp at a known location. The order number is
        // included only when positive, formatted with the invariant culture.
        if (res.Ok && _ui.Location is { } loc)
            Ctl.RecordRisk("manual_discount", loc.Id, PosLineComp.Damage(line), detail,
                orderId: _ui.TargetOrder?.OrderId, orderNumber: _ui.TargetOrder?.OrderNumber > 0 ? _ui.TargetOrder.OrderNumber.ToString(CultureInfo.InvariantCulture) : null,
                approval: approval);
    }

    /// <summary>
    /// Maps each outcome to a flash message. A Blocked result picks the delivery text or the paid
    /// text, and an unmapped outcome shows nothing.
    /// </summary>
    private void CompFlash(CompResult res, string done)
    {
        var t = CompTexts;
        var msg = res.Outcome switch
        {
            CompOutcome.Done or CompOutcome.Uncomped => done,
            CompOutcome.Offline => t.NeedsNetwork,
            CompOutcome.Gone => t.CompGone,
            CompOutcome.UnsentFirst => t.UnsentFirst,
            CompOutcome.Blocked => res.Block == StaffMealBlock.Delivery ? t.BlockedDelivery : t.BlockedPaid,
            CompOutcome.Invalid => res.Detail ?? t.SaveError,
            CompOutcome.Failed => string.IsNullOrEmpty(res.Detail) ? t.SaveError : t.SaveError + " (" + res.Detail + ")",
            _ => (string?)null
        };
        if (msg is not null) Session.ShowFlash(msg);
    }

    #endregion Comp — staff comps and the staff meal

    #region Equal split — one bill, n ways

    private EqualSplitTexts Eq => EqualSplitTexts.ForLocale(Session.Locale);

    /// <summary>
    /// Created once and reused by every equal split on this view, so its State carries across runs.
    /// </summary>
    private PosEqualSplitPay EqualPay => _equalPay ??= new PosEqualSplitPay(Session, _shell.Models.Card, _shell.Models.Operator);

    private bool MoneyDue => QrPayFlow.MoneyDue(_ui);

    /// <summary>
    /// Facts add equal.ready and the current money.due; the handler supplies no hint.
    /// </summary>
    private PosCommandHandler EqualSplitCommands() => new(
        (PosCommandContext c) => c.With("equal.ready", true).With("money.due", MoneyDue),
        id => id == "equalSplit" ? "➗ " + Eq.Command : null,
        id =>
        {
            // Only equalSplit is handled; the flow starts unawaited after the ticket sheet closes.
            if (id != "equalSplit") return false;
            CloseTicketSheet();
            EqualSplitAsync();
            return true;
        },
        null);

    /// <summary>
    /// The equal split. The sheet shows how many parts, the amount per part, which part this is and how many
    /// remain; each part is paid by cash or card, and the last part goes through the normal whole-order pay.
    /// </summary>
    private async Task EqualSplitAsync()
    {
        var t = Eq;
        var order = _ui.TargetOrder;
        if (order is null) return;
        // The guards run in order: unsent items, network, pay guard, then the fiscal first entry.
        // Any failure returns before a sheet appears.
        if (QrPayFlow.UnsentNew(_ui)) { Session.ShowFlash(t.Unsent); return; }           // never a fabricated fiscal key
        if (!Session.Network.IsOnline()) { Session.ShowFlash(t.Offline); return; }
        if (_shell.Checkout is PosCheckout pos && !await pos.PayGuardAsync()) return;     // BEFORE the sheet
        if (_shell.Checkout is PosCheckout unlocked && !await unlocked.FiscalFirstEntryAsync(PrecheckEntry.EqualSplit, order)) return;
        var pay = EqualPay;
        // Opens the split with a default part count derived from the order's guest count; if
        // opening fails, no sheet is shown.
        if (!await pay.OpenAsync(order, EqualSplit.DefaultParts(0, order.Guests), t)) return;
        await EqualSplitLoopAsync(pay, t);
    }

    /// <summary>
    /// Each pass builds a new sheet from a snapshot of the pay state. The loop ends on cancel, a
    /// busy state, the last part, a card payment, or a cash payment with no error.
    /// </summary>
    private async Task EqualSplitLoopAsync(PosEqualSplitPay pay, EqualSplitTexts t)
    {
        while (true)
        {
            var ui0 = pay.State.Value;
            if (ui0 is null || ui0.Busy) return;
            // Fixed for the life of this sheet. It picks between the pay-rest and cash primary
            // buttons and decides whether the last-part hint is shown.
            var lastShown = ui0.Last;
            string? action = null;
            var closed = false;
            GarvoraDialog? dlg = null;
            var sheet = Ux.Column(6);
            // For example, with 3 parts, minus asks pay.Want for 2; if accepted, the dialog closes
            // with action "relayout" and the loop rebuilds the sheet with new shares.
            var minus = Ux.Button("−", Ux.Id("pos-equal-split-parts-minus"), () => { if (pay.Want(ui0.Share.Parts - 1, t)) { action = "relayout"; dlg!.RequestClose(false); } });
            var plus = Ux.Button("+", Ux.Id("pos-equal-split-parts-plus"), () => { if (pay.Want(ui0.Share.Parts + 1, t)) { action = "relayout"; dlg!.RequestClose(false); } });
            var countText = Ux.Text("", "Garvora.Text.Body", null, true, true);
            var counter = Ux.Group("pos-equal-split-parts", countText, t.Parts);
            counter.VerticalAlignment = VerticalAlignment.Center;
            counter.Margin = new Thickness(12, 0, 12, 0);
            var shareText = Ux.Text("", "Garvora.Text.Body", null, true, true);
            var indexText = Ux.Caption("");
            var remainingText = Ux.Caption("");
            var errorText = Ux.Text("", "Garvora.Text.Body", null, true, true);
            // The error group is built once but placed in errorSlot only while an error exists.
            var error = Ux.Group("pos-equal-split-error", errorText, null);
            var errorSlot = Ux.Column(0);
            sheet.Children.Add(Ux.Section(t.Parts));
            sheet.Children.Add(Ux.Row(minus, counter, plus));
            sheet.Children.Add(Ux.Section(t.PerPart));
            sheet.Children.Add(Ux.Group("pos-equal-split-share", shareText, null));
            sheet.Children.Add(Ux.Group("pos-equal-split-index", indexText, null));
            sheet.Children.Add(Ux.Group("pos-equal-split-remaining", remainingText, null));
            if (lastShown) sheet.Children.Add(Ux.Group("pos-equal-split-last", Ux.Caption(t.LastPartHint), null));
            sheet.Children.Add(errorSlot);
            dlg = new GarvoraDialog
            {
                Title = t.Title,
                Content = sheet,
                PrimaryText = lastShown ? t.PayRest : t.Cash,
                PrimaryTestId = Ux.Id(lastShown ? "pos-equal-split-pay-rest" : "pos-equal-split-cash"),
                SecondaryTestId = Ux.Id("pos-equal-split-cancel")
            }.TestId("pos-equal-split-dialog");

            // The card button appears only before the last part and when card payment is
            // available; it closes with true and action "card".
            if (!lastShown && ui0.CanCard)
            {
                var card = Ux.Button("💳 " + t.Card, Ux.Id("pos-equal-split-card"), () => { action = "card"; dlg.RequestClose(true); });
                card.Margin = new Thickness(0, 8, 0, 0);
                sheet.Children.Add(card);
            }

            // Updates from the pay state are ignored after the dialog closes, and on a sheet before
            // the last part once the split reaches its last part. The part count, the amounts and
            // the error line are refreshed live.
            void Render(EqualSplitUi? ui)
            {
                if (closed) return;
                if (ui?.Last == true && !lastShown) return;
                if (ui is { Share: var share })
                {
                    // For example, a ShareMinor of 2500 shows as 25 in currency form, and PartOf
                    // receives the share index as n and the part count as count.
                    countText.Text = share.Parts.ToString(CultureInfo.CurrentCulture);
                    shareText.Text = Ux.Price(Minor(share.ShareMinor), ui.Currency);
                    indexText.Text = EqualSplitTexts.Fill(EqualSplitTexts.Fill(t.PartOf, "n", share.Index.ToString(CultureInfo.CurrentCulture)), "count", share.Parts.ToString(CultureInfo.CurrentCulture));
                    remainingText.Text = $"{t.Remaining}: {Ux.Price(Minor(share.RemainingMinor), ui.Currency)}";
                }
                errorText.Text = ui?.Error ?? "";
                // The slot is cleared on every update, so the error group reappears only while
                // Error is non-null.
                errorSlot.Children.Clear();
                if (ui?.Error is not null) errorSlot.Children.Add(error);
            }
            // Renders the snapshot before subscribing, so the sheet is filled when it opens.
            Render(ui0);
            pay.State.Changed += Render;
            bool ok;
            try { ok = await GarvoraDialogs.ShowAsync(this, dlg); }
            finally { closed = true; pay.State.Changed -= Render; }
            dlg.Content = null;                            // detach the sheet
            if (action == "relayout") continue;            // the parts were changed: fresh shares
            if (!ok) { pay.Dismiss(); return; }            // no receipt anywhere; the order stays open

            // The state is read again because it can change while the dialog is open.
            var ui = pay.State.Value;
            if (ui is null || ui.Busy) return;             // a definite answer is already on its way
            if (ui.Last) { pay.Dismiss(); Pay(); return; } // the normal whole-order pay
            if (!await pay.EnsureQuotedAsync(t)) continue; // nothing playable: no gesture was recorded, stay usable
            if (pay.State.Value?.Last == true) continue;   // moved to the last part: its own sheet takes over

            // Any close with a true result other than a card click is taken as the cash button.
            var method = action == "card" ? "card" : "cash";
            await pay.ConfirmAsync(method, t);
            if (method == "card") break;                   // the paying source owns the sale now; never end money twice
            // If a cash confirmation leaves an error, the loop shows the sheet again with that
            // error.
            ui = pay.State.Value;
            if (ui?.Error is null) break;                  // paid
        }
    }

    #endregion Equal split — one bill, n ways

    /// <summary>
    /// Divides minor units by 100: 1250 becomes 12.5.
    /// </summary>
    private static double Minor(long minor) => minor / 100d;

    #region Kitchen pause

    private KitchenPauseClient KpClient => _kpClient ??= KitchenPauseClient.Of(Session.StaffApi);

    private KitchenPauseTexts KpTexts => KitchenPauseTexts.ForLocale(Session.Locale);

    /// <summary>
    /// Prefers the order screen's location and falls back to the session's current location.
    /// </summary>
    private string? KpLocation => _ui.Location?.Id ?? Session.CurrentLocation?.Id;

    private PosCommandHandler KitchenPauseCommands() => new(KpFacts, KpLabel, KpRun, KpHint);

    /// <summary>
    /// Polling runs only for hall admins while online; kp.on is added to the context in every case.
    /// </summary>
    private PosCommandContext KpFacts(PosCommandContext c)
    {
        if (c.CanHallAdmin && c.Online) MaybePollKitchenPause();
        return c.With("kp.on", true);
    }

    /// <summary>
    /// Reads only the client's cached state for the location, so building the label never touches
    /// the network; with no location, the default label is used.
    /// </summary>
    private string? KpLabel(string id)
    {
        if (id != "kitchenPause") return null;
        var loc = KpLocation;
        var state = loc is null ? null : KpClient.Last(loc)?.Item1;
        return KpLabelOf(state, DateTimeOffset.UtcNow);
    }

    /// <summary>
    /// For example, an ExtraPrep state of 15 minutes shows "⏸️ +15′" followed by the until tail
    /// when UntilAt is set.
    /// </summary>
    private string KpLabelOf(PauseState? state, DateTimeOffset now)
    {
        var t = KpTexts;
        return KitchenPauseLogic.LookOf(state, now) switch
        {
            KitchenPauseLogic.Look.Paused => "⏸\uFE0F " + t.StatePaused + KpUntilTail(state!),
            KitchenPauseLogic.Look.ExtraPrep => "⏸\uFE0F +" + state!.ExtraPrepMinutes.ToString(CultureInfo.CurrentCulture) + "′" + KpUntilTail(state),
            _ => "⏸\uFE0F " + t.Cmd
        };
    }

    /// <summary>
    /// The tail is present only when UntilAt is set; the time comes from Clock.
    /// </summary>
    private string KpUntilTail(PauseState s) =>
        s.UntilAt is { } until ? " · " + KitchenPauseTexts.Fill(KpTexts.Until, "t", Clock(until)) : "";

    /// <summary>
    /// The offline text is the only hint this handler gives, and only for kitchenPause.
    /// </summary>
    private string? KpHint(string id) => id == "kitchenPause" ? KpTexts.Offline : null;

    private bool KpRun(string id)
    {
        if (id != "kitchenPause") return false;
        CloseTicketSheet();
        OpenKitchenPauseAsync();
        return true;
    }

    /// <summary>
    /// _kpPolling keeps reads from overlapping, and the KitchenPausePoll interval throttles them.
    /// The timestamp is stamped before the read, so a failed read also waits a full interval.
    /// </summary>
    private void MaybePollKitchenPause()
    {
        if (_kpPolling) return;
        var loc = KpLocation;
        if (loc is null || DateTimeOffset.UtcNow - _kpPolledAt < KitchenPausePoll) return;
        _kpPolling = true;
        _kpPolledAt = DateTimeOffset.UtcNow;
        PollKitchenPauseAsync(loc);
    }

    private async Task PollKitchenPauseAsync(string loc)
    {
        // Cancellation, HTTP and IO failures are swallowed, and the next poll tries again after
        // the interval.
        try
        {
            // The state is captured before the read so the result can be compared with it.
            var before = KpClient.Last(loc)?.Item1;
            if (await KpClient.ReadAsync(loc, DateTimeOffset.UtcNow, Session.Life) is PauseOutcome.Done done && done.State != before)
            {
                var now = DateTimeOffset.UtcNow;
                // A render is queued only when the visible label would change; both labels are
                // computed with the same now.
                if (KpLabelOf(done.State, now) != KpLabelOf(before, now)) QueueRender();
            }
        }
        catch (Exception e) when (e is OperationCanceledException or HttpRequestException or IOException)
        {
        }
        finally
        {
            // The flag is reset in finally, so any exception still allows later polls.
            _kpPolling = false;
        }
    }

    #endregion Kitchen pause
}
