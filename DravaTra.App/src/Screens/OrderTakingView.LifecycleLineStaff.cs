/*
 * Handles the ticket sheet's lifecycle commands, line-staff assignment, the manager call and the
 * membership-sale model for the order-taking view. Command ids pass through label, hint and run
 * lookups. Each run closes the ticket sheet and then starts an async flow without awaiting it. The
 * lifecycle flows confirm with the user, ask for a PIN approval where needed, call the controller
 * and report the result through LifecycleFlash. The roster state (_lsNames, _lsPerformers,
 * _lsRosterFor) is shared by row rendering and the staff dialog. It is written only by
 * SetLineStaffRoster, which then re-renders the ticket.
 */
using System.ComponentModel;
using System.Diagnostics;
using System.Globalization;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using System.Windows.Threading;
using Garvora.Core.Models;
using Garvora.Core.Support;
using Garvora.Orders.Logic;
using Garvora.Orders.Taking;
using DravaTra.App.Session;
using DravaTra.App.Strings;
using DravaTra.App.Ui;
using DravaTra.Catalog;
using DravaTra.Controller;
using DravaTra.Host;
using DravaTra.ManagerAssist;
using DravaTra.Money;
using DravaTra.OrderLifecycle;
using DravaTra.Taking.LineStaff;
using Garvora.UI.Controls;
using static DravaTra.App.Ui.Ux;

namespace DravaTra.App.Screens;

public sealed partial class OrderTakingView : UserControl
{
    /// <summary>
    /// Maps a lifecycle command id to its icon-prefixed label from the Life texts; any other id
    /// yields null.
    /// </summary>
    private string? LifecycleLabel(string id) => id switch
    {
        "cancelOrder" => "🚫 " + Life.CancelOrder,
        "reopen" => "↩️ " + Life.Reopen,
        "completeNoPayment" => "✅ " + Life.CompleteNoPayment,
        "riskHistory" => "🛡️ " + Life.RiskHistory,
        _ => null,
    };

    /// <summary>
    /// The hint comes from the reason the command is off in the current command context; only the
    /// NeedsNetwork and ReopenNone reasons produce text, every other reason gives null.
    /// </summary>
    private string? LifecycleHint(string id) => PosLifecycleCommands.WhyOff(id, CommandContext()) switch
    {
        PosLifecycleCommands.Why.NeedsNetwork => Life.NeedsNetwork,
        PosLifecycleCommands.Why.ReopenNone => Life.ReopenNone,
        _ => null,
    };

    /// <summary>
    /// Returns true when the id was handled. Each handled branch closes the sheet first and then
    /// discards the started task, so this method returns before the flow completes.
    /// </summary>
    private bool LifecycleRun(string id)
    {
        switch (id)
        {
            case "cancelOrder":
                CloseTicketSheet();
                _ = CancelOrderAsync();
                return true;
            case "reopen":
                CloseTicketSheet();
                _ = ReopenOrderAsync();
                return true;
            case "completeNoPayment":
                CloseTicketSheet();
                _ = CompleteNoPaymentAsync();
                return true;
            case "riskHistory":
                CloseTicketSheet();
                _ = OpenRiskHistoryAsync();
                return true;
            default:
                return false;
        }
    }

