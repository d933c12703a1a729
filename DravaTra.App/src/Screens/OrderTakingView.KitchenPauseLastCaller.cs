/*
 * Runs several features of the order-taking screen: the kitchen pause sheet, the "to caller"
 * command and its screen, saving an open bill before an action, reporting bill-print failures, and
 * the birthday gift chip. The kitchen pause and caller screens each build a dialog whose content
 * sits in a ContentControl and is rebuilt by replacing that content, while local functions share
 * captured state such as the note, the busy flag and the alive flag. A caller link starts when a
 * ticket is opened from a call, and LcStepLink, run on each command-facts pass, clears it or sends
 * the call outcome. Shared fields guard against overlap: _lcOutcomeSending, _savingBill,
 * _lcNoJournalLocation and _bdayOrderKey.
 */
using System.Globalization;
using System.Text.Json.Nodes;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using DravaTra.Money;
using DravaTra.Money.NetworkReturn;
using DravaTra.Paper;
using DravaTra.App.Session;
using DravaTra.App.Strings;
using DravaTra.App.Ui;
using DravaTra.Catalog;
using DravaTra.Controller;
using DravaTra.Host;
using DravaTra.OrderLifecycle;
using DravaTra.Scan;
using DravaTra.Service;
using DravaTra.Service.KitchenPause;
using DravaTra.Service.LastCaller;
using DravaTra.Taking;
using DravaTra.Wire;
using Garvora.Orders.Live;
using Garvora.Orders.Taking;
using Garvora.Core.Models;
using Garvora.Core.Session;
using Garvora.Core.Support;
using Garvora.UI.Controls;

namespace DravaTra.App.Screens;

