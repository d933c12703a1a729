namespace DravaTra.Catalog;

/// <summary>The spacing of catalogue tiles.</summary>
public enum PosTileDensity
{
    Normal,
    Compact,
    Retro,
}
