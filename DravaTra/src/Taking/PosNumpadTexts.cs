/*
 * Holds the keypad's wording. FieldName puts the focused field's name into FieldTemplate, and For
 * returns one of two shared instances chosen by the locale's language key.
 */
using Garvora.UI.Localization;

namespace DravaTra.Taking;

/// <summary>Wording of the quantity keypad.</summary>
public sealed record PosNumpadTexts
{
    public string Title { get; init; } = "Keypad";
    public string Hide { get; init; } = "Hide keypad";
    public string CodeHint { get; init; } = "Type a code or a count, then × or Enter";
    /// <summary>{field} is the focused field's name.</summary>
    public string FieldTemplate { get; init; } = "Entering: {field}";

    /// <summary>
    /// Only "{field}" is replaced, ordinally, so field "Qty" gives "Entering: Qty". A template
    /// without the slot comes back unchanged.
    /// </summary>
    public string FieldName(string field) => FieldTemplate.Replace("{field}", field, StringComparison.Ordinal);

    public static PosNumpadTexts For(string? locale) => GarvoraLanguage.Key(locale) == "ru" ? Ru : En;

    private static readonly PosNumpadTexts En = new();

    private static readonly PosNumpadTexts Ru = new()
    {
        Title = "Клавиатура",
        Hide = "Скрыть клавиатуру",
        CodeHint = "Введите код или количество, затем × или Enter",
        FieldTemplate = "Ввод: {field}",
    };
}
