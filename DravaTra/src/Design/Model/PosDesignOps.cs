/*
 * Applies a batch of JSON design operations to a deep copy of a workspace, so the caller's object
 * is never changed. Apply creates one Editor per op, and every Editor writes into the same copy,
 * so later ops see the changes of earlier ones. A refused op throws the copy away and returns the
 * original workspace. Placement ops go through Layout, which resolves a layout part into mutable
 * zone and hidden lists and then writes both back whole with Save. Look and setting ops write into
 * the design part through Obj, which creates missing objects on first access.
 */
using System.Text.Json.Nodes;
using DravaTra.Catalog;
using DravaTra.Design.Sample;
using Garvora.UI.Input;

namespace DravaTra.Design.Model;

/// <summary>
/// Applies design operations (<see cref="PosDesignOp"/> and the sheets' own) to a workspace: the layout part of the
/// edited form (copied from the base part the first time a form is touched) and the design part beside it. Every op is
/// checked first; the first refusal stops the batch and leaves the workspace as it was, with the refusal's code.
/// </summary>
public static class PosDesignOps
{
    /// <summary>The outcome of a batch: the new workspace (the old one on a refusal) and the refusal.</summary>
    public sealed record Result(JsonObject Workspace, PosDesignOpError? Error);

    /// <summary>The button sizes a command may take, smallest first.</summary>
    public static IReadOnlyList<string> ButtonSizes { get; } = ["icon", "sm", "md", "lg"];

    /// <summary>The geometry keys a part may set and the values each takes, in the contract's order.</summary>
    public static IReadOnlyList<KeyValuePair<string, string[]>> GeometryValues { get; } =
    [
        new("ticketSide", ["left", "right"]),
        new("ticketWidth", ["narrow", "normal", "wide"]),
        new("layoutMode", ["auto", "side", "stacked", "paginated"]),
        new("uiScale", ["md", "lg"]),
    ];

    /// <summary>
    /// Used only by SetCatalogLook: an unknown key is refused, a null value clears the key, and any
    /// other value must pass its predicate. For example, tileColumns accepts "auto" or 2 to 6, so 1
    /// is refused.
    /// </summary>
    private static readonly IReadOnlyDictionary<string, Func<JsonNode?, bool>> CatalogLookKeys = new Dictionary<string, Func<JsonNode?, bool>>
    {
        ["catalogView"] = n => PosDesignJson.Str(n) is "grid" or "list",
        ["catalogListColumns"] = n => PosDesignJson.Str(n) == "auto" || PosDesignJson.Int(n) is >= 1 and <= 4,
        ["tileColumns"] = n => PosDesignJson.Str(n) == "auto" || PosDesignJson.Int(n) is >= 2 and <= 6,
        ["tileSize"] = n => PosDesignJson.Str(n) is "sm" or "md" or "lg",
        ["showImages"] = n => n is JsonValue v && v.TryGetValue(out bool _),
        ["showPrices"] = n => n is JsonValue v && v.TryGetValue(out bool _),
        ["nameLines"] = n => PosDesignJson.Int(n) is >= 1 and <= 3,
    };

    /// <summary>
    /// Applies <paramref name="ops"/> in order to a copy of <paramref name="workspace"/> for part <paramref name="part"/>
    /// (<c>base</c> or a form id). A workspace without a layout starts from the one the site's
    /// <paramref name="fallback"/> appearance derives.
    /// </summary>
    public static Result Apply(JsonObject workspace, string part, IReadOnlyList<JsonObject> ops, JsonObject? fallback, PosDesignContext ctx)
    {
        // The copy takes every edit, so a refusal part-way through a batch leaves no partial
        // change in the caller's workspace.
        var ws = (JsonObject)workspace.DeepClone();
        // A fresh Editor per op carries no state except the shared copy ws, so each op reads the
        // result of the op before it.
        foreach (var op in ops)
            if (new Editor(ws, part, fallback).Run(op) is { } code)
                return new Result(workspace, new PosDesignOpError(code, op));
        // On success the edited copy is returned and the input object stays untouched.
        return new Result(ws, null);
    }

