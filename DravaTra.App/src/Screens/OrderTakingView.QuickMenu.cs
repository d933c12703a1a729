using Garvora.Core.Support;
using Garvora.Orders.Taking;
using DravaTra.App.Design.Shell;
using DravaTra.App.Strings;
using DravaTra.App.Ui;
using DravaTra.Catalog;
using DravaTra.Controller;
using DravaTra.Service.QuickMenu;
using DravaTra.Taking;
using Garvora.UI.Controls;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Threading;
using Ux = DravaTra.App.Ui.Ux;

namespace DravaTra.App.Screens;

// Header chips, customer credit, the price check, the print queue, and the quick-menu
// commands. The rules are in DravaTra.Service.QuickMenu.

public sealed partial class OrderTakingView
{
    // Asks for a price and looks it up. The ticket is untouched — nothing is added.
    private async System.Threading.Tasks.Task OpenPriceCheckAsync()
    {
        PosPcCommandTexts pc = Pc;
        TextBox input = Ux.Input(Ux.Id("pos-price-check-input"), pc.PricePlaceholder, width: 120);
        StackPanel results = Ux.Column(4);
        // Results are rebuilt on every keystroke, and an empty field refills too.
        input.TextChanged += (_, _) => FillPriceCheck(input, results, pc);
        TextBlock intro = Ux.Caption(pc.PriceIntro);
        intro.TextWrapping = TextWrapping.Wrap;
        StackPanel body = Ux.Column(8, intro, input, results, Ux.Caption(pc.PriceNotAdded));

        // Give the caret to the field once the dialog is up, so the first keystrokes
        // land in it.
        Dispatcher.BeginInvoke(DispatcherPriority.Input, () => OrderTakingView.FocusInput(input));
        await GarvoraDialogs.ShowAsync(this, new GarvoraDialog
            {
                Title = pc.PriceTitle, Content = body, PrimaryText = pc.PriceClose,
                ShowSecondary = false, PrimaryTestId = Ux.Id("pos-price-check-close"),
            }.TestId("pos-price-check"));
    }

    // ---- design mode ------------------------------------------------------------------

    // The command path. Same guards as the chip — a second dialog stacks behind the sheet
    // and the first Escape closes the wrong one.
    private void OpenDesignerCommand()
    {
        // A blocked reason flashes and stops here, so only one designer entry can open.
        string? blocked = _shell.Design.BlockedReason();
        if (blocked is not null)
        {
            Session.ShowFlash(blocked);
            return;
        }
        _shell.Design.OpenEntry(PosDesignVia.Command);
    }

    // ---- row chips --------------------------------------------------------------------

    private bool LineNotesOn =>
        PosPcCommands.LineNotesOn(_ui.View, O.LineNotes);

    // The chips row above the ticket; null when no chip shows.
    private UIElement? HeaderChipsRow()
    {
        IReadOnlyList<string> chips = PosPcCommands.Chips(_ui.View, new PosPcCommands.ChipFacts(
            Session.CanHallAdmin,
            HasCustomer: _ui.Customer is not null,
            HasSchedule: !string.IsNullOrWhiteSpace(_ui.ScheduledFor),
            Delivery: _ui.OrderType == "delivery"));
        UIElement? tasks = ShiftTasksChip();
        if (chips.Count == 0 && tasks is null) return null;

        var wrap = new WrapPanel { Margin = new Thickness(0, 4, 0, 4) };
        // The shift-tasks chip takes a pseudo-id, so Arrange orders it with the real chips. The
        // select below maps that id back to the element built above.
        IReadOnlyList<string> all = tasks is null ? chips : [.. chips, "shiftTasks"];
        foreach (UIElement? element in PosScreenBlocks.Arrange(Scr, all)
                                          .Select(id => id == "shiftTasks" ? tasks : HeaderChip(id)))
        {
            // HeaderChip gives null for a chip that has nothing to show now, such as no schedule
            // time, and such chips are skipped.
            if (element is null) continue;
            if (element is FrameworkElement fe) fe.Margin = new Thickness(0, 0, 6, 6);
            wrap.Children.Add(element);
        }
        return Ux.Group("pos-ticket-header-chips", wrap);
    }

