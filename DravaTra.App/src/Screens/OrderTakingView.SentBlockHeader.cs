/*
 * Builds parts of the order-taking ticket panel: the collapsible block of lines already sent, the
 * guest assignment strip, the ticket header with table and guest blocks, the open-table timer chip
 * and the ticket tip block. It also holds the selection-based quantity step, removal with an undo
 * window, draft discard and line notes. Every builder reads the shared view state `_ui` and sends
 * changes through `Ctl`, then relies on a fresh render (RenderTicket, QueueRender) instead of
 * patching existing controls. State kept across renders includes `_sentCache`, `_sentExpanded`,
 * `_selectedLineId`, `_undo` with its timer, `_tableTimerTick` and `_tipInput`.
 */
using System.Globalization;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Threading;
using Garvora.Orders.Taking;
using DravaTra.App.Strings;
using DravaTra.App.Ui;
using DravaTra.Catalog;
using DravaTra.Controller;
using DravaTra.Host;
using DravaTra.Taking;
using Garvora.UI.Controls;
using Garvora.UI.Input;
using Garvora.Orders.Logic;

namespace DravaTra.App.Screens;

public sealed partial class OrderTakingView : UserControl
{
    /// <summary>
    /// Returns the cached sent block when nothing it depends on has changed, so repeated renders
    /// reuse the same element tree.
    /// </summary>
    private UIElement SentBlock()
    {
        // The lines are snapshotted into an array so the cache key keeps the sequence as it was at
        // build time, not a live view of `_ui`.
        var keyLines = _ui.SentLines.ToArray();
        var showGuest = TakingScreen.ShowSentGuest(_ui);
        var locale = CultureInfo.CurrentUICulture.Name;
        var coursing = _ui.View.Coursing;
        // A cache hit needs all six inputs to match: expanded flag, guest flag, currency, UI
        // locale, coursing (compared with Equals, so two nulls match) and the sent lines element
        // by element.
        if (_sentCache is (var key, var expanded, var guest, var currency, var loc, var crs, var block)
            && expanded == _sentExpanded && guest == showGuest && currency == _ui.Currency && loc == locale
            && Equals(crs, coursing) && key.SequenceEqual(keyLines))
            return block;
        var built = BuildSentBlock(showGuest);
        // The stored key uses `_sentExpanded` as read now; the toggle below flips it, so the next
        // call misses the cache and rebuilds.
        _sentCache = (keyLines, _sentExpanded, showGuest, _ui.Currency, locale, coursing, built);
        return built;
    }

