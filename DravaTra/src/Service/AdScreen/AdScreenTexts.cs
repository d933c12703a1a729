/*
 * Supplies all the wording the ad-screen console shows, as init-only properties whose initializers
 * are the English text. ForLocale returns one of two shared instances: the Russian table when the
 * language key is "ru", the English one otherwise. Templates hold a {time} or {n} placeholder that
 * Fill replaces, one key per call. DurationOptions, ScopeOptions and ReasonOptions are built from
 * the chosen instance's properties on each read, so the pickers follow whichever table is in use.
 */
using Garvora.UI.Localization;

namespace DravaTra.Service.AdScreen;

/// <summary>Wording of the ad-screen console: the screens, pauses, items taken off, and durations.</summary>
public sealed record AdScreenTexts
{
    /// <summary>
    /// Command and CommandHint word the entry that opens the console, while Title heads the console
    /// itself, so the two can be worded apart even though they read the same in both tables.
    /// </summary>
    public string Command { get; init; } = "Ad screens";
    public string CommandHint { get; init; } = "Pause the ad screens or take a sold-out item off them.";
    public string Offline { get; init; } = "Ad screens need a connection";
    public string Title { get; init; } = "Ad screens";
    public string Notice { get; init; } = "Changes reach the screens within a minute.";
    public string LocationLabel { get; init; } = "Whole location";
    /// <summary>
    /// LocationPaused fits a location pause with no end (Until null); LocationPausedUntil fits one
    /// with an end time.
    /// </summary>
    public string LocationPaused { get; init; } = "All screens paused";

    /// <summary>{time} is when the pause ends.</summary>
    public string LocationPausedUntil { get; init; } = "All screens paused until {time}";
    /// <summary>
    /// One status line per AdMonitorStatus value; Paused has two forms like the location pause, and
    /// the until form takes {time}.
    /// </summary>
    public string StatusPlaying { get; init; } = "Playing";
    public string StatusPaused { get; init; } = "Paused";
    public string StatusPausedUntil { get; init; } = "Paused until {time}";
    public string StatusOff { get; init; } = "Switched off";

    /// <summary>{n} is the slide count.</summary>
    public string Slides { get; init; } = "{n} slides";
    /// <summary>
    /// NoScreens fits a state whose Monitors list is empty, as in AdScreenState.Empty.
    /// </summary>
    public string NoScreens { get; init; } = "This location has no ad screens";
    public string Pause { get; init; } = "Pause";
    /// <summary>
    /// Pause opens the choice and PauseConfirm confirms it; they read alike in English but not in
    /// Russian, so both keys are needed.
    /// </summary>
    public string PauseConfirm { get; init; } = "Pause";
    public string PauseHint { get; init; } = "The screens show nothing while paused.";
    public string Resume { get; init; } = "Resume";
    public string ResumeAll { get; init; } = "Resume all";
    /// <summary>
    /// ShowOn and ShowOff word the switch that SetEnabledOp sends; a switched-off screen reads
    /// StatusOff.
    /// </summary>
    public string ShowOn { get; init; } = "Switch on";
    public string ShowOff { get; init; } = "Switch off";

    /// <summary>{n} is how many items are off the screens.</summary>
    public string TakenOff { get; init; } = "Taken off ({n})";
    /// <summary>
    /// IncludeEmpty fits an empty LiveExclusions list; IncludeOne puts one exclusion back, as
    /// IncludeOp does.
    /// </summary>
    public string IncludeEmpty { get; init; } = "Every item is on the screens";
    public string IncludeOne { get; init; } = "Put back";
    public string DeletedItem { get; init; } = "Deleted item";
    public string AllScreens { get; init; } = "All screens";
    public string ScreenLabel { get; init; } = "Screen";
    /// <summary>
    /// UntilManual fits an exclusion whose Until is null, UntilTime one with an end, filled as
    /// Fill(UntilTime, "time", value).
    /// </summary>
    public string UntilManual { get; init; } = "until put back";
    public string UntilTime { get; init; } = "until {time}";
    public string RemoveItem { get; init; } = "Take an item off";
    public string ExcludeHint { get; init; } = "Find the item that ran out; the screens stop showing it.";
    public string Search { get; init; } = "Find an item";
    public string SearchEmpty { get; init; } = "Nothing found";
    /// <summary>
    /// ScopeAll and ScopeScreen feed ScopeOptions in that order; in ExcludeOp, every screen means a
    /// null monitor id and this screen means one id.
    /// </summary>
    public string Scope { get; init; } = "Where";
    public string ScopeAll { get; init; } = "All screens";
    public string ScopeScreen { get; init; } = "This screen";
    public string Duration { get; init; } = "For how long";
    /// <summary>
    /// These three labels must match AdDuration order (Manual, Hour, Day), because DurationOptions
    /// lists them in it and AdScreenLogic.DurationIds follows the same order; DurDay ends at the
    /// next midnight, as UntilFor computes it.
    /// </summary>
    public string DurManual { get; init; } = "Until I undo it";
    public string DurHour { get; init; } = "1 hour";
    public string DurDay { get; init; } = "Until tomorrow";
    public string Reason { get; init; } = "Reason";
    public string ReasonLabel { get; init; } = "Reason (optional)";
    /// <summary>
    /// The four reason labels pair with fixed values in ReasonOptions ("sold_out", "supplier",
    /// "inspection", "other"); only the labels change with the locale.
    /// </summary>
    public string ReasonSoldOut { get; init; } = "Sold out";
    public string ReasonSupplier { get; init; } = "Not delivered";
    public string ReasonInspection { get; init; } = "Inspection";
    public string ReasonOther { get; init; } = "Other";
    public string Delivery { get; init; } = "The screens pick changes up within a minute.";
    public string UrgentHint { get; init; } = "For something urgent, pause the whole location.";
    public string OpenOnSite { get; init; } = "Open the ad screens page";
    public string OpenOnSiteHint { get; init; } = "Slides and schedules are edited on the web.";
    public string Done { get; init; } = "Saved";
    /// <summary>
    /// ReadOnly fits the rejection whose code is "forbidden", when the person may only look.
    /// </summary>
    public string ReadOnly { get; init; } = "You can look but not change the ad screens";
    public string SaveFailed { get; init; } = "Could not save";
    public string Unavailable { get; init; } = "The ad screens cannot be reached now";
    public string Cancel { get; init; } = "Cancel";

