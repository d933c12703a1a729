/*
 * Builds the register's fixed catalog of printable documents once, in `Current`, from the `Doc`
 * and `Block` helpers, together with setting bounds, choice lists and sales channels.
 * `Catalog.Def` finds a document's definition by kind. `Catalog.Defaults` turns that definition
 * into the bottom settings layer. `PosPrintDocResolver.Resolve` merges that layer first, so every
 * leaf it sets is recorded as coming from `default` until a master, workspace, page, station or
 * one-time level replaces it.
 */
using System.Text.Json.Nodes;

namespace DravaTra.Print;

/// <summary>
/// The documents the register prints and the settings each offers, with the bounds and choices of those settings
/// and each document's defaults (the level every saved setting lies over).
/// </summary>
public static class PosPrintDocCatalog
{
    /// <summary>
    /// `Look` is the setting set most documents share, and `Guest` spreads it and adds the
    /// guest-facing extras; `PrintDocDef.Has` checks a field name against these arrays.
    /// </summary>
    private static readonly string[] Look = ["enabled", "font", "copies", "printer"];
    /// <summary>
    /// For example, `Guest` ends up with eleven names: the four of `Look` followed by the seven
    /// listed here.
    /// </summary>
    private static readonly string[] Guest = [.. Look, "header", "footer", "images", "blocks", "lang", "fontParts", "auto"];

    /// <summary>
    /// Each entry reads kind, group, English and Russian title, English and Russian hint, offered
    /// fields, blocks and auto-print events. Only `pos.precheck` may print on the fiscal register.
    /// Only the three kitchen ticket, reprint and order-copy entries route by `station`; the rest
    /// take the default `document`. Only `hotel.room-charge` names verticals, so every other
    /// document belongs to all of them.
    /// </summary>
    public static Catalog Current { get; } = new(
    [
        Doc("pos.precheck", "pos", "Pre-check", "Пречек", "The bill handed to the guest before payment", "Счёт гостю до оплаты", Guest,
            [Block("logo", "Logo", "Логотип"), Block("requisites", "Requisites", "Реквизиты"), Block("table", "Table", "Стол"),
             Block("waiter", "Waiter", "Официант"), Block("discounts", "Discounts", "Скидки"), Block("qr", "Pay QR", "QR для оплаты", false)],
            [], fiscal: true),
        Doc("pos.order-ticket", "pos", "Order ticket", "Талон заказа", "The order's ticket for the guest", "Талон заказа для гостя",
            [.. Look, "blocks", "auto"], [Block("notes", "Notes", "Комментарии"), Block("customer", "Customer", "Клиент")], ["paid"]),
        Doc("pos.voucher", "pos", "Gift card voucher", "Чек сертификата", "Printed with a sold gift card", "Печатается с проданным сертификатом",
            [.. Look, "header", "footer", "lang"], [], ["sold"]),
        Doc("pos.wifi", "pos", "Wi-Fi slip", "Талон Wi-Fi", "The network and password for the guest", "Сеть и пароль для гостя",
            [.. Look, "header", "footer", "auto"], [], ["paid"]),
        Doc("kitchen.ticket", "kitchen", "Kitchen ticket", "Кухонный бланк", "What the stations cook", "Что готовят станции",
            ["enabled", "font", "itemsSize", "copies", "rotate", "blocks"],
            [Block("modifiers", "Modifiers", "Модификаторы"), Block("notes", "Notes", "Комментарии"), Block("course", "Course", "Подача"),
             Block("waiter", "Waiter", "Официант"), Block("table", "Table", "Стол")], [], routing: "station"),
        Doc("kitchen.reprint", "kitchen", "Kitchen reprint", "Повтор бланка", "A ticket printed again", "Бланк, напечатанный повторно",
            ["enabled", "font", "copies"], [], [], routing: "station"),
        Doc("kitchen.order-copy", "kitchen", "Order copy", "Копия заказа", "The whole order for another station", "Весь заказ для другой станции",
            ["enabled", "font", "copies"], [], [], routing: "station"),
        Doc("kitchen.expo", "kitchen", "Expo ticket", "Бланк раздачи", "For the pass: the order as it comes together", "Для раздачи: заказ целиком",
            [.. Look, "itemsSize"], [], ["sent"]),
        Doc("kitchen.stoplist", "kitchen", "Stop list", "Стоп-лист", "Items that are out", "Позиции, которых нет", Look, [], []),
        Doc("delivery.slip", "delivery", "Delivery slip", "Бланк доставки", "For the courier", "Для курьера",
            [.. Look, "header", "footer", "blocks", "auto"], [Block("map", "Address QR", "QR адреса"), Block("phone", "Phone", "Телефон")], ["accepted"]),
        Doc("delivery.online-order", "delivery", "Online order", "Онлайн-заказ", "An accepted online order", "Принятый онлайн-заказ",
            [.. Look, "auto"], [], ["accepted"]),
        Doc("hotel.room-charge", "hotel", "Room charge slip", "Бланк начисления на номер", "For the guest's signature", "Для подписи гостя",
            [.. Look, "header", "footer", "auto"], [], ["charged"], verticals: ["hotel", "hostel", "resort"]),
        Doc("money.open-bills", "money", "Open bills", "Открытые счета", "The bills still open", "Неоплаченные счета", Look, [], []),
        Doc("money.day-summary", "money", "Day summary", "Итоги дня", "The day's takings", "Выручка за день", Look, [], []),
        Doc("money.waiter-report", "money", "Waiter report", "Отчёт официанта", "Sales per waiter", "Продажи по официантам", Look, [], []),
        Doc("money.writeoff", "money", "Write-off", "Списание", "A stock write-off blank", "Акт списания", Look, [], []),
        Doc("money.due", "money", "Debt slip", "Долговой бланк", "What a guest owes", "Долг гостя", Look, [], []),
    ],
    new PrintDocsLimits(1, 5, 500),
    new PrintDocsV2Catalog(["left", "center", "right"], ["qr", "barcode"], ["s", "m", "l"], 300, 60, 3,
        ["ticket", "course", "station", "name"], ["none", "item", "course"], ["full", "changes"], ["inline", "below", "hidden"],
        ["full", "partial", "none"], ["cash", "card", "online", "other"]),
    new Catalog.EnumLists(["dine-in", "pickup", "delivery", "aggregator"]));

