/*
 * Holds every word the time clock shows, as init properties with English defaults. A second shared
 * instance overrides each of them in Russian. ForLocale hands out one of the two instances.
 * ActionLabel, BucketLabel, DoneText and ErrorText pick the property for an action, bucket or
 * error, and they fill the {name}, {n} and {code} placeholders through MoneyTexts.Fill. Callers
 * can derive variants with a with expression because the properties are init-only.
 */
using System.Globalization;
using DravaTra.Money;

namespace DravaTra.TimeClock;

/// <summary>Words of the time clock. English by default; Russian built in.</summary>
public sealed record PosTimeClockTexts
{
    public string Clock { get; init; } = "Time clock";
    /// <summary>
    /// Break and ActBreakStart have the same English word but are separate properties, and Ru sets
    /// each one on its own.
    /// </summary>
    public string Break { get; init; } = "Break";
    public string TitleSelf { get; init; } = "My time clock";
    public string TitleHall { get; init; } = "Staff time clock";
    public string HintSelf { get; init; } = "Clock in when you start work and out when you leave.";
    public string HintHall { get; init; } = "Find yourself in the list, tap the punch and confirm it with your PIN.";
    public string HintHallLead { get; init; } = "You are clocking people in and out for them.";
    public string NotCashShift { get; init; } = "This is your work time, not the cash shift.";
    /// <summary>
    /// ErrorText also uses this text for ClockError.Offline, so the offline banner and a failed
    /// punch read the same.
    /// </summary>
    public string Offline { get; init; } = "No connection: punches are not possible now.";
    public string Loading { get; init; } = "Loading…";
    public string LoadFailed { get; init; } = "The list could not be loaded.";
    public string Retry { get; init; } = "Try again";
    public string Empty { get; init; } = "Nobody to show.";
    public string Close { get; init; } = "Close";
    public string Cancel { get; init; } = "Cancel";
    public string Confirm { get; init; } = "Confirm";
    public string Pin { get; init; } = "PIN";
    /// <summary>{name}.</summary>
    public string PinTitle { get; init; } = "PIN of {name}";
    /// <summary>
    /// Like PinTitle, this is a raw template; the caller fills {name} with Fill.
    /// </summary>
    public string PinHint { get; init; } = "{name}, enter your PIN to confirm.";
    public string LeaveAnyway { get; init; } = "Leave anyway";
    /// <summary>{time}.</summary>
    public string Since { get; init; } = "since {time}";
    /// <summary>{from}, {to}.</summary>
    public string Planned { get; init; } = "planned {from}–{to}";
    /// <summary>
    /// These are the texts for a punch's review status; no method here chooses between them.
    /// </summary>
    public string ReviewPending { get; init; } = "This punch waits for a manager's review.";
    public string ReviewNoted { get; init; } = "This punch was noted for the manager.";
    /// <summary>
    /// ActionLabel uses the plain pair on the hall list and the Self pair on one's own clock; the
    /// break labels serve both routes.
    /// </summary>
    public string ActIn { get; init; } = "Clock in";
    public string ActOut { get; init; } = "Clock out";
    public string ActInSelf { get; init; } = "Start work";
    public string ActOutSelf { get; init; } = "Finish work";
    public string ActBreakStart { get; init; } = "Break";
    public string ActBreakEnd { get; init; } = "Back from break";
    /// <summary>
    /// There is one label per ClockBucket, and BucketLabel selects it.
    /// </summary>
    public string BucketActive { get; init; } = "At work";
    public string BucketBreak { get; init; } = "On a break";
    public string BucketHall { get; init; } = "Still clocked in from an earlier day";
    public string BucketPlanned { get; init; } = "Not started";
    public string BucketDone { get; init; } = "Done today";
    /// <summary>{name}.</summary>
    public string DoneIn { get; init; } = "{name} clocked in";
    /// <summary>
    /// DoneText chooses one of the four Done templates by action and fills {name}.
    /// </summary>
    public string DoneOut { get; init; } = "{name} clocked out";
    public string DoneBreakStart { get; init; } = "{name} went on a break";
    public string DoneBreakEnd { get; init; } = "{name} is back from the break";
    /// <summary>{n}: open checks.</summary>
    public string ErrOpenChecks { get; init; } = "Open checks: {n}. Close them or hand them over first.";
    /// <summary>
    /// This is the text of ClockError.WrongPin; ErrForbidden below is the text of
    /// ClockError.Forbidden.
    /// </summary>
    public string ErrWrongPin { get; init; } = "Wrong PIN";
    public string ErrForbidden { get; init; } = "Not allowed";
    /// <summary>{code}.</summary>
    public string ErrFailed { get; init; } = "The punch failed: {code}";

    /// <summary>
    /// A default-constructed instance, so it holds exactly the English defaults above.
    /// </summary>
    private static readonly PosTimeClockTexts En = new();

