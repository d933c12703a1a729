namespace Garvora.Print.Label;

/// <summary>
/// The label sizes offered in the label settings: the common A4 sticker sheets for price tags
/// and the common thermal roll sizes.
/// </summary>
public static class PosLabelPresets
{
    /// <summary>A4 sticker sheets (210×297 mm), largest label first.</summary>
    public static IReadOnlyList<LabelSizePreset> PriceTag { get; } =
    [
        new("a4-105x74", "105×74", 105, 74, 2, 4),
        new("a4-70x42", "70×42.3", 70, 42.3, 3, 7),
        new("a4-70x37", "70×37", 70, 37, 3, 8),
        new("a4-52x30", "52.5×29.7", 52.5, 29.7, 4, 10),
        new("a4-38x21", "38×21.2", 38, 21.2, 5, 13),
    ];

    /// <summary>Thermal roll labels, one across.</summary>
    public static IReadOnlyList<LabelSizePreset> Roll { get; } =
    [
        new("roll-58x40", "58×40", 58, 40, 1, 1),
        new("roll-58x30", "58×30", 58, 30, 1, 1),
        new("roll-43x25", "43×25", 43, 25, 1, 1),
        new("roll-40x30", "40×30", 40, 30, 1, 1),
        new("roll-30x20", "30×20", 30, 20, 1, 1),
    ];
}
