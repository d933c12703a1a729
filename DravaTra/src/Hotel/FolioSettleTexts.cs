/*
 * English and Russian wording for settling a hotel folio. English is the set of init-only property
 * defaults, with a Russian instance built over them. ForLocale picks between the two shared
 * instances. Several texts match the rules in FolioSettle, such as pay-only stays, overpayment,
 * split tenders and quick cash amounts.
 */
namespace DravaTra.Hotel;

/// <summary>The folio settlement wording: English by default and Russian. Placeholders in braces.</summary>
public sealed class FolioSettleTexts
{
    public string FolioSettleTitle { get; init; } = "Settle the bill";
    public string FolioStayPayTitle { get; init; } = "Pay the balance";
    public string FolioClose { get; init; } = "Settle and close";
    public string FolioStayPay { get; init; } = "Pay the balance";
    public string FolioSettled { get; init; } = "The bill is settled";
    public string FolioStayPaid { get; init; } = "The balance is paid";
    public string FolioSettleError { get; init; } = "The bill could not be settled";
    public string FolioReceiptFailed { get; init; } = "The receipt could not be made — the bill was not settled";
    /// <summary>{name}</summary>
    public string FolioRoomBadge { get; init; } = "Room {name}";
    public string FolioPaidAlready { get; init; } = "Paid already";
    public string FolioBalance { get; init; } = "Balance";
    /// <summary>
    /// FolioSettle.Plan makes a pay-only plan for every stay except Departure, so this hint and the
    /// unknown-state hint below both describe a bill that stays open. StayGate returns Unknown when
    /// the set of occupied rooms is null.
    /// </summary>
    public string FolioStayHint { get; init; } = "The guest is still in — only the balance is paid, the bill stays open";
    public string FolioStayUnknownHint { get; init; } = "The room's state is unknown — the bill stays open";
    /// <summary>{amount}</summary>
    public string OverpaidTitle { get; init; } = "Overpaid by {amount}.";
    public string OverpaidStayHint { get; init; } = "It stays on the bill for the rest of the stay.";
    public string OverpaidRefundHint { get; init; } = "Give it back to the guest.";
    public string PayCash { get; init; } = "Cash";
    public string PayCard { get; init; } = "Card";
    public string SplitPay { get; init; } = "Cash and card";
    public string SplitCash { get; init; } = "Cash part";
    public string SplitCard { get; init; } = "On the card";
    /// <summary>
    /// Plan puts the typed cash part first and gives the card the balance minus that part, both in
    /// minor units. For example, a balance of 80.00 with 30 in cash gives cash 3000 and card 5000.
    /// Blocked keeps the button off unless the cash part is strictly between zero and the balance.
    /// </summary>
    public string SplitHint { get; init; } = "The rest is paid by card";
    public string Received { get; init; } = "Cash received";
    /// <summary>
    /// QuickCash lists the exact balance first, then notes that cover it. For example, 37.40 gives
    /// 37.40, 40, 50 and 100, and the list stops at four entries.
    /// </summary>
    public string ExactAmount { get; init; } = "Exact amount";
    public string Change { get; init; } = "Change";
    /// <summary>
    /// Blocked keeps a cash settle off while the received amount plus 0.000000001 is below the
    /// balance.
    /// </summary>
    public string InsufficientCash { get; init; } = "Not enough cash";
    public string Saving { get; init; } = "Saving…";
    public string Total { get; init; } = "Total";
    public string ReceiptNumberLabel { get; init; } = "Receipt";
    public string NextGuest { get; init; } = "Next guest";
    public string ShiftRequired { get; init; } = "Open a cash shift first";
    public string SavedOffline { get; init; } = "Saved on this register; it goes to the cloud when the connection is back";
    public string RoomChargeSlip { get; init; } = "Print the room-charge slip";

    private static readonly FolioSettleTexts En = new();

    private static readonly FolioSettleTexts Ru = new()
    {
        FolioSettleTitle = "Расчёт по счёту", FolioStayPayTitle = "Оплата остатка", FolioClose = "Рассчитать и закрыть",
        FolioStayPay = "Оплатить остаток", FolioSettled = "Счёт закрыт", FolioStayPaid = "Остаток оплачен",
        FolioSettleError = "Не удалось рассчитать счёт", FolioReceiptFailed = "Чек не создан — счёт не закрыт",
        FolioRoomBadge = "Номер {name}", FolioPaidAlready = "Уже оплачено", FolioBalance = "Остаток",
        FolioStayHint = "Гость ещё проживает — оплачивается остаток, счёт остаётся открытым",
        FolioStayUnknownHint = "Состояние номера неизвестно — счёт остаётся открытым",
        OverpaidTitle = "Переплата {amount}.", OverpaidStayHint = "Она остаётся на счёте до конца проживания.",
        OverpaidRefundHint = "Верните её гостю.", PayCash = "Наличные", PayCard = "Карта", SplitPay = "Наличные и карта",
        SplitCash = "Наличными", SplitCard = "На карту", SplitHint = "Остаток оплачивается картой", Received = "Получено наличными",
        ExactAmount = "Без сдачи", Change = "Сдача", InsufficientCash = "Наличных не хватает", Saving = "Сохраняем…", Total = "Итого",
        ReceiptNumberLabel = "Чек", NextGuest = "Следующий гость", ShiftRequired = "Сначала откройте кассовую смену",
        SavedOffline = "Сохранено на кассе; уйдёт в облако, когда вернётся связь", RoomChargeSlip = "Напечатать бланк начисления",
    };

    /// <summary>
    /// Uses the same rule as BarPreauthTexts.ForLocale: the language part "ru" in any case gives
    /// Russian, and anything else, or null, gives English.
    /// </summary>
    public static FolioSettleTexts ForLocale(string? locale) =>
        (locale ?? "en").Split('-', '_')[0].Equals("ru", StringComparison.OrdinalIgnoreCase) ? Ru : En;
}