    /// <summary>
    /// Always adds the toggle header; the per-line rows are added only while the block is expanded.
    /// </summary>
    private UIElement BuildSentBlock(bool showGuest)
    {
        var section = new StackPanel { Margin = new Thickness(0, 8, 0, 0) };
        var title = PosAppStrings.PosTakingDraftSentBlock(TakingScreen.SentCount(_ui.SentLines));
        var toggle = Ux.CardButton(
            Ux.Split(
                Ux.Text(title, "Garvora.Text.Body", null, false, true),
                Ux.Text(_sentExpanded ? "▴" : "▾", "Garvora.Text.Body", null, false, true)),
            Ux.Id("pos-draft-sent-block"),
            title,
            () =>
            {
                // Flipping the flag and re-rendering is enough, because the flag is part of the
                // SentBlock cache key.
                _sentExpanded = !_sentExpanded;
                RenderTicket();
            },
            borderWidth: 1);
        toggle.MinHeight = ArrangeEdge;
        section.Children.Add(toggle);
        if (_sentExpanded)
            foreach (var line in _ui.SentLines)
            {
                var stack = new StackPanel();
                // The lock mark depends only on the view, not on the line, so either every listed
                // line shows it or none does.
                var lockMark = PosTicketBlocks.SentLockOn(_ui.View) ? "🔒 " : "";
                var qty = lockMark
                          + QtyFormat.FormatLineQty(line.Quantity, line.SoldByWeight) + " × " + line.Name;
                var qtyText = Ux.Text(qty, "Garvora.Text.Body", null, false, true);
                if (lockMark.Length > 0) qtyText.ToolTip = Tb.SentLock;
                stack.Children.Add(qtyText);
                var optText = line.OptionsText();
                if (!string.IsNullOrEmpty(optText))
                    stack.Children.Add(Ux.Caption(optText));
                if (!string.IsNullOrWhiteSpace(line.Note))
                {
                    var noteText = Ux.Caption(line.Note!.Trim());
                    noteText.FontStyle = FontStyles.Italic;
                    stack.Children.Add(noteText);
                }
                // A numbered guest and a later course show as a small chip line under the item.
                var chips = new List<string>();
                // The pattern `is > 0` matches only a non-null positive guest number, and the
                // guest chip also needs the guest column to be shown.
                if (line.GuestNo is > 0 && showGuest)
                    chips.Add(PosAppStrings.PosTakingGuestChip(line.GuestNo));
                // Course 1 or no course gives no chip; for example a held line in course 2 shows
                // the course name followed by " · " and the held text.
                if (line.Course is > 1)
                    chips.Add(CourseName(line.Course.Value) + (line.Held ? " · " + PosAppStrings.PosTakingCourseHeld : ""));
                if (chips.Count > 0)
                    stack.Children.Add(Ux.Caption(string.Join(" · ", chips)));
                var price = Ux.Caption(Ux.Price(line.LineTotal, _ui.Currency));
                price.Margin = new Thickness(8, 0, 0, 0);
                price.VerticalAlignment = VerticalAlignment.Center;
                var badge = StatusBadge(line.WorkflowStatus);
                var row = Ux.Split(stack, Ux.Row(badge, price));
                row.Margin = new Thickness(0, 4, 0, 4);
                // Each row is grouped under an id built from the line id, so rows stay distinct
                // even when names repeat.
                section.Children.Add(Ux.Group("pos-sent-line-" + line.LineId, row, line.Name));
            }
        return section;
    }

    /// <summary>
    /// Maps the workflow status through TakingScreen.StatusOf; any status not matched by the four
    /// named cases falls through to the neutral "new" pill.
    /// </summary>
    private static UIElement StatusBadge(string? workflowStatus)
        => TakingScreen.StatusOf(workflowStatus) switch
        {
            SentLineStatus.Preparing => Ux.Pill(PosAppStrings.PosTakingLineStatusPreparing, BannerTone.Warning),
            SentLineStatus.Ready => Ux.Pill(PosAppStrings.PosTakingLineStatusReady, BannerTone.Success),
            SentLineStatus.Served => NeutralPill(PosAppStrings.PosTakingLineStatusServed, null),
            SentLineStatus.Cancelled => Ux.Pill(PosAppStrings.PosTakingLineStatusCancelled, BannerTone.Error),
            _ => NeutralPill(PosAppStrings.PosTakingLineStatusNew, null),
        };

    /// <summary>
    /// Prefers the line whose id matches `_selectedLineId`; if there is none it falls back to the
    /// last line, and companion lines are skipped in both lookups. Returns null only when every
    /// line is a companion or the ticket is empty.
    /// </summary>
    private TicketLine? SelectedLine()
    {
        var line = _ui.Lines.FirstOrDefault(l => l.LineId == _selectedLineId && !l.IsCompanion)
                   ?? _ui.Lines.LastOrDefault(l => !l.IsCompanion);
        return line;
    }

    /// <summary>
    /// Returns false when nothing was changed, so the caller can tell that the key press had no
    /// effect.
    /// </summary>
    private bool StepSelected(int delta)
    {
        var line = SelectedLine();
        if (line is null || line.SoldByWeight || SentMark(line) == PosSentLineMark.Locked)
            return false; // weight is read from the scale; locked lines stay untouched
        // Pins the selection to the line actually stepped, so after a fallback later steps keep
        // acting on that same line.
        _selectedLineId = line.LineId;
        Ctl.ChangeLineQty(line.LineId, delta);
        return true;
    }

