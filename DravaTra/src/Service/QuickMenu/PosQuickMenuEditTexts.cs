/*
 * Holds the strings of the quick-menu editor in a record with English defaults and a Russian
 * instance that sets all six. ForLocale returns Ru when MoneyTexts.IsRu accepts the locale,
 * otherwise En.
 */
using DravaTra.Money;

namespace DravaTra.Service.QuickMenu;

/// <summary>Texts of the quick-menu editor. English by default; Russian built in.</summary>
public sealed record PosQuickMenuEditTexts
{
    public string QmEditTitle { get; init; } = "Edit quick menu";
    public string SearchPlaceholder { get; init; } = "Find an item";
    public string ApDone { get; init; } = "Done";
    /// <summary>
    /// Shown when the chosen tab already holds as many entries as a tab may keep.
    /// </summary>
    public string QmMaxReached { get; init; } = "This tab is full: take an item out to add another.";
    public string NothingFound { get; init; } = "Nothing found.";
    /// <summary>
    /// Shown when the quick menu could not be written.
    /// </summary>
    public string TileOrderSaveError { get; init; } = "The quick menu was not saved.";

    public static PosQuickMenuEditTexts En { get; } = new();

    public static PosQuickMenuEditTexts Ru { get; } = new()
    {
        QmEditTitle = "Быстрое меню", SearchPlaceholder = "Найти товар", ApDone = "Готово",
        QmMaxReached = "Вкладка заполнена: уберите товар, чтобы добавить другой.", NothingFound = "Ничего не найдено.",
        TileOrderSaveError = "Быстрое меню не сохранилось.",
    };

    public static PosQuickMenuEditTexts ForLocale(string? locale) => MoneyTexts.IsRu(locale) ? Ru : En;
}
