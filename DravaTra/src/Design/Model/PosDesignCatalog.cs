/*
 * Holds the fixed catalogue the screen designer resolves against: zone and element lists built
 * once when the type loads, then indexed by id in two ordinal dictionaries that the lookup methods
 * read. Elements come from small factory helpers that fill in the allowed zones from a pattern:
 * commands may go in any command zone, money commands in any command zone but the menu ones,
 * blocks in either block zone unless tied to a row, and window items in their own zone unless a
 * list is passed. Static initialisers run in textual order, so each list must stand below the
 * arrays its helpers read, and the dictionaries must stand below both lists they index.
 */
namespace DravaTra.Design.Model;

/// <summary>
/// The designer's catalogue: every zone and element of the sale screen, of its payment step and of the service
/// windows (money windows, shift, hall, online orders, device menu), with where each may stand. The revision grows
/// when elements are added, so a design saved at an older revision can flag the new ones.
/// </summary>
public static class PosDesignCatalog
{
    /// <summary>The catalogue revision a design saved now records.</summary>
    public const int Rev = 4;

    /// <summary>The command zones of the sale screen.</summary>
    public static IReadOnlyList<string> CommandZones { get; } = ["menuBar", "menuMore", "ticketBar", "ticketMore", "functionPad"];

    /// <summary>Command zones that fold their entries into a menu: money never goes there.</summary>
    public static IReadOnlyList<string> MenuZones { get; } = ["menuMore", "ticketMore"];

    /// <summary>
    /// The two block zones a block without a row may move between. It must be initialised before
    /// SaleElements, which reads it through Block; declared below it, it would still be null when
    /// those elements were built.
    /// </summary>
    private static readonly string[] Blocks = ["menuBlocks", "ticketBlocks"];

    /// <summary>
    /// Positional arguments follow PosDesignZone: id, kind, how the zone draws, and a layout code
    /// (full, rows or fixed). The zones coded rows also carry a map from row name to element ids,
    /// and those ids match the elements in SaleElements whose Row names that row.
    /// </summary>
    public static IReadOnlyList<PosDesignZone> SaleZones { get; } =
    [
        new("menuBar", "command", "row", "full"),
        new("menuMore", "command", "menu", "full"),
        new("menuBlocks", "block", "stack", "full"),
        new("ticketHeader", "chip", "row", "rows", Rows(("context", ["serviceMode", "table", "orderType", "guestCount", "tableTimer",
            "customerContext", "creditAvailable", "scheduleChip", "hallPanel", "shiftChip", "birthdayOffer", "clock"]))),
        new("ticketBar", "command", "row", "full"),
        new("ticketMore", "command", "menu", "full"),
        new("ticketBlocks", "block", "stack", "rows", Rows(("lines", ["ticketLines", "guestAssign", "lineNotes", "sentLock"]),
            ("extras", ["upsell", "orderNote", "tips", "shiftTasks"]))),
        new("payment", "section", "stack", "rows", Rows(("paySections", ["tenderShortcuts", "currencyTender", "quickCash",
            "donationRoundUp", "receiptContact"]))),
        new("functionPad", "command", "grid", "full"),
    ];

    /// <summary>
    /// Every zone here names the window it belongs to, which is what IsWindowZone tests. Only
    /// deviceMenuRequired is coded fixed and given an empty Ops list; it holds the two required
    /// device-menu commands.
    /// </summary>
    public static IReadOnlyList<PosDesignZone> WindowZones { get; } =
    [
        new("payMethods", "command", "row", "full", Window: "payment"),
        new("payDone", "command", "row", "full", Window: "payment"),
        new("openBillsTools", "command", "row", "full", Window: "openBills"),
        new("receiptsFilters", "command", "row", "full", Window: "receipts"),
        new("receiptRow", "command", "row", "full", Window: "receipts"),
        new("shiftActions", "command", "row", "full", Window: "cashShift"),
        new("daySummaryBlocks", "block", "stack", "full", Window: "cashShift"),
        new("shiftTasks", "command", "row", "full", Window: "cashShift"),
        new("hallTabs", "command", "row", "full", Window: "hall"),
        new("hallTableActions", "command", "row", "full", Window: "hall"),
        new("hallReservationActions", "command", "row", "full", Window: "hall"),
        new("hallCallActions", "command", "row", "full", Window: "hall"),
        new("onlineTools", "command", "row", "full", Window: "onlineOrders"),
        new("onlineRow", "command", "row", "full", Window: "onlineOrders"),
        new("deliveryTicket", "command", "row", "full", Window: "onlineOrders"),
        new("deviceMenuOperations", "command", "menu", "full", Window: "deviceMenu"),
        new("deviceMenuMore", "command", "menu", "full", Window: "deviceMenu"),
        new("deviceMenuSettings", "command", "menu", "full", Window: "deviceMenu"),
        new("deviceMenuRequired", "command", "menu", "fixed", Window: "deviceMenu", Ops: []),
    ];