/// <summary>
/// Экран приёма заказов.
/// </summary>
public sealed partial class OrderTakingView : UserControl
{
    /// <summary>Просьба паузы кухни из приложения.</summary>
    private async Task OpenKitchenPauseAsync()
    {
        // Without a kitchen pause location there is nothing to ask about, so the method ends
        // without any dialog.
        var loc = KpLocation;
        if (loc == null) return;
        var t = KpTexts;
        // Offline, nothing is sent: an alert shows the offline text, and a second line with the
        // last known state when KpClient.Last has one.
        if (!Session.Network.IsOnline())
        {
            // офлайн: просьба не уходит, показывается последнее известное состояние
            var last = KpClient.Last(loc);
            var lastLine = last is { } got
                ? KitchenPauseTexts.Fill(t.LastKnown, "state", KpStateText(got.State))
                : null;
            var offline = lastLine == null ? t.Offline : $"{t.Offline}\n{lastLine}";
            await GarvoraDialogs.AlertAsync(this, t.Title, offline, "pos-kitchen-pause-offline");
            return;
        }

        // note and noteTone are captured by Panel and ApplyAsync; each rebuild of the sheet reads
        // their current values.
        string? note = null;
        var noteTone = App.Ui.BannerTone.Info;
        PauseOutcome outcome;
        // The state is read before the sheet opens; cancellation abandons the whole flow, while
        // HTTP and IO failures become an Unavailable outcome so the sheet still opens.
        try { outcome = await KpClient.ReadAsync(loc, DateTimeOffset.UtcNow, Session.Life); }
        catch (OperationCanceledException) { return; }
        catch (Exception ex) when (ex is HttpRequestException or IOException)
        {
            outcome = new PauseOutcome.Unavailable(ex.Message);
        }
        // Any outcome other than Done, such as Unavailable or Rejected, opens the sheet with a
        // warning note, plus the last known state when there is one.
        if (outcome is not PauseOutcome.Done)
        {
            var last = KpClient.Last(loc);
            note = last is { } got
                ? $"{t.ReadFailed}\n{KitchenPauseTexts.Fill(t.LastKnown, "state", KpStateText(got.State))}"
                : t.ReadFailed;
            noteTone = App.Ui.BannerTone.Warning;
        }
        QueueRender();

        // busyExtra starts at 15 minutes, is changed by the chips and goes into the request body
        // for every preset; busy blocks a second ApplyAsync while one is running.
        var busyExtra = 15;
        var busy = false;
        // The reason box is created once, so its text survives every rebuild of the panel.
        var reason = App.Ui.Ux.Input(App.Ui.Ux.Id("pos-kitchen-pause-reason"),
            t.ReasonPh, "", maxLength: 200);
        // Replacing host.Content is how the sheet redraws itself without closing and reopening the
        // dialog.
        var host = new ContentControl { IsTabStop = false, Focusable = false };
        var dialog = new GarvoraDialog
        {
            Title = t.Title,
            PrimaryText = t.Close,
            ShowSecondary = false,
            PrimaryTestId = App.Ui.Ux.Id("pos-kitchen-pause-close"),
        };

        host.Content = Panel();
        dialog.Content = Scrolled(host, 520);
        // The dialog has only a Close button; it also closes when ApplyAsync calls RequestClose
        // after a successful request.
        await GarvoraDialogs.ShowAsync(this, dialog.TestId("pos-kitchen-pause-sheet"));

        // One request at a time; success closes the sheet, a refusal or failure stays as a note.
        async Task ApplyAsync(KitchenPauseLogic.Preset preset)
        {
            // Besides this flag, rebuilt panels disable every preset button while busy is set.
            if (busy) return;
            busy = true;
            (note, noteTone) = (t.Applying, App.Ui.BannerTone.Info);
            // Rebuilding here shows the Applying note and draws the buttons disabled for the
            // duration of the request.
            host.Content = Panel();
            PauseOutcome res;
            // The body carries the location, the chosen preset, local time, the current extra
            // minutes and the reason text.
            try { res = await KpClient.SetAsync(KitchenPauseLogic.Body(loc, preset, DateTimeOffset.Now, busyExtra, reason.Text), DateTimeOffset.UtcNow, Session.Life); }
            catch (OperationCanceledException) { return; }
            catch (Exception ex) when (ex is HttpRequestException or IOException) { res = new PauseOutcome.Unavailable(ex.Message); }
            finally { busy = false; }
            QueueRender();
            // On success a flash says either resumed or applied, depending on the preset, and the
            // sheet closes.
            if (res is PauseOutcome.Done)
            {
                Session.ShowFlash(preset == KitchenPauseLogic.Preset.Resume ? t.Resumed : t.Applied);
                dialog.RequestClose(true);
                return;
            }
            (note, noteTone) = res is PauseOutcome.Rejected rej && (rej.Status == 403 || rej.Code == "forbidden")
                ? (t.Forbidden, App.Ui.BannerTone.Warning)
                : (res is PauseOutcome.Rejected r ? $"{t.SaveFailed} ({r.Code})" : $"{t.SaveFailed} — {t.Offline}", App.Ui.BannerTone.Error);
            // The rebuild shows the new note and re-enables the buttons, since busy was reset in
            // the finally block.
            host.Content = Panel();
        }

        // The sheet: the note, the current state, the reason, the busy extra minutes and the presets.
        UIElement Panel()
        {
            // The sheet always draws from the last known state held by the client and decides with
            // the current UTC time whether a pause is active.
            var st = KpClient.Last(loc)?.State;
            var active = KitchenPauseLogic.Active(st, DateTimeOffset.UtcNow);
            var hint = App.Ui.Ux.Caption(t.Hint);
            hint.TextWrapping = TextWrapping.Wrap;
            var body = App.Ui.Ux.Column(8, hint);
            // The note banner appears only after a failed read or a failed apply.
            if (note != null) body.Children.Add(App.Ui.Ux.Banner(note, noteTone, App.Ui.Ux.Id("pos-kitchen-pause-note")));
            // An active pause shows its state as an error banner and adds a Resume button;
            // otherwise the open state is shown muted.
            body.Children.Add(active ? App.Ui.Ux.Banner(KpStateText(st!), App.Ui.BannerTone.Error, App.Ui.Ux.Id("pos-kitchen-pause-state"))
                : App.Ui.Ux.Group("pos-kitchen-pause-state", App.Ui.Ux.Muted(t.StateOpen), t.StateOpen));
            if (active) body.Children.Add(App.Ui.Ux.Button("▶ " + t.Resume, App.Ui.Ux.Id("pos-kitchen-pause-resume"),
                () => _ = ApplyAsync(KitchenPauseLogic.Preset.Resume), App.Ui.ButtonKind.Primary, !busy));
            // The one reason box moves from the previous column to the new one.
            if (reason.Parent is System.Windows.Controls.Panel parent) parent.Children.Remove(reason);
            body.Children.Add(App.Ui.Ux.Labeled(t.Reason, reason));
            var extra = App.Ui.Ux.Wrap();
            // Each option becomes a chip, marked selected when it equals busyExtra; tapping one
            // stores it and rebuilds, so the Busy button label shows the new minutes.
            foreach (var min in KitchenPauseLogic.BusyExtraOptions)
                extra.Children.Add(App.Ui.Ux.Chip("+" + min + "′", busyExtra == min, App.Ui.Ux.Id($"pos-kitchen-pause-busy-extra-{min}"),
                    () => { busyExtra = min; host.Content = Panel(); }));
            body.Children.Add(App.Ui.Ux.Group("pos-kitchen-pause-busy-extra", extra, t.BusyExtra));
            var grid = new UniformGrid2(2);
            // The label fills "n" with busyExtra in the current culture, so choosing the 15 chip
            // puts 15 into the BusyPlus text.
            grid.Add(App.Ui.Ux.Button(KitchenPauseTexts.Fill(t.BusyPlus, "n", busyExtra.ToString(CultureInfo.CurrentCulture)),
                App.Ui.Ux.Id("pos-kitchen-pause-busy"), () => _ = ApplyAsync(KitchenPauseLogic.Preset.Busy), App.Ui.ButtonKind.Tonal, !busy));
            // The three remaining presets follow in the two-column grid as danger buttons, with
            // ids ending in 30, 60 and eod.
            foreach (var (label, id, preset) in new[] { (t.P30, "30", KitchenPauseLogic.Preset.P30), (t.P60, "60", KitchenPauseLogic.Preset.P60), (t.EndOfDay, "eod", KitchenPauseLogic.Preset.EndOfDay) })
                grid.Add(App.Ui.Ux.Button(label, App.Ui.Ux.Id("pos-kitchen-pause-" + id), () => _ = ApplyAsync(preset), App.Ui.ButtonKind.Danger, !busy));
            body.Children.Add(grid.Panel);
            return body;
        }
    }

