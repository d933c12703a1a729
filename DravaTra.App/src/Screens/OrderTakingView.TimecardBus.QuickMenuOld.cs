/*
 * Runs the quick-menu editor as a dialog whose local functions share captured state: the tab list,
 * the tile store, the active tab, the search query and two counters. Render rebuilds the tab band,
 * the active tab's tiles and the grouped item list from that state. Clicking a row toggles the
 * tile through MenuToggle, which changes the tile store and renders again. The version counter
 * lets only the latest render paint, and saved counts additions so that closing reloads the quick
 * menu only when something was added.
 */
using System.ComponentModel;
using System.Diagnostics;
using System.Windows;
using System.Windows.Automation;
using Garvora.Core.Time;
using DravaTra.App.Session;
using DravaTra.App.Ui;
using DravaTra.Catalog;
using DravaTra.Money.StoreCredit;
using DravaTra.OrderLifecycle;
using DravaTra.Service.AdScreen;
using DravaTra.Service.PrintQueue;
using DravaTra.Service.QuickMenu;
using DravaTra.Service.School;
using DravaTra.Service.WebLinks;
using DravaTra.ShiftTasks;
using DravaTra.Taking;
using DravaTra.TimeClock;
using Garvora.Scan;
using Garvora.UI.Controls;
using Garvora.UI.Input;

namespace DravaTra.App.Screens;

public sealed partial class OrderTakingView
{
    /// <summary>
    /// Quick menu editor: the tab band, the active tab's tiles, search and the full list;
    /// a row adds its tile to the active tab or removes it; Done closes.
    /// </summary>
    private async Task QuickMenuEditAsync()
    {
        var t = QmTexts;
        var qt = QtTexts;
        var tabs = PosQuickTileSave.Tabs(_ui.View.QuickMenuTabs);
        var tiles = _ui.View.QuickTiles;
        var active = QuickTabDefault;
        // Bumped by each render; a render that finds a larger value after its await gives way to
        // the newer one.
        var version = 0;
        // Counts tiles added in this dialog, not removals; above zero, the quick menu is reloaded
        // after close.
        var saved = 0;
        var query = "";
        var tabRow = new System.Windows.Controls.WrapPanel();
        System.Windows.Controls.StackPanel tilesBox = Ux.Column(6),
            list = Ux.Column(8);
        var hint = new System.Windows.Controls.ContentControl { IsTabStop = false, Focusable = false };

        async Task Render()
        {
            var gen = ++version;
            var tFull = _ui.View.BrowseTabsFull;
            // The full browse definition may need loading first, which is why Render is async and
            // can be overtaken by a later call.
            if (tFull is not null) await _ui.View.EnsureDefinitionReadyAsync(tFull, Session.Life);
            // A newer render won while this one waited: painting it would mix two generations.
            if (gen != version) return;
            // A tab chip sets the active tab and starts a new render without awaiting it.
            QuickMenuTabsUi.Fill(tabRow, tabs, i => { active = i; _ = Render(); },
                headingSafeName: true);
            tilesBox.Children.Clear();
            list.Children.Clear();
            // The active tab's pinned tiles; a tab with no entry gives an empty list.
            var mine = (tiles.TryGetValue(PosQuickTileSave.Key(active), out var own) ? own : null) ?? [];
            // Each row is a toggle: clicking a tile already in the active tab removes it (save
            // false), and clicking any other tile adds it.
            void Row(System.Windows.Controls.Panel rows, string id, bool inTab)
            {
                var rm = Ux.Action(tiles.GetLabel(id),
                    Ux.Id($"pos-qm-rm-{id}"),
                    () => _ = MenuToggle(id, save: !inTab),
                    ButtonKind.Quiet, primary: true);
                rows.Children.Add(rm);
            }
            foreach (var l in mine) Row(tilesBox, l.Id, true);
            // Totals the listed tiles across all groups; zero shows the empty message for the
            // query instead of a list.
            var shown = 0;
            foreach (var g in PosQuickMenuList.Build(tiles, tabs, active, query))
            {
                var heading = new System.Windows.Controls.TextBlock
                {
                    Text = g.Sub is null ? g.Label : g.Label + "  ·  " + g.Sub,
                }.Heading();
                // A group without an id gets a fixed fallback automation id.
                AutomationProperties.SetAutomationId(heading,
                    Ux.Id("pos-qm-heading-" + (g.Id ?? "db-sparkles")));
                list.Children.Add(heading);
                var rows = Ux.Column(3);
                foreach (var id in g.TileIds) Row(rows, id, mine.Any(l => l.Id == id));
                list.Children.Add(rows);
                shown += g.TileIds.Count;
            }
            hint.Content = shown == 0
                ? Ux.Caption(PosQuickMenuList.EmptyMessage(query, qt))
                : null;
        }

        async Task MenuToggle(string id, bool save)
        {
            if (save)
            {
                // Additions go under the active tab's key, while removal passes only the tile id.
                _ = tiles.Add(PosQuickTileSave.Key(active), id);
                saved++;
            }
            else _ = tiles.Remove(id);
            await Render();
        }

        async Task AfterClose()
        {
            if (saved > 0) await _ui.OnQuickMenuSavedAsync();   // appended tiles now appear
        }

        var search = Ux.Input(Ux.Id("pos-qm-search"), t.SearchPlaceholder, "");
        search.TextChanged += (_, _) => { query = search.Text; _ = Render(); };
        var tabBand = new System.Windows.Controls.UserControl
        {
            Content = tabRow, IsTabStop = false, Focusable = false,
        };
        AutomationProperties.SetAutomationId(tabBand, Ux.Id("pos-qm-tabs"));
        var tilesBand = new System.Windows.Controls.UserControl
        {
            Content = tilesBox, IsTabStop = false, Focusable = false,
        };
        AutomationProperties.SetAutomationId(tilesBand, Ux.Id("pos-qm-quick-tiles"));
        var listBand = new System.Windows.Controls.UserControl
        {
            Content = new System.Windows.Controls.ScrollViewer
            {
                Content = list,
                VerticalScrollBarVisibility = System.Windows.Controls.ScrollBarVisibility.Auto,
                MaxHeight = 380,
            },
            IsTabStop = false, Focusable = false,
        };
        AutomationProperties.SetAutomationId(listBand, Ux.Id("pos-qm-list"));
        // Not awaited, so the dialog can open while the first render is still waiting for the
        // definition.
        _ = Render();                            // tile grid reflects the current tab
        var dialog = new GarvoraDialog
        {
            Title = "★ " + t.QmEditTitle,
            Content = Ux.Column(10, tabBand, hint, tilesBand, search, listBand),
            PrimaryText = t.ApDone,
            ShowSecondary = false,
            PrimaryTestId = Ux.Id("pos-qm-done"),
        };
        await GarvoraDialogs.ShowAsync(this, dialog
            .TestId("pos-quick-menu-modal"));
        // Runs only once the dialog has closed.
        await AfterClose();
    }
}
