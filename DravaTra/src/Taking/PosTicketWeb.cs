using System.Globalization;
using System.Text.Json.Nodes;
using DravaTra.Catalog;
using DravaTra.Controller;
using Garvora.Orders.Taking;
using Garvora.UI.Theme;

namespace DravaTra.Taking;

/// <summary>
/// The web-style ticket: its header mode and rows read from the site's appearance, the labels of its chips and the
/// details block, the guest-count draft and how a line is drawn.
/// </summary>
public static class PosTicketWeb
{
    /// <summary>The guest counts offered as one-tap presets.</summary>
    public static IReadOnlyList<int> GuestPresets { get; } = [1, 2, 3, 4, 5, 6, 8, 10];

    private static JsonObject? Ticket(string? appearanceJson)
    {
        if (string.IsNullOrWhiteSpace(appearanceJson)) return null;
        try { return JsonNode.Parse(appearanceJson)?["ticket"] as JsonObject; }
        catch (System.Text.Json.JsonException) { return null; }
    }

    /// <summary>The header as the site set it (<c>ticket.header</c>: legacy, web or compact); the web header when unset.</summary>
    public static PosTicketHeaderMode HeaderMode(string? appearanceJson) =>
        (Ticket(appearanceJson)?["header"] as JsonValue)?.ToString().Trim().ToLowerInvariant() switch
        {
            "legacy" => PosTicketHeaderMode.Legacy,
            "compact" => PosTicketHeaderMode.Compact,
            _ => PosTicketHeaderMode.Web,
        };

    /// <summary>The order details open by default (<c>ticket.detailsExpanded</c>).</summary>
    public static bool DetailsExpanded(string? appearanceJson) => ViewJson.Bool(Ticket(appearanceJson)?["detailsExpanded"]) ?? false;

    /// <summary>The upsell band folds behind a button (<c>ticket.upsellFolded</c>), always when the submit bar shares its row.</summary>
    public static bool UpsellFolded(string? appearanceJson, bool withSubmit) => withSubmit || (ViewJson.Bool(Ticket(appearanceJson)?["upsellFolded"]) ?? false);

    /// <summary>A ticket switch from the appearance (<c>ticket.{key}</c>, e.g. <c>showDiscounts</c>); on when unset.</summary>
    public static bool Flag(PosViewSettings view, string key) => ViewJson.Bool(Ticket(view.AppearanceJson)?[key]) ?? true;

    /// <summary>The open-bills button stands in the header unless the site turned it off.</summary>
    public static bool OpenOrdersOn(PosViewSettings view) => Flag(view, "openOrders");

    /// <summary>Online orders share the header row when there is room: not beside inline guests unless the details are open.</summary>
    public static bool OnlineOrdersInRow(PosViewSettings view, bool guestsInline, bool headerMore) =>
        Flag(view, "onlineOrders") && (!guestsInline || headerMore);

    /// <summary>The ⋯ toggle of the details: every header but the legacy one.</summary>
    public static bool HeaderToggle(PosTicketHeaderMode mode) => mode != PosTicketHeaderMode.Legacy;

    /// <summary>The details block shows while toggled open (the legacy header never has one).</summary>
    public static bool HeaderMoreShown(PosTicketHeaderMode mode, bool more) => more && mode != PosTicketHeaderMode.Legacy;

    /// <summary>The tab name field sits in the header at the counter, for a new ticket or a tab already named.</summary>
    public static bool TabNameInHeader(TakingUi ui, PosServiceMode mode) => mode == PosServiceMode.Counter && !ui.IsDeliveryTicket;

    /// <summary>The table button sits in the header at tables, or whenever the bill has a table.</summary>
    public static bool TableButtonOn(TakingUi ui, PosServiceMode mode) => !ui.IsDeliveryTicket && (mode == PosServiceMode.Table || ui.Table is not null);

    /// <summary>
    /// The header's chip ids in two rows: the status row (the command chips, then the shift-tasks dot) and the guest row
    /// (guest count, table timer), each in the order the screen places them.
    /// </summary>
    public static (IReadOnlyList<string> Status, IReadOnlyList<string> Guest) HeaderRows(PosScreenView screen,
        IReadOnlyList<string> commands, bool shiftTasks, bool guestCount, bool tableTimer)
    {
        var status = new List<string>(commands);
        if (shiftTasks) status.Add("shiftTasks");
        var guest = new List<string>();
        foreach (var id in screen.Ids("ticketHeader").Concat(["guestCount", "tableTimer"]).Distinct(StringComparer.Ordinal))
            if (id == "guestCount" && guestCount || id == "tableTimer" && tableTimer) guest.Add(id);
        return (status, guest);
    }

    /// <summary>"#12" for a stored order, the new-order badge otherwise.</summary>
    public static string OrderLabel(TakingUi ui, PosTicketWebTexts t) =>
        ui.TargetOrder is { OrderNumber: > 0 } o ? "#" + o.OrderNumber.ToString(CultureInfo.InvariantCulture) : t.NewOrderBadge;

    /// <summary>The table's name, else the stored order's table, else the call to pick one.</summary>
    public static string TableLabel(TakingUi ui, PosTicketWebTexts t) =>
        ui.Table?.Name is { Length: > 0 } n ? n : ui.TargetOrder?.QrCodeName is { Length: > 0 } q ? q : t.PickTable;

