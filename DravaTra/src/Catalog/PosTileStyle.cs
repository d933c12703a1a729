namespace DravaTra.Catalog;

/// <summary>The tile surface (flat, outlined or raised).</summary>
public enum PosTileStyle
{
    Flat,
    Outline,
    Raised,
}
