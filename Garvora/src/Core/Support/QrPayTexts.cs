/*
 * Holds the QR-payment captions as init-only string properties whose initializers are the English
 * texts, plus three shared static sets: English, Russian and Georgian. ForLocale takes the part of
 * the locale before the first hyphen or underscore, lowercases it and returns the matching shared
 * set, so every caller for a language gets the same instance. Fill replaces one placeholder per
 * call, so Partial needs two calls: Fill(Fill(Partial, "paid", "5.00"), "due", "3.00") gives "Paid
 * 5.00, 3.00 left".
 */
namespace Garvora.Core.Support;

/// <summary>
/// Подписи оплаты по QR-ссылке (окно кассы и экран покупателя): английский по умолчанию, русский
/// и грузинский. Плейсхолдеры <c>{paid}</c> и <c>{due}</c> подставляет <see cref="Fill"/>.
/// </summary>
public sealed class QrPayTexts
{
    /// <summary>
    /// The properties are init-only, so the shared sets cannot change once their static
    /// initializers have run; a caller that needs other wording builds its own instance.
    /// </summary>
    public string Command { get; init; } = "Pay by QR";
    public string Title { get; init; } = "Payment by QR code";
    public string DueLabel { get; init; } = "Amount due";
    public string Preparing { get; init; } = "Preparing the payment link…";
    public string Waiting { get; init; } = "Waiting for the guest to pay";
    public string ScanHint { get; init; } = "The guest scans the code with a phone camera and pays online";
    public string DisplayHint { get; init; } = "Scan to pay";
    public string CopyLink { get; init; } = "Copy link";
    public string LinkCopied { get; init; } = "Link copied";
    public string LinkError { get; init; } = "Could not get a payment link";
    public string Offline { get; init; } = "No connection — the payment status cannot be checked";
    public string Unsent { get; init; } = "Send the new items to the order first";
    /// <summary>Оплачена часть: <c>{paid}</c> — оплачено онлайн, <c>{due}</c> — остаток.</summary>
    public string Partial { get; init; } = "Paid {paid}, {due} left";
    public string Covered { get; init; } = "Paid in full";
    public string TakeRest { get; init; } = "Take the rest another way";
    public string ClosedElsewhere { get; init; } = "The order was closed on another device";
    public string CloseFailed { get; init; } = "Paid, but the order could not be closed — try again";
    public string NoProviders { get; init; } = "No online payment provider is set up for this location";
    public string Close { get; init; } = "Close";

    /// <summary>
    /// Built with no initializers, so every caption is the English default. ForLocale returns this
    /// set for null, "en" and any other language: "de-DE" becomes "de" and falls through to it.
    /// </summary>
    private static readonly QrPayTexts En = new();

    /// <summary>
    /// Sets every caption. A property left out here would show its English default among Russian
    /// texts. Partial keeps both {paid} and {due} so that Fill still finds them.
    /// </summary>
    private static readonly QrPayTexts Ru = new()
    {
        Command = "Оплата по QR", Title = "Оплата по QR-коду", DueLabel = "К оплате",
        Preparing = "Готовим ссылку на оплату…", Waiting = "Ждём оплату гостя",
        ScanHint = "Гость сканирует код камерой телефона и платит онлайн", DisplayHint = "Отсканируйте для оплаты",
        CopyLink = "Скопировать ссылку", LinkCopied = "Ссылка скопирована",
        LinkError = "Не удалось получить ссылку на оплату",
        Offline = "Нет связи — статус оплаты не проверить", Unsent = "Сначала отправьте новые позиции в заказ",
        Partial = "Оплачено {paid}, осталось {due}", Covered = "Оплачено полностью",
        TakeRest = "Остаток — другим способом", ClosedElsewhere = "Заказ закрыт на другом устройстве",
        CloseFailed = "Оплачено, но заказ не закрылся — попробуйте ещё раз",
        NoProviders = "Для этой точки не подключена онлайн-оплата", Close = "Закрыть",
    };

    /// <summary>
    /// Chosen for "ka", "ka-GE" or "KA_ge" after the split and lowercasing. Like the Russian set,
    /// its Partial must keep the {paid} and {due} placeholders.
    /// </summary>
    private static readonly QrPayTexts Ka = new()
    {
        Command = "QR-ით გადახდა", Title = "გადახდა QR კოდით", DueLabel = "გადასახდელი",
        Preparing = "გადახდის ბმული მზადდება…", Waiting = "ველოდებით სტუმრის გადახდას",
        ScanHint = "სტუმარი ტელეფონის კამერით ასკანერებს კოდს და იხდის ონლაინ", DisplayHint = "დაასკანერეთ გადასახდელად",
        CopyLink = "ბმულის კოპირება", LinkCopied = "ბმული დაკოპირდა",
        LinkError = "გადახდის ბმული ვერ მივიღეთ",
        Offline = "კავშირი არ არის — გადახდის სტატუსი ვერ მოწმდება", Unsent = "ჯერ ახალი პოზიციები გააგზავნეთ შეკვეთაში",
        Partial = "გადახდილია {paid}, დარჩა {due}", Covered = "სრულად გადახდილია",
        TakeRest = "დარჩენილი — სხვა გზით", ClosedElsewhere = "შეკვეთა სხვა მოწყობილობაზე დაიხურა",
        CloseFailed = "გადახდილია, მაგრამ შეკვეთა ვერ დაიხურა — სცადეთ ხელახლა",
        NoProviders = "ამ წერტილისთვის ონლაინ გადახდა არ არის მიერთებული", Close = "დახურვა",
    };

    /// <summary>Набор для локали интерфейса ("ru-RU", "ka_GE", "en"); прочие языки — английский.</summary>
    public static QrPayTexts ForLocale(string? locale) =>
        (locale ?? "en").Split('-', '_')[0].ToLowerInvariant() switch
        {
            "ru" => Ru,
            "ka" => Ka,
            _ => En,
        };

    /// <summary>Подставляет значение вместо одного плейсхолдера <c>{key}</c>.</summary>
    public static string Fill(string template, string key, string value) =>
        template.Replace("{" + key + "}", value, StringComparison.Ordinal);
}
