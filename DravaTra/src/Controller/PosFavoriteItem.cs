using DravaTra.Catalog;
using Garvora.Orders.Hall;

namespace DravaTra.Controller;

/// <summary>
/// A favourite on the dock: a pinned quick tile (with its preset) or a plain item, its title and subtitle, and whether it
/// can be sold now.
/// </summary>
public sealed record PosFavoriteItem(string Key, CdnMenuItem Item, bool Available, PosQuickTile? Tile, string? TileId, string Title, string Subtitle);
