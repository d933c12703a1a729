namespace DravaTra.Catalog;

/// <summary>How a tile aligns its name.</summary>
public enum PosTileTextAlign
{
    Start,
    Center,
}
