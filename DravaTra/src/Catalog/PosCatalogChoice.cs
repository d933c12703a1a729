using Garvora.Core.Cache;

namespace DravaTra.Catalog;

/// <summary>The catalogue's settings as the register resolves them: its own choice over the location's view settings.</summary>
public static class PosCatalogChoice
{
    /// <summary>List or tiles: the register's choice, else the site's, else tiles.</summary>
    public static PosChoice<PosLayout> CatalogView(PosViewSettings? site, PosLayout? own) =>
        PosChoice<PosLayout>.Of(site?.CatalogView ?? PosLayout.Tiles, own, site is null ? PosValueOrigin.None : PosValueOrigin.Device);

    /// <summary>Category navigation: the register's choice, else the site's, else the strip.</summary>
    public static PosChoice<PosCategoryNavMode> CategoryNav(PosViewSettings? site, PosCategoryNavMode? own) =>
        PosChoice<PosCategoryNavMode>.Of(site?.CategoryNav ?? PosCategoryNavMode.Strip, own, site is null ? PosValueOrigin.None : PosValueOrigin.Device);

    /// <summary>Counter or tables: the register's choice over the site's mode and its origin.</summary>
    public static PosChoice<PosServiceMode> ServiceMode(PosServiceMode site, PosValueOrigin origin, PosServiceMode? own) =>
        PosChoice<PosServiceMode>.Of(site, own, origin);
}
