/*
 * Builds and drives the order-taking screen's command controls: the per-guest payment dialog loop,
 * command bar rows with their overflow sheet, long-press wiring that opens print documents, and
 * the companion action that prints the bill. Command rows are rebuilt from the screen layout and
 * the current command context. The shift and orders handlers compare a snapshot of their inputs
 * with the stored one and queue a re-render only when it changed. Park, payment and sheet actions
 * close any open ticket sheet before handing off.
 */
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using Garvora.Core.Models;
using Garvora.UI.Controls;
using Garvora.Orders.State;
using Garvora.Orders.Taking;
using DravaTra.Catalog;
using DravaTra.App.Session;
using DravaTra.App.Ui;
using DravaTra.App.Strings;
using DravaTra.Money;
using DravaTra.Taking;

namespace DravaTra.App.Screens;

public sealed partial class OrderTakingView
{
    /// <summary>
    /// Opens the guest-pay model for one guest, then loops, rebuilding the dialog from the model's
    /// latest state each pass. The loop ends when state is null or busy, when the dialog is
    /// cancelled (also dismissing the model), after a card confirmation, or after a cash
    /// confirmation that leaves no error.
    /// </summary>
    private async Task GuestPayAsync(OrderSummary order, int guestNo)
    {
        var gp = _shell.Models.GuestPay;
        await gp.OpenAsync(order, guestNo);

        while (true)
        {
            var s = gp.State.Value;
            if (s is null || s.Busy) return;
            // Starts as cash because the dialog's primary button is cash; only the card button's
            // click changes it before the dialog closes.
            var method = "cash";
            var content = Ux.Column(4);
            content.Children.Add(Ux.Group("pos-guest-pay-amount",
                Ux.Text(Ux.Price(s.Amount, s.Currency), "Garvora.Text.Body", null, true, true), null));
            content.Children.Add(Ux.Caption(PosAppStrings.ServiceGuestPayHint));
            if (s.Error is { } err)
                content.Children.Add(Ux.Group("pos-guest-pay-error", Ux.Text(err, "Garvora.Text.Body", null, true, true), null));
            var dlg = new GarvoraDialog
            {
                Title = PosAppStrings.ServiceGuestPayTitle(guestNo.ToString(CultureInfo.CurrentCulture), Ux.Price(s.Amount, s.Currency)),
                Content = content,
                PrimaryText = PosAppStrings.PosPaymentCash,
                PrimaryTestId = Ux.Id("pos-guest-pay-cash"),
                SecondaryTestId = Ux.Id("pos-guest-pay-cancel"),
            }.TestId("pos-guest-pay-dialog");
            if (s.CanCard)
            {
                var card = Ux.Button("💳 " + PosAppStrings.PosPaymentCard, Ux.Id("pos-guest-pay-card"), () =>
                {
                    method = "card";
                    // Closing with true makes ShowAsync report success exactly as the primary
                    // button does, so the card path reaches ConfirmAsync with method already set
                    // to card.
                    dlg.RequestClose(true);
                });
                card.Margin = new(0, 8, 0, 0);
                content.Children.Add(card);
            }
            if (!await GarvoraDialogs.ShowAsync(this, dlg))
            {
                gp.Dismiss();
                return;
            }
            await gp.ConfirmAsync(method);
            // A card confirmation ends the loop without inspecting the resulting state.
            if (method == "card") return;
            // A cash confirmation that produced an error repeats the loop, so the dialog reopens
            // showing the error text.
            if (gp.State.Value is { Error: not null }) continue;
            return;
        }
    }

    private static string RepeatLineText(TicketLine l)
    {
        // The guest suffix is added only when the line carries a guest number; otherwise the
        // summary stands alone.
        return PosRepeatRound.Summary(l) + (l.GuestNo is not { } g ? "" : " · " + PosAppStrings.ServiceRepeatGuest(g.ToString(CultureInfo.CurrentCulture)));
    }

    /// <summary>
    /// Any skip reason besides weight, mark and variant shows the generic unavailable text.
    /// </summary>
    private static string RepeatReasonText(PosRepeatRound.SkipReason r) => r switch
    {
        PosRepeatRound.SkipReason.Weight => PosAppStrings.ServiceRepeatReasonWeight,
        PosRepeatRound.SkipReason.Mark => PosAppStrings.ServiceRepeatReasonMark,
        PosRepeatRound.SkipReason.Variant => PosAppStrings.ServiceRepeatReasonVariant,
        _ => PosAppStrings.ServiceRepeatReasonUnavailable,
    };

    private void Park()
    {
        if (!CanSubmitNow) return;
        TicketSheetView? open = _ticketSheet;
        if (open is not null) _shell.Close(open);
        // The ticket sheet is closed first so it is not left over the screen once the order is
        // parked.
        _taking.Host.ParkAsync(Session.Life);
    }

