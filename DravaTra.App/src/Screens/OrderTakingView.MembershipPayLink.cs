/*
 * Adds several point-of-sale commands to the order-taking screen: membership sale, network return
 * search, order-ready calls, parcel handover and payment links. Each PosCommandHandler is built
 * from four delegates in order: context facts, a menu label, an executor and a hint. An executor
 * that claims its id closes the ticket sheet and starts its async flow without awaiting it. The
 * membership sale reopens its dialog until a sale succeeds or the user cancels. Payment-link state
 * is cached in _payLink and polled whenever the waiting view is queried, and a change in state or
 * expiry queues a re-render.
 */
using System;
using Garvora.Core.Support;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Garvora.Core.Models;
using DravaTra.Catalog;
using DravaTra.Controller;
using DravaTra.Money.PayLink;
using DravaTra.Service.OrderReady;
using DravaTra.Service.Parcels;
using DravaTra.App.Session;
using DravaTra.App.Strings;
using DravaTra.App.Ui;
using Garvora.UI.Controls;
using Garvora.UI.Input;

namespace DravaTra.App.Screens;

public sealed partial class OrderTakingView : UserControl
{
    /// <summary>
    /// Passes the context through unchanged and has no hint; the label gets an emoji prefix and is
    /// null for any id other than "membershipSale", so that id is the only one given a label.
    /// </summary>
    private PosCommandHandler MembershipCommands() => new(
        static (PosCommandContext c) => c,
        (string id) => id == "membershipSale"
            ? "🎫 " + Money.Membership.PosMembershipSaleTexts.ForLocale(Session.Locale).MenuAction
            : null,
        delegate(string id)
        {
            // Returning false for foreign ids lets other handlers claim them; the sale flow is
            // fire-and-forget, so OpenMembershipSaleAsync must handle its own failures.
            if (id != "membershipSale") return false;
            CloseTicketSheet();
            _ = OpenMembershipSaleAsync();
            return true;
        },
        null);

    /// <summary>
    /// Single-entry guard: a second trigger while the dialog is open, or while Mbs reports busy, is
    /// ignored, and the finally block reopens the gate even after a failure.
    /// </summary>
    private async Task OpenMembershipSaleAsync()
    {
        if (_mbsOpen || Mbs.Busy) return;
        _mbsOpen = true;
        try { await RunMembershipSaleAsync(); }
        catch (Exception ex) when (ex is not OperationCanceledException)
        {
            // BUILD-C2: фоновое катилось наружу неперехваченным (`_ = OpenMembershipSaleAsync()`).
            // Мир в норме не кидает — но класс «фоновое исключение» один.
            Session.Log.Error("membership", "окно продажи абонемента", ex);
            Session.ShowFlash(PosAppStrings.StoredValueGcSaleError);
        }
        finally { _mbsOpen = false; }
    }

