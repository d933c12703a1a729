/*
 * Implements the rearrange mode of the order-taking screen, where staff reorder item buttons and
 * categories by tap, drag or keys. Item moves go through MoveTile, which updates the local order
 * at once and restarts an 800 ms timer. When the timer fires, FlushTileOrderAsync writes the order
 * to the location's settings, keeps it pending when offline, and retries when the network comes
 * back. Category order is built from layers: the saved settings order with pending on-disk edits
 * replayed, the workspace design order, and the device's own order when this user cannot publish.
 * Results are memoized by location, revision and reference, so unchanged inputs skip re-sorting.
 */
using System.Text.Json.Nodes;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using Garvora.Core.Support;
using Garvora.Orders.Hall;
using DravaTra.App.Ui;
using DravaTra.Catalog;
using DravaTra.Controller;
using DravaTra.Host;
using DravaTra.Service.Arrange;
using Garvora.UI.Theme;

namespace DravaTra.App.Screens;

public sealed partial class OrderTakingView
{
    // 버튼을 TAP/DRAG 로 옮기면 장소별 설정의 tileOrder 에 저장한다.
    private bool ArrangeTap(CdnMenuItem item)
    {
        // 옮기기가 켜졌고 버튼 배치 뷰일 때만 이동한다. 다른 뷰면 옮기기를 끈다.
        if (!_arrangeOn) return false;
        // The Layout check runs after the _arrangeOn check, so leaving the grid view turns
        // rearrange off on the next tap.
        if (Layout != PosLayout.Grid)
        {
            DisarmArrange();
            return false;
        }
        // The first tap picks an item, a second tap on the same item drops it, and a tap on any
        // other item moves the picked one there.
        if (_arrangePicked == null || _arrangePicked == item.Id)
        {
            // 잡힌 말이 없으면 잡기, 같은 말을 다시 누르면 놓기.
            _arrangePicked = _arrangePicked == null ? item.Id : null;
        }
        else
        {
            // The pick is cleared after the move, so the next tap starts a new pick.
            MoveTile(_arrangePicked, item.Id);
            _arrangePicked = null;
        }
        QueueRender();
        return true;
    }

    // 잡은 말을 누른 말 자리로 옮기고, 새 순서를 장소별 tileOrder 로 보낸다.
    private void MoveTile(string sourceId, string targetId)
    {
        // The tile order is stored per location, so nothing is moved or saved when there is no
        // current location.
        var loc = _ui.Location?.Id;
        if (loc is null) return;
        // The full current order is rebuilt from the categories and TileOrderNow before the move,
        // and a null result means the move could not be applied.
        var next = PosTileOrder.Move(PosTileOrder.OrderedAll(_ui.Categories, TileOrderNow()), sourceId, targetId);
        if (next is null) return;
        // _tileLocal holds the newest unsent order that later flushes send, and TilePending
        // records it so it survives until a save succeeds.
        _tileLocal = (loc, next);
        TilePending.Put(loc, next);
        // 빠른 연속 이동은 한 번만 보낸다 — 0.8초 텀.
        _tileOrderTimer ??= NewTileTimer();
        // Stopping before starting restarts the 800 ms wait, so a burst of moves sends only the
        // last order.
        _tileOrderTimer.Stop();
        _tileOrderTimer.Start();
    }

    private DispatcherTimer NewTileTimer()
    {
        // The timer runs on this view's dispatcher at Background priority, so the tick and flush
        // run on the UI thread.
        var t = new DispatcherTimer(DispatcherPriority.Background, Dispatcher)
        {
            Interval = TimeSpan.FromMilliseconds(800),
        };
        t.Tick += (_, _) =>
        {
            // Stopping inside the tick makes the timer fire once per burst of moves.
            t.Stop();
            _ = FlushTileOrderAsync();
        };
        return t;
    }

