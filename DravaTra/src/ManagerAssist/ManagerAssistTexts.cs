/*
 * Holds the manager-call wording as init-only properties whose defaults are the English texts. The
 * Russian and Georgian instances override all seven in their initializers, and ForLocale returns
 * one of the three shared instances by language.
 */
namespace DravaTra.ManagerAssist;

/// <summary>The manager-call wording: English by default, Russian and Georgian.</summary>
public sealed class ManagerAssistTexts
{
    public string Assist { get; init; } = "Call a manager";
    public string CooldownHint { get; init; } = "Manager called — wait a minute";
    public string Message { get; init; } = "A cashier needs a manager at the register";
    /// <summary><c>{n}</c>: how many were notified.</summary>
    public string Sent { get; init; } = "Manager called ({n} notified)";
    public string Nobody { get; init; } = "No manager is on shift";
    public string Offline { get; init; } = "No connection — the manager was not called";
    public string Failed { get; init; } = "Could not call a manager";

    /// <summary>
    /// Built with no initializer, so it carries exactly the property defaults.
    /// </summary>
    private static readonly ManagerAssistTexts En = new();

    private static readonly ManagerAssistTexts Ru = new()
    {
        Assist = "Позвать менеджера", CooldownHint = "Менеджер вызван — подождите минуту",
        Message = "Кассиру нужен менеджер", Sent = "Менеджер вызван (уведомлено: {n})", Nobody = "Менеджеров на смене нет",
        Offline = "Нет связи — менеджер не вызван", Failed = "Не удалось позвать менеджера",
    };

    /// <summary>
    /// Like the other two, Sent here keeps the {n} placeholder so Fill can put in the number of
    /// people notified.
    /// </summary>
    private static readonly ManagerAssistTexts Ka = new()
    {
        Assist = "მენეჯერის გამოძახება", CooldownHint = "მენეჯერი გამოძახებულია — დაელოდეთ წუთს",
        Message = "მოლარეს მენეჯერი სჭირდება", Sent = "მენეჯერი გამოძახებულია ({n} შეტყობინება)", Nobody = "ცვლაში მენეჯერი არ არის",
        Offline = "კავშირი არ არის — მენეჯერი არ გამოძახებულა", Failed = "მენეჯერის გამოძახება ვერ მოხერხდა",
    };

    /// <summary>
    /// Only the part before the first dash or underscore counts: "ru-RU" gives Ru, "ka_GE" gives
    /// Ka, null reads as "en", and an empty or unknown language falls back to English.
    /// </summary>
    public static ManagerAssistTexts ForLocale(string? locale) =>
        (locale ?? "en").Split('-', '_')[0].ToLowerInvariant() switch { "ru" => Ru, "ka" => Ka, _ => En };

    /// <summary>Fills <c>{key}</c> in <paramref name="template"/>.</summary>
    public static string Fill(string template, string key, string value) => template.Replace("{" + key + "}", value, StringComparison.Ordinal);
}
