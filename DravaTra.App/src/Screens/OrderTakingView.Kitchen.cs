/*
 * Backs the kitchen, combo, label-print and layaway commands of the order-taking screen. Kitchen
 * display settings are cached in the `_kitchen` tuple with a load time and a busy flag, and are
 * refreshed in the background once they are older than `KitchenTtl`. Each command group answers by
 * string id: label text, an optional hint, and a run action that returns whether it handled the
 * id. The layaway window runs a loop that switches between a ticket tab and a list tab. Deposits
 * wait on the layaway model's `Done` event through the `_layWait` completion source.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using Garvora.Core.Models;
using Garvora.Core.Support;
using Garvora.Orders.Hall;
using Garvora.Orders.Taking;
using DravaTra.Catalog;
using DravaTra.Controller;
using DravaTra.Money;
using DravaTra.Money.Advance;
using DravaTra.Money.Layaway;
using DravaTra.OrderKitchen;
using DravaTra.App.Session;
using DravaTra.App.Strings;
using DravaTra.App.Ui;
using DravaTra.Service.LabelPrint;
using DravaTra.Taking;

namespace DravaTra.App.Screens;

public sealed partial class OrderTakingView
{
    /// <summary>
    /// Returns the cached setup at once, or `PosKitchenSetup.None` before any load. When nothing is
    /// loading and the cache is missing or past `KitchenTtl`, a reload is started fire-and-forget,
    /// so callers see the new value only on a later call.
    /// </summary>
    private PosKitchenSetup KitchenSetup()
    {
        bool current = _kitchen is { } k && DateTime.UtcNow - k.Loaded <= KitchenTtl;
        if (_kitchen is not { Busy: true } && !current) _ = LoadKitchenSetupAsync();
        return _kitchen?.Setup ?? PosKitchenSetup.None;
    }

    private async Task LoadKitchenSetupAsync()
    {
        PosKitchenSetup prev = _kitchen?.Setup ?? PosKitchenSetup.None;
        // The busy flag is set before the first await, so further `KitchenSetup` calls during the
        // load start no second load. The previous setup and load time are kept meanwhile.
        _kitchen = (prev, _kitchen?.Loaded ?? DateTime.MinValue, true);
        var next = prev;
        try
        {
            string bucket = Session.Auth.Sessions.Brand.DataBucket;
            string owner = await Session.Auth.Sessions.CurrentOwnerIdAsync(Session.Life);
            string path = PosViewSettingsRepository.KdsPath(owner);
            string? text = Session.Storage.PeekText(bucket, path);
            // A locally stored copy is parsed first, then replaced by the downloaded text when
            // online. If the download throws, `next` keeps the local parse, or else `prev`.
            // Cancellation is swallowed without a log entry.
            if (text is not null) next = PosKitchenSetup.Parse(text);
            if (Session.Network.IsOnline())
                next = PosKitchenSetup.Parse(await Session.Storage
                    .DownloadTextAsync(bucket, path, Session.Life));
        }
        catch (Exception ex) when (ex is not OperationCanceledException)
        {
            Session.Log.Warn("kitchen", "kds-settings для «Срочно»: " + ex.Message);
        }
        catch (OperationCanceledException)
        {
        }
        // The load time is stamped even after a failure, so a failing source is tried again only
        // after the TTL passes.
        _kitchen = (next, DateTime.UtcNow, false);
        // A re-render is queued only when the connected state for the current location changes,
        // not on every reload.
        if (next.Connected(_ui.Location?.Id) != prev.Connected(_ui.Location?.Id)) QueueRender();
    }

    private TicketLine? ComboTarget() => PosComboConfigure.TargetLine(
        _ui, SelectedLine()?.LineId, Ctl.MenuItem);

    /// <summary>
    /// Returns null for ids these commands do not own. Rush gets a check mark while `KitchenRush`
    /// is on.
    /// </summary>
    private string? KitchenLabel(string id) => id switch
    {
        "rush"           => "🔥 " + Kit.Rush + (_ui.KitchenRush ? " ✓" : ""),
        "kitchenReprint" => "🔁 " + Kit.Reprint,
        "comboConfigure" => "🍔 " + Kit.Combo,
        _ => null,
    };

    /// <summary>
    /// The reprint hint is empty when `WhyOff` reports NoOrder or NoKitchen; any other result shows
    /// `ReprintNone`.
    /// </summary>
    private string? KitchenHint(string id) => id switch
    {
        "kitchenReprint" => PosKitchenReprint.WhyOff(_ui)
            is PosKitchenReprint.Why.NoOrder or PosKitchenReprint.Why.NoKitchen
            ? null : Kit.ReprintNone,
        "comboConfigure" => ComboTarget() is null ? Kit.ComboNoLine : null,
        _ => null,
    };

    /// <summary>
    /// Returns true when the id is handled here. The reprint and combo commands close the summary
    /// sheet first, then start their async work without awaiting it.
    /// </summary>
    private bool KitchenRun(string id)
    {
        switch (id)
        {
            case "rush":
                Ctl.ToggleKitchenRush();
                return true;
            case "kitchenReprint":
                CloseTicketSheet();
                _ = RepeatToKitchenAsync();
                return true;
            case "comboConfigure":
                CloseTicketSheet();
                _ = ConfigureComboAsync();
                return true;
        }
        return false;
    }

    private async Task RepeatToKitchenAsync()
    {
        PosKitchenTexts t = Kit;
        OrderSummary? order = _ui.TargetOrder;
        if (order is null) return;

        // An approval prompt appears only when the operator's permissions require one; a null
        // approval ends the reprint.
        if (PosKitchenReprint.NeedsPin(Session.Operator.Value.Permissions?.ReprintNeedsApproval)
            && await _shell.Models.Operator.RequestApprovalAsync(
                   ApprovalKind.Reprint, "🔁 #" + order.OrderNumber) is null) return;

        LifecycleResult r = await Ctl.RepeatTicketToKitchenAsync();
        // Done and Queued both count as success. A cash-up mismatch with detail "x" flashes
        // `ReprintFailed + " (x)"`. Any other outcome shows no flash.
        string? text = r.Outcome switch
        {
            LifecycleOutcome.Done or LifecycleOutcome.Queued => t.ReprintDone,
            LifecycleOutcome.NetworkFailed => r.Detail ?? t.ReprintFailed,
            LifecycleOutcome.CashupMismatch =>
                r.Detail is { Length: > 0 } d ? t.ReprintFailed + " (" + d + ")" : t.ReprintFailed,
            _ => null,
        };
        if (text is not null) Session.ShowFlash(text);
    }

    /// <summary>
    /// Runs on the dispatcher and opens the dialog with no preset picks. A line is added only when
    /// the dialog returns selections.
    /// </summary>
    private void OnComboAddRequested(CdnMenuItem item)
        => _ = Dispatcher.InvokeAsync(async () =>
        {
            IReadOnlyDictionary<string, string>? selected = await ComboConfigureView.ShowAsync(
                this, item, null, await Ctl.ComboBlocksAsync(),
                ComboName, _ui.Currency, Kit);
            if (selected is not null) Ctl.AddComboLine(item, selected);
        });

    private async Task ConfigureComboAsync()
    {
        // `ComboNoLine` is shown both when no target line exists and when the line's item is no
        // longer in the menu.
        TicketLine? line = ComboTarget();
        var item = line is null ? null : Ctl.MenuItem(line.ItemId);
        if (line is null || item is null)
        {
            Session.ShowFlash(Kit.ComboNoLine);
            return;
        }
        if (!PosComboConfigure.Editable(_ui, line))
        {
            Session.ShowFlash(Kit.ComboSent);
            return;
        }
        var saved = await ComboConfigureView.ShowAsync(
            // The line keeps its picks by name (slot order): each slot's choice is found again by its item's name.
            this, item, line.ComboSelections is { } picked ? [.. PosComboSuggest.SlotsOf(item.ComboSlots).SelectMany(slot => slot.Choices
                .Where(c => picked.Contains(ComboName(c.ItemId))).Take(1).Select(c => new OrderComboSelection(slot.Id, c.ItemId)))] : null,
            await Ctl.ComboBlocksAsync(),
            ComboName, _ui.Currency, Kit);
        // A false result from `SetComboSelections` is treated like a line already sent, so
        // `ComboSent` is flashed.
        if (saved is not null && !Ctl.SetComboSelections(line.LineId, saved))
            Session.ShowFlash(Kit.ComboSent);
    }

    /// <summary>
    /// Falls back to the raw id when the item is missing or its name is empty.
    /// </summary>
    private string ComboName(string itemId)
        => Ctl.MenuItem(itemId)?.Name is { Length: > 0 } n ? n : itemId;

    // ── 🏷 labels (pos-labels) ───────────────────────────

    private PosLabelCommandTexts LpCmdTexts
        => PosLabelCommandTexts.ForLocale(Session.Locale);

    /// <summary>
    /// Four delegates: the first turns on `labelPrint.on` in the passed value, then label, run, and
    /// a hint that is shown only while the ticket has no lines.
    /// </summary>
    private PosCommandHandler LabelPrintCommands() => new(
        c => c.With("labelPrint.on", true),
        id => id == "labelPrint" ? "🏷️ " + LpCmdTexts.Labels : null,
        id =>
        {
            if (id != "labelPrint") return false;
            CloseTicketSheet();                  // close the 🧾 summary sheet
            _ = OpenLabelPrintAsync();
            return true;
        },
        // Hint: off when the ticket is empty.
        id => id == "labelPrint" && !_ui.Lines.Any()
            ? LpCmdTexts.LabelsEmpty : null);

    /// <summary>Test seam: substitute the label store.</summary>
    internal Func<PosLabelStore>? LabelStoreOverride { get; set; }

    /// <summary>
    /// The override wins when set. Otherwise the bucket and owner are looked up lazily through
    /// delegates on each use.
    /// </summary>
    private PosLabelStore LabelStore() => LabelStoreOverride?.Invoke() ?? new PosLabelStore(
        Session.Storage,
        () => Session.Auth.Sessions.Brand.DataBucket,
        async ct => await Session.Auth.Sessions.CurrentOwnerIdAsync(ct));

    /// <summary>Menu item and its category for an item id; (null, null) when not found.</summary>
    private static (CdnMenuItem? Item, CdnCategory? Category) LabelMenuEntry(
        IReadOnlyList<CdnCategory> categories, string? itemId)
    {
        // A null or empty id matches nothing. Otherwise the first match in category order is
        // returned.
        if (string.IsNullOrEmpty(itemId)) return (null, null);
        foreach (CdnCategory cat in categories)
            foreach (CdnMenuItem it in cat.Items)
                if (it.Id == itemId) return (it, cat);
        return (null, null);
    }

    // ── 📦 deferred bill (pos-layaway) ──────────────────────────

    private PosLayawayModel Lay
    {
        get
        {
            // The model is created once on first use. Its `Done` event completes the pending
            // `_layWait` on the UI thread; `TrySetResult` and the null check make a `Done` with no
            // waiter, or a repeated one, do nothing.
            if (_layModel is not null) return _layModel;
            PosModels models = _shell.Models;
            _layModel = new PosLayawayModel(Session, models.Shift, models.Card, models.Operator);
            _layModel.Done += d =>
                Dispatcher.BeginInvoke(new Func<bool?>(() => _layWait?.TrySetResult(d)));
            return _layModel;
        }
    }

    /// <summary>
    /// The first delegate returns the value unchanged, so this group adds no settings flag.
    /// </summary>
    private PosCommandHandler LayawayCommands() => new(
        c => c,
        id => id == "layaway"
            ? "📦 " + PosLayawayTexts.ForLocale(Session.Locale).Command : null,
        id =>
        {
            if (id != "layaway") return false;
            CloseTicketSheet();                  // close the 🧾 summary sheet
            _ = OpenLayawayAsync();
            return true;
        });

    private bool LayawayRu => PosAdvances.Visible(_ui.Location?.Country);

    private string LayMoney(double major) => Ux.Price(major, _ui.Currency);

    private string LayDay(string day) => PosLayaways.FormatDay(day, Session.Locale);

    private async Task OpenLayawayAsync(OrderSummary? only = null)
    {
        // `_layOpen` blocks a second window while one is open or the model is busy; it is reset in
        // `finally` even after an error.
        if (_layOpen || Lay.Busy) return;
        _layOpen = true;
        try { await RunLayawayAsync(only); }
        catch (Exception ex) when (ex is not OperationCanceledException)
        {
            Session.Log.Error("layaway", "окно отложенного", ex);
            Session.ShowFlash(Lay.T.ErrSave);
        }
        finally { _layOpen = false; }
    }

    /// <summary>
    /// Starts on the ticket tab with `only` as target. The list tab either exits on null, or opens
    /// the picked order and returns to the ticket tab. Manage and New return "list" to switch tabs
    /// or "again" to reload the same order; anything else closes.
    /// </summary>
    private async Task RunLayawayAsync(OrderSummary? only)
    {
        PosLayawayTexts t = Lay.T;
        string tab = "ticket";
        OrderSummary? target = only;

        while (true)
        {
        if (tab == "list")
        {
            (OrderSummary? Read, bool QuietWork)? picked = await LayawayListAsync();
            if (picked is null) return;
            if (picked.Value.Read is { } sel)
            { _taking.OpenOrder(sel); target = sel; }
            tab = "ticket";
        }
        else
        {
            // An explicit target is used once and then cleared. The current order is used only
            // outside draft mode.
            OrderSummary? order = target ?? (_ui.TargetOrder is { } cur && !_ui.DraftMode ? cur : null);
            target = null;
            if (order is null)
            {
                // With no order but unsaved lines, the flow stops with an error. With an empty
                // ticket it falls back to the list tab.
                if (_ui.Lines.Count > 0) { Session.ShowFlash(t.ErrSave); return; }
                tab = "list"; continue;
            }

            Session.ShowFlash(PosAdvanceTexts.ForLocale(Session.Locale).Loading);
            LayawayPrepare pr = await Ctl.PrepareLayawayAsync(order, LayawayRu, Session.Life);
            // A receipt in progress maps to the stale-state reason. Every other failure, or a
            // missing state, shows the offline badge.
            if (pr.Block != LayawayBlock.Succeeded || pr.State is not { } st)
            { Session.ShowFlash(pr.Block == LayawayBlock.ReceiptInProgress
                ? PosAdvanceTexts.ForLocale(Session.Locale).Why(AdvanceBlock.StaleState)
                : PosAppStrings.PosOfflineBadge); return; }

            string act = st.Active is not null ? await LayawayManageAsync(st) : await LayawayNewAsync(st);
            switch (act)
            {
                case "list": tab = "list"; break;
                case "again": target = order; break;
                default: return;
            }
        }
        }
    }

    /// <summary>
    /// Clicking the tab already selected does nothing. A `listCount` of 3 gives the list chip the
    /// caption "TabList (3)", and 0 gives the bare caption.
    /// </summary>
    private UIElement LayawayTabs(string selected, int listCount, bool ticketEnabled, Action toTicket, Action toList)
    {
        PosLayawayTexts t = Lay.T;
        var ticket = Ux.Chip(t.TabTicket, selected == "ticket", Ux.Id("pos-layaway-tab-ticket"),
            () => { if (selected != "ticket") toTicket(); });
        ticket.IsEnabled = ticketEnabled;
        var list = Ux.Chip(listCount > 0 ? $"{t.TabList} ({listCount})" : t.TabList,
            selected == "list", Ux.Id("pos-layaway-tab-list"),
            () => { if (selected != "list") toList(); });
        return Ux.Row(ticket, list);
    }

    /// <summary>Active layaways (<see cref="PosLayaways.ActiveList"/>).</summary>
    private IReadOnlyList<LayawayListRow> LayawayRows()
        => PosLayaways.ActiveList(Ctl.OpenBills(_ui.Location?.Id));

    /// <summary>Hidden error caption for the layaway window.</summary>
    private static TextBlock LayError()
    {
        // Starts collapsed. `ShowLayError` makes it visible only for non-empty text.
        var error = Toned(Ux.Caption(""), "Pos.DangerText");
        error.TextWrapping = TextWrapping.Wrap;
        error.Visibility = Visibility.Collapsed;
        AutomationProperties.SetAutomationId(error, Ux.Id("pos-layaway-error"));
        return error;
    }

    private static void ShowLayError(TextBlock error, string text)
    {
        error.Text = text;
        error.Visibility = string.IsNullOrEmpty(text) ? Visibility.Collapsed : Visibility.Visible;
    }

    private async Task<LayawayDepositDone?> LayawayDepositAsync(LayawayState st, PosLayaway lay,
        bool created, long amountMinor, string method, string shiftId)
    {
        // `RunContinuationsAsynchronously` stops the awaiting code from running inline inside the
        // dispatcher callback that sets the result.
        var wait = new TaskCompletionSource<LayawayDepositDone>(
            TaskCreationOptions.RunContinuationsAsynchronously);
        // `_layWait` is set before the deposit call, so a `Done` raised during it finds the
        // waiter.
        _layWait = wait;
        // When `DepositAsync` returns false, null is returned without waiting. The waiter is
        // cleared afterwards in every case.
        try { return await Lay.DepositAsync(st, lay, created, amountMinor, method, shiftId)
            ? await wait.Task : null; }
        finally { _layWait = null; }
    }
}
