using System.Globalization;
using System.Text.Json.Nodes;
using DravaTra.Catalog;
using DravaTra.Host;
using DravaTra.Orders.Tracking;
using Garvora.Core.Models;
using Garvora.Core.Orders;
using Garvora.Orders.Hall;
using Garvora.Orders.Taking;

namespace DravaTra.Controller;

public sealed partial class PosOrderController
{
    /// <summary>The most guests a ticket counts.</summary>
    public const int MaxGuests = 99;

    /// <summary>
    /// A new, empty ticket at a location (<paramref name="locationId"/>; <paramref name="location"/> is the screen's name
    /// for the same): the menu stays when the location is the same, else the location's menu and view settings load;
    /// lines, order, table, guests, discounts and customer are cleared.
    /// </summary>
    public void StartNewOrder(string? locationId = null, string? location = null)
    {
        var id = locationId ?? location ?? Taking.Value.Location?.Id ?? _services.HomeLocationId?.Invoke();
        if (id is null) return;
        var fresh = Taking.Value.Location?.Id != id || Taking.Value.Categories.Count == 0;
        AppointmentVisit = null;
        Update(t => NewTicket(t, id));
        if (!fresh) return;
        _ = LoadMenuAsync(id);
        _ = LoadViewAsync(id);
    }

    /// <summary>Loads the ticket's menu again (after a failed load).</summary>
    public void RetryMenu()
    {
        if (Taking.Value.Location?.Id is { } id) _ = LoadMenuAsync(id);
    }

    /// <summary>
    /// Loads a location's menu: the kept copy shows at once (stamped with when it was kept), then the fresh one replaces
    /// it. The ticket shows the load failed only when no menu at all could be had.
    /// </summary>
    private async Task LoadMenuAsync(string locationId)
    {
        if (_services.Menu is not { } menus) return;
        Update(t => t.Location?.Id == locationId ? t with { Loading = true, MenuLoadFailed = false } : t);
        void Show(Garvora.Orders.Hall.CdnMenu menu, long? keptAt) => Update(t => t.Location?.Id != locationId ? t : t with
        {
            Categories = menu.Categories,
            CategoryNodes = menu.Categories.Any(c => c.ParentId is not null) ? menu.Categories : [],
            MenuCachedAtMs = keptAt,
        });
        try
        {
            if (await menus.PeekAsync(locationId, _life.Token).ConfigureAwait(false) is { } kept)
                Show(kept, DateTimeOffset.UtcNow.ToUnixTimeMilliseconds());
            if (await menus.FetchAsync(locationId, _life.Token).ConfigureAwait(false) is { } fresh) Show(fresh, null);
            Update(t => t.Location?.Id == locationId ? t with { Loading = false, MenuLoadFailed = t.Categories.Count == 0 } : t);
        }
        catch (Exception e) when (e is not OperationCanceledException)
        {
            Report(e, "menu");
            Update(t => t.Location?.Id == locationId ? t with { Loading = false, MenuLoadFailed = t.Categories.Count == 0 } : t);
        }
        catch (OperationCanceledException) { }
    }

    /// <summary>Loads a location's view settings as its menu loads: the kept copy at once, then the fresh one.</summary>
    private async Task LoadViewAsync(string locationId)
    {
        if (_services.ViewSettings is not { } views) return;
        try
        {
            if (await views.PeekAsync(locationId, _life.Token).ConfigureAwait(false) is { } kept) ApplyLiveViewSettings(locationId, kept);
            if (await views.FetchAsync(locationId, _life.Token).ConfigureAwait(false) is { } fresh) ApplyLiveViewSettings(locationId, fresh);
        }
        catch (Exception e) when (e is not OperationCanceledException) { Report(e, "view settings"); }
        catch (OperationCanceledException) { }
    }

    private TakingUi NewTicket(TakingUi t, string id)
    {
        var same = t.Location?.Id == id;
        var loc = _options.LocationOf?.Invoke(id) ?? (same ? t.Location! : new LocationInfo { Id = id });
        return new TakingUi
        {
            Active = true,
            Location = loc,
            Locale = _locale,
            Currency = loc.Currency ?? t.Currency,
            View = ViewFor(id) ?? PosViewSettings.Empty,
            Categories = same ? t.Categories : [],
            CategoryNodes = same ? t.CategoryNodes : [],
            MenuCachedAtMs = same ? t.MenuCachedAtMs : null,
            OffScheduleIds = same ? t.OffScheduleIds : new HashSet<string>(),
            AvailableTables = same ? t.AvailableTables : _tables.GetValueOrDefault(id) ?? [],
            CancelReasons = t.CancelReasons,
            OrderType = DefaultOrderType(loc),
        };
    }

