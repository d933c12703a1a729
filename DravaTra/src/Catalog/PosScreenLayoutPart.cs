using System.Text.Json.Nodes;

namespace DravaTra.Catalog;

/// <summary>One form's screen layout: the element ids each zone holds, in order, and the elements hidden from the screen.</summary>
public sealed record PosScreenLayoutPart(IReadOnlyDictionary<string, IReadOnlyList<string>> Zones, IReadOnlyList<string> Hidden)
{
    /// <summary>No zones, nothing hidden: the catalogue's defaults stand.</summary>
    public static PosScreenLayoutPart Empty { get; } = new(new Dictionary<string, IReadOnlyList<string>>(), []);

    /// <summary>Reads a sanitized part (<c>{zones: {zone: [ids]}, hidden: [ids]}</c>).</summary>
    public static PosScreenLayoutPart Of(JsonObject? part) => part is null
        ? Empty
        : new PosScreenLayoutPart(
            PosDesignLayout.ZoneEntries(part).ToDictionary(e => e.Zone, e => e.Ids, StringComparer.Ordinal),
            PosDesignLayout.HiddenIds(part));
}