    /// <summary>
    /// The order here is the catalogue order that Defaults and NewElements report. The second
    /// ticketMore batch passes since: 4, so a design saved at revision 3 flags those ten commands
    /// as new. catalogGrid and ticketLines are built directly because Block takes no required flag.
    /// The chip and payment-section tuples carry each element's own revision and, for sections, its
    /// money flag.
    /// </summary>
    public static IReadOnlyList<PosDesignElement> SaleElements { get; } =
    [
        .. Cmds("ticketBar", ["sendKitchen", "precheck"]),
        Money("pay", "ticketBar", required: true), Money("fastCheckout", "ticketBar"),
        .. Cmds("functionPad", ["discount", "lineDiscount", "qtyMultiplier", "stickyVariant", "compItem", "openAmountItem",
            "priceCheck", "customerLookup", "splitBill", "equalSplit", "openOrders", "parkTicket"]),
        .. Cmds("ticketMore", ["clearTicket", "moveLines", "merge", "cancelOrder", "reopen", "repeat", "repeatRound",
            "fireCourse", "rush", "kitchenReprint", "kitchenMsg", "promoCode", "skuPick", "serialCapture", "itemInfo"]),
        .. Cmds("ticketMore", ["reseat", "assignStaff", "comboConfigure", "stockReserve", "networkStock", "staffMealOrder",
            "riskHistory", "layaway", "roomCharge", "barPreauth"], since: 4),
        Money("completeNoPayment", "ticketBar"),
        .. Cmds("menuBar", ["newOrder", "onlineOrdersOpen", "receiptsHistory", "lastReceipt", "stopList", "lockScreen",
            "switchCashier", "closeCashShift", "xReport"]),
        Money("cashIn", "menuBar"), Money("cashOut", "menuBar"), Money("cashDrawerOpen", "menuBar"),
        Block("search", "menuBlocks"), Block("scan", "menuBlocks"), Block("categoryStrip", "menuBlocks"),
        Block("quickMenu", "menuBlocks"), new("catalogGrid", "block", "menuBlocks", ["menuBlocks"], Required: true),
        Block("numpad", "menuBlocks"), Block("favoriteDock", "menuBlocks", since: 2),
        .. new (string Id, int Since)[] { ("serviceMode", 1), ("table", 1), ("orderType", 1), ("guestCount", 1), ("tableTimer", 1),
            ("customerContext", 1), ("creditAvailable", 1), ("scheduleChip", 1), ("hallPanel", 1), ("shiftChip", 2),
            ("birthdayOffer", 3), ("clock", 2) }
            .Select(c => new PosDesignElement(c.Id, "chip", "ticketHeader", ["ticketHeader"], Row: "context", Since: c.Since)),
        new("ticketLines", "block", "ticketBlocks", ["ticketBlocks"], Required: true, Row: "lines"),
        Block("guestAssign", "ticketBlocks", "lines"), Block("lineNotes", "ticketBlocks", "lines"), Block("sentLock", "ticketBlocks", "lines"),
        Block("upsell", "ticketBlocks", "extras"), Block("orderNote", "ticketBlocks", "extras"), Block("tips", "ticketBlocks", "extras", money: true),
        Block("shiftTasks", "ticketBlocks", "extras", since: 3),
        .. new (string Id, bool Money, int Since)[] { ("tenderShortcuts", true, 1), ("currencyTender", true, 2), ("quickCash", true, 1),
            ("donationRoundUp", true, 3), ("receiptContact", false, 1) }
            .Select(s => new PosDesignElement(s.Id, "block", "payment", ["payment"], s.Money, Row: "paySections", Since: s.Since)),
    ];