    /// <summary>
    /// Adds an item with its options: <paramref name="variants"/> (group → variant), <paramref name="addons"/>,
    /// <paramref name="modifiers"/> (group → options) with their <paramref name="prefixes"/>; a weighed quantity, an own
    /// <paramref name="price"/> or a <paramref name="sku"/>'s price replace the menu price (the SKU's variant is picked).
    /// Choices the item's rules refuse (a missing variant, a group's bounds, a stopped option) add nothing and set the
    /// ticket's error. An equal unsent line
    /// of the same guest and course grows instead of a new one, unless <paramref name="separate"/>. A combo asks for its
    /// slots first (<see cref="ComboAddRequested"/>). Returns the line's id, or null when nothing was added.
    /// </summary>
    public string? AddLine(CdnMenuItem item, IReadOnlyDictionary<string, string> variants, IReadOnlyList<string> addons, double qty,
        bool weighed, double? price, bool separate, ScanSku? sku,
        IReadOnlyDictionary<string, IReadOnlyList<string>>? modifiers = null, IReadOnlyDictionary<string, string>? prefixes = null)
    {
        var t = Taking.Value;
        if (!t.Active || t.Submitting || double.IsNaN(qty) || qty <= 0) return null;
        if (IsCombo(item))
        {
            ComboAddRequested?.Invoke(item);
            return null;
        }
        variants = WithSticky(item, variants);
        if (sku is not null && item.VariantGroups.FirstOrDefault(g => g.Variants.Any(v => v.Id == sku.VariantId)) is { } skuGroup)
            variants = new Dictionary<string, string>(variants) { [skuGroup.Id] = sku.VariantId };
        var picks = ModifierGroups.Compact(modifiers ?? new Dictionary<string, IReadOnlyList<string>>());
        var pre = ModifierGroups.CompactPrefixes(item.Modifiers, picks, prefixes ?? new Dictionary<string, string>());
        if (OptionRefusal(item, variants, addons, picks, pre, t) is { } refusal)
        {
            Update(s => s with { Error = refusal });
            return null;
        }
        var chosenVariants = item.VariantGroups
            .Select(g => g.Variants.FirstOrDefault(v => v.Id == variants.GetValueOrDefault(g.Id)) ?? g.Variants.FirstOrDefault(v => v.IsDefault))
            .OfType<CdnVariant>().ToList();
        var chosenAddons = item.Addons.Where(a => addons.Contains(a.Id)).ToList();
        var unit = (sku?.Price ?? price ?? item.Price + chosenVariants.Sum(v => v.Price))
            + chosenAddons.Sum(a => a.Price) + ModifierGroups.Price(item.Modifiers, picks, pre);
        var names = chosenVariants.Select(v => v.Name)
            .Concat(sku?.Label is { Length: > 0 } label ? [label] : [])
            .Concat(chosenAddons.Select(a => a.Name))
            .Concat(ModifierNames(item.Modifiers, picks, pre)).ToList();
        var quantity = weighed || item.SoldByWeight || item.AllowDecimalQty == true ? Math.Round(qty, 3) : Math.Ceiling(qty);
        var line = new TicketLine
        {
            LineId = NewLineId(),
            ItemId = item.Id,
            Name = item.Name,
            Quantity = quantity,
            ItemPrice = Math.Round(unit, 2, MidpointRounding.AwayFromZero),
            Item = item,
            VariantId = sku is not null && sku.VariantId.Length > 0 ? sku.VariantId : null,
            Kind = weighed ? TicketLineKind.Measured : TicketLineKind.Piece,
            SoldByWeight = weighed || item.SoldByWeight,
            OptionNames = names.Count > 0 ? names : null,
            GuestNo = t.ActiveGuestNo > 0 ? t.ActiveGuestNo : null,
            Course = t.View.Coursing.On ? t.View.Coursing.DefaultCourse : null,
            CourseName = t.View.Coursing.On ? t.View.Coursing.NameOf(t.View.Coursing.DefaultCourse) : null,
        };
        return Place(line, separate || line.SoldByWeight);
    }

