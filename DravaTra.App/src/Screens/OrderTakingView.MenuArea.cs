/*
 * Builds and refreshes the menu part of the order-taking screen. RenderMenu compares a key
 * describing the menu's shape with the one last shown: when they match it only pushes changed
 * quantities to the rows already on screen, and otherwise it resets the shared per-render state
 * and rebuilds the content through QuickTabArea or MenuArea. Rows report quantity changes by
 * registering callbacks with OnQtyChange. In the virtualized menu, WithSinks ties those callbacks
 * to the row element that created them, and ReleaseSinks removes them when the panel drops that
 * row. Startup probe calls along the way record timings and counts for the sell-ready check.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using Garvora.Orders.Hall;
using DravaTra.App.Strings;
using DravaTra.App.Ui;
using DravaTra.Catalog;
using DravaTra.Controller;
using DravaTra.Host;
using Garvora.UI.Controls;
using GarvoraIcon = Garvora.UI.Controls.GarvoraIcon;

namespace DravaTra.App.Screens;

/// <summary>The order-taking screen: the category navigation, the menu
/// and the ticket. Wired to <see cref="PosOrderController"/>; its state
/// arrives as <see cref="TakingUi"/>.</summary>
public sealed partial class OrderTakingView : System.Windows.Controls.UserControl
{
    private void RenderMenu()
    {
        // A precomputed _area wins; otherwise the area is computed from the ordered categories,
        // navigation mode, active category, subtree flag, search query and search index, then
        // arranged.
        TakingMenuArea? area = _area ?? Arranged(TakingScreen.Compute(CategoryOrdered(_ui),
            NavMode, _activeCatId, _subtree, _query, SearchIndex()));
        // Quantities per item id, summed from the ticket lines; they feed both the count-only path
        // and the freshly built rows.
        var qty = TakingScreen.QtyByItem(_ui.Lines);

        PosStartupProbe.Ticket(_ui.Lines.Count, qty.Values.Sum());
        if (!PosStartupProbe.IsMarked("sell-ready"))
            PosStartupProbe.SellFacts = StartupSellFacts;

        // A shape change is a rebuild, never a count change — counts alone
        // only update the quantities the rows already show.
        var look = Look;
        _tileK = PosTakingLayouts.TokenScale(DesignGeometryNow().UiScale);
        double tileW = look.TileWidthFor(MenuGridWidth, _tileK);
        // The column count is part of the key, so a resize that changes how
        // many fit re-renders like any other shape change.
        var listCols = Layout == PosLayout.List ? ListColumnsFor(MenuGridWidth) : 1;
        // The key holds everything that changes the menu's shape, so comparing it with _menuKey
        // decides between a rebuild and a quantity-only refresh.
        var key = new MenuKey(_ui.Categories, _ui.CategoryNodes, _ui.Loading,
            _ui.MenuLoadFailed, _ui.Location?.Id,
            Layout, NavMode, area.ActiveId, area.SubtreeOn, _query,
            TakingScreen.OffScheduleKey(_ui), ArrangeKey(), look, tileW, listCols);
        if (key == _menuKey)
        {
            // Same shape: only rows whose quantity differs from _shownQty are told, and nothing is
            // rebuilt.
            ApplyQty(qty);
            return;
        }
        // Status churn repaints the rows; the scroll offset survives when
        // only the status changed.
        var stable = key with { Categories = Array.Empty<Garvora.Orders.Hall.CdnCategory>(), Nodes = Array.Empty<Garvora.Orders.Hall.CdnCategory>(), Loading = false, Failed = false, OffSchedule = "", Arrange = "" };
        // Row shapes cached by the virtual panel were recorded under the earlier look or tile
        // width, so they are dropped when either changes.
        if (_menuKey is { } shown && (shown.Look != look || shown.TileW != tileW))
            _virtualShapes.Clear();
        _tileW = tileW;
        _listCols = listCols;
        _tileDark = TileIsDark();
        // The offset is read before _menuScroll is cleared below. A layout or query change starts
        // again at the top.
        double menuOffset = stable == _menuView ? _menuScroll?.VerticalOffset ?? 0 : 0;

        // Reference comparison: the picture bookkeeping reruns only when the controller hands over
        // a new categories list, not on every render.
        if (!ReferenceEquals(_prefetched, _ui.Categories))
        {
            _prefetched = _ui.Categories;
            // The menu just changed, so every picture decides again under a
            // new generation.
            var generation = ++_menuGeneration;
            var urls = _ui.Categories.SelectMany(c => c.Items).Select(PhotoUrl).OfType<string>().ToList();
            // The disk callback is passed only when something is expected, that is when there is
            // at least one category or photo URL.
            var awaited = urls.Count > 0 || _ui.Categories.Count > 0;
            TakingPictures.MenuChanged(urls,
                awaited ? onDisk => PosStartupProbe.Mark(
                    "menu-disk", $"photos={urls.Count} onDisk={onDisk}") : null);
            if (awaited)
            {
                PosStartupProbe.PhotoFiles(urls, generation, TakingPictures.CachedFile);
                PosStartupProbe.MenuShown(_ui.Categories.Sum(c => c.Items.Count),
                    urls.Count, generation);
                // Report the photo counts once the screen has gone idle.
                Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.ContextIdle, new Action(() =>
                    PosStartupProbe.Mark("menu-photos",
                        $"ram={TakingPictures.RamShown} deferred={TakingPictures.DeferredShown}")));
            }
        }
        TakingPictures.BeginScreen();
        // The visible-screen mark is recorded only once a non-empty menu has finished loading.
        if (_ui.Categories.Count > 0 && !_ui.Loading)
            PosStartupProbe.VisibleScreen(_menuGeneration);

        // These resets must come before the build below. Building registers fresh sinks, row
        // scopes and pick targets, and sets _menuScroll. Stale entries would otherwise point at
        // discarded rows.
        _menuKey = key;
        _menuView = stable;
        _qtySinks.Clear();
        _rowSinks.Clear();
        _pickTargets.Clear();
        _menuScroll = null;
        _shownQty = qty;
        var timer = Stopwatch.StartNew();
        // The quick-tab view takes precedence; MenuArea runs only when it returns null.
        var content = QuickTabArea(qty) ?? MenuArea(area, qty);
        _menu.Content = content;
        // The restore runs after the new content is assigned, because _menuScroll is only set
        // while MenuArea builds the scroller.
        if (menuOffset > 0)
        { _menuScroll?.ScrollToVerticalOffset(menuOffset); }
        if (_ui.Categories.Count > 0 && !_ui.Loading && content is FrameworkElement immediateContent)
            PosStartupProbe.MenuContent(immediateContent, timer.ElapsedMilliseconds,
                () => TakingPictures.LiveImages);
        PosStartupProbe.CheckSellReady();
    }

    /// <summary>What sell-ready still waits on, read at check time.</summary>
    private (bool Loading, bool Failed, int Items, bool Awaiting, bool ShiftOpen) StartupSellFacts()
    {
        // The shift and pairing state are read live at each check, not captured at render time.
        var shift = _shell.Models.Shift.State.Value;
        // Pairing is awaited when station mode is on and the station has no session yet.
        var awaitingPair = Session.StationMode.Value
            && Session.Autonomy.Station?.Session is null;
        // The last value is true when the shift state has finished loading and reports no open
        // shift.
        return (_ui.Loading, _ui.MenuLoadFailed, _ui.Categories.Sum(c => c.Items.Count),
            awaitingPair, !shift.Loading && !shift.HasOpenShift);
    }

    /// <summary>
    /// Pushes quantity changes to the registered row callbacks without rebuilding any rows.
    /// </summary>
    private void ApplyQty(IReadOnlyDictionary<string, double> qty)
    {
        // The union of old and new keys makes an item that left the ticket get called with 0. For
        // example, shown {a:2} and now {} call a's sink with 0.
        foreach (var itemId in qty.Keys.Union(_shownQty.Keys, StringComparer.Ordinal))
        {
            var now = qty.GetValueOrDefault(itemId);
            if (now != _shownQty.GetValueOrDefault(itemId) && _qtySinks.TryGetValue(itemId, out var sink))
                sink(now);
        }
        _shownQty = qty;
    }

    /// <summary>
    /// Several rows can show the same item, so their callbacks are combined into one multicast
    /// delegate per item id.
    /// </summary>
    private void OnQtyChange(string itemId, Action<double> sink)
    {
        _qtySinks[itemId] = _qtySinks.TryGetValue(itemId, out var existing) ? existing + sink : sink;
        // Inside WithSinks, the registration is also recorded in the current row's scope so it can
        // be undone when that row is released.
        _sinkScope?.Add((itemId, sink));
    }

    /// <summary>
    /// Runs a row builder with a fresh sink scope and maps the built element to whatever sinks it
    /// registered.
    /// </summary>
    private UIElement WithSinks(Func<UIElement> build)
    {
        var scope = new List<(string, Action<double>)>();
        var outer = _sinkScope;
        _sinkScope = scope;
        try
        {
            var element = build();
            if (scope.Count > 0)
                _rowSinks[element] = scope;
            return element;
        }
        finally
        {
            // The outer scope is restored even if the builder throws, so a nested or failed build
            // never leaks its scope into later registrations.
            _sinkScope = outer;
        }
    }

    /// <summary>
    /// Elements that registered no sinks were never added to _rowSinks, so they return immediately.
    /// </summary>
    private void ReleaseSinks(UIElement el)
    {
        if (!_rowSinks.Remove(el, out var scope))
            return;
        foreach (var (itemId, sink) in scope)
        {
            if (!_qtySinks.TryGetValue(itemId, out var current))
                continue;
            // Delegate subtraction removes this row's callback and keeps the others for the same
            // item. When none remain the result is null and the entry is removed.
            var rest = current - sink;
            if (rest != null)
                _qtySinks[itemId] = rest;
            else
                _qtySinks.Remove(itemId);
        }
    }

    /// <summary>
    /// Checks run in order: inactive or loading, then a failed load with nothing to show, then an
    /// empty area, then the virtualized or plain layout.
    /// </summary>
    private UIElement MenuArea(TakingMenuArea area, IReadOnlyDictionary<string, double> qty)
    {
        if (!_ui.Active || _ui.Loading)
            return new LoadingBox();
        // The retry panel appears only when the load failed and left no categories at all, and the
        // retry condition also holds.
        if (_ui.MenuLoadFailed && _ui.Categories.Count == 0 && O.RetryMenu)
        {
            var message = DangerText(PosAppStrings.PosTakingMenuLoadFailed, "Pos.Text.Body");
            message.TextAlignment = TextAlignment.Center;
            var retry = Ux.Button(PosAppStrings.PosTakingRetry, Ux.Id("pos-menu-retry"),
                Ctl.RetryMenu, ButtonKind.Primary, true);
            retry.HorizontalAlignment = HorizontalAlignment.Center;
            var failed = Ux.Column(12, new UIElement[] { message, retry });
            failed.HorizontalAlignment = HorizontalAlignment.Center;
            failed.VerticalAlignment = VerticalAlignment.Center;
            return failed;
        }
        if (area.IsEmpty)
            return new EmptyState { Title = PosAppStrings.PosMenuEmpty };

        var tiles = Layout == PosLayout.Tiles;
        var navs = NavFactories(area);
        // Large menus, judged by the total item count across shown categories, go to the
        // virtualized panel. Smaller ones are built in full below.
        if (TakingVirtualMenu.ShouldVirtualize(area.Shown.Sum(c => c.Items.Count)))
            return VirtualMenuArea(area, navs, tiles);

        var list = new StackPanel { Margin = new Thickness(12) };
        // In tiles mode the navigation buttons flow side by side in one wrap panel; in list mode
        // each is stacked directly in the list.
        var drill = tiles ? new WrapPanel() : null;
        void AddNav(UIElement nav)
        {
            if (drill != null)
            {
                drill.Children.Add(nav);
                return;
            }
            list.Children.Add(nav);
        }
        foreach (var nav in navs)
            AddNav(nav(tiles));
        // An empty wrap panel is not added, so no blank row appears.
        if (drill is { Children.Count: > 0 })
            list.Children.Add(drill);

        foreach (var cat in area.Shown)
        {
            // List mode always shows category headers; tiles mode shows them only when the area
            // asks for them.
            if (area.ShowHeaders || !tiles)
                list.Children.Add(CategoryHeader(cat));
            if (tiles)
            {
                var tileWrap = new WrapPanel();
                foreach (var item in cat.Items)
                    tileWrap.Children.Add(Tile(item, qty.GetValueOrDefault(item.Id), cat.Id));
                list.Children.Add(tileWrap);
            }
            else if (_listCols > 1)
            {
                var columns = new UniformGrid { Columns = _listCols };
                foreach (var item in cat.Items)
                    columns.Children.Add(ListCell(ItemRow(item, qty.GetValueOrDefault(item.Id))));
                list.Children.Add(Ux.Group("pos-menu-list-columns", columns,
                    _listCols.ToString(CultureInfo.InvariantCulture)));
            }
            else
            {
                foreach (var item in cat.Items)
                    list.Children.Add(ItemRow(item, qty.GetValueOrDefault(item.Id)));
            }
        }
        var scroll = PosTouch.MenuScroll(list);
        _menuScroll = scroll;
        return Ux.Group("taking-menu", scroll, null);
    }

    private static TextBlock CategoryHeader(CdnCategory cat)
    {
        var header = Ux.Section(cat.Name);
        header.Margin = new Thickness(4, 10, 4, 4);
        return header;
    }

    /// <summary>
    /// Navigation buttons are returned as factories taking a tile flag. The plain layout calls each
    /// once, while the virtual panel builds them only when a navigation row is realised.
    /// </summary>
    private List<Func<bool, Button>> NavFactories(TakingMenuArea area)
    {
        var navs = new List<Func<bool, Button>>();
        if (area.Drill.ShowBack)
        {
            navs.Add(tile => NavItem(PosAppStrings.PosCategoryNavBack, "\uE72B", null,
                Ux.Id("pos-category-back-tile"), () =>
                {
                    // The back button asks TakingScreen for the parent level and selects it.
                    var (upId, upSubtree) = TakingScreen.DrillUp(area);
                    SelectCategory(upId, upSubtree);
                }, null, tile));
        }
        foreach (var cat in area.Drill.Kids)
        {
            var id = cat.Id;
            var kids = area.Nav.Children(id).Count;
            // Categories with children hint their subcategory count; leaf categories hint their
            // own item count.
            var hint = kids > 0
                ? PosAppStrings.PosCategorySubCount(kids)
                : PosAppStrings.PosCategoryItemCount(area.Nav.OwnCountOf(id));
            navs.Add(tile =>
            {
                var button = NavItem(cat.Name, "\uE8B7", hint, Ux.Id("pos-category-tile-" + cat.Id), () =>
                {
                    // In arrange mode a tap can be consumed by the arrange logic instead of
                    // selecting.
                    if (CategoryArrangeTap(id))
                        return;
                    SelectCategory(id, false);
                }, kids > 0 ? "›" : null, tile, CategoryGrip(id, cat.Name));
                // Arrange mode makes each category button a drop target and outlines the picked
                // one with a 3-pixel accent border.
                if (_arrangeOn)
                {
                    WireCategoryDrop(button, id);
                    if (_catPicked == id)
                    {
                        button.SetResourceReference(Control.BorderBrushProperty, "Pos.Accent");
                        button.BorderThickness = new Thickness(3);
                    }
                }
                return button;
            });
        }
        if (area.Drill.AllInLevelCount is int count)
        {
            // The All entry reselects the active category with the subtree flag set.
            navs.Add(tile => NavItem(PosAppStrings.PosCategoryNavAll, "\uE82D",
                PosAppStrings.PosCategoryItemCount(count), Ux.Id("pos-category-all-tile"),
                () => SelectCategory(area.ActiveId, true), null, tile));
        }
        return navs;
    }

    private UIElement VirtualMenuArea(TakingMenuArea area, List<Func<bool, Button>> navs, bool tiles)
    {
        // One section per shown category, carrying its item count, whether it has a header, and a
        // per-item shape used to cache row sizes.
        var sections = area.Shown
            .Select(cat => new VirtualSection(cat.Items.Count, area.ShowHeaders || !tiles,
                i => ItemShape(cat.Items[i], tiles)))
            .ToList();
        var panel = new VirtualMenuPanel(
            cols => TakingVirtualMenu.Plan(navs.Count, sections, tiles, cols),
            tiles,
            _tileW + Look.Gap,
            row => WithSinks(() =>
            {
                switch (row.Kind)
                {
                    case VirtualRowKind.Nav:
                        if (!tiles)
                            return navs[row.Start](false);
                        var navRow = new StackPanel { Orientation = Orientation.Horizontal };
                        for (var i = row.Start; i < row.Start + row.Count; i++)
                            navRow.Children.Add(navs[i](true));
                        return navRow;
                    case VirtualRowKind.Header:
                        return CategoryHeader(area.Shown[row.Section]);
                    case VirtualRowKind.Tiles:
                        var section = area.Shown[row.Section];
                        var tileRow = new StackPanel { Orientation = Orientation.Horizontal };
                        for (var i = row.Start; i < row.Start + row.Count; i++)
                            tileRow.Children.Add(Tile(section.Items[i],
                                _shownQty.GetValueOrDefault(section.Items[i].Id), section.Id));
                        return tileRow;
                    // Multi-column list rows become a grid. Single items, and any other kind, fall
                    // through to the one-row build below.
                    case VirtualRowKind.Item when row.Count > 1:
                        var rowItems = area.Shown[row.Section].Items;
                        var cells = new UniformGrid { Columns = _listCols };
                        for (var i = row.Start; i < row.Start + row.Count; i++)
                            cells.Children.Add(ListCell(ItemRow(rowItems[i],
                                _shownQty.GetValueOrDefault(rowItems[i].Id))));
                        return cells;
                }
                var single = area.Shown[row.Section].Items[row.Start];
                return ItemRow(single, _shownQty.GetValueOrDefault(single.Id));
            }),
            ReleaseSinks,
            _virtualShapes,
            VirtualRowEstimate,
            tiles ? null : new Func<double, int>(w => _listCols = ListColumnsFor(w)))
        { Margin = new Thickness(12) };
        var scroll = PosTouch.MenuScroll(panel);
        _menuScroll = scroll;
        var group = Ux.Group("taking-menu", scroll, null);
        // The live and total row counts are exposed as the automation item status of the menu
        // group.
        panel.Status = (live, total) => AutomationProperties.SetItemStatus(group,
            $"virtual rows={live}/{total} images={TakingPictures.LiveImages}");
        return group;
    }

    private static UIElement ListCell(Button row)
    {
        row.Margin = new Thickness(4, 2, 4, 2);
        return row;
    }

    /// <summary>
    /// Builds a bit set for the virtual cache: 1 marks a disabled item, 2 an enabled non-plain
    /// item, and 4 a shown code. Tiles use only bit 1. For example, an enabled non-plain list item
    /// with a code shown gives 2|4 = 6.
    /// </summary>
    private int ItemShape(CdnMenuItem item, bool tiles)
    {
        var shape = TakingScreen.IsDisabled(item, _ui) ? 1 : 0;
        if (tiles)
            return shape;
        if (shape == 0 && !TakingScreen.IsPlain(item))
            shape |= 2;
        if (_ui.View.ShowCodeNumpad && !string.IsNullOrWhiteSpace(item.PosCode))
            shape |= 4;
        return shape;
    }

    /// <summary>
    /// These are only estimates for rows not yet measured. Tile rows add a photo height, when
    /// images show, to 40 plus 30 per name line.
    /// </summary>
    private double VirtualRowEstimate(VirtualRow r) => r.Kind switch
    {
        VirtualRowKind.Header => 40,
        VirtualRowKind.Tiles => (Look.ShowImages ? Look.PhotoHeight(_tileW) : 0) + 40 + 30 * Look.NameLines,
        VirtualRowKind.Nav when r.Shape == "nav-tiles" => NavTileHeight + 8,
        _ => 60,
    };

    /// <summary>
    /// For example, a tile width of 120 gives 120/1.2 + 52 = 152.
    /// </summary>
    private double NavTileHeight => Math.Round(_tileW / 1.2 + 52);

    /// <summary>
    /// Interceptors run in order: an arrange tap, an info tap, then a disabled item. Each one ends
    /// the tap before the item options open.
    /// </summary>
    private void TapItem(CdnMenuItem item)
    {
        if (ArrangeTap(item))
            return;
        if (ConsumeItemInfoTap(item))
            return;
        if (TakingScreen.IsDisabled(item, _ui))
            return;
        // A menu tap clears the selected ticket line before any item flow starts.
        _selectedLineId = null;
        PosStartupProbe.Tap(_ui.Lines.Count, _shownQty.Values.Sum());
        if (SkuTapIntercept(item))
            return;
        Ctl.OpenItemOptions(item);
    }

    /// <summary>
    /// Builds a navigation card. Tile mode stacks the glyph over centred text at the tile size,
    /// while row mode puts the glyph beside the text at the target minimum height.
    /// </summary>
    private Button NavItem(string label, string leading, string? hint, string testId, Action onClick,
        string? trailing, bool tile, UIElement? corner = null)
    {
        var text = new StackPanel { VerticalAlignment = VerticalAlignment.Center };
        var name = Ux.Text(label, "Pos.Text.Body", null, true, true);
        name.MaxHeight = 44;
        text.Children.Add(name);
        if (hint != null)
            text.Children.Add(Ux.Caption(hint));

        FrameworkElement body;
        if (tile)
        {
            GarvoraIcon icon = Glyph(leading, "Pos.FontSize.Total", "Pos.AccentText");
            icon.HorizontalAlignment = HorizontalAlignment.Center;
            name.TextAlignment = TextAlignment.Center;
            text.HorizontalAlignment = HorizontalAlignment.Center;
            FrameworkElement column = Ux.Column(4, new UIElement[] { icon, text });
            column.VerticalAlignment = VerticalAlignment.Center;
            body = column;
        }
        else
        {
            GarvoraIcon icon = Glyph(leading, "Pos.Size.Icon", "Pos.AccentText");
            icon.Margin = new Thickness(0, 0, 10, 0);
            icon.VerticalAlignment = VerticalAlignment.Center;
            body = Ux.Row(new UIElement[] { icon, text });
        }

        var content = new Grid();
        content.Children.Add(body);
        if (trailing != null)
        {
            var mark = Ux.Text(trailing, "Pos.Text.Title", null, false, true);
            mark.SetResourceReference(TextBlock.ForegroundProperty, "Pos.TextMuted");
            mark.HorizontalAlignment = HorizontalAlignment.Right;
            mark.VerticalAlignment = tile ? VerticalAlignment.Top : VerticalAlignment.Center;
            content.Children.Add(mark);
        }
        if (corner is FrameworkElement badge)
        {
            badge.HorizontalAlignment = HorizontalAlignment.Left;
            badge.VerticalAlignment = tile ? VerticalAlignment.Top : VerticalAlignment.Center;
            badge.Margin = new Thickness(0);
            // In row mode the body is shifted right by 56 so the corner badge on the left does not
            // overlap it.
            if (!tile)
                body.Margin = new Thickness(56, 0, 0, 0);
            content.Children.Add(badge);
        }

        var button = Ux.CardButton(content, testId, label, onClick, null, null, 1);
        // Tiles use half the look gap as margin on each side, so neighbouring tiles are a full gap
        // apart.
        button.Margin = new Thickness(tile ? Look.Gap / 2 : 4);
        if (tile)
        {
            button.Width = button.MinWidth = _tileW;
            button.Height = NavTileHeight;
        }
        else
        {
            button.SetResourceReference(FrameworkElement.MinHeightProperty, "Pos.Size.Target");
        }
        return button;
    }

    /// <summary>
    /// Items for which the one-argument IsDisabled is true get the stoplist label; any other item
    /// gets the off-schedule label.
    /// </summary>
    private static string DisabledLabel(CdnMenuItem item)
        => TakingScreen.IsDisabled(item)
            ? PosAppStrings.PosStoplist
            : PosAppStrings.ServiceMenuPeriodOffSchedule;
}