    // 지금 잡힌 순서를 설정에 보낸다.
    private async Task FlushTileOrderAsync()
    {
        // Returns when there is nothing to send or a save is still running, and the re-check at
        // the end picks up later changes.
        if (_tileLocal is not var (loc, next) || _tileSaving) return;
        // The local order is kept when offline, so the buttons stay where the user put them.
        if (!Session.Network.IsOnline())
        {
            // 되돌리지 않는다: 다시 온라인이 되면 보낸다.
            WireTileRetry(false);
            Session.ShowFlash(Kp.ArrangeOffline);
            return;
        }
        // _tileSaving is reset in finally, so a failed save does not block later flushes.
        _tileSaving = true;
        try
        {
            var owner = await Session.Auth.Sessions.CurrentOwnerIdAsync(Session.Life);
            var saved = await TileWriter.SaveAsync(
                PosViewSettingsRepository.LocationPath(owner, loc), loc, next, Session.Life);
            // Saved clears the pending entry and sends a settings-changed message naming only the
            // tileOrder section, with the new rev.
            if (saved.Kind == TileOrderSaveKind.Saved)
            {
                TilePending.Clear(loc);    // 보낸 배치, 지운다
                Session.SettingsLive.OnMessage("pos.settings.changed", new JsonObject
                {
                    ["file"] = "pos-settings", ["locationId"] = loc, ["rev"] = saved.Rev,
                    ["sections"] = new JsonArray("tileOrder"), ["by"] = "other",
                });
            }
            else if (saved.Kind is TileOrderSaveKind.LocalOnly or TileOrderSaveKind.LocalPending)
            {
                // The third argument false changes how TilePending records this order, apart from
                // the default Put used for offline and error results.
                TilePending.Put(loc, next, false);   // 로컬에만 저장됨
                Session.ShowFlash(Kp.ArrangeLocalOnly);
            }
            else
            {
                // Other results leave the order pending and hook the online event, so a reconnect
                // sends it again.
                TilePending.Put(loc, next);    // 온라인이 되면 다시 보낸다
                WireTileRetry(false);
                Session.ShowFlash(saved.Kind == TileOrderSaveKind.Offline
                    ? Kp.ArrangeOffline : Kp.TileOrderSaveError);
            }
        }
        catch (Exception ex) when (ex is not OperationCanceledException)
        {
            // Cancellation is not caught here, so a cancelled save skips the follow-up flush and
            // render below.
            Session.ShowFlash(Kp.TileOrderSaveError);
        }
        finally { _tileSaving = false; }
        // 보내는 도중 순서가 바뀌었으면 한 번 더 보낸다.
        if (_tileLocal is { } cur && !ReferenceEquals(cur.Item2, next))
        {
            // If the debounce timer is still waiting, its tick will flush, so a second flush is
            // not started here.
            if (_tileOrderTimer is not { IsEnabled: true })
                _ = FlushTileOrderAsync();
        }
        QueueRender();
    }

    private void WireTileRetry(bool retryNow)
    {
        // The flag keeps the online handler from being added more than once for this view.
        if (!_tileNetWired)
        {
            _tileNetWired = true;
            Session.Network.Online.Changed += online =>
            {
                if (!online) return;
                // The network event may come from another thread, so the flush is posted to the
                // dispatcher.
                Dispatcher.BeginInvoke(() =>
                {
                    // Only the location of the latest local order is retried, and only if
                    // TilePending.Retry reports something to send.
                    if (_tileLocal is var (loc, _) && TilePending.Retry(loc)) _ = FlushTileOrderAsync();
                });
            };
        }
        // With retryNow the flush is queued at Background priority, but only when the network is
        // already online.
        if (retryNow && Session.Network.IsOnline())
            Dispatcher.BeginInvoke(DispatcherPriority.Background, new Func<Task>(FlushTileOrderAsync));
    }

    // 옮기기가 켜졌을 때 버튼 맨 위에 뜨는 알림줄.
    private UIElement? ArrangeBanner()
    {
        // No banner is shown unless rearrange is on.
        if (!_arrangeOn) return null;
        var pickedId = _arrangePicked;
        // The picked id is looked up among the items of every category, and if it is missing the
        // generic hint is shown instead.
        var name = pickedId is null
            ? null
            : _ui.Categories.SelectMany(static c => c.Items).FirstOrDefault(i => i.Id == pickedId)?.Name;
        var text = name is null ? Kp.ArrangeHint : Kp.ArrangePicked.Replace("{name}", name, StringComparison.Ordinal);
        var label = Ux.Text("✥ " + text, "Garvora.Text.Body", null, true, true);
        label.SetResourceReference(TextBlock.ForegroundProperty, "Pos.InfoText");
        label.VerticalAlignment = VerticalAlignment.Center;
        var done = Ux.Button(Kp.Done, Ux.Id("pos-arrange-done"), () => DisarmArrange(), ButtonKind.Primary);
        var hint = new Border
        {
            Child = Ux.Column(0, Ux.Split(label, Ux.Row(CategoryResetButton(), done)), CategoryArrangeLine()),
            Margin = new Thickness(4),
        };
        hint.SetResourceReference(StyleProperty, "Pos.Banner.Info");
        // The banner text is passed to the group as well as shown in the label.
        return Ux.Group("pos-arrange-hint", hint, text);
    }

