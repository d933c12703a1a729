/*
 * Holds every gift receipt text, on screen and on paper, as init-only properties whose defaults
 * are the English words. Ru is a second instance that overrides them in an object initializer, and
 * ForLocale hands out one of these two shared instances. The Paper texts line up with the fields
 * of GiftReceiptPrintLabels, which Document and Html print. Templates with a braced placeholder
 * are completed through Fill.
 */
namespace DravaTra.Money.GiftReceipt;

/// <summary>Texts of the gift receipt, on screen and on paper. English by default; Russian built in.</summary>
public sealed record PosGiftReceiptTexts
{
    public string Command { get; init; } = "Gift receipt";
    public string CommandHint { get; init; } = "Print a receipt without prices for a present or an exchange.";
    public string Button { get; init; } = "Gift receipt";
    public string Title { get; init; } = "Gift receipt";
    public string Loading { get; init; } = "Loading the receipt…";
    public string NoReceipt { get; init; } = "No receipt yet — pick one by its number.";
    public string NotFound { get; init; } = "The receipt was not found.";
    public string Offline { get; init; } = "The receipts could not be loaded.";
    /// <summary>
    /// The {number} placeholder takes the sale's receipt number. A translation must keep the
    /// placeholder name unchanged, or Fill has nothing to replace.
    /// </summary>
    public string ReceiptLine { get; init; } = "Receipt №{number}";
    public string PickOther { get; init; } = "Another receipt (number or gift code)";
    public string PickNotFound { get; init; } = "No such sale at this location.";
    public string NotAllowed { get; init; } = "A gift receipt is made for a valid sale only.";
    public string KindLabel { get; init; } = "Kind";
    public string KindGift { get; init; } = "Gift";
    public string KindExchange { get; init; } = "Exchange";
    public string KindGiftHint { get; init; } = "No prices: the receipt goes with a present.";
    public string KindExchangeHint { get; init; } = "No prices, with the last day the goods are exchanged.";
    public string LinesLabel { get; init; } = "Items";
    public string LinesHint { get; init; } = "Untick what does not go on the receipt.";
    public string NothingLeft { get; init; } = "Everything on this sale was refunded.";
    /// <summary>
    /// Shown after a quantity and filled the same way, so n = 3 reads "of 3".
    /// </summary>
    public string QtyOf { get; init; } = "of {n}";
    public string DaysLabel { get; init; } = "Exchange days";
    /// <summary>
    /// This matches DaysOf: empty text, or anything outside 1 to 365, gives null days and no
    /// exchange period.
    /// </summary>
    public string DaysHint { get; init; } = "Leave empty for no exchange period.";
    /// <summary>
    /// The {date} placeholder takes the day from ExchangeUntil: the sale's local day plus the days.
    /// </summary>
    public string DaysUntil { get; init; } = "Exchange until {date}";
    public string CodeLabel { get; init; } = "Gift code";
    public string CodeHint { get; init; } = "The shop finds the sale by this code.";
    public string FoundTag { get; init; } = "Gift receipt code found";
    public string FoundHint { get; init; } = "The search matched this sale's gift code.";
    public string Print { get; init; } = "Print";
    public string Printed { get; init; } = "The gift receipt is printed.";
    public string Queued { get; init; } = "The gift receipt waits for the printer.";
    public string PrintFailed { get; init; } = "The gift receipt was not printed.";
    public string Close { get; init; } = "Close";
    /// <summary>
    /// Document and Html both choose the title by GiftReceiptKind. Document prints it centered,
    /// bold and at size 2.
    /// </summary>
    public string PaperTitleGift { get; init; } = "GIFT RECEIPT";
    public string PaperTitleExchange { get; init; } = "EXCHANGE RECEIPT";
    public string PaperReceipt { get; init; } = "Receipt";
    public string PaperDate { get; init; } = "Date";
    public string PaperExchangeUntil { get; init; } = "Exchange until";
    public string PaperCode { get; init; } = "Code";
    public string PaperNotice { get; init; } = "This receipt shows no prices.";
    /// <summary>
    /// GiftReceiptPrintLabels carries a single Hint, so only one of these two reaches a given
    /// receipt. It prints after the code, followed by the notice and any note.
    /// </summary>
    public string PaperHintGift { get; init; } = "Enjoy your present!";
    public string PaperHintExchange { get; init; } = "Bring this receipt to exchange the goods.";

    /// <summary>
    /// Both instances are created once and shared. Because every property is init-only, a changed
    /// text needs a copy made with a with expression.
    /// </summary>
    public static PosGiftReceiptTexts En { get; } = new();

    /// <summary>
    /// Every property is overridden here. One left out would fall back to its English default.
    /// </summary>
    public static PosGiftReceiptTexts Ru { get; } = new()
    {
        Command = "Подарочный чек", CommandHint = "Напечатать чек без цен для подарка или обмена.", Button = "Подарочный чек",
        Title = "Подарочный чек", Loading = "Загружаем чек…", NoReceipt = "Чека нет — выберите его по номеру.", NotFound = "Чек не найден.",
        Offline = "Чеки не загрузились.", ReceiptLine = "Чек №{number}", PickOther = "Другой чек (номер или подарочный код)",
        PickNotFound = "Такой продажи в этой точке нет.", NotAllowed = "Подарочный чек делается только для действующей продажи.",
        KindLabel = "Вид", KindGift = "Подарок", KindExchange = "Обмен", KindGiftHint = "Без цен: чек идёт вместе с подарком.",
        KindExchangeHint = "Без цен, с последним днём обмена.", LinesLabel = "Позиции", LinesHint = "Снимите отметку с того, что не идёт в чек.",
        NothingLeft = "Всё по этой продаже уже возвращено.", QtyOf = "из {n}", DaysLabel = "Дней на обмен",
        DaysHint = "Оставьте пустым, если срока обмена нет.", DaysUntil = "Обмен до {date}", CodeLabel = "Подарочный код",
        CodeHint = "По этому коду магазин найдёт продажу.", FoundTag = "Найден подарочный код", FoundHint = "Поиск совпал с подарочным кодом этой продажи.",
        Print = "Печать", Printed = "Подарочный чек напечатан.", Queued = "Подарочный чек ждёт принтер.", PrintFailed = "Подарочный чек не напечатан.",
        Close = "Закрыть", PaperTitleGift = "ПОДАРОЧНЫЙ ЧЕК", PaperTitleExchange = "ЧЕК ДЛЯ ОБМЕНА", PaperReceipt = "Чек", PaperDate = "Дата",
        PaperExchangeUntil = "Обмен до", PaperCode = "Код", PaperNotice = "В этом чеке нет цен.", PaperHintGift = "Приятного подарка!",
        PaperHintExchange = "Для обмена принесите этот чек.",
    };

    /// <summary>
    /// Any locale that MoneyTexts.IsRu does not accept gets the English texts.
    /// </summary>
    public static PosGiftReceiptTexts ForLocale(string? locale) => MoneyTexts.IsRu(locale) ? Ru : En;

    /// <summary>
    /// Placeholder filling is delegated to MoneyTexts, so gift receipt templates fill the same way
    /// as the other money texts.
    /// </summary>
    public static string Fill(string template, string key, string value) => MoneyTexts.Fill(template, key, value);
}
