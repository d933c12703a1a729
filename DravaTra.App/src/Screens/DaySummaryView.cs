/*
 * Builds a read-only "today" panel for one location from receipts fetched through
 * DaySummarySource. Each state change (load start, load end, tab pick, staff names arriving)
 * rebuilds the whole content through Render. Render reads only the constructor arguments and the
 * fields _load, _loading, _wanted and _names, so any change to those must be followed by Render.
 * The loaded receipts, time zone, load time and effective scope go to DaySummaryCalc.Compute, and
 * its result drives the totals, hourly bars, top items and staff shares. The latest reload owns a
 * cancellation token that the next reload or unloading cancels, and printing uses the snapshot
 * taken at the last render.
 */
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using Garvora.Core.Support;
using DravaTra.App.Design.ServiceWindows;
using DravaTra.App.Session;
using DravaTra.App.Ui;
using DravaTra.DaySummary;
using Garvora.UI.Localization;

namespace DravaTra.App.Screens;

/// <summary>
/// Как окно «Сегодня» посчитано по чекам, прямо в окне отделения.
/// </summary>
/// <param name="LocationId">Отделение, за которое считается день.</param>
/// <param name="TimeZone">Часовой пояс отделения: календарный день считается в нем.</param>
/// <param name="Currency">Валюта отделения.</param>
/// <param name="ViewerSub">Сотрудник, за чьим профилем окно открыто.</param>
/// <param name="SessionSub">Вошедший в окно.</param>
/// <param name="Access">То, что сотруднику разрешено видеть.</param>
internal sealed record DaySummaryViewArgs(string LocationId, string TimeZone, string Currency,
    string? ViewerSub, string? SessionSub, DaySummaryAccess Access);

/// <summary>
/// «Сегодня» по чекам: выручка, чаевые, продажи по часам, самые продаваемые позиции и доли
/// сотрудников, посчитанные на этом устройстве.
/// </summary>
/// <remarks>
/// Только чтение: окно отчетом не считается.
/// </remarks>
internal sealed class DaySummaryView : UserControl
{
    private readonly DaySummaryTexts _t;
    private readonly DaySummaryViewArgs _a;
    private readonly DaySummarySource _source;
    private readonly ICoreLog? _log;

    /// <summary>
    /// The tab the user asked for. It holds the enum's default value until Pick runs, and readers
    /// use Scope rather than this field.
    /// </summary>
    private DaySummaryScope _wanted;
    /// <summary>
    /// Stays null until the first load completes; while it is null, Render shows only the loading
    /// text.
    /// </summary>
    private DaySummaryLoad? _load;
    /// <summary>
    /// Set from the start of a reload until its result is stored. While set, the old _load stays
    /// hidden, and Refresh and Print are rendered disabled.
    /// </summary>
    private bool _loading;
    /// <summary>
    /// Belongs to the most recent reload. The next reload or Unloaded cancels it, and
    /// LoadNamesAsync also uses its token.
    /// </summary>
    private CancellationTokenSource? _cts;
    /// <summary>
    /// Optional directory lookup from staff subject to display name. The task it returns may yield
    /// null, which leaves the names from the receipts in place.
    /// </summary>
    private readonly System.Func<CancellationToken, Task<IReadOnlyDictionary<string, string>>?>?
        _staffNames;
    private IReadOnlyDictionary<string, string>? _names;
    /// <summary>
    /// Ensures the name lookup runs at most once per view, even when it fails or yields null.
    /// </summary>
    private bool _namesAsked;
    private readonly PosDaySummaryPrint? _print;
    /// <summary>
    /// The computed day handed to printing. Render clears it each time and sets it again only when
    /// a result was actually computed.
    /// </summary>
    private PosDaySummaryPrintView? _shown;
    private bool _printing;
    /// <summary>
    /// Optional layout plan that PosWindowArrange.Apply receives under the key "daySummaryBlocks".
    /// </summary>
    internal PosWindowPlan? WindowPlan { get; init; }

    public DaySummaryView(DaySummaryTexts t, DaySummaryViewArgs a, DaySummarySource source, ICoreLog? log = null,
        System.Func<CancellationToken, Task<IReadOnlyDictionary<string, string>>?>? staffNames = null,
        PosDaySummaryPrint? print = null)
    {
        // Renders the loading state at once and starts the first load without awaiting it, so the
        // constructor returns before any receipts arrive.
        _print = print;
        _staffNames = staffNames;
        _t = t;
        _a = a;
        _source = source;
        _log = log;
        IsTabStop = false;
        Focusable = false;
        MinWidth = 520;
        MaxWidth = 760;
        // Cancelling on unload stops a late load result or name lookup from rebuilding a control
        // that is no longer shown.
        Unloaded += (_, _) => _cts?.Cancel();
        Render();
        _ = ReloadAsync();
    }

