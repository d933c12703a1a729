namespace DravaTra.Catalog;

/// <summary>The size of catalogue tiles.</summary>
public enum PosTileSize
{
    Medium,
    Small,
    Large,
}
