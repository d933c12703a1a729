/*
 * Localized texts for the tax-free window, its settings tab and the printed A4 sheet, as one
 * immutable record with an English default on every property and a Russian instance built from it.
 * A caller picks an instance with ForLocale and fills the brace placeholders (such as {number},
 * {name}, {date}, {amount}) through Fill. Many groups of properties are named after values used
 * elsewhere in the tax-free code: the Block texts after TaxFreeCheck.Block, the Excl texts after
 * TaxFreeLine.Excluded, the Errors texts after TaxFreeException codes, and the OperatorNames texts
 * after the operators of TaxFreeSettings.
 */
namespace DravaTra.Money.TaxFree;

/// <summary>Texts of the tax-free window and its A4 sheet. English by default; Russian built in.</summary>
public sealed record PosTaxFreeTexts
{
    /// <summary>
    /// Each property is init-only, so the shared En and Ru instances cannot change after
    /// construction; a variant needs a copy made with a with-expression.
    /// </summary>
    public string Command { get; init; } = "Tax free";
    public string CommandHint { get; init; } = "Issue a VAT refund form for a tourist's purchase.";
    public string Title { get; init; } = "Tax free";
    public string TabIssue { get; init; } = "Issue";
    public string TabSettings { get; init; } = "Settings";
    public string Close { get; init; } = "Close";
    public string Loading { get; init; } = "Loading receipts…";
    public string NoReceipt { get; init; } = "No sale yet — pick a receipt by its number.";
    /// <summary>
    /// Two wordings of the same state; the NoRights one replaces the pointer to settings with a
    /// note that a manager can turn it on.
    /// </summary>
    public string Disabled { get; init; } = "Tax free is off for this location.";
    public string DisabledNoRights { get; init; } = "Tax free is off for this location. A manager can turn it on.";
    public string OpenSettings { get; init; } = "Open settings";
    /// <summary>
    /// The placeholder names inside braces are keys for Fill and must be spelled the same in every
    /// language, or the fill leaves the raw placeholder in the text.
    /// </summary>
    public string ReceiptLine { get; init; } = "Receipt №{number}";
    public string PickOther { get; init; } = "Another receipt";
    public string PickPlaceholder { get; init; } = "Receipt number";
    public string PickNotFound { get; init; } = "No such receipt at this location.";
    public string IssuedTitle { get; init; } = "Tax-free form issued";
    /// <summary>
    /// Three placeholders are filled here (name, number, date), so this needs three calls to Fill,
    /// one per key.
    /// </summary>
    public string IssuedLine { get; init; } = "{name} · №{number} · {date}";
    public string HistoryVoidedTag { get; init; } = "Form voided";
    public string VoidedLine { get; init; } = "Voided {date}";
    public string ColItem { get; init; } = "Item";
    public string ColQty { get; init; } = "Qty";
    public string ColVat { get; init; } = "VAT";
    public string ColTotal { get; init; } = "Total";
    /// <summary>
    /// These four Excl texts are named after the reasons a TaxFreeLine can carry in Excluded:
    /// service, excise, refunded and noVat; a line with a null reason counts toward the goods.
    /// </summary>
    public string ExclService { get; init; } = "a service";
    public string ExclExcise { get; init; } = "excise goods";
    public string ExclRefunded { get; init; } = "refunded";
    public string ExclNoVat { get; init; } = "no VAT";
    public string GoodsTotal { get; init; } = "VAT · goods total";
    public string VatTotal { get; init; } = "VAT";
    /// <summary>
    /// TaxFreeCheck.Threshold pairs an amount with a flag for whether VAT is included, which picks
    /// between ThresholdWithVat and ThresholdNoVat; a null threshold has its own text,
    /// ThresholdNone.
    /// </summary>
    public string ThresholdWithVat { get; init; } = "Minimum purchase {amount} with VAT";
    public string ThresholdNoVat { get; init; } = "Minimum purchase {amount} without VAT";
    public string ThresholdNone { get; init; } = "No minimum purchase";
    /// <summary>
    /// Goes with TaxFreeCheck.Approx, which is set when VAT came from rates rather than from
    /// amounts in the fiscal data.
    /// </summary>
    public string ApproxNote { get; init; } = "VAT is worked out from the rates; the fiscal receipt is what counts.";
    /// <summary>
    /// The four Block texts are named after the TaxFreeCheck.Block values not_sale, pending,
    /// no_lines and below_min; a null Block means the form can be issued and none of them is shown.
    /// </summary>
    public string BlockNotSale { get; init; } = "A form is issued for a sale only.";
    public string BlockPending { get; init; } = "The receipt is not registered yet — try again shortly.";
    public string BlockNoLines { get; init; } = "No line of this receipt qualifies.";
    public string BlockBelowMin { get; init; } = "The purchase is below the minimum.";
    public string TouristTitle { get; init; } = "Tourist";
    public string TouristName { get; init; } = "Name as in the passport";
    public string TouristNameHintLatin { get; init; } = "In Latin letters, as in the passport.";
    public string TouristPassport { get; init; } = "Passport number";
    public string PassportCountry { get; init; } = "Passport country";
    public string ResidenceCountry { get; init; } = "Country of residence";
    public string CountryPlaceholder { get; init; } = "Choose a country";
    /// <summary>
    /// TaxFreeMark stores only PassportLast4 and the passport country, not the full number.
    /// </summary>
    public string PrivacyNote { get; init; } = "The passport details go on the form only; the till keeps just the last four characters.";
    public string ErrName { get; init; } = "Enter the name.";
    public string ErrNameLatin { get; init; } = "Use Latin letters.";
    public string ErrPassport { get; init; } = "Check the passport number.";
    /// <summary>
    /// ErrEaeu is worded like ErrorsEaeuPassport further down; the Err texts are named for form
    /// fields, the Errors texts for server codes.
    /// </summary>
    public string ErrEaeu { get; init; } = "Citizens of the EAEU get no tax-free refund.";
    public string ErrCountry { get; init; } = "Choose the country.";
    public string DocumentFlow { get; init; } = "The form is issued by the store and printed on A4; the tourist has it stamped at customs.";
    public string DocumentLegal { get; init; } = "The form is a fiscal document of the store.";
    public string IssueDocument { get; init; } = "Issue the form";
    public string OperatorFlow { get; init; } = "Print the sheet, fill in the operator's form, then record its number.";
    public string PrintSheet { get; init; } = "Print sheet";
    public string OpenPortal { get; init; } = "Operator's portal";
    public string FormNumber { get; init; } = "Form number";
    public string FormNumberHint { get; init; } = "6 to 40 letters, digits, dashes or slashes.";
    public string RecordForm { get; init; } = "Record the form";
    public string ReprintHint { get; init; } = "A reprint shows the form as issued.";
    public string Reprint { get; init; } = "Reprint";
    public string VoidButton { get; init; } = "Void the form";
    public string VoidConfirm { get; init; } = "Void form №{number}?";
    public string VoidReason { get; init; } = "Why is it voided?";
    public string DoneRecorded { get; init; } = "The tax-free form is recorded.";
    public string DoneVoided { get; init; } = "The tax-free form is voided.";
    public string PopupBlocked { get; init; } = "The browser did not open the sheet.";
    /// <summary>
    /// The Errors texts are named after the TaxFreeException codes in snake case (already_issued
    /// becomes ErrorsAlreadyIssued). Any code without its own text can fall back to ErrorsFailed.
    /// </summary>
    public string ErrorsAlreadyIssued { get; init; } = "A form was issued for this receipt already.";
    public string ErrorsNotIssued { get; init; } = "No form was issued for this receipt.";
    public string ErrorsNotASale { get; init; } = "The receipt is not a sale.";
    public string ErrorsEaeuPassport { get; init; } = "Citizens of the EAEU get no tax-free refund.";
    public string ErrorsLineRefunded { get; init; } = "A line was refunded since — check the receipt again.";
    public string ErrorsGoodsTotalExceedsReceipt { get; init; } = "The goods total is more than the receipt.";
    /// <summary>
    /// PosTaxFreeClient produces receipt_not_found for an HTTP 404 and forbidden for a 401 or 403
    /// when the server sends no error code of its own.
    /// </summary>
    public string ErrorsReceiptNotFound { get; init; } = "The receipt was not found.";
    public string ErrorsForbidden { get; init; } = "You may not issue tax-free forms.";
    /// <summary>
    /// failed is also the code PosTaxFreeClient throws for any other status without a code, and
    /// when an issue or void reply has no mark in it.
    /// </summary>
    public string ErrorsFailed { get; init; } = "The request failed — try again.";
    public string Save { get; init; } = "Save";
    public string Saved { get; init; } = "Settings saved.";
    public string SaveFailed { get; init; } = "The settings were not saved.";
    public string SetEnabled { get; init; } = "Tax free is on";
    public string SetEnabledHint { get; init; } = "Shows the tax-free command on the tills of this location.";
    public string SetOperator { get; init; } = "Who makes the forms";
    public string SetSelfHint { get; init; } = "The store issues its own forms.";
    /// <summary>
    /// PosTaxFreeSettingsRepository.Normalize keeps the operator's name only when the operator is
    /// "other", so this field matters for that choice alone.
    /// </summary>
    public string SetOperatorName { get; init; } = "Operator's name";
    public string SetMerchantId { get; init; } = "Merchant id";
    /// <summary>
    /// Normalize keeps a portal only if the text parses as an absolute http or https address;
    /// anything else is saved as null.
    /// </summary>
    public string SetPortalUrl { get; init; } = "Operator's portal";
    public string SetPortalUrlHint { get; init; } = "The page the form number comes from.";
    public string SetMinTotal { get; init; } = "Minimum purchase";
    /// <summary>
    /// An empty field becomes a null MinTotal. Normalize also turns zero or a negative amount into
    /// null and rounds the rest to two places away from zero, so 12.345 is stored as 12.35.
    /// </summary>
    public string SetMinTotalHint { get; init; } = "Empty follows the country's rule.";
    public string SetMinIncludesVat { get; init; } = "The minimum includes VAT";
    /// <summary>
    /// Filled from a TaxFreeCountryRule with both an amount and a name; SetCountryRuleUnverified
    /// takes only the name and goes with a rule whose Verified flag is false.
    /// </summary>
    public string SetCountryRule { get; init; } = "The country's minimum is {amount} ({name}).";
    public string SetCountryRuleUnverified { get; init; } = "The country's rule ({name}) is not checked; set the minimum yourself.";
    public string SetNoApi { get; init; } = "The operator gets the forms from its portal; the till does not send them.";
    /// <summary>
    /// The four operator names are named after the operator values self, globalBlue, planet and
    /// other that TaxFreeSettings describes; "self" is the default in TaxFreeSettings.Default and
    /// TaxFreeMark.
    /// </summary>
    public string OperatorNamesSelf { get; init; } = "The store";
    public string OperatorNamesGlobalBlue { get; init; } = "Global Blue";
    public string OperatorNamesPlanet { get; init; } = "Planet";
    public string OperatorNamesOther { get; init; } = "Another operator";
    /// <summary>
    /// The two sheet titles are named after the two TaxFreeMark kinds: a document the seller makes,
    /// and a purchase sheet for an operator's form.
    /// </summary>
    public string DocTitleDocument { get; init; } = "Tax-free document";
    public string DocTitleOperator { get; init; } = "Tax-free purchase sheet";
    public string DocNumber { get; init; } = "Document";
    public string DocFormNumber { get; init; } = "Form";
    public string DocReceipt { get; init; } = "Receipt";
    public string DocSeller { get; init; } = "Seller";
    public string DocSellerTaxId { get; init; } = "Tax id";
    public string DocSellerAddress { get; init; } = "Address";
    public string DocMerchantId { get; init; } = "Merchant id";
    public string DocOperator { get; init; } = "Operator";
    public string DocTourist { get; init; } = "Tourist";
    public string DocPassport { get; init; } = "Passport";
    public string DocPassportCountry { get; init; } = "Passport country";
    public string DocResidenceCountry { get; init; } = "Country of residence";
    public string DocColNo { get; init; } = "№";
    public string DocColName { get; init; } = "Goods";
    public string DocColArticle { get; init; } = "Article";
    public string DocColUnit { get; init; } = "Unit";
    public string DocColQty { get; init; } = "Qty";
    public string DocColVat { get; init; } = "VAT";
    public string DocColTotal { get; init; } = "Total";
    public string DocUnitPcs { get; init; } = "pcs";
    public string DocTotal { get; init; } = "Total";
    public string DocCustomsMark { get; init; } = "Customs mark";
    public string DocSellerSign { get; init; } = "Seller";
    public string DocTouristSign { get; init; } = "Tourist";

