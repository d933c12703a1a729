using DravaTra.Catalog;

namespace DravaTra.Service.QuickMenu;

/// <summary>The quick-menu commands of the taking screen and why saving a tile is off.</summary>
public static class PosQuickMenuCommands
{
    /// <summary>Why <c>quickTileSave</c> cannot run now.</summary>
    public enum Why { NoRight, NoLine, Weight }

    /// <summary>
    /// Saving a tile changes the location's settings, so it needs the hall-admin right, a target line
    /// (<c>quickMenu.target</c>) and a line that is not weighed (<c>quickMenu.weight</c>). Null when it may run.
    /// </summary>
    public static Why? WhySave(PosCommandContext c) =>
        !c.CanHallAdmin ? Why.NoRight
        : !c.Flag("quickMenu.target") ? Why.NoLine
        : c.Flag("quickMenu.weight") ? Why.Weight
        : null;
}
