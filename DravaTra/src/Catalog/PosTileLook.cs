using System.Text.Json.Nodes;
using Garvora.UI.Theme;

namespace DravaTra.Catalog;

/// <summary>
/// How the catalogue draws its tiles: size and columns, photos and their fit, prices, name lines, colours by category,
/// corner radius and text. Read from the location's <c>tileLook</c> settings; anything unset keeps the default.
/// </summary>
public sealed record PosTileLook
{
    public static PosTileLook Default { get; } = new();

    /// <summary>Fixed columns; 0 lets the width decide.</summary>
    public int Columns { get; init; }
    public PosTileSize Size { get; init; } = PosTileSize.Medium;
    public double Gap { get; init; } = 8;
    public double FontScale { get; init; } = 1;
    public int NameLines { get; init; } = 2;
    /// <summary>The tile's corner radius; null keeps the theme's.</summary>
    public double? RadiusDip { get; init; }
    public bool ShowImages { get; init; } = true;
    public bool ShowPrices { get; init; } = true;
    public bool ShowCartBadge { get; init; } = true;
    public PosTileStyle Style { get; init; } = PosTileStyle.Flat;
    public PosTileTextAlign TextAlign { get; init; } = PosTileTextAlign.Start;
    public PosTileDensity Density { get; init; } = PosTileDensity.Normal;
    public PosImageFit ImageFit { get; init; } = PosImageFit.Fill;
    public PosTilePlaceholder Placeholder { get; init; } = PosTilePlaceholder.Initials;
    public PosTileColorMode ColorMode { get; init; } = PosTileColorMode.Own;

    private static readonly uint[] LightPalette = [0xFFFDE2E2, 0xFFFCEBD5, 0xFFFDF6D3, 0xFFE3F5DE, 0xFFD9F1F0, 0xFFDCE8FB, 0xFFE9E1FA, 0xFFF8DFF0];
    private static readonly uint[] DarkPalette = [0xFF5A2A2A, 0xFF5A3D1F, 0xFF55501E, 0xFF2C4A27, 0xFF1F4746, 0xFF24395C, 0xFF3B2D5E, 0xFF55284A];

    /// <summary>Whether the tile takes its category's colour: colour by category is on and the tile has a category.</summary>
    public bool CategoryTint(string? categoryId) => ColorMode == PosTileColorMode.ByCategory && !string.IsNullOrEmpty(categoryId);

    /// <summary>The category's tile colour (ARGB): a palette entry picked by a stable hash of the id, light or dark.</summary>
    public static uint CategoryArgb(string categoryId, bool dark)
    {
        uint h = 2166136261;
        foreach (var c in categoryId) h = (h ^ c) * 16777619;
        var palette = dark ? DarkPalette : LightPalette;
        return palette[h % (uint)palette.Length];
    }

    /// <summary>The text colour on a category colour.</summary>
    public static uint CategoryTextArgb(bool dark) => dark ? 0xFFF5F5F7 : 0xFF1F2430;

    /// <summary>Up to two initials of a name ("Caesar salad" → "CS"); "?" for a blank name.</summary>
    public static string Initials(string? name)
    {
        var words = (name ?? "").Split(' ', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries)
            .Where(w => char.IsLetterOrDigit(w[0])).ToList();
        if (words.Count == 0) return "?";
        var first = char.ToUpperInvariant(words[0][0]).ToString();
        return words.Count > 1 ? first + char.ToUpperInvariant(words[1][0]) : first;
    }

    /// <summary>The photo's height for a tile this wide: 3:4 normally, flatter when compact or retro.</summary>
    public double PhotoHeight(double tileWidth) =>
        Math.Max(0, tileWidth) * Density switch { PosTileDensity.Retro => 0.5, PosTileDensity.Compact => 0.6, _ => 0.75 };

    /// <summary>
    /// A tile's width in <paramref name="available"/> DIPs: the fixed columns share it, else as many tiles as the size's
    /// minimum width (scaled by <paramref name="scale"/>) lets fit, gaps counted.
    /// </summary>
    public double TileWidthFor(double available, double scale)
    {
        if (available <= 0) return 0;
        var cols = Columns > 0 ? Columns : Math.Max(1, (int)Math.Floor((available + Gap) / (MinTileWidth(scale) + Gap)));
        return Math.Max(0, (available - Gap * (cols - 1)) / cols);
    }

    /// <summary>The narrowest a tile of this size may get at the interface scale <paramref name="scale"/>.</summary>
    public double MinTileWidth(double scale) =>
        Size switch { PosTileSize.Small => 120, PosTileSize.Large => 190, _ => 150 } * Math.Max(0.5, scale);

    /// <summary>Reads the <c>tileLook</c> object; unknown or wrong values keep the defaults.</summary>
    public static PosTileLook Of(JsonObject? o)
    {
        if (o is null) return Default;
        var d = Default;
        return new PosTileLook
        {
            Columns = Math.Clamp(ViewJson.Int(o["columns"]) ?? d.Columns, 0, 12),
            Size = ViewJson.Str(o["size"]) switch { "sm" => PosTileSize.Small, "lg" => PosTileSize.Large, _ => PosTileSize.Medium },
            Gap = Math.Clamp(ViewJson.Num(o["gap"]) ?? d.Gap, 0, 32),
            FontScale = Math.Clamp(ViewJson.Num(o["fontScale"]) ?? d.FontScale, 0.75, 1.5),
            NameLines = Math.Clamp(ViewJson.Int(o["nameLines"]) ?? d.NameLines, 1, 4),
            RadiusDip = ViewJson.Num(o["radius"]) is { } radius ? Math.Clamp(radius, 0, 32) : d.RadiusDip,
            ShowImages = ViewJson.Bool(o["showImages"]) ?? d.ShowImages,
            ShowPrices = ViewJson.Bool(o["showPrices"]) ?? d.ShowPrices,
            ShowCartBadge = ViewJson.Bool(o["showCartBadge"]) ?? d.ShowCartBadge,
            Style = ViewJson.Enum<PosTileStyle>(o["style"]) ?? d.Style,
            TextAlign = ViewJson.Enum<PosTileTextAlign>(o["textAlign"]) ?? d.TextAlign,
            Density = ViewJson.Enum<PosTileDensity>(o["density"]) ?? d.Density,
            ImageFit = ViewJson.Enum<PosImageFit>(o["imageFit"]) ?? d.ImageFit,
            Placeholder = ViewJson.Enum<PosTilePlaceholder>(o["placeholder"]) ?? d.Placeholder,
            ColorMode = ViewJson.Str(o["colorMode"]) == "byCategory" ? PosTileColorMode.ByCategory : PosTileColorMode.Own,
        };
    }
}
