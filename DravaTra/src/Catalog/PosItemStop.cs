using DravaTra.Controller;
using DravaTra.Taking;

namespace DravaTra.Catalog;

/// <summary>Putting an item on or off the stop list from the taking screen: its category, the local menu patch, the risk entry.</summary>
public static class PosItemStop
{
    /// <summary>The category the item stands in on the ticket's menu; null when the menu does not have it.</summary>
    public static string? CategoryOf(TakingUi ui, string itemId) =>
        ui.Categories.FirstOrDefault(c => c.Items.Any(i => i.Id == itemId))?.Id;

    /// <summary>The ticket's menu with the item stopped (or back on sale) everywhere it stands; the same snapshot when nothing changes.</summary>
    public static TakingUi PatchMenu(TakingUi ui, string itemId, bool stop)
    {
        if (!ui.Categories.Any(c => c.Items.Any(i => i.Id == itemId && i.Stoplist != stop))) return ui;
        return ui with
        {
            Categories = [.. ui.Categories.Select(c => !c.Items.Any(i => i.Id == itemId) ? c : new Garvora.Orders.Hall.CdnCategory
            {
                Id = c.Id, Name = c.Name, ParentId = c.ParentId,
                Items = [.. c.Items.Select(i => i.Id == itemId ? PosOrderController.Copy(i, stoplist: stop) : i)],
            })],
        };
    }

    /// <summary>The risk journal's detail: the item, what was done, and the server's warning if it gave one.</summary>
    public static string RiskDetail(string name, PosStopMode mode, string? warning)
    {
        var what = mode switch
        {
            PosStopMode.Indefinite => "stop",
            PosStopMode.StopToday => "stop until the end of the day",
            PosStopMode.OneOrder => "stop after one order",
            _ => "back on sale",
        };
        return name + ": " + what + (string.IsNullOrWhiteSpace(warning) ? "" : " (" + warning.Trim() + ")");
    }
}
