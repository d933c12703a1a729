/*
 * Holds the sticky-size command's and dialog's wording as an immutable record with one shared
 * English and one shared Russian instance, chosen by the locale's language key. Templates such as
 * CmdArmed carry a {v} placeholder that Fill substitutes.
 */
using Garvora.UI.Localization;

namespace DravaTra.Controller;

/// <summary>Wording of the sticky variant: a size or option armed once and applied to every next item.</summary>
public sealed record PosStickyVariantTexts
{
    public string Cmd { get; init; } = "Sticky size";

    /// <summary>{v} is the armed variant.</summary>
    public string CmdArmed { get; init; } = "Size: {v}";
    public string CmdHint { get; init; } = "Pick a size that every next item gets";
    public string CmdArmedHint { get; init; } = "Tap to change or clear the sticky size";
    public string Title { get; init; } = "Sticky size";
    public string Body { get; init; } = "The chosen size is added to each item you tap until you clear it.";
    public string None { get; init; } = "No sizes in this menu yet — type one below.";
    public string Custom { get; init; } = "Own size";
    public string CustomAdd { get; init; } = "Add";
    public string Apply { get; init; } = "Apply";
    public string Cancel { get; init; } = "Cancel";

    /// <summary>
    /// Substitution is delegated to MoneyTexts.Fill, so these templates are filled the same way as
    /// the money texts.
    /// </summary>
    public static string Fill(string template, string key, string value) => DravaTra.Money.MoneyTexts.Fill(template, key, value);

    /// <summary>
    /// Each call returns one of two static instances, not a new record. Init-only properties keep
    /// those instances from changing, while with-expressions can still derive copies.
    /// </summary>
    public static PosStickyVariantTexts ForLocale(string? locale) => GarvoraLanguage.Key(locale) == "ru" ? Ru : En;

    /// <summary>
    /// The English instance takes every property default unchanged.
    /// </summary>
    private static readonly PosStickyVariantTexts En = new();

    /// <summary>
    /// The Russian instance sets all eleven properties, so no English default shows in the Russian
    /// dialog.
    /// </summary>
    private static readonly PosStickyVariantTexts Ru = new()
    {
        Cmd = "Размер для всех",
        CmdArmed = "Размер: {v}",
        CmdHint = "Выберите размер, который получит каждая следующая позиция",
        CmdArmedHint = "Нажмите, чтобы сменить или снять размер",
        Title = "Размер для всех",
        Body = "Выбранный размер добавляется к каждой позиции, пока вы его не снимете.",
        None = "В меню нет размеров — введите свой ниже.",
        Custom = "Свой размер",
        CustomAdd = "Добавить",
        Apply = "Применить",
        Cancel = "Отмена",
    };
}
