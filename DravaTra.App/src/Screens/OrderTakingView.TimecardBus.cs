/*
 * Builds command handlers for the order bus: each bundles Facts, Label, Run and Hint delegates
 * keyed by string command ids, and also builds the Quick menu tile-save dialog and the sticky-size
 * dialog. Facts add flags to a PosCommandContext, and some Facts reads have side effects: starting
 * the item-card watch or a throttled print-queue poll. Run returns false for ids a handler does
 * not own. Each Run branch it handles closes the ticket sheet before opening its screen. The
 * School-Pay model, the time-clock flow and the hook flags are created or set once, on first use,
 * and kept in fields.
 */
using System.ComponentModel;
using System.Diagnostics;
using System.Windows;
using System.Windows.Automation;
using Garvora.Core.Time;
using DravaTra.App.Session;
using DravaTra.App.Ui;
using DravaTra.Catalog;
using DravaTra.Money.StoreCredit;
using DravaTra.OrderLifecycle;
using DravaTra.Service.AdScreen;
using DravaTra.Service.PrintQueue;
using DravaTra.Service.QuickMenu;
using DravaTra.Service.School;
using DravaTra.Service.WebLinks;
using DravaTra.ShiftTasks;
using DravaTra.Taking;
using DravaTra.TimeClock;
using Garvora.Scan;
using Garvora.UI.Controls;
using Garvora.UI.Input;

namespace DravaTra.App.Screens;

/// <summary>
/// Order bus command groups of OrderTakingView (store-credit return, School-Pay, serial capture,
/// print queue / quick links / ad screen, staff time clock) and the Quick menu and sticky-size dialogs.
/// </summary>
public sealed partial class OrderTakingView
{
    /// <summary>
    /// Resolved again on every read from Session.Locale, so labels and hints follow a locale change
    /// on their next read.
    /// </summary>
    private PosStoreCreditTexts CreditTexts =>
        PosStoreCreditTexts.ForLocale(Session.Locale);

    private bool ReturnCreditEnabled()
    {
        // The view's own location wins, and the session location is only the fallback; with
        // neither, the command reports disabled.
        var loc = _ui.Location
            ?? Session.CurrentLocation;
        return loc is not null
            && Session.TakingSettings.StoreCreditRefundOf(loc.Id);
    }

    /// <summary>
    /// The returnCredit.on fact is always true, so the command stays listed, while enabled tracks
    /// the location setting. The CommandOff hint is given only while that setting is off.
    /// </summary>
    private PosCommandHandler ReturnCreditCommands() => new(
        Facts: c => c.With("returnCredit.on", true)
            .With("returnCredit.enabled", ReturnCreditEnabled()),
        Label: id => id == "returnCredit" ? "🎁 " + CreditTexts.Command : null,
        Run: id =>
        {
            if (id != "returnCredit") return false;
            CloseTicketSheet();
            // The credit intent is set on the shared receipts model before the receipts screen
            // opens, so the flag is already in place when it opens.
            _shell.Models.Receipts.CreditIntent = true;
            _shell.OpenReceipts();
            return true;
        },
        Hint: id => id == "returnCredit" && !ReturnCreditEnabled()
            ? CreditTexts.CommandOff : null);

    /// <summary>The School-Pay model, built and attached to the shell on first use.</summary>
    private PosSchoolPayModel SchoolPay
    {
        get
        {
            // Later reads return the cached model, so Attach runs at most once for each view
            // instance.
            if (_schoolPay is not null) return _schoolPay;
            var models = _shell.Models;
            _schoolPay = new PosSchoolPayModel(Session, models.Shift, models.Card, models.Operator);
            SchoolPayView.Attach(_shell, _schoolPay);
            return _schoolPay;
        }
    }

    private PosCommandHandler SchoolCommands() => new(
        Facts: WithSchoolFact,
        Label: id => id == "schoolPay"
            ? "🎓 " + PosSchoolPayTexts.ForLocale(Session.Locale).MenuAction
            : null,
        Run: id =>
        {
            if (id != "schoolPay") return false;
            CloseTicketSheet();
            SchoolPay.Open();
            return true;
        },
        Hint: null);

