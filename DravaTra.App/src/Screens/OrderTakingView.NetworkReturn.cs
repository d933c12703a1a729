using System.Threading.Tasks;
using System.Windows.Controls;
using DravaTra.App.Ui;
using Garvora.UI.Controls;

namespace DravaTra.App.Screens;

public sealed partial class OrderTakingView
{
    /// <summary>Return by network: finds a receipt of another location of the chain and opens it in the refund form.</summary>
    private async Task NetworkReturnSearchAsync(string? query = null)
    {
        var model = _shell.Models.Receipts;
        var d = new NetworkReturnSearch { view = this, model = model, t = model.NetworkTexts, locations = model.NetworkLocations };
        if (d.locations.Count == 0) return;
        d.search = Ux.Input(Ux.Id("pos-network-return-search"), d.t.Intro, (query ?? "").Trim(), maxLength: 128);
        d.whereHost = new ContentControl { IsTabStop = false, Focusable = false };
        d.body = new ContentControl { IsTabStop = false, Focusable = false };
        d.find = Ux.Button(d.t.Search, Ux.Id("pos-network-return-find"), d.StartSearch, ButtonKind.Primary);
        d.search.TextChanged += d.OnSearchChanged;
        d.search.KeyDown += d.OnSearchKey;
        d.RenderWhere();
        d.Render();
        // A query handed in (a scanned receipt) is searched at once, over every location.
        if (d.Query().Length > 0) d.StartSearch();
        d.dlg = new GarvoraDialog
        {
            Title = "🏬 " + d.t.Title,
            Content = Ux.Column(8, Ux.Split(d.search, d.find), d.whereHost, d.body),
            ShowSecondary = false,
            PrimaryText = d.t.Close,
            PrimaryTestId = Ux.Id("pos-network-return-close"),
        };
        await GarvoraDialogs.ShowAsync(this, d.dlg.TestId("pos-network-return-modal"));
        // Only a refund or exchange button sets picked; closing the dialog otherwise opens nothing.
        if (d.picked is not { } chosen) return;
        model.OpenNetworkRefund(chosen.X1, chosen.X2, d.LocationName(chosen.X1.LocationId));
        _ = model.LoadAsync();
        _shell.Open(new ReceiptsView(_shell, model), "receipts", SheetPlacement.Right, 600);
    }
}