    /// <summary>The document catalog, the bounds of its settings and their choices.</summary>
    public sealed record Catalog(IReadOnlyList<PrintDocDef> Docs, PrintDocsLimits Limits, PrintDocsV2Catalog V2, Catalog.EnumLists Enums)
    {
        /// <summary>
        /// Compares kinds ordinally and returns null for an unknown kind; since no kind repeats in
        /// `Current`, the first match is the only one.
        /// </summary>
        public PrintDocDef? Def(string kind) => Docs.FirstOrDefault(d => d.Kind == kind);

        /// <summary>The document's settings before any level: on, one copy, normal font on printer font A, its role's printer, the location's language, its blocks' defaults.</summary>
        public JsonObject Defaults(string kind)
        {
            // An unknown kind falls back to no blocks, so its defaults carry an empty `blocks`
            // object.
            var blocks = new JsonObject();
            // For `pos.precheck`, this gives `logo`, `requisites`, `table`, `waiter` and
            // `discounts` as true and `qr` as false, since only that block passes `false`.
            foreach (var b in Def(kind)?.Blocks ?? []) blocks[b.Id] = b.Default;
            // A new object is built on each call, and these keys are set whatever the document
            // offers. `kitchen.stoplist` still gets `rotate`, `lang` and `printer`, though its
            // fields are only those of `Look`.
            return new JsonObject
            {
                ["enabled"] = true, ["copies"] = 1, ["rotate"] = 0,
                ["font"] = new JsonObject { ["size"] = "normal", ["face"] = "a", ["items"] = "normal" },
                ["printer"] = new JsonObject { ["mode"] = "role" },
                ["lang"] = new JsonObject { ["primary"] = "location", ["second"] = "none" },
                ["blocks"] = blocks,
            };
        }

        /// <summary>
        /// The sales channels the settings may name.
        /// </summary>
        public sealed record EnumLists(IReadOnlyList<string> Channels);
    }

    /// <summary>
    /// A null `verticals` becomes an empty list, which `PrintDocDef.AllVerticals` reads as every
    /// vertical. `fiscal` is passed last, in the record's own order, as `FiscalAllowed`.
    /// </summary>
    private static PrintDocDef Doc(string kind, string group, string en, string ru, string hintEn, string hintRu, string[] fields,
        PrintDocBlockDef[] blocks, string[] auto, bool fiscal = false, string routing = "document", string[]? verticals = null) =>
        new(kind, group, new(en, ru), new(hintEn, hintRu), fields, blocks, auto, routing, verticals ?? [], fiscal);

    /// <summary>
    /// A block prints by default unless `on` is passed as false.
    /// </summary>
    private static PrintDocBlockDef Block(string id, string en, string ru, bool on = true) => new(id, new(en, ru), on);
}