    /// <summary>"👥 3", or a dash without a count.</summary>
    public static string GuestChipLabel(int? guests, PosTicketWebTexts t) =>
        "👥 " + (guests is > 0 ? guests.Value.ToString(CultureInfo.InvariantCulture) : "—");

    /// <summary>The guest draft one down; not below one.</summary>
    public static int GuestDraftMinus(int? draft) => Math.Max(1, (draft ?? 1) - 1);

    /// <summary>The guest draft one up; not above the ticket's most.</summary>
    public static int GuestDraftPlus(int? draft) => Math.Min(PosOrderController.MaxGuests, (draft ?? 0) + 1);

    /// <summary>The count the draft saves: at least one, at most the ticket's most.</summary>
    public static int GuestDraftCommit(int? draft) => Math.Clamp(draft ?? 1, 1, PosOrderController.MaxGuests);

    /// <summary>"+3 more" on the folded upsell band.</summary>
    public static string UpsellFoldLabel(int count) => "✨ +" + count.ToString(CultureInfo.InvariantCulture);

    /// <summary>The coupon row shows while a coupon is applied or the ticket has lines to apply one to.</summary>
    public static bool CouponOn(TakingUi ui) => ui.Coupon is not null || ui.AllLines.Any();

    /// <summary>The extras toggle's label: the note or coupon in short, or just their names; null when neither applies.</summary>
    public static string? ExtrasLabel(bool notesOn, bool couponOn, string? notes, string? couponCode, PosTicketWebTexts t)
    {
        var parts = new List<string>();
        if (notesOn) parts.Add(string.IsNullOrWhiteSpace(notes) ? t.Notes : t.Notes + ": " + Cut(notes.Trim(), 24));
        if (couponOn) parts.Add(string.IsNullOrWhiteSpace(couponCode) ? t.Coupon : t.Coupon + ": " + couponCode);
        return parts.Count == 0 ? null : string.Join(" · ", parts);
    }

    private static string Cut(string s, int max) => s.Length <= max ? s : s[..max].TrimEnd() + "…";

    /// <summary>What the dock shows as the total: the bill's total.</summary>
    public static double DockTotal(TakingUi ui) => ui.Total;

    /// <summary>A sent line's kitchen status as a caption; none before the kitchen takes it.</summary>
    public static string? LineStatus(string? workflowStatus, PosTicketWebTexts t) => Host.TakingScreen.StatusOf(workflowStatus) switch
    {
        SentLineStatus.Preparing => t.StatusPreparing,
        SentLineStatus.Ready => t.StatusReady,
        SentLineStatus.Served => t.StatusServed,
        SentLineStatus.Cancelled => t.StatusCancelled,
        _ => null,
    };

    /// <summary>The details block's rows (label, value): number, status, table, guests, opened at, tab and customer; empty values left out.</summary>
    public static IReadOnlyList<(string, string)> Details(TakingUi ui, PosTicketWebTexts t, Func<string?, string> status)
    {
        var rows = new List<(string, string)>();
        void Add(string label, string? value) { if (!string.IsNullOrWhiteSpace(value)) rows.Add((label, value)); }
        var o = ui.TargetOrder;
        Add(t.DetailOrder, o is { OrderNumber: > 0 } ? "#" + o.OrderNumber.ToString(CultureInfo.InvariantCulture) : t.NewOrderBadge);
        if (o is not null) Add(t.DetailStatus, status(o.Status));
        Add(t.DetailTable, ui.Table?.Name ?? o?.QrCodeName);
        Add(t.DetailGuests, ui.Guests?.ToString(CultureInfo.InvariantCulture));
        if (o?.CreatedAt is { } at && DateTimeOffset.TryParse(at, CultureInfo.InvariantCulture, DateTimeStyles.None, out var opened))
            Add(t.DetailOpened, opened.ToLocalTime().ToString("HH:mm", CultureInfo.InvariantCulture));
        Add(t.DetailTab, ui.TabName ?? o?.TabName);
        Add(t.DetailCustomer, ui.Customer?.Name ?? o?.CustomerName);
        return rows;
    }

    /// <summary>"× 2" or "× 0.35" for the quantity chip.</summary>
    public static string QtyChip(double quantity) => "× " + quantity.ToString("0.###", CultureInfo.InvariantCulture);

    /// <summary>How a line is drawn: full unless it qualifies for the tight row; a tight line is locked once sent, with keys while selected, else the rail.</summary>
    public static PosLineTightView LineView(bool tight, bool selected, PosSentLineMark mark) =>
        !tight ? PosLineTightView.Full : mark == PosSentLineMark.Locked ? PosLineTightView.Locked
        : selected ? PosLineTightView.Keys : PosLineTightView.Weight;

    /// <summary>
    /// A line's serial tags: the number captured ("S/N …" or "IMEI …"), the missing-number note where the item tracks
    /// serials and none is set, and whether the number is required before the sale.
    /// </summary>
    public static (string? Tag, string? Missing, bool Required) SerialTags(TicketLine line, PosSerialTracking? tracking, PosSerialTexts t)
    {
        if (tracking is null || line.IsCompanion) return (null, null, false);
        var serial = line.SerialNumber;
        var tag = string.IsNullOrWhiteSpace(serial) ? null : PosSerialTexts.Fill(tracking.Imei ? t.TagImei : t.TagSerial, "number", serial);
        var missing = tag is null ? (tracking.Required ? t.RequiredNote : t.MissingNote) : null;
        return (tag, missing, tracking.Required);
    }
}