    /// <summary>
    /// Win puts each id in its own zone unless a zones list is given: the device-menu operations
    /// and more entries may move between those two zones, and settings entries between settings and
    /// more. The required entries are built directly because Win takes no required flag.
    /// </summary>
    public static IReadOnlyList<PosDesignElement> WindowElements { get; } =
    [
        .. Win("payment", "payMethods", ["payMethodCash", "payMethodCard", "payMethodOnline", "payMethodGiftCard",
            "payMethodCorporate", "payMethodDebt", "payMethodMixed"], money: true),
        .. Win("payment", "payDone", ["payDoneSend", "payDoneQr", "payDoneOrderTicket", "payDoneReprint"]),
        new("payDoneNext", "command", "payDone", ["payDone"], Required: true, Window: "payment"),
        .. Win("openBills", "openBillsTools", ["openBillsSearch", "openBillsKind", "openBillsPrint"]),
        new("receiptsNoReceiptRefund", "command", "receiptsFilters", ["receiptsFilters"], Money: true, Window: "receipts"),
        .. Win("receipts", "receiptsFilters", ["receiptsPeriod", "receiptsPay", "receiptsDiscount"]),
        .. Win("receipts", "receiptRow", ["receiptCopy", "receiptRowSend", "receiptLoyaltyClaim"]),
        .. Win("receipts", "receiptRow", ["receiptRefund", "receiptExchange"], money: true),
        new("shiftOpen", "command", "shiftActions", ["shiftActions"], Required: true, Window: "cashShift"),
        new("shiftClose", "command", "shiftActions", ["shiftActions"], Required: true, Window: "cashShift"),
        .. Win("cashShift", "shiftActions", ["shiftMove", "shiftXReport", "shiftFiscalOps", "shiftHistory", "shiftReportPrint", "shiftZKkt"]),
        .. Win("cashShift", "daySummaryBlocks", ["daySummaryTotals", "daySummaryHours", "daySummaryStaff", "daySummaryTop"], kind: "block"),
        .. Win("cashShift", "shiftTasks", ["shiftTasksOpenSite"]),
        .. Win("hall", "hallTabs", ["hallTabScheme", "hallTabReservations", "hallTabCalls"]),
        .. Win("hall", "hallTableActions", ["hallTableOpen", "hallTableSeat", "hallTableStart", "hallZoom"]),
        .. Win("hall", "hallReservationActions", ["rsvNew", "rsvOpenTicket", "rsvPreorder", "rsvConfirm", "rsvSeat", "rsvComplete",
            "rsvNoShow", "rsvCancel", "rsvShowPast"]),
        .. Win("hall", "hallCallActions", ["callAck"]),
        .. Win("onlineOrders", "onlineTools", ["onlineSearch", "onlineFilter"]),
        .. Win("onlineOrders", "onlineRow", ["onlineHandover"]),
        .. Win("onlineOrders", "onlineRow", ["onlineRefund"], money: true),
        .. Win("onlineOrders", "deliveryTicket", ["deliveryEdit", "deliveryCalc", "deliverySlip"]),
        .. Win("deviceMenu", "deviceMenuOperations", ["dmNewOrder", "dmCashShift", "dmReceipts", "dmLastReceipt", "dmPrintDocs",
            "dmOpenBills", "dmOnlineOrders", "dmWorkspace", "dmSwitchOperator", "dmHall"], ["deviceMenuOperations", "deviceMenuMore"]),
        .. Win("deviceMenu", "deviceMenuMore", ["dmKktCopy", "dmFiscalOps", "dmTipsDeclare", "dmShiftChange", "dmDebtRepay",
            "dmGcSale", "dmStationSet", "dmAutonomy"], ["deviceMenuOperations", "deviceMenuMore"]),
        .. Win("deviceMenu", "deviceMenuSettings", ["dmRegisterName", "dmLongPress", "dmTheme", "dmScreen", "dmCustomerScreen",
            "dmUpdates", "dmLanguage", "dmSupportLog", "dmRemoteSupport", "dmWorkstationLock", "dmForgetMe"],
            ["deviceMenuSettings", "deviceMenuMore"]),
        new("dmConfigureScreen", "command", "deviceMenuRequired", ["deviceMenuRequired"], Required: true, Window: "deviceMenu"),
        new("dmSignOut", "command", "deviceMenuRequired", ["deviceMenuRequired"], Required: true, Window: "deviceMenu"),
    ];

    /// <summary>
    /// ToDictionary throws on a repeated key, so a zone id used twice would fail the type's static
    /// initialisation and take every member of the catalogue with it. It must stand below SaleZones
    /// and WindowZones, which it reads.
    /// </summary>
    private static readonly Dictionary<string, PosDesignZone> ZonesById =
        SaleZones.Concat(WindowZones).ToDictionary(z => z.Id, StringComparer.Ordinal);

