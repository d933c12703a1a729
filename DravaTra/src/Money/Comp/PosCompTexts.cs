/*
 * Holds the user-facing strings of the line comp and the staff meal close as init-only properties
 * whose defaults are the English texts. Ru starts from those defaults and overrides the strings
 * with Russian ones in an object initializer, and ForLocale picks between the two shared instances
 * by MoneyTexts.IsRu. Templates carry brace placeholders such as {name}, {sum}, {n} and {limit},
 * which Fill substitutes one key per call through MoneyTexts.Fill.
 */
namespace DravaTra.Money.Comp;

/// <summary>Texts of the comp and the staff meal. English by default; Russian built in.</summary>
public sealed record PosCompTexts
{
    public string Comp { get; init; } = "Comp item";
    public string CompPickLine { get; init; } = "Select a line to comp.";
    /// <summary>
    /// Takes two Fill calls, one for {name} and one for {sum}.
    /// </summary>
    public string CompConfirm { get; init; } = "{name} is given free: {sum}.";
    public string CompReason { get; init; } = "Reason";
    public string CompApply { get; init; } = "Comp";
    public string CompRemove { get; init; } = "Take the comp off";
    public string CompDone { get; init; } = "The item is comped.";
    public string CompRemoved { get; init; } = "The comp is taken off.";
    public string CompGone { get; init; } = "The line is no longer on the ticket.";
    public string Cancel { get; init; } = "Cancel";
    public string Confirm { get; init; } = "Close as staff meal";
    public string Done { get; init; } = "The order is closed as a staff meal.";
    public string NeedsNetwork { get; init; } = "No connection — this needs the server.";
    public string BlockedPaid { get; init; } = "The order is already paid.";
    public string BlockedDelivery { get; init; } = "The order is out for delivery.";
    public string UnsentFirst { get; init; } = "Send the new lines first.";
    public string SaveError { get; init; } = "Could not save.";
    public string StaffMeal { get; init; } = "Staff meal";
    public string Title { get; init; } = "Staff meal";
    public string Intro { get; init; } = "The order closes without payment; its menu value is written off as a staff meal.";
    public string KindAria { get; init; } = "Who eats";
    public string KindStaff { get; init; } = "Employee";
    public string KindGuest { get; init; } = "Guest of the house";
    public string StaffLabel { get; init; } = "Employee";
    public string StaffSearch { get; init; } = "Find an employee";
    public string StaffMe { get; init; } = "Me";
    public string StaffNone { get; init; } = "No one found.";
    public string PickStaff { get; init; } = "Pick the employee.";
    public string NoteLabel { get; init; } = "Note";
    public string NotePlaceholderStaff { get; init; } = "Lunch during the shift";
    public string NotePlaceholderGuest { get; init; } = "Who is treated and why";
    public string NoteRequired { get; init; } = "Write a note.";
    public string MenuValue { get; init; } = "Menu value: {sum}";
    /// <summary>
    /// Has three placeholders, {name}, {n} and {sum}, so it takes three Fill calls.
    /// </summary>
    public string UsageToday { get; init; } = "{name} today: {n} · {sum}";
    public string NormTitle { get; init; } = "Daily norm";
    /// <summary>
    /// NormCount and NormAmount read the same in English but differ in Russian (times a day versus
    /// an amount a day), so both are kept. Each takes {limit}.
    /// </summary>
    public string NormCount { get; init; } = "Up to {limit} a day";
    public string NormAmount { get; init; } = "Up to {limit} a day";
    public string NormNone { get; init; } = "not set";
    public string NormCountLabel { get; init; } = "Times a day";
    public string NormAmountLabel { get; init; } = "Value a day";
    public string NormSave { get; init; } = "Save norm";
    public string NormSaved { get; init; } = "The norm is saved.";
    public string NormSaveError { get; init; } = "The norm was not saved.";
    public string NormOnSite { get; init; } = "The norm is kept for this location.";
    /// <summary>
    /// OverLimit and OverLimitManager are two versions of the same warning; the second adds that a
    /// manager confirms.
    /// </summary>
    public string OverLimit { get; init; } = "Past the daily norm.";
    public string OverLimitManager { get; init; } = "Past the daily norm — a manager confirms.";
    public string ReasonStaff { get; init; } = "Staff meal";
    public string ReasonGuest { get; init; } = "On the house";
    public string GuestRow { get; init; } = "Guests";
    public string TodayTitle { get; init; } = "Today";
    public string TodayEmpty { get; init; } = "No staff meals today.";
    /// <summary>
    /// Takes {n} and {sum}; the Russian text counts times rather than meals.
    /// </summary>
    public string TodayTotal { get; init; } = "{n} meals · {sum}";