    /// <summary>One op against one workspace copy.</summary>
    private sealed class Editor(JsonObject ws, string part, JsonObject? fallback)
    {
        /// <summary>
        /// Reading these properties creates design, parts and the part's entry when they are
        /// missing. A refused op may therefore add empty objects, but only to the copy that Apply
        /// discards.
        /// </summary>
        private JsonObject Design => Obj(ws, "design");
        private JsonObject DesignPart => Obj(Obj(Design, "parts"), part);

        /// <summary>
        /// Returns null on success or a refusal code; an op name that is not matched gives
        /// "notSupported".
        /// </summary>
        public string? Run(JsonObject op)
        {
            // id and index are read once for every op; ops that take neither simply ignore them.
            var id = PosDesignJson.Str(op["id"]);
            var index = PosDesignJson.Int(op["index"]);
            return PosDesignJson.Str(op["op"]) switch
            {
                "hide" => Hide(id),
                "add" => Place(id, PosDesignJson.Str(op["zone"]), index, adding: true),
                "move" => Place(id, PosDesignJson.Str(op["zone"]), index, adding: false),
                "padAssign" => PadAssign(id, index ?? int.MaxValue),
                "resize" => Resize(id, PosDesignJson.Str(op["size"])),
                "setIcon" => SetLook(id, "icon", op["icon"]),
                "setLabel" => SetLook(id, "label", op["label"]),
                "setPadSpan" => SetPadSpan(id, PosDesignJson.Int(op["span"])),
                "setPad" => SetPad(op),
                "removeButton" => RemoveButton(id),
                "addButton" => AddButton(op["button"] as JsonObject, PosDesignJson.Str(op["zone"]), index),
                "editButton" => EditButton(id, op),
                "setCategoryOrder" => SetCategoryOrder(PosDesignJson.Str(op["parent"]), op["ids"]),
                "setCustomerScreen" => Set(Design, "customerScreen", op["customerScreen"] as JsonObject),
                "setGeometry" => SetGeometry(op["geometry"]),
                "setListView" => SetListView(op),
                "setCatalogLook" => SetCatalogLook(op["patch"]),
                _ => "notSupported",
            };
        }

        // ----- placement -----

        private bool Known(string? id) => id is not null && (PosDesignCatalog.Element(id) is not null || Buttons().ContainsKey(id));

        /// <summary>
        /// Obj creates design.buttons when it is missing, so even Known's lookup adds an empty
        /// buttons object to the copy.
        /// </summary>
        private JsonObject Buttons() => Obj(Design, "buttons");

        /// <summary>Where an element may stand: a custom button in the command zones, an element in its catalogue zones.</summary>
        private static string? Refusal(string id, string zone)
        {
            // Custom-button ids are checked only against the custom-button zones and never reach
            // the catalogue lookup below.
            if (PosCustomButtons.IsId(id)) return PosCustomButtons.Zones.Contains(zone) ? null : "zoneNotAllowed";
            // Callers run Known first, so an id that is not a custom-button id is expected to be a
            // catalogue element here.
            var el = PosDesignCatalog.Element(id)!;
            // An element flagged Money is refused in menu zones with its own code, before the zone
            // list is checked.
            if (el.Money && PosDesignCatalog.MenuZones.Contains(zone)) return "money";
            return el.Zones.Contains(zone) ? null : "zoneNotAllowed";
        }

        private string? Hide(string? id)
        {
            if (!Known(id)) return "unknownElement";
            // Required elements can never be hidden, wherever they stand.
            if (PosDesignCatalog.Element(id)?.Required == true) return "required";
            var layout = new Layout(LayoutPart(), Known);
            // A zone whose Ops list exists but lacks "hide" pins its elements; a zone with null
            // Ops allows hiding.
            if (layout.ZoneOf(id!) is { } zone && PosDesignCatalog.Zone(zone) is { Ops: { } ops } && !ops.Contains("hide")) return "pinned";
            layout.Remove(id!);
            // Checked so that hiding an already hidden element does not add it twice.
            if (!layout.Hidden.Contains(id!)) layout.Hidden.Add(id!);
            layout.Save();
            return null;
        }