    /// <summary>
    /// Asks Mbs for the location and shift, loads plans, then shows the sale dialog and repeats it
    /// until Mbs.SellAsync reports success or the dialog is dismissed.
    /// </summary>
    private async Task RunMembershipSaleAsync()
    {
        var t = Mbs.T;
        var at = await Mbs.PrepareAsync();
        // A null result from PrepareAsync ends the flow with nothing shown.
        if (at is null) return;
        Mbs.Reset();
        Session.ShowFlash(t.Loading);
        var loadError = false;
        IReadOnlyList<Money.Membership.MembershipPlan> plans;
        // A load failure is treated like an empty plan list but sets loadError, so the dialog
        // shows the load error rather than the "no plans" text.
        try { plans = await Mbs.LoadPlansAsync(at.Value.Loc); }
        catch (Exception ex) when (ex is not OperationCanceledException)
        {
            Session.Log.Warn("membership", "планы абонементов", ex);
            plans = Array.Empty<Money.Membership.MembershipPlan>();
            loadError = true;
        }
        if (plans.Count == 0)
        {
            var body = Ux.Column(6,
                Ux.Text(loadError ? t.PlansLoadError : t.NoPlans, "Garvora.Text.Body", null, true, true));
            // The hint on creating plans appears only when the list really is empty, not after a
            // load error.
            if (!loadError) { var hint = Ux.Caption(t.NoPlansHint); hint.TextWrapping = TextWrapping.Wrap; body.Children.Add(hint); }
            await GarvoraDialogs.ShowAsync(this, new GarvoraDialog { Title = t.Title,
                Content = Ux.Group("pos-membership-no-plans", body, t.NoPlans),
                PrimaryText = t.Cancel,
                PrimaryTestId = Ux.Id("pos-membership-sale-cancel") }.TestId("pos-membership-sale-dialog"));
            return;
        }
        // Only the first plan is sold; its price prefills the editable price field, formatted with
        // two decimals in the invariant culture.
        var plan = plans[0];
        var price = Ux.Input(Ux.Id("pos-membership-sale-price"), t.PriceLabel,
            Money.Membership.PosMembershipSale.Major(plan.PriceMinor).ToString("0.00", CultureInfo.InvariantCulture), false, true, 16);
        var name = Ux.Input(Ux.Id("pos-membership-sale-name"), t.NamePlaceholder, "", false, false, 120);
        var phone = Ux.Input(Ux.Id("pos-membership-sale-phone"), t.PhonePlaceholder, "", false, false, 20);
        var splitCash = Ux.Input(Ux.Id("pos-membership-sale-split-cash"), t.SplitCashLabel, "", false, true, 16);
        // The tender starts as cash and is only read by SplitMinor when no positive split cash
        // amount is entered.
        var tender = "cash";
        // Stays false until the first confirm attempt, so ShowSplit does not flag an invalid split
        // before the user has tried to confirm.
        var tried = false;
        var plansHost = new ContentControl { IsTabStop = false, Focusable = false };
        var tenderHost = new ContentControl { IsTabStop = false, Focusable = false };
        var discount = Ux.Caption("");
        discount.TextWrapping = TextWrapping.Wrap;
        var splitBox = Ux.Labeled(t.SplitCashLabel, splitCash);
        var splitRest = Ux.Caption("");
        var guestError = Toned(Ux.Caption(t.GuestRequired), "Pos.DangerText");
        var splitError = Toned(Ux.Caption(t.SplitInvalid), "Pos.DangerText");
        var liability = Ux.Banner(t.LiabilityHint, BannerTone.Warning);
        GarvoraDialog? dlg = null;
        // Recomputes the discount caption and the split display from the current price and split
        // cash, then updates the dialog buttons through tryResolve.
        void Refresh()
        {
            long amount = Money.Membership.PosMembershipSale.ParseMinor(price.Text) ?? 0;
            var split = Money.Membership.PosMembershipSale.Split(SplitMinor(), amount);
            // The discount text appears only when DiscountPercent returns a positive value;
            // otherwise the caption is emptied.
            discount.Text = Money.Membership.PosMembershipSale.DiscountPercent(plan.PriceMinor, amount) is > 0 and var pct
                ? Money.MoneyTexts.Fill(t.Discount, "pct", Money.Membership.PosMembershipSale.PercentLabel(pct)) : "";
            ShowSplit(t, splitBox, splitRest, splitError, tried, split);
            tryResolve();
        }
        // Does nothing until dlg is assigned, which lets Refresh run safely while the controls are
        // still being built.
        void tryResolve()
        {
            if (dlg is null) return;
            long amount = Money.Membership.PosMembershipSale.ParseMinor(price.Text) ?? 0;
            var phoneE164 = Money.Membership.PosMembershipSale.PhoneE164(phone.Text);
            var split = Money.Membership.PosMembershipSale.Split(SplitMinor(), amount);
            // The sale is ready only with a positive amount, a split that Split accepts for that
            // amount, and a guest that GuestOk accepts for the typed name and normalised phone.
            var done = amount > 0 && split is not null && Money.Membership.PosMembershipSale.GuestOk(name.Text, phoneE164);
            dlg.PrimaryEnabled = done;
            // The primary button is enabled only when the form is ready, and its caption shows
            // Confirm when ready and Cancel otherwise.
            dlg.PrimaryText = done ? t.Confirm : t.Cancel;
        }
        Money.Membership.MembershipSaleTender SplitMinor()
        {
            var a = Money.Membership.PosMembershipSale.ParseMinor(splitCash.Text);
            // A split cash amount of zero or less means no split: the chosen tender pays it all.
            return a is > 0 ? Money.Membership.MembershipSaleTender.Split(a.Value)
                : tender == "card" ? Money.Membership.MembershipSaleTender.Card : Money.Membership.MembershipSaleTender.Cash;
        }
        // Price and split cash changes affect the discount and the split, so they run the full
        // Refresh; name and phone changes only affect readiness.
        price.TextChanged += (_, _) => Refresh();
        splitCash.TextChanged += (_, _) => Refresh();
        name.TextChanged += (_, _) => tryResolve();
        phone.TextChanged += (_, _) => tryResolve();
        var content = Ux.Column(8,
            Ux.Section(t.PlanLabel), plansHost,
            Ux.Labeled(t.PriceLabel, price), discount,
            Ux.Section(t.GuestLabel), name, phone, guestError,
            Ux.Section(t.TenderLabel), Ux.Group("pos-membership-sale-tender", tenderHost, t.TenderLabel), splitBox, splitRest, splitError,
            liability);
        dlg = new GarvoraDialog { Title = t.Title, Content = content,
            SecondaryText = t.Cancel, PrimaryTestId = Ux.Id("pos-membership-sale-confirm"),
            SecondaryTestId = Ux.Id("pos-membership-sale-cancel") }.TestId("pos-membership-sale-dialog");
        // Runs after dlg is assigned so the first tryResolve sets the button state before the
        // dialog opens.
        Refresh();
        // ShowAsync returns true on the primary action; any other close ends the loop and the
        // method with no sale.
        while (await GarvoraDialogs.ShowAsync(this, dlg))
        {
            // From now on ShowSplit may show split errors.
            tried = true;
            long amount = Money.Membership.PosMembershipSale.ParseMinor(price.Text) ?? 0;
            var phoneE164 = Money.Membership.PosMembershipSale.PhoneE164(phone.Text);
            var split = Money.Membership.PosMembershipSale.Split(SplitMinor(), amount);
            Refresh();
            // Invalid input reopens the same dialog with the entered values kept, and Refresh has
            // already shown the reasons.
            if (amount <= 0 || split is null ||
                !Money.Membership.PosMembershipSale.GuestOk(name.Text, phoneE164)) continue;
            // The sold amount and the plan's list price are both sent. The name is trimmed and cut
            // to 120 characters, so a 130-character name keeps its first 120, and a blank name
            // becomes null.
            var draft = new Money.Membership.MembershipSaleDraft(plan.Id, plan.Name, amount, plan.PriceMinor,
                string.IsNullOrWhiteSpace(name.Text) ? null : name.Text.Trim()[..Math.Min(120, name.Text.Trim().Length)],
                phoneE164, SplitMinor());
            // A failed sale falls through and reopens the dialog, so the cashier can retry without
            // typing everything again.
            if (await Mbs.SellAsync(at.Value.Loc, at.Value.ShiftId, draft)) return;
        }
    }

