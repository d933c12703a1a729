/*
 * Holds the user-facing strings of network stock and reservations as init-only properties, with a
 * shared English instance and a Russian one that ForLocale picks between. Templates carry named
 * placeholders in braces, such as {qty}, {place} or {n}. PosStockReserve.Fill replaces them with
 * values, so the keys passed at each call must match the braces written here.
 */
using DravaTra.Money;

namespace DravaTra.Service.StockReserve;

/// <summary>Texts of network stock and reservations. English by default; Russian built in.</summary>
public sealed record PosStockReserveTexts
{
    public string CmdNetwork { get; init; } = "Stock at locations";
    public string CmdReserve { get; init; } = "Reservations";
    public string HintNoLine { get; init; } = "Select an item on the ticket first.";
    public string TitleStock { get; init; } = "Stock at locations";
    public string TitleReserve { get; init; } = "Reserve for a customer";
    public string TitleList { get; init; } = "Reservations";
    public string TabStock { get; init; } = "Stock";
    public string TabReserve { get; init; } = "Reserve";
    public string TabList { get; init; } = "Reservations";
    public string Loading { get; init; } = "Loading…";
    public string Unavailable { get; init; } = "Network stock is not available for this account.";
    public string LoadError { get; init; } = "Could not load.";
    public string Retry { get; init; } = "Retry";
    public string Refresh { get; init; } = "Refresh";
    public string Close { get; init; } = "Close";
    public string Untracked { get; init; } = "This item's stock is not counted.";
    public string Here { get; init; } = "here";
    public string ColStock { get; init; } = "In stock";
    public string ColReserved { get; init; } = "Reserved";
    public string ColAvailable { get; init; } = "Free";
    public string ReserveAt { get; init; } = "Reserve";
    public string Nowhere { get; init; } = "No location has it free.";
    public string Place { get; init; } = "Where";
    public string AvailableHint { get; init; } = "Free to reserve: {qty}";
    public string Transfer { get; init; } = "Bring it here";
    public string TransferHint { get; init; } = "{place} sends it here; the customer picks it up here.";
    public string PickupThere { get; init; } = "The customer picks it up at {place}.";
    public string Quantity { get; init; } = "Quantity";
    public string CustomerName { get; init; } = "Customer name";
    public string CustomerPhone { get; init; } = "Phone";
    /// <summary>
    /// The label shows the same yyyy-mm-dd shape that Validate, Due and the other day helpers parse
    /// with the invariant culture, so a date typed in the interface language's own format is
    /// rejected as an Until problem.
    /// </summary>
    public string Until { get; init; } = "Hold until (yyyy-mm-dd)";
    public string UntilHint { get; init; } = "After this day the goods go back on sale.";
    public string Note { get; init; } = "Note";
    public string Submit { get; init; } = "Reserve";
    public string ReservedToast { get; init; } = "Reserved for {name} until {date} at {place}.";
    public string TransferToast { get; init; } = "{place} is asked to send it.";
    public string ErrPlace { get; init; } = "Pick a location.";
    /// <summary>
    /// ParseQty turns text that is not a number into 0, so a mistyped quantity also fails the
    /// above-zero check and shows this message.
    /// </summary>
    public string ErrQty { get; init; } = "Enter a quantity above zero.";
    /// <summary>
    /// Chosen when Validate is given an available amount and the quantity exceeds it; with a null
    /// available this check is skipped.
    /// </summary>
    public string ErrMoreThanFree { get; init; } = "That is more than is free there.";
    public string ErrName { get; init; } = "Enter the customer's name.";
    /// <summary>
    /// ErrorText falls back to this for PosReserveProblem.Until and for any value it does not list.
    /// That covers an unparseable day, an unparseable today, or a day before today.
    /// </summary>
    public string ErrUntil { get; init; } = "Enter a day from today on, as yyyy-mm-dd.";
    /// <summary>
    /// ErrorText fills {n} with MaxDays in the current culture, so the English text reads "A
    /// reservation is held at most 30 days."
    /// </summary>
    public string ErrTooLong { get; init; } = "A reservation is held at most {n} days.";
    public string ErrShort { get; init; } = "Not enough free: {qty}.";
    public string ErrUntracked { get; init; } = "This item's stock is not counted, so it cannot be reserved.";
    public string ErrTooMany { get; init; } = "Too many reservations for this item.";
    public string ErrSave { get; init; } = "Not saved. Try again.";
    public string ListEmpty { get; init; } = "No open reservations.";
    /// <summary>
    /// GroupHere, GroupToSend and GroupMine head the three lists PosStockReserve.Group returns, in
    /// that order: picked up here, held here and still to send, and the rest.
    /// </summary>
    public string GroupHere { get; init; } = "Picked up here";
    public string GroupToSend { get; init; } = "To send";
    public string GroupMine { get; init; } = "Picked up elsewhere";
    /// <summary>
    /// Also the yes button of the guard's question, so the same word both links the reservation to
    /// the ticket and lets the checkout go on.
    /// </summary>
    public string HandOver { get; init; } = "Hand over";
    public string HandOverFailed { get; init; } = "The item could not be put on the ticket.";
    public string HandedToast { get; init; } = "{item} for {name} is on the ticket; paying closes the reservation.";
    public string Release { get; init; } = "Release";
    public string ConfirmRelease { get; init; } = "Release {item} held for {name}? It goes back on sale.";
    public string ReleasedToast { get; init; } = "The reservation is released.";
    public string MarkSent { get; init; } = "Sent";
    public string ConfirmSent { get; init; } = "Mark {item} as sent to {place}?";
    public string SentToast { get; init; } = "Marked as sent to {place}.";
    public string OpenTransfer { get; init; } = "Transfer";
    public string StatusSent { get; init; } = "on its way";
    public string StatusRequested { get; init; } = "transfer asked";
    public string StatusPickup { get; init; } = "pick up at {place}";
    public string FromPlace { get; init; } = "from {place}";
    public string ToPlace { get; init; } = "to {place}";
    /// <summary>
    /// Due picks among these by the days between today and the end: below 0 is overdue, 0 is today,
    /// 1 is tomorrow, and more fills {n}. For example, a hold ending three days from today gives "3
    /// days left".
    /// </summary>
    public string DueOverdue { get; init; } = "overdue";
    public string DueToday { get; init; } = "ends today";
    public string DueTomorrow { get; init; } = "ends tomorrow";
    public string DueDays { get; init; } = "{n} days left";
    /// <summary>
    /// Titles both the guard's question and its closing notice.
    /// </summary>
    public string GuardTitle { get; init; } = "Reserved goods";
    /// <summary>
    /// GuardAsync fills {item} with the name of the first ticket line for the SKU and {name} with
    /// the reservation's customer. {qty} and {date} come from the reservation's quantity and end
    /// day, passed through the caller's formatters.
    /// </summary>
    public string GuardAsk { get; init; } = "{item} × {qty} is held for {name} until {date}. Is this sale that customer's?";
    /// <summary>
    /// The no answer: choosing it ends GuardAsync with false, so the checkout stops and nothing
    /// further is linked.
    /// </summary>
    public string GuardStop { get; init; } = "No, stop";
    /// <summary>
    /// Shown when the ticket still wants more than is free after the cashier's hand-overs; {qty} is
    /// the free amount, never below zero. For example, 2 free plus a linked reservation of 1,
    /// against 5 wanted, shows 3.
    /// </summary>
    public string GuardShort { get; init; } = "Not enough {item} free: {qty}. The rest is reserved.";
    /// <summary>
    /// Matches OnPaidAsync returning false: a link whose fulfil call failed is not removed and
    /// stays in the guard.
    /// </summary>
    public string FulfilFailed { get; init; } = "The reservation was not closed: close it in the reservations list.";