    /// <summary>Состояние словами провода для плашки и последней памяти.</summary>
    private string KpStateText(PauseState s)
    {
        var t = KpTexts;
        // Paused gives the paused text plus the until tail; Slow fills "m" with ExtraPrepMinutes
        // and adds the same tail; any other look reads as open.
        return KitchenPauseLogic.LookOf(s, DateTimeOffset.UtcNow) switch
        {
            KitchenPauseLogic.Look.Paused => t.StatePaused + KpUntilTail(s),
            KitchenPauseLogic.Look.Slow =>
                KitchenPauseTexts.Fill(t.StateBusy, "m", s.ExtraPrepMinutes.ToString(
                    CultureInfo.CurrentCulture)) + KpUntilTail(s),
            _ => t.StateOpen,
        };
    }
    // ===================== К ВЫЗОВУ =============

    private LastCallerClient LcClient => _lcClient ??= LastCallerClient.Of(
        Session.StaffApi,
        Session.Storage,
        Session.Auth.Sessions,
        (domain, id, t) => Session.Monitor.OrdersRepository.FetchOrderDetailsAsync(domain, id, t),
        (domain, id, t) => Session.OrdersLive.FetchOrderPiiAsync(domain, id, t));

    /// <summary>
    /// The texts are looked up again on each access, so they follow the session locale.
    /// </summary>
    private LastCallerTexts LcTexts => LastCallerTexts.ForLocale(Session.Locale);