        private string? Place(string? id, string? zone, int? index, bool adding)
        {
            if (!Known(id)) return "unknownElement";
            // An unknown zone id is refused with the same code as a disallowed zone.
            if (zone is null || PosDesignCatalog.Zone(zone) is not { } def) return "zoneNotAllowed";
            // The function pad has swap and limit rules of its own, so it is handed to PadAssign
            // before the zone-permission check; PadAssign runs Refusal for the pad itself.
            if (zone == "functionPad") return PadAssign(id, index ?? int.MaxValue);
            if (Refusal(id!, zone) is { } refused) return refused;
            var layout = new Layout(LayoutPart(), Known);
            var from = layout.ZoneOf(id!);
            // Adding an element to the zone it already stands in, with no index, is a successful
            // no-op and does not move it to the end.
            if (adding && from == zone && index is null) return null;
            // In a fixed zone an element may neither enter from elsewhere nor change position.
            // Because && binds tighter, a same-zone op is refused only when it gives an index that
            // differs from the current one.
            if (def.Order == "fixed" && (from != zone || index is { } at && at != layout.Zones[zone].IndexOf(id!))) return "fixedOrder";
            // A same-zone move in a rows-ordered zone, for an element belonging to one of the
            // zone's row blocks, only rewrites that block's rowOrder and leaves the zone lists as
            // they are.
            if (from == zone && def.Order == "rows" && PosDesignCatalog.Element(id)?.Row is { } row && def.Rows?.ContainsKey(row) == true)
            {
                var order = RowOrder(def, row).Where(x => x != id).ToList();
                // The index counts within the row block without the element and is clamped: -3
                // becomes 0, and 99 with three others becomes 3, the end.
                order.Insert(Math.Clamp(index ?? order.Count, 0, order.Count), id!);
                Obj(LayoutPart(), "rowOrder")[row] = PosDesignJson.Array(order);
                return null;
            }
            // Removing first means the index counts positions without the element, and an element
            // that was hidden comes back visible.
            layout.Remove(id!);
            layout.Hidden.Remove(id!);
            var list = layout.Zone(zone);
            list.Insert(Math.Clamp(index ?? list.Count, 0, list.Count), id!);
            layout.Save();
            return null;
        }

        /// <summary>A row block's effective order: the part's <c>rowOrder</c> first, then the catalogue's members.</summary>
        private List<string> RowOrder(PosDesignZone zone, string row)
        {
            var members = zone.Rows![row];
            // The stored order keeps only current members, each once. For example, members [a,b,c]
            // with stored [c,x,a,c] give [c,a].
            var order = PosDesignJson.Strings(LayoutPart()["rowOrder"]?[row]).Where(members.Contains).Distinct(StringComparer.Ordinal).ToList();
            // Members missing from the stored order follow in catalogue order, so the example
            // above becomes [c,a,b].
            order.AddRange(members.Where(m => !order.Contains(m)));
            return order;
        }

        /// <summary>
        /// index int.MaxValue, the default when none is given, means append.
        /// </summary>
        private string? PadAssign(string? id, int index)
        {
            if (!Known(id)) return "unknownElement";
            if (Refusal(id!, "functionPad") is { } refused) return refused;
            var layout = new Layout(LayoutPart(), Known);
            var pad = layout.Zone("functionPad");
            var at = pad.IndexOf(id!);
            // A key already on the pad is simply reordered; no limit check is needed because the
            // cells used do not change.
            if (at >= 0)
            {
                pad.RemoveAt(at);
                pad.Insert(Math.Clamp(index, 0, pad.Count), id!);
            }
            else if (index >= 0 && index < pad.Count)
            {
                // A taken key swaps: the incoming element takes slot index, and the key it
                // displaces goes where the incoming one came from.
                var other = pad[index];
                var from = layout.ZoneOf(id!);
                // The position is captured before Remove, so the displaced key is inserted at
                // exactly the slot the incoming element left.
                var fromAt = from is null ? -1 : layout.Zones[from].IndexOf(id!);
                layout.Remove(id!);
                layout.Hidden.Remove(id!);
                pad[index] = id!;
                // If the old zone does not accept the displaced key, or the incoming element came
                // from hidden, the displaced key is hidden instead.
                if (from is not null && Refusal(other, from) is null) layout.Zones[from].Insert(fromAt, other);
                else if (!layout.Hidden.Contains(other)) layout.Hidden.Add(other);
            }
            else
            {
                var (cols, rows) = PadGrid();
                // Cells are counted with spans and the new key as one cell. On a 4×3 pad whose
                // keys already use 12 cells, 12 + 1 > 12 gives "limit".
                if (pad.Sum(Span) + 1 > cols * rows) return "limit";
                layout.Remove(id!);
                layout.Hidden.Remove(id!);
                pad.Add(id!);
            }
            layout.Save();
            return null;
        }