    /// <summary>
    /// Shared instance; because the properties are init-only, a variant made with a with expression
    /// leaves this one unchanged.
    /// </summary>
    public static PosStockReserveTexts En { get; } = new();

    /// <summary>
    /// Built with an object initializer over the English defaults, so any property left out here
    /// keeps its English text.
    /// </summary>
    public static PosStockReserveTexts Ru { get; } = new()
    {
        CmdNetwork = "Остатки по точкам", CmdReserve = "Резервы", HintNoLine = "Сначала выберите товар в чеке.",
        TitleStock = "Остатки по точкам", TitleReserve = "Резерв для покупателя", TitleList = "Резервы", TabStock = "Склад",
        TabReserve = "Резерв", TabList = "Резервы", Loading = "Загрузка…", Unavailable = "Остатки сети недоступны для этого аккаунта.",
        LoadError = "Не загрузилось.", Retry = "Повторить", Refresh = "Обновить", Close = "Закрыть", Untracked = "Остаток этого товара не ведётся.",
        Here = "здесь", ColStock = "На складе", ColReserved = "В резерве", ColAvailable = "Свободно", ReserveAt = "Резерв",
        Nowhere = "Свободного нет ни на одной точке.", Place = "Где", AvailableHint = "Свободно для резерва: {qty}",
        Transfer = "Привезти сюда", TransferHint = "{place} отправит сюда; покупатель заберёт здесь.",
        PickupThere = "Покупатель заберёт в {place}.", Quantity = "Количество", CustomerName = "Имя покупателя", CustomerPhone = "Телефон",
        Until = "Держать до (гггг-мм-дд)", UntilHint = "После этого дня товар снова в продаже.", Note = "Примечание", Submit = "Зарезервировать",
        ReservedToast = "Зарезервировано для {name} до {date}, {place}.", TransferToast = "{place} попросили отправить.",
        ErrPlace = "Выберите точку.", ErrQty = "Введите количество больше нуля.", ErrMoreThanFree = "Это больше, чем там свободно.",
        ErrName = "Введите имя покупателя.", ErrUntil = "Введите день не раньше сегодня, как гггг-мм-дд.",
        ErrTooLong = "Резерв держится не больше {n} дней.", ErrShort = "Свободно мало: {qty}.",
        ErrUntracked = "Остаток этого товара не ведётся — зарезервировать нельзя.", ErrTooMany = "Слишком много резервов на этот товар.",
        ErrSave = "Не сохранилось. Попробуйте ещё раз.", ListEmpty = "Открытых резервов нет.", GroupHere = "Выдача здесь",
        GroupToSend = "Отправить", GroupMine = "Выдача в другой точке", HandOver = "Выдать",
        HandOverFailed = "Товар не добавился в чек.", HandedToast = "{item} для {name} в чеке; оплата закроет резерв.", Release = "Снять",
        ConfirmRelease = "Снять резерв {item} для {name}? Товар вернётся в продажу.", ReleasedToast = "Резерв снят.", MarkSent = "Отправлено",
        ConfirmSent = "Отметить {item} отправленным в {place}?", SentToast = "Отмечено: отправлено в {place}.", OpenTransfer = "Перемещение",
        StatusSent = "в пути", StatusRequested = "перемещение запрошено", StatusPickup = "выдача: {place}", FromPlace = "из {place}",
        ToPlace = "в {place}", DueOverdue = "просрочен", DueToday = "истекает сегодня", DueTomorrow = "истекает завтра", DueDays = "осталось дней: {n}",
        GuardTitle = "Товар в резерве", GuardAsk = "{item} × {qty} держится для {name} до {date}. Это покупка этого покупателя?",
        GuardStop = "Нет, остановить", GuardShort = "Свободно мало {item}: {qty}. Остальное в резерве.",
        FulfilFailed = "Резерв не закрылся: закройте его в списке резервов.",
    };

    /// <summary>
    /// Returns the Russian instance when MoneyTexts.IsRu accepts the locale, and the English one
    /// otherwise.
    /// </summary>
    public static PosStockReserveTexts ForLocale(string? locale) => MoneyTexts.IsRu(locale) ? Ru : En;
}
