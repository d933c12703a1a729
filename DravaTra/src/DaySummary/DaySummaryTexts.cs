/*
 * Holds the Today window's words as init-only properties with English defaults, some with brace
 * placeholders; ForLocale picks a shared English or Russian instance by locale, and Fill puts
 * values into a template through the money texts' filler.
 */
using DravaTra.Money;

namespace DravaTra.DaySummary;

/// <summary>Words of the "Today" window. English by default; Russian built in.</summary>
public sealed record DaySummaryTexts
{
    /// <summary>
    /// Command and Title carry the same word in both languages yet stay separate, so either can be
    /// changed alone.
    /// </summary>
    public string Command { get; init; } = "Today";
    public string Title { get; init; } = "Today";
    /// <summary>{day}, {t}: the venue day and the load time.</summary>
    public string Subtitle { get; init; } = "{day} · as of {t}";
    public string TabMine { get; init; } = "Mine";
    public string TabLocation { get; init; } = "Location";
    public string Hidden { get; init; } = "Amounts are hidden while the shift closes blind.";
    public string Loading { get; init; } = "Counting receipts…";
    public string LoadError { get; init; } = "The receipts could not be loaded.";
    public string Retry { get; init; } = "Try again";
    public string Stale { get; init; } = "No connection: counted from the copy on this device.";
    /// <summary>
    /// Empty covers the whole location's day and EmptyMine the viewer's own receipts, matching the
    /// two DaySummaryScope values.
    /// </summary>
    public string Empty { get; init; } = "No sales yet today.";
    public string EmptyMine { get; init; } = "You have no sales yet today.";
    /// <summary>{n}: receipts still waiting to sync.</summary>
    public string Pending { get; init; } = "{n} receipts are still waiting to be sent.";
    /// <summary>{t}: the last receipt's time.</summary>
    public string Last { get; init; } = "Last receipt at {t}";
    public string NotReport { get; init; } = "This is an overview, not a shift report.";
    public string Refresh { get; init; } = "Refresh";
    public string Close { get; init; } = "Close";
    public string Sales { get; init; } = "Sales";
    /// <summary>{n}: receipts.</summary>
    public string Checks { get; init; } = "{n} receipts";
    public string AvgCheck { get; init; } = "Average receipt";
    public string Refunds { get; init; } = "Refunds";
    public string Net { get; init; } = "net";
    public string Tips { get; init; } = "Tips";
    /// <summary>
    /// MyTips and ByStaffMine are the own-receipts counterparts of Tips and ByStaff.
    /// </summary>
    public string MyTips { get; init; } = "My tips";
    public string Prepayments { get; init; } = "Prepayments";
    public string ByHour { get; init; } = "By hour";
    /// <summary>{h}: the peak hour.</summary>
    public string Peak { get; init; } = "Busiest hour: {h}";
    public string ByStaff { get; init; } = "By staff";
    public string ByStaffMine { get; init; } = "My share";
    public string ByStaffHint { get; init; } = "Counted on this device from the receipts of the day.";
    public string StaffServices { get; init; } = "services";
    public string StaffGoods { get; init; } = "goods";
    public string StaffTill { get; init; } = "till";
    public string Top { get; init; } = "Best sellers";
    /// <summary>{n}: the quantity sold.</summary>
    public string Qty { get; init; } = "× {n}";

    /// <summary>
    /// Nothing is set, so the English instance is just the defaults; sharing one static copy is
    /// harmless because init-only properties cannot change after construction.
    /// </summary>
    private static readonly DaySummaryTexts En = new();

    /// <summary>
    /// Every property is set, since any left out would show its English default in the Russian
    /// window; Pending and Checks put the count after a colon here.
    /// </summary>
    private static readonly DaySummaryTexts Ru = new()
    {
        Command = "Сегодня", Title = "Сегодня", Subtitle = "{day} · на {t}", TabMine = "Мои", TabLocation = "Точка",
        Hidden = "Суммы скрыты: смена закрывается вслепую.", Loading = "Считаем чеки…", LoadError = "Чеки не загрузились.",
        Retry = "Повторить", Stale = "Нет связи: посчитано по копии на этом устройстве.", Empty = "Сегодня продаж ещё нет.",
        EmptyMine = "У вас сегодня продаж ещё нет.", Pending = "Ещё не отправлено чеков: {n}.", Last = "Последний чек в {t}",
        NotReport = "Это обзор, а не отчёт о смене.", Refresh = "Обновить", Close = "Закрыть", Sales = "Продажи",
        Checks = "Чеков: {n}", AvgCheck = "Средний чек", Refunds = "Возвраты", Net = "итого", Tips = "Чаевые", MyTips = "Мои чаевые",
        Prepayments = "Предоплаты", ByHour = "По часам", Peak = "Пиковый час: {h}", ByStaff = "По сотрудникам", ByStaffMine = "Моя доля",
        ByStaffHint = "Посчитано на этом устройстве по чекам дня.", StaffServices = "услуги", StaffGoods = "товары", StaffTill = "касса",
        Top = "Хиты продаж", Qty = "× {n}",
    };

    /// <summary>
    /// MoneyTexts.IsRu alone decides; any locale it rejects gets English, and callers wanting other
    /// words can copy the result with a with expression.
    /// </summary>
    public static DaySummaryTexts ForLocale(string? locale) => MoneyTexts.IsRu(locale) ? Ru : En;

    /// <summary>
    /// Delegates substitution to MoneyTexts.Fill; the key names a placeholder documented on the
    /// properties, such as n for Checks or h for Peak.
    /// </summary>
    public static string Fill(string template, string key, string value) => MoneyTexts.Fill(template, key, value);
}
