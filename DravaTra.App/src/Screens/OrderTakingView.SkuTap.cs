using System;
using System.Threading.Tasks;
using System.Windows;
using Garvora.Orders.Hall;
using Garvora.Orders.State;
using DravaTra.Catalog;
using DravaTra.Controller;
using DravaTra.Orders.Tracking;
using DravaTra.Service;
using Garvora.Core.Models;
using CdnMenuItem = Garvora.Orders.Hall.CdnMenuItem;

namespace DravaTra.App.Screens;

// Tap on an item with a size chart: a single size adds straight away,
// otherwise the size picker or the item page.
public sealed partial class OrderTakingView
{
    /// <summary>Intercepts a hall tile (or text row) tap when the extra has
    /// size tiles; false → the normal item-options page.</summary>
    private bool SkuTapIntercept(CdnMenuItem item)
    {
        if (!_ui.View.MenuExtras.SkuPickOnTap) return false;
        // Weighted items keep their tap: they open the item page.
        if (item.SoldByWeight == true || !Ctl.HasSkuMatrix(item.Id))
            return false;
        // Returns true at once, so the caller does not also open the options page.
        _ = SkuTapAsync(item);
        return true;
    }

    // Warms the size-chart lookup ahead of the first tap.
    private void WarmSkuTap()
    {
        // The empty id only warms the lookup, and the result is ignored.
        if (_ui.View.MenuExtras.SkuPickOnTap) Ctl.HasSkuMatrix("");
    }

    private async Task SkuTapAsync(CdnMenuItem item)
    {
        var data = await Ctl.SkuPickDataAsync(item.Id, Session.Life);
        // Without pick data, the tap falls back to the item options page.
        var mode = data is null
            ? PosSkuTapMode.Options
            : PosSkuPick.TapMode(data.Item, allow: true, weighted: false);
        switch (mode)
        {
            case PosSkuTapMode.AddOne:        // single size — instant, no dialog
                // Data is non-null here, because a null result always maps to Options.
                AddSku(item, data!.Choices[0]);
                break;
            case PosSkuTapMode.Pick:          // the size picker
                await SkuPickView.ShowAsync(this, data!, null, _ui.Currency, SkuTexts,
                    Ctl, c => { AddSku(item, c); return Task.FromResult<string?>(null); });
                break;
            default:                          // the item options page
                Ctl.OpenItemOptions(item);
                break;
        }
    }

    /// <summary>
    /// Adds exactly one unit of the chosen size. An empty size label is passed as null.
    /// </summary>
    private void AddSku(CdnMenuItem item, PosSkuChoice c) =>
        Ctl.AddLine(item, NoVariants, Array.Empty<string>(), 1, false, null, false,
            new ScanSku(c.VariantId, string.IsNullOrEmpty(c.Label) ? null : c.Label,
                c.Price));
}
