/*
 * Holds the pay-link dialog's texts as an init-only record: English defaults, a Russian instance,
 * and ForLocale choosing between them by locale prefix. Two lookups turn a channel id or a refusal
 * code into text. ChannelLabel maps "email" and "sms" and gives the QR label for any other id.
 * RefusalText covers the codes PosPayLink.LocalRefusal finds before a call ("offline", "contact")
 * and the known server codes, and returns null for any other code.
 */
namespace DravaTra.Money.PayLink;

/// <summary>Texts of the payment link (send, status, cancel). English by default; Russian built in.</summary>
public sealed record PosPayLinkTexts
{
    public string Command { get; init; } = "Pay link";
    /// <summary>
    /// PosPayLinkCommands.Label fills {time} and adds the 🔗 prefix when a non-empty waiting-until
    /// text is given; otherwise it shows Command.
    /// </summary>
    public string CommandWaiting { get; init; } = "Pay link · until {time}";
    /// <summary>
    /// PosPayLinkCommands.Hint returns this only for the id "payLinkSend" and null for any other
    /// command.
    /// </summary>
    public string CommandHint { get; init; } = "Send the guest a link to pay the bill online.";
    public string Intro { get; init; } = "The guest pays the bill by the link; the order is marked paid by itself.";
    public string AmountLine { get; init; } = "To pay: {amount}";
    public string Channel { get; init; } = "Send by";
    public string ChannelEmail { get; init; } = "E-mail";
    public string ChannelSms { get; init; } = "SMS";
    public string ChannelQr { get; init; } = "QR";
    public string Email { get; init; } = "E-mail";
    public string Phone { get; init; } = "Phone";
    public string EmailPlaceholder { get; init; } = "name@example.com";
    public string PhonePlaceholder { get; init; } = "+1 555 010 0000";
    public string Send { get; init; } = "Send link";
    public string Sending { get; init; } = "Sending…";
    public string Issued { get; init; } = "The link is ready — show the QR to the guest.";
    public string SentEmail { get; init; } = "The link was e-mailed to the guest.";
    public string SentSms { get; init; } = "The link was sent by SMS.";
    /// <summary>
    /// While a link waits, its status is asked every 15 seconds (PosPayLink.PollEvery).
    /// PayLinkView.EffectiveState reports an active link as "expired" once ExpiresAt is reached,
    /// even before the server says so; the three Waiting… outcomes line up with the paid, expired
    /// and cancelled states.
    /// </summary>
    public string Waiting { get; init; } = "Waiting for payment until {time}";
    public string WaitingPaid { get; init; } = "Paid by the link";
    public string WaitingExpired { get; init; } = "The link expired.";
    public string WaitingCancelled { get; init; } = "The link was cancelled.";
    public string Cancelled { get; init; } = "Link cancelled";
    public string Copy { get; init; } = "Copy link";
    public string Copied { get; init; } = "Link copied";
    public string QrHint { get; init; } = "The guest can scan the code to pay.";
    public string Check { get; init; } = "Check payment";
    public string CancelLink { get; init; } = "Cancel link";
    public string CancelConfirm { get; init; } = "Press again to cancel the link.";
    public string Frozen { get; init; } = "While the link is open, the bill cannot be changed.";
    public string ContactInvalid { get; init; } = "Check the e-mail or phone.";
    /// <summary>
    /// RefusalText returns this for the code "save".
    /// </summary>
    public string SaveFirst { get; init; } = "Save the order first.";
    public string Error { get; init; } = "The link could not be made.";
    /// <summary>
    /// RefusalPaid answers both "paid" and "already_paid", and RefusalEmpty answers both "empty"
    /// and "nothing_due".
    /// </summary>
    public string RefusalOffline { get; init; } = "No connection — the link needs the server.";
    public string RefusalPaid { get; init; } = "The order is already paid.";
    public string RefusalEmpty { get; init; } = "Nothing to pay.";
    public string RefusalNoProvider { get; init; } = "No online payment provider is set up.";

    /// <summary>
    /// Any property left out of this initializer keeps its English default; here every property is
    /// given, including a local phone placeholder.
    /// </summary>
    public static PosPayLinkTexts Ru { get; } = new()
    {
        Command = "Ссылка на оплату", CommandWaiting = "Ссылка на оплату · до {time}", CommandHint = "Отправить гостю ссылку для оплаты счёта онлайн.",
        Intro = "Гость оплачивает счёт по ссылке; заказ отметится оплаченным сам.", AmountLine = "К оплате: {amount}",
        Channel = "Отправить через", ChannelEmail = "E-mail", ChannelSms = "SMS", ChannelQr = "QR", Email = "E-mail", Phone = "Телефон",
        EmailPlaceholder = "name@example.com", PhonePlaceholder = "+7 900 000-00-00", Send = "Отправить ссылку", Sending = "Отправка…",
        Issued = "Ссылка готова — покажите гостю QR.", SentEmail = "Ссылка отправлена гостю на e-mail.", SentSms = "Ссылка отправлена по SMS.",
        Waiting = "Ждём оплату до {time}", WaitingPaid = "Оплачено по ссылке", WaitingExpired = "Срок ссылки истёк.",
        WaitingCancelled = "Ссылка отменена.", Cancelled = "Ссылка отменена", Copy = "Копировать ссылку", Copied = "Ссылка скопирована",
        QrHint = "Гость может отсканировать код и оплатить.", Check = "Проверить оплату", CancelLink = "Отменить ссылку",
        CancelConfirm = "Нажмите ещё раз, чтобы отменить ссылку.", Frozen = "Пока ссылка открыта, счёт менять нельзя.",
        ContactInvalid = "Проверьте e-mail или телефон.", SaveFirst = "Сначала сохраните заказ.", Error = "Ссылку создать не удалось.",
        RefusalOffline = "Нет связи — ссылка требует сервера.", RefusalPaid = "Заказ уже оплачен.", RefusalEmpty = "Нечего оплачивать.",
        RefusalNoProvider = "Онлайн-оплата не настроена.",
    };

    /// <summary>
    /// IsRu checks a case-insensitive "ru" prefix; any other or a null locale gets a new English
    /// record on each call.
    /// </summary>
    public static PosPayLinkTexts ForLocale(string? locale) => MoneyTexts.IsRu(locale) ? Ru : new();

    /// <summary>
    /// Forwards to MoneyTexts.Fill for one key, replacing every occurrence of "{key}" ordinally, as
    /// used for the {time} and {amount} templates above.
    /// </summary>
    public static string Fill(string template, string key, string value) => MoneyTexts.Fill(template, key, value);

    /// <summary>The label of a channel chip.</summary>
    public string ChannelLabel(string channel) => channel switch { "email" => ChannelEmail, "sms" => ChannelSms, _ => ChannelQr };

    /// <summary>The text of a server refusal code; null for a code without its own text.</summary>
    public string? RefusalText(string? code) => code switch
    {
        "offline" => RefusalOffline,
        "paid" or "already_paid" => RefusalPaid,
        "empty" or "nothing_due" => RefusalEmpty,
        "no_provider" => RefusalNoProvider,
        "contact" => ContactInvalid,
        "save" => SaveFirst,
        _ => null,
    };
}
