using System.Text.Json.Nodes;

namespace Garvora.Orders.KitchenPaper;

/// <summary>Paper settings of a kitchen document (ticket, reprint, order copy) as the print-doc settings resolve them.</summary>
public sealed record KitchenPaperSettings(bool? OtherStations, int Copies, bool LargeFont, bool OtherStationsSet)
{
    /// <summary>No document settings: one copy, normal font, the printer decides on "also in order".</summary>
    public static KitchenPaperSettings None { get; } = new(null, 1, false, false);

    /// <summary>
    /// From the document's effective settings (<c>copies</c>, <c>font</c>, <c>otherStations</c>) and where each
    /// value came from; a value from the defaults does not count as set.
    /// </summary>
    public static KitchenPaperSettings FromEffective(JsonNode? effective, IReadOnlyDictionary<string, string>? provenance)
    {
        var o = effective as JsonObject;
        bool? other = o?["otherStations"] is JsonValue v && v.TryGetValue(out bool b) ? b : null;
        var copies = o?["copies"] is JsonValue c && c.TryGetValue(out double n) ? (int)Math.Clamp(n, 1, 5) : 1;
        var large = o?["font"] is JsonValue f && f.TryGetValue(out string? font) && font is "large" or "big";
        var set = other is not null && !(provenance?.TryGetValue("otherStations", out var from) == true && from == "default");
        return new KitchenPaperSettings(other, copies, large, set);
    }

    /// <summary>Whether "also in order" prints: the document's own setting when set, else the printer's, else off.</summary>
    public bool OtherStationsOn(bool? printerSetting) =>
        OtherStationsSet ? OtherStations == true : printerSetting ?? OtherStations ?? false;
}