        private (int Cols, int Rows) PadGrid()
        {
            // Missing cols or rows fall back to the PosDesignLayout defaults, one value at a time.
            var pad = LayoutPart()["pad"] as JsonObject;
            return (PosDesignJson.Int(pad?["cols"]) ?? PosDesignLayout.PadCols, PosDesignJson.Int(pad?["rows"]) ?? PosDesignLayout.PadRows);
        }

        /// <summary>
        /// Any stored value other than 2 counts as a one-column key.
        /// </summary>
        private int Span(string id) => PosDesignJson.Int(DesignPart["padSpan"]?[id]) == 2 ? 2 : 1;

        private string? SetPadSpan(string? id, int? span)
        {
            // Only keys currently on the pad of this part can take a span.
            if (id is null || !new Layout(LayoutPart(), Known).Zone("functionPad").Contains(id)) return "notOnPad";
            if (span is not (1 or 2)) return "notSupported";
            var spans = Obj(DesignPart, "padSpan");
            // Span 1 is stored as the absence of an entry.
            if (span == 1) { spans.Remove(id); return null; }
            var (cols, rows) = PadGrid();
            // The key's own cells are left out of the count. On 4×2 = 8 cells with others using 7,
            // 7 + 2 > 8 gives "limit"; a pad with one column can never hold a two-wide key.
            var used = new Layout(LayoutPart(), Known).Zone("functionPad").Where(k => k != id).Sum(Span);
            if (cols < 2 || used + 2 > cols * rows) return "limit";
            spans[id] = 2;
            return null;
        }

        private string? SetPad(JsonObject op)
        {
            // Each key is checked and written in turn, so a bad key after a good one returns a
            // refusal with the good one already written; Apply discards that copy.
            foreach (var (key, value) in op)
            {
                if (key == "op") continue;
                var ok = key switch
                {
                    "cols" => PosDesignJson.Int(value) is >= 1 and <= 8,
                    "rows" => PosDesignJson.Int(value) is >= 1 and <= 6,
                    "slot" => PosDesignJson.Str(value) is { } s && PosFunctionPad.Slots.Contains(s),
                    "large" => value is JsonValue v && v.TryGetValue(out bool _),
                    "buttonSize" => PosDesignJson.Str(value) is { } b && ButtonSizes.Contains(b),
                    _ => false,
                };
                if (!ok) return "notSupported";
                // buttonSize belongs to the design part's pad and the grid settings to the layout
                // part's pad.
                var target = key == "buttonSize" ? Obj(DesignPart, "pad") : Obj(LayoutPart(), "pad");
                target[key] = value?.DeepClone();
            }
            return null;
        }

        // ----- looks -----

        private string? Resize(string? id, string? size)
        {
            if (!Known(id)) return "unknownElement";
            if (size is null || !ButtonSizes.Contains(size)) return "notResizable";
            var el = PosDesignCatalog.Element(id);
            // Custom buttons have no catalogue entry and pass this check; catalogue elements must
            // be commands.
            if (el is not null && el.Kind != "command") return "notResizable";
            // Keys on the function pad take their size from the pad's buttonSize instead.
            if (new Layout(LayoutPart(), Known).ZoneOf(id!) == "functionPad") return "onPad";
            // Money elements may not be made smaller than md.
            if (el?.Money == true && size is "icon" or "sm") return "money";
            var look = Obj(Obj(DesignPart, "looks"), id!);
            // md is stored as the absence of a size, and Tidy then drops a look left empty.
            if (size == "md") look.Remove("size"); else look["size"] = size;
            Tidy(Obj(DesignPart, "looks"), id!);
            return null;
        }