    private async Task CancelOrderAsync()
    {
        // When the guard returns true, the cancel stops before any dialog is built.
        if (LayawayCancelGuard()) return;
        var t = Life;
        // Holds the value of the selected reason chip; an empty string means no chip is selected.
        var picked = "";
        var reason = Input(Id("pos-cancel-order-reason"), t.ReasonLabel, maxLength: 200);
        var error = Toned(Caption(t.ReasonRequired), "Pos.DangerText");
        error.Visibility = Visibility.Collapsed;
        ContentControl chips = new() { IsTabStop = false, Focusable = false };
        // The chips are rebuilt after each tap so the selection follows picked. A tap copies the
        // chip value into the reason box and hides the required-reason error.
        void RenderChips() => chips.Content = BuildChips(_ui.CancelReasons, "pos-cancel-reason",
            TakingOptions.Offset(_ui.CancelReasons, TakingOptions.Index(_ui.CancelReasons, picked), -1),
            picked,
            o =>
            {
                picked = o.Value;
                reason.Text = o.Value;
                error.Visibility = Visibility.Collapsed;
                RenderChips();
            });
        RenderChips();
        reason.TextChanged += (_, _) => picked = "";
        var note = Caption(t.CancelConfirm);
        note.TextWrapping = TextWrapping.Wrap;
        var sheet = Column(8, note, Section(t.ReasonLabel), chips, reason, error);
        // Focus is queued on the dispatcher at Input priority rather than set now, because the
        // text box has not yet been handed to ShowAsync.
        _ = Dispatcher.BeginInvoke(
            DispatcherPriority.Input,
            new Func<bool>(() => reason.Focus()));
        var dialog = new GarvoraDialog
        {
            Title = t.CancelOrder,
            Content = sheet,
            PrimaryText = t.CancelOrder,
            SecondaryText = t.Back,
            IsDestructive = true,
            PrimaryTestId = Id("pos-cancel-order-confirm"),
            SecondaryTestId = Id("pos-cancel-order-back"),
        };
        // Пустую причину ожидание не принимает: подтверждение снимает диалог,
        // и сотрудник тогда не получил бы ответа на вопрос, почему не отменилось.
        dialog.BeforePrimary = () =>
        {
            if (PosOrderLifecycle.NormalizeReason(reason.Text) is not null) return true;
            error.Text = t.ReasonRequired;
            error.Visibility = Visibility.Visible;
            return false;
        };
        // A false result means the dialog was dismissed with Back, so nothing is cancelled.
        if (!await GarvoraDialogs.ShowAsync(this, dialog.TestId("pos-cancel-order-sheet"))) return;

        // BeforePrimary only lets the dialog close with a non-null normalized reason, so the empty
        // fallback is just a type guard.
        var why = PosOrderLifecycle.NormalizeReason(reason.Text) ?? "";
        ReceiptApproval? approval = null;
        var order = _ui.TargetOrder;
        // A PIN approval is requested only when there is a target order and CancelNeedsPin says
        // the current void rights require one. A null conversion result ends the cancel without
        // calling the controller.
        if (order is not null && PosOrderLifecycle.CancelNeedsPin(Ctl.CanVoidNow))
        {
            var r = await _shell.Models.Operator.RequestApprovalAsync(ApprovalKind.Void,
                $"🚫 #{order.OrderNumber} · {why}");
            approval = TakingApprovals.ToTaking(r);
            if (approval is null) return;
        }
        // The approval stays null when no PIN was needed. A fresh ticket is started only after a
        // successful cancel.
        var res = await Ctl.CancelTicketOrderAsync(why, approval);
        LifecycleFlash(res, t.Cancelled);
        if (res.Ok) _taking.NewTicket();
    }

    private async Task CompleteNoPaymentAsync()
    {
        // Runs without a confirmation dialog and reports through the same flash path as cancel and
        // reopen.
        var res = await Ctl.CompleteNoPaymentAsync();
        LifecycleFlash(res, Life.Completed);
        if (res.Ok) _taking.NewTicket();
    }

    /// <summary>
    /// Reopens the target order when it is closed; otherwise a closed order
    /// is picked from the list.
    /// </summary>
    private async Task ReopenOrderAsync()
    {
        var t = Life;
        var order = _ui.TargetOrder;
        // The target order is used only when its status counts as closed; otherwise the user picks
        // one, and a null pick ends the flow.
        order = order is not null && PosOrderLifecycle.IsClosed(order.Status)
            ? order
            : await PickClosedOrderAsync();
        if (order is null) return;

        // NeedsNetwork and ReopenPaidBlocked are reported here and stop the flow. Other outcomes
        // continue, and a null plan then ends it without a message.
        var (res, plan) = await Ctl.PlanReopenAsync(order);
        switch (res.Outcome)
        {
            case LifecycleOutcome.NeedsNetwork:
                Session.ShowFlash(t.NeedsNetwork);
                return;
            case LifecycleOutcome.ReopenPaidBlocked:
                Session.ShowFlash(t.ReopenPaidBlocked);
                return;
        }
        if (plan is null) return;
        // PriorPaidMinor is in minor units and is divided by 100 for display (for example 1250
        // becomes 12.50). A prior payment requires an extra confirmation before the reopen.
        if (plan.PriorPaidMinor > 0)
        {
            var paidNote = Caption(PosLifecycleTexts.Fill(t.ReopenPaidNote,
                "amount", Price(plan.PriorPaidMinor / 100d, _ui.Currency)));
            paidNote.TextWrapping = TextWrapping.Wrap;
            if (!await GarvoraDialogs.ShowAsync(this, new GarvoraDialog
            {
                Title = $"{t.Reopen} #{order.OrderNumber}",
                Content = Group("pos-reopen-paid-note", paidNote, paidNote.Text),
                PrimaryText = t.Reopen,
                SecondaryText = t.Back,
                PrimaryTestId = Id("pos-reopen-confirm"),
                SecondaryTestId = Id("pos-reopen-back"),
            }.TestId("pos-reopen-dialog"))) return;
        }
        ReceiptApproval? approval = null;
        // The reopen PIN uses the Void approval kind, and a null approval stops the reopen.
        if (plan.NeedsPin)
        {
            var r = await _shell.Models.Operator.RequestApprovalAsync(ApprovalKind.Void,
                $"↩️ #{order.OrderNumber}");
            approval = TakingApprovals.ToTaking(r);
            if (approval is null) return;
        }
        var done = await Ctl.ReopenAsync(plan, approval);
        LifecycleFlash(done, t.Reopened);
    }