    // Запрошенная вкладка, ужатая до того, что разрешает доступ.
    private DaySummaryScope Scope => DaySummaryCalc.EffectiveScope(_wanted, _a.Access);

    private async Task ReloadAsync()
    {
        _cts?.Cancel();
        // The local copy keeps this call's own source, so the check after the await tests this
        // call's token even after a newer reload has replaced _cts.
        var cts = _cts = new();
        _loading = true;
        Render();

        DaySummaryLoad load;
        try
        {
            load = await _source.LoadAsync(_a.LocationId, cts.Token);
        }
        catch (System.OperationCanceledException) { return; }

        // Второе открытие отменяет первое; его разбор наложился бы поверх нового.
        if (cts.IsCancellationRequested) return;

        // A failed load is still stored, so Render shows the error banner and Retry instead of
        // staying on the loading text.
        if (load.Failed) _log?.Warn("day-summary", "чеки для \u00abСегодня\u00bb не загрузились");
        _load = load;
        _loading = false;
        Render();
    }

    // Если доступ скрывает суммы, вместо них «•••».
    private string Money(double n) => _a.Access.HideMoney ? "•••" : Ux.Price(n, _a.Currency);

    // Время — в часовом поясе отделения, как «Сегодня» у отчета.
    private string Clock(System.DateTimeOffset at)
    {
        // Falls back to the machine's local zone when Zone yields null, the same fallback the
        // subtitle uses.
        var tz = DaySummaryCalc.Zone(_a.TimeZone) ?? System.TimeZoneInfo.Local;
        return System.TimeZoneInfo.ConvertTime(at, tz).ToString("HH:mm", GarvoraLanguage.Culture);
    }

