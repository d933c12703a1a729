using System.Text.Json.Nodes;

namespace DravaTra.Design.Model;

/// <summary>
/// A workspace's design resolved for one part: each zone's elements in order, the hidden ones, the layout part, the
/// design part (looks, pad spans, lists, geometry), the custom buttons that are usable and those that are not, the
/// function pad's grid, the lists and the catalogue revision the design was made against.
/// </summary>
public sealed class PosScreenDesign
{
    /// <summary>The function pad on its grid: the pad's settings (<c>cols</c>, <c>rows</c>, <c>slot</c>, <c>buttonSize</c>, <c>keys</c>), its keys as cells and the ids the grid has no room for.</summary>
    public sealed record PadGrid(JsonObject Pad, IReadOnlyList<PosPadCell> Cells, IReadOnlyList<string> Overflow);

    private readonly Dictionary<string, PosCustomButton> _buttons;

    public PosScreenDesign(string key, JsonObject? part, string? formFactor, IReadOnlyDictionary<string, List<string>> zones,
        IReadOnlyList<string> hidden, JsonObject design, IEnumerable<KeyValuePair<string, PosCustomButton>> buttons,
        IEnumerable<KeyValuePair<string, string>> buttonProblems, PadGrid? pad,
        IEnumerable<KeyValuePair<string, PosResolvedListView>> lists, int? catalogRev)
    {
        Key = key;
        Part = part;
        FormFactor = formFactor;
        Zones = zones.ToDictionary(z => z.Key, z => (IReadOnlyList<string>)z.Value.ToList(), StringComparer.Ordinal);
        Hidden = hidden;
        Design = design;
        Buttons = [.. buttons];
        _buttons = Buttons.ToDictionary(b => b.Key, b => b.Value, StringComparer.Ordinal);
        ButtonProblems = [.. buttonProblems];
        Pad = pad;
        Lists = lists.ToDictionary(l => l.Key, l => l.Value, StringComparer.Ordinal);
        CatalogRev = catalogRev;
    }

    /// <summary>The part resolved: <c>base</c> or a form id.</summary>
    public string Key { get; }

    /// <summary>The form factor the design was resolved for; null when none was asked.</summary>
    public string? FormFactor { get; }

    /// <summary>The layout part (zones, hidden, pad, row orders); null when the design carries only looks.</summary>
    public JsonObject? Part { get; }

    public IReadOnlyDictionary<string, IReadOnlyList<string>> Zones { get; }
    public IReadOnlyList<string> Hidden { get; }

    /// <summary>The design part: <c>looks</c>, <c>padSpan</c>, <c>lists</c>, and <c>geometry</c> when set.</summary>
    public JsonObject Design { get; }

    public IReadOnlyList<KeyValuePair<string, PosCustomButton>> Buttons { get; }

    /// <summary>Stored custom buttons that cannot be used, with why (<c>invalid</c>, <c>refMissing</c>).</summary>
    public IReadOnlyList<KeyValuePair<string, string>> ButtonProblems { get; }

    public PadGrid? Pad { get; }
    public IReadOnlyDictionary<string, PosResolvedListView> Lists { get; }
    public int? CatalogRev { get; }

    /// <summary>A zone's elements in order; empty for a zone nothing stands in.</summary>
    public IReadOnlyList<string> Order(string zone) => Zones.GetValueOrDefault(zone) ?? [];

    public PosCustomButton? Button(string id) => _buttons.GetValueOrDefault(id);

    /// <summary>The look the design gives <paramref name="id"/>; null when it sets none.</summary>
    public PosButtonLook? Look(string id)
    {
        if (Design["looks"]?[id] is not JsonObject look) return null;
        var size = PosDesignJson.Str(look["size"]);
        var icon = PosDesignJson.Str(look["icon"]) is { } i && PosCustomButtons.IconValid(i) ? i : null;
        var label = PosDesignJson.Label(look["label"]);
        return size is null && icon is null && label is null ? null : new PosButtonLook(size, icon, label);
    }

    /// <summary>Whether the pad key spans two columns.</summary>
    public bool PadSpan2(string id) => PosDesignJson.Int(Design["padSpan"]?[id]) == 2;
}
