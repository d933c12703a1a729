/*
 * Builds the ticket side of the order-taking screen: the favourites row, quick-tile taps, the
 * ticket pane with its bottom bar of totals and Send/Pay buttons, and the ticket sheet used on
 * narrow layouts. RenderTicket is the entry point. In the wide layout it places the cached
 * TicketPane in _side and swaps the ticket body into _ticketBodyFrame. In the narrow layout it
 * puts an openable summary card in _bar, and that card opens a TicketSheetView. _ticketPane,
 * _ticketTitle and _ticketBodyFrame are created once by TicketPane and reused. _ticketSheet stays
 * non-null only while the sheet is open, and _barExtras holds the extras viewer that FitBarExtras
 * sizes.
 */
using System;
using System.Collections.Generic;
using System.Windows.Controls;
using Garvora.Orders.Hall;
using Garvora.Orders.Taking;
using DravaTra.App.Strings;
using DravaTra.App.Ui;
using DravaTra.Catalog;
using DravaTra.Controller;
using DravaTra.Host;
using DravaTra.OrderKitchen;
using DravaTra.Taking;

namespace DravaTra.App.Screens;

public sealed partial class OrderTakingView : UserControl
{
    /// <summary>Star favourites row; unavailable items stay disabled with a tooltip.</summary>
    private System.Windows.Controls.ScrollViewer FavoriteButtons(
        IReadOnlyList<PosFavoriteItem> items,
        Func<string, string> testId)
    {
        var row = Ux.Row();
        foreach (var fav in items)
        {
            var fi = fav.Item;
            // A favourite is enabled only when its own Available flag is set and TakingScreen does
            // not report the item as disabled for the current state.
            var enabled = fav.Available && !TakingScreen.IsDisabled(fi, _ui);
            // ★ + tile name when tile-backed.
            var caption = fav.Tile is null ? "★ " + fi.Name
                : "★ " + fav.Title + (fav.Subtitle.Length > 0 ? "\n" + fav.Subtitle : "");
            // The caption is "★ " plus the item name for a plain favourite, or "★ Title\nSubtitle"
            // when it is tile-backed and has a subtitle. A click with a TileId goes through the
            // quick-tile path; otherwise it is a normal item tap.
            var button = Ux.Button(caption, testId(fav.Key), () =>
            {
                if (fav.TileId is not null) TapQuickTile(fi, fav.TileId); else TapItem(fi);
            }, ButtonKind.Normal, enabled);
            button.Margin = new System.Windows.Thickness(0, 0, 6, 4);
            button.Padding = new System.Windows.Thickness(10, 4, 10, 4);
            // WPF hides tooltips on disabled controls by default, so SetShowOnDisabled is what
            // lets the unavailable hint appear.
            if (!enabled)
            {
                button.ToolTip = Tpl.Unavailable;
                System.Windows.Controls.ToolTipService.SetShowOnDisabled(button, true);
            }
            row.Children.Add(button);
        }
        return HScroll(row);
    }

    /// <summary>Quick tile tap: a plain tile opens the item's options, a combo
    /// tile opens the combo picker pre-filled with the previous combination.</summary>
    private void TapQuickTile(CdnMenuItem item, string tileId)
    {
        // Arrange mode and the item-info mode each get the tap first, and either can consume it. A
        // disabled item then ends the tap before any selection changes.
        if (ArrangeTap(item)) return;
        if (ConsumeItemInfoTap(item)) return;
        if (TakingScreen.IsDisabled(item, _ui)) return;
        _selectedLineId = null;
        // The task is discarded, so nothing here observes exceptions thrown inside QuickTileAsync.
        _ = QuickTileAsync(tileId);
    }

