/*
 * Holds the English and Russian wording for calling orders on the queue board, as two shared
 * immutable tables chosen by ForLocale. Templates with {n} are completed through Fill. Ru sets
 * every property, so none falls back to English.
 */
using Garvora.UI.Localization;

namespace DravaTra.Service.OrderReady;

/// <summary>Wording of calling ready orders: the command, the dialog, the board and the toasts.</summary>
public sealed record PosOrderReadyTexts
{
    public string Cmd { get; init; } = "Call order";
    public string CmdHint { get; init; } = "Call a ready order on the queue board";
    public string Title { get; init; } = "Call a ready order";
    public string NumberLabel { get; init; } = "Order number";
    public string Call { get; init; } = "Call";
    public string CallAgain { get; init; } = "Call again";
    /// <summary>
    /// PosOrderReady.ReadySignal gives no patch for a cancelled, completed or closed order. It also
    /// gives none for an order that is already ready with no line still waiting.
    /// </summary>
    public string ReadyAndCall { get; init; } = "Ready and call";
    /// <summary>
    /// PosOrderReady.NormalizeNumber gives null when nothing callable is left: "#0042" becomes
    /// "42", while "000", an empty entry and a nine-character entry all become null.
    /// </summary>
    public string BadNumber { get; init; } = "Enter the order number";
    public string Offline { get; init; } = "The call did not go out: no connection";

    /// <summary>{n} is the number called.</summary>
    public string CalledToast { get; init; } = "Number {n} called";
    public string ReadyToast { get; init; } = "Order {n} is ready and called";
    public string ReadyFailed { get; init; } = "Could not mark order {n} ready";
    /// <summary>
    /// These two groups match PosCallState.Ready and PosCallState.Preparing, which
    /// PosOrderReady.Callable sets from whether the normalized status is "ready".
    /// </summary>
    public string GroupReady { get; init; } = "Ready";
    public string GroupPreparing { get; init; } = "Preparing";
    public string Empty { get; init; } = "No orders to call";
    public string Loading { get; init; } = "Loading the board…";
    public string BoardHint { get; init; } = "The number shows on the queue board and is announced.";
    /// <summary>
    /// PosOrderReady.BoardOf reads queueBoard.enabled from the location settings, and missing,
    /// non-boolean or unparsable settings count as off. PosOrderReady.IntegrationsUrl builds the
    /// address for the setup link.
    /// </summary>
    public string BoardOff { get; init; } = "The queue board is off at this location: numbers are not shown to guests";
    public string BoardOffLink { get; init; } = "Set up the board";
    public string Close { get; init; } = "Close";

    /// <summary>Replaces one <c>{key}</c> placeholder (ordinal).</summary>
    public static string Fill(string template, string key, string value) =>
        template.Replace("{" + key + "}", value, StringComparison.Ordinal);

    /// <summary>The table for a UI locale; English for anything but Russian.</summary>
    public static PosOrderReadyTexts ForLocale(string? locale) => GarvoraLanguage.Key(locale) == "ru" ? Ru : En;

    private static readonly PosOrderReadyTexts En = new();

    private static readonly PosOrderReadyTexts Ru = new()
    {
        Cmd = "Вызвать заказ", CmdHint = "Вызвать готовый заказ на табло очереди", Title = "Вызов готового заказа",
        NumberLabel = "Номер заказа", Call = "Вызвать", CallAgain = "Вызвать снова", ReadyAndCall = "Готов и вызвать",
        BadNumber = "Введите номер заказа", Offline = "Вызов не ушёл: нет связи", CalledToast = "Номер {n} вызван",
        ReadyToast = "Заказ {n} готов и вызван", ReadyFailed = "Не удалось отметить заказ {n} готовым",
        GroupReady = "Готовы", GroupPreparing = "Готовятся", Empty = "Заказов к вызову нет", Loading = "Загружаю табло…",
        BoardHint = "Номер появится на табло очереди и прозвучит.",
        BoardOff = "Табло очереди на этой точке выключено: гости не видят номера", BoardOffLink = "Настроить табло", Close = "Закрыть",
    };
}
