/*
 * Holds two per-language label tables for printed order papers, one for the online-order document
 * and one for the delivery slip, plus two helpers to read them. A caller passes either Online or
 * Delivery to For with a language code to pick one language's table, then reads each label from
 * that table with the Get extension. Both tables are static readonly fields built once, and every
 * lookup in them compares language codes and label keys ordinally, so case matters. Each table as
 * shown carries "en", "ru" and "ka" entries, and For depends on "en" as its last fallback. Some
 * labels contain a literal "{n}" that Get returns unchanged, so filling it in is left to the
 * caller.
 */
namespace DravaTra.Paper;

/// <summary>
/// Словари строк к бумажному документу заказа, по одному на язык: документ
/// интернет-заказа (<see cref="Online"/>) и бланк доставки (<see cref="Delivery"/>).
///
/// ОДНО место на язык: когда добавляется документ на новом языке, правится
/// эта таблица. Неизвестный язык сводится к основному (ru-RU → ru), а если
/// нет и его — к английскому.
/// </summary>
public static class OnlinePaperTexts
{
    /// <summary>
    /// Finds a language table in up to three lookups: the code exactly as given, then its
    /// lowercased head before the first '-' or '_', then "en". Traces: "ru-RU" misses exactly, its
    /// head is "ru", so the Russian table is returned; "KA" misses exactly because matching is
    /// ordinal, then lowercases to "ka" and hits; "de-AT" reduces to "de", misses, and falls to
    /// English. The result is the table object stored in dict itself, so every caller asking for
    /// the same language shares one instance.
    /// </summary>
    public static IReadOnlyDictionary<string, string> For(
        IReadOnlyDictionary<string, IReadOnlyDictionary<string, string>> dict, string lang)
    {
        // string.IsNullOrWhiteSpace covers null, empty and blank codes, so from here on l is never
        // null and Split below cannot be called on null.
        var l = string.IsNullOrWhiteSpace(lang) ? "en" : lang;
        // The exact, case-sensitive match comes first, so a table keyed by a full regional code
        // such as "pt-BR" would be chosen over its head "pt". Only codes that miss here are
        // reduced further.
        if (dict.TryGetValue(l, out var hit)) return hit;
        // Split always returns at least one element, so index 0 exists even when there is no
        // separator ("ka" stays "ka"). A code that starts with a separator, such as "-ru", yields
        // an empty head, which misses and ends in English. ToLowerInvariant works the same on
        // every machine culture, so "EN-us" becomes "en" regardless of the system locale.
        var head = l.Split('-', '_')[0].ToLowerInvariant();
        // The indexer, unlike TryGetValue, throws KeyNotFoundException when the key is absent. So
        // a dictionary passed in without an "en" entry makes any unmatched code throw instead of
        // returning a table.
        return dict.TryGetValue(head, out var h) ? h : dict["en"];
    }

    /// <summary>
    /// Extension on one language's table, meant to be called on the result of For. A missing key
    /// gives an empty string rather than an exception, so an unknown label prints as a blank. For
    /// example, Get("docTitle") on the Russian Online table gives "ИНТЕРНЕТ-ЗАКАЗ", but
    /// Get("slipDelivery") on any Online table gives "", because that key exists only in Delivery.
    /// A key is never looked up in another language, so a label missing from the "ka" table prints
    /// as blank rather than in English.
    /// </summary>
    public static string Get(this IReadOnlyDictionary<string, string> l, string key)
        => l.TryGetValue(key, out var v) ? v : "";

