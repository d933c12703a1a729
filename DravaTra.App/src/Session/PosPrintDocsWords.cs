/*
 * Picks one of three languages from a locale string once, at construction, and serves every label
 * of the print-document sheet, the Wi-Fi, voucher, stop-list and whole-order print buttons, and
 * the voucher's receipt words in that language. Each label is a read-only property or method that
 * passes its English, Russian and Georgian text to the one selector P. Nothing changes after
 * construction, so a locale switch needs a new instance. Text with a {reason} placeholder comes
 * back raw; the caller fills it in.
 */
using System;
using DravaTra.Money.Paper;
using DravaTra.Print;

namespace DravaTra.App.Session;

/// <summary>
/// How the print-document sheet reads — «Печать» (ru), «Print» (en),
/// «ბეჭდვა» (ka). Three tiers, matching the rest of the POS UI:
/// Russian (ru), Georgian (ka), English for anything else — so a locale
/// with no dictionary row still gets readable labels instead of the key.
/// </summary>
public sealed class PosPrintDocsWords
{
    /// <summary>
    /// Only ever holds "ru", "ka" or "en", because Lang maps every other input to "en"; P compares
    /// against exactly these three values.
    /// </summary>
    private readonly string _l;

    public PosPrintDocsWords(string locale) => _l = Lang(locale);

    /// <summary>
    /// Accepts null, which becomes "en", so the constructor never throws on a missing locale.
    /// </summary>
    private static string Lang(string? l)
    {
        // Lowercasing first lets "RU" or "Ka-GE" match the lowercase checks below.
        l = string.IsNullOrEmpty(l) ? "en" : l.ToLowerInvariant();
        // Keeps only the language part of a tagged locale, e.g. "ru-RU" becomes "ru" and "ka-GE"
        // becomes "ka". A one-letter code such as "r" stays as it is and then falls to English.
        if (l.Length > 2) l = l[..2];
        // Any language without a column here, e.g. "de" from "de-DE", resolves to English.
        return l is "ru" or "ka" ? l : "en";
    }

    /// <summary>
    /// The parameters run English, Russian, Georgian, not in the order of the tiers. Swapping two
    /// arguments at a call site shows the wrong language without any error, since all three are
    /// plain strings.
    /// </summary>
    private string P(string en, string ru, string ka) => _l switch
    {
        "ru" => ru, "ka" => ka, _ => en,
    };

    /// <summary>
    /// These labels are all computed on each read; they never cache, which is harmless because _l
    /// is fixed.
    /// </summary>
    public string Main      => P("Main",      "Главное",  "მთავარი");
    public string MoreShow  => P("More settings ↓",       "Ещё настройки ↓",   "მეტი პარამეტრი ↓");
    public string MoreHide  => P("Hide more settings ↑",  "Скрыть ↑",          "დამალვა ↑");
    public string MoreEmpty => P("Everything for this document is already in “Main”.",
                                 "Всё для этого документа уже в «Главном».",
                                 "ამ დოკუმენტის ყველა პარამეტრი უკვე „მთავარშია“.");
    public string Search   => P("Find a document", "Найти документ", "დოკუმენტის ძებნა");
    public string SearchEmpty => P("Nothing found", "Ничего не найдено", "ვერაფერი მოიძებნა");
    public string SearchClear => P("Clear search", "Сбросить поиск", "ძებნის გასუფთავება");
    public string Recent => P("Recent", "Недавние", "ბოლოს გახსნილი");
    public string BackToList => P("← To the list", "← К списку", "← სიაში");
    public string OwnLevels => P("Own settings at:", "Своё у:", "საკუთარი პარამეტრები:");
    public string OwnHere => P("this register", "эта касса", "ეს სალარო");
    public string Presets => P("Ready-made looks", "Готовые варианты", "მზა ვარიანტები");
    public string PresetApply => P("Apply", "Применить", "გამოყენება");
    /// <summary>
    /// The Russian text uses a full-width plus sign while the other two use the ASCII one, so the
    /// three strings are not identical apart from the words.
    /// </summary>
    public string CodeAdd => P("+ Code", "＋ Код", "+ კოდი");
    public string CodeRemove => P("Remove", "Убрать", "წაშლა");
    public string CodeValue => P("Code content", "Что в коде", "კოდის შიგთავსი");
    public string CodeCaption => P("Caption under the code", "Подпись под кодом", "წარწერა კოდის ქვეშ");
    public string CodeVars => P("Placeholders:", "Подстановки:", "ჩანაცვლებები:");
    /// <summary>
    /// Shown under a QR the formatter would refuse — so the cashier
    /// learns it when reading the flow, not when the guest's code comes out blank.
    /// </summary>
    public string CodeError => P("The code will not print: {reason}",
                                 "Код не напечатается: {reason}",
                                 "კოდი არ დაიბეჭდება: {reason}");
    /// <summary>
    /// Pairs with CodeError: that one shows the reason while editing, and this one is the shorter
    /// line for a blocked save.
    /// </summary>
    public string CodeErrorSave => P("Fix the code before saving.",
                                     "Исправьте код перед сохранением.",
                                     "შენახვამდე გაასწორეთ კოდი.");

