namespace DravaTra.OrderKitchen;

/// <summary>What a quick-menu tile tap did: the item went on the ticket, or a combo waits for its choices.</summary>
public enum PosQuickTileAction
{
    Added,
    PickCombo,
}
