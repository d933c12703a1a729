using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Automation;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using Garvora.Orders.Hall;
using DravaTra.App.Session;
using DravaTra.App.Ui;
using DravaTra.Catalog;
using DravaTra.Controller;
using DravaTra.Host;
using DravaTra.Taking;
using static DravaTra.App.Strings.PosAppStrings;

namespace DravaTra.App.Screens;

public sealed partial class OrderTakingView : UserControl
{
    /// <summary>The dish the green search border would add next: the picked candidate, else the first one; `null` when there are no candidates.</summary>
    CdnMenuItem SearchPickItem()
    {
        var results = SearchCandidates();
        // The fallback covers both no pick and a pick that the current query no longer matches, so
        // Enter still adds the top result.
        return results.FirstOrDefault(i => i.Id == _searchPick) ?? results.FirstOrDefault();
    }

    /// <summary>Move the green pick border ±1 along the result list. Returns false when no steering applies.</summary>
    bool MoveSearchPick(int delta)
    {
        FlushSearch(); // read the candidates computed from what the cashier has already typed
        if (!SearchActive)
            return false;
        var results = SearchCandidates();
        if (results.Count == 0)
            return false;
        int at = results.FindIndex(i => i.Id == _searchPick);
        // A missing or stale pick lands on the first candidate and ignores the delta. Otherwise
        // the move clamps without wrapping: with 3 results, index 2 plus 1 stays at 2, and index 0
        // minus 1 stays at 0.
        at = at < 0 ? 0 : Math.Clamp(at + delta, 0, results.Count - 1);
        SetSearchPick(results[at].Id);
        return true;
    }

    /// <summary>Move the green border to another candidate and scroll its first visible instance into view.</summary>
    void SetSearchPick(string id)
    {
        // The old border is cleared before `_searchPick` is overwritten, because the old id is
        // only reachable through it.
        if (_searchPick is { } previous && _pickTargets.TryGetValue(previous, out var old))
            foreach (var element in old)
                MarkPick(element, false);
        _searchPick = id;
        // The id is kept even when no element shows it yet. `WireSearchPick` marks it once its
        // boxes are rendered.
        if (!_pickTargets.TryGetValue(id, out var now))
            return;
        foreach (var element in now)
            MarkPick(element, true);
        // Only the first visible instance is scrolled to, so the grid does not jump between
        // several copies of one dish.
        if (now.FirstOrDefault(element => element.IsVisible) is { } visible)
            visible.BringIntoView(); // a move to an off-grid instance leaves the grid where it was
    }