    /// <summary>
    /// The links object holds the one-time tie between a call and the ticket started from it.
    /// </summary>
    private CallerLinks LcLinks => CallerLinks.Of(Ctl);

    /// <summary>Команда «К вызову»: факты, подпись, запуск и подсказка отказа.</summary>
    private PosCommandHandler LastCallerCommands() => new(LcFacts, LcLabel, LcRun, LcHint);

    /// <summary>
    /// Computing the facts also runs LcStepLink, so every facts pass can clear the caller link or
    /// send its outcome.
    /// </summary>
    private PosCommandContext LcFacts(PosCommandContext c)
    {
        LcStepLink();
        var loc = _ui.Location?.Id;
        // lc.on is always true; lc.noJournal holds only when the current location is the one a
        // fetch last marked as having no journal.
        return c.With("lc.on", true)
            .With("lc.location", loc != null)
            .With("lc.noJournal", loc != null && loc == _lcNoJournalLocation);
    }

    /// <summary>
    /// Only the "lastCaller" command gets a label; any other id returns null.
    /// </summary>
    private string? LcLabel(string id) => id == "lastCaller"
        ? $"📞 {LcTexts.Cmd}" : null;

    /// <summary>
    /// The refusal hint reads NoJournal for the marked location and Offline for any other.
    /// </summary>
    private string? LcHint(string id) => id == "lastCaller"
        ? _ui.Location?.Id is string l && l == _lcNoJournalLocation
            ? LcTexts.NoJournal : LcTexts.Offline
        : null;

    /// <summary>
    /// Returning true marks the command as handled; the ticket sheet closes first and the caller
    /// screen opens without being awaited.
    /// </summary>
    private bool LcRun(string id)
    {
        if (id != "lastCaller") return false;
        CloseTicketSheet();
        OpenLastCallerAsync();
        return true;
    }

    /// <summary>Снятие разового замка: сменилась точка или чек -- замок снят; чек без позиций и
    /// не в отправке -- замок снят и шлётся исход.</summary>
    private void LcStepLink()
    {
        var link = LcLinks.Current;
        // With no active link there is nothing to clear or report.
        if (link == null) return;
        var loc = _ui.Location?.Id;
        // A change of location drops the link without reporting an outcome.
        if (loc != null && loc != link.LocationId) { LcLinks.ClearIf(link); return; }
        // A ticket aimed at another order also drops the link without reporting.
        if (_ui.TargetOrder is { } target && target.OrderId != link.OrderId)
        { LcLinks.ClearIf(link); return; }
        var id = link.OrderId;
        // Only an idle ticket tied to an order, not submitting and with no lines, goes on to
        // report the outcome.
        if (id == null || _ui.Submitting || _ui.Lines.Count > 0) return;
        // While an outcome is in flight a second one is not started; the flag is reset in
        // SendCallOutcomeAsync's finally block.
        if (_lcOutcomeSending) return;

        // The link is cleared before sending, so later facts passes stop at the null check.
        LcLinks.ClearIf(link);
        _lcOutcomeSending = true;
        _ = SendCallOutcomeAsync(link.LocationId, link.CallId, id);
    }

    /// <summary>Исход пуска: отмена и сбои сети или сервера съедаются молча.</summary>
    private async Task SendCallOutcomeAsync(string loc, string callId, string orderId)
    {
        try
        {
            // The owner id is fetched first, then the outcome is posted; cancellation and the
            // listed network or core errors are swallowed.
            var owner = await Session.Auth.Sessions.CurrentOwnerIdAsync(Session.Life);
            await LcClient.OutcomeAsync(owner, loc, callId, orderId, Session.Life);
        }
        catch (Exception ex) when (ex is OperationCanceledException
            or HttpRequestException or IOException or GarvoraCoreException) { }
        finally { _lcOutcomeSending = false; }
    }