    /// <summary>
    /// English is just the property defaults, so a text added above shows up in English right away.
    /// </summary>
    public static PosTaxFreeTexts En { get; } = new();

    /// <summary>
    /// Russian is built by overriding the English defaults in an object initializer. Any property
    /// left out here keeps its English text instead of failing, so a missing translation shows in
    /// English. Some values, such as Command and IssuedLine, are meant to stay the same as in
    /// English.
    /// </summary>
    public static PosTaxFreeTexts Ru { get; } = new()
    {
        Command = "Tax free", CommandHint = "Оформить документ на возврат НДС туристу.", Title = "Tax free", TabIssue = "Оформление",
        TabSettings = "Настройка", Close = "Закрыть", Loading = "Загружаем чеки…", NoReceipt = "Продажи нет — выберите чек по номеру.",
        Disabled = "Tax free в этой точке выключен.", DisabledNoRights = "Tax free в этой точке выключен. Включить может менеджер.",
        OpenSettings = "Открыть настройку", ReceiptLine = "Чек №{number}", PickOther = "Другой чек", PickPlaceholder = "Номер чека",
        PickNotFound = "Такого чека в этой точке нет.", IssuedTitle = "Документ tax free оформлен", IssuedLine = "{name} · №{number} · {date}",
        HistoryVoidedTag = "Документ аннулирован", VoidedLine = "Аннулирован {date}", ColItem = "Товар", ColQty = "Кол-во", ColVat = "НДС",
        ColTotal = "Сумма", ExclService = "услуга", ExclExcise = "подакцизный товар", ExclRefunded = "возвращён", ExclNoVat = "без НДС",
        GoodsTotal = "НДС · сумма товаров", VatTotal = "НДС", ThresholdWithVat = "Минимальная покупка {amount} с НДС",
        ThresholdNoVat = "Минимальная покупка {amount} без НДС", ThresholdNone = "Минимальной суммы нет",
        ApproxNote = "НДС рассчитан по ставкам; верен фискальный чек.", BlockNotSale = "Документ оформляется только на продажу.",
        BlockPending = "Чек ещё не зарегистрирован — попробуйте чуть позже.", BlockNoLines = "В чеке нет подходящих позиций.",
        BlockBelowMin = "Покупка меньше минимальной суммы.", TouristTitle = "Турист", TouristName = "Имя как в паспорте",
        TouristNameHintLatin = "Латиницей, как в паспорте.", TouristPassport = "Номер паспорта", PassportCountry = "Страна паспорта",
        ResidenceCountry = "Страна проживания", CountryPlaceholder = "Выберите страну",
        PrivacyNote = "Паспортные данные идут только в документ; касса хранит лишь последние четыре знака.",
        ErrName = "Введите имя.", ErrNameLatin = "Латинскими буквами.", ErrPassport = "Проверьте номер паспорта.",
        ErrEaeu = "Гражданам ЕАЭС tax free не положен.", ErrCountry = "Выберите страну.",
        DocumentFlow = "Документ оформляет магазин и печатает на A4; турист ставит на нём отметку таможни.",
        DocumentLegal = "Документ — фискальный документ магазина.", IssueDocument = "Оформить документ",
        OperatorFlow = "Напечатайте лист, заполните бланк оператора и запишите его номер.", PrintSheet = "Печать листа",
        OpenPortal = "Портал оператора", FormNumber = "Номер бланка", FormNumberHint = "От 6 до 40 букв, цифр, дефисов или косых черт.",
        RecordForm = "Записать бланк", ReprintHint = "Повторная печать показывает документ как оформлен.", Reprint = "Печать ещё раз",
        VoidButton = "Аннулировать", VoidConfirm = "Аннулировать документ №{number}?", VoidReason = "Почему аннулируется?",
        DoneRecorded = "Документ tax free записан.", DoneVoided = "Документ tax free аннулирован.", PopupBlocked = "Браузер не открыл лист.",
        ErrorsAlreadyIssued = "На этот чек документ уже оформлен.", ErrorsNotIssued = "На этот чек документ не оформлялся.",
        ErrorsNotASale = "Чек — не продажа.", ErrorsEaeuPassport = "Гражданам ЕАЭС tax free не положен.",
        ErrorsLineRefunded = "Позицию уже вернули — проверьте чек заново.", ErrorsGoodsTotalExceedsReceipt = "Сумма товаров больше чека.",
        ErrorsReceiptNotFound = "Чек не найден.", ErrorsForbidden = "Вам нельзя оформлять tax free.", ErrorsFailed = "Запрос не прошёл — повторите.",
        Save = "Сохранить", Saved = "Настройка сохранена.", SaveFailed = "Настройка не сохранилась.", SetEnabled = "Tax free включён",
        SetEnabledHint = "Показывает команду tax free на кассах этой точки.", SetOperator = "Кто оформляет документы",
        SetSelfHint = "Магазин оформляет документы сам.", SetOperatorName = "Название оператора", SetMerchantId = "Идентификатор продавца",
        SetPortalUrl = "Портал оператора", SetPortalUrlHint = "Страница, где берётся номер бланка.", SetMinTotal = "Минимальная покупка",
        SetMinTotalHint = "Пусто — по правилу страны.", SetMinIncludesVat = "Минимум с НДС", SetCountryRule = "Минимум страны — {amount} ({name}).",
        SetCountryRuleUnverified = "Правило страны ({name}) не проверено; задайте минимум сами.",
        SetNoApi = "Оператор выдаёт бланки на своём портале; касса их не отправляет.", OperatorNamesSelf = "Магазин",
        OperatorNamesGlobalBlue = "Global Blue", OperatorNamesPlanet = "Planet", OperatorNamesOther = "Другой оператор",
        DocTitleDocument = "Документ (чек) для компенсации НДС", DocTitleOperator = "Лист покупки tax free", DocNumber = "Документ",
        DocFormNumber = "Бланк", DocReceipt = "Чек", DocSeller = "Продавец", DocSellerTaxId = "ИНН", DocSellerAddress = "Адрес",
        DocMerchantId = "Идентификатор продавца", DocOperator = "Оператор", DocTourist = "Турист", DocPassport = "Паспорт",
        DocPassportCountry = "Страна паспорта", DocResidenceCountry = "Страна проживания", DocColNo = "№", DocColName = "Товар",
        DocColArticle = "Артикул", DocColUnit = "Ед.", DocColQty = "Кол-во", DocColVat = "НДС", DocColTotal = "Сумма", DocUnitPcs = "шт",
        DocTotal = "Итого", DocCustomsMark = "Отметка таможни", DocSellerSign = "Продавец", DocTouristSign = "Турист",
    };

    /// <summary>
    /// Russian is returned only when MoneyTexts.IsRu accepts the locale; any other locale falls
    /// back to English, and the return is the shared instance, not a copy.
    /// </summary>
    public static PosTaxFreeTexts ForLocale(string? locale) => MoneyTexts.IsRu(locale) ? Ru : En;

    /// <summary>
    /// Replaces one placeholder per call through MoneyTexts.Fill, so texts with several keys need
    /// one call per key.
    /// </summary>
    public static string Fill(string template, string key, string value) => MoneyTexts.Fill(template, key, value);
}