    /// <summary>
    /// Adds a combo with its slot picks (slot id → item id): every required slot must be picked with one of its choices;
    /// the price is the combo's plus the picks' surcharges. Returns the line's id, or null when a pick is missing or wrong.
    /// </summary>
    public string? AddComboLine(CdnMenuItem combo, IReadOnlyDictionary<string, string> selections, double qty = 1)
    {
        var t = Taking.Value;
        if (!t.Active || t.Submitting || qty <= 0) return null;
        if (ComboPrice(combo, selections) is not { } unit)
        {
            Update(s => s with { Error = Words.ComboIncomplete(_locale) });
            return null;
        }
        var line = new TicketLine
        {
            LineId = NewLineId(),
            ItemId = combo.Id,
            Name = combo.Name,
            Quantity = Math.Ceiling(qty),
            ItemPrice = unit,
            Item = combo,
            ComboSelections = ComboNames(combo, selections, t),
            GuestNo = t.ActiveGuestNo > 0 ? t.ActiveGuestNo : null,
            Course = t.View.Coursing.On ? t.View.Coursing.DefaultCourse : null,
        };
        return Place(line, false);
    }

    /// <summary>Changes an unsent combo line's picks (and with them its price); false when the line is sent, gone or the picks are incomplete.</summary>
    public bool SetComboSelections(string lineId, IReadOnlyDictionary<string, string> selections)
    {
        var ok = false;
        Update(t =>
        {
            var line = t.Lines.FirstOrDefault(l => l.LineId == lineId);
            if (line?.Item is not { } combo || line.KitchenLocked || ComboPrice(combo, selections) is not { } unit) return t;
            ok = true;
            return t with { Lines = Replace(t.Lines, line with { ItemPrice = unit, ComboSelections = ComboNames(combo, selections, t) }), Error = null };
        });
        return ok;
    }

    /// <summary>
    /// Changes an unsent line's quantity by <paramref name="delta"/>; at zero or below the line goes. Taking from a line
    /// the kitchen has is a void (through <see cref="VoidGate"/>); adding to it does nothing here.
    /// </summary>
    public void ChangeLineQty(string lineId, double delta)
    {
        if (delta < 0 && SentLine(lineId) is { } sent) { _ = VoidSentAsync(sent, -delta); return; }
        ChangeUnsentQty(lineId, delta);
    }

    private void ChangeUnsentQty(string lineId, double delta) => Update(t =>
    {
        var line = t.Lines.FirstOrDefault(l => l.LineId == lineId);
        if (line is null || line.KitchenLocked || t.Submitting || double.IsNaN(delta)) return t;
        var q = Math.Round(line.Quantity + delta, 3);
        return q <= 0
            ? t with { Lines = [.. t.Lines.Where(l => l.LineId != lineId)] }
            : t with { Lines = Replace(t.Lines, line with { Quantity = q }) };
    });

    /// <summary>Removes an unsent line; a line the kitchen has is voided whole (through <see cref="VoidGate"/>).</summary>
    public void RemoveLine(string lineId)
    {
        if (SentLine(lineId) is { } sent) { _ = VoidSentAsync(sent, sent.Quantity); return; }
        RemoveUnsent(lineId);
    }

    /// <summary>A line of the order the kitchen already has (not of a parked bill).</summary>
    private TicketLine? SentLine(string lineId) =>
        Taking.Value is { DraftMode: false } t ? t.Lines.FirstOrDefault(l => l.LineId == lineId && l.KitchenLocked) : null;

    private void RemoveUnsent(string lineId) => Update(t =>
        t.Submitting || t.Lines.All(l => l.LineId != lineId) || t.Lines.First(l => l.LineId == lineId).KitchenLocked
            ? t
            : t with { Lines = [.. t.Lines.Where(l => l.LineId != lineId)] });

    /// <summary>Puts a removed line back where it stood (undo); a sent line, voided on the server, does not come back.</summary>
    public void RestoreLine(TicketLine line, int index) => Update(t =>
    {
        if (line.KitchenLocked || t.Lines.Any(l => l.LineId == line.LineId)) return t;
        var lines = t.Lines.ToList();
        lines.Insert(Math.Clamp(index, 0, lines.Count), line);
        return t with { Lines = lines };
    });