    /// <summary>
    /// The same rule holds for elements: ids must be unique across both lists. An element id may
    /// equal a zone id, as shiftTasks does, because the two live in separate dictionaries.
    /// </summary>
    private static readonly Dictionary<string, PosDesignElement> ElementsById =
        SaleElements.Concat(WindowElements).ToDictionary(e => e.Id, StringComparer.Ordinal);

    /// <summary>Every element with its default zone, in catalogue order, for resolving a layout.</summary>
    public static IReadOnlyList<(string Id, string Zone)> Defaults { get; } =
        [.. SaleElements.Concat(WindowElements).Select(e => (e.Id, e.DefaultZone))];

    /// <summary>
    /// A null or unknown id gives null rather than throwing; the lookup is ordinal, so case must
    /// match exactly.
    /// </summary>
    public static PosDesignZone? Zone(string? id) => id is null ? null : ZonesById.GetValueOrDefault(id);

    /// <summary>
    /// Same contract as Zone: null for a null or unknown id, with an exact ordinal match.
    /// </summary>
    public static PosDesignElement? Element(string? id) => id is null ? null : ElementsById.GetValueOrDefault(id);

    /// <summary>The element when it belongs to the sale screen; null for a window element or an unknown id.</summary>
    public static PosDesignElement? SaleElement(string id) => Element(id) is { IsWindowElement: false } e ? e : null;

    /// <summary>
    /// Returns false for an unknown zone as well as for a sale zone, since Zone gives null there.
    /// </summary>
    public static bool IsWindowZone(string zone) => Zone(zone)?.Window is not null;

    /// <summary>Whether the element may stand in the zone.</summary>
    public static bool SaleAllowsZone(PosDesignElement element, string zone) => element.Zones.Contains(zone);

    /// <summary>The elements a design saved at <paramref name="catalogRev"/> has not seen yet (a design without a revision counts as the first).</summary>
    public static IReadOnlyList<string> NewElements(int? catalogRev) =>
        [.. SaleElements.Concat(WindowElements).Where(e => e.Since > (catalogRev ?? 1)).Select(e => e.Id)];

    /// <summary>The icon a custom button of this kind shows until one is picked; null for an unknown kind.</summary>
    public static string? CustomButtonIcon(string kind) => kind switch
    {
        "dish" => "utensils",
        "category" => "folder",
        "quickSet" => "star",
        "link" => "external-link",
        _ => null,
    };

    /// <summary>
    /// Builds the row map a rows zone carries; a repeated row name would throw during static
    /// initialisation.
    /// </summary>
    private static IReadOnlyDictionary<string, IReadOnlyList<string>> Rows(params (string Row, string[] Ids)[] rows) =>
        rows.ToDictionary(r => r.Row, r => (IReadOnlyList<string>)r.Ids, StringComparer.Ordinal);

    /// <summary>
    /// Plain commands may stand in any command zone, menu zones included, unlike the money commands
    /// built below.
    /// </summary>
    private static IEnumerable<PosDesignElement> Cmds(string zone, string[] ids, int since = 1) =>
        ids.Select(id => new PosDesignElement(id, "command", zone, CommandZones, Since: since));

    /// <summary>
    /// Except removes menuMore and ticketMore, leaving menuBar, ticketBar and functionPad in that
    /// order, so a money command can never be folded into a menu. Commands built here all take
    /// revision 1.
    /// </summary>
    private static PosDesignElement Money(string id, string zone, bool required = false) =>
        new(id, "command", zone, [.. CommandZones.Except(MenuZones)], Money: true, Required: required);

    /// <summary>
    /// A block without a row may move between menuBlocks and ticketBlocks; a block tied to a row is
    /// held to its own zone. For example, tips with row extras may only stand in ticketBlocks.
    /// </summary>
    private static PosDesignElement Block(string id, string zone, string? row = null, bool money = false, int since = 1) =>
        new(id, "block", zone, row is null ? Blocks : [zone], money, Row: row, Since: since);

    /// <summary>
    /// Each id gets the given window and default zone. Zones defaults to that single default zone
    /// and kind to command; the day-summary blocks pass block.
    /// </summary>
    private static IEnumerable<PosDesignElement> Win(string window, string zone, string[] ids, string[]? zones = null,
        bool money = false, string kind = "command") =>
        ids.Select(id => new PosDesignElement(id, kind, zone, zones ?? [zone], money, Window: window));
}
