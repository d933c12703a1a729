/*
 * Turns design-mode ids into display names and refusal reasons. Each public lookup passes a group
 * word and one of the static English tables to Name. Name first checks that the id is in that
 * table, then asks the string table for a key built from the group and the id, with the English
 * word as the default. So the tables decide which ids have a name at all, while the string table
 * only changes the wording. Refuse adds a second step, filling in the element and zone
 * placeholders of the reason it picks.
 */
using Garvora.Core.Support;

namespace DravaTra.Design.Texts;

/// <summary>
/// The names design mode shows for zones, windows, lists, views and densities, and the reasons it gives for a refused
/// step, read from the register's string table (<c>DesignModeNames…</c> keys) with English words where it has none.
/// An id it does not know has no name (null).
/// </summary>
public sealed class PosDesignModeNamesTexts(PosText text)
{
    /// <summary>
    /// The keys are case-sensitive ids; an id missing here gets no name even when the string table
    /// has a text for it.
    /// </summary>
    private static readonly Dictionary<string, string> Zones = new(StringComparer.Ordinal)
    {
        ["menuBar"] = "Top bar", ["menuMore"] = "Menu ⋯", ["menuBlocks"] = "Menu blocks", ["ticketHeader"] = "Ticket header",
        ["ticketBar"] = "Ticket buttons", ["ticketMore"] = "Ticket ⋯", ["ticketBlocks"] = "Ticket blocks", ["payment"] = "Payment",
        ["functionPad"] = "Function keys", ["payMethods"] = "Payment methods", ["payDone"] = "After payment",
        ["openBillsTools"] = "Open bills tools", ["receiptsFilters"] = "Receipt filters", ["receiptRow"] = "Receipt buttons",
        ["shiftActions"] = "Shift actions", ["daySummaryBlocks"] = "Day summary", ["shiftTasks"] = "Shift tasks", ["hallTabs"] = "Hall tabs",
        ["hallTableActions"] = "Table actions", ["hallReservationActions"] = "Reservation actions", ["hallCallActions"] = "Call actions",
        ["onlineTools"] = "Online orders tools", ["onlineRow"] = "Online order buttons", ["deliveryTicket"] = "Delivery",
        ["deviceMenuOperations"] = "Operations", ["deviceMenuMore"] = "More", ["deviceMenuSettings"] = "Settings",
        ["deviceMenuRequired"] = "Always there",
    };

    /// <summary>
    /// "payment" is also a zone id, but the two lookups use different group words, so their texts
    /// sit under separate keys.
    /// </summary>
    private static readonly Dictionary<string, string> Windows = new(StringComparer.Ordinal)
    {
        ["sale"] = "Sale screen", ["payment"] = "Payment", ["openBills"] = "Open bills", ["receipts"] = "Receipts",
        ["cashShift"] = "Cash shift", ["hall"] = "Hall", ["onlineOrders"] = "Online orders", ["deviceMenu"] = "Device menu",
        ["dialogs"] = "Dialogs", ["customerScreen"] = "Customer screen", ["signInLocks"] = "Sign-in and locks",
        ["moneySteps"] = "Money steps", ["ownSettingsWindows"] = "Own settings windows",
    };

    private static readonly Dictionary<string, string> Lists = new(StringComparer.Ordinal)
    {
        ["ticketLines"] = "Ticket lines", ["openBills"] = "Open bills", ["receipts"] = "Receipts", ["tables"] = "Tables",
        ["onlineOrders"] = "Online orders",
    };

    private static readonly Dictionary<string, string> Views = new(StringComparer.Ordinal)
    {
        ["list"] = "List", ["tiles"] = "Tiles", ["table"] = "Table", ["plan"] = "Plan",
    };

    private static readonly Dictionary<string, string> Densities = new(StringComparer.Ordinal)
    {
        ["compact"] = "Compact", ["normal"] = "Normal", ["comfortable"] = "Comfortable",
    };

