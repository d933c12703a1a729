using System.Text.Json.Nodes;

namespace Garvora.Orders.KitchenPaper;

/// <summary>Paper settings of a kitchen document (ticket, reprint, order copy) as the print-doc settings resolve them.</summary>
public sealed record KitchenPaperSettings(bool? OtherStations, int Copies, bool LargeFont, bool OtherStationsSet)
{
    /// <summary>No document settings: one copy, normal font, the printer decides on "also in order".</summary>
    public static KitchenPaperSettings None { get; } = new(null, 1, false, false);

    /// <summary>Whether the document prints at all (its <c>enabled</c> setting); no settings read as off.</summary>
    public bool Enabled { get; init; }
    /// <summary>Rotation in degrees (<c>rotate</c>), 0 when not set.</summary>
    public int Rotate { get; init; }

    /// <summary>
    /// From the document's effective settings (<c>copies</c>, <c>font</c>, <c>otherStations</c>) and where each
    /// value came from; a value from the defaults does not count as set.
    /// </summary>
    public static KitchenPaperSettings FromEffective(JsonNode? effective, IReadOnlyDictionary<string, string>? provenance)
    {
        var o = effective as JsonObject;
        bool? other = o?["otherStations"] is JsonValue v && v.TryGetValue(out bool b) ? b : null;
        var copies = OrdersJson.Num(o?["copies"]) is { } n ? (int)Math.Clamp(n, 1, 5) : 1;
        var large = o?["font"] is JsonValue f && f.TryGetValue(out string? font) && font is "large" or "big";
        var set = other is not null && !(provenance?.TryGetValue("otherStations", out var from) == true && from == "default");
        return new KitchenPaperSettings(other, copies, large, set)
        {
            Enabled = o is not null && !(o["enabled"] is JsonValue en && en.TryGetValue(out bool on) && !on),
            Rotate = (int)(OrdersJson.Num(o?["rotate"]) ?? 0),
        };
    }

    /// <summary>Whether "also in order" prints: the document's own setting when set, else the printer's, else off.</summary>
    public bool OtherStationsOn(bool? printerSetting) =>
        OtherStationsSet ? OtherStations == true : printerSetting ?? OtherStations ?? false;
}