    [SuppressMessage("Reliability", "CA2000:Dispose objects before losing scope",
        Justification = "Каждая кнопка ниже ставится в Content.")]
    private void Render()
    {
        // Rebuilds the entire tree each call in a fixed order: subtitle, tabs, hidden-money
        // banner, the state-dependent body, the not-a-report caption, the refresh/print row. The
        // result is arranged by the window plan and wrapped in a scroll viewer capped at 640
        // pixels.
        var stack = Ux.Column(10);
        // Печатать нечего, пока загруженный день не посчитан.
        _shown = null;

        // Подзаголовок: день и время загрузки в поясе отделения.
        if (_load is not null && !_load.Failed)
        {
            // The day name is taken from the load time converted into the location's zone,
            // formatted as short weekday, day and month name in the UI culture.
            var day = System.TimeZoneInfo.ConvertTime(_load.At, DaySummaryCalc.Zone(_a.TimeZone)
                                                              ?? System.TimeZoneInfo.Local)
                .ToString("ddd, d MMMM", GarvoraLanguage.Culture);
            // Two Fill passes: the "day" placeholder first, then "t" with the load time.
            stack.Children.Add(Ux.Caption(DaySummaryTexts.Fill(
                DaySummaryTexts.Fill(_t.Subtitle, "day", day), "t", Clock(_load.At))));
        }

        stack.Children.Add(Tabs());

        if (_a.Access.HideMoney)
        {
            stack.Children.Add(Ux.Banner(_t.Hidden, BannerTone.Info, Ux.Id("pos-day-summary-hidden")));
        }

        // The loading check comes first, so during a reload the previous result is replaced by the
        // loading text rather than shown as current.
        if (_loading || _load is null)
        {
            stack.Children.Add(Ux.Muted(_t.Loading));
        }
        else if (_load.Failed || _load.Receipts is null)
        {
            stack.Children.Add(Ux.Banner(_t.LoadError, BannerTone.Error, Ux.Id("pos-day-summary-error")));
            stack.Children.Add(Ux.Button(_t.Retry, Ux.Id("pos-day-summary-retry"),
                () => _ = ReloadAsync(), ButtonKind.Primary));
        }
        else
        {
            if (_load.Stale)
            {
                stack.Children.Add(Ux.Banner(_t.Stale, BannerTone.Warning, Ux.Id("pos-day-summary-stale")));
            }

            // Compute runs on every render, so a tab switch or arriving names recompute from the
            // already loaded receipts without reloading them.
            var result = DaySummaryCalc.Compute(new DaySummaryInput(
                _load.Receipts, _a.TimeZone, _load.At, Scope, _a.ViewerSub, _a.SessionSub, 5));
            // The snapshot carries the current names, so when names arrive later the next Render
            // rebuilds it with them.
            _shown = new(result, Scope, _load.At, _load.Stale, _a.Access.HideMoney, _names);

            if (!result.HasSales)
            {
                stack.Children.Add(Ux.Group("pos-day-summary-empty",
                    Ux.Muted(Scope == DaySummaryScope.Mine ? _t.EmptyMine : _t.Empty)));
            }
            else
            {
                stack.Children.Add(Totals(result));
                // Shown only when the pending count is positive; the count is formatted in the
                // current culture.
                if (result.Pending > 0)
                {
                    stack.Children.Add(Ux.Banner(
                        DaySummaryTexts.Fill(_t.Pending, "n",
                            result.Pending.ToString(CultureInfo.CurrentCulture)),
                        BannerTone.Info, Ux.Id("pos-day-summary-pending")));
                }
                stack.Children.Add(Hours(result));
                if (result.Top.Count > 0) stack.Children.Add(Top(result));
                if (result.ShowStaff(Scope)) stack.Children.Add(Staff(result));
                // The last-sale caption appears only when LastAt parses to a time.
                if (DaySummaryCalc.ParseAt(result.LastAt) is { } last)
                    stack.Children.Add(Ux.Caption(DaySummaryTexts.Fill(_t.Last, "t", Clock(last))));
            }

        }

        var cover = Ux.Caption(_t.NotReport);
        cover.TextWrapping = TextWrapping.Wrap;
        stack.Children.Add(cover);

        // Пока идет загрузка, «Обновить» неактивно.
        var refresh = Ux.Button(_t.Refresh, Ux.Id("pos-day-summary-refresh"),
            () => _ = ReloadAsync(), ButtonKind.Quiet, enabled: !_loading);
        refresh.HorizontalAlignment = HorizontalAlignment.Left;
        // Печать видна только тогда, когда для вкладки есть подпись кнопки; печатается видимое.
        stack.Children.Add(_shown is not null && _print?.Label(_shown.Scope) is { } label
            ? Ux.Row(refresh, PrintButton(label, _shown))
            : refresh);
        PosWindowArrange.Apply(stack, WindowPlan, "daySummaryBlocks", null);

        Content = new ScrollViewer
        {
            Content = stack,
            VerticalScrollBarVisibility = ScrollBarVisibility.Auto,
            MaxHeight = 640,
        };
    }

    // Пока печать не закончилась, вторую не запускаем.
    [SuppressMessage("Reliability", "CA2000:Dispose objects before losing scope",
        Justification = "Кнопка ставится в Content.")]
    private Button PrintButton(string label, PosDaySummaryPrintView shown)
    {
        // The Location tab gets its own id; every other scope uses the "mine" id.
        var id = shown.Scope == DaySummaryScope.Location
            ? "pos-day-summary-print" : "pos-day-summary-print-mine";
        // The handler prints the snapshot captured at render time, not whatever is shown later.
        // The finally block clears the guard even when printing throws.
        return Ux.Button(label, Ux.Id(id), async () =>
        {
            if (_printing || _print is null) return;
            _printing = true;
            try { await _print.Print(shown); }
            finally { _printing = false; }
        }, ButtonKind.Quiet, enabled: !_loading);
    }

    // Вкладка «Отделение» — только при праве на нее.
    private UIElement Tabs()
    {
        // WrapPanel переносит на новую строку: столбец метки не выталкивает чип за поле диалога.
        var row = new WrapPanel();
        // The Mine chip is always present. Selection is marked from the effective Scope, not from
        // _wanted.
        row.Children.Add(Ux.Chip(_t.TabMine, Scope == DaySummaryScope.Mine,
            Ux.Id("pos-day-summary-tab-mine"), () => Pick(DaySummaryScope.Mine)));
        // Without CanLocation, only the Mine chip is shown.
        if (_a.Access.CanLocation)
        {
            row.Children.Add(Ux.Chip(_t.TabLocation, Scope == DaySummaryScope.Location,
                Ux.Id("pos-day-summary-tab-location"), () => Pick(DaySummaryScope.Location)));
        }

        foreach (var chip in row.Children.OfType<FrameworkElement>())
        {
            chip.Margin = new Thickness(0, 0, 6, 0);
        }
        // The group label joins both tab names with a slash.
        return Ux.Group("pos-day-summary-tabs", row, _t.TabMine + " / " + _t.TabLocation);
    }