    /// <summary>
    /// Closed orders to reopen; an empty list shows a notice, not silence.
    /// </summary>
    private async Task<OrderSummary?> PickClosedOrderAsync()
    {
        var t = Life;
        var candidates = Ctl.ReopenCandidates(40);
        // The row click sets chosen and closes the dialog through the captured variable, which is
        // assigned before the dialog is shown.
        OrderSummary? chosen = null;
        GarvoraDialog? dialog = null;
        var list = Column(4);
        if (candidates.Count == 0)
            list.Children.Add(Group("pos-reopen-empty", Muted(t.ReopenNone), null));
        foreach (var o in candidates)
        {
            // Adds the QR code name to the row text only when it is present, giving for example
            // "#12 · Table 3 · 10.00 · Paid".
            var tag = string.IsNullOrWhiteSpace(o.QrCodeName) ? "" : " · " + o.QrCodeName;
            var row = DravaTra.App.Ui.Ux.Button($"#{o.OrderNumber}{tag} · {Price(o.TotalAmount, _ui.Currency)} · {StatusLabel(o.Status)}",
                Id("pos-reopen-order-" + o.OrderId),
                () => { chosen = o; dialog?.RequestClose(true); },
                ButtonKind.Normal, true);
            row.HorizontalContentAlignment = HorizontalAlignment.Left;
            list.Children.Add(row);
        }
        var note = Caption(t.ReopenPick);
        note.TextWrapping = TextWrapping.Wrap;
        var scroll = new ScrollViewer { Content = list, MaxHeight = 420, VerticalScrollBarVisibility = ScrollBarVisibility.Auto };
        dialog = new GarvoraDialog
        {
            Title = t.Reopen,
            Content = Column(8, note, scroll),
            PrimaryText = t.Back,
            ShowSecondary = false,
            PrimaryTestId = Id("pos-reopen-pick-close"),
        };
        // The only button is Back, so the dialog result is ignored; chosen stays null unless a row
        // was clicked.
        await GarvoraDialogs.ShowAsync(this, dialog.TestId("pos-reopen-pick"));
        return chosen;
    }

    /// <summary>
    /// Known normalized statuses get localized text; any other status is shown as its normalized
    /// value.
    /// </summary>
    private static string StatusLabel(string? status) => OrderStatuses.Normalize(status) switch
    {
        "paid" => OrdersStrings.StatusPaid,
        "completed" => OrdersStrings.StatusCompleted,
        "cancelled" => OrdersStrings.StatusCancelled,
        var other => other,
    };

    /// <summary>
    /// Opens the order's risk history in the browser; a browser failure is reported.
    /// </summary>
    private async Task OpenRiskHistoryAsync()
    {
        // The online check comes before the URL request, so offline staff see the network notice
        // instead of nothing.
        if (!Session.Network.IsOnline())
        {
            Session.ShowFlash(Life.NeedsNetwork);
            return;
        }
        // A null URL ends the action without a message.
        var url = await Ctl.RiskHistoryUrlAsync(Session.Auth.Sessions.Brand.AdminWebBase, Session.Locale);
        if (url is null) return;
        try
        {
            // UseShellExecute is required to open a URL in the default browser on .NET Core. The
            // using statement disposes only the Process object; the browser keeps running.
            using var process = Process.Start(new ProcessStartInfo(url) { UseShellExecute = true });
        }
        catch (Exception ex) when (ex is Win32Exception or InvalidOperationException or PlatformNotSupportedException)
        {
            // Only these three launch failures become a flash message with the URL; any other
            // exception propagates.
            Session.ShowFlash(PosAppStrings.WinDesignBrowserFailed(url));
        }
    }

