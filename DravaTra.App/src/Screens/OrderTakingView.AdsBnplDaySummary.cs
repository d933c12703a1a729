/*
 * Adds the order-taking screen's extra commands and the dialogs behind them: excluding an item
 * from the ad screen, opening the ad quick page on the admin site, advance payments, BNPL payment,
 * the day summary, and the "Functions" group. Each command group is a PosCommandHandler built from
 * delegates: one adds facts to the command context, one gives the label for an id, one runs the
 * id, and an optional one gives a hint. BNPL methods are cached per location in _bnpl and
 * refreshed in the background. FeatureFacts stores its context in CommandContextCache, and the
 * feature hints read it back.
 */
using System.Linq;
using System.Text.Json.Nodes;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using Garvora.Auth.Net;
using Garvora.Core.Models;
using Garvora.Core.Support;
using Garvora.Orders.Taking;
using DravaTra.App.Session;
using DravaTra.App.Ui;
using DravaTra.Catalog;
using DravaTra.Controller;
using DravaTra.DaySummary;
using DravaTra.Service.FeatureCommands;
using DravaTra.Service.AdScreen;
using DravaTra.Money;
using DravaTra.Money.Advance;
using DravaTra.Taking;
using Garvora.Sync;
using Garvora.UI.Controls;
using Garvora.UI.Input;
using Microsoft.Data.Sqlite;

namespace DravaTra.App.Screens;

public sealed partial class OrderTakingView
{
    /// <summary>
    /// Holds the last context built by FeatureFacts so feature hints can use the same facts. It
    /// stays null until FeatureFacts has run.
    /// </summary>
    private PosCommandContext? CommandContextCache
    {
        get;
        set;
    }