    /// <summary>
    /// Labels the choice that leaves a setting at its current value, as opposed to Yes and No
    /// below.
    /// </summary>
    public string Today => P("As now", "Как сейчас", "როგორც ახლა");
    public string On => P("Yes", "Да", "დიახ");
    public string Off => P("No", "Нет", "არა");
    public string FeedBottom => P("Blank lines before the cut", "Пустых строк перед отрезом", "ცარიელი ხაზები ჭრის წინ");
    public string FontParts => P("Part sizes", "Размеры частей", "ნაწილების ზომა");
    public string PartAsText => P("As text size", "Как размер текста", "როგორც ტექსტის ზომა");
    public string FallbackNone => P("No backup printer", "Без запасного", "სარეზერვოს გარეშე");
    public string KitchenSort => P("Item order", "Порядок позиций", "პოზიციების რიგი");
    public string KitchenSplit => P("Tickets", "Бланки", "ბლანკები");
    public string KitchenChanges => P("Order changes", "Изменения заказа", "შეკვეთის ცვლილებები");
    public string KitchenModifiers => P("Modifiers", "Модификаторы", "მოდიფიკატორები");

    public string WifiTitle => P("Wi-Fi slip", "Талон Wi-Fi", "Wi-Fi ტალონი");
    /// <summary>Button that opens the asking dialog from the bill menu.</summary>
    public string WifiButton => P("📶 Wi-Fi slip", "📶 Талон Wi-Fi", "📶 Wi-Fi ტალონი");
    public string WifiSsid => P("Network name", "Имя сети", "ქსელის სახელი");
    public string WifiPassword => P("Password", "Пароль", "პაროლი");
    public string WifiRemember => P("Remember on this register", "Запомнить на этой кассе", "დამახსოვრება ამ სალაროზე");
    public string WifiPrint => P("🖨 Print", "🖨 Печать", "🖨 ბეჭდვა");
    public string WifiCancel => P("Cancel", "Отмена", "გაუქმება");
    /// <summary>
    /// The 32 and 63 character limits exist here only as words; this class checks no input, so any
    /// validation elsewhere must keep the same numbers.
    /// </summary>
    public string WifiInvalid => P(
        "Enter the network name (up to 32 characters); a password is up to 63 characters.",
        "Введите имя сети (до 32 знаков); пароль — до 63 знаков.",
        "შეიყვანეთ ქსელის სახელი (32 სიმბოლომდე); პაროლი — 63 სიმბოლომდე.");
    public string VoucherButton => P("🖨 Print certificate", "🖨 Печать сертификата", "🖨 სერტიფიკატის ბეჭდვა");
    public string VoucherTitle => P("Gift certificate", "Подарочный сертификат", "სასაჩუქრე სერტიფიკატი");
    /// <summary>
    /// The stop list sits on a shelf between the menu and the order, and nobody
    /// reaches it — not the owner who emptied it, not the host who meets a guest
    /// with a list of dishes in hand. It opens here instead, on the screen where
    /// those two are standing.
    /// </summary>
    public string StopListPrint => P("🖨 Print", "🖨 Печать", "🖨 ბეჭდვა");
    /// <summary>
    /// The hint goes with StopListPrint above, whose own text is the same as WifiPrint.
    /// </summary>
    public string StopListPrintHint => P("Print the stop list for the kitchen",
        "Напечатать стоп-лист на кухню", "დაბეჭდეთ სტოპ-სია სამზარეულოსთვის");

