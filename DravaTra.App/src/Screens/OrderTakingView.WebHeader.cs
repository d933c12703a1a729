/*
 * Builds the WPF pieces of the order-taking view's docked ticket: the footer dock with the send
 * and pay buttons, the web-style ticket header, and small per-line elements such as the quantity
 * chip and serial tags. Every builder reads its state from _ui, the session and the screen
 * settings when it runs, so the elements are fixed until they are rebuilt. Header buttons change
 * view state (_headerMore, _upsellOpen, _selectedLineId) and then call RenderTicket to rebuild.
 * HeaderStatusRow and HeaderGuestItems each call HeaderRowIds to get their chip ids and elements.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Windows;
using Garvora.Core.Models;
using Garvora.Orders.Taking;
using DravaTra.App.Session;
using DravaTra.App.Strings;
using DravaTra.App.Ui;
using DravaTra.Catalog;
using DravaTra.Controller;
using DravaTra.Design.Look;
using DravaTra.Host;
using DravaTra.Service.Upsell;
using DravaTra.Taking;
using MColor = System.Windows.Media.Color;
using WpfControl = System.Windows.Controls.Control;
using MFE = System.Windows.FrameworkElement;
using MOrientation = System.Windows.Controls.Orientation;
using MDock = System.Windows.Controls.Dock;
using MBrushes = System.Windows.Media.Brushes;
using MGrid = System.Windows.Controls.Grid;
using MColumnDefinition = System.Windows.Controls.ColumnDefinition;
using MRowDefinition = System.Windows.Controls.RowDefinition;
using MGridLength = System.Windows.GridLength;
using MGridUnitType = System.Windows.GridUnitType;
using MThickness = System.Windows.Thickness;
using MCornerRadius = System.Windows.CornerRadius;
using MSolidColorBrush = System.Windows.Media.SolidColorBrush;
using MSinkKind = DravaTra.App.Ui.ButtonKind;

namespace DravaTra.App.Screens
{
    public sealed partial class OrderTakingView : System.Windows.Controls.UserControl
    {
        /// <summary>
        /// Builds the footer for the pos-dock-web layout: a total row above an actions row that
        /// holds the send button and the pay group.
        /// </summary>
        private UIElement WebDock()
        {
            var tb = Tb;
            // While _ui.Submitting is set, the button shows the sending text instead of Save;
            // CanSubmitNow sets its enabled state.
            var send = Ux.Button(
                _ui.Submitting ? PosAppStrings.PosTakingSending : tb.Save,
                Ux.Id("taking-send"),
                Submit,
                ButtonKind.Normal,
                CanSubmitNow);
            DockKeySize(send);
            send.HorizontalAlignment = HorizontalAlignment.Stretch;
            // Only a send button that can submit gets the 2 px border in the Pos.TextPrimary
            // resource, so the border shows when sending is possible.
            if (CanSubmitNow)
            {
                send.SetResourceReference(BorderBrushProperty, "Pos.TextPrimary");
                send.BorderThickness = new System.Windows.Thickness(2);
            }
            WirePrintDocsHold(send, "sendKitchen");
            // Amount to pay: the subtotal minus the check discount, plus the service and delivery
            // fees. For example, 20.00 − 2.00 + 1.50 + 3.00 = 22.50.
            var payTotal = _ui.Subtotal - _ui.CheckDiscountAmount + _ui.ServiceFeeAmount + _ui.DeliveryFeeAmount;
            var payFull = "💳 " + tb.Pay + " " + Ux.Price(payTotal, _ui.Currency);
            var pay = Ux.Button(
                payFull,
                Ux.Id("taking-pay"),
                () => { ArmTicketTip(); Pay(); },
                ButtonKind.Critical,
                TakingScreen.CanPay(_ui));
            DockKeySize(pay);
            pay.HorizontalAlignment = HorizontalAlignment.Stretch;
            // The pay button's string content is replaced by a DockPayLabel that holds the label
            // and the price separately. The combined payFull string stays the automation name, set
            // below.
            var payLabel = new DockPayLabel("💳 " + tb.Pay, Ux.Price(payTotal, _ui.Currency));
            pay.Content = payLabel;
            pay.SetResourceReference(FontSizeProperty, "Pos.FontSize.Body");
            pay.Padding = new System.Windows.Thickness(8, 4, 8, 4);
            System.Windows.Automation.AutomationProperties.SetName(pay, payFull);
            // The arrow button runs the same handler as pay (arm the ticket tip, then pay) and has
            // the same CanPay enabled state.
            var payMore = Ux.Button(
                "▾",
                Ux.Id("taking-pay-more"),
                () => { ArmTicketTip(); Pay(); },
                ButtonKind.Tonal,
                TakingScreen.CanPay(_ui));
            // Accessible name for the pay-more button; the ToolTip shows the same string on hover.
            System.Windows.Automation.AutomationProperties.SetName(payMore, DockTexts.PayMore);
            payMore.ToolTip = DockTexts.PayMore;
            DockKeySize(payMore);
            // The width is never below 36. It grows to the arrow minimum from the input look when
            // that value is larger.
            payMore.MinWidth = Math.Max(36, PosChoiceStyles.ArrowMinDip(LookInput));
            payMore.Padding = new System.Windows.Thickness(6, 0, 6, 0);
            // Two-column grid: pay stretches in the star column, and the arrow takes only its own
            // width in the auto column, 8 apart because of its left margin.
            var payGrid = new MGrid();
            payGrid.ColumnDefinitions.Add(new MColumnDefinition { Width = new MGridLength(1, MGridUnitType.Star) });
            payGrid.ColumnDefinitions.Add(new MColumnDefinition { Width = MGridLength.Auto });
            payMore.Margin = new System.Windows.Thickness(8, 0, 0, 0);
            MGrid.SetColumn(payMore, 1);
            payGrid.Children.Add(pay);
            payGrid.Children.Add(payMore);
            // The actions row also gets payLabel, the same instance that is now the pay button's
            // content.
            return Ux.Group("pos-dock-web", Ux.Column(0, new UIElement[] { TotalRowWeb(), DockActionsRowWeb(send, payGrid, payLabel) }));
        }

        // Docked ticket panel on a laid-out screen: the pos-dock-web path.
        private bool WebDockNow
            => Scr.HasLayout && WebDockOn(DockPlan(CommandContext()), false);

        // Ticket stage width: the ticket column's absolute width, else this view's
        // laid-out width.
        private double TicketDockWidth
        {
            get
            {
                var col = _ticketColumn;
                // Star and Auto widths are not absolute, so in those cases ActualWidth is used.
                // ActualWidth stays 0 until the view has been laid out.
                return col != null && col.Width.IsAbsolute ? col.Width.Value : ActualWidth;
            }
        }

        // Panel-width tier for the ticket's own chrome: header/footer pick their
        // label-vs-icon tier from the panel width.
        private bool TicketBarLabels
            => PosTicketBlocks.DockLabels(TicketDockWidth, _shell.Window.AppTheme.Touch);

        // Swaps a command button's text label for its icon-only glyph, keeping the
        // label as accessible name and tooltip.
        private void IconOnlyCommand(UIElement el, DravaTra.Catalog.PosCommandState c)
        {
            // Accepts either a bare Button or a Border whose direct child is a Button. Anything
            // else gives null, and the method returns without changes.
            var button = el as System.Windows.Controls.Button ?? (el as System.Windows.Controls.Border)?.Child as System.Windows.Controls.Button;
            // Only string content can be shortened. Content that is an element or null is left as
            // it is.
            if (button?.Content is not string label)
            {
                return;
            }
            var glyph = PosTicketBlocks.IconOnly(label);
            // When IconOnly returns the label unchanged, there is no shorter glyph, so the text,
            // tooltip and name stay as they are.
            if (glyph == label)
            {
                return;
            }
            button.Content = glyph;
            // Keep an existing automation name when it differs from the short label;
            // set the ToolTip only when it had none.
            var preName = System.Windows.Automation.AutomationProperties.GetName(button);
            if (preName is { Length: > 0 } && preName != label)
            {
                label = preName;
            }
            // `??=` keeps any existing tooltip. Example: label "Split" with a prior name "Split
            // bill" keeps the name "Split bill", and that name becomes the tooltip if the button
            // had none.
            button.ToolTip ??= label;
            System.Windows.Automation.AutomationProperties.SetName(button, label);
            // Uses the same ArrangeEdge minimum as the header buttons in this file, because the
            // glyph content is narrower than the text it replaces.
            button.MinWidth = ArrangeEdge;
        }

        private bool TicketHeaderInTicket
            => TakingScreen.TicketHeaderInTicket(_ui.View);

        /// <summary>
        /// The full header is built only when the view places it inside the ticket. Otherwise the
        /// result is null and no header element is added.
        /// </summary>
        private UIElement? TicketHeaderBlock()
            => TicketHeaderInTicket ? TicketHeaderFull() : null;

        // The active order's assigned table as a plain header button, margin cleared.
        private UIElement? TicketTableButton()
        {
            // A result that is not a FrameworkElement, null included, gives null, because its
            // Margin has to be settable.
            if (TableHeadButton() is not MFE tableButton)
            {
                return null;
            }
            tableButton.Margin = new MThickness(0);
            return tableButton;
        }

        #region Web head

        /// <summary>
        /// The texts are looked up from the session locale on each access, so a locale change shows
        /// up on the next render.
        /// </summary>
        private PosTicketWebTexts Tw
            => PosTicketWebTexts.ForLocale(Session.Locale);

        /// <summary>
        /// The mode is parsed from the view's appearance JSON on every access.
        /// </summary>
        private PosTicketHeaderMode HeaderMode
            => PosTicketWeb.HeaderMode(_ui.View.AppearanceJson);

        /// <summary>
        /// Every mode except Legacy goes to TicketHeaderFlow. Legacy builds a vertical stack with
        /// an optional status row, the context row, the table picker, the guest row, the expandable
        /// details and the guest-assign bar.
        /// </summary>
        private UIElement TicketHeaderWeb()
        {
            var tw = Tw;
            var mode = HeaderMode;
            if (mode != PosTicketHeaderMode.Legacy)
            {
                return TicketHeaderFlow(tw, mode);
            }
            var stack = new System.Windows.Controls.StackPanel();
            // Only Legacy reaches this point, so headless is true, and statusInline, guestsInline
            // and guestsFolded all come out false. The status and guest rows then show up only
            // inside the details block when it is open.
            var headless = mode == PosTicketHeaderMode.Legacy;
            var statusInline = !headless && HeaderStatusInline;
            var guestsInline = !headless && HeaderGuestsInline;
            var guestsFolded = guestsInline && !statusInline;
            if (statusInline && HeaderStatusRow() is { } statusRow)
            {
                stack.Children.Add(statusRow);
            }
            // Context row 1: buttons docked right, the tab name docked left, the
            // table button filling the rest.
            var row1 = new System.Windows.Controls.DockPanel { LastChildFill = true, Margin = new MThickness(0, 2, 0, 6) };
            if (PosTicketWeb.HeaderToggle(mode))
            {
                // A click flips _headerMore and re-renders. The Tonal kind and the hide/show name
                // mark the open state. When guests are inline, the order badge comes before the
                // dots.
                var toggle = Ux.Button(
                    guestsInline ? OrderBadgeWeb(tw) + " ⋯" : "⋯",
                    Ux.Id("pos-ticket-details-toggle"),
                    () => { _headerMore = !_headerMore; RenderTicket(); },
                    _headerMore ? MSinkKind.Tonal : MSinkKind.Normal,
                    true);
                var toggleName = _headerMore ? tw.DetailsHide : tw.DetailsShow;
                System.Windows.Automation.AutomationProperties.SetName(toggle, toggleName);
                toggle.ToolTip = toggleName;
                toggle.MinWidth = ArrangeEdge;
                toggle.MinHeight = ArrangeEdge;
                toggle.Margin = new MThickness(6, 0, 0, 0);
                System.Windows.Controls.DockPanel.SetDock(toggle, MDock.Right);
                row1.Children.Add(toggle);
            }
            // Guests fold into row 1 only when guests are inline and status is not. Each guest
            // item gets a 6 left gap.
            if (guestsFolded
                && HeaderGuestItems(tw) is { Count: > 0 } guestItems)
            {
                var guests = new System.Windows.Controls.StackPanel
                {
                    Orientation = MOrientation.Horizontal,
                    VerticalAlignment = VerticalAlignment.Center,
                };
                foreach (var item in guestItems)
                {
                    if (item is MFE element)
                    {
                        element.Margin = new MThickness(6, 0, 0, 0);
                    }
                    guests.Children.Add(item);
                }
                var guestGroup = Ux.Group("pos-ticket-header-guests", guests);
                System.Windows.Controls.DockPanel.SetDock(guestGroup, MDock.Right);
                row1.Children.Add(guestGroup);
            }
            if (PosTicketWeb.OpenOrdersOn(_ui.View))
            {
                // The online-orders button depends on headless or the HeaderGuestsInline property
                // itself, and on whether details are open, not on the local guestsInline flag.
                if (PosTicketWeb.OnlineOrdersInRow(_ui.View, headless || HeaderGuestsInline, _headerMore))
                {
                    // Right-docked children stack from the outer edge inward in the order they are
                    // added. The toggle sits rightmost, then the guests, online orders, open
                    // orders and the upsell fold.
                    var online = OnlineOrdersHeadButton(tw);
                    System.Windows.Controls.DockPanel.SetDock(online, MDock.Right);
                    row1.Children.Add(online);
                }
                var openOrders = OpenOrdersHeadButton(tw);
                System.Windows.Controls.DockPanel.SetDock(openOrders, MDock.Right);
                row1.Children.Add(openOrders);
            }
            // Shown only for a positive fold count, labelled from that count. A click flips
            // _upsellOpen and re-renders, and the button is Tonal while the upsell is open.
            if (_upsellFoldCount > 0)
            {
                var fold = Ux.Button(
                    PosTicketWeb.UpsellFoldLabel(_upsellFoldCount),
                    Ux.Id("pos-upsell-fold"),
                    () => { _upsellOpen = !_upsellOpen; RenderTicket(); },
                    _upsellOpen ? MSinkKind.Tonal : MSinkKind.Normal,
                    true);
                fold.ToolTip = UpsellTexts.ForLocale(Session.Locale).Title;
                fold.MinHeight = ArrangeEdge;
                fold.Margin = new MThickness(6, 0, 0, 0);
                System.Windows.Controls.DockPanel.SetDock(fold, MDock.Right);
                row1.Children.Add(fold);
            }
            // The tab-name field is docked left at a fixed width of 144. It appears only when the
            // service mode allows it and the field comes back as a FrameworkElement.
            if (PosTicketWeb.TabNameInHeader(_ui, ServiceMode)
                && TabNameField() is MFE { } tabName)
            {
                tabName.Width = 144;
                tabName.Margin = new MThickness(0, 0, 6, 0);
                tabName.VerticalAlignment = VerticalAlignment.Center;
                System.Windows.Controls.DockPanel.SetDock(tabName, MDock.Left);
                row1.Children.Add(tabName);
            }
            // The table button appears when the service mode allows it and either TableAsButton is
            // set or there is a stored order.
            if (PosTicketWeb.TableButtonOn(_ui, ServiceMode)
                && (TableAsButton || _ui.TargetOrder is not null))
            {
                row1.Children.Add(TableHeadWeb(tw));
            }
            else
            {
                // With LastChildFill, the last child ignores its dock and fills the rest of the
                // row. When no table button is shown, this empty Border takes that slot, so the
                // last docked button or the tab name does not stretch.
                row1.Children.Add(new System.Windows.Controls.Border());
            }
            stack.Children.Add(Ux.Group("pos-ticket-context-row1", row1));
            // The inline table picker is used only when the table is not shown as a button.
            if (TablePickerOn && !TableAsButton)
            {
                stack.Children.Add(TablePicker());
            }
            // When status is also inline, the guests get their own row below the context row
            // instead of being folded into it.
            if (guestsInline && !guestsFolded
                && HeaderGuestItems(tw) is { Count: > 0 } guestRow)
            {
                stack.Children.Add(HeaderWrap("pos-ticket-header-guests", guestRow));
            }
            // withStatus and withGuests are false for rows already shown inline, so the details
            // block does not repeat them.
            if (PosTicketWeb.HeaderMoreShown(mode, _headerMore)
                && HeaderMoreBlock(tw, withStatus: !statusInline, withGuests: !guestsInline) is { } moreBlock)
            {
                stack.Children.Add(moreBlock);
            }
            if (GuestAssignBar() is { } guestAssign)
            {
                stack.Children.Add(guestAssign);
            }
            var head = Ux.Group("pos-ticket-header", stack);
            return head;
        }

        // The active order's table button: pick a table on a new order, reseat on a
        // stored one.
        private UIElement TableHeadWeb(PosTicketWebTexts tw)
        {
            // A new order (no TargetOrder) opens the table picker, and a stored order opens
            // reseat. Both async calls are started and their tasks are discarded.
            var table = Ux.Button(
                "🪑 " + PosTicketWeb.TableLabel(_ui, tw),
                Ux.Id("pos-table-button"),
                () => { if (_ui.TargetOrder is null) { _ = PickTableAsync(); } else { _ = OpenReseatAsync(); } },
                ButtonKind.Normal,
                true);
            table.HorizontalAlignment = HorizontalAlignment.Stretch;
            table.HorizontalContentAlignment = System.Windows.HorizontalAlignment.Left;
            table.MinHeight = ArrangeEdge;
            table.ToolTip = tw.PickTable;
            // With a table assigned, the button takes the accent-soft background and foreground
            // resources. Without one, it keeps the normal button look.
            if (_ui.Table is not null)
            {
                table.SetResourceReference(WpfControl.BackgroundProperty, "Pos.AccentSoft");
                table.SetResourceReference(WpfControl.ForegroundProperty, "Pos.OnAccentSoft");
            }
            return table;
        }

        // Open-bills button with a live count badge; opens the open-bills browser.
        private UIElement OpenOrdersHeadButton(PosTicketWebTexts tw)
        {
            // Counts the open bills for the current location id, or for a null id when no location
            // is set. The count is read once, when the button is built.
            var openCount = Ctl.OpenBills(_ui.Location?.Id).Count;
            // The click closes the ticket sheet before opening the open-bills browser.
            var open = Ux.Button(
                "📋",
                Ux.Id("pos-open-orders-button"),
                () => { CloseTicketSheet(); _shell.OpenOpenBills(); },
                ButtonKind.Normal,
                true);
            System.Windows.Automation.AutomationProperties.SetName(open, tw.OpenOrders);
            open.ToolTip = tw.OpenOrders;
            open.MinWidth = ArrangeEdge;
            open.MinHeight = ArrangeEdge;
            // A single-cell Grid lets the badge sit on top of the button.
            var box = new MGrid { Margin = new MThickness(6, 0, 0, 0) };
            box.Children.Add(open);
            // The badge appears only for a positive count. Negative top and right margins push it
            // past the button's top-right corner. Hit testing is off so clicks reach the button,
            // and its fixed RGB background does not come from the theme.
            if (openCount > 0)
            {
                var badge = new System.Windows.Controls.Border
                {
                    Child = new System.Windows.Controls.TextBlock
                    {
                        Text = openCount.ToString(CultureInfo.InvariantCulture),
                        FontSize = 11,
                        FontWeight = System.Windows.FontWeights.Bold,
                        Foreground = MBrushes.White,
                        HorizontalAlignment = HorizontalAlignment.Center,
                    },
                    Background = new MSolidColorBrush(MColor.FromRgb(0x25, 0x63, 0xEB)),
                    CornerRadius = new MCornerRadius(10),
                    MinWidth = 20,
                    Height = 20,
                    Padding = new MThickness(4, 1, 4, 0),
                    HorizontalAlignment = HorizontalAlignment.Right,
                    VerticalAlignment = VerticalAlignment.Top,
                    Margin = new MThickness(0, -6, -6, 0),
                    IsHitTestVisible = false,
                };
                System.Windows.Automation.AutomationProperties.SetAutomationId(badge, "pos-open-orders-count");
                box.Children.Add(badge);
            }
            return box;
        }

        // Chip ids for the header's status and guest rows, plus the shift-tasks and
        // table-timer chips.
        private (IReadOnlyList<string> Status, IReadOnlyList<string> Guest,
            UIElement? ShiftDot, UIElement? TimerDot) HeaderRowIds()
        {
            // Chip facts passed in: hall-admin permission, an attached customer, a non-blank
            // scheduled time, and a "delivery" order type.
            var commands = PosPcCommands.Chips(_ui.View, new PosPcCommands.ChipFacts(
                Session.CanHallAdmin, _ui.Customer is not null,
                !string.IsNullOrWhiteSpace(_ui.ScheduledFor), _ui.OrderType == "delivery"));
            // New shift-tasks and table-timer chips are built on every call. The status and guest
            // rows each call this method, so each gets its own instances; a WPF element can have
            // only one parent.
            var shiftDot = ShiftTasksChip();
            var timer = TableTimerChip();
            // The guest-count flag needs both GuestCountOn and the screen showing "guestCount".
            // The chip flags only tell whether the shift and timer chips exist.
            var (status, guest) = PosTicketWeb.HeaderRows(
                Scr,
                commands,
                shiftDot != null,
                TakingScreen.GuestCountOn(_ui, O, ServiceMode) && Scr.Shows("guestCount"),
                timer != null);
            return (status, guest, shiftDot, timer);
        }

        private UIElement? HeaderStatusRow()
        {
            var (status, _, shiftDot, _) = HeaderRowIds();
            var items = new List<UIElement>();
            foreach (var id in status)
            {
                // The "shiftTasks" id uses the shift chip from HeaderRowIds, other ids go through
                // HeaderChip, and null chips are dropped.
                var chip = id == "shiftTasks" ? shiftDot : HeaderChip(id);
                if (chip != null)
                {
                    items.Add(chip);
                }
            }
            // An empty row gives null, so callers add nothing.
            return items.Count == 0 ? null : HeaderWrap("pos-ticket-header-chips", items);
        }

        private List<UIElement>? HeaderGuestItems(PosTicketWebTexts tw)
        {
            var (_, guest, _, timer) = HeaderRowIds();
            var items = new List<UIElement>();
            foreach (var id in guest)
            {
                UIElement? chip;
                // "guestCount" and "tableTimer" are built here or taken from HeaderRowIds. Any
                // other id goes through HeaderChip, and nulls are skipped.
                switch (id)
                {
                    case "guestCount": chip = GuestChip(tw); break;
                    case "tableTimer": chip = timer; break;
                    default: chip = HeaderChip(id); break;
                }
                if (chip != null)
                {
                    items.Add(chip);
                }
            }
            // The language chip, and the quick button on a stored order, are added after the
            // id-driven chips. A stored order therefore always gives at least one item.
            if (GuestLangChip(tw) is { } langs)
            {
                items.Add(langs);
            }
            // On a stored order: a quick button that starts a new ticket.
            if (_ui.TargetOrder is not null)
            {
                var quick = Ux.Button(
                    "🆕 " + tw.NewOrderAction,
                    Ux.Id("pos-new-order-quick"),
                    () => _taking.NewTicket(),
                    ButtonKind.Primary,
                    true);
                quick.MinHeight = ArrangeEdge;
                items.Add(quick);
            }
            return items;
        }

        // Order badge label: the stored order's status, or the new-order badge.
        private string OrderBadgeWeb(PosTicketWebTexts tw)
        {
            var target = _ui.TargetOrder;
            return target is null ? tw.NewOrderBadge : OrderStatusWeb(target.Status);
        }

        // Expandable header block: optional status and guest rows, then the order
        // detail rows.
        private UIElement? HeaderMoreBlock(PosTicketWebTexts tw, bool withStatus = true, bool withGuests = true)
        {
            var column = new System.Windows.Controls.StackPanel { Margin = new MThickness(0, 0, 0, 6) };
            if (withStatus && HeaderStatusRow() is { } status)
            {
                column.Children.Add(status);
            }
            if (withGuests && HeaderGuestItems(tw) is { Count: > 0 } guest)
            {
                column.Children.Add(HeaderWrap("pos-ticket-header-guests", guest));
            }
            var grid = new MGrid { Margin = new MThickness(0, 2, 0, 0) };
            grid.ColumnDefinitions.Add(new MColumnDefinition { Width = MGridLength.Auto });
            grid.ColumnDefinitions.Add(new MColumnDefinition { Width = new MGridLength(1, MGridUnitType.Star) });
            // Each (label, value) pair becomes one auto-height row: a muted label in the auto
            // column with a 12 right gap, and the value in the star column. With no pairs, the
            // panel is still returned with an empty details box.
            var rows = PosTicketWeb.Details(_ui, tw, OrderStatusWeb);
            for (var i = 0; i < rows.Count; i++)
            {
                grid.RowDefinitions.Add(new MRowDefinition { Height = MGridLength.Auto });
                var label = Ux.Muted(rows[i].Item1);
                label.Margin = new MThickness(0, 1, 12, 1);
                MGrid.SetRow(label, i);
                var value = Ux.Text(rows[i].Item2);
                MGrid.SetRow(value, i);
                MGrid.SetColumn(value, 1);
                grid.Children.Add(label);
                grid.Children.Add(value);
            }
            var details = new System.Windows.Controls.Border
            {
                Child = grid,
                Padding = new MThickness(12, 6, 12, 6),
                CornerRadius = new MCornerRadius(8),
            };
            details.SetResourceReference(System.Windows.Controls.Border.BackgroundProperty, "Pos.BgSurfaceAlt");
            column.Children.Add(Ux.Group("pos-ticket-details", details));
            return Ux.Group("pos-ticket-more", column);
        }

        // Display label for an order status; unknown statuses read as new.
        private static string OrderStatusWeb(string status) => status switch
        {
            "in_progress" => OrdersStrings.StatusInProgress,
            "ready" => OrdersStrings.StatusReady,
            "awaiting_pickup" => OrdersStrings.StatusAwaitingPickup,
            "delivering" => OrdersStrings.StatusDelivering,
            "completed" => OrdersStrings.StatusCompleted,
            "paid" => OrdersStrings.StatusPaid,
            "cancelled" => OrdersStrings.StatusCancelled,
            _ => OrdersStrings.StatusNew,
        };

        // Quantity chip on a ticket line; clicking it selects the line.
        private UIElement QtyChipWeb(TicketLine line)
        {
            // The line id is copied into a local, so the click selects this line by id and then
            // re-renders to show the selection.
            var lineId = line.LineId;
            var chip = Ux.Button(
                PosTicketWeb.QtyChip(line.Quantity),
                Ux.Id("pos-line-qty-chip"),
                () => { _selectedLineId = lineId; RenderTicket(); },
                ButtonKind.Quiet,
                true);
            // Padding is tightened and both minimums are set to zero, so the chip sizes to its
            // text instead of to the button defaults.
            chip.Padding = new MThickness(6, 1, 6, 1);
            chip.MinHeight = 0;
            chip.MinWidth = 0;
            chip.SetResourceReference(FontSizeProperty, "Pos.FontSize.Label");
            chip.SetResourceReference(System.Windows.Controls.Control.BackgroundProperty, "Pos.BgSurfaceAlt");
            chip.FontWeight = System.Windows.FontWeights.Bold;
            chip.SetResourceReference(WpfControl.ForegroundProperty, "Pos.TextPrimary");
            return chip;
        }

        // Non-clickable serial tag lines for a ticket row: the picked serial, and a
        // prompt when one is still missing (danger tone when required).
        private IEnumerable<UIElement> SerialTagsWeb(TicketLine line)
        {
            // An iterator: no elements are built until it is enumerated, and each enumeration
            // builds new ones.
            var tracking = Ctl.SerialTrackingOf(line.ItemId);
            var (serialTag, missing, required) = PosTicketWeb.SerialTags(line, tracking, PosSerialTexts.ForLocale(Session.Locale));
            if (serialTag is not null)
            {
                var serial = Ux.Caption(serialTag);
                // The automation ids include the line id, so each row's tags can be told apart.
                System.Windows.Automation.AutomationProperties.SetAutomationId(serial, "pos-line-serial-" + line.LineId);
                yield return serial;
            }
            if (missing is not null)
            {
                // The missing-serial prompt uses the danger tone when a serial is required and the
                // warning tone otherwise.
                var prompt = Toned(Ux.Caption(missing), required ? "Pos.DangerText" : "Pos.WarningText");
                System.Windows.Automation.AutomationProperties.SetAutomationId(prompt, "pos-line-serial-missing-" + line.LineId);
                yield return prompt;
            }
        }

        private IEnumerable<string> SerialTagsKey(TicketLine line)
        {
            // Gives the same tag and prompt strings that SerialTagsWeb shows, without building
            // elements. Nulls stay in the result, and the required flag is not included.
            var (serialTag, missing, _) = PosTicketWeb.SerialTags(line, Ctl.SerialTrackingOf(line.ItemId), PosSerialTexts.ForLocale(Session.Locale));
            return [serialTag, missing];
        }
        #endregion
    }
}
