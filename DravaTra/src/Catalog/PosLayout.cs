namespace DravaTra.Catalog;

/// <summary>How the catalogue shows items: a list (one or more columns) or a grid of tiles.</summary>
public enum PosLayout
{
    List,
    Tiles,

    /// <summary>The arrange mode's name for <see cref="Tiles"/>: the button grid.</summary>
    Grid = Tiles,
}