    // One chip from its id, or null when it does not show right now.
    private UIElement? HeaderChip(string id) => id switch
    {
        "serviceMode" => ServiceModeChoice() ?? Ux.Segmented(
            Ux.Id("pos-chip-service-mode"), PosAppStrings.PosModeLabel,
            (PosAppStrings.PosModeTable, ServiceMode == PosServiceMode.Table,
                () => SetServiceModeChip(PosServiceMode.Table)),
            (PosAppStrings.PosModeCounter, ServiceMode == PosServiceMode.Counter,
                () => SetServiceModeChip(PosServiceMode.Counter))),
        "customerContext" => Ux.Chip(CustomerCommandLabel(), true, Ux.Id("pos-chip-customer"),
            () => _ = OpenCustomerAsync()),
        "creditAvailable" => CreditChip(),
        "birthdayOffer" => BirthdayChip(),
        "scheduleChip" => PosPcCommands.ClockTime(_ui.ScheduledFor, TimeZoneInfo.Local) is { } at
            ? Ux.Chip("🕒 " + at, true, Ux.Id("pos-chip-schedule"), () => { })
            : null,
        "hallPanel" => Ux.Chip("🗺 " + PosAppStrings.PosHallPanelTitle, false,
            Ux.Id("pos-hall-chip"), () =>
            {
                // The ticket sheet closes first, so it does not stay open over the hall.
                CloseTicketSheet();
                _shell.OpenHall();
            }),
        "shiftChip" => ShiftChip(),
        _ => null,
    };

    // The cash shift: closed, or opened at a time. Clicking opens the shift's money commands.
    private UIElement ShiftChip()
    {
        var shift = _shell.Models.Shift.State.Value;
        // The open time is added only when it formats. Otherwise the chip shows the label alone.
        string text = !shift.HasOpenShift
            ? "💰 " + PosAppStrings.PosShiftClosedChip
            : "💰 " + PosAppStrings.PosShiftOpenedAt
              + (PosPcCommands.ClockTime(shift.Current?.OpenedAt, TimeZoneInfo.Local) is { } at ? " " + at : "");
        return Ux.Chip(text, shift.HasOpenShift, Ux.Id("pos-cash-shift-chip"), OpenShiftChipMenu);
    }

    // Credit on the account the ticket points at, and nothing else is ever quoted — a
    // balance for another customer's phone would be worse than no number. The phone is
    // the only key; a ticket without one has nothing to look up, and the chip is absent.
    private UIElement? CreditChip()
    {
        if (_ui.Customer is not { } customer) return null;
        // The ticket's own location comes first, and the session location is the fallback.
        if ((_ui.Location?.Id ?? Session.CurrentLocation?.Id) is not { } loc) return null;
        string phone = customer.Digits;
        if (phone.Length == 0) return null;

        // Reload only when there is no cached balance, it belongs to another phone, or it is older
        // than CreditTtl and no load is running. A running load blocks a second request for the
        // same phone.
        if (_credit is not { } c || c.Item1 != phone || (!c.Item5 && DateTime.UtcNow - c.Item4 > CreditTtl))
            LoadCredit(loc, phone);

        // _credit is never null here, because it was cached already or LoadCredit just set it.
        var (shownPhone, value, failed, _, loading) = _credit!.Value;
        PosPcCommands.CreditChip state = PosPcCommands.CreditChipOf(failed,
            loading && shownPhone == phone && value is null ? null : value);
        (string line, string tip) = PosPcCommands.CreditChipText(state, Pc, amount => Ux.Price(amount, _ui.Currency));
        switch (state.Kind)
        {
            case PosPcCommands.CreditChipKind.Owed:
            case PosPcCommands.CreditChipKind.Credit:
                if (PosPcCommands.ClockTime(value?.ComputedAt, TimeZoneInfo.Local) is { } hh)
                    tip += " " + PosPcCommandTexts.Fill(Pc.CreditCheckedAt, "date", hh);
                break;
        }

        ToggleButton chip = Ux.Chip("💳 " + line, false, Ux.Id("pos-credit-chip"), () =>
        {
            // A stale chip refetches on click instead of opening the customer, so a waiter can
            // refresh the number without leaving the ticket.
            if (state.Kind == PosPcCommands.CreditChipKind.Stale) LoadCredit(loc, phone);
            else _ = OpenCustomerAsync();
        });
        chip.ToolTip = tip;
        return chip;
    }

    // One request per phone. A slow balance would otherwise get a fresh lookup on every
    // repaint.
    private void LoadCredit(string locationId, string phone)
    {
        // Keep the last balance only for the same phone, so a refresh still shows the old number.
        // A different phone starts from nothing and never shows another customer's credit.
        CustomerCredit? shown = _credit is { } c && c.Item1 == phone ? c.Item2 : null;
        // The fields are phone, value, failed, stamp and loading. The stamp is reset on every load
        // request.
        _credit = (phone, shown, false, DateTime.UtcNow, true);
        _ = LoadCreditAsync(locationId, phone, shown);
    }