    /// <summary>
    /// keeps one report path for cancel / reopen / complete outcomes.
    /// </summary>
    private void LifecycleFlash(LifecycleResult res, string done)
    {
        var t = Life;
        // Both Ok and OkOffline show the caller's success text. A Rejected result with detail d
        // shows "SaveError (d)". Any unlisted outcome shows no flash.
        string? msg = res.Outcome switch
        {
            LifecycleOutcome.Ok or LifecycleOutcome.OkOffline => done,
            LifecycleOutcome.NeedsNetwork => t.NeedsNetwork,
            LifecycleOutcome.ReopenPaidBlocked => t.ReopenPaidBlocked,
            LifecycleOutcome.SaveFailed => res.Detail ?? t.SaveError,
            LifecycleOutcome.Rejected => res.Detail is { Length: > 0 } d ? t.SaveError + " (" + d + ")" : t.SaveError,
            _ => null,
        };
        if (msg is not null) Session.ShowFlash(msg);
    }

    private PosLineStaffTexts LsTexts => PosLineStaffTexts.ForLocale(Session.Locale);

    /// <summary>
    /// The handler parts are: the context flag lineStaff.on, the label for assignStaff, the run
    /// action, and a blocked hint when the ticket has no lines.
    /// </summary>
    private PosCommandHandler LineStaffCommands() => new(
        c => c.With("lineStaff.on", true),
        id => id == "assignStaff" ? "✂️ " + LsTexts.Command : null,
        id =>
        {
            if (id != "assignStaff") return false;
            CloseTicketSheet();
            // Opens the dialog for the selected line, or for all lines when no line is selected.
            _ = OpenLineStaffAsync(SelectedLine()?.LineId);
            return true;
        },
        id => id == "assignStaff" && !_ui.Lines.Any()
            ? LsTexts.BlockedEmpty
            : null);

    private async Task OpenLineStaffAsync(string? lineId)
    {
        // The ticket's location is preferred over the session's; with neither, nothing opens.
        var location = _ui.Location ?? Session.CurrentLocation;
        if (location is null) return;
        var t = LsTexts;
        var providerWord = PosProviderWord.For(location.BusinessType, Session.Locale);
        // The picker holds the dialog's state; null paid means the partly-paid state is still unknown.
        var p = new LineStaffPicker
        {
            view = this, t = t, providerWord = providerWord, location = location, scope = lineId ?? "all", origin = lineId,
            search = Input(Id("pos-line-staff-search"), t.Search, maxLength: 64),
            host = new() { IsTabStop = false, Focusable = false },
            dialog = new GarvoraDialog
            {
                Title = t.Title,
                PrimaryText = t.Close,
                ShowSecondary = false,
                PrimaryTestId = Id("pos-line-staff-close"),
            },
        };

        p.search.TextChanged += p.OnSearchChanged;
        p.Render();
        p.dialog.Content = Scrolled(p.host, 520);
        // The dialog is shown without being awaited, so it is visible while the data loads. The
        // picker renders first with no roster and again once the data arrives.
        var shown = GarvoraDialogs.ShowAsync(this, p.dialog.TestId("pos-line-staff-modal"));

        // the partly-paid guard reads orders over the network, so it
        // runs while the roster is still read.
        var paidTask = Ctl.LineStaffPartlyPaidAsync(Session.Life);
        IReadOnlyList<EmployeeEntry> employees;
        try
        {
            employees = await Session.Staff.EmployeesAsync(Session.Life);
        }
        catch (Exception ex) when (ex is not OperationCanceledException)
        {
            Session.Log.Warn("line-staff", "сотрудники точки: " + ex.GetType().Name);
            employees = [];
        }
        // same roster feeds the inline tag/chip: no second read
        if (employees.Count > 0) SetLineStaffRoster(location.Id, employees);
        p.employees = employees;
        p.paid = await paidTask;
        p.Render();
        // Keeps this method pending until the dialog closes.
        await shown;
    }