    /// <summary>Tap-take the green-bordered dish (Enter), then re-focus the barcode box. False when nothing is picked.</summary>
    bool TakeSearchPick()
    {
        if (SearchPickItem() is not { } item)
            return false;
        TapItem(item); // the add trigger, exactly as a tap on the dish's box
        if (_search.Text.Length > 0)
            _search.Text = ""; // re-arm the barcode: the next scan's first key is the box's start signal again
        // Focus is deferred until the current input handling returns. Sheet and visibility are
        // checked at that later moment, so a sheet opened by the tap keeps its focus.
        _ = Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Input, () =>
        {
            if (!_shell.HasSheets && _search.IsVisible)
                _ = _search.Focus();
        });
        return true;
    }

    /// <summary>Register a keyboard-highlight target while a search is active. No-op outside search or while arranging, so rendering stays as it was for ordinary taking.</summary>
    void WireSearchPick(Control b, CdnMenuItem item)
    {
        if (!SearchActive || _arrangeOn)
            return;
        // One dish can appear in several boxes, so each id keeps a list of targets.
        if (!_pickTargets.TryGetValue(item.Id, out var list))
            _pickTargets[item.Id] = list = [];
        list.Add(b);
        // Rebuilds create new elements, so the current pick's border is reapplied as each one is
        // registered.
        if (item.Id == _searchPick)
            MarkPick(b, true);
    }

    /// <summary>Pick border: a 3 px accent border and the `search-pick` help text on the picked candidate; both cleared otherwise. Background stays untouched.</summary>
    static void MarkPick(Control b, bool on)
    {
        if (on)
        {
            b.SetResourceReference(Control.BorderBrushProperty, "Pos.Accent");
            b.BorderThickness = new Thickness(3);
        }
        else
        {
            // Clearing, rather than setting a value, hands brush and thickness back to the style.
            b.ClearValue(Control.BorderBrushProperty);
            b.ClearValue(Control.BorderThicknessProperty);
        }
        AutomationProperties.SetHelpText(b, on ? "search-pick" : "");
    }

    /// <summary>Shared select path for the category chips — closes a quick tab, then rebuilds both panels.</summary>
    void SelectCategory(string id, bool subtree)
    {
        QuickTabClosedByCategory();
        _activeCatId = id;
        // The root id "" never carries the subtree flag.
        _subtree = subtree && id != "";
        RenderTop();
        RenderMenu();
    }

    /// <summary>Search index for dish-card catalogs (null otherwise); cached against the Ui's category list so quick taps don't rebuild it.</summary>
    IReadOnlyDictionary<string, string> SearchIndex()
    {
        if (!O.DishCard)
            return null;
        // The cached index is reused only while `_ui.Categories` is the very same list instance.
        // Any new list rebuilds it.
        if (_searchIndex is { } cache && ReferenceEquals(cache.Tree, _ui.Categories))
            return cache.Index;
        var index = TakingScreen.SearchIndex(_ui, true);
        _searchIndex = (_ui.Categories, index);
        return index;
    }

    void RenderTop()
    {
        RememberCategoryFocus();
        _area = Arranged(TakingScreen.Compute(CategoryOrdered(_ui), NavMode, _activeCatId, _subtree, _query, SearchIndex()));
        // `Compute` may adjust the requested category and subtree flag. They are written back so
        // the next render starts from its result.
        _activeCatId = _area.ActiveId;
        _subtree = _area.SubtreeOn;
        var column = new StackPanel { Margin = new Thickness(8, 4, 8, 0) };
        if (TrainingBanner() is { } training) column.Children.Add(training);
        if (MenuTopRow() is { } topRow) column.Children.Add(topRow);
        if (FunctionPad("aboveCatalog") is { } topPad) column.Children.Add(topPad);
        if (ItemInfoBanner() is { } infoBanner) column.Children.Add(infoBanner);
        if (ArrangeBanner() is { } banner) column.Children.Add(banner);
        if (TablePickerOn && !TableAsButton && !TicketHeaderInTicket) column.Children.Add(TablePicker());
        if (TabNameOn && !WebTicketOrder) column.Children.Add(TabNameField());
        if (TakingScreen.OrderTypeOn(_ui, O)) column.Children.Add(OrderTypePicker());
        if (PreorderBanner() is { } preorder) column.Children.Add(preorder);
        if (StaleBanner() is { } stale) column.Children.Add(stale);
        if (ForeignBanner() is { } foreign) column.Children.Add(foreign);
        if (TakingScreen.GuestCountOn(_ui, O, ServiceMode) | TakingScreen.GuestBarOn(_ui, O, ServiceMode) && !TicketHeaderInTicket) column.Children.Add(GuestControls(TakingScreen.GuestCountOn(_ui, O, ServiceMode), TakingScreen.GuestBarOn(_ui, O, ServiceMode) ? _ui.GuestBarCount : 0));
        if (Scr.Shows("search") && !SearchInPanel && (_searchOpen || O.SearchAlwaysVisible))
        {
            // The one search box moves here from wherever it was last mounted;
            // a focused box gets its focus and caret back after the rebuild.
            var box = SearchBox;
            // The caret is saved before the box leaves the tree, because removing it drops
            // keyboard focus.
            if (_search.IsKeyboardFocused)
                _searchRefocus = _search.CaretIndex;
            // An element can have only one logical parent, so the box must leave its old panel
            // before `Add`, which would otherwise throw.
            if (box.Parent is Panel search)
                search.Children.Remove(box);
            box.HorizontalAlignment = HorizontalAlignment.Stretch;
            box.Margin = new Thickness(4);
            column.Children.Add(box);
        }
        if (_area.ShowTrail) column.Children.Add(TrailBar(_area));
        List<(string Id, UIElement Element)> candidates = new(2);
        if ((TakingMenuPanel.Shows(_ui.View, Scr, "categoryStrip") ? _area.Strip : CategoryStripKind.None) switch
        {
            CategoryStripKind.Flat => FlatStrip(_area.FlatCategoryId),
            CategoryStripKind.Level => LevelStrip(_area),
            _ => null,
        } is { } strip) candidates.Add(("categoryStrip", strip));
        if (QuickMenuRow() is { } quickMenu) candidates.Add(("quickMenu", quickMenu));
        // Strip and quick menu are added in the order `Arrange` returns. Any id it returns must be
        // one of the collected candidates.
        foreach (var id in PosScreenBlocks.Arrange(Scr, candidates.Select(c => c.Id)))
            column.Children.Add(candidates.First(c => c.Id == id).Element);
        if (FunctionPad("belowCategories") is { } categoryPad) column.Children.Add(categoryPad);
        if (_ui.Error is { } error)
        {
            var errorText = DangerText(error, "Pos.Text.Body");
            errorText.Margin = new Thickness(4, 4, 4, 2);
            column.Children.Add(errorText);
        }
        // Unsent draft lines: a notice with a retry button.
        if (_ui.UnsentCount > 0 && !_ui.Submitting)
        {
            var cue = DangerText(PosTakingDraftUnsent(_ui.UnsentCount), "Pos.Text.Body");
            cue.VerticalAlignment = VerticalAlignment.Center;
            var retry = Ux.Button(PosTakingRetry, Ux.Id("pos-draft-retry"), Submit, ButtonKind.Normal, true);
            column.Children.Add(Ux.Split(Ux.Group("pos-draft-unsent", cue, cue.Text), retry));
        }
        if (_ui.MenuCachedAtMs is { } cachedAt)
        {
            // A time of zero or less counts as unknown. Otherwise the local clock time is shown as
            // `HH:mm`, for example 14:05.
            var when = cachedAt <= 0
                ? PosTakingMenuFromCacheNoTime
                : PosTakingMenuFromCache(DateTimeOffset.FromUnixTimeMilliseconds(cachedAt).ToLocalTime().ToString("HH:mm", CultureInfo.InvariantCulture));
            var line = Ux.Caption(when);
            line.Margin = new Thickness(4, 2, 4, 2);
            column.Children.Add(Ux.Group("pos-menu-cached", line, when));
        }
        _top.Content = column;
        // Numpad dock content.
        _menuNumpad.Content = NumpadBlock("menuBlocks");
        // Focus returns only after `_top.Content` is set, once the box is back in the tree.
        if (_searchRefocus is { } refocus)
        {
            _searchRefocus = null;
            _ = _search.Focus();
            // For example, a saved caret of 7 against text now 4 long lands at 4.
            _search.CaretIndex = Math.Min(refocus, (_search.Text ?? "").Length); // the caret never sits past the text's end
        }
    }

    /// <summary>
    /// Vertical scrolling is disabled so the row stays on one line. Touch panning is horizontal
    /// only.
    /// </summary>
    static ScrollViewer HScroll(UIElement content) => new()
    {
        Content = content,
        HorizontalScrollBarVisibility = ScrollBarVisibility.Auto,
        VerticalScrollBarVisibility = ScrollBarVisibility.Disabled,
        PanningMode = PanningMode.HorizontalOnly,
        Margin = new Thickness(0, 2, 0, 2),
    };

    UIElement TablePicker()
    {
        // The no-table chip is selected exactly when no table is set.
        var row = Ux.Row(Ux.Chip(PosNoTable, _ui.Table is null, null,
            () => Ctl.SelectTable(null)));
        var open = Ctl.OpenBills(_ui.Location?.Id);
        foreach (var t in _ui.AvailableTables)
        {
            var busy = PosTableChips.BusyBill(open, t);
            row.Children.Add(Ux.Chip(PosTableChips.Label(t, busy, v => Ux.Price(v, _ui.Currency)),
                _ui.Table?.Id == t.Id, "pos-table-chip-" + t.Id,
                // A busy table's chip opens its bill when `OpensBill` says so; otherwise it selects the table.
                () =>
                {
                    if (PosTableChips.OpensBill(busy, _ui.Lines.Count, _ui.TargetOrder is not null))
                        _taking.OpenOrder(busy!);
                    else
                        Ctl.SelectTable(t);
                }));
        }
        return HScroll(row);
    }

    /// <summary>Guest count −/+ and/or the per-guest chip bar, on one row.</summary>
    UIElement GuestControls(bool showCount, int barCount)
    {
        var bar = Ux.Row();
        if (showCount)
        {
            var number = _ui.Guests;
            var minus = Ux.Button("−", Ux.Id("pos-guest-minus"),
                () => Ctl.SetGuests(TakingScreen.GuestsMinus(_ui.Guests)), ButtonKind.Normal, number > 0);
            AutomationName(minus, PosTakingGuestsFewer);
            minus.MinWidth = ArrangeEdge;
            var plus = Ux.Button("+", Ux.Id("pos-guest-plus"),
                () => Ctl.SetGuests(TakingScreen.GuestsPlus(_ui.Guests)), ButtonKind.Normal, (number ?? 0) < 99);
            AutomationName(plus, PosTakingGuestsMore);
            plus.MinWidth = ArrangeEdge;
            // An unset count shows a dash instead of a number.
            var count = Ux.Text(PosTakingGuestsLabel(number?.ToString(CultureInfo.InvariantCulture) ?? "—"), "Garvora.Text.Body", null, true, true);
            count.VerticalAlignment = VerticalAlignment.Center;
            count.Margin = new Thickness(ArrangeDragSlop, 0, ArrangeDragSlop, 0);
            var controls = new Border { Padding = new Thickness(2), Margin = new Thickness(0, 0, 8, 0), Child = Ux.Row(minus, count, plus) };
            controls.SetResourceReference(Border.BackgroundProperty, "Pos.BgSurfaceAlt");
            controls.SetResourceReference(Border.BorderBrushProperty, "Pos.Border");
            controls.SetResourceReference(Border.BorderThicknessProperty, "Pos.BorderThickness");
            controls.SetResourceReference(Border.CornerRadiusProperty, "Pos.Focus.RadiusMd");
            _ = bar.Children.Add(Ux.Group("pos-guest-count", controls, count.Text));
        }
        // The per-guest bar appears only for two or more guests. Guest 0 is the all chip.
        if (barCount >= 2)
        {
            var pills = Ux.Row(Ux.Chip(PosTakingGuestAll, _ui.ActiveGuestNo == 0, Ux.Id("pos-guest-chip-0"),
                () => Ctl.SelectGuest(0)));
            for (int g = 1; g <= barCount; g++)
            {
                // The loop variable is copied because all iterations share one `g`. Without the
                // copy every chip would select `barCount + 1`.
                int guest = g;
                var pill = Ux.Chip(PosTakingGuestChip(guest), _ui.ActiveGuestNo == guest, Ux.Id($"pos-guest-chip-{guest}"),
                    () => Ctl.SelectGuest(guest));
                pill.MinHeight = ArrangeEdge;
                _ = pills.Children.Add(pill);
            }
            _ = bar.Children.Add(Ux.Group("pos-guest-bar", HScroll(pills)));
            var bill = Ux.Chip("🔍 " + ServiceGuestBill, false, Ux.Id("pos-guest-bill"), () => _ = ShowGuestBillAsync());
            bill.MinHeight = ArrangeEdge;
            // A guest bill needs a specific guest, so it is disabled while all is selected.
            bill.IsEnabled = _ui.ActiveGuestNo > 0;
            bill.Margin = new Thickness(8, 0, 0, 0);
            _ = bar.Children.Add(bill);
        }
        return bar;
    }

    static void AutomationName(DependencyObject element, string name) => AutomationProperties.SetName(element, name);

    UIElement FlatStrip(string selectedId)
    {
        var row = Ux.Row();
        QuickStripChips(row);
        _ = row.Children.Add(Ux.Chip(PosAllCategories, selectedId is null, Ux.Id("pos-cat-all"), () => SelectCategory("", false)));
        foreach (var c in CategoryOrdered(_ui).Categories)
        {
            var id = c.Id;
            AddCategoryChip(row, id, c.Name, Ux.Chip(c.Name, selectedId == id, Ux.Id("pos-cat-" + c.Id),
                () =>
                {
                    // In arrange mode the tap is consumed and the category stays as it is.
                    if (CategoryArrangeTap(id)) return;
                    // Tapping the selected chip again clears the choice back to all.
                    SelectCategory(selectedId == id ? "" : id, false);
                }));
        }
        return HScroll(row);
    }

    /// <summary>Category band (`pos-category-strip`): below the root an up button and crumb chips for the level's chain, then the all chip and the level's child chips.</summary>
    UIElement LevelStrip(TakingMenuArea a)
    {
        var levelId = a.Nav.LevelIdFor(a.Tree, a.ActiveId);
        var row = Ux.Row();
        QuickStripChips(row);
        // At the root level "", neither the up button nor crumbs are shown.
        if (levelId != "")
        {
            var up = TakingScreen.StripUp(a);
            _ = row.Children.Add(StripButton("\uE72B", PosCategoryNavBack, Ux.Id("pos-category-strip-up"), () => SelectCategory(up, false)));
            foreach (var crumb in a.Nav.Trail(a.Tree, levelId))
            {
                var id = crumb.Id;
                _ = row.Children.Add(Ux.Chip(crumb.Name, a.ActiveId == id && !a.SubtreeOn, Ux.Id("pos-category-crumb-" + crumb.Id), () => SelectCategory(id, false)));
            }
        }
        bool atRoot = levelId == "";
        // At the root this chip selects everything. Below it, it shows the current level's whole
        // subtree.
        _ = row.Children.Add(Ux.Chip(atRoot ? PosAllCategories : PosCategoryNavAll, atRoot ? a.ActiveId == "" : a.SubtreeOn,
            Ux.Id("pos-cat-all"), () => SelectCategory(atRoot ? "" : levelId, !atRoot)));
        foreach (var c in a.Nav.Children(levelId))
        {
            var id = c.Id;
            // The trailing arrow marks chips that lead to a deeper level.
            AddCategoryChip(row, id, c.Name, Ux.Chip(a.Nav.HasChildren(id) ? c.Name + " ›" : c.Name, a.ActiveId == id && !a.SubtreeOn,
                Ux.Id("pos-cat-" + c.Id), () =>
                {
                    if (CategoryArrangeTap(id)) return;
                    SelectCategory(id, false);
                }));
        }
        return Ux.Group("pos-category-strip", HScroll(row));
    }

    /// <summary>The trail bar: up, back to root, the crumb chips (the active one selected unless the subtree is shown), and a selected subtree chip while it is.</summary>
    UIElement TrailBar(TakingMenuArea a)
    {
        var area = a;
        var row = Ux.Row(
            StripButton("\uE72B", PosCategoryNavBack, Ux.Id("pos-category-trail-up"),
                () => { var (id, subtree) = TakingScreen.DrillUp(area); SelectCategory(id, subtree); }),
            Ux.Chip(PosAllCategories, false, Ux.Id("pos-category-trail-root"), () => SelectCategory("", false)));
        foreach (var c in a.Nav.Trail(a.Tree, a.ActiveId))
        {
            var id = c.Id;
            _ = row.Children.Add(Ux.Chip(c.Name, a.ActiveId == id && !a.SubtreeOn, Ux.Id("pos-category-crumb-" + c.Id), () => SelectCategory(id, false)));
        }
        if (a.SubtreeOn)
            _ = row.Children.Add(Ux.Chip(PosCategoryNavAll, true, Ux.Id("pos-category-trail-subtree"), () => { }));
        return Ux.Group("pos-category-trail", HScroll(row));
    }

    /// <summary>A category-strip icon button (up/back) at chip height.</summary>
    static Button StripButton(string label, string name, string testId, Action onClick)
    {
        var button = Ux.IconButton(label, name, testId, onClick);
        button.SetResourceReference(FrameworkElement.MinHeightProperty, "Pos.Size.Chip");
        button.Margin = new Thickness(0, 0, 6, 6);
        return button;
    }
}