    private async System.Threading.Tasks.Task LoadCreditAsync(string locationId, string phone, CustomerCredit? prev)
    {
        CustomerCredit? credit = null;
        bool failed = false;
        // A null answer counts as a failure, the same as an exception.
        try { credit = await Ctl.LoadCustomerCreditAsync(locationId, phone, Session.Life); failed = credit is null; }
        catch (OperationCanceledException) { return; }
        catch (Exception) { failed = true; }
        // Both a late result and a failure for an earlier phone are dropped here.
        if (_credit is not { } now || now.Item1 != phone) return;   // A different customer came in mid-flight — its own load runs.
        // On failure the previous balance stays on screen and the failed flag marks it. The stamp
        // restarts the TTL from the moment the load finished.
        _credit = (phone, credit ?? prev, failed, DateTime.UtcNow, false);
        QueueRender();
    }

    private void SetServiceModeChip(PosServiceMode mode)
    {
        // Choosing the current mode does nothing, so there is no settings notification and no
        // repaint.
        if (Session.Prefs.ServiceMode == mode) return;
        Session.Prefs.ServiceMode = mode;
        _shell.NotifyViewSettingsChanged();
        QueueRender();
    }

    private void OpenShiftChipMenu()
    {
        CloseTicketSheet();
        // Whether the shift is open is read once, so the command list stays fixed while the sheet
        // is open. Busy is read again on every rebuild of the states.
        bool open = _shell.Models.Shift.State.Value.HasOpenShift;
        // Same money commands as the hall footer, same handlers — the menu places them
        // where a waiter already works, it does not run a second cash path.
        string[] ids = open
            ? ["cashIn", "cashOut", "cashDrop", "xReport", "closeCashShift"]
            : ["openCashShift"];
        _shell.Open(new PosCommandsSheet(
            _shell,
            () => [.. ids.Select(i => new PosCommandState(i, Enabled: !_shell.Models.Shift.State.Value.Busy))],
            i => i == "openCashShift" ? "🟢 " + PosAppStrings.PosOpenShift : CommandLabel(i),
            i => Ux.Id("pos-shift-chip-" + i),
            i => { if (i == "openCashShift") _shell.OpenCashShift(true); else RunCommand(i); },
            "pos-shift-chip-sheet"),
            "pos-shift-chip-menu", SheetPlacement.Right, 380);
    }

