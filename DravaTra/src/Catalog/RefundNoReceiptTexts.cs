/*
 * Holds the wording for a refund without a receipt, with one immutable record per language. Each
 * property's initializer is the English text, and a Russian instance overrides every one of them.
 * ForLocale returns one of the two shared instances. All properties are init-only, so a caller
 * that needs different wording must make a `with` copy rather than change the shared table.
 */
using Garvora.UI.Localization;

namespace DravaTra.Catalog;

/// <summary>Wording of the refund without a receipt: free lines typed by the cashier.</summary>
public sealed record RefundNoReceiptTexts
{
    /// <summary>
    /// Entry and Title default to the same words but are separate properties, so rewording one
    /// leaves the other as it is.
    /// </summary>
    public string Entry { get; init; } = "Refund without a receipt";
    public string LineName { get; init; } = "Item";
    public string Qty { get; init; } = "Qty";
    public string Price { get; init; } = "Price";
    public string Remove { get; init; } = "Remove";
    public string Title { get; init; } = "Refund without a receipt";
    public string Intro { get; init; } = "Find the items or add a free amount; the refund is recorded with a refund receipt.";
    public string Back { get; init; } = "Back";
    public string SearchLabel { get; init; } = "Find an item or scan it";
    public string NoMatches { get; init; } = "Nothing found.";
    public string AddFree { get; init; } = "Free amount";
    /// <summary>
    /// FreeLineName is the name for a line added through AddFree. It matches LineName in English,
    /// but the Russian table uses a different word for each.
    /// </summary>
    public string FreeLineName { get; init; } = "Item";
    public string Empty { get; init; } = "No items yet.";
    public string Method { get; init; } = "Refund by";
    public string Cash { get; init; } = "Cash";
    public string Card { get; init; } = "Card";
    public string CardHint { get; init; } = "Refund the card on the terminal.";
    public string Restock { get; init; } = "Return to stock";
    public string RestockHint { get; init; } = "The items go back to the stock count.";
    public string Reason { get; init; } = "Reason";
    public string Total { get; init; } = "Total";
    public string Confirm { get; init; } = "Refund";
    public string Cancel { get; init; } = "Cancel";
    public string SeniorNeeded { get; init; } = "A refund without a receipt needs a manager's approval.";
    public string ApproverNoRight { get; init; } = "The approver may not make refunds.";
    /// <summary>
    /// NoLocation, NoShift and Offline each name a condition the cashier has to meet before the
    /// refund can go ahead.
    /// </summary>
    public string NoLocation { get; init; } = "Pick the location first.";
    public string NoShift { get; init; } = "Open the cash shift first.";
    public string Offline { get; init; } = "No connection — the refund needs the server.";
    public string Failed { get; init; } = "The refund failed";
    /// <summary>
    /// The {amount} placeholder stays literal in both languages until a caller replaces it with the
    /// sum.
    /// </summary>
    public string Done { get; init; } = "Refunded {amount}";
    /// <summary>
    /// Incomplete differs from Failed: it reports a refund that was recorded even though some of
    /// its steps did not go through.
    /// </summary>
    public string Incomplete { get; init; } = "The refund was recorded, but not all its steps went through.";

    /// <summary>
    /// Only a locale whose GarvoraLanguage key is exactly "ru" gets the Russian table, and every
    /// other key falls back to English. A new language needs its own instance and its own branch
    /// here.
    /// </summary>
    public static RefundNoReceiptTexts ForLocale(string? locale) => GarvoraLanguage.Key(locale) == "ru" ? Ru : En;

    /// <summary>
    /// The English table is just the record's defaults, since a bare new() takes every initializer
    /// above.
    /// </summary>
    private static readonly RefundNoReceiptTexts En = new();

    /// <summary>
    /// Sets all 31 properties, so no English default appears on the Russian screen. A property
    /// added to the record needs a line here too, or it shows in English.
    /// </summary>
    private static readonly RefundNoReceiptTexts Ru = new()
    {
        Entry = "Возврат без чека",
        LineName = "Позиция",
        Qty = "Кол-во",
        Price = "Цена",
        Remove = "Убрать",
        Title = "Возврат без чека",
        Intro = "Найдите товары или добавьте свободную сумму; возврат проводится чеком возврата.",
        Back = "Назад",
        SearchLabel = "Найдите товар или отсканируйте его",
        NoMatches = "Ничего не найдено.",
        AddFree = "Свободная сумма",
        FreeLineName = "Товар",
        Empty = "Позиций пока нет.",
        Method = "Вернуть",
        Cash = "Наличными",
        Card = "На карту",
        CardHint = "Верните деньги на карту через терминал.",
        Restock = "Вернуть на склад",
        RestockHint = "Товар вернётся в остатки.",
        Reason = "Причина",
        Total = "Итого",
        Confirm = "Вернуть",
        Cancel = "Отмена",
        SeniorNeeded = "Для возврата без чека нужно подтверждение менеджера.",
        ApproverNoRight = "У подтверждающего нет права на возврат.",
        NoLocation = "Сначала выберите точку.",
        NoShift = "Сначала откройте кассовую смену.",
        Offline = "Нет связи — для возврата нужен сервер.",
        Failed = "Возврат не прошёл",
        Done = "Возвращено {amount}",
        Incomplete = "Возврат проведён, но не все его шаги прошли.",
    };
}