    /// <summary>
    /// Builds the retry prompt through Dispatcher.Invoke so it can be requested from a non-UI
    /// thread; the task's result is true when the cashier chooses Retry.
    /// </summary>
    private Task<bool> AskMembershipRetryAsync()
    {
        var t = Money.Membership.StoredValueRetryTexts.ForLocale(Session.Locale);
        var msg = Ux.Caption(t.MembershipMessage);
        msg.TextWrapping = TextWrapping.Wrap;
        return Dispatcher.Invoke(() => GarvoraDialogs.ShowAsync(this, new GarvoraDialog { Title = t.Title,
            Content = Ux.Group("pos-membership-retry", msg, t.Title),
            PrimaryText = t.Retry, SecondaryText = t.Close,
            PrimaryTestId = Ux.Id("pos-membership-retry-issue"),
            SecondaryTestId = Ux.Id("pos-membership-retry-close") }.TestId("pos-membership-retry-dialog")));
    }

    /// <summary>
    /// Shows the plan, the optional customer name and the amount, using the current location's
    /// currency or an empty currency when there is no location.
    /// </summary>
    private Task ShowMembershipIssuedAsync(MembershipSaleDone done)
    {
        var t = Money.Membership.PosMembershipSaleTexts.ForLocale(Session.Locale);
        var location = Session.CurrentLocation;
        var currency = location is not null ? Session.CurrencyOf(location.Id) : "";
        var body = Ux.Column(6,
            Ux.Caption(t.Issued),
            Ux.Text(done.PlanName, "Garvora.Text.Body", null, true, true));
        if (!string.IsNullOrWhiteSpace(done.CustomerName)) body.Children.Add(Ux.Caption(done.CustomerName));
        body.Children.Add(Ux.Text(Ux.Price(Money.Membership.PosMembershipSale.Major(done.AmountMinor), currency), "Garvora.Text.Body", null, false, true));
        if (done.Code is { Length: > 0 } || done.Last4 is { Length: > 0 })
        {
            // The full code is shown when present; otherwise only the last four characters are
            // shown, behind a "••" mask.
            var code = done.Code is { Length: > 0 } c ? c : "••" + done.Last4;
            body.Children.Add(Ux.Caption(t.CodeLabel));
            body.Children.Add(Ux.Group("pos-membership-code", Ux.Text(code, "Garvora.Text.Title", null, true, true), t.CodeLabel));
        }
        // The warning about the one-time code appears only when the full code is shown.
        if (done.Code is { Length: > 0 }) body.Children.Add(Ux.Banner(t.CodeOnceWarning, BannerTone.Warning));
        return GarvoraDialogs.ShowAsync(this, new GarvoraDialog { Title = t.Title,
            Content = Ux.Group("pos-membership-issued", body, t.Issued),
            PrimaryText = t.Done,
            PrimaryTestId = Ux.Id("pos-membership-issued-done") }.TestId("pos-membership-issued-dialog"));
    }