    /// <summary>
    /// Sets every property and keeps the same placeholder keys, so Fill and the helpers work
    /// unchanged. Some templates are shaped differently; for example, PinTitle becomes "PIN:
    /// {name}".
    /// </summary>
    private static readonly PosTimeClockTexts Ru = new()
    {
        Clock = "Табель", Break = "Перерыв", TitleSelf = "Мой табель", TitleHall = "Табель сотрудников",
        HintSelf = "Отметьтесь в начале работы и при уходе.", HintHall = "Найдите себя в списке, нажмите отметку и подтвердите её PIN-кодом.",
        HintHallLead = "Вы отмечаете сотрудников за них.", NotCashShift = "Это рабочее время, а не кассовая смена.",
        Offline = "Нет связи: отметки сейчас невозможны.", Loading = "Загрузка…", LoadFailed = "Список не загрузился.", Retry = "Повторить",
        Empty = "Некого показать.", Close = "Закрыть", Cancel = "Отмена", Confirm = "Подтвердить", Pin = "PIN", PinTitle = "PIN: {name}",
        PinHint = "{name}, введите PIN для подтверждения.", LeaveAnyway = "Всё равно уйти", Since = "с {time}", Planned = "по плану {from}–{to}",
        ReviewPending = "Отметка ждёт проверки менеджером.", ReviewNoted = "Отметка передана менеджеру.",
        ActIn = "Приход", ActOut = "Уход", ActInSelf = "Начать работу", ActOutSelf = "Закончить работу", ActBreakStart = "Перерыв",
        ActBreakEnd = "С перерыва", BucketActive = "На работе", BucketBreak = "На перерыве", BucketHall = "Не отметили уход с прошлого дня",
        BucketPlanned = "Ещё не начали", BucketDone = "Закончили сегодня", DoneIn = "{name}: приход отмечен", DoneOut = "{name}: уход отмечен",
        DoneBreakStart = "{name}: на перерыве", DoneBreakEnd = "{name}: вернулся с перерыва",
        ErrOpenChecks = "Открытых чеков: {n}. Сначала закройте или передайте их.", ErrWrongPin = "Неверный PIN", ErrForbidden = "Нет права",
        ErrFailed = "Отметка не прошла: {code}",
    };

    /// <summary>
    /// Both results are shared instances, and their init-only properties cannot be changed after
    /// construction. Any locale that IsRu rejects gets English.
    /// </summary>
    public static PosTimeClockTexts ForLocale(string? locale) => MoneyTexts.IsRu(locale) ? Ru : En;

    /// <summary>
    /// Delegates to MoneyTexts.Fill so placeholders are handled the same way as in the money texts.
    /// </summary>
    public static string Fill(string template, string key, string value) => MoneyTexts.Fill(template, key, value);

    /// <summary>A punch button: on one's own clock "start/finish work", on the hall list "clock in/out".</summary>
    public string ActionLabel(ClockAction a, bool self) => a switch
    {
        ClockAction.In => self ? ActInSelf : ActIn,
        ClockAction.Out => self ? ActOutSelf : ActOut,
        ClockAction.BreakStart => ActBreakStart,
        _ => ActBreakEnd,
    };

    /// <summary>
    /// Any value past Planned, undefined enum values included, falls to the Done label.
    /// </summary>
    public string BucketLabel(ClockBucket b) => b switch
    {
        ClockBucket.Active => BucketActive,
        ClockBucket.Break => BucketBreak,
        ClockBucket.Hall => BucketHall,
        ClockBucket.Planned => BucketPlanned,
        _ => BucketDone,
    };

    /// <summary>
    /// The template is chosen first, then its {name} is filled. Unknown actions read as back from a
    /// break.
    /// </summary>
    public string DoneText(string name, ClockAction a) => Fill(a switch
    {
        ClockAction.In => DoneIn,
        ClockAction.Out => DoneOut,
        ClockAction.BreakStart => DoneBreakStart,
        _ => DoneBreakEnd,
    }, "name", name);

    /// <summary>
    /// The OpenChecks count uses the current culture; for example, a count of 3 fills ErrOpenChecks
    /// as "Open checks: 3. Close them or hand them over first." A Failed with a null code shows "?"
    /// in place of {code}.
    /// </summary>
    public string ErrorText(ClockError e) => e switch
    {
        ClockError.OpenChecks o => Fill(ErrOpenChecks, "n", o.Count.ToString(CultureInfo.CurrentCulture)),
        ClockError.WrongPin => ErrWrongPin,
        ClockError.Offline => Offline,
        ClockError.Forbidden => ErrForbidden,
        ClockError.Failed f => Fill(ErrFailed, "code", f.Code ?? "?"),
        _ => ErrFailed,
    };
}