    /// <summary>Sets an unsent line's note (blank clears it).</summary>
    public void SetLineNote(string lineId, string? note) => Update(t =>
        t.Lines.FirstOrDefault(l => l.LineId == lineId) is { KitchenLocked: false } line
            ? t with { Lines = Replace(t.Lines, line with { Note = string.IsNullOrWhiteSpace(note) ? null : note.Trim() }) }
            : t);

    /// <summary>
    /// A tapped item (options sheet or direct add): a combo asks for its slots (<see cref="ComboAddRequested"/>), a
    /// weighed item goes to the scale, a plain item is added at once; an item with choices (or a preset's) opens its
    /// options sheet, with the armed sticky sizes picked.
    /// </summary>
    public void OpenItemOptions(CdnMenuItem item, PosItemOptionsPreset? preset = null)
    {
        if (preset is null && Taking.Value.Active)
        {
            if (IsCombo(item)) { ComboAddRequested?.Invoke(item); return; }
            if (item.SoldByWeight && RequestWeigh(item)) return;
            if (TakingScreen.IsPlain(item)) { AddLine(item, new Dictionary<string, string>(), [], 1, false, null, false, null); return; }
        }
        preset ??= StickyPreset(item);
        Update(t => t.Active ? t with { Editing = item, EditingPreset = preset, Error = null } : t);
    }

    public void CloseItemOptions() => Update(t => t.Editing is null ? t : t with { Editing = null, EditingPreset = null });

    /// <summary>Whether the line was added on this register in this session.</summary>
    public bool IsSessionLine(string lineId) => _sessionLines.Contains(lineId);

    // ── guests, courses, table ──

    /// <summary>New lines go to this guest (0: shared).</summary>
    public void SelectGuest(int guestNo) => Update(t => t with { ActiveGuestNo = Math.Clamp(guestNo, 0, MaxGuests) });

    /// <summary>One guest more in the guest bar, and new lines go to the new guest.</summary>
    public void AddGuest() => Update(t =>
    {
        var n = Math.Min(MaxGuests, t.GuestBarCount + 1);
        return t with { Guests = Math.Max(t.Guests ?? 0, n), ActiveGuestNo = n };
    });

    /// <summary>Sets the guest count (null: not stated); the active guest stays within it.</summary>
    public void SetGuests(int? guests) => Update(t =>
    {
        int? g = guests is { } v ? Math.Clamp(v, 0, MaxGuests) : null;
        return t with { Guests = g, ActiveGuestNo = g is { } max && t.ActiveGuestNo > max ? 0 : t.ActiveGuestNo };
    });

    /// <summary>Sets the guest count as typed; blank clears it, text that is no whole number changes nothing.</summary>
    public void SetGuests(LocationInfo? location, string? text)
    {
        if (location is not null && Taking.Value.Location?.Id != location.Id) return;
        if (string.IsNullOrWhiteSpace(text)) SetGuests((int?)null);
        else if (int.TryParse(text.Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture, out var n) && n >= 0) SetGuests(n);
    }

    /// <summary>Moves an unsent line to the next guest (after the last comes "shared").</summary>
    public void CycleLineGuest(string lineId) => Update(t =>
    {
        if (t.Lines.FirstOrDefault(l => l.LineId == lineId) is not { KitchenLocked: false } line) return t;
        var count = Math.Max(1, t.GuestBarCount);
        var next = (line.GuestNo ?? 0) >= count ? null : (int?)((line.GuestNo ?? 0) + 1);
        return t with { Lines = Replace(t.Lines, line with { GuestNo = next }) };
    });

    /// <summary>Moves an unsent line to the next course (after the last comes the first).</summary>
    public void CycleLineCourse(string lineId) => Update(t =>
    {
        if (t.Lines.FirstOrDefault(l => l.LineId == lineId) is not { KitchenLocked: false } line) return t;
        var c = t.View.Coursing;
        var next = c.Next(line.Course ?? c.DefaultCourse);
        return t with { Lines = Replace(t.Lines, line with { Course = next, CourseName = c.NameOf(next) }) };
    });

