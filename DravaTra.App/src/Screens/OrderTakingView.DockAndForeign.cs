using System.Globalization;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using System.Windows.Media;
using DravaTra.App.Session;
using DravaTra.App.Strings;
using DravaTra.App.Ui;
using DravaTra.Catalog;
using DravaTra.Controller;
using DravaTra.Host;
using DravaTra.Icons;
using DravaTra.Money;
using DravaTra.OrderLifecycle;
using DravaTra.Service.Upsell;
using DravaTra.Taking;
using Garvora.UI.Controls;

namespace DravaTra.App.Screens;

public sealed partial class OrderTakingView : UserControl
{
    /// <summary>The ▾ pay-more key. Its test id follows whether the dock still sends.</summary>
    Button PayMoreButton(bool keepSend)
    {
        // The test id follows the send key. When the send key stays in the dock, or the mode sends
        // without paying, the ▾ is "taking-pay". Otherwise it stands in for sending and takes
        // "taking-send".
        var b = Ux.Button("▾", Ux.Id(keepSend || TakingScreen.SendsWithoutPay(_ui!, ServiceMode) ? "taking-pay" : "taking-send"), PayMore, ButtonKind.Tonal, PayMoreEnabled);
        AutomationProperties.SetName(b, DockTexts.PayMore);
        b.ToolTip = DockTexts.PayMore;
        b.MinWidth = 56;
        DockKeySize(b);
        return b;
    }

    /// <summary>Commands are ALWAYS keys: critical height and title font, with the compact key
    /// height taking over where the layout has one.</summary>
    void DockKeySize(Button b)
    {
        b.SetResourceReference(FrameworkElement.MinHeightProperty, "Pos.Size.Critical");
        b.SetResourceReference(Control.FontSizeProperty, "Pos.FontSize.Title");
        // Assigning MinHeight here replaces the resource reference set above, so a compact key
        // height wins even when it is lower than the critical size.
        if (CompactKeyHeight() is { } h) b.MinHeight = h;
        // The dock is the bottom edge — a key there stretches to fill its row.
        b.VerticalAlignment = VerticalAlignment.Stretch;
    }

    /// <summary>The money commands as ONE line, in plan order. The ▾ takes an auto-width column;
    /// every other command shares the rest of the row equally.</summary>
    UIElement MoneyGroup(PosTicketDockPlan plan, PosCommandContext ctx, bool keepSend)
    {
        var row = new Grid { Margin = new Thickness(0, 6, 0, 0) };
        int col = 0;
        foreach (var id in plan.MoneyGroup)
        {
            UIElement el;
            if (id == "payButton")
            {
                row.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
                el = PayMoreButton(keepSend);
            }
            else
            {
                row.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
                // A command with no state still gets a key, but it is disabled.
                var s = PosScreenCommands.State(id, ctx) ?? new PosCommandState(id, false, 0);
                var b = Ux.Button(DockCommandLabel(id), CommandTestId(id), () => RunCommand(id),
                    id == "payCash" ? ButtonKind.Primary : ButtonKind.Normal, s.Enabled);
                DockKeySize(b);
                b.HorizontalAlignment = HorizontalAlignment.Stretch;
                FitLabel(b, DockCommandLabel(id));
                // Runs after FitLabel so a designed face replaces the plain label and its
                // automation name. When the face matches the label, FitLabel's content stays.
                DockFace(b, id);
                el = Explain(s, b);
            }
            // The first key sits flush left; each later one is 6 away from its neighbour.
            if (el is FrameworkElement fe) fe.Margin = new Thickness(col == 0 ? 0 : 6, 0, 0, 0);
            Grid.SetColumn(el, col++);
            row.Children.Add(el);
        }
        return Ux.Group("pos-dock-money", row);
    }

    /// <summary>Left = primary action; with zero money commands a bare tonal ▾ on the right keeps
    /// the pay-more door open. With money commands the ▾ goes into the money strip.</summary>
    UIElement DockRow(UIElement left, Button send, PosTicketDockPlan plan, PosCommandContext ctx)
    {
        // The send key stays only when there is something to submit and the plan has not replaced
        // sending.
        var keepSend = TakingScreen.SubmitKindOf(_ui!, ServiceMode) != SubmitKind.Nothing && !plan.SendReplaced;
        // The print-documents hold is wired only when the send key is actually shown.
        if (keepSend) WirePrintDocsHold(send, "sendKitchen", null);
        if (plan.HasMoney)
            return Ux.Column(0, keepSend ? Ux.Split(left, send) : left, MoneyGroup(plan, ctx, keepSend));
        UIElement right = keepSend ? Ux.Row(send, PayMoreButton(keepSend)) : PayMoreButton(keepSend);
        return Ux.Split(left, right);
    }

