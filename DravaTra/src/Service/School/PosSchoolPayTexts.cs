/*
 * Holds the user-facing strings of the school payment screen, one immutable record per language:
 * search, pay, refund, the done summary, and the two receipt line names. ForLocale picks the
 * shared Russian or English instance, and Fill puts values into the brace placeholders one key per
 * call. Several texts restate rules kept in PosSchoolPay, PosSchoolClient and PosSchoolWire, so a
 * change to one of those rules may need its message changed here. Ru sets each property, so none
 * of them falls back to English.
 */
using DravaTra.Money;

namespace DravaTra.Service.School;

/// <summary>Texts of school payments at the register and of their receipts. English by default; Russian built in.</summary>
public sealed record PosSchoolPayTexts
{
    public string MenuAction { get; init; } = "School payment";
    public string Title { get; init; } = "School payment";
    /// <summary>
    /// The two labels match the two modes of PosSchoolWire.SearchAsync. Without NumberOnly, a query
    /// may be a child's name, a phone or a number. With it, only the number lookup runs, as also
    /// fits a location whose search came back with NameSearchDenied.
    /// </summary>
    public string SearchLabelAny { get; init; } = "Child's name, phone or invoice number";
    public string SearchLabel { get; init; } = "Invoice or account number";
    public string SearchButton { get; init; } = "Find";
    public string SearchNumberOnly { get; init; } = "This school is searched by invoice or account number only.";
    /// <summary>
    /// In SearchAsync an empty number lookup ends the search only for a number-only location;
    /// otherwise the query goes on to the family search, whose empty result fits NotFoundAny.
    /// </summary>
    public string NotFound { get; init; } = "Nothing found by this number.";
    public string NotFoundAny { get; init; } = "No family found.";
    public string LookupError { get; init; } = "The search failed. Try again.";
    public string Unavailable { get; init; } = "School payments are not available for this location.";
    public string FamiliesLabel { get; init; } = "Families";
    /// <summary>
    /// PosSchoolClient asks for at most FamiliesLimit (20) families and reports a total no smaller
    /// than the list. With 47 matches, the screen reads "20 of 47 shown".
    /// </summary>
    public string FamiliesMore { get; init; } = "{shown} of {count} shown: type more to narrow it.";
    public string Family { get; init; } = "Family: {label}";
    public string OtherFamily { get; init; } = "Other family";
    /// <summary>
    /// SchoolPosAccount counts a positive BalanceMinor as credit and a negative one as debt; the
    /// sign picks between BalanceCredit and BalanceDebt.
    /// </summary>
    public string BalanceCredit { get; init; } = "credit {amount}";
    public string BalanceDebt { get; init; } = "owes {amount}";
    /// <summary>
    /// These fit the matched statuses paid and void of the invoice the searched number hit; open
    /// needs no note.
    /// </summary>
    public string MatchedPaid { get; init; } = "Invoice {number} is already paid.";
    public string MatchedVoid { get; init; } = "Invoice {number} is cancelled.";
    public string TabPay { get; init; } = "Pay";
    public string TabRefund { get; init; } = "Refund";
    public string InvoicesLabel { get; init; } = "What is paid";
    public string InvoiceRow { get; init; } = "Invoice {number}";
    public string InvoiceRemaining { get; init; } = "left to pay {amount}";
    public string Overdue { get; init; } = "overdue";
    /// <summary>
    /// An advance is a draft with no invoice. PosSchoolPay.Sign then gives advance, as it also does
    /// for an invoice of kind topup.
    /// </summary>
    public string AdvanceOption { get; init; } = "Advance to the balance";
    public string AdvanceOptionHint { get; init; } = "Goes to the family's balance and pays the next invoices.";
    public string AmountLabel { get; init; } = "Amount";
    /// <summary>
    /// PosSchoolPay.Split returns null for an amount of zero or below. ToMinor returns null for
    /// text that is not an amount: "12.345" gives 1234.5, which is not whole, so null.
    /// </summary>
    public string AmountInvalid { get; init; } = "Enter an amount above zero.";
    public string OverpayNote { get; init; } = "{amount} over the invoice goes to the balance.";
    public string TenderLabel { get; init; } = "Payment";
    public string PayCash { get; init; } = "Cash";
    public string PayCard { get; init; } = "Card";
    public string PaySplit { get; init; } = "Cash + card";
    public string SplitCashLabel { get; init; } = "Cash part";
    public string SplitCardRest { get; init; } = "By card: {amount}";
    /// <summary>
    /// This restates the strict rule of the split case in PosSchoolPay.Split. For 50.00, a cash
    /// part of 0 or 50.00 gives no split, while 20.00 gives 20.00 cash and 30.00 card.
    /// </summary>
    public string SplitInvalid { get; init; } = "The cash part must be above zero and below the amount.";
    public string LiabilityHint { get; init; } = "The money is booked to the family and this shift; check the family before paying.";
    public string Saving { get; init; } = "Saving…";
    public string ConfirmPay { get; init; } = "Take {amount}";
    public string Cancel { get; init; } = "Cancel";
    public string Retry { get; init; } = "Retry";
    public string ChargedTitle { get; init; } = "The card is charged";
    public string ChargedMessage { get; init; } = "but the payment is not booked yet. Retry books it without a new charge";
    public string RefundPaymentsLabel { get; init; } = "Payment to refund";
    /// <summary>
    /// PosSchoolClient keeps only payments with RefundableMinor above zero, so RefundEmpty fits an
    /// empty list. A null Payments list means this register may not refund at all.
    /// </summary>
    public string RefundLeft { get; init; } = "refundable {amount}";
    public string RefundEmpty { get; init; } = "No payments to refund.";
    public string RefundExceeds { get; init; } = "At most {amount} can be refunded.";
    public string RefundMethodLabel { get; init; } = "Refund by";
    public string RefundCash { get; init; } = "Cash";
    public string RefundCard { get; init; } = "Card";
    public string RefundCardHint { get; init; } = "The card refund is made in the back office; here it is only booked.";
    public string RefundReasonLabel { get; init; } = "Reason";
    public string ConfirmRefund { get; init; } = "Refund {amount}";
    /// <summary>
    /// PosSchoolPay.IsSchoolReceipt marks any receipt whose order id starts with school- as one
    /// only the school screen refunds.
    /// </summary>
    public string RefundViaSchool { get; init; } = "A school payment is refunded only through School payment.";
    public string Done { get; init; } = "Done";
    public string DonePaid { get; init; } = "Paid";
    public string DoneRefunded { get; init; } = "Refunded";
    public string DoneInvoice { get; init; } = "invoice {number}";
    public string DoneAdvance { get; init; } = "advance";
    public string DoneQueued { get; init; } = "will reach the school when it is back online";
    public string DoneNoFiscal { get; init; } = "The fiscal receipt was not printed.";
    public string DoneFiscalUnsupported { get; init; } = "The fiscal register cannot print this refund.";
    public string DoneNoRegistry { get; init; } = "The school's register has no record of it yet.";
    public string DoneMovementFailed { get; init; } = "The money is taken, but the family's ledger did not take it. Tell the school.";
    public string ErrInvoiceNotFound { get; init; } = "The invoice was not found.";
    public string ErrAccountNotFound { get; init; } = "The family account was not found.";
    public string ErrScope { get; init; } = "This register may not do this.";
    public string ErrNotRefundable { get; init; } = "This payment cannot be refunded.";
    /// <summary>
    /// Serves any error code that has no text of its own; {code} shows the code itself.
    /// </summary>
    public string ErrGeneric { get; init; } = "Did not go through ({code}).";
    /// <summary>
    /// PosSchoolPay.LineName uses this as its lessons text. With an invoice number it fills
    /// {number}; without one it keeps the text before the first comma, so this reads "Tuition" and
    /// the Russian one "Оплата обучения". A translation must keep the invoice part after a comma.
    /// </summary>
    public string ReceiptLessons { get; init; } = "Tuition, invoice {number}";
    /// <summary>
    /// Used as is, with no placeholder, for any sign other than lessons.
    /// </summary>
    public string ReceiptAdvance { get; init; } = "Tuition advance";