    private bool RemoveSelected()
    {
        var line = SelectedLine();
        // Locked sent lines cannot be removed; an empty selection also returns false.
        if (line is null || SentMark(line) == PosSentLineMark.Locked) return false;
        RemoveWithUndo(line.LineId);
        return true;
    }

    /// <summary>
    /// Before the removal, the line and its index are stored in `_undo` when restoring is enabled.
    /// There is a single slot, so a second removal replaces the first.
    /// </summary>
    private void RemoveWithUndo(string lineId)
    {
        if (O.RestoreLine)
        {
            var index = _ui.Lines.ToList().FindIndex(l => l.LineId == lineId);
            // Stop followed by Start restarts the undo window, so it is measured from the latest
            // removal.
            if (index >= 0) { _undo = (_ui.Lines[index], index); _undoTimer.Stop(); _undoTimer.Start(); }
        }
        // Clearing the selection makes SelectedLine fall back to the last remaining line.
        if (_selectedLineId == lineId) _selectedLineId = null;
        Ctl.RemoveLine(lineId);
    }

    /// <summary>
    /// Deleting the draft asks for confirmation first; an open ticket sheet closes before the
    /// ticket is dropped.
    /// </summary>
    private async Task DiscardAsync()
    {
        // The dialog result is false when the user cancels, and then nothing is closed or
        // discarded.
        if (!await GarvoraDialogs.ShowAsync(this, new GarvoraDialog
            {
                Title = PosAppStrings.PosTakingDraftDeleteConfirmTitle,
                Content = new TextBlock
                {
                    Text = PosAppStrings.PosTakingDraftDeleteConfirmText,
                    TextWrapping = TextWrapping.Wrap,
                },
                PrimaryText = PosAppStrings.PosTakingDraftDeleteAction,
                SecondaryText = PosAppStrings.PosCancel,
                IsDestructive = true,
                PrimaryTestId = Ux.Id("pos-draft-delete-confirm"),
            }))
            return;
        // The open ticket sheet is closed before the ticket is discarded, not after.
        if (_ticketSheet is { } ticket) _shell.Close(ticket);
        Ctl.DiscardTicket();
    }

    /// <summary>Opens the note editor for a ticket line.</summary>
    private void OpenLineNote(string lineId)
    {
        var line = _ui.Lines.FirstOrDefault(l => l.LineId == lineId);
        if (line is null) return;
        // The view is declared first so that both callbacks can capture it. Saving sets the note
        // and then closes the sheet; cancelling only closes it.
        LineNoteView? view = null;
        view = new LineNoteView(line, note =>
        {
            Ctl.SetLineNote(lineId, note);
            _shell.Close(view!);
        }, () => _shell.Close(view!));
        _shell.Open(view, "line-note", SheetPlacement.Center, 520);
    }

    /// <summary>
    /// Resolved again on every access; builders that need several texts read it once into a local.
    /// </summary>
    private PosTicketBlockTexts Tb
        => PosTicketBlockTexts.ForLocale(Session.Locale);

    private bool WebTicketOrder => PosTicketBlocks.WebBlockOrder(_ui.View);

