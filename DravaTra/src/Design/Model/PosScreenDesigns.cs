using System.Text.Json.Nodes;
using DravaTra.Catalog;

namespace DravaTra.Design.Model;

/// <summary>Reading a workspace's design: its parts, its function pad grid, and the whole design resolved for a screen.</summary>
public static class PosScreenDesigns
{
    /// <summary>
    /// The design part under <paramref name="key"/> (<c>design.parts.key</c>) as a copy that always carries
    /// <c>looks</c>, <c>padSpan</c> and <c>lists</c> objects; an empty part when the design has none.
    /// </summary>
    public static JsonObject PartOf(JsonNode? design, string key)
    {
        var part = design?["parts"]?[key] is JsonObject p ? (JsonObject)p.DeepClone() : new JsonObject();
        foreach (var section in new[] { "looks", "padSpan", "lists" })
            if (part[section] is not JsonObject) part[section] = new JsonObject();
        return part;
    }

    /// <summary>The part a layout keeps for a form factor: the form's own when it has one, else <c>base</c>.</summary>
    public static string PartKey(JsonObject layout, string? formFactor) =>
        formFactor is not null && layout["forms"]?[formFactor] is JsonObject ? formFactor : "base";

    /// <summary>
    /// Lays pad keys on a grid of <paramref name="cols"/> × <paramref name="rows"/>, row by row: a key of span 2
    /// (<paramref name="spans"/>) takes two columns and starts a new row when the current one has only one left. Keys
    /// the grid has no room for overflow, in their order.
    /// </summary>
    public static (IReadOnlyList<PosPadCell> Cells, IReadOnlyList<string> Overflow) PadCells(IReadOnlyList<string> ids, JsonObject? spans,
        int cols, int rows)
    {
        var cells = new List<PosPadCell>();
        var overflow = new List<string>();
        int row = 0, col = 0;
        foreach (var id in ids)
        {
            var span = Math.Min(PosDesignJson.Int(spans?[id]) == 2 ? 2 : 1, cols);
            if (col + span > cols) { row++; col = 0; }
            if (row >= rows) { overflow.Add(id); continue; }
            cells.Add(new PosPadCell(id, row, col, span));
            col += span;
            if (col >= cols) { row++; col = 0; }
        }
        return (cells, overflow);
    }

    /// <summary>
    /// The workspace's design for a screen: the part of <paramref name="view"/>'s form factor, its zones with every
    /// catalogue element not laid or hidden in its default zone, the usable custom buttons, the pad grid when the view
    /// draws one, the lists. A workspace without a layout takes the one <paramref name="appearance"/> derives.
    /// </summary>
    public static PosScreenDesign Resolve(JsonObject workspace, JsonObject? appearance, PosScreenDesignOptions? view)
    {
        var layout = workspace["layout"] is JsonObject l && l["base"] is JsonObject
            ? l : new JsonObject { ["v"] = 1, ["base"] = PosDesignLayout.DerivePart(appearance, true) };
        var key = PartKey(layout, view?.FormFactor);
        var part = PosDesignLayout.PartOf(layout, key);
        var design = PartOf(workspace["design"], key);
        var buttons = new List<KeyValuePair<string, PosCustomButton>>();
        var problems = new List<KeyValuePair<string, string>>();
        foreach (var (id, node) in PosCustomButtons.Raw(workspace["design"]))
        {
            if (PosCustomButtons.Problem(node, null) is { } problem) problems.Add(KeyValuePair.Create(id, problem));
            else buttons.Add(KeyValuePair.Create(id, PosCustomButtons.Sanitize(node)));
        }
        var usable = buttons.Select(b => b.Key).ToHashSet(StringComparer.Ordinal);
        var resolved = PosDesignLayout.Resolve(part, id => PosDesignCatalog.Element(id) is not null || usable.Contains(id),
            PosPadMode.AsSaved, PosDesignCatalog.Defaults, true);
        var zones = resolved.Zones.ToDictionary(z => z.Key, z => z.Value.ToList(), StringComparer.Ordinal);
        PosScreenDesign.PadGrid? pad = null;
        if (view?.FunctionPad == true)
        {
            var meta = part["pad"] is JsonObject p ? (JsonObject)p.DeepClone() : PosDesignLayout.DefaultPad();
            if (design["pad"] is JsonObject own)
                foreach (var (k, v) in own) meta[k] = v?.DeepClone();
            var cols = Math.Max(1, PosDesignJson.Int(meta["cols"]) ?? PosDesignLayout.PadCols);
            var rows = Math.Max(1, PosDesignJson.Int(meta["rows"]) ?? PosDesignLayout.PadRows);
            var (cells, overflow) = PadCells(zones.GetValueOrDefault("functionPad") ?? [], design["padSpan"] as JsonObject, cols, rows);
            pad = new PosScreenDesign.PadGrid(meta, cells, overflow);
        }
        var lists = new List<KeyValuePair<string, PosResolvedListView>>();
        foreach (var (listId, saved) in (JsonObject)design["lists"]!)
            if (PosScreenLists.Resolve(listId, saved as JsonObject, "windows", null) is { } list) lists.Add(KeyValuePair.Create(listId, list));
        return new PosScreenDesign(key, part, view?.FormFactor, zones, resolved.Hidden, design, buttons, problems, pad, lists,
            PosDesignJson.Int(workspace["design"]?["catalogRev"]));
    }
}
