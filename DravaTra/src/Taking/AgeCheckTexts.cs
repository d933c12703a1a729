/*
 * Holds the age-check wording as init-only text in English and Russian, picks one set by locale,
 * and fills the `{key}` placeholders in the chosen strings through the money texts' fill routine.
 */
using Garvora.UI.Localization;

namespace DravaTra.Taking;

/// <summary>Wording of the age check for restricted items (alcohol, tobacco).</summary>
public sealed record AgeCheckTexts
{
    public string Title { get; init; } = "Age check";
    /// <summary>{age} is the minimum age.</summary>
    public string Subtitle { get; init; } = "These items are sold from {age}.";
    public string ItemsLabel { get; init; } = "Items";
    /// <summary>
    /// Takes the same `{age}` placeholder as the subtitle.
    /// </summary>
    public string ConfirmId { get; init; } = "ID checked, {age}+";
    public string BirthDate { get; init; } = "Date of birth";
    /// <summary>
    /// Shows the same day-month-year order that the invalid-date message asks for.
    /// </summary>
    public string BirthDatePlaceholder { get; init; } = "DD.MM.YYYY";
    public string BirthDateHint { get; init; } = "From the guest's ID.";
    public string BirthDateInvalid { get; init; } = "Type a real date as DD.MM.YYYY.";
    public string ConfirmBirthDate { get; init; } = "Check the date";
    /// <summary>{years} is the guest's age.</summary>
    public string AgeOk { get; init; } = "{years} years — allowed";
    /// <summary>
    /// Needs both `{years}` and `{age}` filled, so callers pass two pairs to the params overload.
    /// </summary>
    public string AgeUnder { get; init; } = "{years} years — under {age}, not allowed";
    public string Refuse { get; init; } = "Refuse sale";
    public string Later { get; init; } = "Later";

    /// <summary>
    /// Passes one replacement to the money texts' fill, so keys here are filled the same way as
    /// there.
    /// </summary>
    public static string Fill(string template, string key, string value) => DravaTra.Money.MoneyTexts.Fill(template, key, value);

    /// <summary>Fills each <c>{key}</c> with its value in invariant form (ages, counts).</summary>
    public static string Fill(string template, params (string Key, object Value)[] parts) =>
        parts.Aggregate(template, (t, p) => Fill(t, p.Key, Convert.ToString(p.Value, System.Globalization.CultureInfo.InvariantCulture) ?? ""));

    /// <summary>
    /// Only a locale whose language key is "ru" gets Russian; every other key falls back to
    /// English.
    /// </summary>
    public static AgeCheckTexts For(string? locale) => GarvoraLanguage.Key(locale) == "ru" ? Ru : En;

    /// <summary>
    /// The English set is just the property defaults.
    /// </summary>
    private static readonly AgeCheckTexts En = new();

    /// <summary>
    /// Any property not set here keeps its English default.
    /// </summary>
    private static readonly AgeCheckTexts Ru = new()
    {
        Title = "Проверка возраста", Subtitle = "Эти товары продаются с {age} лет.", ItemsLabel = "Товары", ConfirmId = "Документ проверен, {age}+",
        BirthDate = "Дата рождения", BirthDatePlaceholder = "ДД.ММ.ГГГГ", BirthDateHint = "Из документа гостя.",
        BirthDateInvalid = "Введите настоящую дату в виде ДД.ММ.ГГГГ.", ConfirmBirthDate = "Проверить дату", AgeOk = "{years} лет — можно",
        AgeUnder = "{years} лет — младше {age}, нельзя", Refuse = "Отказать в продаже", Later = "Позже",
    };
}