    /// <summary>Экран «К вызову»: опрос раз в <see cref="LastCallerPoll"/>, пока экран открыт.</summary>
    private async Task OpenLastCallerAsync()
    {
        var loc = _ui.Location?.Id;
        if (loc == null) return;
        var t = LcTexts;
        // Offline, the screen does not open; only an alert is shown.
        if (!Session.Network.IsOnline())
        {
            await GarvoraDialogs.AlertAsync(this, t.Title, t.Offline, "pos-caller-offline");
            return;
        }

        string owner;
        // Cancelling the owner lookup ends the flow without a dialog.
        try { owner = await Session.Auth.Sessions.CurrentOwnerIdAsync(Session.Life); }
        catch (OperationCanceledException) { return; }
        var v = new RecentCallsDialog { view = this, loc = owner, modes = PosCaller.Modes(O.OrderType && _ui.View.ShowOrderTypeToggle, true) };
        var host = v.host = new ContentControl { IsTabStop = false, Focusable = false };
        var dialog = v.dialog = new GarvoraDialog
        {
            Title = t.Title,
            PrimaryText = t.Close,
            ShowSecondary = false,
            PrimaryTestId = App.Ui.Ux.Id("pos-caller-close"),
        };

        // The dispatcher timer ticks on the UI thread, and each tick fetches only while the dialog
        // is still alive.
        var timer = new System.Windows.Threading.DispatcherTimer { Interval = LastCallerPoll };
        timer.Tick += (_, _) => { if (v.alive) _ = Fetch(false); };

        // The list is drawn once before the first fetch, which starts without being awaited.
        host.Content = v.BuildList();
        dialog.Content = Scrolled(host, 520);
        _ = Fetch(true);
        timer.Start();
        // When the dialog closes, alive turns false and the timer stops, so any reply that arrives
        // later is dropped at the alive check.
        try { await GarvoraDialogs.ShowAsync(this, dialog.TestId("pos-caller-sheet")); }
        finally { v.alive = false; timer.Stop(); }

        // A failed poll after the first keeps the last list; no journal warns the screen for this location.
        async Task Fetch(bool first)
        {
            var res = await LcClient.LiveAsync(owner, loc, Session.Life);
            if (!v.alive) return;
            // A successful poll replaces the calls and, if this location was marked as having no
            // journal, clears that mark and re-renders so the command hint changes.
            if (res is CallerLiveOutcome.Done d) { v.calls = d.Calls; v.state = "ready"; if (_lcNoJournalLocation == loc) { _lcNoJournalLocation = null; QueueRender(); } }
            else if (res is CallerLiveOutcome.NoJournal) { v.state = "none"; _lcNoJournalLocation = loc; QueueRender(); }
            else if (first) v.state = "error";
            host.Content = v.BuildList();
        }
    }

