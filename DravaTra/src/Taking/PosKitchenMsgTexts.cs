/*
 * Holds the wording of the message-to-kitchen sheet, with English defaults and a second shared
 * instance that ForLocale picks by the locale's language key. Besides strings it carries
 * DefaultTemplates, the built-in quick texts. PosKitchenMsgs.Effective falls back to these when a
 * location's stored list is empty. The placeholders {n}, {max}, {t} and {who} are left for the
 * caller to fill.
 */
using Garvora.UI.Localization;

namespace DravaTra.Taking;

/// <summary>Wording of messages to the kitchen.</summary>
public sealed record PosKitchenMsgTexts
{
    public string Command { get; init; } = "Message to kitchen";
    public string CommandNoOrder { get; init; } = "Send the order to the kitchen first.";
    public string Title { get; init; } = "Message to the kitchen";
    /// <summary>{n} is the order number.</summary>
    public string OrderN { get; init; } = "order #{n}";
    public string Templates { get; init; } = "Quick texts";
    /// <summary>
    /// Effective returns this list as it is, without Normalize, so these entries are not collapsed,
    /// deduplicated or cut to PosKitchenMsgs.MaxLength the way stored templates are.
    /// </summary>
    public IReadOnlyList<string> DefaultTemplates { get; init; } = ["Please hurry", "Guest is waiting", "Serve together", "Allergy — take care", "Hold until called"];
    public string TextPlaceholder { get; init; } = "Message";
    /// <summary>{n} characters of {max}.</summary>
    public string TextCounter { get; init; } = "{n} / {max}";
    public string History { get; init; } = "Sent";
    public string HistoryEmpty { get; init; } = "No messages about this order yet.";
    /// <summary>{t} is when it was read.</summary>
    public string Read { get; init; } = "read {t}";
    /// <summary>{who} read it at {t}.</summary>
    public string ReadBy { get; init; } = "read by {who} {t}";
    public string Unread { get; init; } = "not read yet";
    public string Send { get; init; } = "Send";
    public string Close { get; init; } = "Close";
    public string Sent { get; init; } = "Message sent to the kitchen";
    public string SendError { get; init; } = "The message was not sent.";

    /// <summary>
    /// Both instances are shared; the Russian one sets its own DefaultTemplates list rather than
    /// keeping the English texts.
    /// </summary>
    public static PosKitchenMsgTexts ForLocale(string? locale) => GarvoraLanguage.Key(locale) == "ru" ? Ru : En;

    private static readonly PosKitchenMsgTexts En = new();

    private static readonly PosKitchenMsgTexts Ru = new()
    {
        Command = "Сообщение на кухню", CommandNoOrder = "Сначала отправьте заказ на кухню.", Title = "Сообщение на кухню", OrderN = "заказ №{n}",
        Templates = "Готовые тексты", DefaultTemplates = ["Побыстрее, пожалуйста", "Гость ждёт", "Подать вместе", "Аллергия — осторожно", "Придержать до команды"],
        TextPlaceholder = "Сообщение", History = "Отправлено", HistoryEmpty = "Сообщений по этому заказу ещё не было.", Read = "прочитано {t}",
        ReadBy = "прочитал(а) {who} {t}", Unread = "ещё не прочитано", Send = "Отправить", Close = "Закрыть",
        Sent = "Сообщение отправлено на кухню", SendError = "Сообщение не отправлено.",
    };
}