    /// <summary>
    /// Labels for the online-order document. The dotted families "fulfillment.*" and "state.*" each
    /// include an ".unknown" entry alongside the named values. Separately, "sourceUnknown" is a key
    /// of its own, while the "sources.*" family it relates to lives in Delivery. Get returns
    /// "version {n}" with the placeholder still in it, so the caller must replace "{n}" before
    /// printing. This table is independent of Delivery even where keys coincide: "readyBy" reads
    /// "Ready by" here but "By" there. Changing a label in one table leaves the other unchanged.
    /// </summary>
    public static readonly IReadOnlyDictionary<string, IReadOnlyDictionary<string, string>> Online =
        new Dictionary<string, IReadOnlyDictionary<string, string>>(StringComparer.Ordinal)
    {
        ["en"] = new Dictionary<string, string>(StringComparer.Ordinal)
        {
            // ── Для кухни: что готовится и в какой срок ──
            ["docTitle"] = "ONLINE ORDER",
            ["fulfillment.dine-in"] = "DINE-IN", ["fulfillment.pickup"] = "PICKUP",
            ["fulfillment.delivery"] = "DELIVERY", ["fulfillment.shipment"] = "SHIPPING",
            ["fulfillment.unknown"] = "Order type not set", ["sourceUnknown"] = "Source not set",
            ["table"] = "Table",
            ["state.pending"] = "AWAITING ACCEPTANCE", ["state.accepted"] = "ACCEPTED",
            ["state.changed"] = "CHANGED", ["state.completed"] = "COMPLETED",
            ["state.cancelled"] = "CANCELLED", ["state.unknown"] = "STATUS UNKNOWN",
            ["doNotPrepare"] = "DO NOT PREPARE — awaiting acceptance", ["version"] = "version {n}",
            ["copy"] = "COPY", ["received"] = "Received", ["accepted"] = "Accepted",
            ["prepareFrom"] = "Start cooking", ["readyBy"] = "Ready by", ["deliverBy"] = "Deliver by",
            ["preorder"] = "PRE-ORDER", ["asap"] = "As soon as possible",

            // ── Гость и как с ним связаться ──
            ["guest"] = "Guest", ["viaPlatform"] = "Contact the guest via the platform",
            ["courierNote"] = "For the courier",

            // ── Самовывоз ──
            ["curbside"] = "At the car", ["spot"] = "spot", ["arrived"] = "guest has arrived",

            // ── Приборы ──
            ["cutlery"] = "Cutlery", ["noCutlery"] = "No cutlery",
            ["cutleryRequested"] = "Cutlery: requested",

            // ── Состав заказа ──
            ["cancelledItems"] = "CANCELLED ITEMS", ["packaging"] = "Packaging", ["tip"] = "Tip",
            ["discount"] = "Discount", ["promo"] = "Promo code",

            // ── Хранение и выдача ──
            ["shelf"] = "Shelf", ["collectedBy"] = "Packed by", ["courier"] = "Courier",
            ["handedAt"] = "Handed over at",

            ["trackCaption"] = "Order status — scan the QR code", ["kitchenBy"] = "By",
        },
        ["ru"] = new Dictionary<string, string>(StringComparer.Ordinal)
        {
            // ── Для кухни: что готовится и в какой срок ──
            ["docTitle"] = "ИНТЕРНЕТ-ЗАКАЗ",
            ["fulfillment.dine-in"] = "В ЗАЛЕ", ["fulfillment.pickup"] = "САМОВЫВОЗ",
            ["fulfillment.delivery"] = "ДОСТАВКА", ["fulfillment.shipment"] = "ОТПРАВКА",
            ["fulfillment.unknown"] = "Способ получения не указан", ["sourceUnknown"] = "Источник не указан",
            ["table"] = "Стол",
            ["state.pending"] = "ЖДЁТ ПРИНЯТИЯ", ["state.accepted"] = "ПРИНЯТ",
            ["state.changed"] = "ИЗМЕНЁН", ["state.completed"] = "ЗАВЕРШЁН",
            ["state.cancelled"] = "ОТМЕНЁН", ["state.unknown"] = "СОСТОЯНИЕ НЕИЗВЕСТНО",
            ["doNotPrepare"] = "НЕ ГОТОВИТЬ — ждёт принятия", ["version"] = "версия {n}",
            ["copy"] = "КОПИЯ", ["received"] = "Получен", ["accepted"] = "Принят",
            ["prepareFrom"] = "Готовить с", ["readyBy"] = "Готово к", ["deliverBy"] = "Доставить к",
            ["preorder"] = "ПРЕДЗАКАЗ", ["asap"] = "Как можно скорее",

            // ── Гость и как с ним связаться ──
            ["guest"] = "Гость", ["viaPlatform"] = "Связь с гостем — через площадку",
            ["courierNote"] = "Курьеру",

            // ── Самовывоз ──
            ["curbside"] = "У машины", ["spot"] = "место", ["arrived"] = "гость на месте",

            // ── Приборы ──
            ["cutlery"] = "Приборы", ["noCutlery"] = "Без приборов", ["cutleryRequested"] = "Приборы: нужны",

            // ── Состав заказа ──
            ["cancelledItems"] = "ОТМЕНЕНО", ["packaging"] = "Упаковка", ["tip"] = "Чаевые",
            ["discount"] = "Скидка", ["promo"] = "Промокод",

            // ── Хранение и выдача ──
            ["shelf"] = "Полка", ["collectedBy"] = "Собрал", ["courier"] = "Курьер",
            ["handedAt"] = "Передан",

            ["trackCaption"] = "Статус заказа — по QR-коду", ["kitchenBy"] = "К",
        },
        ["ka"] = new Dictionary<string, string>(StringComparer.Ordinal)
        {
            // ── Для кухни: что готовится и в какой срок ──
            ["docTitle"] = "ონლაინ შეკვეთა",
            ["fulfillment.dine-in"] = "დარბაზში", ["fulfillment.pickup"] = "თვითგატანა",
            ["fulfillment.delivery"] = "მიწოდება", ["fulfillment.shipment"] = "გაგზავნა",
            ["fulfillment.unknown"] = "მიღების ხერხი არ არის მითითებული", ["sourceUnknown"] = "წყარო არ არის მითითებული",
            ["table"] = "მაგიდა",
            ["state.pending"] = "ელოდება მიღებას", ["state.accepted"] = "მიღებულია",
            ["state.changed"] = "შეცვლილია", ["state.completed"] = "დასრულებულია",
            ["state.cancelled"] = "გაუქმებულია", ["state.unknown"] = "მდგომარეობა უცნობია",
            ["doNotPrepare"] = "არ მოამზადოთ — ელოდება მიღებას", ["version"] = "ვერსია {n}",
            ["copy"] = "ასლი", ["received"] = "შემოვიდა", ["accepted"] = "მიღებულია",
            ["prepareFrom"] = "მომზადების დაწყება", ["readyBy"] = "მზადყოფნის დრო", ["deliverBy"] = "მიტანის დრო",
            ["preorder"] = "წინასწარი შეკვეთა", ["asap"] = "რაც შეიძლება მალე",

            // ── Гость и как с ним связаться ──
            ["guest"] = "სტუმარი", ["viaPlatform"] = "სტუმართან კავშირი — პლატფორმის მეშვეობით",
            ["courierNote"] = "კურიერს",

            // ── Самовывоз ──
            ["curbside"] = "მანქანასთან", ["spot"] = "ადგილი", ["arrived"] = "სტუმარი ადგილზეა",

            // ── Приборы ──
            ["cutlery"] = "დანა-ჩანგალი", ["noCutlery"] = "დანა-ჩანგლის გარეშე",
            ["cutleryRequested"] = "დანა-ჩანგალი: საჭიროა",

            // ── Состав заказа ──
            ["cancelledItems"] = "გაუქმებული", ["packaging"] = "შეფუთვა", ["tip"] = "თიფი",
            ["discount"] = "ფასდაკლება", ["promo"] = "პრომოკოდი",

            // ── Хранение и выдача ──
            ["shelf"] = "თარო", ["collectedBy"] = "შეაგროვა", ["courier"] = "კურიერი",
            ["handedAt"] = "გადაეცა",

            ["trackCaption"] = "შეკვეთის სტატუსი — QR კოდით", ["kitchenBy"] = "დრო",
        },
    };

