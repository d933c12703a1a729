using DravaTra.Icons;

namespace Garvora.UI.Theme;

/// <summary>The icons of the layout editor's save choices.</summary>
public static class PosDesignIcons
{
    /// <summary>Save for this till only.</summary>
    public const PosIconName Device = PosIconName.Device;
    /// <summary>Save for the whole workspace (every till showing it).</summary>
    public const PosIconName Workspace = PosIconName.Display;
    /// <summary>Retire the till's own copy and follow the workspace again.</summary>
    public const PosIconName Retire = PosIconName.Archive;
}