        private string? SetLook(string? id, string key, JsonNode? value)
        {
            if (!Known(id)) return "unknownElement";
            // Custom buttons have no catalogue entry and so always pass this check.
            if (PosDesignCatalog.Element(id) is { Kind: not "command" }) return "notSupported";
            string? clean = null;
            if (value is not null)
            {
                // A label goes through PosDesignJson.Label and an icon must pass IconValid; a
                // value that fails either becomes null.
                clean = key == "label" ? PosDesignJson.Label(value) : PosDesignJson.Str(value) is { } i && PosCustomButtons.IconValid(i) ? i : null;
                // A present but invalid value is refused with the key's own name, "label" or
                // "icon", as the code.
                if (clean is null) return key;
            }
            JsonObject owner, holder;
            // Custom buttons keep their label and icon in their own record, pad keys in the design
            // part's pad.keys, and everything else in looks.
            if (PosCustomButtons.IsId(id)) (owner, holder) = (Buttons(), (JsonObject)Buttons()[id!]!);
            else if (new Layout(LayoutPart(), Known).ZoneOf(id!) == "functionPad") (owner, holder) = (Obj(Obj(DesignPart, "pad"), "keys"), Obj(Obj(Obj(DesignPart, "pad"), "keys"), id!));
            else (owner, holder) = (Obj(DesignPart, "looks"), Obj(Obj(DesignPart, "looks"), id!));
            if (clean is null) holder.Remove(key); else holder[key] = clean;
            // Custom-button records are never tidied away, because they hold the button itself.
            if (!PosCustomButtons.IsId(id)) Tidy(owner, id!);
            return null;
        }

        // ----- custom buttons -----

        private string? RemoveButton(string? id)
        {
            // Only stored custom buttons can be removed; catalogue elements are hidden instead.
            if (id is null || !PosCustomButtons.IsId(id) || !Buttons().ContainsKey(id)) return "unknownElement";
            Buttons().Remove(id);
            // Every part is cleaned, not just the one being edited, so no design or layout part
            // keeps a dangling reference.
            foreach (var p in Parts(Obj(Design, "parts")))
            {
                (p["looks"] as JsonObject)?.Remove(id);
                (p["padSpan"] as JsonObject)?.Remove(id);
                (p["pad"]?["keys"] as JsonObject)?.Remove(id);
            }
            // Only an existing layout is cleaned; LayoutPart is not called, so removal never
            // derives a layout.
            if (ws["layout"] is JsonObject layout)
                foreach (var lp in new[] { layout["base"] as JsonObject }.Concat(Parts(layout["forms"] as JsonObject)).OfType<JsonObject>())
                {
                    if (lp["zones"] is JsonObject zones)
                        foreach (var (zone, ids) in zones.ToList())
                            zones[zone] = PosDesignJson.Array(PosDesignJson.Strings(ids).Where(x => x != id));
                    // hidden is rewritten only when it is already an array.
                    if (lp["hidden"] is JsonArray)
                        lp["hidden"] = PosDesignJson.Array(PosDesignJson.Strings(lp["hidden"]).Where(x => x != id));
                }
            return null;
        }

        private string? AddButton(JsonObject? button, string? zone, int? index)
        {
            // Each check has its own code, in this order: kind, then ref, label, icon, the count
            // limit and finally the zone.
            if (button is null || PosDesignJson.Str(button["kind"]) is not { } kind || !PosCustomButtons.Kinds.Contains(kind)) return "buttonKind";
            if (!PosCustomButtons.RefValid(button["kind"], button["ref"])) return "ref";
            if (button["label"] is { } l && PosDesignJson.Label(l) is null) return "label";
            if (button["icon"] is { } i && !PosCustomButtons.IconValid(PosDesignJson.Str(i))) return "icon";
            if (PosCustomButtons.Raw(Design).Count() >= PosCustomButtons.Max) return "limit";
            if (zone is null || !PosCustomButtons.Zones.Contains(zone)) return "zoneNotAllowed";
            // The new id comes from the ids already stored.
            var id = PosCustomButtons.NextId(Buttons().Select(p => p.Key));
            var clean = new JsonObject { ["kind"] = kind, ["ref"] = PosDesignJson.Str(button["ref"]) };
            if (PosDesignJson.Label(button["label"]) is { } label) clean["label"] = label;
            if (PosDesignJson.Str(button["icon"]) is { } icon) clean["icon"] = icon;
            Buttons()[id] = clean;
            // The button is stored before it is placed; if placement refuses, Apply discards the
            // copy together with the stored button.
            return zone == "functionPad" ? PadAssign(id, index ?? int.MaxValue) : Place(id, zone, index, adding: true);
        }