    /// <summary>
    /// Loops on a modal dialog until the operator either cancels, which returns null, or confirms
    /// with an item picked, which returns the exclude operation. Scope, duration and reason live in
    /// captured locals, and the nested builders below rewrite them.
    /// </summary>
    private async Task<JsonObject?> AskAdExcludeAsync(
        AdScreenTexts t,
        AdScreenState state)
    {
        string? itemId = null;
        string? monitorId = null;
        var duration = AdDuration.Day;
        var reason = "sold_out";
        var input = Ux.Input(
            Ux.Id("pos-ad-screen-exclude-search"),
            t.Search,
            "",
            width: 120);
        var results = Ux.Column(4);
        ContentControl whereHost = new() { IsTabStop = false, Focusable = false };
        ContentControl durHost = new() { IsTabStop = false, Focusable = false };
        ContentControl whyHost = new() { IsTabStop = false, Focusable = false };
        ContentControl error = new() { IsTabStop = false, Focusable = false };
        // Results are rebuilt only when the search text changes, so the list stays empty until the
        // operator types.
        input.TextChanged += (_, _) => Render();

        void Render()
        {
            // Matches the query against the ad sources and the distinct modifier groups of every
            // catalog item. A group shared by several items is passed once, because of DistinctBy
            // on Id.
            var items = AdScreenLogic.ExcludeMatch(
                state.Sources,
                [.. _ui.Categories.SelectMany(c => c.Items).SelectMany(i => i.Modifiers).DistinctBy(g => g.Id)],
                input.Text);
            results.Children.Clear();
            // The empty caption goes in before the loop. With zero matches the loop adds nothing,
            // so the caption is the only child.
            if (items.Count == 0)
            {
                results.Children.Add(
                    Ux.Caption(t.SearchEmpty, Ux.Id("pos-ad-screen-exclude-empty")));
            }
            // At most 80 match buttons are built. Clicking one only records its SourceId; the
            // dialog stays open until the confirm button is pressed.
            foreach (var item in items.Take(80))
            {
                var button = Ux.Button(
                    item.Label,
                    Ux.Id("pos-ad-screen-exclude-match"),
                    () =>
                    {
                        itemId = item.SourceId;
                    });
                button.HorizontalAlignment = HorizontalAlignment.Stretch;
                button.HorizontalContentAlignment = HorizontalAlignment.Left;
                results.Children.Add(button);
            }
        }

        void Part()
        {
            // With one monitor or none there is nothing to choose, so the scope picker is cleared.
            // The picker is also left out of the body below.
            if (state.Monitors.Count <= 1)
            {
                whereHost.Content = null;
                return;
            }
            var cur = monitorId;
            whereHost.Content = Ux.Choice(
                t.ScopeOptions,
                cur == null ? 0 : 1,
                (i, value) =>
                {
                    // Option index 1 stores that option's value as the monitor; any other index
                    // means shared (null). The picker then redraws itself so its selection matches
                    // monitorId.
                    monitorId = i == 1 ? value : null;
                    Part();
                },
                ids: t.ScopeOptions.Select(
                    value => Ux.Id(
                        value == "shared"
                            ? "pos-ad-screen-exclude-scope-shared"
                            : "pos-ad-screen-exclude-scope-monitor")));
        }

        // The selected index is cast straight to AdDuration, so the order of DurationOptions must
        // match the enum values.
        void Dur() => durHost.Content = Ux.Choice(
            t.DurationOptions,
            (int)duration,
            (i, _) => duration = (AdDuration)i,
            ids: AdScreenLogic.DurationIds.Select(Ux.Id));

        // When the search box is a phone-kind input, only the "supplier" reason is offered.
        void Why() => whyHost.Content = Ux.Combo(input.Kind == TextEntryKind.Phone
            ? t.ReasonOptions.Where(x => x.value == "supplier").ToArray()
            : t.ReasonOptions, reason, value => reason = value);
        Part();
        Dur();
        Why();

        var body = Ux.Column(8);
        var hint = Ux.Caption(t.ExcludeHint);
        hint.TextWrapping = TextWrapping.Wrap;
        body.Children.Add(hint);
        body.Children.Add(input);
        body.Children.Add(results);
        if (state.Monitors.Count > 1)
        {
            body.Children.Add(Ux.Labeled(t.Scope, whereHost));
        }
        body.Children.Add(Ux.Labeled(t.Duration, durHost));
        body.Children.Add(Ux.Labeled(t.Reason, whyHost));
        body.Children.Add(error);

        // Focus is queued at Input priority rather than set now, so it runs after the dialog below
        // has been shown and the box is in the visual tree.
        input.Dispatcher.BeginInvoke(
            DispatcherPriority.Input,
            new Func<bool>(() => input.Focus()));
        while (true)
        {
            if (!await GarvoraDialogs.ShowAsync(this, new GarvoraDialog
            {
                Title = t.RemoveItem,
                Content = Scrolled(body, 520),
                PrimaryText = t.RemoveItem,
                SecondaryText = t.Cancel,
                PrimaryTestId = Ux.Id("pos-ad-screen-exclude-confirm"),
                SecondaryTestId = Ux.Id("pos-ad-screen-exclude-cancel"),
            }.TestId("pos-ad-screen-exclude-dialog")))
            {
                return null;
            }
            // A confirm with no item picked does not close the flow. A warning banner is set and
            // the loop shows the same body again with the choices kept.
            if (itemId != null)
            {
                // The expiry is worked out from the chosen duration and the local time at the
                // moment of confirming.
                return AdScreenLogic.ExcludeOp(
                    itemId,
                    monitorId,
                    AdScreenLogic.UntilFor(duration, DateTimeOffset.Now),
                    reason);
            }
            error.Content = Ux.Banner(
                t.SearchEmpty,
                BannerTone.Warning,
                Ux.Id("pos-ad-screen-exclude-error"));
        }
    }

    private async Task OpenAdQuickOnSiteAsync(
        string locationId,
        AdScreenTexts t)
    {
        string owner;
        // If looking up the owner is cancelled or fails with a core error, the command does
        // nothing and shows nothing.
        try
        {
            owner = await Session.Auth.Sessions.CurrentOwnerIdAsync(Session.Life);
        }
        catch (Exception e) when (e is OperationCanceledException or GarvoraCoreException)
        {
            return;
        }
        var alias = LocationAlias.Of(owner, locationId);
        // Trimming the trailing '/' from the admin base keeps a base ending in '/' from giving a
        // double slash. The location query is added only when the alias is non-empty.
        var url = $"{Session.Auth.Sessions.Brand.AdminWebBase.TrimEnd('/')}/{Session.Locale}/ad-monitor/quick"
            + (alias.Length == 0 ? "" : $"?location={alias}");
        // If no browser could be opened, the URL is shown in an alert so it can be opened by hand.
        if (!OpenInBrowser(url))
        {
            await GarvoraDialogs.AlertAsync(
                this,
                t.Command,
                url,
                "pos-ad-screen-open-site-failed");
        }
    }

