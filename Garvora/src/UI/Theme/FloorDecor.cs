using Garvora.Orders.Hall;

namespace Garvora.UI.Theme;

/// <summary>Saved look of each decor kind on a light floor; the theme adjusts it for dark mode.</summary>
public static class FloorDecor
{
    /// <summary>Style of a kind this build does not know: grey, dashed.</summary>
    public static readonly FloorDecorStyle Unknown = new(0xE5E7EB, 0x9CA3AF, Dashed: true);

    private static readonly HashSet<string> Labelled = new(StringComparer.Ordinal)
        { "label", "room", "area", "bar", "kitchen", "stage" };

    /// <summary>The style of a resolved decor kind.</summary>
    public static FloorDecorStyle Of(string kind) => kind switch
    {
        "wall" => new(0x9CA3AF, null),
        "column" => new(0x9CA3AF, null, Ellipse: true),
        "door" => new(0xF3F4F6, 0x9CA3AF, Dashed: true),
        "window" => new(0xDBEAFE, 0x93C5FD),
        "plant" => new(0xBBF7D0, 0x22C55E, Ellipse: true),
        "bar" => new(0xE7D7C1, 0xA78B6A),
        "kitchen" => new(0xFDE68A, 0xD97706),
        "stairs" => new(0xE5E7EB, 0x6B7280, Steps: 5),
        "elevator" => new(0xE5E7EB, 0x6B7280),
        "stage" => new(0xEDE9FE, 0x8B5CF6),
        "room" or "area" => new(0xF9FAFB, 0xD1D5DB, Dashed: true),
        "label" => new(0xFFFFFF, null, Transparent: true),
        _ => Unknown,
    };

    /// <summary>Whether the kind shows its label on the floor (tables always do).</summary>
    public static bool ShowsLabel(string kind) => Labelled.Contains(kind);
}