    /// <summary>
    /// Shared like the quick-tile texts; init-only properties mean a variant comes from a with
    /// expression.
    /// </summary>
    public static PosSchoolPayTexts En { get; } = new();

    public static PosSchoolPayTexts Ru { get; } = new()
    {
        MenuAction = "Оплата обучения", Title = "Оплата обучения", SearchLabelAny = "Имя ребёнка, телефон или номер счёта",
        SearchLabel = "Номер счёта или договора", SearchButton = "Найти", SearchNumberOnly = "Здесь ищут только по номеру счёта или договора.",
        NotFound = "По этому номеру ничего нет.", NotFoundAny = "Семья не найдена.", LookupError = "Поиск не удался. Попробуйте ещё раз.",
        Unavailable = "Оплата обучения недоступна для этой точки.", FamiliesLabel = "Семьи",
        FamiliesMore = "Показано {shown} из {count}: уточните запрос.", Family = "Семья: {label}", OtherFamily = "Другая семья",
        BalanceCredit = "аванс {amount}", BalanceDebt = "долг {amount}", MatchedPaid = "Счёт {number} уже оплачен.",
        MatchedVoid = "Счёт {number} отменён.", TabPay = "Оплата", TabRefund = "Возврат", InvoicesLabel = "За что",
        InvoiceRow = "Счёт {number}", InvoiceRemaining = "осталось {amount}", Overdue = "просрочен", AdvanceOption = "Аванс на баланс",
        AdvanceOptionHint = "Ляжет на баланс семьи и оплатит следующие счета.", AmountLabel = "Сумма",
        AmountInvalid = "Введите сумму больше нуля.", OverpayNote = "{amount} сверх счёта ляжет на баланс.", TenderLabel = "Оплата",
        PayCash = "Наличные", PayCard = "Карта", PaySplit = "Наличные + карта", SplitCashLabel = "Наличными",
        SplitCardRest = "Картой: {amount}", SplitInvalid = "Наличная часть должна быть больше нуля и меньше суммы.",
        LiabilityHint = "Деньги записываются семье и в эту смену; проверьте семью перед оплатой.", Saving = "Сохраняем…",
        ConfirmPay = "Принять {amount}", Cancel = "Отмена", Retry = "Повторить", ChargedTitle = "Карта списана",
        ChargedMessage = "но оплата ещё не записана. Повтор запишет её без нового списания",
        RefundPaymentsLabel = "Какую оплату вернуть", RefundLeft = "можно вернуть {amount}", RefundEmpty = "Возвращать нечего.",
        RefundExceeds = "Вернуть можно не больше {amount}.", RefundMethodLabel = "Чем вернуть", RefundCash = "Наличные", RefundCard = "Карта",
        RefundCardHint = "Возврат на карту делается в бэк-офисе; здесь он только записывается.", RefundReasonLabel = "Причина",
        ConfirmRefund = "Вернуть {amount}", RefundViaSchool = "Оплату обучения возвращают только через «Оплату обучения».",
        Done = "Готово", DonePaid = "Оплачено", DoneRefunded = "Возвращено", DoneInvoice = "счёт {number}", DoneAdvance = "аванс",
        DoneQueued = "дойдёт до школы, когда она снова будет на связи", DoneNoFiscal = "Фискальный чек не пробился.",
        DoneFiscalUnsupported = "Касса не умеет пробить этот возврат.", DoneNoRegistry = "В реестре школы записи ещё нет.",
        DoneMovementFailed = "Деньги приняты, но в учёт семьи не попали. Сообщите школе.", ErrInvoiceNotFound = "Счёт не найден.",
        ErrAccountNotFound = "Счёт семьи не найден.", ErrScope = "Этой кассе это не разрешено.", ErrNotRefundable = "Эту оплату вернуть нельзя.",
        ErrGeneric = "Не прошло ({code}).", ReceiptLessons = "Оплата обучения, счёт {number}", ReceiptAdvance = "Аванс за обучение",
    };

    /// <summary>
    /// Any locale that MoneyTexts.IsRu does not accept as Russian gets the English instance.
    /// </summary>
    public static PosSchoolPayTexts ForLocale(string? locale) => MoneyTexts.IsRu(locale) ? Ru : En;

    /// <summary>
    /// Forwards to MoneyTexts.Fill unchanged, so a text with several placeholders, such as
    /// FamiliesMore, takes one call per key.
    /// </summary>
    public static string Fill(string template, string key, string value) => MoneyTexts.Fill(template, key, value);
}
