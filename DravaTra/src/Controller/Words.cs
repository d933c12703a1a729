/*
 * Builds the controller's error and status messages. Each method returns Russian when the locale's
 * language key is "ru" and English otherwise, with names and counts interpolated straight into the
 * text.
 */
using Garvora.UI.Localization;

namespace DravaTra.Controller;

/// <summary>The controller's own messages (errors it puts on the ticket), in English or Russian.</summary>
internal static class Words
{
    /// <summary>
    /// Every method branches on this one check; no other language is handled.
    /// </summary>
    private static bool Ru(string? locale) => GarvoraLanguage.Key(locale) == "ru";

    /// <summary>
    /// The item name goes in guillemets in Russian and in curly quotes in English.
    /// </summary>
    public static string Unavailable(string? locale, string name) =>
        Ru(locale) ? $"«{name}» сейчас не продаётся" : $"“{name}” is not sold now";

    public static string ChooseOption(string? locale, string group) =>
        Ru(locale) ? $"Выберите: {group}" : $"Choose: {group}";

    public static string ComboIncomplete(string? locale) =>
        Ru(locale) ? "В наборе выбраны не все позиции" : "Not every part of the combo is chosen";

    public static string NothingToSend(string? locale) =>
        Ru(locale) ? "В чеке нет новых позиций" : "The ticket has no new lines";

    public static string Offline(string? locale) =>
        Ru(locale) ? "Нет связи с сервером" : "No connection to the server";

    /// <summary>
    /// Only the prefix is localized; detail is appended exactly as given.
    /// </summary>
    public static string SendFailed(string? locale, string detail) =>
        (Ru(locale) ? "Заказ не отправлен: " : "The order was not sent: ") + detail;

    public static string DiscountTooHigh(string? locale) =>
        Ru(locale) ? "Скидка больше суммы чека" : "The discount is more than the ticket";

    public static string DiscountNoLines(string? locale) =>
        Ru(locale) ? "В чеке нет позиций для скидки" : "The ticket has no lines to discount";

    public static string AgeRefused(string? locale, int lines) =>
        Ru(locale) ? $"Продажа по возрасту отклонена: убрано позиций — {lines}" : $"Age-restricted sale refused: {lines} line(s) removed";

    /// <summary>
    /// For example, age 18 gives "Age confirmed (18+)".
    /// </summary>
    public static string AgeConfirmed(string? locale, int age) =>
        Ru(locale) ? $"Возраст подтверждён ({age}+)" : $"Age confirmed ({age}+)";

    public static string AgePending(string? locale) =>
        Ru(locale) ? "Сначала подтвердите возраст покупателя" : "Confirm the guest's age first";

    public static string Detached(string? locale) =>
        Ru(locale) ? "Гость откреплён" : "Guest removed from the ticket";

    public static string SendLinesFirst(string? locale) =>
        Ru(locale) ? "Сначала отправьте новые позиции: чек печатается по всему заказу" : "Send the new lines first: the receipt prints the whole order";
}