    /// <summary>
    /// Each render rebuilds the buttons, so these handlers are attached only while rearrange is on.
    /// </summary>
    private void WireArrange(Button b, CdnMenuItem item)
    {
        if (!_arrangeOn) return;
        if (_arrangePicked == item.Id)
        {
            // 잡힌 말은 강조 테두리로 보인다.
            b.SetResourceReference(Border.BorderBrushProperty, "Pos.Accent");
            b.BorderThickness = new Thickness(3);
            AutomationProperties.SetItemStatus(b, "picked");
        }
        // 옮기기: TAP 으로 잡고 놓기, DRAG 로 끌기. 옮기기가 꺼진 동안엔 움직이지 않는다.
        b.AllowDrop = true;
        // 옮기기 때는 이 말이 터치를 직접 받는다 — 끌어도 목록이 스크롤되지 않는다.
        TouchScrolling.SetOwnsTouch(b, true);
        PosTouch.SetHoldOff(b, true);
        // A press records the item and the start point, and a release clears it, so a move only
        // counts as a drag after a press on this same button.
        b.PreviewMouseLeftButtonDown += (_, e) => _dragFrom = (item.Id, e.GetPosition(b));
        b.PreviewMouseLeftButtonUp += (_, _) => _dragFrom = null;
        b.PreviewMouseMove += (_, e) =>
        {
            if (e.LeftButton != MouseButtonState.Pressed ||
                _dragFrom is not { } from || from.Item1 != item.Id) return;
            // 누른 채 조금 흔들리는 것은 끌기가 아니다.
            var moved = e.GetPosition(b) - from.Item2;
            // Each axis needs at least ArrangeDragSlop or the system drag distance, whichever is
            // larger, and a drag starts once either axis reaches its threshold.
            var horizontalSlop = Math.Max(ArrangeDragSlop, SystemParameters.MinimumHorizontalDragDistance);
            var verticalSlop = Math.Max(ArrangeDragSlop, SystemParameters.MinimumVerticalDragDistance);
            if (Math.Abs(moved.X) < horizontalSlop && Math.Abs(moved.Y) < verticalSlop) return;
            _dragFrom = null;
            // The earlier pick is saved so a drag that ends outside any button can restore it.
            _dragBefore = _arrangePicked;    // 되돌릴 자리
            _dragDropped = false;
            _arrangePicked = item.Id;        // 끌리는 동안 잡힌 말로 보여 준다
            var trace = $"drag from={item.Id} input={(e.StylusDevice is null ? "mouse" : "touch")}";
            DragDropEffects effect;
            // DoDragDrop blocks until the drag ends, and the Drop handler runs during it, so
            // _dragBefore and _dragDropped are still set there.
            try { effect = DragDrop.DoDragDrop(b, new DataObject(typeof(string), item.Id), DragDropEffects.Move); }
            finally
            {
                // 판 밖에 놓으면 잡기를 되돌린다.
                if (!_dragDropped && _arrangePicked == item.Id) _arrangePicked = _dragBefore;
                _dragBefore = null;
                // 끌기가 끝나면 마우스 잡기를 놓는다.
                if (b.IsMouseCaptured) b.ReleaseMouseCapture();
            }
            Session.Log.Info("pos.arrange",
                $"{trace} dropped={(_dragDropped ? 1 : 0)} effect={effect}");
            QueueRender();
        };
        // Only string data, the dragged item id, is accepted as a move.
        b.DragOver += (_, e) =>
        {
            e.Effects = e.Data.GetDataPresent(typeof(string)) ? DragDropEffects.Move : DragDropEffects.None;
            e.Handled = true;
            // 끌 때 가장자리에 닿으면 목록을 스크롤한다.
            if (_menuScroll is { IsVisible: true } scroll)
            {
                // Within ArrangeEdge of the top or bottom of the menu viewport, each DragOver
                // event scrolls by 16 units.
                var y = e.GetPosition(scroll).Y;
                if (y < ArrangeEdge) scroll.ScrollToVerticalOffset(scroll.VerticalOffset - 16);
                else if (y > scroll.ViewportHeight - ArrangeEdge)
                    scroll.ScrollToVerticalOffset(scroll.VerticalOffset + 16);
            }
        };
        b.Drop += (_, e) =>
        {
            e.Handled = true;
            // Data that is not a string id is ignored and does not count as a drop.
            if (e.Data.GetData(typeof(string)) is not string src) return;
            _dragDropped = true;
            e.Effects = DragDropEffects.Move;
            // The earlier pick is restored before ArrangeTap, so dropping on itself acts like a
            // tap: with no earlier pick it picks this item, with this item it unpicks, and with
            // another item it moves that item here.
            if (src == item.Id)
            {
                // 같은 말에 놓으면 옮김이 아니라 누름으로 본다.
                _arrangePicked = _dragBefore;
                ArrangeTap(item);
            }
            else
            {
                _arrangePicked = null;
                MoveTile(src, item.Id);
                QueueRender();
            }
        };
    }