    /// <summary>
    /// Only the scope changes; Render recomputes from the stored load, with no new fetch.
    /// </summary>
    private void Pick(DaySummaryScope scope)
    {
        _wanted = scope;
        Render();
    }

    // Своя приподнятая плита под блоком, чтобы текст не сливался с фоном.
    private static Border Surface(UIElement child)
    {
        var surface = new Border { Child = child, Padding = new Thickness(12, 10, 12, 10),
            Margin = new Thickness(0, 0, 8, 8), MinWidth = 140 };
        // A resource reference rather than a fixed style, so a swapped "Pos.Surface" resource
        // restyles existing tiles.
        surface.SetResourceReference(FrameworkElement.StyleProperty, "Pos.Surface");
        return surface;
    }

    // Одинаковая плитка для каждого числа сводки.
    private static Border Stat(string label, string value, string? sub = null)
    {
        // The optional sub line goes under the value, e.g. the check count under sales.
        var stack = Ux.Column(2, Ux.Caption(label), Ux.Text(value, "Pos.Text.Price"));
        if (sub is not null) stack.Children.Add(Ux.Caption(sub));
        return Surface(stack);
    }

    private UIElement Totals(DaySummaryResult s)
    {
        // Local formatter that puts a count into the Checks text, used by each tile that shows a
        // count.
        string checks(int c) => DaySummaryTexts.Fill(_t.Checks, "n",
            c.ToString(CultureInfo.CurrentCulture));
        var row = new WrapPanel();
        row.Children.Add(Stat(_t.Sales, Money(s.Sales.Total), checks(s.Sales.Count)));
        // A dash replaces the average when AvgCheck is null.
        row.Children.Add(Stat(_t.AvgCheck, s.AvgCheck is { } avg ? Money(avg) : "—"));
        if (s.Refunds.Count > 0)
        {
            // The refund total is negated for display, and the tile's sub line adds the refund
            // check count and the net amount.
            row.Children.Add(Stat(_t.Refunds, Money(-s.Refunds.Total),
                checks(s.Refunds.Count) + " · " + _t.Net + " " + Money(s.Net)));
        }
        // На вкладке «Мои» — свои чаевые.
        row.Children.Add(Stat(Scope == DaySummaryScope.Mine ? _t.MyTips : _t.Tips, Money(s.Tips)));
        // Prepayment and refund tiles appear only when their counts are positive; sales, average
        // and tips tiles always appear.
        if (s.Prepayments.Count > 0)
        {
            row.Children.Add(Stat(_t.Prepayments, Money(s.Prepayments.Total), checks(s.Prepayments.Count)));
        }
        return Ux.Group("pos-day-summary-totals", row, _t.Sales);
    }

    // По часам — вертикальные столбики одной высоты; пиковый час выделен.
    private UIElement Hours(DaySummaryResult s)
    {
        var bars = new StackPanel { Orientation = Orientation.Horizontal };
        foreach (var bar in s.Hours)
        {
            // Bar height is max(2, 96 × share) inside a bottom-aligned 96-pixel slot. A share of
            // 0.5 gives 48 pixels; a share of 0 still draws a 2-pixel stub, so each hour in the
            // list stays visible.
            var share = DaySummaryCalc.BarShare(bar, s.Hours, _a.Access.HideMoney);
            var fill = new Border
            {
                Width = 22, Height = System.Math.Max(2d, 96d * share),
                VerticalAlignment = VerticalAlignment.Bottom, CornerRadius = new CornerRadius(3),
            };
            // Only the bar whose hour equals PeakHour gets the accent brush.
            fill.SetResourceReference(Border.BackgroundProperty,
                bar.Hour == s.PeakHour ? "Pos.Accent" : "Pos.Border");
            var label = Ux.Caption(bar.Hour.ToString("00", CultureInfo.InvariantCulture));
            label.HorizontalAlignment = HorizontalAlignment.Center;
            var col = new StackPanel { Margin = new Thickness(0, 0, 4, 0) };
            // The tooltip carries the hour label, amount and check count; the amount is masked
            // like every other sum.
            col.ToolTip = DaySummaryCalc.HourLabel(bar.Hour) + " · " + Money(bar.Total) + " · "
                + DaySummaryTexts.Fill(_t.Checks, "n",
                    bar.Count.ToString(CultureInfo.CurrentCulture));
            col.Children.Add(new Border { Height = 96, Child = fill });
            col.Children.Add(label);
            bars.Children.Add(col);
        }

        var chart = Ux.Column(4, Ux.Section(_t.ByHour));
        chart.Children.Add(new ScrollViewer
        {
            Content = bars, HorizontalScrollBarVisibility = ScrollBarVisibility.Auto,
            VerticalScrollBarVisibility = ScrollBarVisibility.Disabled,
        });
        // The peak caption appears only when PeakHour has a value.
        if (s.PeakHour is { } peak)
            chart.Children.Add(Ux.Caption(DaySummaryTexts.Fill(_t.Peak, "h", DaySummaryCalc.HourLabel(peak))));
        return Ux.Group("pos-day-summary-hours", Surface(chart), _t.ByHour);
    }