    private PosSerialTexts SerialTexts =>
        PosSerialTexts.ForLocale(Session.Locale);

    /// <summary>
    /// Watches the item cards: subscribed lazily on the first facts read and dropped when the
    /// view unloads.
    /// </summary>
    private void WatchItemCards()
    {
        // The flag keeps repeated Facts reads from stacking subscriptions, which would make
        // OnCommandInputs run several times for each card change.
        if (_itemCardsWatch) return;
        _itemCardsWatch = true;
        Ctl.ItemCardsRev.Changed += OnCommandInputs;
        Unloaded += StopItemCards;
    }

    private void StopItemCards(object sender, System.Windows.RoutedEventArgs e)
    {
        // Both the Unloaded handler and the card subscription are removed and the flag is cleared,
        // so a Facts read after a reload subscribes afresh.
        Unloaded -= StopItemCards;
        Ctl.ItemCardsRev.Changed -= OnCommandInputs;
        _itemCardsWatch = false;
    }

    private PosCommandHandler SerialCommands() => new(
        Facts: c =>
        {
            // Reading the serial facts is what starts the watch, so card changes refresh command
            // inputs only once the serial command has been evaluated.
            WatchItemCards();
            return c.With("serial.screen", true)
                .With("serial.target", Ctl.SerialTargetLine(SelectedLine()?.LineId) is not null)
                .With("serial.locked", !Ctl.SerialCanEdit);
        },
        Label: id => id == "serialCapture" ? "#️⃣ " + SerialTexts.Command : null,
        Run: id =>
        {
            if (id != "serialCapture") return false;
            CloseTicketSheet();
            // Looked up again at click time rather than reused from Facts, since the selection may
            // have changed in between. With no selected line the id passed is null.
            var target = Ctl.SerialTargetLine(SelectedLine()?.LineId);
            // OpenAsync is not awaited, and the command reports handled whether it opened the
            // capture or only flashed the no-target text.
            if (target is not null) SerialCaptureView.OpenAsync(this, Session, Ctl, target);
            else Session.ShowFlash(SerialTexts.BlockedNone);
            return true;
        },
        Hint: id => id != "serialCapture" ? null
            : PosSerialCommands.WhyOff(CommandContext()) switch
            {
                PosSerialCommands.Why.NoLine => SerialTexts.BlockedNone,
                PosSerialCommands.Why.Settled => SerialTexts.BlockedLocked,
                _ => null,
            });

    private PosCommandHandler ServiceCommands()
    {
        // Building this handler is what hooks the print-failure events; the guard inside makes
        // repeated builds harmless.
        HookServiceEvents();
        return new(
            Facts: ServiceFacts, Label: ServiceLabel, Run: ServiceRun, Hint: ServiceHint);
    }

    /// <summary>
    /// The print-failure watch lives on Loaded/Unloaded, not behind a facts check.
    /// </summary>
    private void HookServiceEvents()
    {
        // The Loaded and Unloaded lambdas are never removed, so the flag keeps exactly one pair of
        // them attached to the view.
        if (_serviceHooked) return;
        _serviceHooked = true;
        Loaded += (_, _) => Session.PrintFailures.Changed += OnPrintFailuresChanged;
        Unloaded += (_, _) => Session.PrintFailures.Changed -= OnPrintFailuresChanged;
        // Loaded has already fired for a view that is already loaded, so the first subscription
        // has to be made here directly.
        if (IsLoaded) Session.PrintFailures.Changed += OnPrintFailuresChanged;
    }

