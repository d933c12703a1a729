/*
 * Builds the web-style pieces of the order ticket: per-line status captions, an empty-ticket
 * placeholder, a collapsible notes/coupon section, the total dock with an optional cost breakdown,
 * and the dock's action row. It also keeps tile stock badges for the current location refreshed on
 * a timer, and shows upsell chips for items just added to the ticket. Toggle buttons flip the
 * `_extrasOpen` or `_compositionOpen` fields and call `RenderTicket`, so each piece is rebuilt
 * from those fields on every render. The stock and upsell loads run in the background, write their
 * results to shared fields, and then ask for a re-render with `RenderMenu` or `QueueRender`.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using System.Windows.Threading;
using Garvora.Orders.Hall;
using Garvora.Orders.Taking;
using DravaTra.App.Ui;
using DravaTra.Catalog;
using DravaTra.Host;
using DravaTra.Service.Upsell;
using DravaTra.Taking;

namespace DravaTra.App.Screens
{
    public sealed partial class OrderTakingView : UserControl
    {
        /// <summary>
        /// Returns null outside web ticket orders and when `PosTicketWeb.LineStatus` has no status
        /// for the line's workflow state. Otherwise it returns a caption whose automation id
        /// carries the line id, so each line's status can be found on its own.
        /// </summary>
        private UIElement? LineStatusWeb(TicketLine line)
        {
            if (!WebTicketOrder) return null;
            var status = PosTicketWeb.LineStatus(line.WorkflowStatus, Tw);
            if (status == null) return null;
            var caption = Ux.Caption(status);
            AutomationProperties.SetAutomationId(caption, "pos-line-status-" + line.LineId);
            return caption;
        }

        /// <summary>
        /// Stacks a centred icon, title and hint, and wraps them in a group named with the
        /// empty-ticket text so assistive tools announce it.
        /// </summary>
        private UIElement EmptyTicketWeb()
        {
            var tw = Tw;
            var icon = Ux.Text("🧾", "Pos.Text.Total", null, false, false);
            icon.HorizontalAlignment = HorizontalAlignment.Center;
            var title = Ux.Text(tw.EmptyTicket, "Garvora.Text.Body", null, true, true);
            title.HorizontalAlignment = HorizontalAlignment.Center;
            title.TextAlignment = TextAlignment.Center;
            var hint = Ux.Muted(tw.EmptyTicketHint);
            hint.HorizontalAlignment = HorizontalAlignment.Center;
            hint.TextAlignment = TextAlignment.Center;
            var body = Ux.Column(4, new UIElement[] { icon, title, hint });
            body.Margin = new Thickness(12, 20, 12, 12);
            return Ux.Group("pos-ticket-empty", body, tw.EmptyTicket);
        }

        /// <summary>
        /// Returns null when `PosTicketWeb.ExtrasLabel` produces no label for the current notes and
        /// coupon state. The toggle's arrow reflects `_extrasOpen` as it was at build time; that
        /// stays correct because clicking flips the field and rebuilds the whole ticket.
        /// </summary>
        private UIElement? TicketExtrasWeb()
        {
            var notesOn = OrderNotesOn;
            var couponOn = PosTicketWeb.CouponOn(_ui);
            var label = PosTicketWeb.ExtrasLabel(notesOn, couponOn, _ui.OrderNotes, _ui.Coupon?.Code, Tw);
            if (label == null) return null;

            var panel = new StackPanel { Margin = new Thickness(0, 8, 0, 0) };
            var toggle = Ux.CardButton(
                Ux.Split(
                    Ux.Text("📝 " + label, "Garvora.Text.Body", null, false, false),
                    Ux.Text(_extrasOpen ? "▴" : "▾", "Garvora.Text.Body", null, false, true)),
                Ux.Id("pos-ticket-extras-toggle"),
                label,
                () =>
                {
                    _extrasOpen = !_extrasOpen;
                    RenderTicket();
                },
                null,
                null,
                1);
            toggle.MinHeight = ArrangeEdge;
            toggle.HorizontalContentAlignment = HorizontalAlignment.Stretch;
            panel.Children.Add(toggle);

            if (_extrasOpen)
            {
                if (notesOn)
                    panel.Children.Add(OrderNotesField());
                // `CouponBlock` may give null or an element that is not a `FrameworkElement`; the
                // pattern match skips it rather than setting a margin on it.
                if (couponOn && CouponBlock() is FrameworkElement coupon)
                {
                    coupon.Margin = new Thickness(0, 8, 0, 0);
                    panel.Children.Add(coupon);
                }
            }
            return panel;
        }

        /// <summary>
        /// When the view's appearance settings mark details as expanded, the breakdown is always
        /// shown and no toggle is built. Otherwise the toggle drives `_compositionOpen`.
        /// </summary>
        private UIElement TotalRowWeb()
        {
            var tw = Tw;
            var detailsExpanded = PosTicketWeb.DetailsExpanded(_ui.View.AppearanceJson);
            var label = Ux.Text(tw.Total, "Pos.Text.Body", null, true, true);
            label.VerticalAlignment = VerticalAlignment.Center;
            var total = Ux.Text(Ux.Price(PosTicketWeb.DockTotal(_ui), _ui.Currency), "Pos.Text.Total", null, false, false);
            total.VerticalAlignment = VerticalAlignment.Center;
            AutomationProperties.SetAutomationId(total, "pos-total");
            var right = Ux.Row(new UIElement[] { total });
            right.VerticalAlignment = VerticalAlignment.Center;

            if (!detailsExpanded)
            {
                // Captures the state once so that the glyph, tooltip and accessible name all
                // describe the same state as the render that shows them.
                var open = _compositionOpen;
                var toggle = Ux.Button(open ? "▾" : "▴", Ux.Id("pos-ticket-composition-toggle"), () =>
                {
                    _compositionOpen = !_compositionOpen;
                    RenderTicket();
                }, ButtonKind.Normal, true);
                var hint = open ? tw.CompositionHide : tw.CompositionShow;
                AutomationProperties.SetName(toggle, hint);
                toggle.ToolTip = hint;
                toggle.MinWidth = ArrangeEdge;
                toggle.MinHeight = ArrangeEdge;
                toggle.Margin = new Thickness(8, 0, 0, 0);
                right.Children.Add(toggle);
            }

            var dock = new StackPanel();
            // The breakdown is added before the total row, so it appears above the total.
            if (detailsExpanded || _compositionOpen)
                dock.Children.Add(CompositionWeb(tw));
            dock.Children.Add(Ux.Split(label, right));
            return Ux.Group("pos-ticket-dock-total", dock, null);
        }

        /// <summary>
        /// The first row shows the subtotal together with the ticket count from
        /// `TakingScreen.TicketCount`. `ChargeRows` then appends its rows into the same panel,
        /// below the subtotal.
        /// </summary>
        private UIElement CompositionWeb(PosTicketWebTexts tw)
        {
            var panel = new StackPanel { Margin = new Thickness(0, 0, 0, 6) };
            var count = TakingScreen.TicketCount(_ui.Lines);
            panel.Children.Add(Ux.Split(
                Ux.Muted($"{tw.Subtotal} · {count}"),
                Ux.Muted(Ux.Price(_ui.Subtotal, _ui.Currency))));
            ChargeRows(panel);
            return Ux.Group("pos-ticket-composition", panel, null);
        }

        /// <summary>
        /// Restyles the buttons of the "ticketMore" command row only when it is hosted as a
        /// `UserControl` whose content is a `PosFitRow`. Otherwise the row is passed on unchanged.
        /// </summary>
        private UIElement DockActionsRowWeb(FrameworkElement save, FrameworkElement payGroup, DockPayLabel payLabel)
        {
            var more = CommandRow("ticketBar", "ticketMore", Ux.Id("pos-cmd-ticket-more")) as FrameworkElement;
            if (more is UserControl host && host.Content is PosFitRow row)
            {
                row.MoreFirst = true;
                foreach (var child in row.Children.OfType<FrameworkElement>())
                {
                    // Each child is either a `Button` or a `Border` that wraps one; any other
                    // child is left alone.
                    var button = child as Button ?? (child as Border)?.Child as Button;
                    if (button == null) continue;
                    child.Margin = new Thickness(0, 0, 8, 8);
                    button.SetResourceReference(FrameworkElement.MinHeightProperty, "Pos.Size.Critical");
                    button.SetResourceReference(Control.FontSizeProperty, "Pos.FontSize.Label");
                    button.FontWeight = FontWeights.Medium;
                    button.Padding = new Thickness(12, 0, 12, 0);
                }
            }

            save.Margin = new Thickness(0, 0, 0, 8);
            if (save is Button saveButton)
            {
                saveButton.SetResourceReference(Control.FontSizeProperty, "Pos.FontSize.Body");
                saveButton.FontWeight = FontWeights.SemiBold;
                saveButton.Padding = new Thickness(16, 0, 16, 0);
            }
            payGroup.Margin = new Thickness(0, 0, 0, 8);

            // `DockFlowRow` receives the more row, the save button and the pay group and lays them
            // out. The margins set above give the gaps between them.
            var flow = new DockFlowRow(more, save, payGroup, payLabel);
            AutomationProperties.SetAutomationId(flow, "pos-dock-flow");
            return flow;
        }

        /// <summary>
        /// When tile stock is off or there is no location id, the timer is stopped and the cached
        /// stock is cleared, so badges disappear on the next menu render.
        /// </summary>
        private void EnsureTileStock()
        {
            if (_ui.View.MenuExtras.StockOnTile == PosStockOnTileMode.Off || _ui.Location?.Id == null)
            {
                _stockTimer?.Stop();
                if (_stock != null)
                {
                    _stock = null;
                    _stockLoc = null;
                }
                return;
            }

            // The timer is created once per view. Each tick forces a reload.
            if (_stockTimer == null)
            {
                _stockTimer = new DispatcherTimer { Interval = PosTileStock.Refresh };
                _stockTimer.Tick += (_, _) => _ = LoadTileStockAsync(true);
                // Unloading only stops the timer. The next call here restarts it, because
                // `IsEnabled` is then false.
                Unloaded += (_, _) => _stockTimer.Stop();
            }
            if (!_stockTimer.IsEnabled)
                _stockTimer.Start();
            // Starts a first, non-forced load when the cached stock belongs to a different
            // location and no load is already running.
            if (_stockLoc != _ui.Location.Id && !_stockLoading)
                _ = LoadTileStockAsync(false);
        }

        /// <summary>
        /// `_stockLoading` prevents overlapping loads. A tick that arrives during a load is simply
        /// dropped.
        /// </summary>
        private async Task LoadTileStockAsync(bool force)
        {
            var loc = _ui.Location?.Id;
            if (loc == null || _stockLoading) return;
            _stockLoading = true;
            try
            {
                _stockRepo ??= new PosStockSnapshotRepository(Session.Storage, Session.Auth.Sessions, null);
                var index = await Ctl.CatalogIndexAsync();
                var result = await _stockRepo.LoadAsync(loc, force);
                // If the location changed while awaiting, the result is discarded so stock from
                // one location is not shown at another.
                if (_ui.Location?.Id != loc) return;

                // A re-render is needed when the snapshot differs by `Equals` or when the catalog
                // index is a different instance. Clearing `_menuKey` before calling `RenderMenu`
                // goes with that re-render.
                var changed = !Equals(result, _stock) || !ReferenceEquals(index, _stockIndex);
                _stock = result;
                _stockIndex = index;
                _stockLoc = loc;
                if (changed)
                {
                    _menuKey = null;
                    RenderMenu();
                }
            }
            catch (Exception)
            {
            }
            finally
            {
                // Reset in `finally` so that a failed load, whose exception is caught above and
                // which leaves the previous stock in place, does not block later loads.
                _stockLoading = false;
            }
        }

        /// <summary>
        /// Returns null until a snapshot is loaded, or when `PosTileStock.BadgeOf` gives no badge
        /// for the item. Item details and SKUs come from the catalog index when present, otherwise
        /// null.
        /// </summary>
        private TextBlock? StockBadge(CdnMenuItem item, TextAlignment align)
        {
            var snapshot = _stock?.Snapshot;
            if (snapshot == null) return null;
            var index = _stockIndex;
            var badge = PosTileStock.BadgeOf(
                _ui.View.MenuExtras,
                snapshot,
                _stock!.Failed,
                item.Id,
                index?.ByItemId.GetValueOrDefault(item.Id),
                index?.SkusByItem.GetValueOrDefault(item.Id),
                Session.Locale,
                DateTime.Now,
                DateTimeOffset.UtcNow.ToUnixTimeMilliseconds());
            if (badge == null) return null;

            var text = Ux.Text(badge.Text, "Garvora.Text.Caption", null, true, false);
            text.TextTrimming = TextTrimming.CharacterEllipsis;
            text.TextAlignment = align;
            text.ToolTip = badge.Title;
            // Low stock uses the warning colour and out of stock the danger colour; every other
            // level is muted.
            text.SetResourceReference(TextBlock.ForegroundProperty, badge.Level switch
            {
                PosStockLevel.Low => "Pos.WarningText",
                PosStockLevel.Out => "Pos.DangerText",
                _ => "Pos.TextMuted",
            });
            AutomationProperties.SetAutomationId(text, "pos-tile-stock-" + item.Id);
            // Gives automation a status such as "low", or "low stale" when the badge is flagged
            // stale.
            AutomationProperties.SetItemStatus(text, badge.Level.ToString().ToLowerInvariant() + (badge.Stale ? " stale" : ""));
            AutomationProperties.SetHelpText(text, badge.Title);
            return text;
        }

        private CopurchaseClient Copurchase =>
            _copurchase ??= new CopurchaseClient(Session.Storage, Session.Auth.Sessions);

        /// <summary>
        /// Upsell is shown only when the view's favorites layout shows the "upsell" block.
        /// </summary>
        private bool UpsellOn => PosFavorites.BlockShown(_ui.View, "upsell");

        /// <summary>
        /// Runs on each ticket render. When upsell is off, all upsell state is cleared so that
        /// nothing stale appears if it is turned back on.
        /// </summary>
        private UIElement? UpsellRow()
        {
            if (!UpsellOn)
            {
                _upsell = Array.Empty<UpsellSuggestion>();
                _upsellAnchor = null;
                _upsellSeen = null;
                return null;
            }

            var lines = _ui.Lines;
            // Switching to another target order starts over, so suggestions and the seen snapshot
            // never carry across tickets.
            if (_ui.TargetOrder?.OrderId != _upsellTicket)
            {
                _upsellTicket = _ui.TargetOrder?.OrderId;
                _upsellSeen = null;
                _upsell = Array.Empty<UpsellSuggestion>();
                _upsellAnchor = null;
            }

            // Compares the lines from the last render with the current lines. On the first render
            // for a ticket, an empty ticket or one with no target order is compared against
            // `EmptySeen`; a ticket that opens with lines for an existing order passes null
            // instead.
            var added = PosUpsell.JustAdded(_upsellSeen ?? (lines.Count == 0 || _ui.TargetOrder == null ? EmptySeen : null), lines);
            // The snapshot is taken every render, so the next render only sees lines added after
            // this one.
            _upsellSeen = PosUpsell.Snapshot(lines);
            if (added != null)
                SuggestUpsell(added);

            // `PosUpsell.Reconcile` adjusts the suggestions and the anchor against the current
            // lines. Its result replaces both fields.
            var (suggestions, anchor) = PosUpsell.Reconcile(_upsell, _upsellAnchor, lines);
            _upsell = suggestions;
            _upsellAnchor = anchor;
            // During submission the row is hidden, but the state is kept so the chips can return
            // afterwards.
            if (_upsell.Count == 0 || _ui.Submitting) return null;

            var texts = UpsellTexts.ForLocale(Session.Locale);
            var chips = Ux.Wrap(Array.Empty<UIElement>());
            foreach (var suggestion in _upsell)
            {
                var label = suggestion.Name + " · " + Ux.Price(suggestion.Price, _ui.Currency);
                chips.Children.Add(Ux.Button("＋ " + label, Ux.Id("pos-upsell-chip"), () => TapUpsell(suggestion), ButtonKind.Tonal, true));
            }

            var block = Ux.Column(4, new UIElement[]
            {
                Toned(Ux.Text("💡 " + texts.Title, "Pos.Text.Body", null, true, true), "Pos.InfoText"),
                chips,
            });
            block.Margin = new Thickness(0, 6, 0, 4);
            return Ux.Group("pos-upsell", block, texts.Title);
        }

        /// <summary>
        /// Computes suggestions at once, using the co-purchase table for the location's prefix only
        /// if it is already cached. The anchor is set only when there are suggestions.
        /// </summary>
        private void SuggestUpsell(string itemId)
        {
            var domain = _ui.Location?.S3Prefix;
            var table = string.IsNullOrEmpty(domain) ? null : Copurchase.Peek(domain);
            _upsell = PosUpsell.ForAdded(_ui, itemId, table, null);
            _upsellAnchor = _upsell.Count > 0 ? new UpsellAnchor(itemId, null) : null;
            // With no cached table, a background load is started; it may replace these suggestions
            // once the table arrives.
            if (table == null && !string.IsNullOrEmpty(domain))
                _ = LoadCopurchaseAsync(domain, itemId);
        }

        /// <summary>
        /// Cancellation ends the load quietly. An empty table changes nothing.
        /// </summary>
        private async Task LoadCopurchaseAsync(string domain, string itemId)
        {
            IReadOnlyDictionary<string, IReadOnlyList<CopurchaseEntry>> table;
            try
            {
                table = await Copurchase.LoadAsync(domain, Session.Life);
            }
            catch (OperationCanceledException)
            {
                return;
            }

            if (table.Count == 0) return;
            // The result is dropped if the suggestions are now anchored to another item. With no
            // anchor, it is dropped if the item is no longer on the ticket.
            if (_upsellAnchor != null && _upsellAnchor.ItemId != itemId) return;
            if (_upsellAnchor == null && !_ui.Lines.Any(l => l.ItemId == itemId)) return;

            var suggestions = PosUpsell.ForAdded(_ui, itemId, table, null);
            if (suggestions.Count == 0) return;
            _upsell = suggestions;
            // Keeps an existing anchor and creates one only when none exists.
            _upsellAnchor ??= new UpsellAnchor(itemId, null);
            QueueRender();
        }

        /// <summary>
        /// Does nothing when the item cannot be found. Otherwise it removes every suggestion with
        /// the tapped item id, opens that item's options, and queues a render so the chip
        /// disappears.
        /// </summary>
        private void TapUpsell(UpsellSuggestion s)
        {
            var item = PosUpsell.Item(_ui, s.ItemId);
            if (item == null) return;
            _upsell = [.. _upsell.Where(x => x.ItemId != s.ItemId)];
            Ctl.OpenItemOptions(item);
            QueueRender();
        }
    }
}