    /// <summary>Старт чека со строки экрана: при позициях в чеке -- подтверждение замены; далее
    /// новый чек в выбранном режиме и привязка телефона; ошибка -- тост, строка остаётся.</summary>
    private async Task<bool> StartCallerTicketAsync(CallerCandidate c, CallerTicketMode mode, string? name)
    {
        var t = LcTexts;
        // With lines already in the ticket, the operator must confirm the replacement; cancelling
        // returns false and leaves everything unchanged.
        if (_ui.Lines.Count > 0)
        {
            var replace = new GarvoraDialog
            {
                Title = t.ReplaceTitle,
                Content = GarvoraDialogs.Message(t.ReplaceConfirm),
                PrimaryText = t.ReplaceOk,
                SecondaryText = t.Close,
                PrimaryTestId = App.Ui.Ux.Id("pos-caller-replace-ok"),
                SecondaryTestId = App.Ui.Ux.Id("pos-caller-replace-cancel"),
            }.TestId("pos-caller-replace");
            if (!await GarvoraDialogs.ShowAsync(this, replace)) return false;
        }
        var loc = _ui.Location?.Id;
        if (loc == null) return false;
        // адрес последней доставки по телефону; без адреса чек идёт доставкой без адреса
        (string street, string? details)? address = mode == CallerTicketMode.Delivery
            ? await LcClient.LastDeliveryAsync(loc, c.Phone, Session.Life) : null;
        // The old link is dropped before the new ticket, so LcStepLink cannot act on it.
        LcLinks.Clear();
        _taking.NewTicket();
        if (mode == CallerTicketMode.PickUp) Ctl.SetOrderType("pickup");
        if (mode == CallerTicketMode.Delivery)
            Ctl.StartDeliveryTicket(address?.street, address?.details);
        // A non-null note is an error: it is flashed and false is returned, and no link is
        // started.
        var note = await Ctl.AttachCustomerAsync(
            new PosTicketCustomer(c.Phone, name), OperatorSub, default);
        if (note != null) { Session.ShowFlash(note); QueueRender(); return false; }
        // The link is started only after the customer is attached, tying the call id and location
        // to the new ticket.
        LcLinks.Start(c.CallId, loc);
        if (mode == CallerTicketMode.Delivery) _ = QuoteDeliveryIfDueAsync(force: false);
        // A delivery without a found address gets NoAddressToast; any other start names the
        // customer, or shows the masked phone when there is no name.
        Session.ShowFlash(mode == CallerTicketMode.Delivery && address == null
            ? t.NoAddressToast
            : LastCallerTexts.Fill(t.StartedToast, "name", name ?? PosCustomer.Mask(c.Phone)));
        QueueRender();
        return true;
    }
    private static T Spaced<T>(T e, double bottom, double top = 0) where T : FrameworkElement
    {
        // Left and right margins are set to zero; the same element is returned so the call can be
        // chained.
        e.Margin = new Thickness(0, top, 0, bottom);
        return e;
    }

    /// <summary>Дата ISO в местном времени «дд.ММ.гггг ЧЧ:мм»; нечитаемая -- пустая строка.</summary>
    private static string When(string iso)
    {
        // The text is parsed with the invariant culture and kept in its own offset, then converted
        // to the machine's local time; unparsable text gives an empty string.
        if (!DateTimeOffset.TryParse(iso, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind, out var at))
            return "";
        return at.ToLocalTime().ToString("dd.MM.yyyy HH:mm", CultureInfo.InvariantCulture);
    }

    // ===================== АВТОСОХРАНЕНИЕ СЧЁТА =

    private PosBillAutoSaveTexts AutoSaveTexts => PosBillAutoSaveTexts.For(Session.Locale);

    /// <summary>Сохраняет открытый счёт и, когда он открыт заново, выполняет действие;
    /// повторное касание во время сохранения пропускается с тостом.</summary>
    private async Task SaveBillThenAsync(Action run)
    {
        // A second tap during a save is logged, flashed and ignored.
        if (_savingBill)
        {
            Session.Log.Info("bill", "автосохранение счёта уже идёт — повторное касание пропущено");
            Session.ShowFlash(AutoSaveTexts.Saving);
            return;
        }
        _savingBill = true;
        CloseTicketSheet();
        var tx = AutoSaveTexts;
        Session.ShowFlash(tx.Saving);
        try
        {
            // The kind of save result decides whether the action runs at all.
            var save = await _taking.Host.SaveBillAsync(Session.Life);
            Session.Log.Info("bill",
                $"автосохранение счёта: {save.Kind}{(save.Bill != null ? " " + save.Bill.OrderId : "")}");
            switch (save.Kind)
            {
                case BillSaveKind.Failed:
                    // The controller's error, when not blank, is appended after " · ".
                    var err = Ctl.Taking.Value.Error;
                    Session.ShowFlash(string.IsNullOrWhiteSpace(err) ? tx.SaveFailed : tx.SaveFailed + " · " + err);
                    return;
                case BillSaveKind.Queued:
                    Session.ShowFlash(tx.Queued);
                    return;
                case BillSaveKind.SentToKitchen:
                    Session.ShowFlash(OrdersStrings.FlashSentToKitchen);
                    return;
                // For any other kind, the method waits for the saved bill to reopen, refreshes _ui
                // and only then runs the action.
                default:
                    await WaitBillOpenAsync(save.Bill.OrderId);
                    _ui = Ctl.Taking.Value;
                    run();
                    return;
            }
        }
        catch (Exception ex) when (ex is not OperationCanceledException)
        {
            Session.Log.Error("bill", "автосохранение счёта", ex);
            Session.ShowFlash(tx.SaveFailed);
        }
        finally { _savingBill = false; }
    }