    /// <summary>Applies the designed ticket-bar face of a command, when it differs from the plain label.</summary>
    void DockFace(Button b, string id)
    {
        var face = FaceOf(id, "ticketBar");
        if (face is null) return;
        var (glyph, text) = PosDesignHost.SplitGlyph(DockCommandLabel(id));
        if (!PosDesignHost.Changed(face, text)) return;
        PosIconName? icon = null;
        if (face.Icon is { } iconName && PosIcons.TryParse(iconName, out var parsed)) icon = parsed;
        // The text glyph is kept only when no icon parsed. An unknown icon name falls back to
        // text, glyph included.
        var label = new TextBlock { Text = icon is null && glyph != null ? glyph + " " + face.Label : face.Label };
        UIElement content = icon is { } i ? PosActionIcon.Row(i, label) : label;
        // DownOnly shrinks a long face to fit the key but never enlarges a short one.
        b.Content = new Viewbox { Stretch = Stretch.Uniform, StretchDirection = StretchDirection.DownOnly, Child = content };
        if (!face.Metrics.Today)
        {
            var critical = TryFindResource("Pos.Size.Critical") is double d ? d : 0;
            // The key is as tall as the largest of critical size, compact height and the face's
            // own height. A missing value counts as 0. Example: critical 64, no compact height,
            // face 72 gives 72.
            b.MinHeight = Math.Max(Math.Max(critical, CompactKeyHeight().GetValueOrDefault()), face.Metrics.Height);
        }
        AutomationProperties.SetName(b, face.AccessibleName);
        if (face.Tooltip != null) b.ToolTip = face.AccessibleName;
        AutomationProperties.SetItemStatus(b, PosDesignHost.ItemStatus(face, icon.HasValue, text));
    }

    /// <summary>The label shrinks to fit the key instead of being ellipsized.</summary>
    static void FitLabel(Button b, string label)
    {
        b.Content = new Viewbox { Stretch = Stretch.Uniform, StretchDirection = StretchDirection.DownOnly, Child = new TextBlock { Text = label } };
        AutomationProperties.SetName(b, label);
    }

    async Task ShowBillQrAsync()
    {
        var order = _ui.TargetOrder;
        var payload = order is null ? null : PosBillQr.Payload(order.OrderId);
        // Without an order or a payload there is no dialog, only a flash.
        if (order is null || payload is null)
        {
            Session.ShowFlash(AutoSaveTexts.NoLines);
            return;
        }
        var texts = DockTexts;
        var number = Ux.Text(PosBillQr.Number(order.OrderNumber, order.OrderId), "Pos.Text.Total", null, false, false);
        number.HorizontalAlignment = HorizontalAlignment.Center;
        var hint = Ux.Text(texts.QrHint, "Garvora.Text.Body", null, false, true);
        hint.TextAlignment = TextAlignment.Center;
        hint.MaxWidth = 360;
        hint.HorizontalAlignment = HorizontalAlignment.Center;
        var code = QrCode(payload, 300, "pos-bill-qr-code");
        // QrCode may return nothing; it is centered only when present.
        if (code != null) code.HorizontalAlignment = HorizontalAlignment.Center;
        var body = Ux.Column(10, code, Ux.Group("pos-bill-qr-order", number, number.Text), hint);
        var dialog = new GarvoraDialog
        {
            Title = texts.QrTitle,
            Content = body,
            PrimaryText = texts.QrDone,
            ShowSecondary = false,
            PrimaryTestId = Ux.Id("pos-bill-qr-close")
        }.TestId("pos-bill-qr-dialog");
        await GarvoraDialogs.ShowAsync(this, dialog);
    }

    /// <summary>
    /// The picker only applies to dine-in with no order selected and at least one free table.
    /// </summary>
    bool TablePickerOn =>
        ServiceMode == PosServiceMode.DineIn && Scr.Shows("table") && _ui.TargetOrder is null && _ui.AvailableTables.Count > 0;

