namespace DravaTra.Catalog;

/// <summary>How a photo fills its tile (cropped to fill, or padded to show whole).</summary>
public enum PosImageFit
{
    Fill,
    Padded,
}
