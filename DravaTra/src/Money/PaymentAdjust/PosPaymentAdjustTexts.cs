/*
 * Holds every label, status line and refusal message of the payment-method change screen as an
 * init-only record, with English in the property defaults and Russian in the shared Ru instance.
 * ForLocale picks one of the two, and the instance methods turn method, reason and refusal codes
 * and history rows into display text. Templates keep placeholders such as {money}, {amount},
 * {error}, {days}, {done} and {total} in the text, and Fill replaces them through MoneyTexts.Fill.
 * An instance that replaces Reasons or Refusals replaces the whole dictionary, so missing keys do
 * not fall back to the English entries.
 */
using Garvora.Orders.Bill;

namespace DravaTra.Money.PaymentAdjust;

/// <summary>Texts of changing the payment method after payment. English by default; Russian built in.</summary>
public sealed record PosPaymentAdjustTexts
{
    public string Title { get; init; } = "Change payment method";
    public string CommandHint { get; init; } = "Open the receipts and pick the payment to change.";
    public string Intro { get; init; } = "Move part of the payment to another method. The receipt and the shift totals follow.";
    public string From { get; init; } = "From";
    public string To { get; init; } = "To";
    public string Amount { get; init; } = "Amount";
    public string Reason { get; init; } = "Reason";
    public string ReasonText { get; init; } = "Comment";
    /// <summary>
    /// Asks the cashier to confirm that money really moved. It matches the
    /// "adjust.manual_card_to_cash" refusal in Refusals, and TerminalVoided and CardTaken below are
    /// the two answers.
    /// </summary>
    public string MarkQuestion { get; init; } = "The money was actually moved (card payment voided / cash taken)";
    public string TerminalVoided { get; init; } = "Card payment voided on the terminal";
    public string CardTaken { get; init; } = "Card payment taken, cash given back";
    public string PinNote { get; init; } = "A manager's PIN is needed.";
    public string Apply { get; init; } = "Change";
    public string Cancel { get; init; } = "Cancel";
    public string Close { get; init; } = "Close";
    public string History { get; init; } = "Changed before";
    public string Loading { get; init; } = "Loading the order…";
    public string LoadError { get; init; } = "The order could not be loaded.";
    /// <summary>
    /// {money} is left in the text for Fill; the value put in its place is up to the caller.
    /// </summary>
    public string TenderLeft { get; init; } = "Left on this method: {money}";
    public string LeftHint { get; init; } = "Available: {amount}";
    public string Done { get; init; } = "Payment method changed";
    public string NotApplied { get; init; } = "The change was not made.";
    /// <summary>
    /// These three refusal properties are kept apart from the Refusals dictionary, so editing one
    /// does not change the other. "adjust.amount" there says the amount is too large, while this
    /// text says there is nothing to move at all.
    /// </summary>
    public string RefusalAdjustAmount { get; init; } = "There is nothing to move on this order.";
    public string RefusalAdjustOffline { get; init; } = "No connection — the change needs the server.";
    public string RefusalFeatureOff { get; init; } = "Changing the payment method is off.";
    /// <summary>
    /// The Ru-named texts cover the register check, the two correction documents and resuming.
    /// Their English defaults are used whenever ForLocale does not pick Ru.
    /// </summary>
    public string RuChecking { get; init; } = "Checking the fiscal register…";
    public string RuUnreachable { get; init; } = "The fiscal register does not answer, so its shift cannot be checked.";
    public string RuFfdUnknown { get; init; } = "The register's fiscal data format is unknown — correction documents cannot be printed.";
    public string RuPairNote { get; init; } = "Two correction documents will be printed on the register.";
    public string RuEmpty { get; init; } = "The stored receipt has no lines — the correction cannot be built.";
    public string RuMethod { get; init; } = "The receipt has a payment the register cannot correct.";
    public string RuMismatch { get; init; } = "The payments do not add up to the receipt total.";
    /// <summary>
    /// {error} takes the failure text, such as the Error that PosPaymentAdjustRun stores on the
    /// attempt.
    /// </summary>
    public string RuFailed { get; init; } = "Correction failed: {error}";
    /// <summary>
    /// These fit the stages RunAsync can stop at: Done after printing, CorrectionDone when only the
    /// first document printed, and the two Indefinite stages when the outcome is unknown.
    /// </summary>
    public string RuDone { get; init; } = "Payment method changed; corrections printed";
    public string RuFirstDone { get; init; } = "The first correction printed, the second did not.";
    public string RuUnconfirmed { get; init; } = "It is not known whether the change went through.";
    /// <summary>
    /// RunAsync calls progress with 0 and 1 before each correction document and with 2 before
    /// booking on the order, which matches these two texts and RuSending.
    /// </summary>
    public string RuPrinting1 { get; init; } = "Printing correction 1 of 2…";
    public string RuPrinting2 { get; init; } = "Printing correction 2 of 2…";
    public string RuSending { get; init; } = "Saving the change…";
    public string RuResume { get; init; } = "Resume";
    public string RuResumeTitle { get; init; } = "Unfinished payment changes";
    /// <summary>
    /// This promise rests on RunAsync skipping document indexes already in DocsDone and not sending
    /// again when the order already lists the attempt's opId.
    /// </summary>
    public string RuResumeHint { get; init; } = "Resume finishes it from where it stopped; nothing is printed twice.";
    /// <summary>
    /// Both {done} and {total} must be filled, for example done 1 and total 2 after only the first
    /// correction printed.
    /// </summary>
    public string DebtDocs { get; init; } = "Documents printed: {done} of {total}";
    public string DebtPending { get; init; } = "Not started";
    /// <summary>
    /// AdjustRow adds this in brackets only when the session is exactly "current"; any other
    /// session value adds nothing.
    /// </summary>
    public string SessionCurrent { get; init; } = "this shift";
    public string Cash { get; init; } = "Cash";
    public string Card { get; init; } = "Card";
    /// <summary>
    /// Keyed by reason code. ReasonLabel shows the code itself for a key not listed here.
    /// </summary>
    public IReadOnlyDictionary<string, string> Reasons { get; init; } = new Dictionary<string, string>
    {
        ["wrong_method"] = "Wrong method chosen", ["guest_request"] = "Guest asked", ["terminal_error"] = "Terminal error", ["other"] = "Other",
    };
    /// <summary>
    /// Keyed by refusal code. RefusalText returns null for a key not listed here, unlike
    /// ReasonLabel. "adjust.window" carries {days} for Fill.
    /// </summary>
    public IReadOnlyDictionary<string, string> Refusals { get; init; } = new Dictionary<string, string>
    {
        ["feature.off"] = "Changing the payment method is off.",
        ["feature.country"] = "Changing the payment method is not available in this country.",
        ["adjust.offline"] = "No connection — the change needs the server.",
        ["adjust.load"] = "The order could not be loaded.",
        ["adjust.not_paid"] = "The order is not paid.",
        ["adjust.window"] = "Only payments of the last {days} days can be changed.",
        ["adjust.same_method"] = "Pick a different method.",
        ["adjust.amount"] = "The amount is more than this method holds.",
        ["adjust.backcash"] = "Not that much cash can be given back for this order.",
        ["adjust.reason"] = "Pick a reason.",
        ["adjust.reason_text"] = "Write what happened.",
        ["adjust.manual_card_to_cash"] = "Confirm that the money was actually moved.",
        ["adjust.kkt_shift_closed"] = "The fiscal register's shift is closed.",
        ["adjust.no_correction"] = "The fiscal register cannot print corrections.",
    };

