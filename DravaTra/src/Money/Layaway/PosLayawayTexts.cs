/*
 * Supplies the texts of the layaway screens as one immutable record per language. The English
 * values are the property initializers, and the Russian instance overrides them through an object
 * initializer. Callers pick an instance with ForLocale and read its properties. Templates that
 * carry markers such as {amount}, {name}, {date}, {n} or {pct} are completed through Fill, which
 * hands the work to MoneyTexts.Fill. PosLayaways reads the error, due and hold texts from here and
 * fills the day count and the percentage from its own constants.
 */
namespace DravaTra.Money.Layaway;

/// <summary>Texts of the layaway (goods held while the customer pays them off). English by default; Russian built in.</summary>
public sealed record PosLayawayTexts
{
    public string Command { get; init; } = "Layaway";
    public string TitleNew { get; init; } = "New layaway";
    public string TitleManage { get; init; } = "Layaway";
    public string TitleList { get; init; } = "Layaways";
    public string TabTicket { get; init; } = "This order";
    public string TabList { get; init; } = "All layaways";
    public string Intro { get; init; } = "The goods are held for the customer, who pays a deposit now and the rest later.";
    public string Total { get; init; } = "Total";
    public string Paid { get; init; } = "Paid";
    public string Remaining { get; init; } = "Left to pay";
    public string CustomerName { get; init; } = "Customer name";
    public string CustomerPhone { get; init; } = "Phone";
    public string Until { get; init; } = "Hold until";
    /// <summary>
    /// The 90 is written into the text rather than filled from PosLayaways.MaxDays, unlike
    /// ErrUntilFar. If the limit changes, this hint and its Russian version must be edited by hand.
    /// </summary>
    public string UntilHint { get; init; } = "Up to 90 days.";
    public string Deposit { get; init; } = "Deposit";
    /// <summary>
    /// The 10% is likewise literal and only matches PosLayaways.MinDepositPercent by hand.
    /// ErrDepositLow, by contrast, gets its {pct} filled from that constant.
    /// </summary>
    public string DepositHint { get; init; } = "At least 10% of the total.";
    public string Method { get; init; } = "Method";
    public string Cash { get; init; } = "Cash";
    public string Card { get; init; } = "Card";
    public string Note { get; init; } = "Note";
    public string Create { get; init; } = "Create layaway";
    public string Close { get; init; } = "Close";
    public string Checkout { get; init; } = "Pay the rest and close";
    public string Payments { get; init; } = "Payments";
    public string RefundedMark { get; init; } = "refunded";
    public string PayMore { get; init; } = "Add a payment";
    public string PayAmount { get; init; } = "Amount";
    public string PayConfirm { get; init; } = "Take payment";
    public string PayMoreHint { get; init; } = "A payment is recorded with a prepayment receipt.";
    public string ChangeUntil { get; init; } = "New deadline";
    public string SaveUntil { get; init; } = "Save deadline";
    public string CancelReason { get; init; } = "Cancel reason";
    public string Cancel { get; init; } = "Cancel layaway";
    /// <summary>
    /// {amount} is filled by a caller through Fill with the key "amount"; CancelledToast and
    /// CardRefundHint use the same key.
    /// </summary>
    public string CancelConfirm { get; init; } = "Cancel the layaway? {amount} paid on it is refunded.";
    public string CancelOk { get; init; } = "Cancel layaway";
    public string CancelGuard { get; init; } = "This order is a layaway — manage it in the layaway window.";
    public string CancelledToast { get; init; } = "Layaway cancelled, {amount} refunded";
    public string CardRefundHint { get; init; } = "{amount} goes back to the card on the terminal.";
    /// <summary>
    /// These four texts share their names with the LayawayCancelResult fields that flag an
    /// unsupported fiscal refund and count failed receipts, missing registry records and failed
    /// cash movements.
    /// </summary>
    public string FiscalUnsupported { get; init; } = "The fiscal printer cannot print this refund.";
    public string FiscalFailed { get; init; } = "A refund receipt was not printed.";
    public string RegistryMissing { get; init; } = "A refund is missing from the receipts registry.";
    public string MovementFailed { get; init; } = "The cash movement was not recorded.";
    public string MovementLabel { get; init; } = "Layaway payment";
    public string RefundReason { get; init; } = "Layaway cancelled";
    public string CreatedToast { get; init; } = "Layaway for {name} until {date}";
    public string PaidToast { get; init; } = "Payment of {amount} taken";
    public string UntilToast { get; init; } = "Held until {date}";
    public string ListEmpty { get; init; } = "No layaways now.";
    public string ListOpen { get; init; } = "Open";
    /// <summary>
    /// This text and HintRuNoPrepay share their meaning with LayawayState.HasPartials and
    /// FiscalReady: an order that is partly paid, or a fiscal printer not ready for prepayment
    /// receipts.
    /// </summary>
    public string HintPartials { get; init; } = "The order is partly paid already; it cannot become a layaway.";
    public string HintRuNoPrepay { get; init; } = "The fiscal printer is not ready for prepayment receipts.";
    public string ErrSave { get; init; } = "Not saved";
    public string ErrShift { get; init; } = "Open the cash shift first.";
    public string ErrName { get; init; } = "Enter the customer's name.";
    public string ErrUntil { get; init; } = "Enter the date as YYYY-MM-DD.";
    public string ErrUntilPast { get; init; } = "The deadline must be after today.";
    /// <summary>
    /// For UntilTooFar, ErrorText fills {n} with MaxDays, which is 90.
    /// </summary>
    public string ErrUntilFar { get; init; } = "At most {n} days ahead.";
    /// <summary>
    /// For DepositTooLow, ErrorText fills {pct} with MinDepositPercent, which is 10. ValidateDraft
    /// raises that error below ceil(10% of the total), so a 1,005-minor total needs at least 101.
    /// </summary>
    public string ErrDepositLow { get; init; } = "The deposit is at least {pct}% of the total.";
    public string ErrDepositHigh { get; init; } = "The deposit must be less than the total — take a usual payment instead.";
    public string ErrAmount { get; init; } = "Enter the amount.";
    public string ErrAmountHigh { get; init; } = "More than is left to pay.";
    /// <summary>
    /// DueText picks this text or the next two from the day difference. With 0 days left it shows
    /// DueToday; with 3 days left, DueIn with n=3; two days past the deadline, Overdue with n=2
    /// (the negated difference) and the overdue flag set.
    /// </summary>
    public string DueToday { get; init; } = "due today";
    public string DueIn { get; init; } = "in {n} d";
    public string Overdue { get; init; } = "{n} d overdue";
    /// <summary>
    /// HoldText maps the server's hold states "held", "partial" and "none" to these three texts.
    /// Any other state, or null, gets no note at all.
    /// </summary>
    public string HoldHeld { get; init; } = "The goods are held.";
    public string HoldPartial { get; init; } = "Only part of the goods could be held.";
    public string HoldNone { get; init; } = "The goods could not be held — check the stock.";

