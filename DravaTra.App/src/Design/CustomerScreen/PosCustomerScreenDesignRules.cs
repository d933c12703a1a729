/*
 * Edits the customer screen section of a design as JSON and never changes its input. Each setter
 * clones the section, changes one part and returns the copy, or returns an unchanged copy when the
 * block or value is not accepted. Block order is normalised by EditOrder when read and written
 * back by WriteOrder, which keeps unrecognised entries next to the known block before them. Op
 * then turns an edited section into a design operation with a raised revision, or into null when
 * nothing changed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Nodes;
using DravaTra.Design.Model;

namespace DravaTra.App.Design.CustomerScreen;

public static class PosCustomerScreenDesignRules
{
    public const string Zone = "customerScreenBlocks";

    public static string Tail(string id) => PosDesignKebab(id);

    private static IEnumerable<DravaTra.Display.CustomerScreenBlockDef> Orderable
        => DravaTra.Display.CustomerScreenCatalog.Blocks.Where(b => b.Orderable);

    /// <summary>
    /// The section is deep-cloned so edits never reach the source object. The label records where
    /// it came from, with "none" meaning the built-in default.
    /// </summary>
    public static PosCsEditable Editable(JsonObject file, JsonObject workspace) =>
        workspace?["customerScreen"] is JsonObject ws
            ? new PosCsEditable((JsonObject)ws.DeepClone(), "workspace")
            : file?["customerScreen"] is JsonObject pt
                ? new PosCsEditable((JsonObject)pt.DeepClone(), "point")
                : new PosCsEditable(Default(), "none");

    public static JsonObject Default()
    {
        var order = new List<string>();
        var start = 0;
        var hidden = new List<string>();
        foreach (var b in Orderable)
        {
            // An orderable block starts hidden only if it is neither required nor on by default.
            // The loop below checks fixed blocks for default-on alone.
            if (!b.Required && !b.DefaultOn) hidden.Add(b.Id);
            InsertAtPlace(order, b, ref start);
        }
        foreach (var b in DravaTra.Display.CustomerScreenCatalog.Blocks)
            if (!b.Orderable && !b.DefaultOn) hidden.Add(b.Id);
        return new JsonObject
        {
            ["v"] = 1,
            ["rev"] = 0,
            ["enabled"] = true,
            ["blocks"] = new JsonObject { ["order"] = Arr(order), ["hidden"] = Arr(hidden) },
            ["layout"] = new JsonObject { ["side"] = "full" },
            ["idle"] = new JsonObject { ["mode"] = "logo", ["text"] = "",
                ["images"] = new JsonArray(), ["intervalSec"] = 8 },
            ["thanks"] = new JsonObject { ["text"] = "", ["seconds"] = 5 },
            ["theme"] = new JsonObject { ["mode"] = "pos" }
        };
    }

    public static IReadOnlyList<PosCsBlockRow> Rows(JsonObject section)
    {
        var hidden = KnownHidden(section).ToHashSet(StringComparer.Ordinal);
        var order = EditOrder(section);
        var rows = new List<PosCsBlockRow>();
        // Orderable rows follow the edit order: up is allowed from the second row, down up to the
        // last but one. Fixed blocks follow with no moves.
        for (var i = 0; i < order.Count; i++)
        {
            var b = DravaTra.Display.CustomerScreenCatalog.Block(order[i]);
            rows.Add(new PosCsBlockRow(b.Id, !hidden.Contains(b.Id), b.Required,
                true, i > 0, i < order.Count - 1));
        }
        foreach (var b in DravaTra.Display.CustomerScreenCatalog.Blocks.Where(b => !b.Orderable))
            rows.Add(new PosCsBlockRow(b.Id, !hidden.Contains(b.Id), b.Required, false, false, false));
        return rows;
    }

    public static JsonObject SetBlock(JsonObject section, string id, bool on)
    {
        var b = DravaTra.Display.CustomerScreenCatalog.Block(id);
        // Unknown and required blocks cannot be toggled, so a fresh unchanged copy comes back.
        if (b is null || b.Required) return (JsonObject)section.DeepClone();
        var hidden = KnownHidden(section).Where(h => h != id).ToList();
        if (!on) hidden.Add(id);
        // Hidden ids are kept in catalog order, so turning a block off and on again gives the same
        // list.
        hidden.Sort((a, c) => CatalogIndex(a).CompareTo(CatalogIndex(c)));
        return WithBlocks(section, EditOrder(section), hidden);
    }

    public static JsonObject Shift(JsonObject section, string id, int dir)
    {
        var order = EditOrder(section);
        var i = order.IndexOf(id);
        // For order [a, b, c], Shift(b, 1) removes b at index 1 and inserts it at 2, giving [a, c,
        // b]. A move past either end returns an unchanged copy.
        if (i < 0 || i + dir < 0 || i + dir >= order.Count) return (JsonObject)section.DeepClone();
        order.RemoveAt(i);
        order.Insert(i + dir, id);
        return WithBlocks(section, order, KnownHidden(section));
    }

    public static JsonObject SetSide(JsonObject section, string side)
    {
        var c = (JsonObject)section.DeepClone();
        if (!DravaTra.Display.CustomerScreenCatalog.Sides.Contains(side)) return c;
        var lay = c["layout"] as JsonObject ?? new JsonObject();
        // A missing or non-object layout is replaced by a new object before side is set.
        if (c["layout"] is not JsonObject) c["layout"] = lay;
        lay["side"] = side;
        return c;
    }

    public static JsonObject SetTextSize(JsonObject section, string size)
    {
        var c = (JsonObject)section.DeepClone();
        if (!DravaTra.Display.CustomerScreenCatalog.TextSizes.Contains(size)) return c;
        var txt = c["text"] as JsonObject ?? new JsonObject();
        if (c["text"] is not JsonObject) c["text"] = txt;
        txt["size"] = size;
        return c;
    }

    public static (string Side, string Size) Options(JsonObject section)
    {
        var s = DravaTra.Display.CustomerScreenRules.Sanitize(section);
        return s is null ? ("full", "md") : (s.Side, s.TextSize);
    }

    public static JsonObject Op(JsonObject current, JsonObject next,
        int baseRev, string now)
    {
        // Sections that differ only in rev or updatedAt give no operation. Otherwise rev becomes
        // baseRev + 1, so 4 becomes 5.
        if (Same(current, next)) return null;
        var @out = (JsonObject)next.DeepClone();
        @out["rev"] = baseRev + 1;
        @out["updatedAt"] = now;
        return PosDesignOp.SetCustomerScreen(@out);
    }

    public static JsonObject ResetOp(JsonObject workspace) =>
        workspace?["customerScreen"] is JsonObject
            ? PosDesignOp.SetCustomerScreen(null)
            : null;

    /// <summary>
    /// Only whole, non-negative numbers up to int.MaxValue count. 3 and 3.0 give 3, while 2.5, -1,
    /// the string "3" or a missing rev give 0.
    /// </summary>
    public static int Rev(JsonObject section) =>
        section?["rev"] is JsonValue v
        && v.GetValueKind() == System.Text.Json.JsonValueKind.Number
        && double.TryParse(v.ToJsonString(),
                System.Globalization.NumberStyles.Float,
                System.Globalization.CultureInfo.InvariantCulture, out var d)
        && d >= 0 && d == Math.Floor(d) && d <= int.MaxValue
            ? (int)d
            : 0;

    /// <summary>rev/updatedAt ignored.</summary>
    public static bool Same(JsonObject a, JsonObject b)
    {
        static string Key(JsonObject o)
        {
            // The serialised text is compared, so property order counts: the same properties added
            // in another order make the sections differ.
            var c = (JsonObject)o.DeepClone();
            c.Remove("rev");
            c.Remove("updatedAt");
            return c.ToJsonString();
        }
        return Key(a) == Key(b);
    }

    public static DravaTra.Display.CustomerScreenSiteSource PreviewSite(
        JsonObject section) =>
        DravaTra.Display.CustomerScreenSiteSource.Read(new JsonObject
        {
            ["customerScreen"] = section.DeepClone()
        });

    // ---- projections ----

    private static List<string> EditOrder(JsonObject section)
    {
        var result = new List<string>();
        if ((section["blocks"] as JsonObject)?["order"] is JsonArray raw)
            foreach (var n in raw)
            {
                var id = Str(n);
                // The first occurrence of each string naming an orderable block is kept.
                // Duplicates, non-strings and other ids are dropped.
                if (id != null && Orderable.Any(b => b.Id == id)
                    && !result.Contains(id))
                    result.Add(id);
            }
        var start = 0;
        // Orderable blocks missing from the stored order go to their default place. One shared
        // start counter keeps several start blocks in catalog order at the front.
        foreach (var b in Orderable)
            if (!result.Contains(b.Id)) InsertAtPlace(result, b, ref start);
        return result;
    }

    private static void InsertAtPlace(List<string> order,
        DravaTra.Display.CustomerScreenBlockDef b, ref int startAt)
    {
        switch (b.DefaultPlace)
        {
            case "start":
                // With two start blocks the first goes to index 0 and the second to 1. Math.Min
                // keeps the index inside the list.
                order.Insert(Math.Min(startAt++, order.Count), b.Id);
                break;
            case "beforeTotal":
                var i = order.IndexOf("total");
                if (i < 0) order.Add(b.Id); else order.Insert(i, b.Id);
                break;
            default:
                order.Add(b.Id);
                break;
        }
    }

    private static List<string> KnownHidden(JsonObject section)
    {
        // Only ids in the sanitised hidden list count; with no sanitised result the list is empty.
        var s = DravaTra.Display.CustomerScreenRules.Sanitize(section);
        return s is null ? [] : [.. s.Hidden];
    }

    /// <summary>One order list on write (known blocks ours; unknown entries keep their slot after the preceding known block).</summary>
    private static JsonArray WriteOrder(JsonObject section, IReadOnlyList<string> known)
    {
        var raw = (section["blocks"] as JsonObject)?["order"] as JsonArray ?? [];
        var mine = Orderable.Select(b => b.Id).ToHashSet(StringComparer.Ordinal);
        var under = new Dictionary<string, List<JsonNode>>(StringComparer.Ordinal);
        // alpha is the last orderable id seen. The NUL key collects entries that come before any
        // of them.
        var alpha = "\0";
        foreach (var n in raw)
        {
            var id = Str(n);
            if (id is not null && mine.Contains(id)) { alpha = id; continue; }
            // Non-strings and strings that are not catalog ids are carried along. Catalog ids of
            // non-orderable blocks are dropped from the order.
            if (Str(n) is not { } u
                || DravaTra.Display.CustomerScreenCatalog.Block(u) is null)
            {
                if (!under.TryGetValue(alpha, out var l)) under[alpha] = l = [];
                l.Add(n?.DeepClone());
            }
        }
        // Stored [x, a, y, b] with known [b, a] is written as [x, b, a, y]. y followed a, and x
        // came before any known id.
        var arr = new JsonArray();
        foreach (var n in under.GetValueOrDefault("\0") ?? []) arr.Add(n);
        foreach (var id in known)
        {
            arr.Add(id);
            foreach (var n in under.GetValueOrDefault(id) ?? []) arr.Add(n);
        }
        return arr;
    }

    private static JsonObject WithBlocks(JsonObject section, IReadOnlyList<string> order,
        IReadOnlyList<string> hidden)
    {
        var c = (JsonObject)section.DeepClone();
        var known = DravaTra.Display.CustomerScreenCatalog.Blocks.Select(b => b.Id).ToHashSet(StringComparer.Ordinal);
        // Hidden entries that are non-strings or unknown ids are kept after the given list. Known
        // ids come only from the hidden argument.
        var otherHidden = (((c["blocks"] as JsonObject)?["hidden"] as JsonArray) ?? [])
            .Where(h => { var id = Str(h); return id == null || !known.Contains(id); })
            .Select(h => h?.DeepClone()).ToList();
        var blocks = c["blocks"] as JsonObject ?? new JsonObject();
        if (c["blocks"] is not JsonObject) c["blocks"] = blocks;
        blocks["order"] = WriteOrder(section, order);
        var hid = Arr(hidden);
        foreach (var h in otherHidden) hid.Add(h);
        blocks["hidden"] = hid;
        return c;
    }

    private static JsonArray Arr(IEnumerable<string> items)
    {
        var a = new JsonArray();
        foreach (var s in items) a.Add(s);
        return a;
    }

    /// <summary>
    /// Returns null for anything but a JSON string value, including a null node.
    /// </summary>
    private static string Str(JsonNode n) =>
        n is JsonValue v && v.GetValueKind() == System.Text.Json.JsonValueKind.String
            ? v.GetValue<string>() : null;

    /// <summary>
    /// Each upper-case letter becomes a dash plus its lower-case form, with no dash at the start:
    /// customerScreen and CustomerScreen both give customer-screen.
    /// </summary>
    private static string PosDesignKebab(string id) =>
        string.Concat(id.Select((c, i) =>
            char.IsUpper(c) ? (i > 0 ? "-" : "") + char.ToLowerInvariant(c) : c.ToString()));

    /// <summary>
    /// Gives -1 for an id not in the catalog. It is the sort key for hidden ids.
    /// </summary>
    internal static int CatalogIndex(string x) =>
        DravaTra.Display.CustomerScreenCatalog.Blocks.ToList().FindIndex(c => c.Id == x);
}