    /// <summary>
    /// A single static instance that sets each text and both dictionaries in Russian. ForLocale
    /// hands out this same object on every Russian call.
    /// </summary>
    public static PosPaymentAdjustTexts Ru { get; } = new()
    {
        Title = "Смена способа оплаты", CommandHint = "Откройте чеки и выберите оплату для правки.",
        Intro = "Перенесите часть оплаты на другой способ. Чек и итоги смены изменятся.", From = "Откуда", To = "Куда",
        Amount = "Сумма", Reason = "Причина", ReasonText = "Комментарий",
        MarkQuestion = "Деньги действительно перемещены (оплата картой отменена / наличные взяты)",
        TerminalVoided = "Оплата картой отменена на терминале", CardTaken = "Оплата картой принята, наличные выданы",
        PinNote = "Нужен PIN менеджера.", Apply = "Изменить", Cancel = "Отмена", Close = "Закрыть", History = "Изменения ранее",
        Loading = "Загрузка заказа…", LoadError = "Не удалось загрузить заказ.", TenderLeft = "Осталось на способе: {money}",
        LeftHint = "Доступно: {amount}", Done = "Способ оплаты изменён", NotApplied = "Изменение не выполнено.",
        RefusalAdjustAmount = "В этом заказе нечего переносить.", RefusalAdjustOffline = "Нет связи — правка требует сервера.",
        RefusalFeatureOff = "Смена способа оплаты выключена.", RuChecking = "Проверяем ККТ…",
        RuUnreachable = "ККТ не отвечает — смену ККТ проверить нельзя.",
        RuFfdUnknown = "Формат фискальных данных ККТ неизвестен — чеки коррекции напечатать нельзя.",
        RuPairNote = "На ККТ будут напечатаны два чека коррекции.", RuEmpty = "В сохранённом чеке нет позиций — коррекцию не собрать.",
        RuMethod = "В чеке есть оплата, которую ККТ не скорректирует.", RuMismatch = "Оплаты не сходятся с суммой чека.",
        RuFailed = "Коррекция не удалась: {error}", RuDone = "Способ оплаты изменён, чеки коррекции напечатаны",
        RuFirstDone = "Первый чек коррекции напечатан, второй — нет.", RuUnconfirmed = "Неизвестно, прошло ли изменение.",
        RuPrinting1 = "Печать коррекции 1 из 2…", RuPrinting2 = "Печать коррекции 2 из 2…", RuSending = "Сохраняем изменение…",
        RuResume = "Продолжить", RuResumeTitle = "Незавершённые правки оплаты",
        RuResumeHint = "Продолжение доводит правку с места остановки; ничего не печатается дважды.",
        DebtDocs = "Напечатано документов: {done} из {total}", DebtPending = "Не начато", SessionCurrent = "эта смена",
        Cash = "Наличные", Card = "Карта",
        Reasons = new Dictionary<string, string>
        {
            ["wrong_method"] = "Выбран не тот способ", ["guest_request"] = "Просьба гостя", ["terminal_error"] = "Сбой терминала", ["other"] = "Другое",
        },
        Refusals = new Dictionary<string, string>
        {
            ["feature.off"] = "Смена способа оплаты выключена.",
            ["feature.country"] = "Смена способа оплаты недоступна в этой стране.",
            ["adjust.offline"] = "Нет связи — правка требует сервера.",
            ["adjust.load"] = "Не удалось загрузить заказ.",
            ["adjust.not_paid"] = "Заказ не оплачен.",
            ["adjust.window"] = "Менять можно только оплаты последних {days} дн.",
            ["adjust.same_method"] = "Выберите другой способ.",
            ["adjust.amount"] = "Сумма больше, чем оплачено этим способом.",
            ["adjust.backcash"] = "Столько наличных по этому заказу выдать нельзя.",
            ["adjust.reason"] = "Выберите причину.",
            ["adjust.reason_text"] = "Опишите, что случилось.",
            ["adjust.manual_card_to_cash"] = "Подтвердите, что деньги действительно перемещены.",
            ["adjust.kkt_shift_closed"] = "Смена ККТ закрыта.",
            ["adjust.no_correction"] = "ККТ не печатает чеки коррекции.",
        },
    };