    /// <summary>
    /// The local category order file is created lazily under the session data root and shared by
    /// CatSync and CatDisk.
    /// </summary>
    private PosCategoryOrderLocal CatLocal => _catLocal ??= new PosCategoryOrderLocal(
        System.IO.Path.Combine(Session.DataRoot, "category-order-local.json"));

    /// <summary>
    /// The writer reads the brand data bucket through a lambda each time it is used, not once when
    /// it is built.
    /// </summary>
    private PosCategoryOrderSync CatSync => _catSync ??= new PosCategoryOrderSync(
        new PosCategoryOrderWriter(
            Session.Storage,
            () => Session.Auth.Sessions.Brand.DataBucket,
            Session.SendCloudFrame),
        CatLocal);

    // 이 장소의 분류 순서를 설정에 저장할 수 있는지.
    private bool CatPublishes => _shell.Design.CanDesign();

    // 분류 순서의 로컬 디스크 몫 — (장소, rev) 가 같으면 캐시를 쓴다.
    private (IReadOnlyList<CategoryOrderChange> Pending, IReadOnlyDictionary<string, IReadOnlyList<string>> Own) CatDisk(
        string loc)
    {
        // The cache is keyed by location and _catRev, so bumping the revision forces a new read
        // from disk.
        if (_catDisk is { } cd && cd.Item1 == loc && cd.Item2 == _catRev) return (cd.Item3, cd.Item4);
        var pending = CatLocal.Edits(loc);
        var own = CatLocal.Own(loc);
        _catDisk = (loc, _catRev, pending, own);
        // Only the last location is remembered, so returning to a location after another one
        // checks it again.
        if (_catRetryChecked != loc)    // 걸린 변경의 재시도는 장소당 한 번만 건다
        {
            _catRetryChecked = loc;
            if (pending.Count > 0) WireCategoryRetry(true);
        }
        return (pending, own);
    }

    private IReadOnlyDictionary<string, IReadOnlyList<string>> CatPoint(TakingUi ui, string loc)
    {
        // _catHeld replaces the settings order only while the location and the settings object are
        // unchanged, checked by reference.
        var point = ui.View.CategoryOrder;   // 설정에 저장된 분류 순서
        if (_catHeld is { } h && (h.Item1 != loc || !ReferenceEquals(h.Item3, point))) _catHeld = null;
        var baseMap = _catHeld?.Item2 ?? point;
        var disk = CatDisk(loc);
        var result = baseMap;
        // Pending edits are replayed oldest first, and a Reset wipes all earlier ones: for
        // example, set A, then Reset, then set B leaves only B.
        foreach (var change in disk.Pending)
            result = change.Reset ? PosCategoryOrder.None : PosCategoryOrder.SetParent(result, change.Parent, change.Ids);
        return result;
    }

