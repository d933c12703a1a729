namespace DravaTra.Service.QuickMenu;

/// <summary>What keeps a ticket line from becoming a quick tile: nothing, no line, or a weighed line.</summary>
public enum PosQuickTileLineBlock
{
    None,
    NoLine,
    Weight,
}
