namespace Garvora.UI.Input;

/// <summary>The catalogue's stock links: menu item id to its inventory item, and menu item id to its SKUs.</summary>
public sealed record InventoryIndex(IReadOnlyDictionary<string, string> ByItemId, IReadOnlyDictionary<string, IReadOnlyList<string>> SkusByItem);