        private string? EditButton(string? id, JsonObject op)
        {
            // A ref is validated against the button's stored kind, which cannot be edited.
            if (id is null || !PosCustomButtons.IsId(id) || Buttons()[id] is not JsonObject b) return "unknownElement";
            if (op.ContainsKey("ref"))
            {
                if (!PosCustomButtons.RefValid(b["kind"], op["ref"])) return "ref";
                b["ref"] = PosDesignJson.Str(op["ref"]);
            }
            // label and icon go through SetLook, which writes them into the button record. A
            // refusal here comes after ref has already been written, and Apply discards that copy.
            foreach (var key in new[] { "label", "icon" })
                if (op.ContainsKey(key) && SetLook(id, key, op[key]) is { } refused) return refused;
            return null;
        }

        // ----- design settings -----

        private string? SetCategoryOrder(string? parent, JsonNode? ids)
        {
            // A single non-string entry refuses the whole order.
            if (parent is null || ids is not JsonArray array || array.Any(n => PosDesignJson.Str(n) is null)) return "catalog";
            var order = Obj(Design, "categoryOrder");
            // Duplicates keep their first position: ["a","b","a"] becomes ["a","b"].
            var list = PosDesignJson.Strings(array).Distinct(StringComparer.Ordinal).ToList();
            // An empty list removes the parent's order.
            if (list.Count == 0) order.Remove(parent); else order[parent] = PosDesignJson.Array(list);
            return null;
        }

        private string? SetGeometry(JsonNode? geometry)
        {
            // Null clears all geometry of the part.
            if (geometry is null) { DesignPart.Remove("geometry"); return null; }
            if (geometry is not JsonObject g) return "geometry";
            foreach (var (key, value) in g)
            {
                // For an unknown key FirstOrDefault yields a default pair whose Value is null,
                // which refuses it.
                var allowed = GeometryValues.FirstOrDefault(k => k.Key == key).Value;
                if (allowed is null || value is not null && !allowed.Contains(PosDesignJson.Str(value))) return "geometry";
            }
            var target = Obj(DesignPart, "geometry");
            // Writing starts only after every key has passed, so a patch applies wholly or not at
            // all; a null value removes its key.
            foreach (var (key, value) in g)
                if (value is null) target.Remove(key); else target[key] = value.DeepClone();
            Tidy(DesignPart, "geometry");
            return null;
        }

        private string? SetListView(JsonObject op)
        {
            if (PosDesignJson.Str(op["list"]) is not { } listId || PosScreenLists.List(listId) is not { } list) return "list";
            var lists = Obj(DesignPart, "lists");
            // reset drops the stored view, whatever the other fields say.
            if (PosDesignJson.IsTrue(op["reset"])) { lists.Remove(listId); return null; }
            var fields = PosDesignJson.Strings(op["fields"]);
            // view, sort and density must each be allowed for this list; fields must be known,
            // unique and include every required field.
            var ok = PosDesignJson.Str(op["view"]) is { } view && list.Views.Contains(view)
                && PosDesignJson.Str(op["sort"]) is { } sort && list.Sorts.Contains(sort)
                && PosDesignJson.Str(op["density"]) is { } density && PosScreenLists.Densities.Contains(density)
                && fields.All(f => list.Fields.Any(d => d.Id == f)) && fields.Distinct().Count() == fields.Count
                && list.Fields.Where(f => f.Required).All(f => fields.Contains(f.Id));
            if (!ok) return "list";
            // The whole entry is replaced, so an op must carry the complete view.
            lists[listId] = new JsonObject
            {
                ["view"] = op["view"]!.DeepClone(), ["fields"] = PosDesignJson.Array(fields),
                ["sort"] = op["sort"]!.DeepClone(), ["density"] = op["density"]!.DeepClone(),
            };
            return null;
        }

        private string? SetCatalogLook(JsonNode? patch)
        {
            // Null clears the part's whole catalogue look.
            if (patch is null) { DesignPart.Remove("catalog"); return null; }
            // Everything is checked before anything is written, so a patch with one bad key
            // changes nothing.
            if (patch is not JsonObject p || p.Any(kv => !CatalogLookKeys.TryGetValue(kv.Key, out var valid) || kv.Value is not null && !valid(kv.Value)))
                return "catalog";
            var target = Obj(DesignPart, "catalog");
            foreach (var (key, value) in p)
                if (value is null) target.Remove(key); else target[key] = value.DeepClone();
            Tidy(DesignPart, "catalog");
            return null;
        }

