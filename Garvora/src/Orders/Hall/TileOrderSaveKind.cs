namespace Garvora.Orders.Hall;

/// <summary>How a tile-order change was saved.</summary>
public enum TileOrderSaveKind
{
    /// <summary>Written to the location's settings.</summary>
    Saved,
    /// <summary>Kept on this register only (the operator may not publish it).</summary>
    LocalOnly,
    /// <summary>Kept on this register and waiting to be published.</summary>
    LocalPending,
    /// <summary>No connection: kept and published once online.</summary>
    Offline,
}
