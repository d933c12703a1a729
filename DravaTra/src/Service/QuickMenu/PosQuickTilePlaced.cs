using DravaTra.Catalog;

namespace DravaTra.Service.QuickMenu;

/// <summary>
/// Where a new tile went: whether it was placed, the tabs and tiles with it, the reason it was not, whether it replaced
/// the same tile already in the tab (only its name changed), and its id.
/// </summary>
public sealed record PosQuickTilePlaced(bool Ok, IReadOnlyList<IReadOnlyList<string>> Tabs, IReadOnlyDictionary<string, PosQuickTile> Tiles,
    PosQuickTileSaveResult? Reason, bool Replaced, string? TileId);