    /// <summary>Guest assignment strip: a shared chip, one chip per guest, an add chip and the per-guest bill.</summary>
    private UIElement? GuestAssignBar()
    {
        // Returns null when guest assignment is off, so the header adds no strip.
        if (!PosTicketBlocks.GuestAssignOn(_ui, O.Guests, ServiceMode))
            return null;
        var tb = Tb;
        // Chip 0 stands for the shared, unassigned portion and is marked selected when no guest is
        // active.
        var row = Ux.Row(Ux.Chip(tb.GuestShared, _ui.ActiveGuestNo == 0, Ux.Id("pos-guest-chip-0"), () => Ctl.SelectGuest(0)));
        var plural = _ui.GuestBarCount;
        for (var g = 1; g <= plural; g++)
        {
            // A copy is needed because a `for` loop variable is shared by every iteration; without
            // it each chip's click would see the final value of g.
            var guest = g;
            row.Children.Add(Ux.Chip("👤" + guest, _ui.ActiveGuestNo == guest,
                Ux.Id($"pos-guest-chip-{guest}"), () => Ctl.SelectGuest(guest)));
        }
        var add = Ux.Chip("＋ " + tb.GuestAdd, false, Ux.Id("pos-guest-bar-add"), Ctl.AddGuest);
        // Adding stops at 99 guests; at that count the add chip stays visible but is disabled.
        add.IsEnabled = plural < 99;
        row.Children.Add(add);
        // Per-guest bill, usable once a guest is selected.
        if (PosTicketBlocks.GuestBillOn(plural))
        {
            // The bill dialog task is started and discarded, so the click handler does not wait
            // for it.
            var bill = Ux.Chip("🔍 " + PosAppStrings.ServiceGuestBill, false, Ux.Id("pos-guest-bill"), () => _ = ShowGuestBillAsync());
            bill.IsEnabled = _ui.ActiveGuestNo > 0;
            row.Children.Add(bill);
        }
        // Spacing and minimum height are applied in one pass to every chip in the row, including
        // the add and bill chips.
        foreach (var child in row.Children)
            if (child is FrameworkElement f)
            {
                f.Margin = new Thickness(0, 0, 6, 0);
                f.MinHeight = ArrangeEdge;
            }
        var scroll = HScroll(row);
        scroll.ToolTip = tb.GuestBarHint;
        return Ux.Group("pos-guest-bar", scroll, tb.GuestBarHint);
    }

    /// <summary>
    /// The ticket header: the chips row, the table picker, a wrapping row with the table button
    /// and the guest blocks in planned order, and the guest assignment strip.
    /// </summary>
    private UIElement? TicketHeaderFull()
    {
        var stack = new StackPanel();
        var head = HeaderChipsRow();
        if (head is not null) stack.Children.Add(head);

        // Collects the keys of guest-row boxes that actually have content;
        // PosTicketBlocks.GuestsRow receives this set with the screen config.
        var guestsOff = new HashSet<string>(StringComparer.Ordinal);
        if (TakingScreen.GuestCountOn(_ui, O, ServiceMode) && Scr.Shows("guestCount"))
            guestsOff.Add("guestCount");
        var tableTimer = TableTimerChip();
        if (tableTimer is not null) guestsOff.Add("tableTimer");

        var guests = new List<UIElement>();
        // Only the "guestCount" and "tableTimer" keys map to elements; any other key returned is
        // skipped.
        foreach (var box in PosTicketBlocks.GuestsRow(Scr, guestsOff))
        {
            UIElement? child = box switch
            {
                "guestCount" => GuestChip(Tw),
                "tableTimer" => tableTimer,
                _ => null
            };
            if (child is not null) guests.Add(child);
        }
        // The language chip is always appended after the boxes produced by GuestsRow.
        var language = GuestLangChip(Tw);
        if (language is not null) guests.Add(language);

        // The picker takes a full row only when the table is not shown as a button; in button mode
        // it goes into the wrapping row below.
        if (TablePickerOn && !TableAsButton)
            stack.Children.Add(TablePicker());

        var table = TablePickerOn && TableAsButton ? TicketTableButton() : null;
        // The plan orders the header boxes. "table" places the table button and "guestCount"
        // places the whole guest list at that spot, keeping its internal order.
        var plan = TakingScreen.TicketHeaderRow(
            _ui.View, table is not null, guests.Count > 0);

        var measures = new List<UIElement>();
        foreach (var box in plan)
            if (box == "table" && table is not null)
                measures.Add(table);
            else if (box == "guestCount")
                measures.AddRange(guests);

        if (measures.Count > 0)
            stack.Children.Add(HeaderWrap("pos-ticket-header-guests", measures));

        var assign = GuestAssignBar();
        if (assign is not null) stack.Children.Add(assign);

        // Returns null when no part produced anything, so the caller can omit the header entirely.
        return stack.Children.Count == 0 ? null : Ux.Group("pos-ticket-header", stack);
    }

