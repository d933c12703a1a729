using DravaTra.Catalog;

namespace DravaTra.Service.QuickMenu;

/// <summary>
/// One change of the quick menu, worked out from the stored tabs and tiles: the new tabs, the new tiles (null: the tiles
/// stay), the reason it is refused (then nothing is written) and the placement that made it.
/// </summary>
public sealed record QuickMenuEdit(IReadOnlyList<IReadOnlyList<string>> Tabs, IReadOnlyDictionary<string, PosQuickTile>? Tiles,
    PosQuickTileSaveResult? Refused, PosQuickTilePlaced? Placed);
