/*
 * Opens the quick-menu editor dialog with all its state held in one QuickMenuWriter: tabs, tiles,
 * the active tab and the search query. The search box feeds the query into the writer and redraws
 * it. After the dialog closes, the order-taking screen is queued for a fresh render.
 */
using System.Threading.Tasks;
using System.Windows.Controls;
using DravaTra.App.Ui;
using DravaTra.Service.QuickMenu;
using Garvora.UI.Controls;

namespace DravaTra.App.Screens;

public sealed partial class OrderTakingView
{
    /// <summary>The ★ 1–5 quick-menu edit: tab chips, pinned tiles and the item list; each tab change is saved after a short delay.</summary>
    private async Task QuickMenuWriteAsync()
    {
        var w = new QuickMenuWriter
        {
            view = this, t = QmTexts, qt = QtTexts, query = "", active = QuickTabDefault,
            tabs = PosQuickTileSave.Tabs(_ui.View.QuickMenuTabs), tiles = _ui.View.QuickTiles,
            tabRow = new WrapPanel(), hint = new ContentControl { IsTabStop = false, Focusable = false },
            tilesBox = Ux.Column(6), list = Ux.Column(8),
        };
        w.search = Ux.Input(Ux.Id("pos-qm-search"), w.t.SearchPlaceholder, "");
        // Each keystroke redraws the tab row, tiles and list from the writer's current query.
        w.search.TextChanged += (_, _) => { w.query = w.search.Text; w.Draw(); };
        w.Draw();
        var list = new ScrollViewer { Content = w.list, VerticalScrollBarVisibility = ScrollBarVisibility.Auto, MaxHeight = 380 };
        var dialog = new GarvoraDialog
        {
            Title = "★ " + w.t.QmEditTitle,
            Content = Ux.Column(10, w.tabRow, w.hint, w.tilesBox, w.search, list),
            PrimaryText = w.t.ApDone,
            ShowSecondary = false,
            PrimaryTestId = Ux.Id("pos-qm-done"),
        };
        await GarvoraDialogs.ShowAsync(this, dialog.TestId("pos-quick-menu-modal"));
        // Rendered after close so the screen reflects the tiles as the dialog left them.
        QueueRender();
    }
}