    private PosAdvanceTexts Adv => PosAdvanceTexts.ForLocale(Session.Locale);

    private PosCommandHandler AdvanceCommands() => new(
        AdvanceFacts,
        AdvanceLabel,
        AdvanceRun);

    /// <summary>
    /// Sets "advance.ru" from the location's country, so the advance command can be shown or hidden
    /// for that country.
    /// </summary>
    private PosCommandContext AdvanceFacts(PosCommandContext context) =>
        context.With("advance.ru", PosAdvances.Visible(_ui.Location?.Country));

    private string? AdvanceLabel(string id) =>
        id == "advance" ? $"💰 {Adv.Command}" : null;

    /// <summary>
    /// Claims only the "advance" id and returns false for any other. The dialog runs
    /// fire-and-forget after the ticket sheet closes.
    /// </summary>
    private bool AdvanceRun(string id)
    {
        if (id != "advance") return false;
        CloseTicketSheet();
        _ = OpenAdvanceAsync();
        return true;
    }

    /// <summary>
    /// Shows why an advance is blocked. The same text appears as the visible caption and is passed
    /// as the group's third argument.
    /// </summary>
    private Task ExplainAdvanceAsync(AdvanceBlock block)
    {
        var t = Adv;
        var why = Ux.Caption(t.Why(block));
        why.TextWrapping = TextWrapping.Wrap;
        return GarvoraDialogs.ShowAsync(
            this,
            new GarvoraDialog
            {
                Title = t.Title,
                Content = Ux.Group("pos-advance-why", why, t.Why(block)),
                PrimaryText = t.Close,
                PrimaryTestId = Ux.Id("pos-advance-why-close"),
            }.TestId("pos-advance-blocked"));
    }

    private async Task OpenAdvanceAsync()
    {
        // _advanceBusy stops a second advance flow from starting while one is open. The finally
        // block resets it even after a failure.
        if (_advanceBusy) return;
        _advanceBusy = true;
        try { await RunAdvanceAsync(); }
        catch (Exception e) when (e is not OperationCanceledException)
        {
            Session.Log.Error("advance", "приём аванса", e);
            Session.ShowFlash(Adv.Error);
        }
        finally { _advanceBusy = false; }
    }

    /// <summary>
    /// Every delegate here calls BnplMethods(). Building facts, running or hinting can therefore
    /// also start a background refresh of the provider list.
    /// </summary>
    private PosCommandHandler BnplCommands() => new(
        context => context
            .With("bnpl.methods", BnplMethods().Count > 0)
            .With("money.due", QrPayFlow.MoneyDue(_ui)),
        id => id == "bnplPay"
            ? $"📆 {Bnpl.Command}"
            : null,
        id =>
        {
            if (id != "bnplPay")
                return false;

            CloseTicketSheet();
            _ = QrPayAsync(BnplMethods());
            return true;
        },
        id => id == "bnplPay" && BnplMethods().Count == 0
            ? Bnpl.NoProviders
            : null);

    private BnplPayTexts Bnpl =>
        BnplPayTexts.ForLocale(Session.Locale);

    /// <summary>
    /// Returns the cached BNPL method names for the current location, or an empty list when there
    /// is no location or the cache belongs to another location. The ! is safe because matches is
    /// only true when _bnpl has a value.
    /// </summary>
    private IReadOnlyList<string> BnplMethods()
    {
        var loc = _ui.Location ?? Session.CurrentLocation;

        if (loc is null)
            return [];

        var matches =
            _bnpl is { } state
            && state.Loc == loc.Id;

        var loading =
            matches
            && _bnpl!.Value.Loading;

        var fresh =
            matches
            && DateTime.UtcNow - _bnpl!.Value.At
            <= QrProvidersTtl;

        // A refresh starts only when online, when no load is running for this location, and when
        // the cache is older than QrProvidersTtl or belongs to another location. On the first call
        // for a new location the list is empty until the load ends.
        if (
            !loading
            && !fresh
            && Session.Network.IsOnline()
        )
            _ = LoadBnplAsync(loc);

        return matches
            ? _bnpl!.Value.Methods
            : [];
    }