    /// <summary>
    /// Reports whether a network return is possible (a location plus at least one network location)
    /// and whether the policy enables it; when it is disabled, the hint shows the "command off"
    /// text.
    /// </summary>
    private PosCommandHandler NetworkReturnCommands() => new(
        (PosCommandContext c) => c
            .With("netret.available", (_ui.Location ?? Session.CurrentLocation) is not null && _shell.Models.Receipts.NetworkLocations.Count > 0)
            .With("netret.enabled", _shell.Models.Receipts.NetworkPolicy.Enabled),
        (string id) => id == "returnNetwork"
            ? "🏬 " + _shell.Models.Receipts.NetworkTexts.Command
            : null,
        delegate(string id)
        {
            if (id != "returnNetwork") return false;
            CloseTicketSheet();
            _ = NetworkReturnSearchAsync(null);
            return true;
        },
        (string id) => id == "returnNetwork" && !_shell.Models.Receipts.NetworkPolicy.Enabled
            ? _shell.Models.Receipts.NetworkTexts.CommandOff
            : null);
    /// <summary>
    /// Re-read on each access, so a locale change is reflected on the next label or dialog.
    /// </summary>
    private PosOrderReadyTexts OrTexts => PosOrderReadyTexts.ForLocale(Session.Locale);

    /// <summary>
    /// Always marks order-ready calling as available in the command context.
    /// </summary>
    private PosCommandHandler OrderReadyCommands() => new(
        static (PosCommandContext c) => c.With("orderReady.on", true),
        (string id) => id == "orderReadyCall" ? "📣 " + OrTexts.Cmd : null,
        delegate(string id)
        {
            if (id != "orderReadyCall") return false;
            CloseTicketSheet();
            _ = OpenOrderReadyAsync();
            return true;
        },
        (string id) => id == "orderReadyCall" ? OrTexts.CmdHint : null);

    /// <summary>
    /// Sends one call frame to the cloud and reports success as a bool. It returns false when no
    /// frame can be built, no sender is set or the device is offline.
    /// </summary>
    private async Task<bool> SendQueueCallAsync(string domain, string number)
    {
        string? frame = PosOrderReady.CallFrame(domain, number);
        var send = Session.SendCloudFrame;
        if (frame is null || send is null) return false;
        if (!Session.Network.IsOnline()) return false;
        // Cancellation and the listed network and state errors become false; any other exception
        // reaches the caller.
        try { return await send(frame, Session.Life); }
        catch (Exception ex) when (ex is OperationCanceledException or IOException or HttpRequestException or InvalidOperationException)
        { return false; }
    }

    /// <summary>
    /// Opens the order-ready dialog first, then loads the queue board while the dialog is visible,
    /// and completes only when the dialog is closed.
    /// </summary>
    private async Task OpenOrderReadyAsync()
    {
        var location = _ui.Location ?? Session.CurrentLocation;
        if (location is null) return;
        var t = OrTexts;

        var number = Ux.Input(Ux.Id("pos-order-ready-number"), t.NumberLabel,
            _ui.TargetOrder?.OrderNumber is int n && n > 0 ? n.ToString(CultureInfo.InvariantCulture) : "", false, false, 14);
        var host = new ContentControl { IsTabStop = false, Focusable = false };
        var dlg = new GarvoraDialog { Title = t.Title, PrimaryText = t.Close,
            ShowSecondary = false, PrimaryTestId = Ux.Id("pos-order-ready-close") };
        // The panel calls the typed number (its button or Enter) and lists the orders to call or mark ready.
        var panel = new OrderReadyPanel { owner = this, host = host, t = t, number = number, location = location,
            domain = Session.Monitor.OrderFolder(location.Id), boardLoading = true, errorFor = "" };
        number.KeyDown += panel.InputKey;
        number.TextChanged += panel.InputChanged;
        // The first paint shows the loading state, because the board is not fetched yet.
        panel.Paint();
        dlg.Content = Scrolled(host, 520);
        // Not awaited here, so the board load below runs while the dialog is open.
        var shown = GarvoraDialogs.ShowAsync(this, dlg.TestId("pos-order-ready-modal"));

        panel.board = await LoadQueueBoardAsync(location.Id);
        panel.boardLoading = false;
        // Repaints with the loaded board; awaiting shown afterwards keeps the method alive until
        // the dialog closes.
        panel.Paint();
        await shown;
    }

