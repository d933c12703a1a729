namespace DravaTra.Catalog;

/// <summary>
/// A pinned quick tile: an item with preset options and quantity, under its own label (and the label's translations
/// by language), and what it orders besides the item as the saved line read (<see cref="Summary"/>; null for tiles
/// saved without one).
/// </summary>
public sealed record PosQuickTile(
    string ItemId,
    string? Label,
    int Quantity,
    IReadOnlyDictionary<string, string> Variants,
    IReadOnlyList<string> Addons,
    IReadOnlyDictionary<string, IReadOnlyList<string>> Modifiers,
    IReadOnlyDictionary<string, string> Labels,
    string? Summary = null)
{
    /// <summary>The tile's choices as the options sheet's preset.</summary>
    public PosItemOptionsPreset Preset => new(Variants, Addons, Modifiers, Quantity);
}