    private async Task LoadBnplAsync(LocationInfo loc)
    {
        // Methods already cached for this location are kept while loading, so the command stays
        // usable during a refresh.
        var prev =
            _bnpl is { } state
            && state.Loc == loc.Id
                ? state.Methods
                : [];

        // Setting Loading before the first await is what stops BnplMethods from starting a second
        // load for the same location.
        _bnpl = (
            loc.Id,
            prev,
            DateTime.UtcNow,
            Loading: true);

        var methods = prev;

        try
        {
            var statuses = await Session.Controller.PaymentStatusesAsync(loc.Id, Session.Life);

            // Method names are derived in steps: QR-capable providers from the online-payment flag
            // and statuses, then the BNPL subset of them, then their method names.
            methods = BnplPay.MethodNames(
                BnplPay.Providers(
                    QrPayFlow.Providers(
                        loc.OnlinePaymentEnabled,
                        statuses),
                    statuses),
                statuses);
        }
        catch (Exception e) when (e is not OperationCanceledException)
        {
            // On failure methods keeps the previous list. The timestamp below is still renewed, so
            // a failed load is not retried until the TTL has passed again.
            Session.Log.Warn("bnpl", "способы рассрочки точки", e);
        }

        // Redraws only when availability changes between none and some. For example, going from 0
        // to 2 methods redraws, but going from 2 to 3 does not.
        var flipped =
            prev.Count > 0 != methods.Count > 0;

        _bnpl = (
            loc.Id,
            methods,
            DateTime.UtcNow,
            Loading: false);

        if (flipped)
            QueueRender();
    }

    private DaySummaryTexts DayTexts =>
        DaySummaryTexts.ForLocale(Session.Locale);

    /// <summary>
    /// Always reports "daySummary.window" as true, so the command is not gated on facts from this
    /// handler.
    /// </summary>
    private PosCommandHandler DaySummaryCommandsHandler() => new(
        context => context.With("daySummary.window", true),
        id => id == "daySummary"
            ? $"📈 {DayTexts.Command}"
            : null,
        id =>
        {
            if (id != "daySummary")
                return false;

            CloseTicketSheet();
            _ = OpenDaySummaryAsync();
            return true;
        });

    private async Task OpenDaySummaryAsync()
    {
        var location = _ui.Location ?? Session.CurrentLocation;
        if (location is null) return;
        var loc = location.Id;
        var t = DayTexts;
        // Warming the point profile is best effort. On failure it is logged, and BlindShiftCloseOf
        // below reads whatever settings are already there.
        try
        {
            await Session.TakingSettings.WarmAsync(loc, Session.Life);
        }
        catch (Exception e) when (e is not OperationCanceledException)
        {
            Session.Log.Warn("day-summary", "профиль точки", e);
        }
        var op = Session.Operator.Value;
        var me = Session.Me.Value;
        var opRole = op.Operator?.Role;
        // The operator's role wins, and the signed-in user's role is used when the operator role
        // is null or empty. The same order decides the staff sub passed below.
        var role = string.IsNullOrEmpty(opRole) ? me?.Role : opRole;
        var access = DaySummaryCalc.Access(
            DaySummaryCalc.IsManagerRole(role),
            op.Permissions?.CanApprove ?? false,
            Session.TakingSettings.BlindShiftCloseOf(loc));
        // Without a timezone in the point rules, one is derived from the location's country alone.
        var timezone = location.PointRules?.Timezone
            ?? PointSchedule.ScheduleTimezone(null, null, location.Country, null);
        var args = new DaySummaryViewArgs(
            loc,
            timezone,
            location.Currency,
            op.Operator?.Sub ?? me?.Sub,
            me?.Sub,
            access);
        // Receipts come from the controller when online, and from the local SQLite copy otherwise.
        // An error counts as a network failure when the HTTP layer says so or when the device is
        // offline. Pending sales come from the sync journal snapshot, or an empty list when there
        // is no journal.
        var source = new DaySummarySource(
            (l, ct) => Session.Controller.LoadReceiptsAsync(l, ct),
            (l, _) => Task.FromResult(ReadCachedReceipts(l)),
            () => Session.Network.IsOnline(),
            e => AuthHttp.IsNetwork(e) || !Session.Network.IsOnline(),
            null,
            async (l, _) =>
            {
                var journal = Session.Sync.Journal;
                return journal is not null
                    ? DaySummaryPending.FromJournal(await journal.SnapshotAsync(), l)
                    : [];
            });
        // The day scope always has a printable document. The other scope gets the waiter report
        // only when the business type supports it, and null otherwise.
        var print = new PosDaySummaryPrint(
            scope => scope == DaySummaryScope.Day
                ? PosPaperDocs.Label("money.day-summary")
                : PosPaperDocs.ForVertical("money.waiter-report", location.BusinessType)
                    ? PosPaperDocs.Label("money.waiter-report")
                    : null,
            printView => PosPaperDocs.DaySummaryAsync(Session, location, printView));
        var summary = new DaySummaryView(t, args, source, Session.Log, StaffNamesAsync, print)
        {
            WindowPlan = WindowPlan("cashShift"),
        };
        await GarvoraDialogs.ShowAsync(this, new GarvoraDialog
        {
            Title = $"📈 {t.Title}",
            Content = summary,
            PrimaryText = t.Close,
            ShowSecondary = false,
            PrimaryTestId = Ux.Id("pos-day-summary-close"),
        }.TestId("pos-day-summary"));
    }

