/*
 * Builds parts of the order-taking screen: one-tap favourite buttons, the tab-name box, the
 * pre-order and stale-bill warning banners, and the order-type picker. Most builders create new
 * elements from _ui state on each render and route user actions through Ctl. The tab-name box is
 * the exception: it is created once, kept in _tabName, and moved to its new parent on every
 * render. The stale-bill banner shares _staleHiddenKey with its hide button, and QueueRender
 * redraws the screen after a hide or after an order change while the banner is enabled.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using System.Windows.Threading;
using DravaTra.App.Strings;
using DravaTra.Catalog;
using DravaTra.App.Session;
using DravaTra.Controller;
using DravaTra.Host;
using DravaTra.Service.QuickMenu;
using DravaTra.Taking;
using DravaTra.App.Ui;
using DravaTra.OrderLifecycle;
using Garvora.Orders.Hall;
using Garvora.Orders.State;
using Garvora.Core.Models;
using CdnMenuItem = Garvora.Orders.Hall.CdnMenuItem;
using DravaTra;
using Garvora.UI.Controls;
using WpfPanel = System.Windows.Controls.Panel;

namespace DravaTra.App.Screens;

using static System.Windows.Controls.DockPanel;
using Host = DravaTra.Host.TakingScreen;

public sealed partial class OrderTakingView
{
    // A favourite is an order line, not an item — ordered in one tap.
    System.Windows.Controls.Button QuickTileCard(
        PosFavoriteItem f,
        bool tile) // hall tile vs. menu row
    {
        var item = f.Item;
        var card = f.Tile;
        var quickTexts = PosQuickTileFaceTexts.ForLocale(Session.Locale);
        // A stopped favourite shows the stop badge and its button is disabled.
        var stopped = !f.Available || Host.IsDisabled(item, _ui);
        var content = new StackPanel();
        content.Children.Add(Ux.Text("★ " + f.Title, "Pos.Text.Body", bold: true, wrap: true));
        if (f.Subtitle.Length > 0) content.Children.Add(Ux.Caption(f.Subtitle));
        if (Look.ShowPrices)
        {
            // Extras returns the added price and whether any extra is priced; when one is, the
            // total is shown as a "from" price. For example, price 4.00 plus extras 1.50 at
            // quantity 2 gives 11.00.
            var (extras, pricedExtra) = PosQuickTiles.Extras(item, card);
            var lineTotal = Ux.Price((item.Price + extras) * card.Quantity, _ui.Currency);
            content.Children.Add(Ux.Text(
                pricedExtra ? PosQuickTileFaceTexts.Fill(quickTexts.PriceFrom, "price", lineTotal) : lineTotal,
                "Pos.Text.Price"));
        }
        if (stopped) content.Children.Add(DangerText(quickTexts.StopBadge, "Pos.Text.Body"));

        UIElement face = content;
        // The quantity badge appears only above 1; the Grid lays it over the top-right corner of
        // the content.
        if (card.Quantity > 1)
        {
            var qtyBadge = new Border
            {
                Child = Ux.Text(
                    "×" + card.Quantity.ToString(CultureInfo.CurrentCulture), "Garvora.Text.Body"),
                HorizontalAlignment = HorizontalAlignment.Right,
                VerticalAlignment = VerticalAlignment.Top
            };
            qtyBadge.SetResourceReference(FrameworkElement.StyleProperty, "Pos.Badge");
            AutomationProperties.SetAutomationId(
                qtyBadge, "pos-quick-tile-qty-" + f.TileId);
            face = new Grid { Children = { content, qtyBadge } };
        }
        // Used for both the tooltip and the automation name.
        var name = f.Subtitle.Length > 0 ? f.Title + " · " + f.Subtitle : f.Title;
        var tileId = f.TileId;
        var b = new System.Windows.Controls.Button
        {
            Content = face,
            Margin = new Thickness(
                tile ? Look.Gap / 2 : 0, tile ? Look.Gap / 2 : 2,
                tile ? Look.Gap / 2 : 0, tile ? Look.Gap / 2 : 2)
        };
        if (tile)
        {
            b.Width = _tileW;
            b.MinWidth = _tileW;
        }
        else
        {
            b.HorizontalContentAlignment = HorizontalAlignment.Stretch;
        }
        if (tile)
        {
            b.SetResourceReference(FrameworkElement.StyleProperty, "Pos.Button.Tile");
        }
        b.SetResourceReference(FrameworkElement.MinHeightProperty, "Pos.Size.Chip");
        // Also disabled while _arrangeOn is set, so taps do nothing during arranging.
        b.IsEnabled = !stopped && !_arrangeOn;
        b.Click += (_, _) => TapQuickTile(item, tileId);
        var key = "qt-" + tileId;
        AutomationProperties.SetAutomationId(
            b, Ux.Id("pos-quick-menu-item-" + key));
        AutomationProperties.SetName(
            b, PosQuickTileFaceTexts.Fill(quickTexts.TileAria, "name", name));
        b.ToolTip = name;
        return b;
    }

    bool TabNameOn => ServiceMode == PosServiceMode.Table && _ui.Table != null;

    UIElement TabNameField()
    {
        // Created once, so the TextChanged handler is attached only once across renders.
        if (_tabName == null)
        {
            _tabName = Ux.Input(Ux.Id("pos-hall-tab-name-input"),
                PosAppStrings.ServiceTabNamePlaceholder, "", kind: null, width: 60);
            _tabName.TextChanged += (_, _) =>
            {
                // While state is copied into the box, the flag stops that change from being sent
                // back to Ctl. Empty text clears the tab name to null.
                if (_syncingTab) return;
                Ctl.SetTabName(_tabName.Text.Length > 0 ? _tabName.Text : null);
            };
        }
        var box = _tabName;
        // Rebind from state, but never rewrite a box that holds keyboard focus.
        var want = _ui.TabName ?? "";
        // Read before re-parenting; if the box had focus, focus is given back once it is placed
        // again.
        var hadFocus = box.IsKeyboardFocusWithin;
        if (!hadFocus && box.Text != want)
        {
            _syncingTab = true;
            box.Text = want;
            _syncingTab = false;
        }
        // Detach from the previous parent before re-parenting.
        if (box.Parent is WpfPanel oldParent) oldParent.Children.Remove(box);
        box.HorizontalAlignment = HorizontalAlignment.Stretch;
        box.Margin = new Thickness(4, 2, 4, 2);
        // Queued at Input priority so Focus runs after the box is in its new place.
        if (hadFocus) Dispatcher.BeginInvoke(DispatcherPriority.Input, new Func<bool>(() => box.Focus()));
        return box;
    }

    // The reservation the order was created from: save sends the
    // pre-order, release drops it.
    UIElement? PreorderBanner()
    {
        // Returns null, so no banner shows, when the banner is not visible or no pre-order is set.
        if (!ReservationPreorder.BannerVisible(_ui) || _ui.Preorder is not { } p) return null;
        var who = string.IsNullOrWhiteSpace(p.Reservation.Name) ? "—" : p.Reservation.Name;
        // The order's scheduled time, when present, takes precedence over the reservation start; a
        // null result picks the heading without a time.
        var time = ReservationPreorder.BannerTime(
            _ui.ScheduledFor ?? p.Reservation.Start,
            DateTimeOffset.Now, TimeZoneInfo.Local);
        var head = time is null
            ? PosAppStrings.PreorderBannerNoTime(who)
            : PosAppStrings.PreorderBanner(who, time);
        var stack = new StackPanel();
        stack.Children.Add(
            Toned(Ux.Text(head, "Garvora.Text.Body", bold: true, wrap: true),
                "Pos.WarningText"));
        var buttons = new List<System.Windows.Controls.Button>();
        // Save is offered only for a new order, meaning no target order, that already has lines.
        if (_ui.TargetOrder == null && _ui.Lines.Count > 0)
        {
            buttons.Add(Ux.Button(
                PosAppStrings.PreorderSave, Ux.Id("pos-preorder-save"),
                SavePreorder, ButtonKind.Primary, enabled: !_ui.Submitting));
        }
        if (_ui.PreorderCanRelease)
        {
            buttons.Add(Ux.Button(
                PosAppStrings.PreorderRelease, Ux.Id("pos-preorder-release"),
                () => Ctl.ReleasePreorder(false), ButtonKind.Normal, enabled: !_ui.Submitting));
        }
        if (buttons.Count > 0)
        {
            // Only buttons after the first get a left margin, so the first lines up with the
            // heading.
            for (var i = 1; i < buttons.Count; i++)
                buttons[i].Margin = new Thickness(6, 0, 0, 0);
            var row = Ux.Row(buttons.ToArray());
            row.Margin = new Thickness(0, 6, 0, 0);
            stack.Children.Add(row);
        }
        var banner = new Border
        {
            Child = stack,
            Margin = new Thickness(4, 4, 4, 2)
        };
        banner.SetResourceReference(FrameworkElement.StyleProperty, "Pos.Banner.Warning");
        return Ux.Group("pos-preorder-banner", banner, head);
    }

    async void SavePreorder()
    {
        // The saved flash appears only when the submit returns an order id.
        if ((await Ctl.SubmitTicketAsync(Session.Life, false, false)).OrderId != null)
            Session.ShowFlash(PosAppStrings.PreorderSaved);
    }

    // Bills at this location left open past the stale threshold: shown,
    // never acted on. Hiding holds until the set of stale bills changes.
    UIElement? StaleBanner()
    {
        var hours = _ui.View.StaleBillHours;
        // A threshold of zero or less turns the banner off.
        if (hours <= 0) return null;
        var bills = PosStaleBills.ForLocation(
            Session.Monitor.Orders.Orders, _ui.Location?.Id, hours,
            DateTimeOffset.UtcNow.ToUnixTimeMilliseconds(),
            _ui.TargetOrder?.OrderId);
        // The ids of the whole set are compared with _staleHiddenKey, so a hide lasts only while
        // this exact set stays unchanged.
        var ids = bills.Select(b => b.Order.OrderId).ToList();
        if (bills.Count == 0 || PosStaleBills.Hidden(_staleHiddenKey, ids)) return null;
        // The first bill supplies the label, the hours and the Open target.
        var bill = bills[0];
        var label = PosStaleBills.Label(bill.Order);
        // One bill gives its own hours in the heading; several give the count and the threshold,
        // plus an extra caption naming the first bill.
        var head = bills.Count == 1
            ? PosAppStrings.ServiceStaleOne(label, bill.Hours)
            : PosAppStrings.ServiceStaleMany(bills.Count, hours);
        var stack = new StackPanel();
        stack.Children.Add(Toned(Ux.Text(
            head, "Garvora.Text.Body", bold: true, wrap: true), "Pos.WarningText"));
        if (bills.Count > 1)
            stack.Children.Add(Ux.Caption(
                PosAppStrings.ServiceStaleOldest(label, bill.Hours)));
        stack.Children.Add(Ux.Caption(PosAppStrings.ServiceStaleHint));
        var open = Ux.Button(PosAppStrings.ServiceStaleOpen,
            Ux.Id("pos-stale-bills-open"),
            () => OpenStale(bill.Order), enabled: !_ui.Submitting);
        var hide = Ux.Button(PosAppStrings.ServiceStaleHide,
            Ux.Id("pos-stale-bills-hide"),
            // Hides THIS set of bills only — a new stale bill re-arms it.
            () =>
            {
                // Built from the ids captured at render time, not from a fresh lookup.
                _staleHiddenKey = PosStaleBills.Key(ids);
                QueueRender();
            });
        hide.Margin = new Thickness(6, 0, 0, 0);
        var row = Ux.Row(open, hide);
        row.Margin = new Thickness(0, 6, 0, 0);
        stack.Children.Add(row);
        var banner = new Border
        {
            Child = stack,
            Margin = new Thickness(4, 4, 4, 2)
        };
        banner.SetResourceReference(FrameworkElement.StyleProperty, "Pos.Banner.Warning");
        return Ux.Group("pos-stale-bills", banner, PosAppStrings.ServiceStaleHint);
    }

    UIElement OrderTypePicker() => WithAutoTableMark(OrderTypeGroup());

    UIElement OrderTypeGroup()
    {
        // A locked order type: a read-only pill naming it, no chips.
        if (_ui.OrderTypeLocked)
        {
            var locked = Ux.Pill(Host.LockedOrderTypeLabel(
                    _ui, PosAppStrings.OrderTypeDelivery),
                BannerTone.Info, Ux.Id("pos-order-type-locked"));
            locked.HorizontalAlignment = HorizontalAlignment.Left;
            locked.Margin = new Thickness(4, 2, 4, 2);
            return locked;
        }

        // A non-null choice element replaces the whole chip row.
        if (OrderTypeChoice() is { } chosen) return chosen;

        var type = Host.OrderTypeValue(_ui);
        var chips = Ux.Row(
            OrderTypeChip(PosAppStrings.OrderTypeDineIn, "dine-in", type,
                Ux.Id("pos-order-type-dine-in")),
            OrderTypeChip(PosAppStrings.OrderTypePickup, "pickup", type,
                Ux.Id("pos-order-type-pickup")));
        // Added only when DeliveryTypeChip returns an element.
        if (DeliveryTypeChip() is { } delivery) chips.Children.Add(delivery);
        // Custom types sit after the built-in ones.
        foreach (var ct in Host.OrderTypeChoices(_ui))
            chips.Children.Add(OrderTypeChip(ct.Name,
                PosOrderTypes.ChoiceValue(ct.Base, ct), type,
                Ux.Id("pos-order-type-custom-" + ct.Id)));
        return Ux.Group("pos-order-type-toggle", HScroll(chips), null);
    }

    // One order-type toggle chip; checked when it is the current type.
    UIElement OrderTypeChip(string label, string value, string current, string testId)
    {
        // A chip is checked when its value equals the current type, using ordinal string equality.
        var b = Ux.Chip(label, current == value, testId, () => Ctl.ChooseOrderType(value));
        b.MinHeight = ArrangeEdge;
        b.IsEnabled = !_ui.Submitting;
        return b;
    }

    void OpenStale(OrderSummary o) => Ctl.StartAddItems(o, null);

    // Orders changed: re-render while the stale-bill banner is on.
    void OnStaleInputs(OrdersUi _)
    {
        // Does nothing while the banner is off, so order changes cause no extra renders.
        if (_ui.View.StaleBillHours > 0) QueueRender();
    }
}
