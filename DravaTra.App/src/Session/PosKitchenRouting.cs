/*
 * Merges a server order snapshot with the order commands sent after it into one kitchen view, and
 * turns menu categories into lookup tables for kitchen output. Compose starts from the snapshot
 * and then replays each order command in sequence. A create command adds fields and lines, while
 * other actions apply per-line changes keyed by lineId, deletions and cancellation. The menu
 * record maps item ids to their category and allergens and option ids to names, and the first
 * entry seen for an id is kept. The job record groups one station's ticket lines with its ticket
 * data and print target.
 */
using System.Text.Json.Nodes;
using Garvora.Core.Models;
using Garvora.Core.Signal;
using Garvora.Orders.Hall;
using Garvora.Orders.KitchenPaper;

namespace DravaTra.App.Session;

public sealed record PosKitchenOrder(IReadOnlyList<JsonObject> Items, JsonObject Fields, bool Cancelled, IReadOnlySet<string> Deleted, bool BaseKnown)
{
    public string? Str(string k) => PosKitchenSignals.Str(Fields, k);

    public static PosKitchenOrder Compose(JsonObject? canon, IEnumerable<SignalCommand> sent)
    {
        var items = new List<JsonObject>();
        var fields = new JsonObject();
        var deleted = new HashSet<string>(StringComparer.Ordinal);
        var cancelled = false;
        // BaseKnown becomes true once there is a snapshot or a create command; without either,
        // lines come only from change entries.
        var baseKnown = canon != null;

        void Upsert(JsonObject it)
        {
            var id = PosKitchenSignals.Str(it, "lineId");
            var clone = (JsonObject)it.DeepClone();
            // Lines without a lineId are always appended, so repeated id-less lines pile up; a
            // matching id replaces the whole line with a clone.
            var i = id == null ? -1 : items.FindIndex(x => PosKitchenSignals.Str(x, "lineId") == id);
            if (i >= 0) items[i] = clone; else items.Add(clone);
            // Re-adding a line clears any earlier deletion mark for that id.
            if (id != null) deleted.Remove(id);
        }

        void Fold(JsonObject src)
        {
            foreach (var (k, raw) in src)
            {
                // Only top-level scalar fields are copied; arrays, objects and these command and
                // print keys are skipped, and later values overwrite earlier ones.
                if (k is "items" or "itemChanges" or "_cmd" or "kitchenPrints" or "kitchenPrintOp") continue;
                if (raw is JsonValue) fields[k] = raw.DeepClone();
            }
        }

        if (canon != null)
        {
            Fold(canon);
            if (canon["items"] is JsonArray arr)
                foreach (var it in arr.OfType<JsonObject>()) Upsert(it);
            var st = PosKitchenSignals.Str(canon, "status");
            // Cancelled is never reset, so a later create or change cannot undo it.
            if (st is "cancelled" or "rejected") cancelled = true;
        }

        foreach (var c in sent)
        {
            // Commands aimed at anything other than an order are ignored.
            if (c.Target is not SignalTarget.Order ord) continue;
            var p = c.Payload;
            if (ord.Action == "create")
            {
                baseKnown = true;
                Fold(p);
                if (p["items"] is JsonArray ia)
                    foreach (var it in ia.OfType<JsonObject>()) Upsert(it);
                continue;
            }
            if (PosKitchenSignals.Str(p, "status") == "cancelled") cancelled = true;
            if (p["itemChanges"] is not JsonArray chs) continue;
            foreach (var ch in chs.OfType<JsonObject>())
            {
                var id = PosKitchenSignals.Str(ch, "lineId");
                if (id == null) continue;
                // A true delete flag removes every line with this id and records the id in
                // Deleted.
                if (ch["delete"] is JsonValue dv && dv.TryGetValue(out bool del) && del)
                {
                    items.RemoveAll(x => PosKitchenSignals.Str(x, "lineId") == id);
                    deleted.Add(id);
                    continue;
                }
                var i = items.FindIndex(x => PosKitchenSignals.Str(x, "lineId") == id);
                // A change for an unknown line becomes a new line only if it carries an itemId;
                // otherwise it is dropped.
                if (i < 0)
                {
                    if (ch["itemId"] != null) Upsert(ch);
                    continue;
                }
                // The line is patched key by key on a clone, so a change of {lineId, qty: 3}
                // updates qty and keeps itemId and the other fields.
                var ex = (JsonObject)items[i].DeepClone();
                foreach (var (k, v) in ch) ex[k] = v?.DeepClone();
                items[i] = ex;
            }
        }

        return new PosKitchenOrder(items, fields, cancelled, deleted, baseKnown);
    }
}

public sealed record PosKitchenMenu(IReadOnlyDictionary<string, string> CategoryOf, IReadOnlyDictionary<string, IReadOnlyList<string>> AllergensOf, IReadOnlyDictionary<string, string> Options, IReadOnlyDictionary<string, string> Items)
{
    public static readonly PosKitchenMenu Empty = new(
        new Dictionary<string, string>(), new Dictionary<string, IReadOnlyList<string>>(), new Dictionary<string, string>(), new Dictionary<string, string>());

    public static PosKitchenMenu From(IEnumerable<CdnCategory> categories, MenuNames? names)
    {
        var cat = new Dictionary<string, string>(StringComparer.Ordinal);
        var all = new Dictionary<string, IReadOnlyList<string>>(StringComparer.Ordinal);
        var opt = new Dictionary<string, string>(StringComparer.Ordinal);
        foreach (var c in categories)
            foreach (var m in c.Items)
            {
                if (string.IsNullOrEmpty(m.Id)) continue;
                // TryAdd keeps the first category when an item id appears under several
                // categories.
                cat.TryAdd(m.Id, c.Id);
                if (m.Allergens.Count > 0) all.TryAdd(m.Id, m.Allergens);
                foreach (var g in m.VariantGroups)
                    foreach (var v in g.Variants)
                        if (!string.IsNullOrEmpty(v.Id)) opt.TryAdd(v.Id, v.Name);
                foreach (var a in m.Addons)
                    if (!string.IsNullOrEmpty(a.Id)) opt.TryAdd(a.Id, a.Name);
                foreach (var mg in m.Modifiers)
                {
                    if (!string.IsNullOrEmpty(mg.Id)) opt.TryAdd(mg.Id, mg.Name);
                    foreach (var o in mg.Options)
                        if (!string.IsNullOrEmpty(o.Id)) opt.TryAdd(o.Id, o.Name);
                }
            }
        // MenuNames only fills option ids that the categories did not already name.
        if (names != null)
            foreach (var (id, name) in names.Options) opt.TryAdd(id, name);
        return new PosKitchenMenu(cat, all, opt, names?.Items ?? new Dictionary<string, string>());
    }

    /// <summary>
    /// Returns the id itself when it is unknown or its name is blank or whitespace.
    /// </summary>
    public string Option(string id) => Options.TryGetValue(id, out var n) && !string.IsNullOrWhiteSpace(n) ? n : id;
}

public sealed record PosKitchenJob(string StationId, string StationName, IReadOnlyList<KitchenTicketLine> Lines, KitchenTicketData Ticket, KitchenPrintTarget Target);
