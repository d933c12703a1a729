/*
 * Holds the English and Russian wording of the recent-calls list and of starting a ticket from a
 * caller, as two shared immutable tables. ForLocale picks a table by UI language, and Fill puts
 * one value into a brace placeholder, such as the minute count from PosCaller.MinutesAgo into
 * MinutesAgo.
 */
using Garvora.UI.Localization;

namespace DravaTra.Service.LastCaller;

/// <summary>Wording of "last caller": the recent calls and starting a ticket from one.</summary>
public sealed record LastCallerTexts
{
    public string Cmd { get; init; } = "Last caller";
    public string Title { get; init; } = "Recent calls";
    public string DialogTitle { get; init; } = "Recent calls";
    public string Intro { get; init; } = "Start a pickup or a delivery for a caller; the last delivery address is filled in.";
    public string PcIntro { get; init; } = "Start a ticket for a caller.";
    public string Loading { get; init; } = "Loading calls…";
    public string LoadFailed { get; init; } = "Could not load the calls";
    public string Retry { get; init; } = "Try again";
    public string Empty { get; init; } = "No calls yet";
    public string NoJournal { get; init; } = "This location keeps no call journal: connect the telephony first";
    public string Offline { get; init; } = "Calls need a connection";
    /// <summary>
    /// PosCaller.MinutesAgo truncates to whole minutes, so a call 90 seconds old gives 1 and
    /// Fill(MinutesAgo, "n", "1") reads "1 min ago". A start time ahead of our clock gives 0.
    /// </summary>
    public string JustNow { get; init; } = "just now";

    /// <summary>{n} is whole minutes.</summary>
    public string MinutesAgo { get; init; } = "{n} min ago";

    /// <summary>{line} is the phone line.</summary>
    public string Line { get; init; } = "line {line}";

    /// <summary>{n} is the caller's order count.</summary>
    public string OrdersCount { get; init; } = "{n} orders";
    public string FirstCall { get; init; } = "first call";

    /// <summary>{name} is who took the call.</summary>
    public string TakenBy { get; init; } = "taken by {name}";
    /// <summary>
    /// PosCaller.Candidates treats a call as live only while it has no end time and started less
    /// than LiveLimit (one hour) ago, so a call whose hang-up was missed stops counting as live
    /// after an hour.
    /// </summary>
    public string Live { get; init; } = "On the line";
    public string Ordered { get; init; } = "Ordered";
    /// <summary>
    /// PosCaller.Modes puts ModePickup first when the register switches order types and ModeAttach
    /// first otherwise. It adds ModeDelivery second only when the location delivers.
    /// </summary>
    public string ModePickup { get; init; } = "Pickup";
    public string ModeDelivery { get; init; } = "Delivery";
    public string ModeAttach { get; init; } = "New ticket";
    public string ReplaceTitle { get; init; } = "Replace the ticket?";
    public string ReplaceConfirm { get; init; } = "The ticket has items. Start a new one for the caller instead?";
    public string ReplaceOk { get; init; } = "New ticket";

    /// <summary>{name} is the caller (or the masked number).</summary>
    public string StartedToast { get; init; } = "Ticket started for {name}";
    public string NoAddressToast { get; init; } = "Delivery started: no earlier address for this number";
    public string Close { get; init; } = "Close";

    /// <summary>Replaces one <c>{key}</c> placeholder (ordinal).</summary>
    public static string Fill(string template, string key, string value) =>
        template.Replace("{" + key + "}", value, StringComparison.Ordinal);

    /// <summary>The table for a UI locale; English for anything but Russian.</summary>
    public static LastCallerTexts ForLocale(string? locale) => GarvoraLanguage.Key(locale) == "ru" ? Ru : En;

    /// <summary>
    /// Built from the defaults alone, so a property that Ru leaves unset would show this English
    /// text.
    /// </summary>
    private static readonly LastCallerTexts En = new();

    /// <summary>
    /// Sets each property and keeps the English placeholder keys ({n}, {line}, {name}) with the
    /// words moved around them. Fill matches keys by exact text, so a translated or misspelt key
    /// would leave the template unchanged.
    /// </summary>
    private static readonly LastCallerTexts Ru = new()
    {
        Cmd = "Последний звонок", Title = "Последние звонки", DialogTitle = "Последние звонки",
        Intro = "Начните самовывоз или доставку для позвонившего; адрес прошлой доставки подставится.",
        PcIntro = "Начните чек для позвонившего.", Loading = "Загружаю звонки…", LoadFailed = "Не удалось загрузить звонки",
        Retry = "Повторить", Empty = "Звонков пока нет", NoJournal = "Точка не ведёт журнал звонков: сначала подключите телефонию",
        Offline = "Для звонков нужна связь", JustNow = "только что", MinutesAgo = "{n} мин назад", Line = "линия {line}",
        OrdersCount = "заказов: {n}", FirstCall = "первый звонок", TakenBy = "принял(а) {name}", Live = "На линии",
        Ordered = "Заказал(а)", ModePickup = "Самовывоз", ModeDelivery = "Доставка", ModeAttach = "Новый чек",
        ReplaceTitle = "Заменить чек?", ReplaceConfirm = "В чеке есть позиции. Начать вместо него новый для позвонившего?",
        ReplaceOk = "Новый чек", StartedToast = "Чек начат для {name}",
        NoAddressToast = "Доставка начата: прошлого адреса для этого номера нет", Close = "Закрыть",
    };
}