    /// <summary>
    /// The one-tap performer chip is offered only for beauty and booking services.
    /// </summary>
    private bool LineStaffChipVertical
    {
        get
        {
            var bt = (_ui.Location ?? Session.CurrentLocation)?.BusinessType;
            return bt is "beauty" or "booking_services";
        }
    }

    /// <summary>
    /// Encodes the tag text and the chip's presence into one string. For example, tag text X with
    /// the chip gives "|staff:X+", and a line with neither gives "|staff:".
    /// </summary>
    private string LineStaffShape(TicketLine line)
        => "|staff:" + LineStaffTagText(line) + (LineStaffChipShown(line) ? "+" : "");

    private string? LineStaffTagText(TicketLine line)
    {
        // The roster is requested only when the line has a performer. Until the names are loaded,
        // the lookup fails and no tag is shown.
        var performed = PosLineStaff.SubOf(line);
        EnsureLineStaffRoster(performed is not null);
        if (performed is null ||
            !_lsNames.TryGetValue(performed, out var name)) return null;
        // A line without a ProviderSub gets the seller wording; otherwise it gets the provider
        // wording.
        var key = string.IsNullOrWhiteSpace(line.ProviderSub) ? LsTexts.LineSeller : LsTexts.LineProvider;
        return PosLineStaffTexts.Fill(key, "name", name);
    }

    private bool LineStaffChipShown(TicketLine line)
    {
        if (!LineStaffChipVertical) return false;
        EnsureLineStaffRoster(true);
        // _lsPerformers is 0 until a roster arrives, so the chip appears only once at least two
        // candidates are known.
        return _lsPerformers >= 2
               && PosLineStaff.IsActive(line)
               && !line.KitchenLocked
               && string.IsNullOrWhiteSpace(line.ProviderSub)
               // member_sale is seller work, the chip stays off it
               && PosLineStaff.Role(line, Ctl.LineItemType(line)) == LineStaffRole.Performer;
    }

    /// <summary>
    /// The tag and the chip are decided independently; either one, or both, may be null.
    /// </summary>
    private (UIElement? Tag, UIElement? Chip) LineStaffRowParts(TicketLine line)
    {
        UIElement? tag = null, chip = null;
        var name = LineStaffTagText(line);
        if (name is not null)
        {
            var tagText = Caption(name);
            AutomationProperties.SetAutomationId(tagText, "pos-line-staff-tag-" + line.LineId);
            tag = tagText;
        }
        if (LineStaffChipShown(line))
        {
            var word = PosProviderWord.For(
                (_ui.Location ?? Session.CurrentLocation)?.BusinessType, Session.Locale);
            // The id is copied so the click action captures a string and not the line.
            var lineId = line.LineId;
            chip = DravaTra.App.Ui.Ux.Button("＋ " + word, Id("pos-line-staff-add-" + lineId),
                () => _ = OpenLineStaffAsync(lineId), ButtonKind.Quiet, true);
        }
        return (tag, chip);
    }

    /// <summary>lazy: the roster is read once per location, when needed.</summary>
    private void EnsureLineStaffRoster(bool needed)
    {
        var id = (_ui.Location ?? Session.CurrentLocation)?.Id;
        // Skips the read when it is not needed, when there is no location, or when this location
        // was already recorded. The id is recorded before loading, so repeated renders start no
        // further reads, and a failed read does not retry.
        if (!needed || id is null || _lsRosterFor == id) return;
        _lsRosterFor = id;
        _ = LoadLineStaffRosterAsync(id);
    }

    private async Task LoadLineStaffRosterAsync(string locationId)
    {
        try
        {
            var loaded = locationId;
            var employees = await Session.Staff.EmployeesAsync(Session.Life);
            SetLineStaffRoster(loaded, employees);
        }
        catch (Exception ex) when (ex is not OperationCanceledException)
        {
            // Failures are only logged; the previous names and performer count are kept.
            Session.Log.Warn("line-staff", "сотрудники точки: " + ex.GetType().Name);
        }
    }