    /// <summary>The refusal reasons; <c>{name}</c> is the element, <c>{zone}</c> the zone's name.</summary>
    private static readonly Dictionary<string, string> Refusals = new(StringComparer.Ordinal)
    {
        ["unknownElement"] = "This element is not known to this version of the register.",
        ["zoneNotAllowed"] = "{name} cannot stand in {zone}.",
        ["alreadyPlaced"] = "{name} is already in {zone}.",
        ["required"] = "{name} is required and cannot be hidden.",
        ["fixedOrder"] = "The order in {zone} is fixed.",
        ["pinned"] = "{name} is pinned where it is.",
        ["notResizable"] = "{name} has no sizes.",
        ["money"] = "Money buttons stay large and in sight.",
        ["onPad"] = "Keys on the function pad take the pad's size.",
        ["notOnPad"] = "{name} is not on the function pad.",
        ["icon"] = "This icon is not available.",
        ["label"] = "A label is 1 to 16 characters.",
        ["list"] = "This list cannot be set that way.",
        ["catalog"] = "The catalogue cannot be set that way.",
        ["geometry"] = "The screen cannot be laid out that way.",
        ["buttonKind"] = "This kind of button is not available.",
        ["ref"] = "What the button points at is missing.",
        ["limit"] = "There is no room for more.",
        ["notSupported"] = "This is not supported here.",
    };

    /// <summary>
    /// These four use fixed keys rather than going through Name, so they always return a text, the
    /// English one when the string table lacks the key.
    /// </summary>
    public string FlagRefMissingDish => text["DesignModeNamesFlagRefMissingDish", "The dish of this button is no longer on the menu."];
    public string FlagRefMissingCategory => text["DesignModeNamesFlagRefMissingCategory", "The category of this button is gone."];
    public string FlagRefMissingQuickSet => text["DesignModeNamesFlagRefMissingQuickSet", "The quick tile of this button is gone."];
    public string FlagRefMissingLink => text["DesignModeNamesFlagRefMissingLink", "The link of this button is gone."];

    public string? ZoneName(string zone) => Name("ZoneName", zone, Zones);

    /// <summary>
    /// The group word here is "Window", not "WindowName", so "sale" is read from
    /// DesignModeNamesWindowSale.
    /// </summary>
    public string? WindowName(string window) => Name("Window", window, Windows);

    public string? ListName(string list) => Name("ListName", list, Lists);

    /// <summary>
    /// The group word is "ViewKind", so "tiles" is read from DesignModeNamesViewKindTiles.
    /// </summary>
    public string? ViewKind(string view) => Name("ViewKind", view, Views);

    public string? Density(string density) => Name("Density", density, Densities);

    /// <summary>Why a step was refused, naming the element and the zone where given; null for a code it does not know.</summary>
    public string? Refuse(string code, string? zone = null, string? name = null)
    {
        // The reason template itself comes from the string table, so a translated reason must keep
        // {name} and {zone} for them to be filled in.
        if (Name("Refuse", code, Refusals) is not { } reason) return null;
        // Missing arguments fall back to the translated defaults; with no translation,
        // Refuse("alreadyPlaced", name: "Tip") gives "Tip is already in this place." A reason
        // without placeholders comes back unchanged.
        return reason.Replace("{zone}", zone ?? ZoneFallback, StringComparison.Ordinal)
            .Replace("{name}", name ?? NameFallback, StringComparison.Ordinal);
    }

    /// <summary>
    /// Looked up again on each Refuse call whose zone is null.
    /// </summary>
    private string ZoneFallback => text["DesignModeNamesZoneFallback", "this place"];

    private string NameFallback => text["DesignModeNamesNameFallback", "This element"];

    /// <summary>
    /// Example: ZoneName("menuBar") finds "Top bar", then reads key DesignModeNamesZoneNameMenuBar
    /// and returns "Top bar" when that key has no text.
    /// </summary>
    private string? Name(string group, string id, Dictionary<string, string> english) =>
        english.TryGetValue(id, out var word) ? text["DesignModeNames" + group + Pascal(id), word] : null;

    /// <summary>
    /// Only the first character is upper-cased, with invariant rules, so ticketHeader becomes
    /// TicketHeader and the rest keeps its case.
    /// </summary>
    private static string Pascal(string id) => id.Length == 0 ? id : char.ToUpperInvariant(id[0]) + id[1..];
}