    /// <summary>
    /// Returns the shared Ru when MoneyTexts.IsRu accepts the locale; otherwise it builds a fresh
    /// English instance on each call.
    /// </summary>
    public static PosPaymentAdjustTexts ForLocale(string? locale) => MoneyTexts.IsRu(locale) ? Ru : new();

    /// <summary>
    /// Passes all three arguments unchanged to MoneyTexts.Fill, so placeholder handling is whatever
    /// that method does.
    /// </summary>
    public static string Fill(string template, string key, string value) => MoneyTexts.Fill(template, key, value);

    /// <summary>
    /// Switches on the method as normalized by PosPaymentAdjust.Medium, not on the raw string. A
    /// result other than "cash" or "card" is shown as Medium returned it.
    /// </summary>
    public string MethodLabel(string method) => PosPaymentAdjust.Medium(method) switch { "cash" => Cash, "card" => Card, var m => m };

    /// <summary>
    /// Falls back to the code itself, so an unlisted code such as "late" is shown as "late".
    /// </summary>
    public string ReasonLabel(string code) => Reasons.GetValueOrDefault(code, code);

    /// <summary>The text of a refusal code; null for an unknown code.</summary>
    public string? RefusalText(string? code) => code is not null && Refusals.TryGetValue(code, out var text) ? text : null;

    /// <summary>A history row: "Card 12.00 ₽ (this shift)".</summary>
    public string AdjustRow(string kind, string method, double amount, string money, string? session) =>
        $"{MethodLabel(method)} {BillMoney.Format(amount, money)}" + (session == "current" ? $" ({SessionCurrent})" : "");
}
