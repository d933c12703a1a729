/*
 * Holds the wording for the taking screen's template commands: favorites tabs, repeat and its
 * refusals, split bill, receipt printing, firing the next course, and the stop-list panel. The
 * fire-course label is built in PosTemplateCommandLabels.FireCourseLabel. It replaces {course} and
 * {n} with ordinal Replace rather than a shared Fill helper.
 */
using Garvora.UI.Localization;

namespace DravaTra.Taking;

/// <summary>Wording of the taking screen's template commands: favorites, repeat, split, receipt, next course and the stop list.</summary>
public sealed record PosTemplateCommandTexts
{
    /// <summary>{n} is the tab number.</summary>
    public string Favorites { get; init; } = "Favorites {n}";
    public string Repeat { get; init; } = "Repeat";
    public string SplitBill { get; init; } = "Split bill";
    public string PrintReceipt { get; init; } = "Print receipt";
    /// <summary>{course} is the next course, {n} its lines.</summary>
    public string FireCourseLines { get; init; } = "Fire {course} ({n})";
    /// <summary>
    /// FireCourseLabel uses this when there is no next step or the step has no lines. Otherwise
    /// FireCourseLines gets the course name, else its number, so an unnamed course 2 with three
    /// lines reads "Fire 2 (3)".
    /// </summary>
    public string FireCourseNone { get; init; } = "Fire next course";
    public string StopList { get; init; } = "Stop list";
    public string StopSubtitle { get; init; } = "Take items off sale or back on it.";
    public string StopSearch { get; init; } = "Find an item";
    public string StopNothingFound { get; init; } = "Nothing found.";
    public string StopEmptyMenu { get; init; } = "The menu is empty.";
    public string StopOutNow { get; init; } = "Off sale now";
    public string StopOutNowEmpty { get; init; } = "Everything is on sale.";
    public string StopInSale { get; init; } = "On sale";
    /// <summary>
    /// These three labels read as PosStopMode's Resume, StopToday and OneOrder: back on sale, off
    /// until the end of the location's day, and off until the next order.
    /// </summary>
    public string StopRestore { get; init; } = "Back on sale";
    public string StopUntilEod { get; init; } = "Until end of day";
    public string StopOne { get; init; } = "Until next order";
    public string StopToastError { get; init; } = "The stop list did not change.";
    public string Unavailable { get; init; } = "Not available now";
    public string RepeatNoLine { get; init; } = "Select a line to repeat.";
    public string RepeatBusy { get; init; } = "The order is being saved. Try again in a moment.";
    /// <summary>
    /// These two explain why a weighed or marked line is not repeated: each needs a new weighing or
    /// a scanned code instead.
    /// </summary>
    public string RepeatWeight { get; init; } = "A weighed item is not repeated: weigh it again.";
    public string RepeatMark { get; init; } = "A marked item is not repeated: scan its code.";

    /// <summary>
    /// Any language key other than ru gets the English defaults, and both sets are shared immutable
    /// instances.
    /// </summary>
    public static PosTemplateCommandTexts ForLocale(string? locale) => GarvoraLanguage.Key(locale) == "ru" ? Ru : En;

    private static readonly PosTemplateCommandTexts En = new();

    private static readonly PosTemplateCommandTexts Ru = new()
    {
        Favorites = "Избранное {n}", Repeat = "Повторить", SplitBill = "Разделить счёт", PrintReceipt = "Печать чека",
        FireCourseLines = "Подать {course} ({n})", FireCourseNone = "Подать следующую подачу", StopList = "Стоп-лист",
        StopSubtitle = "Снять позиции с продажи или вернуть их.", StopSearch = "Найти позицию", StopNothingFound = "Ничего не найдено.",
        StopEmptyMenu = "Меню пустое.", StopOutNow = "Сейчас в стопе", StopOutNowEmpty = "Всё в продаже.", StopInSale = "В продаже",
        StopRestore = "Вернуть в продажу", StopUntilEod = "До конца дня", StopOne = "До следующего заказа",
        StopToastError = "Стоп-лист не изменился.", Unavailable = "Сейчас недоступно",
        RepeatNoLine = "Выберите строку для повтора.", RepeatBusy = "Заказ сохраняется. Повторите через минуту.",
        RepeatWeight = "Весовая позиция не повторяется: взвесьте её заново.", RepeatMark = "Маркированная позиция не повторяется: отсканируйте код.",
    };
}