    UIElement? TableHeadButton()
    {
        if (!TableAsButton || !TablePickerOn) return null;
        var table = _ui.Table;
        var b = Ux.Button(table is not null ? "🪑 " + table.Name + " ▾" : "🪑 " + PosAppStrings.BillTableLabel + " ▾",
            Ux.Id("pos-table-button"), () => _ = PickTableAsync(), ButtonKind.Normal, true);
        b.MinHeight = ArrangeEdge;
        b.VerticalAlignment = VerticalAlignment.Center;
        b.Margin = new Thickness(0, 0, 8, 0);
        return b;
    }

    PosSharedTerminalTexts ForeignTexts => PosSharedTerminalTexts.ForLocale(Session.Locale);

    void WireForeign()
    {
        // This is a delegate, so the operator and their approve permission are read each time it
        // runs, not when it is wired.
        Ctl.ForeignContext = () =>
        {
            var op = Session.Operator.Value;
            return (PosForeignTable.ApproachWaiter(op.Operator?.Sub, op.Operator?.Role), op.Permissions?.CanApprove ?? false);
        };
        Ctl.ForeignRefusedFlash = waiter => Session.ShowFlash(PosForeignTable.Fill(ForeignTexts.ForeignView, waiter));
    }

    void OnForeignInputs(OperatorUiState state)
    {
        if (_ui.TargetOrder is not null && _ui.View.MenuExtras.SharedTerminal.On) QueueRender();
    }

    /// <summary>Tells how the order on this ticket belongs to another waiter: a calm info card
    /// naming who opened it, or a warning card with a lock when access is restricted, carrying
    /// the unlock button where the table is locked.</summary>
    UIElement? ForeignBanner()
    {
        // Runs on every banner build. The assignments replace the previous handlers rather than
        // adding to them.
        WireForeign();
        var verdict = Ctl.ForeignVerdict;
        if (verdict == PosForeignVerdict.None || _ui.TargetOrder is not { } order) return null;
        var access = Ctl.ForeignAccess;
        // Ask access starts the approval from inside the render. _foreignAsking stops the same key
        // from prompting again on each redraw.
        if (access == PosForeignAccess.Ask) _ = ForeignAskAsync(false);
        var texts = ForeignTexts;
        var restricted = access != PosForeignAccess.Full;
        var text = Ux.Text(PosForeignTable.Fill(restricted ? texts.ForeignView : texts.ForeignLead, order.WaiterName), "Garvora.Text.Body", null, false, true);
        text.VerticalAlignment = VerticalAlignment.Center;
        var dock = new DockPanel { LastChildFill = true };
        // Only a locked table seen view-only gets the unlock button.
        if (restricted && verdict == PosForeignVerdict.Locked && access == PosForeignAccess.ViewOnly)
        {
            var unlock = Ux.Button(texts.ForeignUnlock, Ux.Id("pos-foreign-table-unlock"), () => _ = ForeignAskAsync(true), ButtonKind.Normal, true);
            unlock.Margin = new Thickness(8, 0, 0, 0);
            DockPanel.SetDock(unlock, Dock.Right);
            dock.Children.Add(unlock);
        }
        var icon = Ux.Text(restricted ? "🔒" : "👤", "Garvora.Text.Body", null, false, false);
        icon.Margin = new Thickness(0, 0, 8, 0);
        icon.VerticalAlignment = VerticalAlignment.Center;
        DockPanel.SetDock(icon, Dock.Left);
        dock.Children.Add(icon);
        dock.Children.Add(text);
        var card = new Border { Child = dock, Margin = new Thickness(4, 4, 4, 2) };
        card.SetResourceReference(FrameworkElement.StyleProperty, restricted ? "Pos.Banner.Warning" : "Pos.Banner.Info");
        return Ux.Group(restricted ? "pos-foreign-table-view" : "pos-foreign-table-lead", card, text.Text);
    }

    async Task ForeignAskAsync(bool force = false)
    {
        var key = Ctl.ForeignKey;
        // An empty key means there is nothing to approve. The same key already in flight is not
        // asked twice.
        if (key.Length == 0 || _foreignAsking == key) return;
        // force comes from the unlock button and skips the Ask check. A view-only table can then
        // still request approval.
        if (!force && Ctl.ForeignAccess != PosForeignAccess.Ask) return;
        _foreignAsking = key;
        try
        {
            var waiter = _ui.TargetOrder?.WaiterName;
            var approval = await _shell.Models.Operator.RequestApprovalAsync(ApprovalKind.ForeignTable, PosForeignTable.Fill(ForeignTexts.ForeignPinHint, waiter));
            Ctl.ForeignAnswered(key, TakingApprovals.ToTaking(approval), Session.Operator.Value.Operator?.Name);
        }
        finally
        {
            // Cleared in finally so a failed or cancelled approval still allows a later ask and
            // redraws the banner.
            _foreignAsking = "";
            QueueRender();
        }
    }