    // The queue and its failure log, from the menu's tasks. The log is watched, so the
    // list follows it while the dialog is open.
    private async System.Threading.Tasks.Task OpenPrintQueueAsync()
    {
        DravaTra.Service.PrintQueue.PrintQueueTexts t = DravaTra.Service.PrintQueue.PrintQueueTexts.ForLocale(Session.Locale);
        IReadOnlyList<DravaTra.Service.PrintQueue.BridgePrintJob> jobs = [];
        DravaTra.Service.PrintQueue.PrintFailureLog log = Session.PrintFailures;
        var selected = new HashSet<string>(StringComparer.Ordinal);
        StackPanel bridgeBox = Ux.Column(4), failBox = Ux.Column(4);
        // Messages land in their own output row, so the section width rides on one
        // fixed layout instead of jumping every time a message appears or changes.
        ContentControl bridgeNote = new() { IsTabStop = false, Focusable = false };
        ContentControl failNote = new() { IsTabStop = false, Focusable = false };
        // The click handler passes the button itself, so the variable must exist before the button
        // is made.
        Button retrySelected = null!;
        retrySelected = Ux.Button(t.RetrySelected, Ux.Id("pos-print-queue-retry-selected"), () => _ = RetryFailedJobsAsync(
            selected, retrySelected, failBox, failNote, t), ButtonKind.Tonal, true);
        TextBlock hint = Ux.Caption(DravaTra.Service.PrintQueue.PrintQueueTexts.Fill(t.Hint, "n",
            3.ToString(CultureInfo.CurrentCulture)));
        hint.TextWrapping = TextWrapping.Wrap;
        TextBlock note = Ux.Caption(t.FailedHint);
        note.TextWrapping = TextWrapping.Wrap;
        StackPanel body = Ux.Column(8,
            Ux.Section(t.BridgeSection), hint, bridgeBox, bridgeNote,
            Ux.Divider(),
            Ux.Section(t.FailedSection), note, failBox, retrySelected, failNote);

        void FillBridge()
        {
            bridgeBox.Children.Clear();
            var items = DravaTra.Receipts.ReceiptJobBridge.Pending(jobs);
            if (items.Count == 0) { bridgeBox.Children.Add(Ux.Muted(t.NoneReady)); return; }
            foreach (DravaTra.Receipts.ReceiptBridgeItem item in items)
                bridgeBox.Children.Add(BridgeReceiptRow(
                    item, selected, () => FillFailedBox(failBox, failNote, retrySelected, jobs, log, selected, t)));
        }

        // Reads the bridge's queue again and redraws it; an unreachable or older bridge says so.
        async Task FillBridgeAsync()
        {
            var read = await PrintJobs(false).ListAsync(Session.Life);
            jobs = read.Jobs;
            FillBridge();
            if (!read.Reachable) bridgeBox.Children.Add(Ux.Muted(t.NoBridge));
            else if (read.Unsupported) bridgeBox.Children.Add(Ux.Muted(t.OldBridge));
        }

        // The failure log may change from any thread; the box is redrawn on this view's thread.
        void LogChanged() => Dispatcher.BeginInvoke(() => FillFailedBox(failBox, failNote, retrySelected, jobs, log, selected, t));

        FillBridge();
        bridgeBox.Children.Add(Ux.Muted("…"));
        _ = FillBridgeAsync();
        // Background priority keeps the 5-second refresh behind input and layout work.
        var timer = new DispatcherTimer(DispatcherPriority.Background, Dispatcher)
        {
            Interval = TimeSpan.FromSeconds(5),
        };
        timer.Tick += (_, _) => _ = FillBridgeAsync();
        // The handler is removed in the finally block, so a closed dialog no longer reacts to log
        // changes.
        log.Changed += LogChanged;
        FillFailedBox(failBox, failNote, retrySelected, jobs, log, selected, t);
        timer.Start();
        try
        {
            await GarvoraDialogs.ShowAsync(this, new GarvoraDialog
                {
                    Title = t.Title, Content = Scrolled(body, 520),
                    PrimaryText = t.Close, ShowSecondary = false,
                    PrimaryTestId = Ux.Id("pos-print-queue-close"),
                }.TestId("pos-print-queue-sheet"));
        }
        finally
        {
            // Stop the timer before anything else, so a tick cannot refill boxes after the dialog
            // has gone.
            timer.Stop();
            log.Changed -= LogChanged;
            // Retries made in the dialog can change the ticket, so the view renders again once it
            // closes.
            QueueRender();
        }
    }

    // ---- quick menu -------------------------------------------------------------------

    private PosQuickTileSaveTexts QtTexts => PosQuickTileSaveTexts.ForLocale(Session.Locale);

    private PosQuickMenuEditTexts QmTexts => PosQuickMenuEditTexts.ForLocale(Session.Locale);

    private PosStickyVariantTexts StickyTexts => PosStickyVariantTexts.ForLocale(Session.Locale);

    /// <summary>
    /// Built once and cached. The data bucket is read through the delegate on each use, so a brand
    /// change after this point still counts.
    /// </summary>
    private PosQuickMenuWriter QmWriter => _qmWriter ??= new PosQuickMenuWriter(
        Session.Storage,
        () => Session.Auth.Sessions.Brand.DataBucket,
        Session.SendCloudFrame,
        (loc, rev) => Session.SettingsLive.NoteApplied(loc, rev));

    // The line a new tile is saved from: the selected one, as the rules pick it.
    private TicketLine? QuickTileTarget() =>
        PosQuickTileSave.TargetLine(_ui.Lines, SelectedLine()?.LineId);

    /// <summary>
    /// Replacements run in order, ordinal and case-sensitive. FillAll("{a} {b}", ("a","1"),
    /// ("b","2")) gives "1 2". A value that contains a later key's placeholder is replaced as well.
    /// </summary>
    private static string FillAll(string s, params (string Key, string Value)[] vars) =>
        vars.Aggregate(s, (acc, v) => acc.Replace("{" + v.Key + "}", v.Value, StringComparison.Ordinal));