    // 장소 작업공간 디자인에 적힌 분류 순서.
    private static IReadOnlyDictionary<string, IReadOnlyList<string>> CatPlace(TakingUi ui)
        => PosCategoryOrder.Read(ui.View.Workspace.Workspace?.Design?["categoryOrder"]);

    // 분류 순서 층들. 장소가 없으면 null.
    private IReadOnlyList<IReadOnlyDictionary<string, IReadOnlyList<string>>>? CatLayers(TakingUi ui)
    {
        // Without a location there are no layers, and callers treat this as no reordering.
        var loc = ui.Location?.Id;
        if (loc is null) return null;
        // The device's own order is used as a layer only when this user cannot publish to
        // settings.
        var publishes = CatPublishes;
        return PosCategoryOrder.Layers(
            CatPoint(ui, loc), CatPlace(ui), publishes ? null : CatDisk(loc).Own, publishes);
    }

    private static string LayersKey(IReadOnlyList<IReadOnlyDictionary<string, IReadOnlyList<string>>> layers)
        => PosCategoryArrangeRules.Key(layers);

    // 분류 순서 층에 맞춰 분류를 다시 정렬한다. 층이 없으면 바탕(ui) 그대로.
    private TakingUi CategoryOrdered(TakingUi ui)
    {
        var layers = CatLayers(ui);
        // With no layer or no categories, the original ui object is returned unchanged.
        if (!PosCategoryOrder.AnyLayer(layers) || ui.Categories.Count == 0) return ui;
        var key = LayersKey(layers);
        // The memo matches only the same ui instance and the same layer key, so a new ui object
        // sorts again.
        if (_catMemo is var (bu, bk, bord) && ReferenceEquals(bu, ui) && bk == key) return bord;
        var result = PosCategoryArrangeRules.Order(ui, layers);
        _catMemo = (ui, key, result);
        return result;
    }

    // 잡힌 분류와 순서 층이 바뀌면 달라지는 키.
    private string CategoryArrangeKey()
    {
        var layers = CatLayers(_ui);
        // With no layers the key ends in an empty part, for example "c1|", so a change to either
        // the pick or the layers changes the key.
        return $"{_catPicked}|{(PosCategoryOrder.AnyLayer(layers) ? LayersKey(layers) : "")}";
    }

    // 분류 옮기기 상태를 비운다. flush 면 기다리던 저장을 바로 보낸다.
    private void ResetCategoryArrange(bool flush)
    {
        _catPicked = null;
        _catFocus = null;
        // The pending save is sent at once only if the category timer is still waiting, otherwise
        // there is nothing queued.
        if (flush && _catTimer is { IsEnabled: true })
        {
            _catTimer.Stop();
            _ = FlushCategoryOrderAsync();
        }
    }

    // 분류 옮기기 키: 위/왼쪽은 앞, 아래/오른쪽은 뒤, Home, End.
    private static CategoryMoveKind? KeyMove(Key key) => key switch
    {
        Key.Up or Key.Left => CategoryMoveKind.Up,
        Key.Down or Key.Right => CategoryMoveKind.Down,
        Key.Home => CategoryMoveKind.Top,
        Key.End => CategoryMoveKind.Reset,
        _ => null,
    };

    // 잡힌 분류가 있을 때 옮기기 키를 처리했으면 true.
    private bool CategoryArrangeKey(Key key, IInputElement focused)
    {
        // A focused TextBox keeps its arrow, Home and End keys, and keys are taken only while a
        // category is picked.
        if (_arrangeOn && _catPicked is { } keyPicked && focused is not TextBox && KeyMove(key) is { } keyMove)
        {
            // The moved category is kept as the focus target after the render.
            _catFocus = keyPicked;
            MoveCategory(keyPicked, keyMove, 0);
            QueueRender();
            return true;
        }
        return false;
    }

