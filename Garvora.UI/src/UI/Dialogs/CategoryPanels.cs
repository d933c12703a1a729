using System.Windows.Controls;

namespace Garvora.UI.Dialogs;

/// <summary>Where category tiles of one menu level are added: the drill-down panel when one is open, else the list.</summary>
public struct CategoryPanels
{
#pragma warning disable IDE1006 // The menu builder addresses the two panels by these names.
    public Panel? drill;
    public Panel list;
#pragma warning restore IDE1006

    public CategoryPanels(Panel list, Panel? drill = null)
    {
        this.list = list;
        this.drill = drill;
    }
}