    private async System.Threading.Tasks.Task QuickTileAsync(string tileId)
    {
        // An armed quantity overrides the default of 1. For example, arming 3 and then tapping
        // sends 3 and disarms the quantity, so the next tap is back to 1.
        var quantity = _qtyArm.Pending ?? 1;
        if (_qtyArm.Pending is not null)
        {
            _qtyArm.Disarm();
            // The render is queued after disarming so the armed-quantity indicator clears even
            // when the controller returns no tap.
            QueueRender();
        }

        var tap = await Ctl.ApplyQuickTileAsync(tileId, quantity);
        if (tap is null) return;
        // A plain tile with an item only opens the item's options, and no flash message is shown
        // for it.
        if (tap.Plain && tap.Item is { } plain)
        {
            Ctl.OpenItemOptions(plain);
            return;
        }
        if (tap.Message is { } message) Session.ShowFlash(message);
        // Only a PickCombo result that carries an item goes on to the picker; every other outcome
        // ends after the optional flash.
        if (tap.Action != PosQuickTileAction.PickCombo || tap.Item is not { } combo) return;
        var chosen = await ComboConfigureView.ShowAsync(
            this, combo, tap.Previous, await Ctl.ComboBlocksAsync(), ComboName,
            _ui.Currency, Kit, true);
        // A null choice means the picker was dismissed. The line is added with the quantity the
        // controller returned, not with the local one.
        if (chosen is not null) Ctl.AddComboLine(combo, chosen, tap.Quantity);
    }
    private string SubmitLabel() => TakingScreen.SubmitKindOf(_ui, ServiceMode) switch
    {
        SubmitKind.KitchenNotice => PosAppStrings.PosTakingSendNew(_ui.NewCount),
        SubmitKind.Pay => PosAppStrings.PosCharge,
        SubmitKind.Courier => "🛵 " + DlTexts.SendToCourier,
        _ => PosAppStrings.PosSendToKitchen
    };


    // ── right pane: ticket title, lines + totals, order actions ──────────
    private bool CanSubmitNow => TakingScreen.CanSubmit(_ui) && !_ui.Submitting;
    /// <summary>
    /// Notes, the birthday state and allergy matches are refreshed first, so that rows built during
    /// this render see the current values.
    /// </summary>
    private void RenderTicket()
    {
        SyncOrderNotes();
        BirthdayTrack();
        _allergyMatches = TakingGuestAllergy.LineMatches(_ui);
        if (_wide)
        {
            _bar.Content = null;
            // TicketPane must run before _ticketTitle is touched, because its first call is what
            // creates and assigns that field.
            var pane = TicketPane();
            _ticketTitle.Text = PosAppStrings.PosTicket;
            _ticketTitle.Margin = TicketCompactNow
                ? new System.Windows.Thickness(12, 4, 12, 0)
                : new System.Windows.Thickness(12, 10, 12, 4);
            _ticketTitle.Visibility = WebTicketOrder
                ? System.Windows.Visibility.Collapsed
                : System.Windows.Visibility.Visible;
            _ticketDock.Content = TicketBar(false);
            // The body is reattached only when it is a different instance. It is first detached
            // because a WPF element can have just one parent, and it may still sit in the sheet.
            var body = RefreshTicketBody(false);
            if (!ReferenceEquals(_ticketBodyFrame.Child, body))
            {
                DetachFromParent(body);
                _ticketBodyFrame.Child = body;
            }
            if (!ReferenceEquals(_side.Content, pane)) _side.Content = pane;
            return;
        }

        // Narrow layout: the side pane is emptied, the bar becomes an openable card, and an
        // already open sheet gets a refreshed body in place.
        _side.Content = null;
        _bar.Content = TicketBar(openable: true);
        if (_ticketSheet is not null)
            _ticketSheet.SetBody(RefreshTicketBody(true));
    }

