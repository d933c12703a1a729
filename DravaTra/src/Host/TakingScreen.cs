using System.Globalization;
using System.Text.Json;
using DravaTra.Catalog;
using DravaTra.Controller;
using DravaTra.Taking;
using Garvora.Core.Models;
using Garvora.Orders.Hall;
using Garvora.Orders.Taking;

namespace DravaTra.Host;

/// <summary>
/// The rules of the taking screen that need no window: the menu area for a navigation state and search, what the
/// ticket's buttons do and when they are enabled, which ticket parts show, and the small texts and marks of tiles.
/// </summary>
public static class TakingScreen
{
    /// <summary>The most guests a ticket counts.</summary>
    public const int MaxGuests = 99;

    private static readonly HashSet<string> OffStatuses = new(StringComparer.OrdinalIgnoreCase) { "disabled", "inactive", "hidden", "stopped", "stoplist" };

    // ── menu ──

    /// <summary>Item id → the lower-case text a search matches: name, code and, for dish cards, the description.</summary>
    public static IReadOnlyDictionary<string, string> SearchIndex(TakingUi ui, bool withDescription)
    {
        var index = new Dictionary<string, string>(StringComparer.Ordinal);
        foreach (var item in ui.Categories.SelectMany(c => c.Items))
            index.TryAdd(item.Id, string.Join(' ', new[] { item.Name, item.PosCode, withDescription ? item.Description : null }
                .Where(s => !string.IsNullOrWhiteSpace(s))).ToLowerInvariant());
        return index;
    }

    /// <summary>
    /// The menu area for the active category, the subtree flag and the search. A search lists every category's
    /// matching items under headers. Otherwise the strip shows the chosen category (all of them at the root) and the
    /// drill-down shows the level's subcategories as tiles with the active category's own items. An unknown category
    /// falls back to the root, and the subtree flag holds only below the root.
    /// </summary>
    public static TakingMenuArea Compute(TakingUi ui, PosCategoryNavMode mode, string? activeId, bool subtree, string? query,
        IReadOnlyDictionary<string, string>? searchIndex)
    {
        var nodes = ui.CategoryNodes.Count > 0 ? ui.CategoryNodes : ui.Categories;
        var tree = CategoryTree.BuildIndex(nodes);
        var byId = new Dictionary<string, CdnCategory>(StringComparer.Ordinal);
        foreach (var c in ui.Categories) if (c.Id is { Length: > 0 } id) byId.TryAdd(id, c);
        var nodeById = new Dictionary<string, CdnCategory>(StringComparer.Ordinal);
        foreach (var c in nodes) if (c.Id is { Length: > 0 } id) nodeById.TryAdd(id, byId.GetValueOrDefault(id) ?? c);
        var nav = new TakingMenuNav(nodeById, tree);
        var active = activeId is { Length: > 0 } a && nodeById.ContainsKey(a) ? a : "";
        var hasKids = tree.Children.GetValueOrDefault(active) is { Count: > 0 };
        var sub = subtree && active.Length > 0;
        var nested = tree.Parents.Values.Any(p => p.Length > 0);
        var area = new TakingMenuArea { ActiveId = active, SubtreeOn = sub, Tree = tree, Nav = nav };

        var q = (query ?? "").Trim().ToLowerInvariant();
        if (q.Length > 0)
        {
            var found = ui.Categories.Select(c => Filtered(c, i => Matches(i, q, searchIndex))).Where(c => c.Items.Count > 0).ToList();
            return area with { Shown = found, ShowHeaders = true, Strip = nested ? CategoryStripKind.Level : CategoryStripKind.Flat,
                FlatCategoryId = active.Length > 0 ? active : null };
        }

        IReadOnlyList<CdnCategory> Subtree(string root) =>
            [.. Preorder(tree, root).Select(id => byId.GetValueOrDefault(id)).OfType<CdnCategory>().Where(c => c.Items.Count > 0)];

        if (mode == PosCategoryNavMode.Drilldown && nested)
        {
            var kids = sub ? [] : nav.Children(active);
            var own = active.Length > 0 && byId.GetValueOrDefault(active) is { Items.Count: > 0 } self ? new[] { self } : [];
            var shown = sub ? Subtree(active) : own;
            int? all = !sub && active.Length > 0 && kids.Count > 0 ? Subtree(active).Sum(c => c.Items.Count) : null;
            return area with
            {
                Shown = shown, ShowHeaders = shown.Count > 1, Drill = new TakingMenuDrill(active.Length > 0, kids, all),
                ShowTrail = active.Length > 0, Strip = CategoryStripKind.None,
            };
        }

        IReadOnlyList<CdnCategory> list = active.Length == 0
            ? [.. ui.Categories.Where(c => c.Items.Count > 0)]
            : sub || hasKids ? Subtree(active) : byId.GetValueOrDefault(active) is { } one ? [one] : [];
        return area with
        {
            Shown = list, ShowHeaders = list.Count > 1,
            Strip = mode == PosCategoryNavMode.Tree ? CategoryStripKind.None : nested ? CategoryStripKind.Level : CategoryStripKind.Flat,
            FlatCategoryId = active.Length > 0 ? active : null,
            ShowTrail = mode == PosCategoryNavMode.Tree && active.Length > 0,
        };
    }