    private void PayWith(string method)
    {
        if (!CanSubmitNow) return;
        IPosCheckout? checkout = _shell.Checkout;
        // Without a checkout service the payment request is silently ignored.
        if (checkout is null) return;
        TicketSheetView? open = _ticketSheet;
        if (open is not null) _shell.Close(open);
        checkout.CheckoutWith(method);
    }

    private Button CommandButton(PosCommandState c)
    {
        // A positive badge is appended to the label, e.g. badge 3 gives "Label · 3"; zero or
        // negative shows the label alone.
        var b = Ux.Button(CommandLabel(c.Id) + (c.Badge > 0 ? $" · {c.Badge}" : ""),
            CommandTestId(c.Id), () => RunCommand(c.Id), ButtonKind.Normal, c.Enabled);
        b.Margin = new(0, 0, 6, 6);
        b.Padding = new(12, 4, 12, 4);
        WirePrintDocsHold(b, c.Id);
        return b;
    }

    /// <summary>Долгое нажатие на кнопку команды печати открывает список документов.</summary>
    private void WirePrintDocsHold(ButtonBase b, string commandId, Action? before = null)
    {
        // Commands with no print-document kind get no hold gesture at all.
        if (PosPrintDocsModel.KindOfCommand(commandId) is not { } kind) return;
        // The last argument is a predicate reading the session's long-press setting, and the first
        // runs the optional before action, then closes the ticket sheet, then opens the documents
        // view.
        PosTouch.Hold(b, () =>
        {
            before?.Invoke();
            CloseTicketSheet();
            PrintDocsView.Open(_shell, kind);
        }, () => PosPrintDocsModels.LongPressEnabled(Session));
    }

    /// <summary>
    /// Returns null when no layout exists or both zones are empty. The ticket bar is reordered by
    /// the dock plan, and the more button is appended last so the fit row can move commands that do
    /// not fit into its overflow.
    /// </summary>
    private UIElement? CommandRow(string barZone, string moreZone, string moreTestId)
    {
        if (!Scr.HasLayout) return null;
        var ctx = CommandContext();
        IReadOnlyList<PosCommandState> bar = CommandsIn(barZone, ctx);
        if (barZone == "ticketBar") bar = PosTicketDock.Row(bar, DockPlan(ctx));
        IReadOnlyList<PosCommandState> overflow = CommandsIn(moreZone, ctx);
        if (bar.Count == 0 && overflow.Count == 0) return null;

        // Declared before the more button so its click lambda reads row.Overflow at click time,
        // after the row is built; the empty fallback covers a null row.
        PosFitRow? row = null;
        var tightTicket = barZone == "ticketBar" && LinesCompact;
        var more = Ux.Button("⋯ " + PosAppStrings.WinCmdMore, moreTestId,
            () => OpenCommandsSheet(barZone, moreZone, row?.Overflow ?? []), ButtonKind.Normal, true);
        more.Margin = new(0, 0, 6, 6);
        more.Padding = new(12, 4, 12, 4);
        // One line for the menu bar, or for a compact ticket that is not tight; two otherwise. The
        // more button is forced when the overflow zone has commands or precheck sits in the bar.
        row = new PosFitRow
        {
            MaxLines = barZone == "menuBar" || (TicketCompactNow && !tightTicket) ? 1 : 2,
            More = more,
            AlwaysMore = overflow.Count > 0 || bar.Any(c => c.Id == "precheck"),
            KeepIds = FitKeep,
            CenterLines = DesignNow is not null,
        };
        foreach (var c in bar)
        {
            var el = Explain(c, CommandButton(c));
            FaceRow(el, c, barZone);
            // Size and label compaction apply only to elements without a custom face.
            if (tightTicket && !Faced(el))
            {
                SmallCommand(el);
                ShortLabel(el, c);
            }
            if (barZone == "ticketBar" && !Faced(el) && !TicketBarLabels) IconOnlyCommand(el, c);
            if (barZone == "menuBar" && !Faced(el)) MenuBarIconOnly(el, c);
            var cell = PresetChoice(c) ?? el;
            // The key goes on the outer cell so the overflow list reports command ids rather than
            // elements.
            PosFitRow.SetKey(cell, c.Id);
            row.Children.Add(cell);
        }
        // In a tight ticket bar the more button shows only the glyph, while its automation name
        // keeps the full text.
        if (tightTicket)
        {
            SmallCommand(more);
            more.Content = "⋯";
            AutomationName(more, PosAppStrings.WinCmdMore);
        }
        row.Children.Add(more);
        return Ux.Group(barZone == "menuBar" ? "pos-cmd-menu-row" : "pos-cmd-ticket-row", row);
    }