    PosTakingLayout TakingLayoutFor(PosTakingGeometry geometry, double w, double h) =>
        PosWebLayouts.ForTaking(geometry, w, h,
            PosWebLayoutEnv.Of(Session.ScreenSize, Session.ScreenProbe, _shell.Window.AppTheme.Touch, w, h), _lay?.Placement);

    PosTicketHeaderDensity HeaderDensityNow =>
        PosWebLayouts.HeaderDensity(_lay?.Kind ?? default(PosWebLayoutKind), _lay?.TicketCompact ?? false, HeaderMode == PosTicketHeaderMode.Compact);

    bool HeaderGuestsInline => PosWebLayouts.GuestsInline(HeaderDensityNow, TicketDockWidth);

    bool HeaderStatusInline => PosWebLayouts.StatusInline(HeaderDensityNow);

    /// <summary>
    /// Falls back to the pane's measured width when the layout has no positive menu width.
    /// </summary>
    double MenuWidthNow => _lay?.MenuWidth is double w && w > 0 ? w : _menuPane.ActualWidth;

    /// <summary>A narrow menu bar shows the command's icon instead of its text; the text moves
    /// to the tooltip and the automation name.</summary>
    void MenuBarIconOnly(UIElement el, PosCommandState c)
    {
        if (PosWebLayouts.MenuBarLabel(c.Id, MenuWidthNow)) return;
        // The key may come wrapped in a Border, so the button is looked for inside one too.
        var button = el as Button ?? (el as Border)?.Child as Button;
        if (button?.Content is not string label) return;
        var commandLabel = CommandLabel(c.Id);
        var icon = PosWebLayouts.MenuBarIcon(c.Id, commandLabel, c.Badge);
        // Nothing changes when the icon form equals the current text.
        if (icon == label) return;
        button.Content = icon;
        // ??= keeps a tooltip the key already had.
        button.ToolTip ??= label;
        AutomationProperties.SetName(button, label);
        button.MinWidth = ArrangeEdge;
    }

    string GeomStatus(PosTakingLayout lay)
    {
        // Invariant culture keeps the status string the same across locales. Rounding drops
        // fractions, e.g. 1279.6 becomes "1280".
        var inv = CultureInfo.InvariantCulture;
        return $" view={Math.Round(ActualWidth).ToString(inv)}x{Math.Round(ActualHeight).ToString(inv)} menu={Math.Round(lay.MenuWidth).ToString(inv)} compact={(lay.TicketCompact ? "yes" : "no")} touch={(_shell.Window.AppTheme.Touch ? "yes" : "no")}";
    }

    /// <summary>True when a layout flag that shapes the ticket changed since the last layout;
    /// the first layout only records the key.</summary>
    bool GeomKeyChanged(PosTakingLayout lay)
    {
        // A side ticket is measured by its own width. Any other placement spans the whole view.
        var width = lay.Placement == PosTicketPlacement.Side ? lay.TicketWidth : ActualWidth;
        var density = PosWebLayouts.HeaderDensity(lay.Kind, lay.TicketCompact, HeaderMode == PosTicketHeaderMode.Compact);
        var key = (lay.TicketCompact, PosWebLayouts.GuestsInline(density, width),
            PosTicketBlocks.DockLabels(width, _shell.Window.AppTheme.Touch), PosWebLayouts.StatusInline(density));
        // The first layout has no previous key, so it only records one and reports false. A later
        // flip of, say, TicketCompact reports true once.
        var changed = _geomKey is { } previous && previous != key;
        _geomKey = key;
        return changed;
    }