    private static IEnumerable<string> Preorder(CategoryTreeIndex tree, string root)
    {
        var seen = new HashSet<string>(StringComparer.Ordinal);
        var stack = new Stack<string>([root]);
        while (stack.Count > 0)
        {
            var id = stack.Pop();
            if (!seen.Add(id)) continue;
            if (id.Length > 0) yield return id;
            foreach (var kid in (tree.Children.GetValueOrDefault(id) ?? []).Reverse()) stack.Push(kid);
        }
    }

    private static CdnCategory Filtered(CdnCategory c, Func<CdnMenuItem, bool> keep) =>
        new() { Id = c.Id, Name = c.Name, ParentId = c.ParentId, Items = [.. c.Items.Where(keep)] };

    private static bool Matches(CdnMenuItem item, string q, IReadOnlyDictionary<string, string>? index) =>
        (index?.GetValueOrDefault(item.Id) ?? (item.Name + " " + item.PosCode).ToLowerInvariant()).Contains(q, StringComparison.Ordinal);

    /// <summary>One level up from the drill-down: a shown subtree folds back to its category, otherwise its parent.</summary>
    public static (string Id, bool Subtree) DrillUp(TakingMenuArea area) =>
        area.SubtreeOn ? (area.ActiveId, false) : (area.Tree.ParentOrRoot(area.ActiveId), false);

    /// <summary>The strip's up button: the parent of the level the strip shows.</summary>
    public static string StripUp(TakingMenuArea area) => area.Tree.ParentOrRoot(area.Nav.LevelIdFor(area.Tree, area.ActiveId));

    /// <summary>Item id → quantity on the unsent ticket (a weighed line counts once).</summary>
    public static IReadOnlyDictionary<string, double> QtyByItem(IReadOnlyList<TicketLine> lines)
    {
        var qty = new Dictionary<string, double>(StringComparer.Ordinal);
        foreach (var l in lines) qty[l.ItemId] = qty.GetValueOrDefault(l.ItemId) + (l.SoldByWeight ? 1 : l.Quantity);
        return qty;
    }

    /// <summary>The line a tile's minus takes one off: the latest unsent line of the item.</summary>
    public static string? MinusLineId(IReadOnlyList<TicketLine> lines, string itemId) =>
        lines.LastOrDefault(l => l.ItemId == itemId && !l.IsCompanion && !l.KitchenLocked)?.LineId;

    /// <summary>Stopped or switched off: on the stop list, or a status that takes it off sale; with a ticket also outside the menu period.</summary>
    public static bool IsDisabled(CdnMenuItem item, TakingUi? ui = null) =>
        item.Stoplist || OffStatuses.Contains(item.Status ?? "") || ui is not null && ui.OffSchedule(item);

    /// <summary>One tap adds it: no sizes, options, modifiers or combo slots to pick and not weighed.</summary>
    public static bool IsPlain(CdnMenuItem item) =>
        item.VariantGroups.Count == 0 && item.Addons.Count == 0 && item.Modifiers.Count == 0 && item.ComboSlots is not { Count: > 0 }
        && item.ComboIncludes.Count == 0 && !item.SoldByWeight;

    /// <summary>Some items are outside the menu period now, so the menu must be redrawn as the periods turn.</summary>
    public static bool HasMenuSchedules(TakingUi ui) => ui.OffScheduleIds.Count > 0;

    /// <summary>The off-schedule items as one stable key (for the menu's redraw check).</summary>
    public static string OffScheduleKey(TakingUi ui) => string.Join(",", ui.OffScheduleIds.Order(StringComparer.Ordinal));

    /// <summary>The menu-period button shows where a location's menu is loaded.</summary>
    public static bool ShowsMenuPeriod(TakingUi ui) => ui.Active && ui.Location is not null && ui.Categories.Count > 0;

    /// <summary>Up to two capital letters of a name for a tile without a photo: "Green tea" → "GT".</summary>
    public static string Monogram(string? name)
    {
        var words = (name ?? "").Split(' ', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries)
            .Where(w => char.IsLetterOrDigit(w[0])).ToList();
        return string.Concat(words.Take(2).Select(w => char.ToUpper(w[0], CultureInfo.CurrentCulture)));
    }