    private static void SmallCommand(UIElement el)
    {
        // Accepts a bare Button or a Border wrapping one; anything else is left untouched. The
        // margin is set on the outermost element.
        if ((el as Button ?? (el as Border)?.Child as Button) is not { } b) return;
        b.SetResourceReference(Control.FontSizeProperty, "Pos.FontSize.Label");
        b.Padding = new(6, 2, 6, 2);
        b.MinHeight = 36;
        if (el is Border border) border.Margin = new(0, 0, 4, 4);
        else b.Margin = new(0, 0, 4, 4);
    }

    private void ShortLabel(UIElement el, PosCommandState c)
    {
        if ((el as Button ?? (el as Border)?.Child as Button) is not { } b) return;
        var full = CommandLabel(c.Id) + (c.Badge > 0 ? $" · {c.Badge}" : "");
        var dense = PosTicketDock.CompactLabel(c.Id, CommandLabel(c.Id), c.Badge, DockTexts);
        // When the compact label equals the full label nothing changes; otherwise the full text is
        // kept as the automation name.
        if (dense == full) return;
        b.Content = dense;
        AutomationName(b, full);
    }

    private void OpenCommandsSheet(string barZone, string zone, IReadOnlyList<string> overflow)
    {
        TicketSheetView? open = _ticketSheet;
        if (open is not null) _shell.Close(open);
        // The provider lambda recomputes the context on every call, listing bar commands that
        // overflowed and then every command of the more zone.
        var gone = overflow.ToHashSet(StringComparer.Ordinal);
        _shell.Open(new PosCommandsSheet(_shell, () =>
        {
            var ctx = CommandContext();
            var list = new List<PosCommandState>(CommandsIn(barZone, ctx).Where(c => gone.Contains(c.Id)));
            list.AddRange(CommandsIn(zone, ctx));
            return list;
        }, CommandLabel, CommandTestId, RunCommand,
            zone == "menuMore" ? "pos-cmd-menu-more-sheet" : "pos-cmd-ticket-more-sheet",
            BillPrintTo(barZone, zone),
            CommandWhy,
            Session.ShowFlash,
            (id, b, close) =>
            {
                ApplySheetFace(id, b, zone);
                // The sheet's close callback is passed as the before action, so the sheet closes
                // before the documents view opens.
                WirePrintDocsHold(b, id, close);
            }),
            "pos-commands-" + zone, SheetPlacement.Right, 380);
    }

    private PosCommandCompanion? BillPrintTo(string barZone, string moreZone)
    {
        var ctx = CommandContext();
        // The companion exists only when precheck is in either zone, and it copies that command's
        // enabled state and explanation.
        var m = Scr.Zone(barZone, ctx).Concat(Scr.Zone(moreZone, ctx)).FirstOrDefault(c => c.Id == "precheck");
        if (m is null) return null;
        return new PosCommandCompanion("precheck", "🖨 " + PosPrintRoutingTexts.For(Session.Locale).PrecheckTo,
            Ux.Id("bill-print-to"), m.Enabled, () =>
        {
            var save = PosBillAutoSave.Needs("precheck", CommandContext());
            BillStep("«Счёт на принтер…»: касание" + (save ? " — сначала сохраняю счёт" : ""));
            // When the bill needs saving first, printing is chained after the save; otherwise the
            // ticket sheet is closed and printing starts at once.
            if (save) Observe(SaveBillThenAsync(() => Observe(PrintTableBillAsync(true), "bill-print-to")), "bill-autosave");
            else { CloseTicketSheet(); Observe(PrintTableBillAsync(true), "bill-print-to"); }
        }, CommandWhy(m));
    }

    /// <summary>
    /// The argument is ignored; a render is queued only when a layout exists.
    /// </summary>
    private void OnCommandInputs<T>(T _) { if (Scr.HasLayout) QueueRender(); }

    private void OnShiftInputs(CashShiftUiState s)
    {
        var now = PosRenderInputs.ShiftCommands(s);
        if (now == _shiftCommandInputs)
        {
            // Even when the snapshot is unchanged, the sell-ready check still runs if called on
            // the UI thread.
            if (Dispatcher.CheckAccess()) PosStartupProbe.CheckSellReady();
            return;
        }
        _shiftCommandInputs = now;
        OnCommandInputs(s);
    }

    private void OnOrdersInputs(OrdersUi u)
    {
        var now = OrdersInputs.Of(u);
        // Exchange stores the new snapshot and returns the previous one atomically; only a
        // non-null previous snapshot that is SameAs the new one skips the render, so the first
        // call always renders.
        if (Interlocked.Exchange(ref _ordersInputs, now) is { } was && was.SameAs(now)) return;
        OnCommandInputs(u);
        OnStaleInputs(u);
    }
}
