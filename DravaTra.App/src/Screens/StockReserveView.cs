/*
 * Shows a right-hand sheet for one ticket line, or for no line, with three views: the item's stock
 * across the network's locations, a form that reserves it at a chosen location, and the open
 * reservations of this location. All figures and changes come from the server client held by a
 * shared per-session guard. The static part wires that same guard into checkout. Before each
 * checkout it checks the ticket lines against open reservations and remembers the approved SKUs.
 * After a payment, made in the sheet or in the host window, it marks them fulfilled in the
 * background. Each view instance keeps its loading states in fields and rebuilds its body from
 * them on every Render.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text.Json.Nodes;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using Garvora.Core.Models;
using Garvora.Core.Support;
using Garvora.Orders.Pay;
using Garvora.Orders.Taking;
using DravaTra.App.Session;
using DravaTra.App.Strings;
using DravaTra.App.Ui;
using DravaTra.Controller;
using DravaTra.Host;
using DravaTra.Hall.Timeline;
using DravaTra.Service.StockReserve;
using DravaTra.Taking;
using Garvora.UI.Controls;

namespace DravaTra.App.Screens;

/// <summary>«Бронь»: одна кнопка рядом с товаром и её же список. Три вкладки в одной шторке, и вкладка «Склад» — полноценный остаток собственной сети: сколько лежит по каждой точке и как выгоднее отправить между ними. Все числа считает и бронирует сервер — POS лишь показывает.</summary>
public sealed class StockReserveView : UserControl, IPosSheet
{
    /// <summary>Владелец резервов — PosSession: один сторож на сессию кассы, общий для всех её окон.</summary>
    private static readonly ConditionalWeakTable<PosSession, PosStockReserveGuard> Guards = new();

    private readonly PosShell _shell;
    private readonly PosSession _s;
    private readonly PosStockReserveGuard _guard;
    private readonly PosStockReserveTexts _t;
    private readonly PosStockUnitTexts _u;
    private readonly string _locationId;
    /// <summary>
    /// Fixed once in the constructor from the location's own clock. It is the base for the default
    /// "until" date, for validation and for the due labels. A sheet left open past midnight keeps
    /// the old day.
    /// </summary>
    private readonly string _today;
    private Tab _tab;
    private readonly TicketLine? _line;
    /// <summary>
    /// Null when the sheet was opened without a ticket line. Then only the List tab can be reached,
    /// because RenderTabs disables the other chips and Switch refuses them.
    /// </summary>
    private readonly string? _sku;
    /// <summary>
    /// Stays null until LoadStockAsync succeeds. Until then, Locations() yields an empty list.
    /// </summary>
    private PosProductAvailability? _stock;
    private readonly TextBox _qty;
    private readonly TextBox _name;
    private readonly TextBox _phone;
    private readonly TextBox _until;
    private readonly TextBox _note;
    /// <summary>
    /// Shown under the form. ResetDraft clears it, and so does a draft that passes validation.
    /// </summary>
    private string? _error;
    /// <summary>
    /// True while a submit or a list action runs. It disables the action buttons and makes
    /// SubmitAsync return at once, so a second Enter press cannot send twice.
    /// </summary>
    private bool _saving;
    private IReadOnlyList<PosReservation>? _list;
    /// <summary>
    /// Title used by the current frame, so that SetTitle rebuilds the frame only when the text
    /// actually changes.
    /// </summary>
    private string? _title;

    /// <summary>
    /// These three panels are created once and moved into each new frame, which is why SetTitle
    /// detaches them first.
    /// </summary>
    private readonly StackPanel _body = new();
    private readonly StackPanel _tabs = new() { Orientation = Orientation.Horizontal, Margin = new Thickness(0, 4, 0, 0) };
    private readonly StackPanel _footer = new() { Orientation = Orientation.Horizontal, HorizontalAlignment = HorizontalAlignment.Right };
    /// <summary>
    /// Takes one of "loading", "ready", "unavailable" or "error". RenderStockState draws every
    /// state except "ready".
    /// </summary>
    private string _stockState = "loading";
    /// <summary>
    /// Id of the location to reserve from. An empty id, or one missing from the current stock list,
    /// makes Chosen null, which keeps Submit disabled.
    /// </summary>
    private string _atLoc = "";
    /// <summary>
    /// Matters only when the chosen place is not this location. The request carries elsewhere
    /// &amp;&amp; _transfer.
    /// </summary>
    private bool _transfer = true;
    /// <summary>
    /// One id per draft. Only ResetDraft replaces it, so a retry after a failed or refused submit
    /// sends the same id again.
    /// </summary>
    private string _attemptId = PosStockReserve.NewReservationId(null);
    private string _listState = "loading";

    /// <summary>
    /// GetValue creates the guard lazily, at most once per session. The table does not keep a
    /// session alive. Checkout (AttachGuard) and every open sheet get the same instance, so a link
    /// made by HandOverAsync is visible to the checkout checks. Requests go through the session's
    /// staff API, and warnings are logged under "stockReserve".
    /// </summary>
    internal static PosStockReserveGuard GuardFor(PosSession s)
        => Guards.GetValue(s, x => new PosStockReserveGuard(
            new PosStockReserveClient((resource, body, ct) => x.StaffApi.PostAsync(resource, body, ct)),
            async ct => await x.Auth.Sessions.CurrentOwnerIdAsync(ct),
            (m, e) => x.Log.Warn("stockReserve", m, e)));

    /// <summary>Сегодня по часам этой точки — «возьму до» не должно плыть в полночь от того, что комп ставили в другом поясе.</summary>
    internal static string Today(LocationInfo? loc)
    {
        var tz = ReservationTimeline.ZoneOf(loc);
        // Converts the current UTC instant to the location's zone and keeps only the date,
        // formatted with the invariant culture. For example, 23:30 UTC in a UTC+3 zone already
        // yields the next day's date.
        return DateOnly.FromDateTime(TimeZoneInfo.ConvertTime(DateTimeOffset.UtcNow, tz).DateTime).ToString("yyyy-MM-dd", CultureInfo.InvariantCulture);
    }

    /// <summary>Перед каждым чекаутом сверяет позиции с открытыми резервами точки; после оплаты отмечает выдачу тех, что совпали.</summary>
    internal static void AttachGuard(PosShell shell, PosCheckout checkout)
    {
        var s = shell.Session;
        var guard = GuardFor(s);
        (string LocationId, HashSet<string> Skus)? pending = null;
        // Open state of the host payment window at the previous event. A transition from open to
        // closed without Done is read as an abandoned payment.
        var wasOpen = false;

        // Спрашивается перед каждым чекаутом: резерв живёт на сервере, не в черновике.
        checkout.BeforeCheckout = async () =>
        {
            // A snapshot of the taking state taken at the moment checkout starts.
            var st = s.Controller.Taking.Value;

            // Without a location id there are no reservations to compare against, so checkout is
            // allowed straight away.
            if (st.Location?.Id is not { } loc)
                return true;

            // В режиме черновика — и уже отправленные строки, и новые.
            var lines = (st.DraftMode
                    ? st.SentLines.Concat(st.Lines)
                    : (IEnumerable<TicketLine>)st.Lines).Where(l => l is { IsCompanion: false, Quantity: > 0 })
                .Select(l => new PosReserveGuardLine(l.ItemId, l.VariantId, l.Quantity, l.Name))
                .ToList();

            // Texts and units are resolved on each checkout, so they follow the session's current
            // locale.
            var texts = PosStockReserveTexts.ForLocale(s.Locale);
            var units = PosStockUnitTexts.ForLocale(s.Locale);
            // The guard may call these callbacks off the UI thread. InvokeAsync runs the dialog on
            // the dispatcher, and Unwrap flattens the nested task so the guard awaits the dialog's
            // answer rather than only its dispatch.
            var ui = new PosReserveGuardUi((title, msg, ok, cancel) => shell.Dispatcher.InvokeAsync(() => GarvoraDialogs.ShowAsync(shell,
                    new GarvoraDialog { Title = title, Content = GarvoraDialogs.Message(msg),
                        PrimaryText = ok, SecondaryText = cancel, PrimaryTestId = "pos-reserve-guard-handover", SecondaryTestId = "pos-reserve-guard-cancel" }.TestId("pos-reserve-guard")))
                .Task.Unwrap(),
                (title, msg) => shell.Dispatcher.InvokeAsync(() => GarvoraDialogs.AlertAsync(shell, title, msg, "pos-reserve-guard")).Task.Unwrap());

            // The guard decides whether checkout may go on. It receives the lines, the target
            // order id (if any) and formatters, and it shows a dialog through ui when needed.
            var ok = await guard.GuardAsync(loc, lines, st.TargetOrder?.OrderId, ui, texts, n => PosStockReserve.FormatQty(n, null, s.Locale, units),
                d => PosStockReserve.FormatDay(d, s.Locale), s.Life);

            // SKUs are remembered only on approval, in an ordinal set, for OnPaidAsync to match
            // against after payment.
            if (ok)
                pending = (loc, lines.Select(l => l.Sku).ToHashSet(StringComparer.Ordinal));

            return ok;
        };

        void OnPaid()
        {
            // Returns when nothing is pending. This is also what makes repeated Done events
            // harmless.
            if (pending is not (var locationId, var skus))
                return;

            // Cleared before the background work starts, so a second payment signal cannot mark
            // the same SKUs twice.
            pending = null;

            // Если отметить выдачу не удалось, оператор должен это увидеть: бронь осталась бы открытой.
            _ = Task.Run(async () =>
            {
                // Runs on the thread pool so the payment flow is not held up. A true result needs
                // nothing more.
                if (await guard.OnPaidAsync(locationId, skus, s.Life))
                    return;

                // The work is off the UI thread here, so the flash is posted through the
                // dispatcher.
                shell.Dispatcher.BeginInvoke(() => s.ShowFlash(PosStockReserveTexts.ForLocale(s.Locale).FulfilFailed));
            });
        }

        // The first of two paths: a payment completed outside the sheet.
        checkout.PaidOutsideSheet += OnPaid;

        // Оплата, завершённая в окне хоста, — второй путь закрытия брони.
        checkout.Host.State.Changed += st =>
            {
                // Done with something pending fires OnPaid. OnPaid clears pending, so further Done
                // events with the same state do nothing.
                if (st.Progress is PaymentProgress.Done && pending.HasValue)
                    OnPaid();

                // Окно закрыли без оплаты — запомненные позиции больше не ждут оплаты.
                else if (wasOpen && !st.Open && st.Progress is not PaymentProgress.Done)
                    pending = null;

                // Recorded after both branches, so the next event compares against this one.
                wasOpen = st.Open;
            };

        s.Controller.Taking.Changed += t =>
        {
            // Resets the guard only when the ticket is empty, has no target order, no payment is
            // running and nothing awaits payment.
            if (pending is null && !checkout.IsPaying && t.Lines.Count == 0 && t.TargetOrder is null)
                guard.Clear();
        };
    }

    private StockReserveView(PosShell shell, TicketLine? line, Tab tab)
    {
        _shell = shell;
        _s = shell.Session;
        _guard = GuardFor(_s);
        _t = PosStockReserveTexts.ForLocale(_s.Locale);
        _u = PosStockUnitTexts.ForLocale(_s.Locale);
        // Prefers the ticket's location and falls back to the session's current one. With neither,
        // the id is empty, and SameLoc never treats any place as "here".
        var loc = _s.Controller.Taking.Value.Location ?? _s.CurrentLocation;
        _locationId = loc?.Id ?? "";
        _today = Today(loc);
        _line = line;
        _sku = line is null ? null : PosStockReserve.LineSku(line.ItemId, line.VariantId);
        // With no SKU the requested tab is ignored and the list is shown.
        _tab = _sku is null ? Tab.List : tab;
        _qty = Ux.Input(Ux.Id("pos-reserve-qty"), _t.Quantity, "", false, true, 12);
        _name = Ux.Input(Ux.Id("pos-reserve-name"), _t.CustomerName, "", false, false, 120);
        _phone = Ux.Input(Ux.Id("pos-reserve-phone"), _t.CustomerPhone, "", false, false, 32);
        _until = Ux.Input(Ux.Id("pos-reserve-until"), _t.Until, "", false, false, 10);
        _note = Ux.Input(Ux.Id("pos-reserve-note"), _t.Note, "", false, false, 300);
        // Must run after all inputs exist, because it fills every one of them.
        ResetDraft();
        SetTitle();
        // The session-long guard is subscribed to only while the view is in the visual tree.
        // Unloaded removes the handler, so a closed sheet is not kept alive or re-rendered.
        Loaded += (_, _) =>
        {
            _guard.LinksChanged += OnLinks;
            Render();
        };
        Unloaded += (_, _) => _guard.LinksChanged -= OnLinks;
    }

    /// <summary>Открывает шторку; без товара — сразу на списке резервов.</summary>
    internal static StockReserveView Open(PosShell shell, TicketLine? line, Tab tab)
    {
        var view = new StockReserveView(shell, line, tab);
        // The sheet is opened before loading starts, so the first Render inside each loader
        // already has a frame to draw into.
        shell.Open(view, "stock-reserve", SheetPlacement.Right, 600);
        // Stock is loaded whenever there is an item, even when the sheet starts on List. The list
        // loads here only for the List tab; otherwise Switch loads it later.
        if (view._sku is not null)
            _ = view.LoadStockAsync();
        if (view._tab == Tab.List)
            _ = view.LoadListAsync();
        return view;
    }

    /// <summary>
    /// Link changes may arrive on any thread, so Render is posted to this view's dispatcher.
    /// </summary>
    private void OnLinks() => Dispatcher.BeginInvoke(new Action(Render));

    public bool OnBack()
    {
        // From the form, Back returns to the stock tab and consumes the key. On other tabs it
        // returns false and leaves Back to the caller.
        if (_tab == Tab.Reserve)
        {
            _tab = Tab.Stock;
            Render();
            return true;
        }
        return false;
    }

    public bool OnEnter()
    {
        // Enter submits only on the form. SubmitAsync repeats its own guards because Enter
        // bypasses the Submit button's enabled state.
        if (_tab != Tab.Reserve)
            return false;
        _ = SubmitAsync();
        return true;
    }

    private async Task LoadStockAsync()
    {
        if (_sku is null)
            return;
        // Renders the loading state first, so a refresh visibly replaces old figures.
        _stockState = "loading";
        Render();
        try
        {
            // A missing owner id is sent as an empty string.
            var owner = await _s.Auth.Sessions.CurrentOwnerIdAsync(_s.Life) ?? "";
            _stock = await _guard.Client.AvailabilityAsync(owner, _sku, _s.Life);
            _stockState = "ready";
            var locations = Locations();
            // Keeps the operator's chosen place if it is still listed; otherwise DefaultPlace
            // picks one, or the choice becomes empty.
            if (string.IsNullOrEmpty(_atLoc) || !locations.Any(l => SameLoc(l.LocationId, _atLoc)))
                _atLoc = PosStockReserve.DefaultPlace(locations, _locationId) ?? "";
        }
        catch (Exception e) when (e is not OperationCanceledException)
        {
            // Cancellation is not caught here. It leaves the state at "loading" without a final
            // Render, and the discarded task carries the exception.
            _stockState = PosStockReserveClient.IsUnavailable(e) ? "unavailable" : "error";
            _s.Log.Warn("stockReserve", "остатки сети", e);
        }
        Render();
    }

    private async Task LoadListAsync()
    {
        // The old _list is kept while reloading. RenderList shows the loading text only when there
        // is no earlier list, so a refresh keeps the rows visible.
        _listState = "loading";
        Render();
        try
        {
            var owner = await _s.Auth.Sessions.CurrentOwnerIdAsync(_s.Life) ?? "";
            _list = await _guard.Client.ListAsync(owner, _locationId, null, _s.Life);
            _listState = "ready";
        }
        catch (Exception e) when (e is not OperationCanceledException)
        {
            _listState = PosStockReserveClient.IsUnavailable(e) ? "unavailable" : "error";
            _s.Log.Warn("stockReserve", "список резервов", e);
        }
        Render();
    }

    /// <summary>
    /// Case-insensitive, and null or empty never matches, not even two empty strings. So with an
    /// empty location id nothing counts as "here".
    /// </summary>
    private static bool SameLoc(string? a, string? b)
        => !string.IsNullOrEmpty(a) && string.Equals(a, b, StringComparison.OrdinalIgnoreCase);

    /// <summary>
    /// Re-sorted relative to the current location on every call. Without stock it is empty.
    /// </summary>
    private IReadOnlyList<PosLocationQty> Locations()
        => _stock is not null
            ? PosStockReserve.SortLocations(_stock.Locations, _locationId)
            : Array.Empty<PosLocationQty>();

    /// <summary>
    /// Uses the stock's unit unless a unit is passed in.
    /// </summary>
    private string Qty(double n, string? unit = null)
        => PosStockReserve.FormatQty(n, unit ?? _stock?.Unit, _s.Locale, _u);

    private string Day(string day) => PosStockReserve.FormatDay(day, _s.Locale);

    private string ItemName
        => _line?.Name is { Length: > 0 } lineName ? lineName
            : _stock?.Name is { Length: > 0 } stockName ? stockName
            : _sku ?? "";

    private void ResetDraft()
    {
        // Customer fields are prefilled from the ticket's customer, if there is one.
        var customer = _s.Controller.Taking.Value.Customer;
        _name.Text = customer?.Name ?? "";
        _phone.Text = customer?.Phone ?? "";
        // The default pickup deadline is three days after _today.
        _until.Text = PosStockReserve.AddDaysIso(_today, 3);
        _note.Text = "";
        _transfer = true;
        _error = null;
        // The line's quantity if positive, else 1, written with the invariant culture so that
        // ParseQty reads it back, for example "1.5".
        _qty.Text = (_line is { Quantity: > 0 } ? _line.Quantity : 1d).ToString(CultureInfo.InvariantCulture);
        // A new draft gets a new id. Together with _attemptId, this is the only place the id
        // changes.
        _attemptId = PosStockReserve.NewReservationId(null);
    }

    private void SetTitle()
    {
        var title = _tab switch
        {
            Tab.Reserve => _t.TitleReserve,
            Tab.List => _t.TitleList,
            _ => _t.TitleStock,
        };
        // Skipping an unchanged title avoids rebuilding the frame on every Render.
        if (title == _title)
            return;
        _title = title;
        // The panels are still children of the previous frame. A WPF element can have only one
        // logical parent, so they must be detached before the new Frame takes them.
        Detach(_body, _footer, _tabs);
        Content = PosSheet.Frame("🔖 " + title, _body, () => _shell.Close(this), "pos-reserve-modal", _footer, null, _tabs, true, true);
    }

    private void Render()
    {
        SetTitle();
        RenderTabs();
        _body.Children.Clear();
        _footer.Children.Clear();
        // The inputs live for the whole sheet, so typed text survives re-renders. They are
        // detached from the previous form so RenderForm can place them again.
        Detach(_qty, _name, _phone, _until, _note);
        switch (_tab)
        {
            case Tab.Stock:
                if (RenderStockState())
                    RenderStock();
                break;
            case Tab.List:
                RenderList();
                break;
            default:
                // The form also needs ready stock, because its places and the available amount
                // come from it.
                if (RenderStockState())
                    RenderForm();
                break;
        }
    }

    private void RenderTabs()
    {
        _tabs.Children.Clear();
        var hasItem = _sku is not null;
        var stock = Ux.Chip(_t.TabStock, _tab == Tab.Stock, Ux.Id("pos-reserve-tab-stock"), () => Switch(Tab.Stock));
        // Stock and reserve chips are disabled without an item; only the list stays reachable.
        stock.IsEnabled = hasItem;
        var reserve = Ux.Chip(_t.TabReserve, _tab == Tab.Reserve, Ux.Id("pos-reserve-tab-reserve"), () => Switch(Tab.Reserve));
        reserve.IsEnabled = hasItem;
        var list = Ux.Chip(_t.TabList, _tab == Tab.List, Ux.Id("pos-reserve-tab-list"), () => Switch(Tab.List));
        foreach (var chip in new FrameworkElement[] { stock, reserve, list })
        {
            chip.Margin = new Thickness(0, 0, 6, 0);
            _tabs.Children.Add(chip);
        }
    }

    private void Switch(Tab tab)
    {
        // Ignores non-list tabs when there is no item, matching the disabled chips.
        if (tab != Tab.List && _sku is null)
            return;
        var was = _tab;
        _tab = tab;
        // Entering List from another tab reloads the list, and LoadListAsync renders by itself.
        // Any other switch just re-renders.
        if (tab == Tab.List && was != Tab.List)
        {
            _ = LoadListAsync();
            return;
        }
        Render();
    }

    /// <summary>Рисует загрузку, недоступность, ошибку или неучётный товар; true — остатки готовы и можно рисовать вкладку.</summary>
    private bool RenderStockState()
    {
        // Checks run in order: loading, unavailable, error, then an item whose stock is not
        // tracked. The last is reached only when loading succeeded.
        if (_stockState == "loading")
            _body.Children.Add(Ux.Group("pos-reserve-stock-loading", Ux.Muted(_t.Loading), _t.Loading));
        else if (_stockState == "unavailable")
            _body.Children.Add(Ux.Muted(_t.Unavailable));
        else if (_stockState == "error")
        {
            var retry = Ux.Button(_t.Retry, Ux.Id("pos-reserve-stock-retry"), () => _ = LoadStockAsync(), ButtonKind.Quiet, true);
            _body.Children.Add(Ux.Split(ScreenTone.Error(_t.LoadError, "Garvora.Text.Caption", false), retry));
        }
        else if (_stock is { Tracked: false })
            _body.Children.Add(Ux.Group("pos-reserve-untracked", Ux.Muted(_t.Untracked), _t.Untracked));
        else
            return true;

        // Every non-ready state gets only a Close button in the footer.
        Close();
        return false;
    }

    private void Close()
        => _footer.Children.Add(Ux.Button(_t.Close, Ux.Id("pos-reserve-close"), () => _shell.Close(this), ButtonKind.Quiet, true));

    private void RenderStock()
    {
        var list = new StackPanel();
        list.Children.Add(Ux.Text(ItemName, "Garvora.Text.Body", null, true, true));
        var locations = Locations();
        foreach (var l in locations)
        {
            // Physical stock is clamped at zero in the counts, while availability is shown as
            // AvailableQty returns it. For example, a location with -2 on hand shows "0" stock.
            // The reserved part appears only when above zero.
            var available = PosStockReserve.AvailableQty(l);
            var here = SameLoc(l.LocationId, _locationId);
            var counts = _t.ColStock + ": " + Qty(Math.Max(0, l.Qty)) + (l.Reserved > 0 ? " · " + _t.ColReserved + ": " + Qty(l.Reserved) : "");
            var info = Ux.Column(2, new UIElement[]
            {
                Ux.Text(l.LocationName + (here ? " · " + _t.Here : ""), "Garvora.Text.Body", null, false, true),
                Ux.Group("pos-reserve-reserved-" + l.LocationId, Ux.Caption(counts), counts),
            });
            var amount = Ux.Group("pos-reserve-avail-" + l.LocationId,
                available > 0
                    ? Ux.Text(Qty(available), "Garvora.Text.Body", null, true, true)
                    : ScreenTone.Toned(Qty(available), "Pos.DangerText", "Garvora.Text.Caption", true),
                _t.ColAvailable + ": " + Qty(available));
            // Enabled only where something is available. Picking sets the place and opens the
            // form.
            var pick = Ux.Button(_t.ReserveAt, Ux.Id("pos-reserve-pick-" + l.LocationId), () =>
            {
                _atLoc = l.LocationId;
                _tab = Tab.Reserve;
                Render();
            }, ButtonKind.Normal, available > 0);
            pick.Margin = new Thickness(8, 0, 0, 0);
            var right = Ux.Row(new UIElement[] { amount, pick });
            right.VerticalAlignment = VerticalAlignment.Center;
            var row = Ux.Split(info, right);
            row.Margin = new Thickness(0, 6, 0, 6);
            list.Children.Add(Ux.Group("pos-reserve-loc-" + l.LocationId, row, l.LocationName));
            list.Children.Add(Ux.Divider());
        }
        // All() is true on an empty list, so "nowhere" is also shown when the network reports no
        // locations.
        if (locations.All(l => PosStockReserve.AvailableQty(l) <= 0))
            list.Children.Add(Ux.Muted(_t.Nowhere));
        _body.Children.Add(Ux.Group("pos-reserve-stock", list, _t.TitleStock));
        _footer.Children.Add(Spaced(Ux.Button("↻ " + _t.Refresh, Ux.Id("pos-reserve-stock-refresh"), () => _ = LoadStockAsync(), ButtonKind.Quiet, true)));
        Close();
    }

    /// <summary>
    /// Null when no place is chosen or when the chosen id has left the current stock list.
    /// </summary>
    private PosLocationQty? Chosen => Locations().FirstOrDefault(l => SameLoc(l.LocationId, _atLoc));

    private void RenderForm()
    {
        var form = new StackPanel();
        form.Children.Add(Ux.Text(ItemName, "Garvora.Text.Body", null, true, true));
        var places = new WrapPanel { Margin = new Thickness(0, 4, 0, 4) };
        // Chips are offered only for locations with positive availability, and "here" replaces
        // this location's name.
        foreach (var l in Locations().Where(l => PosStockReserve.AvailableQty(l) > 0))
        {
            var label = (SameLoc(l.LocationId, _locationId) ? _t.Here : l.LocationName) + " · " + Qty(PosStockReserve.AvailableQty(l));
            places.Children.Add(Spaced(Ux.Chip(label, SameLoc(l.LocationId, _atLoc), Ux.Id("pos-reserve-at-" + l.LocationId), () =>
            {
                _atLoc = l.LocationId;
                Render();
            })));
        }
        form.Children.Add(Ux.Labeled(_t.Place, places));

        var chosen = Chosen;
        if (chosen is not null)
            form.Children.Add(Ux.Caption(PosStockReserve.Fill(_t.AvailableHint, ("qty", Qty(PosStockReserve.AvailableQty(chosen))))));

        // The transfer choice appears only for a place other than this location. The hint switches
        // between delivery here and pickup there.
        if (chosen is not null && !SameLoc(chosen.LocationId, _locationId))
        {
            var toggle = Ux.Chip(_t.Transfer, _transfer, Ux.Id("pos-reserve-transfer"), () =>
            {
                _transfer = !_transfer;
                Render();
            });
            var hint = Ux.Caption(PosStockReserve.Fill(_transfer ? _t.TransferHint : _t.PickupThere, ("place", chosen.LocationName)));
            var box = new Border
            {
                Child = Ux.Column(4, new UIElement[] { toggle, hint }),
                Margin = new Thickness(0, 4, 0, 4),
            };
            box.SetResourceReference(StyleProperty, "Pos.Surface");
            form.Children.Add(box);
        }

        form.Children.Add(Ux.Labeled(_t.Quantity, _qty));
        form.Children.Add(Ux.Labeled(_t.CustomerName, _name));
        form.Children.Add(Ux.Labeled(_t.CustomerPhone, _phone));
        form.Children.Add(Ux.Labeled(_t.Until, _until));
        form.Children.Add(Ux.Caption(_t.UntilHint));
        form.Children.Add(Ux.Labeled(_t.Note, _note));
        if (_error is { } error)
            form.Children.Add(Ux.Group("pos-reserve-error", ScreenTone.Error(error, "Garvora.Text.Caption", false), error));

        _body.Children.Add(Ux.Group("pos-reserve-form", form, _t.TitleReserve));
        _footer.Children.Add(Spaced(Ux.Button(_t.TabStock, Ux.Id("pos-reserve-back"), () => Switch(Tab.Stock), ButtonKind.Quiet, true)));
        // Submit needs a chosen place and a ticket line, no save in flight, and a ticket that is
        // not currently submitting.
        _footer.Children.Add(Ux.Button(_t.Submit, Ux.Id("pos-reserve-submit"), () => _ = SubmitAsync(), ButtonKind.Primary,
            !_saving && chosen is not null && _line is not null && !_s.Controller.Taking.Value.Submitting));
    }

    private async Task SubmitAsync()
    {
        if (_sku is null || _line is null || _saving)
            return;

        var chosen = Chosen;
        // Validate checks the draft against today and the chosen place's availability. The
        // availability is null when no place is chosen.
        var quantity = PosStockReserve.ParseQty(_qty.Text);
        var until = (_until.Text ?? "").Trim();
        var invalid = PosStockReserve.Validate(new PosReserveDraft(_atLoc, quantity, _name.Text ?? "", until), _today,
            chosen is null ? default(double?) : PosStockReserve.AvailableQty(chosen));
        // A failed validation only shows the error; nothing is sent.
        if (invalid is { } reason)
        {
            _error = PosStockReserve.ErrorText(_t, reason);
            Render();
            return;
        }

        _error = null;
        // Rendering with _saving set disables Submit before the request starts.
        _saving = true;
        Render();
        var elsewhere = chosen is not null && !SameLoc(chosen.LocationId, _locationId);
        try
        {
            var owner = await _s.Auth.Sessions.CurrentOwnerIdAsync(_s.Life) ?? "";
            // The operator's name when it is non-empty, otherwise the session's own user name.
            var by = _s.Operator.Value.Operator?.Name is { Length: > 0 } op ? op : _s.Me.Value?.Name;
            var result = await _guard.Client.ReserveAsync(new PosReserveInput(owner, _locationId, _attemptId, _atLoc, _line.ItemId, _line.VariantId,
                ItemName, quantity, _name.Text ?? "", _phone.Text, until, _note.Text, elsewhere && _transfer, by), _s.Life);
            // A refusal from the server is not an exception. For a tracked item it reports the
            // shortage with the server's available amount, clamped at zero, with null read as 0.
            // Stock is then reloaded, and that reload renders the error.
            if (!result.Reserved)
            {
                _error = result.Tracked
                    ? PosStockReserve.Fill(_t.ErrShort, ("qty", Qty(Math.Max(0, result.Available ?? 0))))
                    : _t.ErrUntracked;
                _saving = false;
                _ = LoadStockAsync();
                return;
            }

            // Falls back to the location id when the chosen place has no name.
            var place = chosen?.LocationName is { Length: > 0 } placeName ? placeName : _atLoc;
            _s.ShowFlash(PosStockReserve.Fill(_t.ReservedToast, ("name", (_name.Text ?? "").Trim()), ("date", Day(until)), ("place", place))
                + (elsewhere && _transfer ? " · " + PosStockReserve.Fill(_t.TransferToast, ("place", place)) : ""));
            // Order matters: ResetDraft creates a new attempt id before the tab moves to List.
            // Both reloads then render.
            ResetDraft();
            _saving = false;
            _tab = Tab.List;
            _ = LoadStockAsync();
            _ = LoadListAsync();
        }
        catch (Exception e) when (e is not OperationCanceledException)
        {
            _s.Log.Warn("stockReserve", "резерв не встал", e);
            // Status 409 gets its own message; other failures get the generic save error.
            _error = PosStockReserveClient.IsUnavailable(e) ? _t.Unavailable
                : PosStockReserveClient.StatusOf(e) == 409 ? _t.ErrTooMany
                : _t.ErrSave;
            _saving = false;
            Render();
        }
    }

    private void RenderList()
    {
        // Footer buttons are added before any early return, so every state has Refresh and Close.
        // Refresh is disabled while loading.
        _footer.Children.Add(Spaced(Ux.Button("↻ " + _t.Refresh, Ux.Id("pos-reserve-list-refresh"), () => _ = LoadListAsync(), ButtonKind.Quiet, _listState != "loading")));
        Close();

        if (_listState == "loading" && _list is null)
        {
            _body.Children.Add(Ux.Muted(_t.Loading));
            return;
        }
        if (_listState == "unavailable")
        {
            _body.Children.Add(Ux.Muted(_t.Unavailable));
            return;
        }
        if (_listState == "error")
        {
            _body.Children.Add(Ux.Split(ScreenTone.Error(_t.LoadError, "Garvora.Text.Caption", false),
                Ux.Button(_t.Retry, Ux.Id("pos-reserve-list-retry"), () => _ = LoadListAsync(), ButtonKind.Quiet, true)));
            return;
        }
        if (_list is null || _list.Count == 0)
        {
            _body.Children.Add(Ux.Group("pos-reserve-list-empty", Ux.Muted(_t.ListEmpty), _t.ListEmpty));
            return;
        }

        // Splits reservations into here, to send and mine, relative to this location.
        var groups = PosStockReserve.Group(_list, _locationId);
        var sections = new StackPanel();
        // While the ticket is submitting, handing over is disabled, because it would add a line to
        // that ticket.
        var locked = _s.Controller.Taking.Value.Submitting;

        // A reservation that is already linked to the ticket cannot be handed over again. The
        // status shows a sent transfer with its source, or the source location when the
        // reservation came from elsewhere; otherwise there is no pill.
        Section("here", _t.GroupHere, groups.Here, r => ReservationRow(r,
            [
                Ux.Button(_t.HandOver, Ux.Id("pos-reserve-handover-" + r.Id), () => _ = HandOverAsync(r), ButtonKind.Primary, !_saving && !locked && !_guard.IsLinked(r.Id)),
                Ux.Button(_t.Release, Ux.Id("pos-reserve-release-" + r.Id), () => _ = ActAsync(r, "release"), ButtonKind.Normal, !_saving),
            ],
            r.Transfer is { Sent: true } transfer
                ? _t.StatusSent + " · " + PosStockReserve.Fill(_t.FromPlace, ("place", transfer.SourceLocationName))
                : !SameLoc(r.FromLocationId, _locationId)
                    ? PosStockReserve.Fill(_t.FromPlace, ("place", r.FromLocationName))
                    : null), sections);

        // Reservations that another place waits for from here. The reject button uses the same
        // "release" action as cancelling.
        Section("toSend", _t.GroupToSend, groups.ToSend, r => ReservationRow(r,
            [
                Ux.Button(_t.MarkSent, Ux.Id("pos-reserve-sent-" + r.Id), () => _ = ActAsync(r, "sent"), ButtonKind.Primary, !_saving),
                Ux.Button(_t.OpenTransfer + " ↗", Ux.Id("pos-reserve-transfer-link-" + r.Id), OpenTransferPage, ButtonKind.Quiet, true),
                Ux.Button(_t.Release, Ux.Id("pos-reserve-reject-" + r.Id), () => _ = ActAsync(r, "release"), ButtonKind.Normal, !_saving),
            ],
            PosStockReserve.Fill(_t.ToPlace, ("place", r.Transfer?.ToLocationName ?? ""))), sections);

        // Reservations made from this location. Their status reflects the transfer state, or
        // pickup at the reserving place when there is no transfer.
        Section("mine", _t.GroupMine, groups.Mine, r => ReservationRow(r,
            [
                Ux.Button(_t.Release, Ux.Id("pos-reserve-cancel-" + r.Id), () => _ = ActAsync(r, "release"), ButtonKind.Normal, !_saving),
            ],
            r.Transfer is { } transfer
                ? (transfer.Sent ? _t.StatusSent : _t.StatusRequested) + " · " + PosStockReserve.Fill(_t.FromPlace, ("place", transfer.SourceLocationName))
                : PosStockReserve.Fill(_t.StatusPickup, ("place", r.AtLocationName))), sections);

        _body.Children.Add(Ux.Group("pos-reserve-list", sections, _t.TitleList));
    }

    private static void Section(string key, string heading, IReadOnlyList<PosReservation> items, Func<PosReservation, UIElement> render, StackPanel into)
    {
        // Empty groups are left out entirely, heading included.
        if (items.Count == 0)
            return;
        var section = new StackPanel { Margin = new Thickness(0, 4, 0, 8) };
        section.Children.Add(Ux.Section(heading));
        foreach (var r in items)
        {
            section.Children.Add(render(r));
            section.Children.Add(Ux.Divider());
        }
        into.Children.Add(Ux.Group("pos-reserve-group-" + key, section, heading));
    }

    private UIElement ReservationRow(PosReservation r, IReadOnlyList<Button> actions, string? status)
    {
        var row = new StackPanel { Margin = new Thickness(0, 6, 0, 6) };
        // Due returns a label and a tone. "danger" and "warning" map to matching banner tones;
        // anything else is shown as info.
        var (due, tone) = PosStockReserve.Due(_t, _today, r.Until);
        var head = new WrapPanel();
        head.Children.Add(Spaced(Ux.Text(r.ItemName, "Garvora.Text.Body", null, true, true)));
        head.Children.Add(Spaced(Ux.Text("× " + Qty(r.Qty), "Garvora.Text.Body", null, false, true)));
        var bannerTone = tone switch
        {
            "danger" => BannerTone.Error,
            "warning" => BannerTone.Warning,
            _ => BannerTone.Info,
        };
        head.Children.Add(Spaced(Ux.Pill(Day(r.Until) + " · " + due, bannerTone, null)));
        if (status is not null)
            head.Children.Add(Spaced(ScreenTone.Pill(status, "Pos.TextMuted", "Pos.DisabledBg", null)));
        row.Children.Add(head);

        // The customer name is always shown. Phone, note and author are appended only when
        // non-null.
        var details = r.CustomerName
            + (r.CustomerPhone is { } phone ? " · " + phone : "")
            + (r.Note is { } note ? " · " + note : "")
            + (r.ByName is { } by ? " · " + by : "");
        row.Children.Add(Ux.Caption(details));

        var buttons = new WrapPanel { Margin = new Thickness(0, 4, 0, 0) };
        foreach (var action in actions)
            buttons.Children.Add(Spaced(action));
        row.Children.Add(buttons);
        return Ux.Group("pos-reserve-row-" + r.Id, row, r.ItemName);
    }

    /// <summary>Кладёт зарезервированный товар в чек и запоминает связь с резервом, чтобы оплата закрыла именно его.</summary>
    private async Task HandOverAsync(PosReservation r)
    {
        // Refuses while the ticket is submitting, matching the disabled button.
        if (_s.Controller.Taking.Value.Submitting)
            return;
        // The link is made only after the line was actually added. A failure leaves the
        // reservation unlinked.
        if (!await _s.Controller.AddReservedLineAsync(r.ItemId, r.VariantId, r.Qty, _s.Life))
        {
            _s.ShowFlash(_t.HandOverFailed);
            return;
        }
        // The link lets payment of this ticket close exactly this reservation. Guard listeners
        // re-render any open sheet.
        _guard.Link(new PosReserveLink(r.Id, r.AtLocationId, r.Sku, r.CustomerName));
        _s.ShowFlash(PosStockReserve.Fill(_t.HandedToast, ("item", r.ItemName), ("name", r.CustomerName)));
        _shell.Close(this);
    }

    private async Task ActAsync(PosReservation r, string action)
    {
        bool confirmed;
        // Release asks for an irreversible confirmation; "sent" asks with an ordinary dialog.
        if (action == "release")
        {
            confirmed = await GarvoraDialogs.ConfirmIrreversibleAsync(this, _t.TitleList,
                PosStockReserve.Fill(_t.ConfirmRelease, ("item", r.ItemName), ("name", r.CustomerName)), _t.Release, Ux.Id("pos-reserve-confirm"));
        }
        else
        {
            confirmed = await GarvoraDialogs.ShowAsync(this, new GarvoraDialog
            {
                Title = _t.TitleList,
                Content = GarvoraDialogs.Message(PosStockReserve.Fill(_t.ConfirmSent, ("item", r.ItemName), ("place", r.Transfer?.ToLocationName ?? ""))),
                PrimaryText = _t.MarkSent,
                SecondaryText = PosAppStrings.PosCancel,
            }.TestId(Ux.Id("pos-reserve-confirm")));
        }
        if (!confirmed)
            return;

        // Buttons stay disabled until the server answers.
        _saving = true;
        Render();
        try
        {
            var owner = await _s.Auth.Sessions.CurrentOwnerIdAsync(_s.Life) ?? "";
            // On success the list is reloaded. On failure the list is not reloaded, only
            // re-rendered with the buttons enabled again.
            await _guard.Client.ActionAsync(owner, _locationId, r.Id, r.AtLocationId, action, _s.Life);
            _s.ShowFlash(action == "release"
                ? _t.ReleasedToast
                : PosStockReserve.Fill(_t.SentToast, ("place", r.Transfer?.ToLocationName ?? "")));
            _saving = false;
            _ = LoadListAsync();
        }
        catch (Exception e) when (e is not OperationCanceledException)
        {
            _s.Log.Warn("stockReserve", action, e);
            _s.ShowFlash(_t.ErrSave);
            _saving = false;
            Render();
        }
    }

    private void OpenTransferPage()
    {
        // Trailing slashes are trimmed from the admin base, and the locale is escaped as a path
        // segment.
        var url = _s.Auth.Sessions.Brand.AdminWebBase.TrimEnd('/') + "/" + Uri.EscapeDataString(_s.Locale) + "/inventory?tab=network";
        try
        {
            // Shell execution opens the URL in the default browser. The returned Process is only
            // disposed.
            using var process = Process.Start(new ProcessStartInfo(url) { UseShellExecute = true });
        }
        catch (Exception e) when (e is Win32Exception or InvalidOperationException or PlatformNotSupportedException)
        {
            // On failure the flash includes the URL so it can be opened by hand.
            _s.ShowFlash(PosAppStrings.WinDesignBrowserFailed(url));
        }
    }

    private static T Spaced<T>(T e) where T : FrameworkElement
    {
        // Changes the element's own margin and returns the same element, for inline use.
        e.Margin = new Thickness(0, 0, 8, 4);
        return e;
    }

    /// <summary>Отцепляет элементы от прежнего родителя, чтобы их можно было вставить заново.</summary>
    private static void Detach(params FrameworkElement[] els)
    {
        foreach (var el in els)
        {
            // Only panels, decorators and content controls are handled; an element under another
            // kind of parent stays attached.
            switch (el.Parent)
            {
                case Panel panel:
                    panel.Children.Remove(el);
                    break;
                case Decorator decorator:
                    decorator.Child = null;
                    break;
                case ContentControl content:
                    content.Content = null;
                    break;
            }
        }
    }

    internal enum Tab
    {
        /// <summary>
        /// First member, so it is the default value; SetTitle's fallback arm gives it the stock
        /// title.
        /// </summary>
        Stock,
        Reserve,
        List,
    }
}
