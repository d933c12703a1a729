/*
 * Holds the cash counting grid's labels and messages, one record per language, with English as the
 * property defaults and Russian as a second instance; ForLocale picks between them and Fill
 * replaces the {n} and {cur} placeholders.
 */
using DravaTra.Money;

namespace DravaTra.ShiftClose;

/// <summary>Words of the cash counting grid. English by default; Russian built in.</summary>
public sealed record CashCountTexts
{
    /// <summary>
    /// Ru sets every one of these properties, so a Russian locale never falls back to an English
    /// word.
    /// </summary>
    public string ByDenomination { get; init; } = "Count by denomination";
    public string Manual { get; init; } = "Type the sum";
    public string Bills { get; init; } = "Banknotes";
    public string Coins { get; init; } = "Coins";
    public string Rest { get; init; } = "Other cash";
    public string RestHint { get; init; } = "Anything not counted above, as one sum.";
    public string Total { get; init; } = "Total";
    public string Clear { get; init; } = "Clear";
    /// <summary>
    /// The rule it states is CashCounting.ParseCount's: digits only, with no sign, separator or
    /// fraction, and at most 999 999.
    /// </summary>
    public string Invalid { get; init; } = "Counts must be whole numbers.";
    public string Plus { get; init; } = "One more";
    public string Minus { get; init; } = "One less";
    /// <summary>{n}: the denomination.</summary>
    public string CountAria { get; init; } = "Count of {n}";
    /// <summary>{cur}: the currency.</summary>
    public string NoTable { get; init; } = "There is no denomination table for {cur}: type the sum.";

    private static readonly CashCountTexts En = new();

    private static readonly CashCountTexts Ru = new()
    {
        ByDenomination = "Пересчёт по номиналам", Manual = "Ввести суммой", Bills = "Купюры", Coins = "Монеты", Rest = "Прочие наличные",
        RestHint = "Всё, что не посчитано выше, одной суммой.", Total = "Итого", Clear = "Очистить",
        Invalid = "Количество — целое число.", Plus = "Ещё одна", Minus = "На одну меньше", CountAria = "Количество {n}",
        NoTable = "Для {cur} нет таблицы номиналов: введите сумму.",
    };

    /// <summary>
    /// Both instances are shared statics, and the properties are init-only, so a caller that wants
    /// other words takes a copy with a with-expression.
    /// </summary>
    public static CashCountTexts ForLocale(string? locale) => MoneyTexts.IsRu(locale) ? Ru : En;

    public static string Fill(string template, string key, string value) => MoneyTexts.Fill(template, key, value);
}
