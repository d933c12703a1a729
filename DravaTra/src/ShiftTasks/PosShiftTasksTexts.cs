/*
 * Holds the shift checklist's words, with English as the property defaults and a Russian instance;
 * ForLocale picks one, and Fill takes one placeholder key per call, so DoneBy with {name} and
 * {time} needs two calls.
 */
using DravaTra.Money;

namespace DravaTra.ShiftTasks;

/// <summary>Words of the shift checklist. English by default; Russian built in.</summary>
public sealed record PosShiftTasksTexts
{
    public string Title { get; init; } = "Shift tasks";
    /// <summary>
    /// Whether the chip shows is PosShiftTasks.ChipShown's decision, read from the screen's
    /// shiftTasks flag, which is on when absent.
    /// </summary>
    public string Chip { get; init; } = "Tasks";
    public string Hint { get; init; } = "Today's tasks from the task board. Tap ✓ when a task is done.";
    public string Loading { get; init; } = "Loading tasks…";
    public string Empty { get; init; } = "Nothing to do today.";
    /// <summary>
    /// PosShiftTasksFlow sets the Offline failure when the cloud is unreachable or a request fails
    /// at the network or times out; Stale is set only when a board of the same location was kept
    /// from an earlier load.
    /// </summary>
    public string Offline { get; init; } = "No connection: the tasks cannot be loaded.";
    public string Stale { get; init; } = "No connection: showing the tasks as last loaded.";
    public string LoadFailed { get; init; } = "The tasks could not be loaded.";
    /// <summary>
    /// The flow's Rejected failure comes only from a 401 or 403 answer; a failed toggle reports it
    /// as CouldNotLoad instead, with the server's code, or the failure's name when there is none,
    /// in ErrorCode.
    /// </summary>
    public string NoAccess { get; init; } = "You have no access to the task board.";
    /// <summary>{code}: the server's code.</summary>
    public string Rejected { get; init; } = "The server refused: {code}";
    public string Retry { get; init; } = "Try again";
    public string MarkDone { get; init; } = "Done";
    public string Reopen { get; init; } = "Reopen";
    /// <summary>
    /// PosShiftTasks.IsOverdue marks only open tasks whose due day is before today; {date} in Due
    /// is the day DueOf reads from the first ten characters as yyyy-MM-dd.
    /// </summary>
    public string Overdue { get; init; } = "overdue";
    /// <summary>{date}: the due day.</summary>
    public string Due { get; init; } = "due {date}";
    public string High { get; init; } = "important";
    public string Doing { get; init; } = "in progress";
    public string Blocked { get; init; } = "blocked";
    public string NeedsMore { get; init; } = "needs more work";
    /// <summary>{name}, {time}.</summary>
    public string DoneBy { get; init; } = "done by {name} at {time}";
    public string OpenSite { get; init; } = "Open the task board";
    /// <summary>{url}: the page that did not open.</summary>
    public string OpenSiteFailed { get; init; } = "Could not open the browser: {url}";
    public string Close { get; init; } = "Close";

    private static readonly PosShiftTasksTexts En = new();

    /// <summary>
    /// Ru sets all twenty-three properties, so no English word shows through in Russian.
    /// </summary>
    private static readonly PosShiftTasksTexts Ru = new()
    {
        Title = "Задачи смены", Chip = "Задачи", Hint = "Задачи на сегодня с доски задач. Нажмите ✓, когда задача сделана.",
        Loading = "Загружаем задачи…", Empty = "На сегодня задач нет.", Offline = "Нет связи: задачи не загрузить.",
        Stale = "Нет связи: задачи на момент последней загрузки.", LoadFailed = "Задачи не загрузились.",
        NoAccess = "У вас нет доступа к доске задач.", Rejected = "Сервер отказал: {code}", Retry = "Повторить", MarkDone = "Сделано",
        Reopen = "Вернуть", Overdue = "просрочено", Due = "до {date}", High = "важно", Doing = "в работе", Blocked = "заблокировано",
        NeedsMore = "нужно доделать", DoneBy = "сделал(а) {name} в {time}", OpenSite = "Открыть доску задач",
        OpenSiteFailed = "Не удалось открыть браузер: {url}", Close = "Закрыть",
    };

    public static PosShiftTasksTexts ForLocale(string? locale) => MoneyTexts.IsRu(locale) ? Ru : En;

    public static string Fill(string template, string key, string value) => MoneyTexts.Fill(template, key, value);
}