    /// <summary>
    /// En is default-constructed, so it carries exactly the initializer values. It and Ru are built
    /// once and shared, and their init-only properties cannot change afterwards.
    /// </summary>
    public static PosLayawayTexts En { get; } = new();

    /// <summary>
    /// Each property set here replaces its English default. A property left out of this initializer
    /// would show English inside the Russian screen, so a new property needs a value here too.
    /// </summary>
    public static PosLayawayTexts Ru { get; } = new()
    {
        Command = "Отложенная покупка", TitleNew = "Новая отложенная покупка", TitleManage = "Отложенная покупка", TitleList = "Отложенные покупки",
        TabTicket = "Этот заказ", TabList = "Все отложенные", Intro = "Товар откладывается для покупателя: сейчас он вносит залог, остальное — позже.",
        Total = "Итого", Paid = "Внесено", Remaining = "Осталось", CustomerName = "Имя покупателя", CustomerPhone = "Телефон",
        Until = "Отложить до", UntilHint = "Не более 90 дней.", Deposit = "Залог", DepositHint = "Не меньше 10% суммы.", Method = "Способ",
        Cash = "Наличные", Card = "Карта", Note = "Комментарий", Create = "Отложить", Close = "Закрыть", Checkout = "Оплатить остаток и закрыть",
        Payments = "Платежи", RefundedMark = "возвращён", PayMore = "Внести платёж", PayAmount = "Сумма", PayConfirm = "Принять платёж",
        PayMoreHint = "Платёж проводится чеком предоплаты.", ChangeUntil = "Новый срок", SaveUntil = "Сохранить срок",
        CancelReason = "Причина отмены", Cancel = "Отменить", CancelConfirm = "Отменить отложенную покупку? Внесённые {amount} будут возвращены.",
        CancelOk = "Отменить", CancelGuard = "Это отложенная покупка — управляйте ею в окне отложенных.",
        CancelledToast = "Отложенная покупка отменена, возвращено {amount}", CardRefundHint = "{amount} вернутся на карту через терминал.",
        FiscalUnsupported = "Касса не может пробить этот возврат.", FiscalFailed = "Чек возврата не пробит.",
        RegistryMissing = "Возврата нет в реестре чеков.", MovementFailed = "Движение по кассе не записано.", MovementLabel = "Платёж по отложенной покупке",
        RefundReason = "Отмена отложенной покупки", CreatedToast = "Отложено для {name} до {date}", PaidToast = "Принят платёж {amount}",
        UntilToast = "Отложено до {date}", ListEmpty = "Отложенных покупок нет.", ListOpen = "Открыть",
        HintPartials = "Заказ уже частично оплачен; отложить его нельзя.", HintRuNoPrepay = "Касса не готова пробивать чеки предоплаты.",
        ErrSave = "Не сохранено", ErrShift = "Сначала откройте кассовую смену.", ErrName = "Введите имя покупателя.",
        ErrUntil = "Введите дату в виде ГГГГ-ММ-ДД.", ErrUntilPast = "Срок должен быть позже сегодняшнего дня.", ErrUntilFar = "Не более {n} дней вперёд.",
        ErrDepositLow = "Залог — не меньше {pct}% суммы.", ErrDepositHigh = "Залог должен быть меньше суммы — примите обычную оплату.",
        ErrAmount = "Введите сумму.", ErrAmountHigh = "Больше, чем осталось оплатить.", DueToday = "срок сегодня", DueIn = "через {n} дн.",
        Overdue = "просрочено на {n} дн.", HoldHeld = "Товар отложен.", HoldPartial = "Отложить удалось только часть товара.",
        HoldNone = "Товар отложить не удалось — проверьте остатки.",
    };

    /// <summary>
    /// Returns the shared Ru instance when MoneyTexts.IsRu accepts the locale and En otherwise, so
    /// any other language falls back to English.
    /// </summary>
    public static PosLayawayTexts ForLocale(string? locale) => MoneyTexts.IsRu(locale) ? Ru : En;

    /// <summary>
    /// Lets layaway code fill templates without referring to MoneyTexts. The key is passed without
    /// braces, for example "n" for {n}.
    /// </summary>
    public static string Fill(string template, string key, string value) => MoneyTexts.Fill(template, key, value);
}
