namespace DravaTra.Catalog;

/// <summary>Whether a tile shows the stock left: never, only when low, or always.</summary>
public enum PosStockOnTileMode
{
    Off,
    Low,
    Always,
}
