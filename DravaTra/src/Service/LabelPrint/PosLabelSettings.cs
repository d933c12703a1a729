using Garvora.Print.Label;

namespace DravaTra.Service.LabelPrint;

/// <summary>The price tag's style: a promo tag with its text, the price per unit, the store's name, and cut lines on sheets.</summary>
public sealed record PosPriceTagStyle(bool Promo = false, string PromoText = "", bool UnitPrice = true, string StoreName = "",
    bool CutLines = true);

/// <summary>
/// How labels print at the location: the template, sheet or thermal roll, the fields, the size (a preset or custom),
/// the sheet layout, the barcode kind, the font scale and the default copies.
/// </summary>
public sealed record PosLabelSettings
{
    public LabelTemplate Template { get; init; } = LabelTemplate.Price;
    public LabelOutput Output { get; init; } = LabelOutput.Sheet;
    public LabelFields Fields { get; init; } = new();
    public PosPriceTagStyle PriceTag { get; init; } = new();
    public string SizePreset { get; init; } = "a4-70x37";
    public double WidthMm { get; init; } = 70;
    public double HeightMm { get; init; } = 37;

    /// <summary><c>A4</c> or <c>Letter</c>.</summary>
    public string PageSize { get; init; } = "A4";
    public int Cols { get; init; } = 3;
    public int Rows { get; init; } = 8;
    public double MarginMm { get; init; } = 0;
    public double GutterMm { get; init; } = 0;
    public Symbology Symbology { get; init; } = Symbology.Auto;

    /// <summary>Products without a barcode get an in-store EAN-13 (prefix 2) made from their id.</summary>
    public bool AutoInternalBarcode { get; init; } = true;
    public double FontScale { get; init; } = 1.0;
    public int Copies { get; init; } = 1;
}