    /// <summary>
    /// Opens the admin handover page in the default browser through shell execution and claims the
    /// "parcelHandover" id.
    /// </summary>
    private PosCommandHandler ParcelCommands() => new(
        WithPickupPointFact,
        (string id) => id == "parcelHandover"
            ? "📦 " + PosPaymentCommandsTexts.ForLocale(Session.Locale).ParcelHandover
            : null,
        delegate(string id)
        {
            if (id != "parcelHandover") return false;
            CloseTicketSheet();
            string url = PosParcelHandover.HandoverUrl(Session.Auth.Sessions.Brand.AdminWebBase, Session.Locale);
            // Disposes only the returned process handle; a launch failure of the listed kinds
            // shows the URL in a flash message so it can be opened by hand.
            try { using var p = Process.Start(new ProcessStartInfo(url) { UseShellExecute = true }); }
            catch (Exception ex) when (ex is System.ComponentModel.Win32Exception or InvalidOperationException or PlatformNotSupportedException)
            { Session.ShowFlash(PosAppStrings.WinDesignBrowserFailed(url)); }
            return true;
        },
        null);

    private PosPayLinkTexts PayLinkTexts => PosPayLinkTexts.ForLocale(Session.Locale);

    /// <summary>
    /// When set, every pay-link server call goes to this hook with the action name and order
    /// instead of the controller.
    /// </summary>
    internal Func<string, OrderSummary, Task<Money.PayLink.PayLinkCall>>? PayLinkServer { get; set; }

    private LocationInfo? PayLinkLocation => _ui.Location ?? Session.CurrentLocation;

    /// <summary>
    /// Decides whether pay links are shown for the active location, from its pay-link settings and
    /// country.
    /// </summary>
    internal bool PayLinkVisible
    {
        get
        {
            var loc = PayLinkLocation;
            if (loc is null) return false;
            var settings = Session.TakingSettings.PayLinkOf(loc.Id);
            var on = Money.PayLink.PosPayLink.Visible(settings, loc.Country);
            var why = $"{loc.Id}|{Session.TakingSettings.IsLoaded(loc.Id)}|{settings.Enabled}|{loc.Country}|{on}";
            // The inputs are joined into a key and logged only when the key changes, so repeated
            // evaluation from command context logs once per change.
            if (why != _payLinkWhy) { _payLinkWhy = why; Session.Log.Info("pay-link", $"pos.paylink.visible location={loc.Id} loaded={Session.TakingSettings.IsLoaded(loc.Id)} enabled={settings.Enabled} country={loc.Country ?? "-"} visible={on}"); }
            return on;
        }
    }

    /// <summary>
    /// The label receives the link's expiry time only while an active link is waiting; otherwise it
    /// receives null.
    /// </summary>
    private PosCommandHandler PayLinkCommands() => new(
        c => c
            .With("payLink.screen", true)
            .With("payLink.on", PayLinkVisible)
            .With("payLink.due", Money.QrPayFlow.MoneyDue(_ui))
            .With("payLink.waiting", PayLinkWaitingView() is not null),
        id => Money.PayLink.PosPayLinkCommands.Label(id, PayLinkTexts, PayLinkWaitingView() is { } v ? PayLinkTime(v.ExpiresAt) : null),
        id =>
        {
            if (id != "payLinkSend") return false;
            CloseTicketSheet();
            _ = PayLinkAsync();
            return true;
        },
        id => Money.PayLink.PosPayLinkCommands.Hint(id, PayLinkTexts));