    /// <summary>
    /// Maps staff subs to display names using ordinal comparison. Entries with an empty sub or name
    /// are skipped, and the first name wins when a sub repeats.
    /// </summary>
    private async Task<IReadOnlyDictionary<string, string>> StaffNamesAsync(CancellationToken ct)
    {
        var map = new Dictionary<string, string>(StringComparer.Ordinal);
        foreach (var employee in await Session.Staff.EmployeesAsync(ct))
        {
            if (employee.Sub is { Length: > 0 } sub
                && employee.Name is { Length: > 0 } name)
                map.TryAdd(sub, name);
        }
        return map;
    }

    /// <summary>
    /// Null means no usable local copy: no person data directory, no file for this location, or a
    /// SQLite, IO or access error while reading. Other exception types are not caught here.
    /// </summary>
    private IReadOnlyList<Receipt>? ReadCachedReceipts(string locationId)
    {
        var dir = Session.PersonDataDir();
        if (dir is null) return null;
        var path = Path.Combine(dir, "receipts-db", locationId + ".db");
        if (!File.Exists(path)) return null;
        try
        {
            using var db = SqliteReceiptsDb.Open(path);
            return ReceiptsClient.ParseReceipts(db, locationId);
        }
        catch (Exception e) when (e is SqliteException or IOException or UnauthorizedAccessException)
        {
            Session.Log.Warn("day-summary", "копия реестра чеков", e);
            return null;
        }
    }

    /// <summary>
    /// Dock commands add no facts; labels and running are left to the dock methods.
    /// </summary>
    private PosCommandHandler DockCommands() => new(
        context => context,
        DockCommandLabel,
        RunDockCommand);

    private PosFeatureCommandsTexts FeatTexts =>
        PosFeatureCommandsTexts.ForLocale(Session.Locale);

    /// <summary>
    /// The label tells PosFeatureCommands whether the selected line already has a discount. The
    /// hint reads the cached context from the last FeatureFacts call, or an empty context before
    /// the first one.
    /// </summary>
    private PosCommandHandler FeatureCommands() => new(
        FeatureFacts,
        id => PosFeatureCommands.Label(id, FeatTexts, id == "lineDiscount" && FeatureLine()?.LineDiscount is not null),
        RunFeature,
        id => PosFeatureCommands.Hint(id, CommandContextCache ?? new PosCommandContext(), FeatTexts));

    /// <summary>Выбранная в корзине строка — к ней цепляются «Скидки».</summary>
    private TicketLine? FeatureLine() => SelectedLine();

