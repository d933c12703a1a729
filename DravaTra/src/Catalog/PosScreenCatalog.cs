namespace DravaTra.Catalog;

/// <summary>The elements of the taking screen a layout can place: commands and blocks, each with the zone it stands in by default.</summary>
public static class PosScreenCatalog
{
    /// <summary>An element: its id, kind (<c>command</c> or <c>block</c>), default zone and, for an element that is also switched in the view settings, its flag.</summary>
    public sealed record Entry(string Id, string Kind, string DefaultZone, string? Flag = null);

    /// <summary>Every element in its default order.</summary>
    public static IReadOnlyList<Entry> All { get; } =
    [
        Block("categoryStrip", "menuTop"), Block("quickMenu", "menuTop"), Block("search", "menuTop"), Block("numpad", "menuSide"),
        Block("table", "ticketHeader"), Block("guestCount", "ticketHeader"), Block("tableTimer", "ticketHeader"),
        Block("orderType", "ticketHeader"), Block("customer", "ticketHeader"), Block("scheduleChip", "ticketHeader"),
        Block("giftReceipt", "ticketFooter"), Block("tips", "ticketFooter"),
        Cmd("sendKitchen", "ticketBar"), Cmd("pay", "ticketBar"), Cmd("precheck", "ticketBar"),
        new("fastCheckout", "command", "ticketBar", "fastCheckout"),
        Cmd("discount", "functionPad"), Cmd("lineDiscount", "functionPad"), Cmd("qtyMultiplier", "functionPad"),
        Cmd("stickyVariant", "functionPad"), Cmd("compItem", "functionPad"), Cmd("openAmountItem", "functionPad"),
        Cmd("priceCheck", "functionPad"), Cmd("customerLookup", "functionPad"), Cmd("splitBill", "functionPad"),
        Cmd("equalSplit", "functionPad"), Cmd("openOrders", "functionPad"), Cmd("parkTicket", "functionPad"),
        Cmd("clearTicket", "ticketMore"), Cmd("moveLines", "ticketMore"), Cmd("merge", "ticketMore"),
        Cmd("cancelOrder", "ticketMore"), Cmd("reopen", "ticketMore"), Cmd("repeat", "ticketMore"),
        Cmd("repeatRound", "ticketMore"), Cmd("fireCourse", "ticketMore"), Cmd("rush", "ticketMore"),
        Cmd("kitchenReprint", "ticketMore"), Cmd("kitchenMsg", "ticketMore"), Cmd("completeNoPayment", "ticketMore"),
        Cmd("promoCode", "ticketMore"), Cmd("skuPick", "ticketMore"), Cmd("serialCapture", "ticketMore"),
        Cmd("itemInfo", "ticketMore"), Cmd("reseat", "ticketMore"), Cmd("assignStaff", "ticketMore"),
        Cmd("comboConfigure", "ticketMore"), Cmd("stockReserve", "ticketMore"), Cmd("networkStock", "ticketMore"),
        Cmd("staffMealOrder", "ticketMore"), Cmd("riskHistory", "ticketMore"), Cmd("layaway", "ticketMore"),
        Cmd("roomCharge", "ticketMore"), Cmd("barPreauth", "ticketMore"),
        Cmd("newOrder", "menuBar"), Cmd("onlineOrdersOpen", "menuBar"),
        Cmd("receiptsHistory", "menuBar"), Cmd("lastReceipt", "menuBar"), Cmd("stopList", "menuBar"),
        Cmd("lockScreen", "menuBar"), Cmd("switchCashier", "menuBar"), Cmd("closeCashShift", "menuBar"),
        Cmd("xReport", "menuBar"), Cmd("cashIn", "menuBar"), Cmd("cashOut", "menuBar"), Cmd("cashDrawerOpen", "menuBar"),
    ];

    private static readonly IReadOnlyDictionary<string, Entry> ById = All.ToDictionary(e => e.Id, StringComparer.Ordinal);

    /// <summary>The element with this id; null for an id the catalogue does not know.</summary>
    public static Entry? Element(string id) => ById.GetValueOrDefault(id);

    /// <summary>(id, default zone) of every element, for resolving a layout.</summary>
    public static IReadOnlyList<(string Id, string Zone)> Defaults { get; } = [.. All.Select(e => (e.Id, e.DefaultZone))];

    private static Entry Cmd(string id, string zone) => new(id, "command", zone);

    private static Entry Block(string id, string zone) => new(id, "block", zone);
}