    /// <summary>
    /// Returns the active link for the target order, or null, and starts a background status poll
    /// when one is due.
    /// </summary>
    private PayLinkView? PayLinkWaitingView()
    {
        var o = _ui.TargetOrder;
        if (o is null || !PayLinkVisible) return null;
        // A different order resets the cache with the minimum timestamp, so the poll interval
        // counts as elapsed and a fetch starts right away.
        if (_payLink is null
            || _payLink.Value.Order != o.OrderId)
            _payLink = (o.OrderId, null, DateTime.MinValue, false);
        var state = _payLink.Value;
        // Starts a poll only when none is running, the interval since the last fetch has passed
        // and the device is online.
        if (!state.Fetching && DateTime.UtcNow - state.At >= Money.PayLink.PosPayLink.PollEvery
            && Session.Network.IsOnline())
            _ = PayLinkRefreshAsync(o);
        var view = state.View;
        // Returns the cached view from before any poll started here; a newer result arrives
        // through PayLinkAdopt and a re-render.
        if (view is null || view.EffectiveState(DateTimeOffset.UtcNow) != "active") return null;
        return view;
    }

    private Task<Money.PayLink.PayLinkCall> PayLinkCall(string action, OrderSummary order, Func<Task<Money.PayLink.PayLinkCall>> real)
        => PayLinkServer is { } hook ? hook(action, order) : real();

    /// <summary>
    /// Marks the cache as fetching before the call so PayLinkWaitingView does not start a second
    /// poll.
    /// </summary>
    private async Task PayLinkRefreshAsync(OrderSummary order)
    {
        // The previous view is kept only if it belongs to the same order.
        var prev = _payLink is { Order: var placed } && placed == order.OrderId ? _payLink.Value.View : null;
        _payLink = (order.OrderId, prev, DateTime.UtcNow, true);
        Money.PayLink.PayLinkCall result;
        // Any failure other than cancellation is logged and turned into a refusal, so the earlier
        // view stays in place.
        try { result = await PayLinkCall("status", order, () => Ctl.PayLinkStatusAsync(order, Session.Life)); }
        catch (Exception ex) when (ex is not OperationCanceledException) { Session.Log.Warn("pay-link", "статус ссылки", ex); result = new Money.PayLink.PayLinkCall.Refused("error"); }
        var view = result is Money.PayLink.PayLinkCall.Ok ok ? ok.View : prev;
        if (_payLink is { Order: var cur } && cur != order.OrderId) return; // заказ сменился, пока ждали
        _payLink = (order.OrderId, view, DateTime.UtcNow, false);
        PayLinkAdopt(order, prev, view);
    }

    /// <summary>
    /// Reacts to a status change for one order: it announces a payment and repaints on visible
    /// changes.
    /// </summary>
    private void PayLinkAdopt(OrderSummary order, PayLinkView? prev, PayLinkView? view)
    {
        if (view?.State == "paid")
        {
            // Only the transition into "paid" shows the flash and notifies the controller, so
            // repeated polls of a paid link do not repeat it; the controller call is not awaited.
            if (prev?.State is not "paid") { Session.ShowFlash("🔗 " + PayLinkTexts.WaitingPaid); Ctl.PayLinkPaidAsync(order.OrderId); }
        }
        // Repaints only when the state or the expiry changed, so identical polls cause no render.
        if (prev?.State != view?.State || prev?.ExpiresAt != view?.ExpiresAt)
        {
            QueueRender();
        }
    }

    /// <summary>
    /// Formats an ISO expiry time in local time and returns an empty string when it cannot be
    /// parsed.
    /// </summary>
    private string PayLinkTime(string iso)
    {
        if (Money.PayLink.PosPayLink.ParseIso(iso) is not { } at) return "";
        var local = at.ToLocalTime();
        // An empty or missing locale falls back to "en" culture.
        var culture = CultureInfo.GetCultureInfo(Session.Locale is { Length: > 0 } l ? l : "en");
        // A time on today's date shows only hours and minutes; any other date also shows the day
        // and month name.
        return local.Date == DateTimeOffset.Now.Date
            ? local.ToString("HH:mm", culture) : local.ToString("d MMM HH:mm", culture);
    }

    /// <summary>
    /// Maps refusal codes to cashier text; an unknown code uses its own text from PayLinkTexts, or
    /// the generic error when there is none.
    /// </summary>
    private string PayLinkRefusalText(string code) => code switch
    {
        "contact" => PayLinkTexts.ContactInvalid,
        "save" => PayLinkTexts.SaveFirst,
        _ => PayLinkTexts.RefusalText(code) ?? PayLinkTexts.Error,
    };
}
