using System.Windows.Controls;
using DravaTra.App.Ui;
using DravaTra.Service.LabelPrint;
using Garvora.Orders.Bill;
using Garvora.Print.Label;
using Garvora.UI;
using Garvora.UI.Controls;

namespace DravaTra.App.Screens;

public sealed partial class OrderTakingView
{
    /// <summary>
    /// Opens the label dialog for the ticket's items: one product per menu item, as many labels as the ticket holds of
    /// it (one per weighed line). The saved label settings load into the open dialog. The primary button prints a sheet
    /// in the browser (the dialog closes once it opened) or sends the labels to the location's printer.
    /// </summary>
    private async Task OpenLabelPrintAsync()
    {
        var groups = _ui.Lines.Where(l => l.Item is not null && l.Quantity > 0).GroupBy(l => l.Item!.Id, StringComparer.Ordinal).ToList();
        if (groups.Count == 0)
        {
            Session.ShowFlash(LpCmdTexts.LabelsEmpty);
            return;
        }
        var t = PosLabelPrintTexts.ForLocale(Session.Locale);
        var products = groups.Select(g => g.First().Item!).Select(i => new LabelProduct(i.Id, i.Name)
        {
            CatalogItemId = i.Id, MenuItemId = i.Id, Sku = i.PosCode, Price = i.Price, Unit = i.SoldByWeight ? "kg" : "pcs",
        }).ToList();
        var panel = new LabelPrintPanel
        {
            owner = this, location = _ui.Location, categories = _ui.Categories, products = products, t = t,
            pt = PosPriceTagTexts.ForLocale(Session.Locale), cp = PosLabelPriceNoteTexts.ForLocale(Session.Locale),
            sl = PosLabelShelfLifeTexts.ForLocale(Session.Locale), locale = Session.Locale, symbol = BillMoney.Symbol(_ui.Currency),
            ctx = new PosLabelContext(Session.Locale, _ui.Currency, t), store = LabelStore(), categoryFilter = "",
            scope = _ui.Location?.Id ?? "", printed = new Dictionary<string, IReadOnlyDictionary<string, double>>(),
            excluded = [], shelfPrices = [], facts = [], showSelection = products.Count > 1,
            // Menu items keep no batches, so no product here has its shelf life tracked per batch.
            shelf = new PosShelfLifeRules(new HashSet<string>(), new HashSet<string>()),
            copies = groups.ToDictionary(g => g.Key, g => Math.Clamp((int)Math.Ceiling(g.Sum(l => l.SoldByWeight ? 1 : l.Quantity)), 1, 99), StringComparer.Ordinal),
            host = new ContentControl { IsTabStop = false, Focusable = false },
        };
        foreach (var p in products)
        {
            panel.shelfPrices[p.Id] = panel.ShelfPriceOf(p);
            panel.facts[p.Id] = panel.FactsOf(p);
        }
        panel.dialog = new GarvoraDialog
        {
            Title = "🏷️ " + t.PrintLabels,
            Content = panel.host,
            PrimaryTestId = Ux.Id("pos-labels-print"),
            SecondaryTestId = Ux.Id("pos-labels-close"),
            // Printing keeps the dialog open: a sheet closes it once the browser opened, a roll shows its result.
            BeforePrimary = () =>
            {
                if (panel.settings?.Output != LabelOutput.Thermal) return panel.OnBack();
                panel.PrintOnPrinter();
                return false;
            },
        }.TestId("pos-labels-dialog");
        panel.Refresh();
        var shown = GarvoraDialogs.ShowAsync(this, panel.dialog);
        var (settings, printed) = await panel.store.LoadAsync(Session.Life);
        panel.printed = printed;
        panel.settings = settings;
        panel.Refresh();
        await shown;
    }
}