    /// <summary>The duration choices in <see cref="AdDuration"/> order.</summary>
    public IReadOnlyList<string> DurationOptions => [DurManual, DurHour, DurDay];

    /// <summary>The scope choices: every screen, then this one.</summary>
    public IReadOnlyList<string> ScopeOptions => [ScopeAll, ScopeScreen];

    /// <summary>The reasons an item goes off the screens, with the value sent.</summary>
    public IReadOnlyList<(string label, string value)> ReasonOptions =>
        [(ReasonSoldOut, "sold_out"), (ReasonSupplier, "supplier"), (ReasonInspection, "inspection"), (ReasonOther, "other")];

    /// <summary>Replaces one <c>{key}</c> placeholder (ordinal).</summary>
    public static string Fill(string template, string key, string value) =>
        template.Replace("{" + key + "}", value, StringComparison.Ordinal);

    /// <summary>The table for a UI locale; English for anything but Russian.</summary>
    public static AdScreenTexts ForLocale(string? locale) => GarvoraLanguage.Key(locale) == "ru" ? Ru : En;

    /// <summary>
    /// A default instance, so every property keeps its English initializer.
    /// </summary>
    private static readonly AdScreenTexts En = new();

    /// <summary>
    /// Sets every property in Russian; any property left out here would fall back to its English
    /// default. The placeholders stay {time} and {n}, so Fill works on either table.
    /// </summary>
    private static readonly AdScreenTexts Ru = new()
    {
        Command = "Рекламные экраны", CommandHint = "Поставьте экраны на паузу или уберите с них закончившуюся позицию.",
        Offline = "Для рекламных экранов нужна связь", Title = "Рекламные экраны", Notice = "Изменения доходят до экранов за минуту.",
        LocationLabel = "Вся точка", LocationPaused = "Все экраны на паузе", LocationPausedUntil = "Все экраны на паузе до {time}",
        StatusPlaying = "Показывает", StatusPaused = "На паузе", StatusPausedUntil = "На паузе до {time}", StatusOff = "Выключен",
        Slides = "слайдов: {n}", NoScreens = "На точке нет рекламных экранов", Pause = "Пауза", PauseConfirm = "Поставить на паузу",
        PauseHint = "На паузе экраны ничего не показывают.", Resume = "Продолжить", ResumeAll = "Продолжить все",
        ShowOn = "Включить", ShowOff = "Выключить", TakenOff = "Убрано ({n})", IncludeEmpty = "Все позиции на экранах",
        IncludeOne = "Вернуть", DeletedItem = "Удалённая позиция", AllScreens = "Все экраны", ScreenLabel = "Экран",
        UntilManual = "пока не вернут", UntilTime = "до {time}", RemoveItem = "Убрать позицию",
        ExcludeHint = "Найдите закончившуюся позицию — экраны перестанут её показывать.", Search = "Найти позицию",
        SearchEmpty = "Ничего не найдено", Scope = "Где", ScopeAll = "Все экраны", ScopeScreen = "Этот экран",
        Duration = "Насколько", DurManual = "Пока не отменю", DurHour = "1 час", DurDay = "До завтра", Reason = "Причина",
        ReasonLabel = "Причина (необязательно)", ReasonSoldOut = "Закончилось", ReasonSupplier = "Не привезли",
        ReasonInspection = "Проверка", ReasonOther = "Другое", Delivery = "Экраны подхватывают изменения за минуту.",
        UrgentHint = "Если срочно — поставьте на паузу всю точку.", OpenOnSite = "Открыть страницу рекламных экранов",
        OpenOnSiteHint = "Слайды и расписания меняются на сайте.", Done = "Сохранено",
        ReadOnly = "Вы можете смотреть, но не менять рекламные экраны", SaveFailed = "Не удалось сохранить",
        Unavailable = "Рекламные экраны сейчас недоступны", Cancel = "Отмена",
    };
}