    /// <summary>Ждёт до 5 с, пока сохранённый счёт не откроется с позициями.</summary>
    private async Task WaitBillOpenAsync(string orderId)
    {
        // The loop makes 50 checks 100 ms apart, about 5 s in all; it returns at once if the
        // screen goes inactive or targets another order (compared case-insensitively), and after
        // the time runs out it returns without error.
        for (var i = 0; i < 50; i++)
        {
            var ui = Ctl.Taking.Value;
            if (!ui.Active || !string.Equals(ui.TargetOrder?.OrderId, orderId, StringComparison.OrdinalIgnoreCase))
                return;
            // The bill counts as open once it has sent lines, or lines outside draft mode.
            if (ui.SentLines.Count > 0 || (!ui.DraftMode && ui.Lines.Count > 0)) return;
            await Task.Delay(100);
        }
    }

    /// <summary>Причина отказа команды словами; включённая команда -- null.</summary>
    private string? CommandWhy(PosCommandState c)
    {
        // Reasons are checked in order: the handler's own hint first, then the mapped kind, with
        // AutoSaveTexts covering any kind not listed.
        if (c.Enabled) return null;
        var hint = HandlerHint(c.Id);
        if (hint != null) return hint;
        var why = PosCommandWhy.Of(c.Id, CommandContext());
        return why switch
        {
            PosCommandWhyKind.ShiftClosed => PosAppStrings.PosShiftClosedChip,
            PosCommandWhyKind.WriteoffBlocked => PosAppStrings.WriteoffBlockedOrder,
            PosCommandWhyKind.WriteoffEmpty => PosAppStrings.WriteoffBlockedEmpty,
            PosCommandWhyKind.NoQrProviders => QrPayTexts.ForLocale(Session.Locale).NoProviders,
            _ => AutoSaveTexts.Why(why),
        };
    }

    private UIElement Explain(PosCommandState c, Button b)
    {
        var why = CommandWhy(c);
        // Enabled buttons are returned as they are; disabled ones are wrapped so a tap flashes the
        // reason.
        if (why == null) return b;
        return PosCommandExplain.Wrap(b, why, () => Session.ShowFlash(why));
    }

    // ===================== ПЕЧАТЬ СЧЁТА: журнал и телеметрия сбоев =

    private async void Observe(Task task, string what, bool silent = false)
    {
        // async void, so every failure must be handled here; cancellation is ignored without a
        // flash, and a silent watch only logs.
        try { await task; }
        catch (OperationCanceledException) { }
        catch (Exception ex)
        {
            // Each failure is logged and sent to telemetry; the flash is skipped for silent
            // watches.
            BillProblem(what, ex.Message, ex);
            if (!silent) Session.ShowFlash(PosAppStrings.BillPrintFailed(ex.Message));
        }
    }

    private void BillStep(string message) => Session.Log.Info("bill", message);

    private void BillProblem(string step, string reason, Exception? error = null)
    {
        // Without an exception the step and reason go out as a warning; with one, an error
        // carrying the exception.
        if (error == null) Session.Log.Warn("bill", step + ": " + reason, (Exception?)null);
        else Session.Log.Error("bill", step, error);
        try
        {
            // Telemetry is reached only when the host window is a PosWindow; otherwise nothing is
            // captured.
            var telemetry = (Window.GetWindow(this) as PosWindow)?.Telemetry;
            var tags = new Dictionary<string, string> { ["area"] = "bill-print", ["step"] = step };
            if (error != null)
                telemetry?.Capture(error, "pos.bill-print", true, "error", tags);
            else
                telemetry?.CaptureMessage("Bill print: " + step + ": " + reason, "warning", tags, "pos.bill-print");
        }
        catch (Exception ex) when (ex is not OutOfMemoryException)
        {
            Session.Log.Warn("bill", "телеметрия сбоя печати не записана", ex);
        }
    }