    public string WholeOrder => P("🖨 Whole order ▾", "🖨 Весь заказ ▾", "🖨 მთლიანი შეკვეთა ▾");
    public string WholeOrderTitle => P("Whole order", "Весь заказ", "მთლიანი შეკვეთა");
    public string OrderTicket => P("# Number ticket", "# Талон с номером", "# ნომრიანი ტალონი");
    public string OrderTicketHint => P(
        "Print a ticket with the order number the guest waits for",
        "Напечатать талон с номером заказа, по которому гостя позовут",
        "დაბეჭდეთ ტალონი შეკვეთის ნომრით, რომლითაც სტუმარს დაუძახებენ");
    public string Expo => P("🧾 Expo runner", "🧾 Бегунок раздачи", "🧾 გაცემის ფურცელი");
    public string ExpoHint => P(
        "Print the whole order for the pass: by station and course, with boxes to tick",
        "Напечатать весь заказ для раздачи: по цехам и курсам, с квадратиками для отметок",
        "დაბეჭდეთ მთელი შეკვეთა გაცემისთვის: საამქროებისა და კურსების მიხედვით, მოსანიშნი უჯრებით");
    public string Slip => P("🖨 Delivery slip", "🖨 Бланк доставки", "🖨 მიწოდების ბლანკი");
    public string SlipHint => P(
        "Print the address, phone, items and amount to pay for the courier",
        "Напечатать адрес, телефон, состав и сумму к оплате для курьера",
        "დაბეჭდეთ მისამართი, ტელეფონი, შემადგენლობა და გადასახდელი თანხა კურიერისთვის");
    public string WifiHint => P(
        "Print the network name, password and a QR code to connect",
        "Напечатать имя сети, пароль и QR для подключения",
        "დაბეჭდეთ ქსელის სახელი, პაროლი და მისაერთებელი QR");
    /// <summary>
    /// Shown in place of a print when the order has no items.
    /// </summary>
    public string NothingToPrint => P("Nothing to print: the order has no items",
        "Печатать нечего: в заказе нет позиций", "დასაბეჭდი არაფერია: შეკვეთაში პოზიციები არ არის");

    /// <summary>
    /// Builds a fresh VoucherLabels on each call, with twelve strings passed by position. Their
    /// order must match the constructor's parameters: receipt, order, date, subtotal, total,
    /// payment, cash, card, other, gift card, change and thanks. A mismatch would silently put one
    /// word where another belongs.
    /// </summary>
    public VoucherLabels VoucherLabels() => new(
        P("Receipt", "Чек", "ჩეკი"),
        P("Order", "Заказ", "შეკვეთა"),
        P("Date", "Дата", "თარიღი"),
        P("Subtotal", "Подытог", "შუალედური ჯამი"),
        P("Total", "Итого", "სულ"),
        P("Payment", "Оплата", "გადახდა"),
        P("Cash", "Наличные", "ნაღდი"),
        P("Card", "Карта", "ბარათი"),
        P("Other", "Другое", "სხვა"),
        P("Gift card", "Подарочная карта", "სასაჩუქრე ბარათი"),
        P("Change", "Сдача", "ხურდა"),
        P("Thank you!", "Спасибо!", "გმადლობთ!"));

    /// <summary>How the parts of a ticket read in the editor, in their own words.</summary>
    public string Part(string part) => part switch
    {
        "header" => P("Header", "Шапка", "ზედა ნაწილი"),
        "items" => P("Items", "Позиции", "პოზიციები"),
        "total" or "totals" => P("Total", "Итог", "ჯამი"),
        "footer" => P("Footer", "Подвал", "ქვედა ნაწილი"),
        "customer" => P("Customer", "Клиент", "კლიენტი"),
        _ => P("More blocks", "Ещё блоки", "სხვა ბლოკები"),
    };
}