    /// <summary>Seats the ticket at a table (null: no table); a table ticket is dine-in.</summary>
    public void SelectTable(TableCode? table) => Update(t =>
        t.TargetOrder is not null && !t.DraftMode ? t
        : t with
        {
            Table = table,
            OrderType = table is not null && !t.OrderTypeLocked ? "dine-in" : t.OrderType,
            OrderTypeAutoFrom = table is not null ? "table" : t.OrderTypeAutoFrom == "table" ? null : t.OrderTypeAutoFrom,
        });

    /// <summary>The tables of the ticket's location, from the account's table codes (kept by location for a later location change).</summary>
    public void SetTableCodes(IReadOnlyList<TableCode> codes)
    {
        foreach (var at in codes.GroupBy(c => c.LocationId)) _tables[at.Key] = [.. at];
        Update(t =>
            t.Location?.Id is not { } loc ? t
            : t with { AvailableTables = [.. codes.Where(c => c.LocationId == loc)], Table = t.Table is { } cur && codes.All(c => c.Id != cur.Id) ? null : t.Table });
    }

    // ── order type, notes ──

    /// <summary>The order types offered at a location: dine-in, pickup and delivery (delivery only where the location delivers).</summary>
    public static IReadOnlyList<string> OrderTypeChoices(LocationInfo? location) =>
        location?.BusinessType is "retail" or "shop" ? ["pickup"] : ["dine-in", "pickup", "delivery"];

    /// <summary>Sets the order type unless it is locked (an order whose type the kitchen already has).</summary>
    public void SetOrderType(string? orderType) => Update(t =>
        t.OrderTypeLocked || orderType == t.OrderType ? t
        : t with { OrderType = orderType, OrderTypeAutoFrom = null, IsDeliveryTicket = orderType == "delivery", Table = orderType == "dine-in" ? t.Table : null });

    /// <summary>The cashier picks the order type on the ticket.</summary>
    public void ChooseOrderType(string orderType) => SetOrderType(orderType);

    /// <summary>Selects a remembered order type for a fresh ticket.</summary>
    public PosOrderTypeSelect SelectOrderType(string orderType)
    {
        var t = Taking.Value;
        if (t.OrderTypeLocked || !OrderTypeChoices(t.Location).Contains(orderType)) return PosOrderTypeSelect.Refused;
        if (t.OrderType == orderType) return PosOrderTypeSelect.Same;
        SetOrderType(orderType);
        return PosOrderTypeSelect.Changed;
    }

    public void SetOrderNotes(string? notes) => Update(t => t with { OrderNotes = string.IsNullOrWhiteSpace(notes) ? null : notes });

    public void SetTabName(string? name) => Update(t => t with { TabName = string.IsNullOrWhiteSpace(name) ? null : name.Trim() });

    /// <summary>Marks (or unmarks) the order as a rush for the kitchen.</summary>
    public void ToggleKitchenRush() => Update(t => t with { KitchenRush = !t.KitchenRush });

    /// <summary>Takes the scheduled (happy-hour) discount off this ticket.</summary>
    public void DismissScheduledDiscount() => Update(t => t.ScheduledDiscount is null ? t : t with { ScheduledDiscount = null });

    // ── rules ──

    private string? Place(TicketLine line, bool separate)
    {
        string? id = null;
        Update(t =>
        {
            var same = separate ? null : t.Lines.FirstOrDefault(l => Mergeable(l, line));
            if (same is not null)
            {
                id = same.LineId;
                return t with { Lines = Replace(t.Lines, same with { Quantity = same.Quantity + line.Quantity }), Error = null, Editing = null, EditingPreset = null };
            }
            id = line.LineId;
            return t with { Lines = [.. t.Lines, line], Error = null, Editing = null, EditingPreset = null };
        });
        if (id is not null) lock (_gate) _sessionLines.Add(id);
        return id;
    }

    private static bool Mergeable(TicketLine a, TicketLine b) =>
        a.ItemId == b.ItemId && !a.KitchenLocked && !a.SoldByWeight && !a.IsCompanion && a.Note is null && a.LineDiscount is null
        && a.ItemPrice == b.ItemPrice && a.GuestNo == b.GuestNo && a.Course == b.Course && a.Kind == b.Kind
        && (a.OptionNames ?? []).SequenceEqual(b.OptionNames ?? []) && (a.ComboSelections ?? []).SequenceEqual(b.ComboSelections ?? []);