    /// <summary>the single intake point from both roster reads.</summary>
    private void SetLineStaffRoster(string locationId, IReadOnlyList<EmployeeEntry> employees)
    {
        // Names are keyed by Sub with ordinal comparison. For duplicate subs the first entry wins
        // (sub a1 with Ann and Bo gives Ann), and a missing name falls back to the sub itself.
        _lsNames = employees
            .Where(e => !string.IsNullOrEmpty(e.Sub))
            .GroupBy(e => e.Sub!, StringComparer.Ordinal)
            .ToDictionary(g => g.Key, g => g.First().Name ?? g.Key, StringComparer.Ordinal);
        _lsPerformers = PosLineStaff.Candidates(employees, locationId, CultureInfo.CurrentCulture,
            Array.Empty<(string, string)>()).Count;
        _lsRosterFor = locationId;
        // Re-renders so the ticket rows pick up the new tags and chips.
        RenderTicket();
    }

    private ManagerAssistTexts AssistTexts => ManagerAssistTexts.ForLocale(Session.Locale);

    /// <summary>
    /// One client is obtained per Session object through AssistClients. Its ports call the staff
    /// API, and its online check is the session's network check.
    /// </summary>
    private ManagerAssistClient Assist => AssistClients.GetValue(Session, s => new ManagerAssistClient(
        new AssistPorts((path, ct) => s.StaffApi.GetAsync(path, ct),
            (path, body, ct) => s.StaffApi.PostAsync(path, body, ct)),
        () => s.Network.IsOnline(),
        null));

    private PosCommandHandler ManagerAssistCommandsHandler() => new(
        c => c.With("assist.ready", true).With("assist.cooling", Assist.Busy || Assist.CoolingDown),
        id => id == "managerAssist"
            ? "🙋 " + (Assist.CoolingDown ? AssistTexts.CooldownHint : AssistTexts.Assist)
            : null,
        id =>
        {
            if (id != "managerAssist") return false;
            CloseTicketSheet();
            _ = CallManagerAsync();
            return true;
        },
        null);

    private async Task CallManagerAsync()
    {
        var location = _ui.Location ?? Session.CurrentLocation;
        if (location is null) return;
        var t = AssistTexts;
        // Uses the operator's name when it is non-empty, otherwise the signed-in user's name.
        var cashier = Session.Operator.Value.Operator?.Name is { Length: > 0 } op
            ? op
            : Session.Me.Value?.Name;
        // Renders before the call so the busy state is visible while it runs.
        QueueRender();
        var res = await Assist.CallAsync(location.Id, location.DisplayName, cashier, t.Message, Session.Life);
        switch (res.Kind)
        {
            case AssistOutcomeKind.Sent:
                Session.ShowFlash(ManagerAssistTexts.Fill(t.Sent, "n", res.Called.ToString(CultureInfo.CurrentCulture)));
                // repaint when the cooldown ends
                var timer = new DispatcherTimer { Interval = ManagerAssistLogic.Cooldown + TimeSpan.FromMilliseconds(200) };
                timer.Tick += (_, _) => { timer.Stop(); QueueRender(); };
                timer.Start();
                break;
            case AssistOutcomeKind.Nobody:
                Session.ShowFlash(t.Nobody);
                break;
            case AssistOutcomeKind.Cooldown:
            case AssistOutcomeKind.Busy:
                Session.ShowFlash(t.CooldownHint);
                break;
            case AssistOutcomeKind.Offline:
                Session.ShowFlash(t.Offline);
                break;
            default:
                // Any unlisted outcome is logged with its code and shown as a failure.
                Session.Log.Warn("manager-assist", "зов не ушёл: " + res.Code);
                Session.ShowFlash(t.Failed);
                break;
        }
        // Renders again after the call so the command label reflects the latest busy and cooldown
        // state.
        QueueRender();
    }

    private PosMembershipSaleModel Mbs
    {
        get
        {
            // Created lazily once and then reused. The Done handler posts the issued-membership
            // display to the dispatcher.
            if (_mbs is not null) return _mbs;
            var m = _shell.Models;
            _mbs = new PosMembershipSaleModel(Session, m.Shift, m.Card, m.Operator)
            {
                AskRetry = AskMembershipRetryAsync,
            };
            _mbs.Done += done => Dispatcher.BeginInvoke(() => ShowMembershipIssuedAsync(done));
            return _mbs;
        }
    }
}