    /// <summary>A wrap-able block row; flow position is visual — the testId is the box key.</summary>
    private static UIElement HeaderWrap(string testId, IEnumerable<UIElement> items)
    {
        var wrap = new WrapPanel { Margin = new Thickness(0, 2, 0, 2) };
        foreach (var item in items)
        {
            // Right and bottom margins keep spacing both between items and between wrapped lines.
            if (item is FrameworkElement f) f.Margin = new Thickness(0, 0, 6, 6);
            wrap.Children.Add(item);
        }
        return Ux.Group(testId, wrap);
    }

    /// <summary>Open-ticket timer chip beside the guests block. Returns null — and stops the minute
    /// tick — when the block is off or there is no target order.</summary>
    private UIElement? TableTimerChip()
    {
        // Stopping the tick when the chip is hidden prevents minute-by-minute re-renders that
        // would have nothing to update.
        if (!PosTicketBlocks.TableTimerOn(_ui, ServiceMode) || _ui.TargetOrder is not { } order)
        {
            _tableTimerTick?.Stop();
            return null;
        }
        var idle = PosTicketBlocks.TableIdleMinutes(_ui.View.AppearanceJson);
        var timer = PosOpenBills.Timer(order, DateTimeOffset.UtcNow.ToUnixTimeMilliseconds(), idle);
        // When the timer helper returns null, no chip is built.
        if (timer is null) return null;
        // Re-render once a minute while the chip is shown.
        if (_tableTimerTick is null)
        {
            // The timer is created once and reused; each tick queues a render, and that render
            // calls this method again.
            _tableTimerTick = new DispatcherTimer { Interval = TimeSpan.FromMinutes(1) };
            _tableTimerTick.Tick += (_, _) => QueueRender();
        }
        if (!_tableTimerTick.IsEnabled) _tableTimerTick.Start();
        var full = PosOpenBills.Describe(PosOpenBillsTexts.ForLocale(Session.Locale), timer);
        var chip = timer.Idle
            ? Ux.Pill(PosTicketBlocks.TableTimerLabel(timer), BannerTone.Error)
            : NeutralPill(PosTicketBlocks.TableTimerLabel(timer), null);
        chip.ToolTip = full;
        chip.VerticalAlignment = VerticalAlignment.Center;
        // Exposes the idle or ok state to UI automation, separate from the colour of the pill.
        AutomationProperties.SetItemStatus(chip, timer.Idle ? "idle" : "ok");
        return Ux.Group("pos-table-timer-chip", chip, full);
    }