    /// <summary>Per-row ticket cache: lines keyed by line id, only the changed
    /// row rebuilds. Created on first use.</summary>
    private TicketRowRecycler<TicketLine, TicketLineRowView> LineRows =>
        _lineRowsCache ??= new TicketRowRecycler<TicketLine, TicketLineRowView>(
            l => l.LineId,
            LineShape,
            l => (object)(l, l.LineId == _renderSelectedId),
            l => CreateLineRow(l, l.LineId == _renderSelectedId),
            (row, l) => UpdateLineRow(row, l, l.LineId == _renderSelectedId));
    /// <summary>The last ticket row sync.</summary>
    private TicketRowSync TicketRowsLast => _lineRowsCache?.Last ?? default(TicketRowSync);

    /// <summary>
    /// Clearing the row cache and _sentCache makes the next render rebuild every row from scratch.
    /// </summary>
    private void ForgetTicketRows()
    {
        _lineRowsCache?.Clear();
        _sentCache = null;
    }
    private System.Windows.Controls.DockPanel TicketPane()
    {
        // The pane is built once, and later calls return the same instance. That lets
        // RenderTicket's ReferenceEquals check skip reassigning _side.Content.
        if (_ticketPane is not null) return _ticketPane;

        // Title stays above the body; the totals/send bar docks to the bottom.
        var pane = new System.Windows.Controls.DockPanel();
        // DockPanel lays out children in order and the last child fills the remaining space. The
        // bottom dock and the title are therefore added before the scrolling body.
        System.Windows.Controls.DockPanel.SetDock(_ticketDock, System.Windows.Controls.Dock.Bottom);
        pane.Children.Add(_ticketDock);

        var title = Ux.Title(PosAppStrings.PosTicket);
        title.Margin = new System.Windows.Thickness(12, 10, 12, 4);
        _ticketTitle = title;
        System.Windows.Controls.DockPanel.SetDock(title, System.Windows.Controls.Dock.Top);
        pane.Children.Add(title);

        _ticketBodyFrame = new Border { Padding = new System.Windows.Thickness(12, 0, 12, 12) };
        pane.Children.Add(new ScrollViewer
        {
            Content = _ticketBodyFrame,
            VerticalScrollBarVisibility = System.Windows.Controls.ScrollBarVisibility.Auto,
            PanningMode = System.Windows.Controls.PanningMode.VerticalOnly
        });
        _ticketPane = pane;
        return pane;
    }