    // 디자인 화면용 메뉴 영역. place 가 있으면 그 장소 순서로 정렬한다.
    private TakingMenuArea DesignArea(IReadOnlyDictionary<string, IReadOnlyList<string>>? place = null)
    {
        var ui = _ui;
        // A given place order replaces the workspace design layer and skips the memo, while the
        // default path goes through the memoized CategoryOrdered.
        if (place is not null && ui.Location?.Id is { } loc)
        {
            var publishes = CatPublishes;
            ui = PosCategoryArrangeRules.Order(ui, PosCategoryOrder.Layers(
                CatPoint(ui, loc), place, publishes ? null : CatDisk(loc).Own, publishes));
        }
        else
        {
            ui = CategoryOrdered(ui);
        }
        return TakingScreen.Compute(ui, NavMode, _activeCatId, _subtree, _query, SearchIndex());
    }

    internal DesignCategoryLevelInfo DesignCategoryLevel(string parent, JsonNode? placeOrder)
    {
        var place = PosCategoryOrder.Read(placeOrder);
        var area = DesignArea(place);
        // An empty parent is the root, which has no trail.
        IReadOnlyList<CdnCategory> trail = parent.Length != 0 ? area.Nav.Trail(area.Tree, parent) : [];
        // The last value reports whether the place order has its own entry for this parent.
        return new DesignCategoryLevelInfo(area.Nav.Children(parent), trail, place.ContainsKey(parent));
    }

    internal bool DesignCategoryHasKids(string id) => DesignArea().Nav.Children(id).Count > 0;

    internal string DesignCategoryParent(string id) => DesignArea().Tree.ParentOrRoot(id);

    // 키보드 포커스가 잡기 단추에 있으면 그 분류를 기억한다.
    private void RememberCategoryFocus()
    {
        if (!_arrangeOn) return;
        // The id is taken from the focused button's tag after the GripTag prefix, and other
        // focused elements leave _catFocus unchanged.
        if (Keyboard.FocusedElement is not Button b) return;
        if (b.Tag is string tag && tag.StartsWith(GripTag, StringComparison.Ordinal))
            _catFocus = tag[GripTag.Length..];
    }

    // 잡힌 분류를 놓는다. 잡힌 것이 있었으면 true.
    private bool UnpickCategory()
    {
        // Returns false when nothing is picked, so callers can let the key or tap go on to other
        // handlers.
        if (!_arrangeOn || _catPicked == null) return false;
        _catPicked = null;
        QueueRender();
        return true;
    }

    // 분류 이름·부모·형제.
    private string CategoryName(string id)
        => _area?.Nav.ById.GetValueOrDefault(id)?.Name
            ?? _ui.CategoryNodes.Concat(_ui.Categories).FirstOrDefault(c => c.Id == id)?.Name ?? id;
    /// <summary>
    /// Without a computed menu area the parent is reported as root and the siblings list is empty.
    /// </summary>
    private string CategoryParent(string id) => _area?.Tree.ParentOrRoot(id) ?? "";
    private IReadOnlyList<string> CategorySiblings(string parent)
        => _area is { } area ? PosCategoryArrangeRules.Siblings(area, parent) : [];

    // 잡힌 분류를 누른 분류 자리로 옮긴다.
    private bool CategoryArrangeTap(string id)
    {
        // When this returns false, the picked category is kept and GripTap picks the tapped
        // category instead.
        if (!_arrangeOn || _catPicked is not { } picked) return false;
        if (picked == id)
        {
            _catPicked = null;    // 같은 분류를 다시 누르면 놓는다
            QueueRender();
            return true;
        }
        // If no menu area exists or PlaceAt finds no position, the pick is kept and false is
        // returned.
        if (_area is not { } area || PosCategoryArrangeRules.PlaceAt(area, picked, id) is not { } idx) return false;
        _catPicked = null;
        MoveCategory(picked, CategoryMoveKind.Set, idx);
        return true;
    }

    // 잡기 단추: 잡힌 것이 없으면 잡고, 있으면 그 자리로 옮긴다. 옮길 수 없으면 누른 분류를 새로 잡는다.
    private void GripTap(string id)
    {
        // When rearrange is off, CategoryArrangeTap returns false, so this still picks the tapped
        // category.
        if (_catPicked == null) { _catPicked = id; _catFocus = id; QueueRender(); return; }
        if (!CategoryArrangeTap(id)) { _catPicked = id; _catFocus = id; QueueRender(); }
    }
}
