/*
 * RefreshTicketBody rebuilds the active ticket's body on every refresh. It keeps one
 * TicketBodyParts, refills its Head, Empty, Lines, Mid, Notes and Tail slots, and returns the same
 * Root each time. Helpers such as ComboSuggestBanner, HandoffBlock and GuestAllergyBlock return
 * null when they have nothing to show, and the caller then skips them. LineShape builds a per-line
 * stamp string from what a row displays, and it reads _renderSelectedId, which the refresh sets
 * just before the rows are synced. The order-notes box is a single field that is moved between
 * wrappers, and SyncOrderNotes copies the order's note into it only when the user is not typing.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using Garvora.Core.Models;
using Garvora.Core.Orders;
using DravaTra.App.Session;
using DravaTra.App.Strings;
using DravaTra.App.Ui;
using DravaTra.Catalog;
using DravaTra.Controller;
using DravaTra.Host;
using DravaTra.OrderLifecycle;
using DravaTra.Money.Comp;
using DravaTra.Money;
using DravaTra.Print;
using DravaTra.Service.Upsell;
using DravaTra.Taking;
using Garvora.Orders.Logic;
using Garvora.Orders.Taking;
using Garvora.Scan;
using Garvora.UI.Localization;
using Garvora.UI.Theme;
namespace DravaTra.App.Screens;

/// <summary>Active ticket – pick products, optional note, finish or charge.</summary>
public sealed partial class OrderTakingView : UserControl
{
    /// <summary>
    /// includeSubmit switches the wide submit and pay buttons on. When it is false, the combo
    /// suggestion banner is allowed and the web dock layout can apply.
    /// </summary>
    private UIElement RefreshTicketBody(bool includeSubmit)
    {
        // The parts are created on the first call and reused afterwards, so later refreshes only
        // swap children and callers keep holding the same root element.
        var parts = _ticketParts ??= new TicketBodyParts();
        var head = new List<UIElement>();
        // In the web layout the upsell band sits in the head and only appears once the ticket has
        // a line. The other layout builds its own band in the mid section.
        var upsell = WebTicketOrder && _ui.Lines.Count > 0 ? UpsellRow() : null;
        // _upsellFoldCount is the number of upsell items hidden behind the fold, and zero means
        // the band is not folded. It is only non-zero when an upsell row exists and the appearance
        // settings fold it.
        _upsellFoldCount = upsell is not null &&
                           PosTicketWeb.UpsellFolded(_ui.View.AppearanceJson, includeSubmit)
            ? _upsell.Count : 0;
        // With no upsell row the open flag is reset, so a band that appears later starts out
        // folded again.
        if (upsell is null) _upsellOpen = false;
        var top = WebTicketOrder ? TicketHeaderWeb() : TicketHeaderBlock();
        if (top is not null) head.Add(top);
        // Header chips are only shown here when the header is not placed inside the ticket itself.
        if (!TicketHeaderInTicket)
        {
            var chips = HeaderChipsRow();
            if (chips is not null) head.Add(chips);
        }
        // The non-web layout shows delivery details in the head, while the web layout adds them to
        // the mid section further down. Each layout shows them once.
        if (!WebTicketOrder) { var d0 = DeliveryBlock(); if (d0 is not null) head.Add(d0); }

        if (_ui.DraftMode)
        {
            var intro = Ux.Text(PosAppStrings.PosTakingDraftNewBlock,
                "Garvora.Text.Section");
            Toned(intro, "Pos.AccentText");
            head.Add(Ux.Group("pos-draft-new-block", intro, intro.Text));
        }
        // _undo holds the last removed line together with its former position, and the banner is
        // shown for as long as it is set.
        if (_undo is var (removed, removedAt))
        {
            var note = Ux.Text(PosAppStrings.PosTakingLineRemoved(removed.Name),
                "Garvora.Text.Body");
            note.VerticalAlignment = VerticalAlignment.Center;
            // The undo action stops the timer and clears _undo before restoring the line, so the
            // banner is not built again. The line goes back in at its old position.
            var undoButton = Ux.Button(PosAppStrings.PosTakingUndo, Ux.Id("pos-undo-remove-action"), () =>
            {
                _undoTimer.Stop();
                _undo = null;
                Ctl.RestoreLine(removed, removedAt);
            });
            var banner = new Border { Child = Ux.Split(note, undoButton), Margin = new Thickness(0, 4, 0, 4) };
            banner.SetResourceReference(FrameworkElement.StyleProperty, "Pos.Banner.Info");
            Toned(note, "Pos.InfoText");
            head.Add(Ux.Group("pos-undo-remove", banner, note.Text));
        }
        // The combo suggestion is only offered in the variant without submit buttons.
        if (!includeSubmit)
        {
            var comboSuggest = ComboSuggestBanner();
            if (comboSuggest is not null) head.Add(comboSuggest);
        }
        if (upsell is not null && (_upsellFoldCount == 0 || _upsellOpen))
            head.Add(upsell);
        SetChildren(parts.Head, head);

        // canSubmit is read once, so the empty-draft button and the submit button below use the
        // same value within one refresh.
        bool canSubmit = CanSubmitNow;
        bool hasLines = _ui.Lines.Count > 0;
        // The Empty slot holds a placeholder only when there are no lines. Otherwise it is
        // cleared.
        SetChildren(parts.Empty, hasLines
            ? []
            : [WebTicketOrder ? EmptyTicketWeb() : Ux.Muted(PosAppStrings.PosTicketEmpty)]);
        // LineShape compares each line id with this value to compute the tight view for the
        // selected line. It is null when the ticket has no lines.
        _renderSelectedId = hasLines ? SelectedLine()?.LineId : null;
        var rows = LineRows.Sync(_ui.Lines);
        SetChildren(parts.Lines, [.. rows.Select(r => r.Root)]);

        var mid = new List<UIElement>();
        if (!WebTicketOrder && hasLines)
        {
            // Upselling-Band zwischen Zeilen und Ticket-Fuß (UpsellRow-Doku); auf Web-Fremdkassen
            // jetzt gemeinsam im Head-Bereich.
            var upsellAfterLines = UpsellRow();
            if (upsellAfterLines is not null) mid.Add(upsellAfterLines);
        }
        // The sent block only appears in draft mode when lines have already been sent. In every
        // other case its cache is dropped.
        if (_ui is { DraftMode: true, SentLines.Count: > 0 })
            mid.Add(SentBlock());
        else
            _sentCache = null;
        if (WebTicketOrder) { var d3 = DeliveryBlock(); if (d3 is not null) mid.Add(d3); }
        if (WebTicketOrder) { var h3 = HandoffBlock(); if (h3 is not null) mid.Add(h3); }
        var allergyShield = GuestAllergyBlock();
        if (allergyShield is not null) mid.Add(allergyShield);
        SetChildren(parts.Mid, mid);
        // The web layout uses its extras block, or nothing when that block is null. The other
        // layout shows the notes field only when order notes are enabled.
        SetChildren(parts.Notes, WebTicketOrder ? (TicketExtrasWeb() is { } extras ? [extras] : [])
            : !OrderNotesOn ? []
            : [OrderNotesField()]);

        // Dock mode is only possible without submit buttons. In dock mode the charge rows and the
        // total row are left out of the tail.
        bool webDock = !includeSubmit && WebDockNow;
        var tail = new StackPanel();
        var tips = TipsBlock();
        if (tips is not null) tail.Children.Add(tips);
        if (!WebTicketOrder)
        {
            var handoffTail = HandoffBlock();
            if (handoffTail is not null) tail.Children.Add(handoffTail);
        }
        // An empty ticket only gets a button in the case of a draft that may be submitted and is
        // shown with submit buttons. Otherwise the tail keeps just the tips and handoff blocks.
        if (!hasLines)
        {
            // Leerer Entwurf (Folgeauftrag noch ohne Stück) bekommt das breite Senden-Gegenstück.
            if (_ui.DraftMode && canSubmit && includeSubmit)
                tail.Children.Add(Ux.Wide(Ux.Button(SubmitLabel(), null, Submit, ButtonKind.Primary,
                    enabled: true), 0));
        }
        else
        {
            if (!webDock) ChargeRows(tail);
            // Example: lines of 12.00 and 8.00 with a 2.00 check discount give a subtotal of
            // 18.00. With a service fee of 1.50 and a delivery fee of 3.00, the amount due is
            // 22.50.
            var subtotal = _ui.Lines.Sum(l => l.LineTotal) - _ui.CheckDiscountAmount;
            var due = subtotal + _ui.ServiceFeeAmount + _ui.DeliveryFeeAmount;
            // Summenzeile: Titel und Endbetrag auf derselben Grundlinie.
            var totalLabel = Ux.Text(PosAppStrings.PosTotal, "Pos.Text.Body", bold: true);
            totalLabel.VerticalAlignment = VerticalAlignment.Bottom;
            var totalRow = Ux.Split(totalLabel,
                Ux.Text(Ux.Price(due, _ui.Currency), "Pos.Text.Total", null, false, false));
            totalRow.Margin = new Thickness(0, 12, 0, 0);
            // The total row is skipped in dock mode, but the cash price row below is still added
            // there.
            if (!webDock) tail.Children.Add(totalRow);
            // The cash discount applies to the subtotal only, and the service and delivery fees
            // are then added undiscounted; a null result hides the cash price row.
            var cashPrice = TakingScreen.CashPrice(
                subtotal, _ui.Location?.CashDiscountPercent ?? 0d);
            // If CashPrice returned 17.10 for the 18.00 subtotal above, the row would show 17.10 +
            // 1.50 + 3.00 = 21.60.
            if (cashPrice is { } cash)
                tail.Children.Add(Ux.Split(
                    Ux.Muted(PosAppStrings.PosCashPrice),
                    Ux.Muted(Ux.Price(cash + _ui.ServiceFeeAmount + _ui.DeliveryFeeAmount, _ui.Currency))));

            // The submit button is always added in this mode, but it is disabled when submitting
            // is not allowed right now. The pay button only appears when ShowsPayButton allows it,
            // and CanPay decides whether it is enabled.
            if (includeSubmit)
            {
                Button bankRow = Ux.Wide(Ux.Button(SubmitLabel(), null, Submit,
                    ButtonKind.Critical, enabled: canSubmit), 0);
                bankRow.Margin = new Thickness(0, 12, 0, 0);
                tail.Children.Add(bankRow);

                if (TakingScreen.ShowsPayButton(_ui, ServiceMode))
                {
                    Button payRow = Ux.Wide(Ux.Button(PosAppStrings.PosCharge, null, Pay,
                        ButtonKind.Tonal, enabled: TakingScreen.CanPay(_ui)), 0);
                    payRow.Margin = new Thickness(0, 6, 0, 0);
                    tail.Children.Add(payRow);
                }
            }
        }
        // The discard button needs the option to be on and at least one line on the ticket, and it
        // only appears when Scr.HasLayout is false. DiscardAsync is started without being awaited.
        if (O.DiscardTicket && hasLines && Scr.HasLayout is false)
        {
            Button mistakeButton = Ux.Wide(Ux.Button(
                PosAppStrings.PosTakingDraftDeleteAction, Ux.Id("pos-draft-delete"),
                () => { DiscardAsync(); }, ButtonKind.Danger, true), 0);
            mistakeButton.Margin = new Thickness(0, 6, 0, 0);
            tail.Children.Add(mistakeButton);
        }
        // The tail is replaced with a new panel on every refresh rather than being patched.
        parts.Tail.Content = tail;

        return parts.Root;
    }

    /// <summary>Komboangebot als Band im Ticketkopf – Übernehmen oder Verwerfen.</summary>
    private UIElement? ComboSuggestBanner()
    {
        // With no suggestion for the current ticket there is no banner.
        var s = PosComboSuggest.ForTicket(_ui);
        if (s is null) return null;
        string head = PosAppStrings.ServiceComboSuggestTitle(
            s.Name, Ux.Price(s.Savings, _ui.Currency));
        var content = new StackPanel();
        content.Children.Add(Toned(Ux.Text(head, "Garvora.Text.Body", bold: true), "Pos.InfoText"));
        content.Children.Add(Ux.Caption(PosAppStrings.ServiceComboSuggestHint(
            PosComboSuggest.ItemsLabel(s, _ui.Lines))));
        // Apply is disabled while a submit is in progress, and dismiss stays available. Both
        // actions pass the suggestion's Signature to the controller.
        Button apply = Ux.Button(PosAppStrings.ServiceComboSuggestApply,
            Ux.Id("pos-combo-suggest-apply"), () => Ctl.ApplyComboSuggestion(s.Signature),
            ButtonKind.Primary, enabled: !_ui.Submitting);
        Button dismiss = Ux.Button(PosAppStrings.ServiceComboSuggestDismiss,
            Ux.Id("pos-combo-suggest-dismiss"), () => Ctl.DismissComboSuggestion(s.Signature),
            ButtonKind.Normal);
        dismiss.Margin = new Thickness(6, 0, 0, 0);
        var actions = Ux.Row(apply, dismiss);
        actions.Margin = new Thickness(0, 6, 0, 0);
        content.Children.Add(actions);
        var banner = new Border { Child = content, Margin = new Thickness(0, 4, 0, 4) };
        banner.SetResourceReference(FrameworkElement.StyleProperty, "Pos.Banner.Info");
        return Ux.Group("pos-combo-suggest", banner, head);
    }

    /// <summary>
    /// Rabatt- und Gebührenzeilen vor der Summe. Im Dock überspringt der Aufrufer das.
    /// </summary>
    private void ChargeRows(StackPanel col)
    {
        // The order is fixed: the manual discount first, then any scheduled discount with its
        // remove button, then the service and delivery fees.
        ManualDiscountRow(col);
        if (_ui.ScheduledDiscount is { } sd)
        {
            // The line text is trimmed, and the same text is used as the group's readable label.
            string? schedLine = PosAppStrings.ServiceScheduledDiscountLine(
                sd.Label, PosMenuPeriod.PercentLabel(sd.Percent)).Trim();
            // The amount shown with a minus sign is CheckRuleAmount, not the percentage.
            var row = Ux.Split(
                Ux.Muted(schedLine),
                Ux.Muted("−" + Ux.Price(_ui.CheckRuleAmount, _ui.Currency)));
            row.Margin = new Thickness(0, 12, 0, 0);
            col.Children.Add(Ux.Group("pos-scheduled-discount", row, schedLine));
            col.Children.Add(Ux.Button(PosAppStrings.ServiceScheduledDiscountRemove,
                Ux.Id("pos-scheduled-discount-remove"), Ctl.DismissScheduledDiscount,
                ButtonKind.Normal));
        }

        // Each fee row is only added when its amount is above zero.
        if (_ui.ServiceFeeAmount > 0)
            col.Children.Add(Ux.Group("pos-ticket-service-fee", Ux.Split(
                Ux.Muted(PosAppStrings.PosFiscalServiceLine),
                Ux.Muted(Ux.Price(_ui.ServiceFeeAmount, _ui.Currency))),
                PosAppStrings.PosFiscalServiceLine));
        if (_ui.DeliveryFeeAmount > 0)
            col.Children.Add(Ux.Group("pos-ticket-delivery-fee", Ux.Split(
                Ux.Muted(DlTexts.Fee),
                Ux.Muted(Ux.Price(_ui.DeliveryFeeAmount, _ui.Currency))),
                DlTexts.Fee));
    }

    /// <summary>
    /// Both the option and the view's ShowOrderNote flag must be on.
    /// </summary>
    private bool OrderNotesOn => O.OrderNotes && _ui.View.ShowOrderNote;

    /// <summary>Übergabe-Hinweise des Vorgangs als gedämpfte Zeilen.</summary>
    private UIElement? HandoffBlock()
    {
        // Handoff lines are labelled in the current UI language. An empty result produces no
        // block.
        var lines = OrderHandoff.PrintLines(_ui.Handoff,
            HandoffLabels.ForLanguage(GarvoraLanguage.Current));
        if (lines.Count == 0) return null;
        var col = new StackPanel { Margin = new Thickness(0, 6, 0, 0) };
        foreach (var text in lines)
            col.Children.Add(Ux.Muted(text));
        // The group's label joins all lines with " · " into a single string.
        return Ux.Group("pos-ticket-handoff", col, string.Join(" · ", lines));
    }

    /// <summary>Gast-Allergie: Knopf zum Erfassen oder, wenn erfasst, eine Warnkarte zum Bearbeiten.</summary>
    private UIElement? GuestAllergyBlock()
    {
        // When the guest allergy feature is not offered for this ticket and options, nothing is
        // shown.
        if (!TakingGuestAllergy.Offered(_ui, O)) return null;
        UIElement content;
        // A normalized allergy of null means nothing has been recorded, so a plain button is
        // shown. Otherwise a danger-styled card shows the allergy. Both open the same sheet.
        var allergy = GuestAllergies.Normalize(_ui.GuestAllergy);
        if (allergy is null)
        {
            Button open = Ux.Button(PosAppStrings.PosTakingGuestAllergyOpen,
                Ux.Id("pos-guest-allergy-btn"), OpenGuestAllergy);
            open.HorizontalAlignment = HorizontalAlignment.Left;
            // The compact line layout also shrinks the open button.
            if (LinesCompact) SmallCommand(open);
            content = open;
        }
        else
        {
            Button plaque = Ux.CardButton(
                Toned(Ux.Text(TakingGuestAllergy.PlaqueText(allergy,
                    PosAppStrings.PosTakingGuestAllergyTitle, _ui.Locale),
                    "Garvora.Text.Body", bold: true), "Pos.DangerText"),
                Ux.Id("pos-guest-allergy-plaque"), PosAppStrings.PosTakingGuestAllergyEdit,
                OpenGuestAllergy, null, null, 1);
            plaque.SetResourceReference(FrameworkElement.StyleProperty, "Pos.Button.Danger");
            plaque.SetResourceReference(PosVisual.CornerRadiusProperty, "Pos.RadiusLg");
            plaque.HorizontalContentAlignment = HorizontalAlignment.Stretch;
            plaque.SetResourceReference(Control.PaddingProperty, "Pos.Padding.Banner");
            content = plaque;
        }
        return new StackPanel { Margin = new Thickness(0, 8, 0, 0), Children = { content } };
    }

    /// <summary>Stempel einer Ticketzeile – ändert er sich, wird die Zeile neu gebaut.</summary>
    private string LineShape(TicketLine line)
    {
        // Kultur ist mit im Stempel: wechselt die Sprache, müssen gecachte Zeilen mit.
        string culture = System.Globalization.CultureInfo.CurrentUICulture.Name;
        // Companion lines stamp only their name, quantity, price and culture, so changes in any
        // other field leave their row as it is.
        if (line.IsCompanion)
            return TicketRowKeys.Shape("c", line.Name,
                QtyFormat.FormatLineQty(line.Quantity, false), Ux.Price(line.LineTotal, _ui.Currency),
                culture);
        // Guest and course badges only count toward the stamp when they are enabled, and they
        // contribute null otherwise.
        bool guestOn = TakingScreen.LineGuestOn(_ui, O);
        bool courseOn = TakingScreen.LineCourseOn(_ui, O);
        // An allergy marker is only added for lines that have an entry in _allergyMatches.
        string? marker = _allergyMatches.TryGetValue(line.LineId, out var hits)
            ? TakingGuestAllergy.MarkText(hits, PosAppStrings.PosTakingGuestAllergyContains, _ui.Locale)
            : null;
        // The weight-formatted quantity is only included for lines sold by weight.
        return TicketRowKeys.Shape("l", line.Name, line.OptionsText(), line.Note?.Trim(),
            marker, PosLineComp.Mark(line),
            guestOn ? GuestBadgeLabel(line) : null,
            courseOn ? CourseBadgeLabel(line) : null,
            line.SoldByWeight, line.SoldByWeight ? QtyFormat.FormatLineQty(line.Quantity, true) : null,
            LineNotesOn, LineRowsCompact, Session.Locale, culture)
            // LinesLookKey: sonst bliebe eine schon gebaute Zeile beim Ticket-Rand-Umschalten stehen.
            + LinesLookKey
            // Senden-Zustand der Zeile.
            + "|sent:" + ((int)SentMark(line)).ToString()
            + LineStaffShape(line)
            // Enge Zeilenansicht, abhängig auch von der Auswahl.
            + "|tight:" + ((int)TightView(line, line.LineId == _renderSelectedId)).ToString()
            // Web-Statusstreifen: eine Statusänderung muss die Zeile neu bauen.
            + "|web:" + (WebTicketOrder ? line.WorkflowStatus : "")
            // Seriennummern: Stempel und Chips teilen EINEN Schlüssel.
            + "|" + string.Join("·", SerialTagsKey(line))
            + LineMoreShape(line);
    }

    // Web + kompakte Zeilen + normales Stück: die enge Zeilenansicht; Gewichts- und Begleitstücke bleiben Karten.
    private PosLineTightView TightView(TicketLine line, bool selected) =>
        PosTicketWeb.LineView(
            LineRowsCompact && WebTicketOrder
            && !line.SoldByWeight && !line.IsCompanion, selected, SentMark(line));

    /// <summary>Gast-Chip der Zeile.</summary>
    private static string GuestBadgeLabel(TicketLine line) =>
        "👤 " + (line.GuestNo.GetValueOrDefault() > 0
            ? PosAppStrings.PosTakingGuestChip(line.GuestNo)
            : PosAppStrings.PosTakingGuestNone);

    // Gang-Chip der Zeile; zurückgehaltene Gänge tragen Schloss und Vermerk.
    private string CourseBadgeLabel(TicketLine line)
    {
        // A course that is missing, zero or negative counts as course 1. Example: Course null with
        // Held true gives "🔒 " + CourseName(1) + " · " + the held text.
        int course = line.Course is > 0 ? line.Course.Value : 1;
        return (line.Held ? "🔒 " : "") + CourseName(course)
            + (line.Held ? " · " + PosAppStrings.PosTakingCourseHeld : "");
    }

    private void OpenGuestAllergy()
    {
        // The sheet variable is declared first so that the save and close lambdas can refer to the
        // instance they are passed into. They only run after construction has finished.
        GuestAllergyView sheet = null!;
        sheet = new GuestAllergyView(
            _ui.GuestAllergy, _ui.Locale,
            save: value => { Ctl.SetGuestAllergyAsync(value, Session.Life); _shell.Close(sheet); },
            close: () => _shell.Close(sheet));
        _shell.Open(sheet, "guest-allergy", SheetPlacement.Center, ShortHeight);
    }

    /// <summary>Bestellnotizfeld mit Label; _orderNotes bleibt dasselbe Feld und wird
    /// zwischen Aufbauten vom alten Eltern gelöst.</summary>
    private UIElement OrderNotesField()
    {
        // The cached wrapper is reused while the label text is unchanged. A new label, for example
        // after a language change, rebuilds it.
        string label = PosAppStrings.PosTakingOrderNotesLabel;
        if (_orderNotesField is { } field && _orderNotesFieldLabel == label) return field;
        // WPF allows an element only one parent, so the shared notes box is removed from its old
        // panel before it goes into a new wrapper.
        if (_orderNotes.Parent is Panel oldParent) oldParent.Children.Remove(_orderNotes);
        // The previous wrapper is also detached, so it no longer sits in the notes slot.
        if (_orderNotesField is not null) DetachFromParent(_orderNotesField);
        var next = Ux.Labeled(label, _orderNotes);
        // Abstand zur letzten Stückzeile.
        next.Margin = new Thickness(0, 8, 0, 0);
        _orderNotesField = next;
        _orderNotesFieldLabel = label;
        return next;
    }

    /// <summary>Notiz vom Vorgang → Feld; das Feld wird NUR bei geändertem Anzeigewert und
    /// nicht während der Eingabe überschrieben.</summary>
    private void SyncOrderNotes()
    {
        // A null note shows as an empty box.
        string intended = _ui.OrderNotes ?? "";
        // Nothing is written while the box has keyboard focus or already shows the note, so text
        // the user is typing is never replaced.
        if (_orderNotes.IsKeyboardFocusWithin || _orderNotes.Text == intended) return;
        // The flag is raised only for the duration of the assignment, which marks this text change
        // as coming from the order rather than from typing.
        _syncingNotes = true;
        _orderNotes.Text = intended;
        _syncingNotes = false;
    }

}
