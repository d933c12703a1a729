namespace DravaTra.Catalog;

/// <summary>What a tile without a photo shows (the initials, the category's colour, an illustration).</summary>
public enum PosTilePlaceholder
{
    Initials,
    Categoria,
    Ilustratie,
}