    /// <summary>The context header as ONE flow: status where it fits inline, then one row with
    /// tab, table, open orders, guests, the upsell fold and the details toggle, then the table
    /// picker, the details block and the guest bar.</summary>
    UIElement TicketHeaderFlow(PosTicketWebTexts tw, PosTicketHeaderMode mode)
    {
        var stack = new StackPanel();
        var density = HeaderDensityNow;
        var statusInline = HeaderStatusInline;
        var guestsInline = HeaderGuestsInline;
        // The ⋯ toggle reveals the guests where they don't fit inline.
        var guestsShow = guestsInline || _headerMore;
        // Status goes here only when it fits inline. Otherwise the details block gets it (see
        // !statusInline below).
        if (statusInline && HeaderStatusRow() is { } statusIn) stack.Children.Add(statusIn);

        var row = new HeaderFlowRow { Margin = new Thickness(0, 2, 0, 6) };
        // `TabNameField` hosts its own label, so it sits vertically centered like the table
        // button next to it.
        if (PosTicketWeb.TabNameInHeader(_ui!, ServiceMode))
            if (TabNameField() is FrameworkElement tn) {
                tn.Width = 144; tn.VerticalAlignment = VerticalAlignment.Center;
                row.Add(tn, 0, anchor: false);
            }
        if (PosTicketWeb.TableButtonOn(_ui!, ServiceMode))
            // Without a selected order the table button only shows where the table is a button;
            // otherwise the picker is rendered after the row.
            if (TableAsButton || _ui!.TargetOrder is not null)
                row.Add(TableHeadWeb(tw), PosWebLayouts.HeaderAnchorMin(density, TicketDockWidth), anchor: true);
        if (PosTicketWeb.OpenOrdersOn(_ui.View))
        {
            row.Add(Tight(Flat(OpenOrdersHeadButton(tw))), 0);
            if (PosTicketWeb.OnlineOrdersInRow(_ui.View, guestsInline, _headerMore))
                row.Add(Tight(Flat(OnlineOrdersHeadButton(tw))), 0);
        }
        if (guestsShow)
            if (HeaderGuestItems(tw) is { Count: > 0 } gs)
            {
                var guestRow = new HeaderFlowRow();
                foreach (var g in gs) guestRow.Add(Tight(g), 0);
                row.Add(Ux.Group("pos-ticket-header-guests", guestRow), 0);
            }
        // The upsell fold joins the header cluster only while it has something to offer;
        // a press opens or shuts it.
        if (_upsellFoldCount > 0)
        {
            var upsellTt = UpsellTexts.ForLocale(Session.Locale);
            var upsell = Ux.Button(PosTicketWeb.UpsellFoldLabel(_upsellFoldCount), Ux.Id("pos-upsell-fold"), () =>
            {
                _upsellOpen = !_upsellOpen;
                RenderTicket();
            }, _upsellOpen ? ButtonKind.Tonal : ButtonKind.Quiet, true);
            upsell.ToolTip = upsellTt.Title;
            upsell.MinHeight = ArrangeEdge;
            row.Add(upsell, 0);
        }
        // The toggle sits after the guests/open flow.
        if (PosTicketWeb.HeaderToggle(mode))
        {
            // High density shows order, badge and ⋯. Inline guests show badge and ⋯. Anything
            // tighter shows a bare ⋯.
            var more = Ux.Button(density == PosTicketHeaderDensity.High
                    ? PosTicketWeb.OrderLabel(_ui, tw) + " · " + OrderBadgeWeb(tw) + " ⋯"
                    : guestsInline ? OrderBadgeWeb(tw) + " ⋯" : "⋯",
                Ux.Id("pos-ticket-details-toggle"), () =>
                {
                    _headerMore = !_headerMore;
                    RenderTicket();
                }, _headerMore ? ButtonKind.Tonal : ButtonKind.Quiet, true);
            // The name and tooltip describe what the next press does, so they flip with
            // _headerMore.
            var moreName = _headerMore ? tw.DetailsHide : tw.DetailsShow;
            AutomationProperties.SetName(more, moreName);
            more.ToolTip = moreName;
            more.MinWidth = ArrangeEdge;
            more.MinHeight = ArrangeEdge;
            more.Padding = new Thickness(8, more.Padding.Top, 8, more.Padding.Bottom);
            row.Add(more, 0);
        }
        stack.Children.Add(Ux.Group("pos-ticket-context-row1", row));

        // When the table is not a button, the picker takes its own line under the row.
        if (TablePickerOn && !TableAsButton) stack.Children.Add(TablePicker());
        if (_headerMore && HeaderMoreBlock(tw, !statusInline, false) is { } moreBlock) stack.Children.Add(moreBlock);
        if (GuestAssignBar() is { } guestBar) stack.Children.Add(guestBar);
        return Ux.Group("pos-ticket-header", stack);
    }
}