    /// <summary>
    /// Queues the render on the view's dispatcher at Background priority instead of rendering
    /// inline inside the Changed callback.
    /// </summary>
    private void OnPrintFailuresChanged() =>
        Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background, new Action(QueueRender));

    private PosCommandContext ServiceFacts(PosCommandContext c)
    {
        // Facts report the count from the last finished poll; the poll started here only updates
        // _pqWaiting later and then queues a render.
        MaybePollPrintQueue();
        return c.With("pq.on", true).With("pq.bridgeLinked", BridgeKnown)
            .With("pq.waiting", BridgeKnown ? _pqWaiting : 0)
            .With("pq.failed", Session.PrintFailures.Count)
            .With("wl.on", true)
            .With("ad.on", true).With("ad.forbidden", _adForbidden);
    }

    private string? ServiceLabel(string id) => id switch
    {
        "printQueueOpen" => "📠 " + PrintQueueTexts.ForLocale(Session.Locale).Title,
        "webLinks" => "🔗 " + WebLinksTexts.ForLocale(Session.Locale).Cmd,
        "adScreen" => "🎛️ " + AdScreenTexts.ForLocale(Session.Locale).Command,
        _ => null,
    };

    /// <summary>
    /// These hints are returned for their ids whatever the current state; no state check is made
    /// here.
    /// </summary>
    private string? ServiceHint(string id) => id switch
    {
        "printQueueOpen" => PrintQueueTexts.ForLocale(Session.Locale).NeedBridge,
        "adScreen" => AdScreenTexts.ForLocale(Session.Locale).Offline,
        _ => null,
    };

    private bool ServiceRun(string id)
    {
        switch (id)
        {
            case "printQueueOpen":
                CloseTicketSheet();
                OpenPrintQueueAsync();
                return true;
            case "webLinks":
                CloseTicketSheet();
                OpenWebLinksAsync();
                return true;
            case "adScreen":
                CloseTicketSheet();
                OpenAdScreenAsync();
                return true;
            default: return false;
        }
    }

    private Task<Garvora.Print.Bridge.BridgeLink?> PrintBridgeLinkAsync(bool probe, CancellationToken ct) =>
        Session.Bridge.DeviceLinkAsync(ct, probe);

    /// <summary>
    /// A new client is made on each call, and its transport asks the session bridge for the device
    /// link on each request, passing the probe flag through.
    /// </summary>
    private BridgeJobsClient PrintJobs(bool probe) =>
        new(new BridgeLinkJobsTransport(ct => PrintBridgeLinkAsync(probe, ct)));

    private void MaybePollPrintQueue()
    {
        // Skips the poll while one is still running, or while less than PrintQueuePoll has passed
        // since the last poll started.
        if (_pqPolling || DateTime.UtcNow - _pqPolledAt < PrintQueuePoll) return;
        _pqPolling = true;
        // The timestamp is taken at the start rather than at completion, so the interval is
        // measured from one poll start to the next.
        _pqPolledAt = DateTime.UtcNow;
        // Not awaited, so the Facts read returns at once without waiting for the poll.
        PollPrintQueueAsync();
    }

    private async Task PollPrintQueueAsync()
    {
        try
        {
            var read = await PrintJobs(false).ListAsync(Session.Life);
            // An unreachable bridge counts as zero waiting jobs.
            var v = read.Reachable ? read.Jobs.Count : 0;
            // A render is queued only when the count changes, so steady polls cause no redraw.
            if (v == _pqWaiting) return;
            _pqWaiting = v;
            QueueRender();
        }
        catch (OperationCanceledException) { }
        finally
        {
            // Cleared in finally so the next poll can start even after a cancellation or an error.
            _pqPolling = false;
        }
    }

    /// <summary>
    /// Opens the URL through the shell; false when the system can't open it.
    /// </summary>
    private static bool OpenInBrowser(string url)
    {
        try
        {
            // UseShellExecute lets the operating system open the URL with its default handler
            // instead of trying to start it as an executable.
            Process.Start(new ProcessStartInfo(url) { UseShellExecute = true });
            return true;
        }
        catch (Exception w) when (w is Win32Exception or InvalidOperationException or PlatformNotSupportedException)
        {
            return false;
        }
    }

    /// <summary>List previews: scroll inside, capped at the given height.</summary>
    private static System.Windows.UIElement Scrolled(
        System.Windows.UIElement content, double maxHeight = 520) => new System.Windows.Controls.ScrollViewer
    {
        Content = content,
        MaxHeight = maxHeight,
        VerticalScrollBarVisibility = System.Windows.Controls.ScrollBarVisibility.Auto,
        HorizontalScrollBarVisibility = System.Windows.Controls.ScrollBarVisibility.Disabled,
    };

    /// <summary>
    /// Confirm card for saving a ticket line as a Quick menu tile: name, tab and quantity.
    /// </summary>
    private async Task QuickTileSaveAsync(Garvora.Orders.Taking.TicketLine line)
    {
        var t = QtTexts;
        var tabs = PosQuickTileSave.Tabs(_ui.View.QuickMenuTabs);
        var tab = QuickTabDefault;
        var busy = false;
        GarvoraDialog? dialog = null;
        var error = new System.Windows.Controls.ContentControl { IsTabStop = false, Focusable = false };
        // Saving is blocked while a save is in progress, while the shell is in background mode
        // (which the error display sets), or in station mode.
        bool CanSave() => !busy && !_shell.IsBackground && !Session.StationMode.Value;

        var body = Ux.Column(10);
        var intro = Ux.Caption(PosQuickTileSaveTexts.Fill(t.Intro, "name", line.Name));
        intro.TextWrapping = TextWrapping.Wrap;
        AutomationProperties.SetAutomationId(intro, Ux.Id("pos-quick-tile-save-intro"));
        body.Children.Add(intro);
        var summary = PosQuickTileSave.Summary(line);
        if (summary.Length > 0)                        // the block the tile will order
        {
            var block = Ux.Text(summary, "Garvora.Text.Body", null, true, true);
            AutomationProperties.SetAutomationId(block, Ux.Id("pos-quick-tile-save-summary"));
            body.Children.Add(block);
        }
        var name = Ux.Input(Ux.Id("pos-quick-tile-save-name"), t.NameLabel, "", maxLength: 40);
        body.Children.Add(Ux.Labeled(t.NameLabel, name));
        body.Children.Add(Ux.Caption(t.NameHint));
        var tabRow = new System.Windows.Controls.WrapPanel();
        var tabFull = new System.Windows.Controls.ContentControl { IsTabStop = false, Focusable = false };
        body.Children.Add(Ux.Section(t.TabLabel));
        var tabBand = new System.Windows.Controls.UserControl
        {
            Content = tabRow, IsTabStop = false, Focusable = false,
        };
        AutomationProperties.SetAutomationId(tabBand, Ux.Id("pos-quick-tile-save-tabs"));
        body.Children.Add(tabBand);
        body.Children.Add(tabFull);
        // The quantity is prefilled with the clamped line quantity and formatted with the
        // invariant culture, so the digits-only, two-character field gets plain digits.
        var qty = Ux.Input(Ux.Id("pos-quick-tile-save-qty"), t.QtyLabel,
            DravaTra.Catalog.PosQuickTiles.ClampQty(line.Quantity).ToString(System.Globalization.CultureInfo.InvariantCulture),
            digits: true, maxLength: 2);
        body.Children.Add(Ux.Labeled(t.QtyLabel, qty));
        body.Children.Add(Ux.Caption(t.QtyHint));
        if (PosQuickTileSave.HasMarks(line))
        {
            var marks = Ux.Caption(t.MarksNote);
            marks.TextWrapping = TextWrapping.Wrap;
            AutomationProperties.SetAutomationId(marks, Ux.Id("pos-quick-tile-save-marks"));
            body.Children.Add(marks);
        }
        body.Children.Add(error);
        // The save dialog writes the tile into the picked tab and closes on success.
        var save = new QuickTileSaveDialog { view = this, line = line, t = t, tabs = tabs, tabRow = tabRow, tabFull = tabFull, error = error, qty = qty, name = name };

        // Rebuilds the tab chips, whose callbacks write the local tab, and enables Save only when
        // CanSave holds and Validate returns no error for the current name and tab.
        async Task Refresh()
        {
            // Does nothing once the dialog is closed; dialog is assigned before the first call,
            // which makes the null-forgiving access hold.
            if (!dialog!.IsOpen) return;
            var draft = _ui.View;
            QuickMenuTabsUi.Fill(tabRow, tabs, i => tab = i, busy, tab);
            await QuickMenuTabsUi.FillFullWatchedAsync(tabFull, tabRow, i => tab = i, busy, tab,
                static () => { });
            PosTabKeys.WatchTabBar(tabRow, tabRow.Children.OfType<FrameworkElement>());
            dialog.PrimaryEnabled = CanSave()
                && PosQuickTileSave.Validate(name.Text, draft.QuickTiles, tabs, tab) is null;
        }

        bool SaveNow()
        {
            if (!dialog!.PrimaryEnabled) return false;
            // Validation runs again at click time against the current taking view's tiles, because
            // tiles may have changed since the last Refresh.
            var at = PosQuickTileSave.Error(
                PosQuickTileSave.Validate(name.Text, Ctl.Taking.Value.View.QuickTiles, tabs, tab), t);
            if (at != null)
            {
                ((GarvoraDialogHost)dialog).ModalKey += (object? _, System.Windows.Input.KeyEventArgs e) =>
                {
                    if (e.Key != System.Windows.Input.Key.Enter || error.Content is not FrameworkElement peek)
                        return;
                    var kb = System.Windows.Input.Keyboard.FocusedElement as System.Windows.DependencyObject;
                    if (kb is null || peek.IsAncestorOf(kb)) return;
                    peek.Focus();
                    Garvora.UI.Accessibility.GarvoraFocusPolicy.Focus(peek);
                    e.Handled = true;
                };
                // The shell is put into background mode while the error is explained; the callback
                // passed to Explain takes it out again, and CanSave stays false meanwhile.
                Explain(error, at, t.Title, () => { _shell.IsBackground = false; });
                _shell.IsBackground = true;
                return false;
            }
            error.Content = null;
            // The picked tab is copied into the save object only now, because the tab chip
            // callbacks keep changing the local tab up to this point.
            save.tab = tab;
            return save.OnPrimary();
        }
        dialog = new GarvoraDialog
        {
            Title = "★ " + t.Title,
            Content = new System.Windows.Controls.ScrollViewer      // cap + internal scroll
            {
                Content = body,
                VerticalScrollBarVisibility = System.Windows.Controls.ScrollBarVisibility.Auto,
                MaxHeight = 560,
            },
            PrimaryText = t.Save,
            SecondaryText = t.Cancel,
            ShowSecondary = true,
            PrimaryTestId = Ux.Id("pos-quick-tile-save-confirm"),
            SecondaryTestId = Ux.Id("pos-quick-tile-save-cancel"),
            BeforePrimary = SaveNow,
        };
        // Assigned after construction because the dialog initializer refers to SaveNow, which
        // captures the dialog variable.
        save.dialog = dialog;
        // Started without awaiting and before ShowAsync; if the dialog is not yet open, Refresh
        // returns at its IsOpen check.
        _ = Refresh();
        await GarvoraDialogs.ShowAsync(this, dialog
            .TestId("pos-quick-tile-save-modal"));
    }

    /// <summary>
    /// Sticky size: the sizes that stay armed for the next lines, one chip per choice plus any
    /// typed-in size. Apply arms the picked set.
    /// </summary>
    private async Task StickyVariantAsync()
    {
        var t = StickyTexts;
        var choices = Ctl.StickyChoices();
        // The picked set starts from the currently armed sizes. extra holds sizes typed in during
        // this dialog only and is not kept afterwards.
        var picked = Ctl.Sticky.Value;
        var extra = new System.Collections.Generic.List<PosStickyChoice>();
        GarvoraDialog? dialog = null;
        var chips = new System.Windows.Controls.WrapPanel();
        var chipsBox = new System.Windows.Controls.UserControl
        { Content = chips, IsTabStop = false, Focusable = false };
        AutomationProperties.SetAutomationId(chipsBox, Ux.Id("pos-sticky-variant-choices"));
        var none = Ux.Muted(t.None);
        none.TextWrapping = TextWrapping.Wrap;
        AutomationProperties.SetAutomationId(none, Ux.Id("pos-sticky-variant-none"));
        void Render()
        {
            // Every chip is rebuilt on each render, so a chip's selected state always comes from
            // picked. Clicking a chip toggles that size in picked and renders again.
            chips.Children.Clear();
            foreach (var s in choices.Concat(extra))
            {
                var chip = Ux.ChoiceChips(new System.Windows.Controls.ItemsControl
                {
                    ItemsSource = new[]
                    {
                        new PosChoiceItem(s.Key, s.Name, Ux.Id("pos-sticky-variant-chip-" + s.Name), picked.Any(p => p.Key == s.Key), true),
                    },
                });
                chip.Margin = new System.Windows.Thickness(0, 3, 5, 3);
                chip.AddHandler(System.Windows.Controls.Primitives.ButtonBase.ClickEvent, new RoutedEventHandler((_, _) => { picked = PosStickyVariant.Toggle(picked, s); Render(); }));
                // At the limit, a chip's automation name is its Offer text instead of its name.
                AutomationProperties.SetName(chip, s.AtLimit ? s.Offer : s.Name);
                Ux.AnchorAuto(chips, chip, null, () => s.Name);
                chips.Children.Add(chip);
            }
            // The none note depends only on whether any size was typed in, not on what is picked.
            none.Visibility = extra.Count == 0 ? Visibility.Visible : Visibility.Collapsed;
        }

        var custom = Ux.Input(Ux.Id("pos-sticky-variant-custom"), t.Custom, "", maxLength: 40);
        void Add()
        {
            // Invalid or already listed labels leave the armed choice untouched.
            if (PosLabelRules.Normalize(custom.Text) is not { } typed) return;
            // An exact match with a listed name changes nothing and leaves the typed text in the
            // field.
            if (choices.Any(s => s.Name == typed) || extra.Any(s => s.Name == typed)) return;
            // A typed name naming an existing choice picks that choice.
            var bare = Mention.Suffix(typed);
            // SingleOrDefault throws if more than one listed choice carries the bare name. A match
            // switches the picked set to it through ScaleSwitch instead of adding a new chip.
            var hit = choices.Concat(extra).SingleOrDefault(s => s.Name == bare);
            if (hit is not null)
            {
                picked = PosStickyVariant.ScaleSwitch(picked, hit.Name);
                custom.Text = "";
                Render();
                custom.Focus();
                return;
            }
            // A new typed size is only listed, not picked; the user still has to click its chip.
            extra.Add(new PosStickyChoice(bare, Offer: null));
            custom.Text = "";
            Render();
            custom.Focus();
        }
        // Enter-on-Custom adds.
        custom.KeyDown += (_, e) =>
        {
            if (e.Key != System.Windows.Input.Key.Enter) return;
            // Marking Enter handled keeps the key from travelling further up the element tree
            // after the add.
            e.Handled = true;
            Add();
        };

        var intro = Ux.Muted(t.Body);
        intro.TextWrapping = TextWrapping.Wrap;
        var body = Ux.Column(10,
            intro,
            chipsBox,
            none,
            Ux.Labeled(t.Custom, Ux.Split(custom,
                Ux.Button(t.CustomAdd, Ux.Id("pos-sticky-variant-custom-add"), Add, ButtonKind.Normal, true))));
        dialog = new GarvoraDialog
        {
            Title = "📏 " + t.Title,
            Content = body,
            PrimaryText = t.Apply,
            SecondaryText = t.Cancel,
            ShowSecondary = true,
            PrimaryTestId = Ux.Id("pos-sticky-variant-apply"),
            SecondaryTestId = Ux.Id("pos-sticky-variant-cancel"),
        };
        Render();
        var apply = await GarvoraDialogs.ShowAsync(this, dialog
            .TestId("pos-sticky-variant-modal"));
        // Cancelling, or applying with nothing picked, leaves the armed sizes as they were.
        if (apply && picked.Count > 0) Ctl.ArmSticky(picked);
        // Requested whatever the dialog outcome.
        QueueRender();                           // stand-by copy picks up the new well
    }

    private PosTimeClockTexts ClockTexts =>
        PosTimeClockTexts.ForLocale(Session.Locale);

    private PosShiftTasksTexts TasksTexts =>
        PosShiftTasksTexts.ForLocale(Session.Locale);

    private PosCommandHandler ShiftCommands() => new(
        Facts: ShiftFacts, Label: ShiftLabel, Run: ShiftRun, Hint: null);

    /// <summary>A named staff member signed in on this till (not station mode).</summary>
    private bool PersonalLogin =>
        Session.Me.Value is { IsPersonName: true } && !Session.StationMode.Value;

    /// <summary>
    /// The route may be null, which ShiftRun treats as Self for the clock command.
    /// </summary>
    private PosClockRoute? ClockRoute(bool forBreak) =>
        PosTimeClock.Route(Session.CanHallAdmin, PersonalLogin, Session.Me.Value?.Role, forBreak);

    private PosCommandContext ShiftFacts(PosCommandContext c) =>
        c.With("clock.hall", ClockRoute(false) == PosClockRoute.Hall)
            .With("clock.self", ClockRoute(true) == PosClockRoute.Self);

    private string? ShiftLabel(string id) => id switch
    {
        "staffTimeClock" => "🕐 " + ClockTexts.Clock,
        "staffBreak" => "☕ " + ClockTexts.Break,
        _ => null,
    };

    private bool ShiftRun(string id)
    {
        switch (id)
        {
            case "staffTimeClock":
                CloseTicketSheet();
                // The clock command follows the computed route, falling back to Self when there is
                // none; the break command always uses Self.
                OpenTimeClock(ClockRoute(false) ?? PosClockRoute.Self);
                return true;
            case "staffBreak":
                CloseTicketSheet();
                OpenTimeClock(PosClockRoute.Self);
                return true;
            default: return false;
        }
    }

    /// <summary>
    /// Uses the location's configured time zone when there is one, otherwise the machine's local
    /// zone.
    /// </summary>
    private TimeZoneInfo PointZone =>
        Garvora.Orders.Shift.ShiftLogic.ZoneOf(_ui.Location?.PointRules?.Timezone, TimeZoneInfo.Local);

    private bool ClockPinRequired =>
        PosTimeClock.PinRequired(Session.Me.Value?.Role, Session.Operator.Value.Operator?.Role);

    /// <summary>
    /// Created once and cached. The zone and PIN rules are passed as delegates, so each use reads
    /// the values current at that moment.
    /// </summary>
    private PosTimeClockFlow TimeClockFlow => _timeClock ??= new PosTimeClockFlow(
        new PosTimeClockClient(DravaTra.Money.MoneyApi.Of(Session.StaffApi), Session.StaffApi.GetAsync, null, null),
        ClockPeopleAsync,
        Session.CloudReachable,
        () => PointZone,
        () => ClockPinRequired,
        null);

    /// <summary>Self route: only the signed-in person; otherwise every employee with an id.</summary>
    private async Task<IReadOnlyList<ClockPerson>> ClockPeopleAsync(CancellationToken ct)
    {
        // The route is read from the flow's UI state at call time, so the same flow lists
        // different people for each route.
        if (TimeClockFlow.Ui.Route == PosClockRoute.Self)
        {
            var me = Session.Me.Value;
            // Without a signed-in person the self route lists nobody.
            return me is null ? [] : [new ClockPerson(me.Sub, me.Name, me.Role)];
        }
        // ConfigureAwait(false) lets the rest run off the UI thread; it only filters and projects
        // the list.
        var staff = await Session.Staff.EmployeesAsync(Session.Life).ConfigureAwait(false);
        return staff
            .Where(e => !string.IsNullOrWhiteSpace(e.Sub))
            .Select(e => new ClockPerson(e.Sub, e.Name ?? "", e.Role))
            .ToList();
    }

    /// <summary>
    /// The last argument is true only for the Hall route when no PIN is required.
    /// </summary>
    private void OpenTimeClock(PosClockRoute route) =>
        TimeClockView.Open(_shell, TimeClockFlow, ClockTexts, route,
            route == PosClockRoute.Hall && !ClockPinRequired);
}