    /// <summary>Ticket tip block: presets + custom amount beside a visible total.</summary>
    private UIElement? TipsBlock()
    {
        // Returns null when ticket tips are off, so no section is drawn.
        if (!PosTicketBlocks.TipsOn(_ui)) return null;

        var tb = Tb;
        var tip = _ui.TicketTip!;
        var amount = PosTicketBlocks.TipAmount(tip, _ui.Subtotal);
        var headRow = Ux.Split(
            Ux.Text(tb.Tip, "Pos.Text.Label", null, false, true),
            Ux.Text(Ux.Price(amount, _ui.Currency), "Pos.Text.Label", null, true, false));
        var chips = new WrapPanel { Margin = new Thickness(0, 4, 0, 0) };
        foreach (var percent in PosTicketBlocks.TipPresets(_ui.Location?.TipPresets))
        {
            var p = percent;
            // A preset chip shows as selected only when the tip is not custom and its percent
            // matches. The click reads the current TicketTip at click time, not the tip captured
            // at build time.
            var chip = Ux.Chip($"{p}%", !tip.Custom && tip.Percent == p,
                Ux.Id($"pos-tip-ticket-{p}"), () => Ctl.SetTicketTip(PosTicketBlocks.TogglePercent(_ui.TicketTip!, p)));
            chip.Margin = new Thickness(0, 0, 6, 6);
            chips.Children.Add(chip);
        }
        var customChip = Ux.Chip(tb.TipCustom, tip.Custom,
            Ux.Id("pos-tip-ticket-custom"), () => Ctl.SetTicketTip(PosTicketBlocks.ToggleCustom(_ui.TicketTip!)));
        customChip.Margin = new Thickness(0, 0, 6, 6);
        chips.Children.Add(customChip);
        var section = Ux.Column(0, headRow, chips);
        if (tip.Custom) // the field lives exactly as long as the toggle
        {
            // The input is created once and reused across renders, so its handler is attached only
            // once.
            if (_tipInput is null)
            {
                _tipInput = Ux.Input(Ux.Id("pos-tip-ticket-input"), tb.Tip, "", false, true, 0, null);
                _tipInput.TextChanged += (_, _) =>
                {
                    var current = _ui.TicketTip;
                    // This comparison stops a loop: when the render sets Text from CustomText,
                    // TextChanged fires, but the values already match, so SetTicketTip is not
                    // called again.
                    if (current is { Custom: true } && current.CustomText != _tipInput.Text)
                        Ctl.SetTicketTip(current with { CustomText = _tipInput.Text });
                };
            }
            if (_tipInput.Text != tip.CustomText) _tipInput.Text = tip.CustomText;
            // A WPF element can have only one logical parent, so it has to be detached from the
            // previous render's panel before it is added to the new section.
            DetachFromParent(_tipInput);
            section.Children.Add(_tipInput);
        }
        section.Margin = new Thickness(0, 8, 0, 0);
        return Ux.Group("pos-tip-section-ticket", section, tb.Tip);
    }

    /// <summary>Hands the ticket's tip to payment.</summary>
    private void ArmTicketTip()
    {
        // Payment receives the tip only when tips are on and the tip has an amount set.
        if (PosTicketBlocks.TipsOn(_ui) && _ui.TicketTip is { Any: true } tip)
            PaymentView.ArmTicketTip(tip);
    }

    /// <summary>
    /// Combines the lock setting, whether an existing order is open outside draft mode, whether the
    /// line belongs to this session, hall-admin rights and the precheck hold into one mark.
    /// </summary>
    private PosSentLineMark SentMark(TicketLine line)
        => PosTicketBlocks.LineMark(
            PosTicketBlocks.SentLockOn(_ui.View), _ui.TargetOrder is not null && !_ui.DraftMode,
            Ctl.IsSessionLine(line.LineId), Session.CanHallAdmin, PosTicketBlocks.PrecheckHolds(_ui));

    /// <summary>A greyed quantity pill for a locked sent line.</summary>
    private UIElement LockedQty(TicketLine line)
    {
        // The pill width uses the top-row height as its minimum, so the locked quantity lines up
        // with the other row controls.
        var pill = NeutralPill(PosTicketBlocks.LockedQty(line.Quantity), null);
        pill.MinWidth = TopMinHeight;
        pill.VerticalAlignment = VerticalAlignment.Center;
        pill.ToolTip = Tb.SentLock;
        return Ux.Group("pos-qty-locked-" + line.LineId, pill, Tb.SentLock);
    }

    /// <summary>
    /// The web dock appears only when the ticket is not openable, the screen has a layout, pay is
    /// not compact, the submit kind is not the demo one and a pay button is shown.
    /// </summary>
    private bool WebDockOn(PosTicketDockPlan plan, bool openable)
        => !openable && Scr.HasLayout
           && !plan.CompactPay
           && TakingScreen.SubmitKindOf(_ui, ServiceMode) is not SubmitKind.DemoSubmit
           && TakingScreen.ShowsPayButton(_ui, ServiceMode);
}
