namespace Garvora.Orders.Hall;

/// <summary>An element of a hall scheme: a seating place (table, bar seat) or decor, with its box in scheme cells.</summary>
public sealed class FloorElement
{
    private static readonly HashSet<string> PlaceKinds = new(StringComparer.Ordinal)
        { "table", "table-round", "table-square", "table-rect", "bar-seat", "booth", "sofa" };
    private static readonly HashSet<string> DecorKinds = new(StringComparer.Ordinal)
        { "wall", "door", "window", "plant", "bar", "kitchen", "stairs", "elevator", "column", "stage", "label", "area" };

    public string Id { get; init; } = "";
    /// <summary>The kind as saved (older schemes say <c>round</c>/<c>square</c> for tables).</summary>
    public string? Kind { get; init; }
    public double X { get; init; }
    public double Y { get; init; }
    public double W { get; init; }
    public double H { get; init; }
    /// <summary>Clockwise degrees around the centre; null for none.</summary>
    public double? Rotation { get; init; }
    public string? Label { get; init; }
    /// <summary>The table code the place is bound to.</summary>
    public string? CodeId { get; init; }
    /// <summary>An <c>area</c> element that is outdoors (a terrace).</summary>
    public bool Outdoor { get; init; }

    /// <summary>The kind with old names mapped to current ones, lower-case; "" when missing.</summary>
    public string ResolvedKind => (Kind ?? "").Trim().ToLowerInvariant() switch
    {
        "round" or "circle" => "table-round",
        "square" => "table-square",
        "rect" or "rectangle" => "table-rect",
        var k => k,
    };

    public bool IsKnownKind => PlaceKinds.Contains(ResolvedKind) || DecorKinds.Contains(ResolvedKind);
    /// <summary>A seating place that can be bound to a table code.</summary>
    public bool IsBindable => PlaceKinds.Contains(ResolvedKind);
    /// <summary>A seating place bound to a table code.</summary>
    public bool IsBoundPlace => IsBindable && !string.IsNullOrWhiteSpace(CodeId);
    public bool IsRound => ResolvedKind == "table-round";
}