    private static readonly uint[] Palette =
        [0xFFE57373, 0xFFF06292, 0xFFBA68C8, 0xFF9575CD, 0xFF7986CB, 0xFF64B5F6, 0xFF4FC3F7, 0xFF4DD0E1, 0xFF4DB6AC, 0xFF81C784, 0xFFAED581, 0xFFFFB74D, 0xFFFF8A65, 0xFFA1887F];

    /// <summary>A stable colour for a tile without a photo, picked from the id (the same id gives the same colour on every register).</summary>
    public static uint PlaceholderArgb(string? id)
    {
        uint h = 2166136261;
        foreach (var ch in id ?? "") h = (h ^ ch) * 16777619;
        return Palette[h % (uint)Palette.Length];
    }

    // ── ticket ──

    /// <summary>What the main ticket button does: nothing on an empty ticket; a courier hand-off for delivery; a demo submit without a location; at tables a send (new lines to an open bill as a kitchen notice); at the counter payment.</summary>
    public static SubmitKind SubmitKindOf(TakingUi ui, PosServiceMode mode)
    {
        if (ui.UnsentCount == 0) return SubmitKind.Nothing;
        if (ui.IsDeliveryTicket) return SubmitKind.Courier;
        if (ui.Location is null) return SubmitKind.DemoSubmit;
        if (!SendsWithoutPay(ui, mode)) return SubmitKind.Pay;
        return ui.TargetOrder is not null ? SubmitKind.KitchenNotice : SubmitKind.Send;
    }

    /// <summary>The ticket goes to the kitchen and is paid later: at tables, and for a bill already open.</summary>
    public static bool SendsWithoutPay(TakingUi ui, PosServiceMode mode) => mode == PosServiceMode.Table || ui.TargetOrder is not null;

    /// <summary>A separate pay button stands next to the send button where sending does not pay (not in the demo).</summary>
    public static bool ShowsPayButton(TakingUi ui, PosServiceMode mode) => SendsWithoutPay(ui, mode) && ui.Location is not null;

    /// <summary>New lines can be submitted: an active ticket with unsent lines, or a parked bill with its saved lines, and valid delivery details.</summary>
    public static bool CanSubmit(TakingUi ui) => ui.Active && (ui.UnsentCount > 0 || ui.DraftMode && ui.SavedLines.Count > 0) && ui.DeliveryValid;

    /// <summary>The ticket can be paid: something on it and nothing being submitted.</summary>
    public static bool CanPay(TakingUi ui) => ui.Active && !ui.Submitting && ui.AllLines.Any();

    /// <summary>The ticket sheet opens on a ticket with lines, or to write the order's note.</summary>
    public static bool CanOpenTicket(TakingUi ui, bool orderNotes) => ui.Lines.Count > 0 || ui.SentLines.Count > 0 || orderNotes && ui.Active;

    /// <summary>Pieces on the lines (a weighed line counts as one).</summary>
    public static int TicketCount(IEnumerable<TicketLine> lines) => lines.Sum(l => l.SoldByWeight ? 1 : (int)Math.Ceiling(Math.Max(0, l.Quantity)));

    /// <summary>Pieces already sent.</summary>
    public static int SentCount(IEnumerable<TicketLine> lines) => TicketCount(lines);

    /// <summary>The sent block shows a guest column when any sent line has a guest.</summary>
    public static bool ShowSentGuest(TakingUi ui) => ui.SentLines.Any(l => l.GuestNo is > 0);

    /// <summary>The kitchen's word for a sent line as its status.</summary>
    public static SentLineStatus StatusOf(string? workflowStatus) => (workflowStatus ?? "").Trim().ToLowerInvariant() switch
    {
        "preparing" or "cooking" or "in_progress" or "in-progress" or "accepted" => SentLineStatus.Preparing,
        "ready" or "done" => SentLineStatus.Ready,
        "served" or "delivered" or "completed" => SentLineStatus.Served,
        "cancelled" or "canceled" or "void" or "voided" => SentLineStatus.Cancelled,
        _ => SentLineStatus.Sent,
    };

    /// <summary>The screen title: a new order, items added to an open bill, or a draft appended to (with its number).</summary>
    public static string Title(TakingUi ui, string newOrder, string addItems, Func<int, string> draftAppend) =>
        ui.TargetOrder is not { } order ? newOrder : ui.DraftMode ? draftAppend(order.OrderNumber) : addItems;

    /// <summary>The head's offline pill: none while online with nothing queued.</summary>
    public static OfflineMark? OfflineIndicator(bool online, int queued) => online && queued <= 0 ? null : new OfflineMark(!online, Math.Max(0, queued));

    /// <summary>The subtotal paid in cash at the location's cash discount; null when there is none.</summary>
    public static double? CashPrice(double subtotal, double cashDiscountPercent) =>
        cashDiscountPercent > 0 && subtotal > 0
            ? Math.Round(subtotal * (1 - Math.Min(cashDiscountPercent, 100) / 100), 2, MidpointRounding.AwayFromZero) : null;

