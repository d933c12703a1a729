/*
 * Holds the customer-attach wording as templates. {term} stands for the business's word for its
 * customers; other braces such as {name}, {n}, {sum} or {date} are named slots. Fill replaces
 * {term} first and then each given value, so a caller picks a template and fills it in one call.
 * ForLocale returns one of two shared instances, chosen by the locale's language key.
 */
using Garvora.UI.Localization;

namespace DravaTra.Taking;

/// <summary>
/// Wording of the customer on the ticket. {term} is the business's word for its customer (guest, client, patient …);
/// other placeholders are filled from the values given.
/// </summary>
public sealed record PosCustomerTexts
{
    /// <summary>
    /// Fill puts this in place of {term} when the caller gives no word of its own, so it has to
    /// read naturally in the templates that hold {term}.
    /// </summary>
    public string DefaultTerm { get; init; } = "customer";
    public string Command { get; init; } = "Customer";
    public string Title { get; init; } = "Attach a {term}";
    public string Placeholder { get; init; } = "Phone or name";
    public string Close { get; init; } = "Close";
    public string FindTab { get; init; } = "Find";
    public string CardTab { get; init; } = "Card";
    public string DirectoryOff { get; init; } = "The guest directory is off; only a new {term} can be attached.";
    public string Loading { get; init; } = "Searching…";
    public string TypeMore { get; init; } = "Type at least three digits or letters.";
    public string NotFound { get; init; } = "No {term} found.";
    public string NewTitle { get; init; } = "New {term}";
    public string NewName { get; init; } = "Name (optional)";
    public string NewCustomer { get; init; } = "new {term}";
    public string NoName { get; init; } = "No name";
    public string Attach { get; init; } = "Attach";
    /// <summary>{name} is the customer.</summary>
    public string Attached { get; init; } = "{name} attached to the ticket";
    public string Detach { get; init; } = "Detach";
    public string Detached { get; init; } = "The {term} was detached";
    public string NoneOnTicket { get; init; } = "No {term} on the ticket.";
    public string Locked { get; init; } = "The {term} cannot change on a sent bill.";
    public string CardMatch { get; init; } = "card matches";
    /// <summary>{n} visits.</summary>
    public string Visits { get; init; } = "Visits: {n}";
    public string VisitsShort { get; init; } = "{n} visits";
    public string VisitsLeft { get; init; } = "{n} visits left";
    /// <summary>{sum} is money.</summary>
    public string Spent { get; init; } = "Spent: {sum}";
    public string BalanceLeft { get; init; } = "Balance: {sum}";
    public string Debt { get; init; } = "Owes: {sum}";
    public string DebtBadge { get; init; } = "owes {sum}";
    public string DebtNone { get; init; } = "No debt";
    public string DebtUnknown { get; init; } = "Debt unknown";
    public string Memberships { get; init; } = "Memberships";
    /// <summary>{date} of the last visit.</summary>
    public string LastVisit { get; init; } = "Last visit: {date}";
    public string LastCommand { get; init; } = "Last {term}";
    public string LastNone { get; init; } = "No {term} was on a recent ticket.";
    public string LastConfirmTitle { get; init; } = "Attach the last {term}?";
    /// <summary>
    /// {name} comes from Fill's values; this template has no {term}, so the term argument changes
    /// nothing here.
    /// </summary>
    public string LastConfirm { get; init; } = "{name} was on the previous ticket.";

    /// <summary>The template with {term} (the business's word, else the default) and the other values put in.</summary>
    public string Fill(string template, string? term, IReadOnlyDictionary<string, string>? values)
    {
        // A null, empty or blank term falls back to DefaultTerm, and a given term is trimmed: "New
        // {term}" with " patient " gives "New patient". The match is ordinal and case-sensitive,
        // so "{Term}" stays as written.
        var text = template.Replace("{term}", string.IsNullOrWhiteSpace(term) ? DefaultTerm : term.Trim(), StringComparison.Ordinal);
        // Each key k replaces "{k}", and a null map fills nothing, so unfilled slots stay visible:
        // Fill(Visits, null, {n: "3"}) gives "Visits: 3". {term} is already gone by this point, so
        // a value keyed "term" finds nothing to replace. A value that itself contains a brace slot
        // can be replaced by a later key.
        foreach (var (k, v) in values ?? new Dictionary<string, string>())
            text = text.Replace("{" + k + "}", v, StringComparison.Ordinal);
        return text;
    }

    public static PosCustomerTexts ForLocale(string? locale) => GarvoraLanguage.Key(locale) == "ru" ? Ru : En;

    private static readonly PosCustomerTexts En = new();

    /// <summary>
    /// Each {term} here stands after a colon or inside parentheses, apart from the sentence around
    /// it. A new template of this set that needs {term} should keep that form, because Fill inserts
    /// the word unchanged.
    /// </summary>
    private static readonly PosCustomerTexts Ru = new()
    {
        DefaultTerm = "клиент", Command = "Клиент", Title = "Привязать: {term}", Placeholder = "Телефон или имя", Close = "Закрыть",
        FindTab = "Поиск", CardTab = "Карточка", DirectoryOff = "Справочник гостей выключен; можно привязать только нового ({term}).",
        Loading = "Ищем…", TypeMore = "Введите хотя бы три цифры или буквы.", NotFound = "Не найдено ({term}).", NewTitle = "Новый: {term}",
        NewName = "Имя (необязательно)", NewCustomer = "новый: {term}", NoName = "Без имени", Attach = "Привязать",
        Attached = "{name} привязан(а) к чеку", Detach = "Отвязать", Detached = "Отвязано ({term})", NoneOnTicket = "В чеке нет: {term}.",
        Locked = "На отправленном счёте нельзя сменить: {term}.", CardMatch = "карта совпадает", Visits = "Визитов: {n}",
        VisitsShort = "визитов: {n}", VisitsLeft = "осталось визитов: {n}", Spent = "Потрачено: {sum}", BalanceLeft = "Остаток: {sum}",
        Debt = "Долг: {sum}", DebtBadge = "долг {sum}", DebtNone = "Долга нет", DebtUnknown = "Долг неизвестен", Memberships = "Абонементы",
        LastVisit = "Последний визит: {date}", LastCommand = "Последний: {term}", LastNone = "В недавних чеках не было: {term}.",
        LastConfirmTitle = "Привязать последнего ({term})?", LastConfirm = "{name} был(а) в предыдущем чеке.",
    };
}