    // Saving a tile, editing the quick menu, and the sticky variant. The sticky choice is
    // watched while the view is loaded, so the commands follow it.
    private PosCommandHandler QuickMenuCommands() => new(
        c =>
        {
            // The context builder runs on every command refresh, so the flag lets the sticky watch
            // subscribe once. Unloaded clears the flag, so the next load subscribes again.
            if (!_stickyWatch)
            {
                _stickyWatch = true;
                Ctl.Sticky.Changed += OnCommandInputs;
                Unloaded += (_, _) =>
                {
                    Ctl.Sticky.Changed -= OnCommandInputs;
                    _stickyWatch = false;
                };
            }
            TicketLine? target = QuickTileTarget();
            int armed = Ctl.Sticky.Value.Count;
            return c.With("quickMenu.screen", true)
                .With("quickMenu.shown", PosFavorites.BlockShown(_ui.View, "quickMenu"))
                .With("quickMenu.target", target is not null)
                .With("quickMenu.weight", PosQuickTileSave.LineBlock(target) == PosQuickTileLineBlock.Weight)
                .With("sticky.screen", true)
                .With("sticky.armed", armed > 0)
                .With(PosStickyVariantCommands.Facts.Count(armed), armed > 0);
        },
        id => id switch
        {
            "quickTileSave" => "★ " + QtTexts.Command,
            "quickMenuEdit" => "✎ " + QmTexts.QmEditTitle,
            "stickyVariant" => "📏 " + (Ctl.Sticky.Value is { Count: > 0 } choice
                ? PosStickyVariantTexts.Fill(StickyTexts.CmdArmed, "v", PosStickyVariant.Label(choice))
                : StickyTexts.Cmd),
            _ => null,
        },
        id =>
        {
            switch (id)
            {
                case "quickTileSave":
                    CloseTicketSheet();
                    // The command still counts as handled when no line qualifies. The sheet has
                    // closed and nothing is saved.
                    if (QuickTileTarget() is { } line) QuickTileSaveAsync(line);
                    return true;
                case "quickMenuEdit":
                    CloseTicketSheet();
                    _ = QuickMenuWriteAsync();
                    return true;
                case "stickyVariant":
                    // The same command toggles. When a variant is armed it clears it, otherwise it
                    // opens the picker.
                    if (Ctl.Sticky.Value.Count > 0) Ctl.ClearSticky();
                    else StickyVariantAsync();
                    return true;
                default:
                    return false;
            }
        },
        id => id switch
        {
            "quickTileSave" => PosQuickMenuCommands.WhySave(CommandContext()) switch
            {
                PosQuickMenuCommands.Why.NoRight => QtTexts.CommandNoRight,
                PosQuickMenuCommands.Why.NoLine => QtTexts.CommandNoLine,
                PosQuickMenuCommands.Why.Weight => QtTexts.CommandWeight,
                _ => QuickTileTarget() is { } line
                    ? PosQuickTileSaveTexts.Fill(QtTexts.CommandFor, "name", line.Name)
                    : null,
            },
            "quickMenuEdit" => Session.CanHallAdmin ? null : QtTexts.CommandNoRight,
            "stickyVariant" => Ctl.Sticky.Value.Count > 0 ? StickyTexts.CmdArmedHint : StickyTexts.CmdHint,
            _ => null,
        });

    private string? QuickCategoryOf(string itemId) =>
        _ui.Categories.FirstOrDefault(c => c.Items.Any(i => i.Id == itemId))?.Id;

    // One write of the quick menu for this location. Without a location or a design key
    // nothing is written; a saved text is applied here at once.
    private async System.Threading.Tasks.Task<QuickMenuSave> WriteQuickMenuAsync(
        Func<IReadOnlyList<IReadOnlyList<string>>, IReadOnlyDictionary<string, PosQuickTile>, QuickMenuEdit> edit)
    {
        string? loc = _ui.Location?.Id;
        // A design key is requested only when there is a location.
        string? key = loc is null ? null : await Session.DesignKeyAsync(loc, Session.Life);
        if (loc is null || key is null)
            return new QuickMenuSave(QuickMenuSaveKind.NoKey, null, null, null, null, null);
        QuickMenuSave r = await QmWriter.SaveAsync(key, loc, edit, Session.Life);
        // A saved text is applied only when the write succeeded and gave a text back. Other
        // outcomes leave the applied design as it was.
        if (r.Kind == QuickMenuSaveKind.Saved && r.Text is { } text)
            await Session.ApplyWrittenDesignAsync(loc, text);
        Session.Log.Info("pos.quickmenu",
            $"write {r.Kind} sections={string.Join(',', r.Sections ?? Array.Empty<string>())}");
        return r;
    }
}