    /// <summary>The course's own name from the coursing settings, else the numbered label.</summary>
    public static string CourseName(CoursingSettings coursing, int course, Func<int, string> numbered) =>
        coursing.NameOf(course) is { Length: > 0 } n ? n : numbered(course);

    /// <summary>The guest count shows at tables (or where the screen counts guests) once a location is set.</summary>
    public static bool GuestCountOn(TakingUi ui, TakingScreenOptions options, PosServiceMode mode) =>
        (options.Guests || mode == PosServiceMode.Table) && ui.Location is not null && !ui.IsDeliveryTicket;

    /// <summary>The guest bar (pick the guest new lines go to) shows with the count once there is a guest.</summary>
    public static bool GuestBarOn(TakingUi ui, TakingScreenOptions options, PosServiceMode mode) => GuestCountOn(ui, options, mode) && ui.GuestBarCount > 0;

    /// <summary>Lines carry a guest chip when the screen counts guests and there is one.</summary>
    public static bool LineGuestOn(TakingUi ui, TakingScreenOptions options) => options.Guests && ui.GuestBarCount > 0;

    /// <summary>Lines carry a course chip when the location uses coursing.</summary>
    public static bool LineCourseOn(TakingUi ui, TakingScreenOptions options) => ui.View.Coursing.On && ui.Location is not null;

    /// <summary>One guest fewer; none below one.</summary>
    public static int? GuestsMinus(int? guests) => (guests ?? 0) <= 1 ? null : guests - 1;

    /// <summary>One guest more, up to <see cref="MaxGuests"/>.</summary>
    public static int GuestsPlus(int? guests) => Math.Min(MaxGuests, (guests ?? 0) + 1);

    /// <summary>The order type choice shows where the screen offers it, the view turns it on and the ticket is not a delivery.</summary>
    public static bool OrderTypeOn(TakingUi ui, TakingScreenOptions options) =>
        options.OrderType && ui.View.ShowOrderTypeToggle && ui.Location is not null && !ui.IsDeliveryTicket;

    /// <summary>The location's own order types (its <c>customOrderTypes</c>), each on a built-in base.</summary>
    public static IReadOnlyList<PosCustomOrderType> OrderTypeChoices(TakingUi ui)
    {
        if (ui.Location?.UnknownFields?.GetValueOrDefault("customOrderTypes") is not { ValueKind: JsonValueKind.Array } arr) return [];
        var list = new List<PosCustomOrderType>();
        foreach (var o in arr.EnumerateArray())
        {
            if (o.ValueKind != JsonValueKind.Object) continue;
            string? S(string k) => o.TryGetProperty(k, out var v) && v.ValueKind == JsonValueKind.String ? v.GetString() : null;
            if (S("id") is { Length: > 0 } id && S("name") is { Length: > 0 } name && o.TryGetProperty("enabled", out var en) is var has
                && (!has || en.ValueKind != JsonValueKind.False))
                list.Add(new PosCustomOrderType(id, name, S("base") ?? PosOrderTypes.DineIn));
        }
        return list;
    }

    /// <summary>The ticket's order type as a choice value, with its own type when one is chosen.</summary>
    public static string OrderTypeValue(TakingUi ui) =>
        PosOrderTypes.ChoiceValue(ui.OrderType, OrderTypeChoices(ui).FirstOrDefault(c => c.Id == ui.CustomOrderType));

    /// <summary>The pill text of a locked order type: the location's own type by its name when one is chosen, else <paramref name="fallback"/>.</summary>
    public static string LockedOrderTypeLabel(TakingUi ui, string fallback) =>
        OrderTypeChoices(ui).FirstOrDefault(c => c.Id == ui.CustomOrderType)?.Name ?? fallback;

    /// <summary>The header boxes in the order the screen places them: the table button and the guest count, where present.</summary>
    public static IReadOnlyList<string> TicketHeaderRow(PosViewSettings view, bool hasTable, bool hasGuests)
    {
        var order = view.Screen.Ids("ticketHeader");
        var boxes = new List<string>();
        foreach (var id in order.Concat(["table", "guestCount"]).Distinct(StringComparer.Ordinal))
            if (id == "table" && hasTable || id == "guestCount" && hasGuests) boxes.Add(id);
        return boxes;
    }

    /// <summary>The table and guests sit in the ticket's own header (the web header), not above the menu.</summary>
    public static bool TicketHeaderInTicket(PosViewSettings view) => PosTicketWeb.HeaderMode(view.AppearanceJson) != PosTicketHeaderMode.Legacy;
}

/// <summary>The head's offline pill: the connection is lost, and how many changes wait to be sent.</summary>
public sealed record OfflineMark(bool Offline, int Queued);
