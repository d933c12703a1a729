/*
 * Holds the variant picker's wording as init-only record properties, with English as the defaults.
 * ForLocale picks one of two shared instances, Russian when the language key is "ru" and English
 * otherwise. Templates carrying a {name} placeholder are completed with Fill.
 */
using Garvora.UI.Localization;

namespace DravaTra.Catalog;

/// <summary>Wording of the variant (SKU) picker that changes a line's size or colour.</summary>
public sealed record PosSkuPickTexts
{
    public string Command { get; init; } = "Change variant";
    public string CommandNoMatrix { get; init; } = "This item has no variants";
    public string CommandLocked { get; init; } = "The line is already sent and cannot be changed";
    public string TitleChange { get; init; } = "Change variant";

    /// <summary>{name} is the item.</summary>
    public string IntroChange { get; init; } = "Pick another variant of {name}.";
    public string NoVariants { get; init; } = "No variants are on sale.";
    public string Current { get; init; } = "current";
    public string Cancel { get; init; } = "Cancel";

    /// <summary>{name} is the new variant.</summary>
    public string Changed { get; init; } = "Changed to {name}";
    public string LineNotEditable { get; init; } = "This line can no longer be changed.";
    public string LoadFailed { get; init; } = "Could not load the variants. Try again.";

    /// <summary>
    /// Replaces every occurrence of the placeholder, matched ordinally. A template without it comes
    /// back unchanged; for example, Fill(Changed, "name", "Large") gives "Changed to Large".
    /// </summary>
    public static string Fill(string template, string key, string value) =>
        template.Replace("{" + key + "}", value, StringComparison.Ordinal);

    /// <summary>
    /// A locale with any key other than "ru" gets the English texts.
    /// </summary>
    public static PosSkuPickTexts ForLocale(string? locale) => GarvoraLanguage.Key(locale) == "ru" ? Ru : En;

    /// <summary>
    /// Both instances are shared by every caller. Init-only properties keep them from being
    /// changed, and a caller wanting tweaks takes a copy with `with`.
    /// </summary>
    private static readonly PosSkuPickTexts En = new();

    /// <summary>
    /// Sets all eleven properties. A property added to the record but not set here would show its
    /// English default in Russian.
    /// </summary>
    private static readonly PosSkuPickTexts Ru = new()
    {
        Command = "Сменить вариант",
        CommandNoMatrix = "У позиции нет вариантов",
        CommandLocked = "Позиция уже отправлена и не меняется",
        TitleChange = "Сменить вариант",
        IntroChange = "Выберите другой вариант: {name}.",
        NoVariants = "Нет вариантов в продаже.",
        Current = "сейчас",
        Cancel = "Отмена",
        Changed = "Заменено на {name}",
        LineNotEditable = "Эту позицию уже нельзя изменить.",
        LoadFailed = "Не удалось загрузить варианты. Повторите.",
    };
}
