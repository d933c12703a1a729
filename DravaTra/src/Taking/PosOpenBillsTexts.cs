/*
 * Holds the open-bills list's search wording and the per-table minute counters as one shared
 * English set and one Russian set. ForLocale returns the Russian set only when the language key is
 * ru.
 */
using Garvora.UI.Localization;

namespace DravaTra.Taking;

/// <summary>Wording of the open-bills list: its search and the table clock.</summary>
public sealed record PosOpenBillsTexts
{
    public string Search { get; init; } = "Find a bill: number, table, name";
    public string Clear { get; init; } = "Clear";
    public string Nothing { get; init; } = "No bill matches the search.";
    /// <summary>{n} is minutes.</summary>
    public string OpenFor { get; init; } = "Open {n} min";
    /// <summary>
    /// {n} is minutes here too. This text counts time since the bill last changed, while OpenFor
    /// counts time since it opened.
    /// </summary>
    public string IdleFor { get; init; } = "no change for {n} min";

    public static PosOpenBillsTexts ForLocale(string? locale) => GarvoraLanguage.Key(locale) == "ru" ? Ru : En;

    private static readonly PosOpenBillsTexts En = new();

    private static readonly PosOpenBillsTexts Ru = new()
    {
        Search = "Найти счёт: номер, стол, имя", Clear = "Очистить", Nothing = "Ни один счёт не подходит под поиск.",
        OpenFor = "Открыт {n} мин", IdleFor = "без изменений {n} мин",
    };
}