    // ===================== ПОДАРОК КО ДНЮ РОЖДЕНИЯ =

    private PosBirthdayTexts BdayTexts => PosBirthdayTexts.ForLocale(Session.Locale);

    /// <summary>
    /// The model is created on first use, posting through the staff API and calling QueueRender to
    /// redraw.
    /// </summary>
    private PosBirthdayGiftModel Bday => _bdayModel ??= new PosBirthdayGiftModel(
        Session.StaffApi.PostAsync, QueueRender, null);

    /// <summary>
    /// The ticket's location comes first, and the session's current location is the fallback.
    /// </summary>
    private string? BdayLocationId => _ui.Location?.Id ?? Session.CurrentLocation?.Id;

    private string BdayItemName(string id)
    {
        // An id missing from the menu shows the id itself.
        var item = ScanGatesBuilder.MenuItemOf(_ui.Categories, id);
        return item == null ? id : item.Name;
    }

    /// <summary>Смена чека или пустая корзина сбрасывают применённый подарок, иначе он
    /// сверяется с неотменёнными позициями.</summary>
    private void BirthdayTrack()
    {
        var key = _ui.TargetOrder?.OrderId;
        // Only an applied gift is checked: a change from a remembered order, or an empty ticket,
        // resets it; otherwise it is synced with the manual discount and the non-cancelled lines.
        if (_bdayModel?.Applied != null)
        {
            if ((_bdayOrderKey != null && key != _bdayOrderKey) || _ui.Lines.Count == 0)
                _bdayModel.Reset();
            else if (BdayLocationId is { } loc)
                _bdayModel.Sync(loc, _ui.ManualDiscount, _ui.Lines.Where(l => !PosLineMore.Cancelled(l)));
        }
        // The key is stored on every call, so the next call compares against the current order.
        _bdayOrderKey = key;
    }

    private UIElement? BirthdayChip()
    {
        var texts = BdayTexts;
        var view = Bday.View(BdayLocationId, _ui.Customer?.Phone, true);
        var label = PosBirthdayGift.ChipLabel(texts, view, BdayItemName);
        // Without a label no chip is shown.
        if (label == null) return null;
        var on = view.Kind is BirthdayChipKind.Available or BirthdayChipKind.Applied;
        var chip = App.Ui.Ux.Chip("🎂 " + label, on, App.Ui.Ux.Id("pos-birthday-chip"),
            () => { _ = BirthdayTapAsync(view); });
        // The chip is disabled while the model is busy or when the gift is unavailable.
        chip.IsEnabled = !Bday.Busy && view.Kind != BirthdayChipKind.Unavailable;
        chip.ToolTip = label;
        AutomationProperties.SetName(chip, label);
        // The item status is the lower-cased kind name, for example "applied".
        AutomationProperties.SetItemStatus(chip, view.Kind.ToString().ToLowerInvariant());
        return chip;
    }

    private async Task BirthdayTapAsync(BirthdayChipView view)
    {
        // Kinds not listed, such as Unavailable, do nothing when tapped.
        switch (view.Kind)
        {
            case BirthdayChipKind.Retry:
                Bday.Refresh();
                break;
            case BirthdayChipKind.Available:
                await GiveBirthdayGiftAsync(view.Reward, view.Delta);
                break;
            case BirthdayChipKind.Applied:
                await RemoveBirthdayGiftAsync(view.Applied);
                break;
            case BirthdayChipKind.Used:
                await ShowBirthdayUsedAsync(view);
                break;
        }
    }
}