    /// <summary>
    /// Labels for the delivery or pickup slip, looked up by the same For and Get as Online. "items"
    /// holds the "{n}" placeholder. The "sources.*" keys name order channels and the "units.*" keys
    /// name measures (pcs, kg, g, l, ml, m), and both families use lowercase suffixes. A unit or
    /// source code built with different case, such as "units.KG", misses under ordinal comparison
    /// and Get returns "". The "pay*" keys cover the payment methods printed on the slip. Some
    /// values, such as "sources.qr", read the same in every language. They still need an entry in
    /// each language table, because Get returns "" for any key the chosen table lacks.
    /// </summary>
    public static readonly IReadOnlyDictionary<string, IReadOnlyDictionary<string, string>> Delivery =
        new Dictionary<string, IReadOnlyDictionary<string, string>>(StringComparer.Ordinal)
    {
        ["en"] = new Dictionary<string, string>(StringComparer.Ordinal)
        {
            ["slipDelivery"] = "DELIVERY", ["slipPickup"] = "PICKUP",
            ["readyBy"] = "By",
            ["address"] = "Address", ["entrance"] = "Entrance", ["floor"] = "Floor",
            ["apartment"] = "Apt", ["doorCode"] = "Door code",
            ["phone"] = "Phone", ["customer"] = "Customer", ["comment"] = "Note",
            ["items"] = "Items ({n})", ["deliveryFee"] = "Delivery",
            ["toPay"] = "TO PAY", ["paid"] = "PAID",
            ["payment"] = "Payment", ["payCash"] = "Cash", ["payCard"] = "Card on delivery",
            ["payOnline"] = "Online", ["changeFrom"] = "Change from", ["change"] = "Change",
            ["routeCaption"] = "Scan for the route",
            ["landmark"] = "Landmark", ["orderNote"] = "Order note",
            ["pickupCode"] = "Pickup code",
            ["incomplete"] = "ITEMS INCOMPLETE — check the order",
            ["cancelled"] = "ORDER CANCELLED",
            ["total"] = "Total", ["paidPart"] = "Paid", ["payUnconfirmed"] = "PAYMENT NOT CONFIRMED",
            ["refunded"] = "REFUND — check",
            ["collectPlatformCourier"] = "Collected by the platform courier",
            ["payPlatform"] = "Via platform", ["payRoom"] = "Charge to room",
            ["payCorporate"] = "Corporate account", ["payGiftcard"] = "Gift card", ["payDebt"] = "On account",
            ["sources.site"] = "Website",
            ["sources.qr"] = "QR",
            ["sources.whatsapp"] = "WhatsApp",
            ["sources.phone"] = "Phone order",
            ["sources.glovo"] = "Glovo",
            ["sources.wolt"] = "Wolt",
            ["sources.bolt"] = "Bolt Food",
            ["sources.yandexeda"] = "Yandex Eats",
            ["sources.kiosk"] = "Kiosk",
            ["sources.pos"] = "POS",
            ["sources.marketplace"] = "Marketplace",
            ["sources.ai-agent"] = "AI agent",
            ["units.pcs"] = "pcs",
            ["units.kg"]  = "kg",
            ["units.g"]   = "g",
            ["units.l"]   = "l",
            ["units.ml"]  = "ml",
            ["units.m"]   = "m",
        },
        ["ru"] = new Dictionary<string, string>(StringComparer.Ordinal)
        {
            ["slipDelivery"] = "ДОСТАВКА", ["slipPickup"] = "САМОВЫВОЗ",
            ["readyBy"] = "К",
            ["address"] = "Адрес", ["entrance"] = "Подъезд", ["floor"] = "Этаж",
            ["apartment"] = "Кв.", ["doorCode"] = "Код",
            ["phone"] = "Телефон", ["customer"] = "Клиент", ["comment"] = "Комментарий",
            ["items"] = "Состав ({n})", ["deliveryFee"] = "Доставка",
            ["toPay"] = "К ОПЛАТЕ", ["paid"] = "ОПЛАЧЕНО",
            ["payment"] = "Оплата", ["payCash"] = "Наличные", ["payCard"] = "Картой при получении",
            ["payOnline"] = "Онлайн", ["changeFrom"] = "Сдача с", ["change"] = "Сдача",
            ["routeCaption"] = "Маршрут — по QR-коду",
            ["landmark"] = "Ориентир", ["orderNote"] = "К заказу",
            ["pickupCode"] = "Код выдачи",
            ["incomplete"] = "СОСТАВ НЕПОЛНЫЙ — сверить с заказом",
            ["cancelled"] = "ЗАКАЗ ОТМЕНЁН",
            ["total"] = "Итого", ["paidPart"] = "Оплачено", ["payUnconfirmed"] = "ОПЛАТА НЕ ПОДТВЕРЖДЕНА",
            ["refunded"] = "ВОЗВРАТ — уточнить",
            ["collectPlatformCourier"] = "Берёт курьер площадки",
            ["payPlatform"] = "Через площадку", ["payRoom"] = "На счёт номера",
            ["payCorporate"] = "Корпоративный счёт", ["payGiftcard"] = "Подарочная карта", ["payDebt"] = "В долг",
            ["sources.site"] = "Сайт",
            ["sources.qr"] = "QR",
            ["sources.whatsapp"] = "WhatsApp",
            ["sources.phone"] = "По телефону",
            ["sources.glovo"] = "Glovo",
            ["sources.wolt"] = "Wolt",
            ["sources.bolt"] = "Bolt Food",
            ["sources.yandexeda"] = "Яндекс Еда",
            ["sources.kiosk"] = "Киоск",
            ["sources.pos"] = "Касса",
            ["sources.marketplace"] = "Маркетплейс",
            ["sources.ai-agent"] = "ИИ-агент",
            ["units.pcs"] = "шт",
            ["units.kg"]  = "кг",
            ["units.g"]   = "г",
            ["units.l"]   = "л",
            ["units.ml"]  = "мл",
            ["units.m"]   = "м",
        },
        ["ka"] = new Dictionary<string, string>(StringComparer.Ordinal)
        {
            ["slipDelivery"] = "მიწოდება", ["slipPickup"] = "თვითგატანა",
            ["readyBy"] = "დრო",
            ["address"] = "მისამართი", ["entrance"] = "სადარბაზო", ["floor"] = "სართული",
            ["apartment"] = "ბინა", ["doorCode"] = "კოდი",
            ["phone"] = "ტელეფონი", ["customer"] = "კლიენტი", ["comment"] = "კომენტარი",
            ["items"] = "შემადგენლობა ({n})", ["deliveryFee"] = "მიწოდება",
            ["toPay"] = "გადასახდელი", ["paid"] = "გადახდილია",
            ["payment"] = "გადახდა", ["payCash"] = "ნაღდი ფული", ["payCard"] = "ბარათით მიწოდებისას",
            ["payOnline"] = "ონლაინ", ["changeFrom"] = "ხურდა თანხიდან", ["change"] = "ხურდა",
            ["routeCaption"] = "მარშრუტი — QR კოდით",
            ["landmark"] = "ორიენტირი", ["orderNote"] = "შეკვეთაზე",
            ["pickupCode"] = "გაცემის კოდი",
            ["incomplete"] = "შემადგენლობა არასრულია — გადაამოწმეთ შეკვეთა",
            ["cancelled"] = "შეკვეთა გაუქმებულია",
            ["total"] = "სულ", ["paidPart"] = "გადახდილი",
            ["payUnconfirmed"] = "გადახდა არ არის დადასტურებული",
            ["refunded"] = "დაბრუნება — დააზუსტეთ",
            ["collectPlatformCourier"] = "იღებს პლატფორმის კურიერი",
            ["payPlatform"] = "პლატფორმით", ["payRoom"] = "ნომრის ანგარიშზე",
            ["payCorporate"] = "კორპორატიული ანგარიში", ["payGiftcard"] = "სასაჩუქრე ბარათი", ["payDebt"] = "ვალად",
            ["sources.site"] = "ვებსაიტი",
            ["sources.qr"] = "QR",
            ["sources.whatsapp"] = "WhatsApp",
            ["sources.phone"] = "ტელეფონით",
            ["sources.glovo"] = "Glovo",
            ["sources.wolt"] = "Wolt",
            ["sources.bolt"] = "Bolt Food",
            ["sources.yandexeda"] = "Yandex Eats",
            ["sources.kiosk"] = "კიოსკი",
            ["sources.pos"] = "სალარო",
            ["sources.marketplace"] = "მარკეტპლეისი",
            ["sources.ai-agent"] = "AI აგენტი",
            ["units.pcs"] = "ც",
            ["units.kg"]  = "კგ",
            ["units.g"]   = "გ",
            ["units.l"]   = "ლ",
            ["units.ml"]  = "მლ",
            ["units.m"]   = "მ",
        },
    };
}