    private static IReadOnlyList<TicketLine> Replace(IReadOnlyList<TicketLine> lines, TicketLine line) =>
        [.. lines.Select(l => l.LineId == line.LineId ? line : l)];

    /// <summary>Why the item cannot be added with these choices now; null when it can.</summary>
    private string? OptionRefusal(CdnMenuItem item, IReadOnlyDictionary<string, string> variants, IReadOnlyList<string> addons,
        IReadOnlyDictionary<string, IReadOnlyList<string>> picks, IReadOnlyDictionary<string, string> prefixes, TakingUi t)
    {
        var now = DateTimeOffset.UtcNow;
        if (item.Stoplist || item.Status is "hidden" or "archived" || t.OffSchedule(item)) return Words.Unavailable(_locale, item.Name);
        foreach (var g in item.VariantGroups)
        {
            var picked = variants.TryGetValue(g.Id, out var vid) ? g.Variants.FirstOrDefault(v => v.Id == vid) : g.Variants.FirstOrDefault(v => v.IsDefault);
            if (picked is null && g.Variants.Count > 0) return Words.ChooseOption(_locale, g.Name);
            if (picked is not null && OptionAvailability.Stopped(picked, now)) return Words.Unavailable(_locale, picked.Name);
        }
        foreach (var a in item.Addons.Where(a => addons.Contains(a.Id)))
            if (OptionAvailability.Stopped(a, now)) return Words.Unavailable(_locale, a.Name);
        if (ModifierGroups.Validate(item.Modifiers, picks, prefixes).FirstOrDefault() is { } bad)
            return Words.ChooseOption(_locale, item.Modifiers.First(g => g.Id == bad).Name);
        return null;
    }

    private static IEnumerable<string> ModifierNames(IEnumerable<CdnModifierGroup> groups,
        IReadOnlyDictionary<string, IReadOnlyList<string>> picks, IReadOnlyDictionary<string, string> prefixes)
    {
        foreach (var g in groups)
            foreach (var id in picks.GetValueOrDefault(g.Id) ?? [])
                if (g.Options.FirstOrDefault(o => o.Id == id) is { } o)
                    yield return prefixes.GetValueOrDefault(ModifierGroups.Key(g.Id, id)) is { } p ? p + " " + o.Name : o.Name;
    }

    private static bool IsCombo(CdnMenuItem item) => item.ComboSlots is { Count: > 0 };

    /// <summary>The combo's unit price with these picks; null when a required slot is unpicked or a pick is not among the slot's choices.</summary>
    internal static double? ComboPrice(CdnMenuItem combo, IReadOnlyDictionary<string, string> selections)
    {
        double extra = 0;
        foreach (var slot in (combo.ComboSlots ?? []).OfType<JsonObject>())
        {
            var id = ViewJson.Str(slot["id"]) ?? "";
            var required = ViewJson.Bool(slot["required"]) ?? true;
            if (!selections.TryGetValue(id, out var itemId) || string.IsNullOrEmpty(itemId))
            {
                if (required) return null;
                continue;
            }
            var choice = (slot["choices"] as JsonArray ?? []).OfType<JsonObject>().FirstOrDefault(c => ViewJson.Str(c["itemId"]) == itemId);
            if (choice is null) return null;
            extra += ViewJson.Num(choice["delta"]) ?? ViewJson.Num(choice["surcharge"]) ?? 0;
        }
        return Math.Round(combo.Price + extra, 2, MidpointRounding.AwayFromZero);
    }

    private IReadOnlyList<string> ComboNames(CdnMenuItem combo, IReadOnlyDictionary<string, string> selections, TakingUi t) =>
        [.. (combo.ComboSlots ?? []).OfType<JsonObject>()
            .Select(s => selections.GetValueOrDefault(ViewJson.Str(s["id"]) ?? ""))
            .OfType<string>().Where(id => id.Length > 0)
            .Select(id => t.Categories.SelectMany(c => c.Items).FirstOrDefault(i => i.Id == id)?.Name ?? id)];

    private static string? DefaultOrderType(LocationInfo loc) => OrderTypeChoices(loc).FirstOrDefault();
}
