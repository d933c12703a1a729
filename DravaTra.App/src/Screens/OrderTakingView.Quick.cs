using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using Garvora.Orders.Hall;
using Garvora.Orders.Taking;
using DravaTra.App.Ui;
using DravaTra.Catalog;
using DravaTra.Host;
using DravaTra.Service.QuickMenu;

namespace DravaTra.App.Screens;

/// <summary>Tile menu, favorites and quick-menu browser. One quick pane open
/// at a time, starting on the first non-empty one; away only via the pane's own
/// toggle button or a category pick.</summary>
public sealed partial class OrderTakingView
{
    /// <summary>Quick panes shown, per the view's quickMenu block.</summary>
    private bool QuickShown => PosFavorites.BlockShown(_ui.View, "quickMenu");
    private IReadOnlyList<int> QuickVisible => PosQuickTabs.Visible(_ui.View.QuickMenuTabs, QuickShown, _arrangeOn);
    private PosQuickChipsPlace QuickPlace => PosQuickTabs.Place(QuickVisible.Count, NavMode == PosCategoryNavMode.Tree, PosQuickTabs.MenuColumnOrder(Scr), QuickStripShown, SearchActive);
    private int? QuickReplacing => PosQuickTabs.Replacing(_quickActive, QuickShown, _query);

    /// <summary>Which quick pane (0-based) a `back` still answers to, for the trail's default.</summary>
    private int QuickTabDefault => PosQuickTabs.DefaultTab(_quickActive);

    /// <summary>Picks the starting quick pane once per location and operator, drops it while
    /// quick panes are hidden, and resets the menu when the shown pane changes.</summary>
    private void QuickSync()
    {
        // Location and operator key; Start reselects the starting pane when this key changes.
        var identity = _ui.Location?.Id + "|" + _shell.Models.Operator.Operator?.Sub;
        (_quickActive, _quickStartKey) = PosQuickTabs.Start(_quickActive, _quickStartKey, identity,
            _ui.View.MenuExtras.QuickMenuFirstNonEmpty, QuickShown,
            NavMode == PosCategoryNavMode.Tree,
            TakingMenuPanel.Shows(_ui.View, Scr, "categoryStrip"), _ui.View.QuickMenuTabs);
        // While quick panes are hidden, none stays active.
        if (!QuickShown) _quickActive = null;
        var sig = PosQuickTabs.Signature(QuickReplacing, _ui.View);
        // A different signature clears _menuKey, which forces the menu to rebuild.
        if (sig != _quickSig)
        {
            _quickSig = sig;
            _menuKey = null;
        }
    }

    private void ToggleQuickTab(int tab)
    {
        _quickActive = PosQuickTabs.Toggle(_quickActive, tab);
        // Clearing _menuKey makes the queued render rebuild the menu area.
        _menuKey = null;
        QueueRender();
    }

    /// <summary>A category pick closes the open quick pane.</summary>
    private void QuickTabClosedByCategory()
    {
        if (_quickActive is null) return;
        _quickActive = null;
        _menuKey = null;
    }

    /// <summary>The open quick pane's items in place of the menu, as tiles or compact rows.</summary>
    private UIElement? QuickTabArea(IReadOnlyDictionary<string, double> qty)
    {
        // Only while the view is active and not loading; otherwise the regular menu stays.
        if (QuickReplacing is not { } tab || !_ui.Active || _ui.Loading) return null;
        var items = PosQuickTabs.Items(_ui.View, tab, _ui.Categories, Ctl.QuickTileNames);
        var tiles = Layout == PosLayout.Tiles;

        // One model both ways, as favorites (D09).
        var content = new StackPanel { Margin = new Thickness(12) };
        // In tile layout, entries fill a WrapPanel that is nested in content afterwards; in row
        // layout they go straight into the StackPanel.
        Panel entries = tiles ? new WrapPanel() : content;
        foreach (var f in items)
        {
            if (f.Tile is not null) entries.Children.Add(QuickTileCard(f, tiles));
            else entries.Children.Add(tiles
                ? Tile(f.Item, qty.GetValueOrDefault(f.Item.Id), QuickCategoryOf(f.Item.Id) ?? "")
                : ItemRow(f.Item, qty.GetValueOrDefault(f.Item.Id)));
        }

        if (tiles) content.Children.Add(entries);
        var pane = PosTouch.MenuScroll(content);
        // Kept as the current menu scroller.
        _menuScroll = pane;
        // One box for every pane — any number of tabs is any number of boxes (D14).
        return Ux.Group("taking-menu",
            Ux.Group($"pos-quick-menu-grid-{tab + 1}", pane));
    }

    private ToggleButton QuickChip(int tab)
    {
        // Chips are numbered from 1, so tab 0 shows ★1 and has id pos-quick-menu-tab-1.
        var n = (tab + 1).ToString(System.Globalization.CultureInfo.CurrentCulture);
        var chip = Ux.Chip("★" + n,
            PosQuickTabTexts.Fill(PosQuickTabTexts.ForLocale(Session.Locale).QmTabAria, "n", n),
            _quickActive == tab, Ux.Id($"pos-quick-menu-tab-{tab + 1}"),
            () => ToggleQuickTab(tab));
        chip.Margin = new Thickness(0, 0, 6, 6);
        return chip;
    }

    /// <summary>Quick chips inside the category strip, where they are placed there.</summary>
    private void QuickStripChips(Panel row)
    {
        // Syncs first so the visible tabs and each chip's checked state follow the current pane.
        QuickSync();
        if (QuickPlace != PosQuickChipsPlace.Strip) return;
        foreach (var tab in QuickVisible)
            row.Children.Add(QuickChip(tab));
    }

    /// <summary>Quick chips in a row of their own, where they are placed there.</summary>
    private UIElement? QuickMenuRow()
    {
        QuickSync();
        if (QuickPlace != PosQuickChipsPlace.Row) return null;
        var row = Ux.Row();
        foreach (var tab in QuickVisible)
            row.Children.Add(QuickChip(tab));
        var group = Ux.Group("pos-quick-menu", HScroll(row));
        group.Margin = new Thickness(0, 2, 0, 2);
        return group;
    }
}
