/*
 * Holds the texts for sending a receipt copy by e-mail, SMS or QR link, as an English record with
 * a built-in Russian instance. ForLocale picks between the two, and Fill substitutes one brace
 * placeholder per call. Error turns a ReceiptSendError, as ReceiptSendClient raises it inside
 * ReceiptSendFailure, into its message; NotDelivered and any value it does not list fall back to
 * ErrNotDelivered.
 */
namespace DravaTra.Money;

/// <summary>Texts of sending a receipt copy (e-mail, SMS, QR link). English by default; Russian built in.</summary>
public sealed record ReceiptSendTexts
{
    public string Title { get; init; } = "Send receipt";
    public string Command { get; init; } = "Send receipt";
    public string SendButton { get; init; } = "Send";
    public string Close { get; init; } = "Close";
    public string Loading { get; init; } = "Loading…";
    public string ErrorReceiptNotFound { get; init; } = "Receipt not found.";
    public string PendingReceipt { get; init; } = "The receipt is not in the registry yet — it can be sent once it syncs.";
    /// <summary>
    /// The {num} placeholder is filled through Fill with the key "num"; the Russian text keeps the
    /// same placeholder.
    /// </summary>
    public string ReceiptLine { get; init; } = "Receipt #{num}";
    public string EmailLabel { get; init; } = "E-mail";
    public string PhoneLabel { get; init; } = "Phone";
    public string SendEmail { get; init; } = "Send e-mail";
    public string SendSms { get; init; } = "Send SMS";
    public string SmsUnavailable { get; init; } = "SMS is not available for this account.";
    public string RuCopyNote { get; init; } = "This is a copy; the fiscal receipt is sent by the fiscal data operator.";
    public string QrTitle { get; init; } = "Receipt link";
    public string QrHint { get; init; } = "The guest scans the code to open the receipt.";
    public string QrShow { get; init; } = "Show QR";
    public string QrButton { get; init; } = "Receipt QR";
    public string CopyLink { get; init; } = "Copy link";
    public string LinkCopied { get; init; } = "Link copied";
    /// <summary>
    /// This text has three placeholders, so it takes one Fill call per key: "to", "n" and "max".
    /// {to} can take ReceiptSendResult.ToMasked and {n} its Sent count.
    /// </summary>
    public string SentTo { get; init; } = "Sent to {to} ({n} of {max})";
    public string ContactLabel { get; init; } = "Receipt to e-mail or phone";
    public string ContactPlaceholder { get; init; } = "name@example.com or +1 555 010 0000";
    /// <summary>
    /// This is one of two success texts, both filled with {to}: the plain copy here and the
    /// fiscal-operator notice below.
    /// </summary>
    public string DeliveredCopy { get; init; } = "Receipt copy sent to {to}";
    public string DeliveredOfd { get; init; } = "Fiscal receipt will be sent to {to}";
    public string DeliveryFailed { get; init; } = "The receipt was not sent";
    public string SendPaid { get; init; } = "Send receipt";
    public string Scan { get; init; } = "Scan";
    public string OtherReceipt { get; init; } = "Send another receipt";
    /// <summary>
    /// Error picks one of the Err texts from here down for each ReceiptSendError, matching them by
    /// name.
    /// </summary>
    public string ErrNotDelivered { get; init; } = "Not delivered — check the address and try again.";
    public string ErrLinkUnavailable { get; init; } = "No link for this receipt.";
    public string ErrInvalidContact { get; init; } = "The address is not valid.";
    public string ErrLimitReached { get; init; } = "This receipt was sent to this address too many times.";
    public string ErrNotFound { get; init; } = "The registry has no such receipt.";
    public string ErrUnavailable { get; init; } = "No connection to the server.";

    /// <summary>
    /// This is a single shared instance that sets every property of the record, so no English
    /// default shows through. A text added above must also be set here, or Russian users see it in
    /// English.
    /// </summary>
    public static ReceiptSendTexts Ru { get; } = new()
    {
        Title = "Отправить чек", Command = "Отправить чек", SendButton = "Отправить", Close = "Закрыть", Loading = "Загрузка…",
        ErrorReceiptNotFound = "Чек не найден.", PendingReceipt = "Чека ещё нет в реестре — отправить можно после синхронизации.",
        ReceiptLine = "Чек №{num}", EmailLabel = "E-mail", PhoneLabel = "Телефон", SendEmail = "Отправить на e-mail",
        SendSms = "Отправить SMS", SmsUnavailable = "SMS для этого аккаунта недоступны.",
        RuCopyNote = "Это копия; фискальный чек отправит оператор фискальных данных.", QrTitle = "Ссылка на чек",
        QrHint = "Гость сканирует код и открывает чек.", QrShow = "Показать QR", QrButton = "QR чека",
        CopyLink = "Копировать ссылку", LinkCopied = "Ссылка скопирована", SentTo = "Отправлено на {to} ({n} из {max})",
        ContactLabel = "Чек на e-mail или телефон", ContactPlaceholder = "name@example.com или +7 900 000-00-00",
        DeliveredCopy = "Копия чека отправлена на {to}", DeliveredOfd = "Фискальный чек придёт на {to}",
        DeliveryFailed = "Чек не отправлен", SendPaid = "Отправить чек", Scan = "Сканировать", OtherReceipt = "Отправить другой чек", ErrNotDelivered = "Не доставлено — проверьте адрес и повторите.",
        ErrLinkUnavailable = "Для этого чека нет ссылки.", ErrInvalidContact = "Адрес указан неверно.",
        ErrLimitReached = "Этот чек уже слишком часто отправлялся на этот адрес.", ErrNotFound = "В реестре нет такого чека.",
        ErrUnavailable = "Нет связи с сервером.",
    };

    /// <summary>
    /// Russian locales get the shared Ru instance. Any locale that MoneyTexts.IsRu rejects gets a
    /// new English instance on each call, and callers change either one only through a
    /// with-expression.
    /// </summary>
    public static ReceiptSendTexts ForLocale(string? locale) => MoneyTexts.IsRu(locale) ? Ru : new();

    /// <summary>
    /// This passes straight to MoneyTexts.Fill, so these texts fill their placeholders the same way
    /// as the other money texts.
    /// </summary>
    public static string Fill(string template, string key, string value) => MoneyTexts.Fill(template, key, value);

    /// <summary>The text of a send failure.</summary>
    public string Error(ReceiptSendError e) => e switch
    {
        ReceiptSendError.LinkUnavailable => ErrLinkUnavailable,
        ReceiptSendError.InvalidContact => ErrInvalidContact,
        ReceiptSendError.LimitReached => ErrLimitReached,
        ReceiptSendError.NotFound => ErrNotFound,
        ReceiptSendError.Unavailable => ErrUnavailable,
        _ => ErrNotDelivered,
    };
}