    /// <summary>Detaches a visual from its parent so it can move between hosts
    /// without an exception.</summary>
    private static void DetachFromParent(System.Windows.UIElement element)
    {
        // The logical parent is checked. Border, ContentControl and Panel parents release the
        // element, and any other parent type is left untouched.
        switch (System.Windows.LogicalTreeHelper.GetParent(element))
        {
            case null: return;
            // The guards clear a slot only when it actually holds this element.
            case Border { Child: var child } border when ReferenceEquals(child, element):
                border.Child = null;
                return;
            case ContentControl { Content: var c } content when ReferenceEquals(c, element):
                content.Content = null;
                return;
            case System.Windows.Controls.Panel panel:
                panel.Children.Remove(element);
                return;
        }
    }
    private System.Windows.UIElement TicketBar(bool openable)
    {
        // The shown total is Subtotal − CheckDiscountAmount + ServiceFeeAmount +
        // DeliveryFeeAmount. For example, 20.00 − 2.00 + 1.50 + 3.00 gives 22.50.
        var summary = Ux.Column(0,
            Ux.Text($"{PosAppStrings.PosTicket}: {TakingScreen.TicketCount(_ui.Lines)}", "Pos.Text.Label"),
            Ux.Text(Ux.Price(
                    _ui.Subtotal - _ui.CheckDiscountAmount + _ui.ServiceFeeAmount + _ui.DeliveryFeeAmount,
                    _ui.Currency),
                "Pos.Text.Total"));
        // A wide bar under a screen layout shows no summary.
        System.Windows.UIElement inner = summary;
        // An empty Border takes the summary's place.
        if (!openable && Scr.HasLayout) inner = new Border();
        if (openable)
        {
            // Short window: a touch card that opens the ticket as a sheet.
            var ticketCard = Ux.CardButton(summary, null, PosAppStrings.PosTicket,
                OpenTicketSheet, null, null);
            // OpenTicketSheet checks the same CanOpenTicket condition again, so a stale enabled
            // card still cannot open the sheet.
            ticketCard.IsEnabled = TakingScreen.CanOpenTicket(_ui, O.OrderNotes);
            ticketCard.SetResourceReference(System.Windows.FrameworkElement.StyleProperty, "Pos.ListItem");
            ticketCard.Padding = new System.Windows.Thickness(4);
            inner = ticketCard;
        }

        // While a submit is running, the label switches to the sending text and CanSubmitNow is
        // false, which blocks a second submit.
        var send = Ux.Button(
            _ui.Submitting ? PosAppStrings.PosTakingSending : SubmitLabel(),
            Ux.Id("taking-send"), Submit,
            ButtonKind.Critical,
            CanSubmitNow);
        send.MinWidth = 180;
        // Compact keys: Send takes the compact key height as its floor.
        if (CompactKeyHeight() is { } tallKeyFloor) send.MinHeight = tallKeyFloor;
        send.VerticalAlignment = System.Windows.VerticalAlignment.Center;
        // The controller's dock command context (screen + options).
        var dockContext = Scr.HasLayout ? CommandContext() : null;
        var dockPlan = dockContext is null ? PosTicketDockPlan.Legacy : DockPlan(dockContext);
        // Holding the send button prints the kitchen documents.
        if (!dockPlan.CompactPay && TakingScreen.SubmitKindOf(_ui, ServiceMode) != SubmitKind.Pay)
            WirePrintDocsHold(send, "sendKitchen");
        var webDock = WebDockOn(dockPlan, openable);
        // The bar takes one of three forms: the web dock, the compact dock row, or a split of the
        // summary against the Pay/Send buttons.
        var bar = webDock ? WebDock()
            : dockPlan.CompactPay ? DockRow(inner, send, dockPlan, dockContext!)
            : Ux.Split(inner, PayAndSend(send));

        // Extras above the bar: combo hint, favourites, numpad, function pad,
        // then the command row.
        var topExtras = new List<System.Windows.UIElement>();
        if (openable) { var hint = ComboSuggestBanner(); if (hint is not null) topExtras.Add(hint); }
        // For a web ticket order the favourites sit right after the combo hint; otherwise they
        // come after the numpad and function pad. They are added at most once.
        var dockFavorites = WebTicketOrder ? FavoriteDockRow() : null;
        if (dockFavorites is not null) topExtras.Add(dockFavorites);
        var dockNumpad = NumpadBlock("ticketBlocks");
        if (dockNumpad is not null) topExtras.Add(dockNumpad);
        var dockFunctions = FunctionPad("aboveTicketDock");
        if (dockFunctions is not null) topExtras.Add(dockFunctions);
        if (dockFavorites is null)
        {
            var grid = FavoriteDockRow();
            if (grid is not null) topExtras.Add(grid);
        }
        if (!webDock)
        {
            // With the web dock on, no command row is added.
            var cmd = CommandRow("ticketBar", "ticketMore", Ux.Id("pos-cmd-ticket-more"));
            if (cmd is not null) topExtras.Add(cmd);
        }
        var barContent = bar;
        // _barExtras is reset on every build so that FitBarExtras only ever sizes the current
        // extras viewer.
        _barExtras = null;
        if (topExtras.Count > 0)
        {
            var extras = new ScrollViewer
            {
                Content = Ux.Column(6, topExtras.ToArray()),
                VerticalScrollBarVisibility = System.Windows.Controls.ScrollBarVisibility.Auto,
                HorizontalScrollBarVisibility = System.Windows.Controls.ScrollBarVisibility.Disabled,
                Focusable = false,
                IsTabStop = false,
                Margin = new System.Windows.Thickness(0, 0, 0, 6),
                PanningMode = System.Windows.Controls.PanningMode.VerticalOnly
            };
            _barExtras = extras;
            // Sizing happens immediately, but it is skipped until the view has a positive
            // ActualHeight.
            FitBarExtras();
            var tall = new System.Windows.Controls.DockPanel();
            // The bar is docked to the bottom before the extras are added, so the extras become
            // the filling last child.
            System.Windows.Controls.DockPanel.SetDock(bar, System.Windows.Controls.Dock.Bottom);
            tall.Children.Add(bar);
            tall.Children.Add(extras); // last Fill child takes the remaining height
            barContent = tall;
        }
        var border = new Border
        {
            Child = barContent,
            Padding = TicketCompactNow && !openable
                ? new System.Windows.Thickness(12, 4, 12, 4)
                : new System.Windows.Thickness(12, 8, 12, 8),
            BorderThickness = new System.Windows.Thickness(0, 1, 0, 0)
        };
        border.SetResourceReference(Border.BorderBrushProperty, "Pos.Divider");
        border.SetResourceReference(Border.BackgroundProperty, "Pos.BgSurfaceAlt");
        return border;
    }
    private void FitBarExtras()
    {
        // The extras get a share of the view height, never below the minimum.
        if (_barExtras is null || ActualHeight <= 0) return;
        // MaxHeight is max(BarExtrasMin, floor(ActualHeight × share)). The share is
        // TopMaxShareShort when wide with the ticket beside, 0.20 when wide otherwise,
        // BarExtrasShareShort when narrow and shorter than ShortHeight, and 0.35 otherwise. For
        // example, 800 × 0.35 gives 280.
        _barExtras.MaxHeight = Math.Max(BarExtrasMin, Math.Floor(ActualHeight
            * (_wide ? (TicketBeside ? TopMaxShareShort : 0.20)
                : ActualHeight < ShortHeight ? BarExtrasShareShort : 0.35)));
    }
    private System.Windows.UIElement PayAndSend(System.Windows.Controls.Button send)
    {
        // When no Pay button applies, the Send button is returned alone.
        if (!TakingScreen.ShowsPayButton(_ui, ServiceMode)) return send;
        var pay = Ux.Button(PosAppStrings.PosCharge, Ux.Id("taking-pay"), Pay, ButtonKind.Tonal,
            TakingScreen.CanPay(_ui));
        pay.SetResourceReference(System.Windows.FrameworkElement.MinHeightProperty, "Pos.Size.Critical");
        pay.SetResourceReference(System.Windows.Controls.Control.FontSizeProperty, "Pos.FontSize.Title");
        // Assigning MinHeight as a local value replaces the resource reference set just above, so
        // the compact key floor wins when present.
        if (CompactKeyHeight() is { } tallKeyFloor) pay.MinHeight = tallKeyFloor;
        pay.Margin = new System.Windows.Thickness(0, 0, 8, 0);
        pay.VerticalAlignment = System.Windows.VerticalAlignment.Center;
        return Ux.Row(pay, send);
    }

    private void OpenTicketSheet()
    {
        // The guard stops a second sheet from opening and keeps the sheet closed while the ticket
        // cannot be opened.
        if (_ticketSheet is not null || !TakingScreen.CanOpenTicket(_ui, O.OrderNotes)) return;
        _ticketSheet = new TicketSheetView(this);
        _ticketSheet.SetBody(RefreshTicketBody(true));
        // The sheet opens on the right, with 520 passed to the shell.
        _shell.Open(_ticketSheet, "ticket", SheetPlacement.Right, 520);
    }

    /// <summary>
    /// Clearing the field lets OpenTicketSheet create a new sheet, and it stops RenderTicket from
    /// refreshing the closed one.
    /// </summary>
    internal void TicketSheetClosed() => _ticketSheet = null;
    internal void SubmitFromSheet() => Submit();
}