    // По сотрудникам; имена запрашиваются один раз, пока их нет — показываем имя из чека.
    private UIElement Staff(DaySummaryResult s)
    {
        // The lookup starts on the first render that shows staff lines, only if a lookup delegate
        // was given.
        if (s.StaffLines && !_namesAsked && _staffNames is not null)
        {
            _namesAsked = true;
            _ = LoadNamesAsync();
        }

        var title = Scope == DaySummaryScope.Location ? _t.ByStaff : _t.ByStaffMine;
        var body = Ux.Column(4, Ux.Section(title));
        foreach (var member in s.Staff)
        {
            // Name order: directory name, then the name from the receipt, then a dash when both
            // are empty.
            var known = _names?.GetValueOrDefault(member.Sub);
            var who = !string.IsNullOrEmpty(known) ? known
                      : (string.IsNullOrEmpty(member.Name) ? "—" : member.Name);
            var parts = new List<string>();
            // Zero parts are left out; when all three are zero, no caption line is added under the
            // member.
            if (member.Services != 0) parts.Add("✂ " + _t.StaffServices + " " + Money(member.Services));
            if (member.Goods != 0) parts.Add("🛍 " + _t.StaffGoods + " " + Money(member.Goods));
            if (member.Till != 0) parts.Add(_t.StaffTill + " " + Money(member.Till));
            var line = Ux.Column(1, Ux.Split(
                Ux.Text(who, "Garvora.Text.Body", wrap: true),
                Ux.Text(Money(member.Total), "Pos.Text.Price")));
            if (parts.Count > 0) line.Children.Add(Ux.Caption(string.Join(" · ", parts)));
            body.Children.Add(line);
        }
        var foot = Ux.Caption(_t.ByStaffHint);
        foot.TextWrapping = TextWrapping.Wrap;
        body.Children.Add(foot);
        return Ux.Group("pos-day-summary-staff", Surface(body), title);
    }

    // Имена сотрудников для списка долей.
    private async Task LoadNamesAsync()
    {
        try
        {
            // Uses the current reload's token, so a newer reload or unloading cancels the lookup.
            // Other failures are logged, and because _namesAsked stays set, the lookup is not
            // retried.
            _names = await _staffNames!(_cts?.Token ?? CancellationToken.None);
            Render();
        }
        catch (System.OperationCanceledException) { }
        catch (System.Exception ex) { _log?.Warn("day-summary", "список сотрудников", ex); }
    }

    // Самые продаваемые позиции: количество и сумма.
    private UIElement Top(DaySummaryResult s)
    {
        var body = Ux.Column(4, Ux.Section(_t.Top));
        foreach (var row in s.Top)
        {
            // Quantities keep up to two decimals: 2 shows as "2", 1.5 as "1.5", 0.333 as "0.33",
            // with the current culture's separator.
            var qty = DaySummaryTexts.Fill(_t.Qty, "n", row.Qty.ToString("0.##", CultureInfo.CurrentCulture));
            body.Children.Add(Ux.Split(
                Ux.Text(row.Name, "Garvora.Text.Body", wrap: true),
                Ux.Text(qty + " · " + Money(row.Total), "Pos.Text.Price")));
        }
        return Ux.Group("pos-day-summary-top", Surface(body), _t.Top);
    }
}