        // ----- documents -----

        /// <summary>The layout part being edited; a form part is copied from the base part the first time it is touched.</summary>
        private JsonObject LayoutPart()
        {
            // A missing layout, or one without a base, is replaced by a fresh one derived from
            // fallback, and that replacement drops any forms the old one held.
            if (ws["layout"] is not JsonObject layout || layout["base"] is not JsonObject)
            {
                layout = new JsonObject { ["v"] = 1, ["base"] = PosDesignLayout.DerivePart(fallback, true), ["forms"] = new JsonObject() };
                ws["layout"] = layout;
            }
            if (part == "base") return (JsonObject)layout["base"]!;
            var forms = Obj(layout, "forms");
            // A form part starts as a deep copy of base on first touch; later calls return that
            // same copy.
            if (forms[part] is not JsonObject form) forms[part] = form = (JsonObject)layout["base"]!.DeepClone();
            return form;
        }

        private static string? Set(JsonObject owner, string key, JsonObject? value)
        {
            // Null removes the entry, so the owner falls back to whatever stands when the key is
            // missing.
            if (value is null) owner.Remove(key); else owner[key] = value.DeepClone();
            return null;
        }

        /// <summary>
        /// A null parts object gives no parts, and entries that are not objects are skipped.
        /// </summary>
        private static IEnumerable<JsonObject> Parts(JsonObject? parts) => parts?.Select(p => p.Value).OfType<JsonObject>() ?? [];

        /// <summary>Drops an entry left empty, so a cleared look leaves no trace.</summary>
        private static void Tidy(JsonObject owner, string key)
        {
            if (owner[key] is JsonObject { Count: 0 }) owner.Remove(key);
        }
    }

    /// <summary>A layout part's placement, every catalogue element included, to edit and write back whole.</summary>
    private sealed class Layout
    {
        /// <summary>
        /// The layout part that Save writes back into.
        /// </summary>
        private readonly JsonObject _part;

        public Layout(JsonObject part, Func<string, bool> known)
        {
            _part = part;
            // Resolving with catalogue defaults fills in every known element, so zones hold
            // elements the part itself never listed.
            var resolved = PosDesignLayout.Resolve(part, known, PosPadMode.AsSaved, PosDesignCatalog.Defaults, true);
            Zones = resolved.Zones.ToDictionary(z => z.Key, z => z.Value.ToList(), StringComparer.Ordinal);
            Hidden = [.. resolved.Hidden];
        }

        public Dictionary<string, List<string>> Zones { get; }
        public List<string> Hidden { get; }

        /// <summary>
        /// A zone absent from the resolved layout is created empty on first access and saved with
        /// the others.
        /// </summary>
        public List<string> Zone(string zone) => Zones.TryGetValue(zone, out var list) ? list : Zones[zone] = [];

        /// <summary>
        /// Returns the first zone holding the id, or null when it stands in none, because the
        /// default pair's Key is null.
        /// </summary>
        public string? ZoneOf(string id) => Zones.FirstOrDefault(z => z.Value.Contains(id)).Key;

        public void Remove(string id)
        {
            // The element is removed from every zone, not only the first one holding it.
            foreach (var list in Zones.Values) list.Remove(id);
        }

        public void Save()
        {
            // Zones and hidden are written whole, so everything resolved, defaults included, is
            // stored in the part.
            _part["zones"] = new JsonObject(Zones.Select(z => KeyValuePair.Create(z.Key, (JsonNode?)PosDesignJson.Array(z.Value))));
            _part["hidden"] = PosDesignJson.Array(Hidden);
        }
    }

    /// <summary>
    /// Returns the child object, creating one when it is missing or when the stored value is not an
    /// object, which replaces that value.
    /// </summary>
    internal static JsonObject Obj(JsonObject owner, string key)
    {
        if (owner[key] is JsonObject o) return o;
        var created = new JsonObject();
        owner[key] = created;
        return created;
    }
}