    private PosCommandContext FeatureFacts(PosCommandContext context)
    {
        var line = FeatureLine();
        // With no selected line there are no line actions, so both line-discount facts come out
        // false.
        var items = line is null
            ? []
            : PosLineMore.Items(LineMoreFacts(line));

        var local = _ui.Location ?? Session.CurrentLocation;

        // The country check trims spaces and ignores case, so " ru" counts as RU.
        var ru = string.Equals(local?.Country?.Trim(), "RU", StringComparison.OrdinalIgnoreCase);

        // The latest fiscal sale counts only in RU, and only when it belongs to the current
        // location or no location is known. That gives at most one debt, so fiscalDebts is 1 or 0.
        var record =
            ru
            && Session.FiscalSales.Latest is { } last
            && (local == null
                || last.LocationId == local.Id)
                ? last
                : null;

        var debts =
            record is not null
                ? 1
                : 0;

        var commandContext = context
            .With("feature.on", true)
            .With("feature.discounts", PosTicketWeb.Flag(_ui.View, "showDiscounts"))
            .With("feature.lineDiscount.add", items.Contains(PosLineMoreItem.Discount))
            .With("feature.lineDiscount.remove", items.Contains(PosLineMoreItem.RemoveDiscount))
            .With("feature.coupon", _ui.Coupon is not null)
            .With("feature.ru", ru)
            .With(
                "feature.guestLangs",
                GuestLangOptionsNow.Count > 0)
            .With("feature.fiscalDebts", debts);

        // Cached so the hint delegate sees the same facts that the command list was built from.
        CommandContextCache = commandContext;
        return commandContext;
    }

    /// <summary>Главная «Функции»: подарочные карты, фискальное, долги, скидки, язык чека.</summary>
    private bool RunFeature(string id)
    {
        // Every branch except precheckLang closes the ticket sheet first. Unknown ids return false
        // so this handler does not claim them.
        switch (id)
        {
            case "giftCardBalance":
                CloseTicketSheet();
                _ = OpenGiftCardBalanceAsync();
                return true;
            case "lineDiscount":
                CloseTicketSheet();
                var line = FeatureLine();
                if (line is null)
                {
                    Session.ShowFlash(FeatTexts.PickLine);
                    return true;
                }
                // The same command toggles: if the line can drop its discount the discount is
                // cleared, otherwise the discount dialog opens.
                if (PosLineMore.Items(LineMoreFacts(line)).Contains(PosLineMoreItem.RemoveDiscount))
                    LineDiscountSetAsync(line.LineId, null, null);
                else
                    _ = OpenLineDiscountAsync(line.LineId);
                return true;
            case "promoCode":
                CloseTicketSheet();
                _ = OpenPromoCodeAsync();
                return true;
            case "tipsDeclare":
                CloseTicketSheet();
                _shell.OpenTipDeclare();
                return true;
            case "fiscalOps":
                CloseTicketSheet();
                _shell.OpenFiscalOps();
                return true;
            case "fiscalDebts":
                CloseTicketSheet();
                // Fiscal debts are opened only when a latest fiscal sale exists. This check does
                // not repeat the RU and location filters used in FeatureFacts.
                if (Session.FiscalSales.Latest is null)
                    Session.ShowFlash(FeatTexts.FiscalDebtsNone);
                else FiscalErrorView.Show(_shell, null, "", "");
                return true;
            case "precheckLang":
                OpenGuestLangSheet(Tw);
                return true;
            default:
                return false;
        }
    }

    /// <summary>
    /// Puts the coupon block inside its own panel and shows it in a dialog that has only a close
    /// button.
    /// </summary>
    private async Task OpenPromoCodeAsync()
    {
        var t = FeatTexts;
        var holder = new StackPanel();
        holder.Children.Add(CouponBlock());
        var dlg = new GarvoraDialog
        {
            Title = t.PromoCode,
            Content = Ux.Group(
                "pos-promo-code-body",
                holder,
                t.PromoCode),
            PrimaryText = t.Close,
            ShowSecondary = false,
            PrimaryTestId = Ux.Id("pos-promo-code-close"),
        }.TestId("pos-promo-code-modal");
        await GarvoraDialogs.ShowAsync(this, dlg);
    }

}