    /// <summary>
    /// This is one shared instance. A caller that wants a variant makes a copy with a
    /// with-expression, since the init-only properties cannot be changed afterwards.
    /// </summary>
    public static PosCompTexts En { get; } = new();

    /// <summary>
    /// Starts from the English defaults, so any property left out of this initializer would show in
    /// English on a Russian register.
    /// </summary>
    public static PosCompTexts Ru { get; } = new()
    {
        Comp = "Угощение", CompPickLine = "Выберите позицию для угощения.", CompConfirm = "{name} — бесплатно: {sum}.",
        CompReason = "Причина", CompApply = "Угостить", CompRemove = "Снять угощение", CompDone = "Позиция за счёт заведения.",
        CompRemoved = "Угощение снято.", CompGone = "Позиции уже нет в чеке.", Cancel = "Отмена",
        Confirm = "Закрыть как питание", Done = "Заказ закрыт как питание персонала.", NeedsNetwork = "Нет связи — нужен сервер.",
        BlockedPaid = "Заказ уже оплачен.", BlockedDelivery = "Заказ в доставке.", UnsentFirst = "Сначала отправьте новые позиции.",
        SaveError = "Не сохранилось.", StaffMeal = "Питание персонала", Title = "Питание персонала",
        Intro = "Заказ закрывается без оплаты; его стоимость по меню списывается как питание персонала.",
        KindAria = "Кто ест", KindStaff = "Сотрудник", KindGuest = "Гость заведения", StaffLabel = "Сотрудник",
        StaffSearch = "Найти сотрудника", StaffMe = "Я", StaffNone = "Никого не найдено.", PickStaff = "Выберите сотрудника.",
        NoteLabel = "Примечание", NotePlaceholderStaff = "Обед в смену", NotePlaceholderGuest = "Кого угощаем и почему",
        NoteRequired = "Напишите примечание.", MenuValue = "По меню: {sum}", UsageToday = "{name} сегодня: {n} · {sum}",
        NormTitle = "Норма на день", NormCount = "До {limit} раз в день", NormAmount = "До {limit} в день", NormNone = "не задана",
        NormCountLabel = "Раз в день", NormAmountLabel = "Сумма в день", NormSave = "Сохранить норму", NormSaved = "Норма сохранена.",
        NormSaveError = "Норма не сохранилась.", NormOnSite = "Норма действует для этой точки.", OverLimit = "Сверх нормы на день.",
        OverLimitManager = "Сверх нормы на день — подтвердит менеджер.", ReasonStaff = "Питание персонала", ReasonGuest = "За счёт заведения",
        GuestRow = "Гости", TodayTitle = "Сегодня", TodayEmpty = "Сегодня питания не было.", TodayTotal = "{n} раз · {sum}",
    };

    /// <summary>
    /// Any locale that MoneyTexts.IsRu does not accept gets the English texts.
    /// </summary>
    public static PosCompTexts ForLocale(string? locale) => MoneyTexts.IsRu(locale) ? Ru : En;

    /// <summary>
    /// Delegates to MoneyTexts.Fill and replaces a single key per call, so a template with several
    /// placeholders needs chained calls.
    /// </summary>
    public static string Fill(string template, string key, string value) => MoneyTexts.Fill(template, key, value);
}
