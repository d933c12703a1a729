/*
 * Builds the parts of the order-taking screen that move an open order to another table, show and
 * edit a delivery ticket's details and fee, send delivery tickets to the courier, and route ticket
 * dock commands into checkout. Most methods read the current `_ui` snapshot to build WPF elements.
 * Changes go through `Ctl` or `Session.Monitor`, and `QueueRender` is then called so the screen is
 * rebuilt from the new state. Delivery quoting, editing and the fee line share the ticket's
 * `Delivery` record, where a manual fee takes precedence over the fee derived for the cart.
 */
using System;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using Garvora.Orders.Bill;
using Garvora.Orders.Hall;
using Garvora.Orders.Logic;
using Garvora.Core.Models;
using DravaTra.App.Design;
using DravaTra.App.Design.ServiceWindows;
using DravaTra.Catalog;
using DravaTra.App.Session;
using DravaTra.App.Strings;
using DravaTra.App.Ui;
using DravaTra.OrderLifecycle;
using DravaTra.Controller;
using DravaTra.Taking;
using Garvora.UI.Controls;
using Garvora.UI.Input;
using static DravaTra.App.Ui.Ux;
using static DravaTra.Controller.PosOrderController;

namespace DravaTra.App.Screens;

public sealed partial class OrderTakingView : UserControl
{
    /// <summary>
    /// Shows a sheet of candidate tables. Picking a free one closes the sheet, then the order is
    /// transferred through the monitor and reopened locally at the new table.
    /// </summary>
    internal async Task OpenReseatAsync()
    {
        var order = _ui.TargetOrder;
        if (order is null)
        {
            return;
        }
        // A draft with lines still in it cannot be moved, so a flash is shown instead of the
        // sheet.
        if (_ui.DraftMode && _ui.Lines.Count > 0)
        {
            Session.ShowFlash(PosAppStrings.ServiceGuestPayUnsent);
            return;
        }

        // The source label is the table name when it is not blank, otherwise the raw code,
        // otherwise empty.
        var from = string.IsNullOrWhiteSpace(order.QrCodeName) ? order.QrCode ?? "" : order.QrCodeName;
        var candidates = TransferLogic.Candidates(order, _ui.AvailableTables, Session.Monitor.Orders.Orders);
        // `picked` and `dlg` are captured by the button callbacks. `dlg` is still null while the
        // buttons are built and is assigned before the sheet opens, hence the `?.` call.
        TransferCandidate picked = null;
        GarvoraDialog dlg = null;
        var body = new StackPanel { MinWidth = 380 };
        body.Children.Add(Muted(PosAppStrings.BillTransferFrom(from)));
        // With no candidates the sheet still opens, showing a "none" message and only the cancel
        // button.
        if (candidates.Count == 0)
        {
            body.Children.Add(Group("transfer-none",
                Text(PosAppStrings.BillTransferNone, "Garvora.Text.Body", null, false, true),
                PosAppStrings.BillTransferNone));
        }
        // Candidates are split by `Busy`: free tables get pickable buttons and busy ones are
        // listed for information only.
        var free = candidates.Where(c => !c.Busy).ToList();
        var busy = candidates.Where(c => c.Busy).ToList();
        if (free.Count > 0)
        {
            body.Children.Add(Section(PosAppStrings.BillTransferFree));
        }
        var freeRow = new WrapPanel();
        foreach (var c in free)
        {
            var btn = Ux.Button(c.Name, Id("transfer-table-" + c.CodeId), () =>
            {
                picked = c;
                dlg?.RequestClose(true);
            }, ButtonKind.Normal, true);
            btn.Margin = new Thickness(0, 0, 6, 6);
            btn.MinWidth = 88;
            btn.MinHeight = ArrangeEdge;
            freeRow.Children.Add(btn);
        }
        // The free row is added even when empty, keeping the layout the same in every case.
        body.Children.Add(freeRow);
        if (busy.Count > 0)
        {
            body.Children.Add(Section(PosAppStrings.BillTransferBusy));
            body.Children.Add(Caption(PosAppStrings.BillTransferBusyHint));
            var busyRow = new WrapPanel();
            foreach (var c in busy)
            {
                // Busy buttons pass `false` where free ones pass `true`, and their click does
                // nothing, so they cannot set `picked`.
                var btn = Ux.Button(c.Name, Id("transfer-busy-" + c.CodeId), () => { }, ButtonKind.Normal, false);
                btn.Margin = new Thickness(0, 0, 6, 6);
                btn.MinWidth = 88;
                busyRow.Children.Add(btn);
            }
            body.Children.Add(busyRow);
        }
        // The secondary button is hidden and the primary one cancels. Any close without a table
        // pick leaves `picked` null.
        dlg = TestIdExtensions.TestId(new GarvoraDialog
            {
                Title = PosAppStrings.BillTransferTitle(order.OrderNumber),
                Content = new ScrollViewer
                {
                    Content = body, MaxHeight = 520, VerticalScrollBarVisibility = ScrollBarVisibility.Auto
                },
                ShowSecondary = false,
                PrimaryText = PosAppStrings.PosCancel,
                PrimaryTestId = Id("transfer-cancel"),
                SecondaryTestId = Id("transfer-cancel")
            }, "transfer-table-sheet");
        await GarvoraDialogs.ShowAsync(this, dlg);
        // Binds `target` only when a table was picked; otherwise the method ends with nothing
        // changed.
        if (picked is not { } target)
        {
            return;
        }

        var unconfirmed = PosAppStrings.BillTransferUnconfirmed(order.OrderNumber, target.Name);
        var done = PosAppStrings.BillTransferDone(target.Name);
        var result = await Session.Monitor.TransferOrderToTableAsync(order, target.CodeId, target.Name, unconfirmed, done);
        if (!result.Success)
        {
            // On failure the block reason is worked out again. A known block maps to a
            // string-table key "Bill" plus its block key; otherwise the monitor's error is shown,
            // or the unconfirmed text if that is null.
            var reason = TableTransfer.Block(order, target.CodeId, order.LocationId);
            Session.ShowFlash(reason is { } blocked
                ? PosAppStrings.Table.Get("Bill" + TransferLogic.BlockKey(blocked))
                : result.Error ?? PosAppStrings.BillTransferUnconfirmed(order.OrderNumber, target.Name));
            return;
        }
        Session.ShowFlash(done);
        // `with` builds a copy carrying the new table code and name, so the reopened order matches
        // the transfer without re-reading it from the monitor.
        _taking.OpenOrder(order with { QrCode = target.CodeId, QrCodeName = target.Name });
    }

    /// <summary>
    /// Resolved on each access, so the texts follow the current session locale.
    /// </summary>
    private PosDeliveryTexts DlTexts => PosDeliveryTexts.ForLocale(Session.Locale);

    /// <summary>
    /// Returns null when the workspace has no layout; otherwise the layout part for the screen's
    /// form factor is planned against the current design.
    /// </summary>
    internal Design.ServiceWindows.PosWindowPlan WindowPlan(string window)
    {
        var layout = _ui.View.Workspace.Workspace?.Layout;
        if (layout is null)
        {
            return null;
        }

        var part = PosScreenLayouts.PartFor(layout, _ui.View.Screen.FormFactor);
        return PosWindowZoneRules.Plan(window, part, DesignNow?.Design);
    }

    /// <summary>
    /// Only the language part of the locale is sent: "de-AT" or "de_AT" gives "de", and a blank
    /// locale gives "en".
    /// </summary>
    internal Func<string, System.Threading.CancellationToken, Task<string>> DeliveryGeocoder(string locale)
        => PosGeocoder.HttpGet(GeoHttp, Session.Auth.Sessions.Brand.ApiBase,
            string.IsNullOrWhiteSpace(locale) ? "en" : locale.Split('-', '_')[0]);

    private async Task QuoteDeliveryIfDueAsync(bool force = false)
    {
        // Quoting runs only when forced (the calc button) or when the controller reports a quote
        // is due for the current taking state.
        if (!force && !PosOrderController.DeliveryQuoteDue(Ctl.Taking.Value))
        {
            return;
        }

        var pending = Ctl.QuoteDeliveryAsync(DeliveryGeocoder(Session.Locale), Session.Life);
        // Rendering before the await lets the in-progress state show. The second render shows the
        // finished quote.
        QueueRender();
        await pending;
        QueueRender();
    }

    /// <summary>
    /// Builds a line such as "Fee: 4.50 · zone, km, ETA". The badge is empty while the quote is
    /// stale, and empty parts are dropped by the `Where`, so no dangling separator appears.
    /// </summary>
    private string DeliveryFeeLine()
    {
        var dl = DlTexts;
        var badge = _ui.DeliveryStale
            ? ""
            : PosDeliveryQuote.Badge(
                _ui.DeliveryQuote, dl.ZoneLabel, dl.DistanceKm, dl.EtaMinutes);
        // A dash is shown when neither a manual fee nor a cart-derived fee exists; otherwise the
        // ticket's fee amount is formatted.
        var fee = (_ui.Delivery?.ManualFee ?? _ui.DeliveryFeeForCart) is null
            ? "—" : Price(_ui.DeliveryFeeAmount, _ui.Currency);
        return string.Join(" · ", new[] { dl.Fee + ": " + fee, badge }
            .Where(x => x.Length > 0));
    }

    /// <summary>
    /// Adds status rows in a fixed order: geocoding progress, stale quote, address not found, then
    /// the zone and order-amount notices.
    /// </summary>
    private void DeliveryNotices(StackPanel col)
    {
        var dl = DlTexts;
        var d = _ui.Delivery;
        if (d is { Geocoding: true })
        {
            col.Children.Add(Caption("🧮 " + dl.Calc + "…"));
        }
        if (_ui.DeliveryStale)
        {
            col.Children.Add(Banner(dl.Stale, BannerTone.Warning, Id("pos-delivery-stale")));
        }
        if (d is { GeocodeMissed: true })
        {
            col.Children.Add(Banner(dl.NotFound, BannerTone.Warning, Id("pos-delivery-not-found")));
        }
        var n = _ui.DeliveryNotices;
        if (n.OutsideZone)
        {
            col.Children.Add(Banner(dl.OutsideZone, BannerTone.Warning, Id("pos-delivery-outside-zone")));
        }
        if (n.BelowMinOrder is not null)
        {
            // The minimum order amount is put into the text's `{amount}` placeholder, matched by
            // ordinal comparison.
            col.Children.Add(Banner(
                dl.BelowMinOrder.Replace("{amount}", Price(n.BelowMinOrder.Value, _ui.Currency), StringComparison.Ordinal),
                BannerTone.Warning, Id("pos-delivery-below-min")));
        }
        // Binds the threshold only when set and shows it as "(amount+)".
        if (n.FreeByThreshold is { } free)
        {
            col.Children.Add(Banner($"✓ {dl.FreeByThreshold} ({Price(free, _ui.Currency)}+)",
                BannerTone.Success, Id("pos-delivery-free")));
        }
    }

    /// <summary>
    /// Any value other than the two named methods, including null, is labelled as cash.
    /// </summary>
    private string DeliveryPayLabel(string method) => method switch
    {
        "card-on-delivery" => DlTexts.PayCardOnDelivery,
        "online" => DlTexts.PayOnline,
        _ => DlTexts.PayCash
    };

    /// <summary>
    /// Offers the delivery slip for a saved order only when slips are on for it. The button is also
    /// dropped when the online-orders window is arranged and the slip is not among its shown items.
    /// </summary>
    private UIElement SavedDeliverySlip()
    {
        var order = _ui.TargetOrder;
        if (order is null || !PosPaperDocs.DeliverySlipOn(Session, order))
        {
            return null;
        }
        var slip = Ux.Button(
            PosPaperDocs.Label("delivery.slip"), Id("pos-delivery-slip"),
            () => PosPaperDocs.DeliverySlipAsync(Session, order), ButtonKind.Tonal);
        slip.HorizontalAlignment = HorizontalAlignment.Left;
        slip.Margin = new Thickness(0, 4, 0, 6);
        var plan = WindowPlan("onlineOrders");
        // With no plan, or an unarranged one, the slip is always shown.
        return plan is { Arranged: true } && !plan.Shown("deliverySlip") ? null : slip;
    }

    /// <summary>
    /// Combines the slip button with the whole-order print menu, returning whichever exists, both
    /// in a row, or null.
    /// </summary>
    private UIElement SavedOrderDocs()
    {
        var slip = SavedDeliverySlip();
        var menu = _ui.TargetOrder is { } order ? PrintDocsWholeOrder.MenuButton(_shell, order) : null;
        if (menu is null)
        {
            return slip;
        }

        // The menu gets a left gap only when the slip sits before it.
        menu.Margin = new Thickness(slip is null ? 0 : 8, 4, 0, 6);
        return slip is null ? menu : new WrapPanel { Children = { slip, menu } };
    }

    private UIElement DeliveryBlock()
    {
        // Tickets that are not delivery tickets show only the saved-order documents here.
        if (!_ui.IsDeliveryTicket || _ui.Delivery is null)
        {
            return SavedOrderDocs();
        }

        var dl = DlTexts;
        var col = Column(2, Text("🛵 " + dl.Title, "Garvora.Text.Body", null, true, true));
        var c = _ui.Customer;
        // Name and masked phone are joined, skipping blank values, so the caption is left out
        // entirely when both are missing.
        var meta = string.Join(" · ", new[] { c?.Name, c is null ? null : PosCustomer.Mask(c.Phone) }
            .Where(s => !string.IsNullOrWhiteSpace(s)));
        if (meta.Length > 0)
        {
            col.Children.Add(Caption(meta));
        }
        var d = _ui.Delivery;
        var addressText = Text(string.IsNullOrWhiteSpace(d.Address)
            ? dl.AddressLabel + ": —" : d.Address, "Garvora.Text.Body", null, false, true);
        addressText.TextWrapping = TextWrapping.Wrap;
        col.Children.Add(addressText);
        if (d.Notes is { Length: > 0 } note)
        {
            var noteText = Caption(note);
            noteText.TextWrapping = TextWrapping.Wrap;
            col.Children.Add(noteText);
        }
        col.Children.Add(Caption(dl.PayLabel + ": " + DeliveryPayLabel(d.PayMethod)));
        var feeLine = Text(DeliveryFeeLine(), "Garvora.Text.Body", null, false, true);
        feeLine.TextWrapping = TextWrapping.Wrap;
        col.Children.Add(Group("pos-delivery-quote", feeLine, dl.Fee));
        DeliveryNotices(col);
        if (!_ui.DeliveryValid)
        {
            col.Children.Add(Banner(dl.DetailsRequired, BannerTone.Warning,
                Id("pos-delivery-required")));
        }
        var actions = new WrapPanel { Margin = new Thickness(0, 4, 0, 0) };
        actions.Children.Add(Ux.Button(dl.Edit, Id("pos-delivery-edit"),
            () => EditDeliveryAsync(), ButtonKind.Tonal, !_ui.Submitting));
        if (_ui.DeliveryCanQuote)
        {
            actions.Children.Add(Ux.Button("🧮 " + dl.Calc, Id("pos-delivery-calc"),
                () => QuoteDeliveryIfDueAsync(true), ButtonKind.Normal,
                !_ui.Submitting && d is { Geocoding: false } && d.Address.Trim().Length > 0));
        }
        // Recalc is offered only when a manual fee overrides a fresh derived fee and they differ
        // by more than 0.004. For example, manual 5.00 against derived 4.99 shows it, while 4.996
        // does not.
        if (d.ManualFee is { } manual && _ui.DeliveryFeeForCart is { } derived
            && !_ui.DeliveryStale && Math.Abs(derived - manual) > 0.004)
        {
            actions.Children.Add(Ux.Button($"↺ {dl.FeeRecalc} ({Price(derived, _ui.Currency)})",
                Id("pos-delivery-recalc"),
                () =>
                {
                    Ctl.RecalcDeliveryFee();
                    QueueRender();
                },
                ButtonKind.Normal, !_ui.Submitting));
        }
        // Margins are set after all buttons are added, so optional buttons get the same spacing.
        foreach (var child in actions.Children)
        {
            if (child is FrameworkElement btn)
            {
                btn.Margin = new Thickness(0, 0, 6, 4);
            }
        }
        var plan = WindowPlan("onlineOrders");
        // The window plan may rearrange the action row for the delivery ticket zone.
        PosWindowArrange.Apply(actions, plan, "deliveryTicket", _shell);
        col.Children.Add(actions);
        var box = new Border
        {
            Child = col,
            Margin = new Thickness(0, 4, 0, 6)
        };
        box.SetResourceReference(FrameworkElement.StyleProperty, "Pos.Banner.Info");
        return Group("pos-delivery-section", box, dl.Title);
    }

    private UIElement DeliveryTypeChip()
    {
        // The chip appears only when building a new ticket (no target order) at a location whose
        // delivery config is enabled.
        if (_ui.TargetOrder is not null || _ui.Location?.DeliveryConfig?.Delivery is not { Enabled: true })
        {
            return null;
        }

        var chip = Ux.Chip(PosAppStrings.OrderTypeDelivery, _ui.IsDeliveryTicket,
            Id("pos-order-type-delivery"), () =>
            {
                // Reads live controller state at click time. A ticket already in delivery mode, or
                // a failed start, does nothing.
                if (Ctl.Taking.Value.IsDeliveryTicket || !Ctl.StartDeliveryTicket(null, null))
                {
                    return;
                }
                QueueRender();
                // The editor opens without awaiting so the click handler returns at once.
                _ = EditDeliveryAsync();
            });
        chip.MinHeight = ArrangeEdge;
        chip.IsEnabled = !_ui.Submitting;
        return chip;
    }

    private async Task EditDeliveryAsync()
    {
        // Uses the controller's current value rather than `_ui`, so the form reflects state at the
        // moment it opens.
        var ui = Ctl.Taking.Value;
        var t = ui.IsDeliveryTicket ? ui.Delivery : null;
        if (t is null)
        {
            return;
        }
        var dl = DlTexts;
        var name = Input(Id("pos-customer-name"), dl.NamePlaceholder,
            ui.Customer?.Name ?? "", maxLength: 80);
        var phone = Input(Id("pos-customer-phone"), dl.PhoneLabel,
            ui.Customer?.Phone ?? "", maxLength: 20);
        var address = Input(Id("pos-delivery-address"), dl.AddressPlaceholder, t.Address, maxLength: 300);
        address.TextWrapping = TextWrapping.Wrap;
        address.AcceptsReturn = false;
        var notes = Input(Id("pos-delivery-notes"), dl.NotesPlaceholder, t.Notes ?? "", maxLength: 300);
        // The prefill is the manual fee if set, else the cart-derived fee, else empty. This value
        // also decides `feeProvided` on save.
        var feeText = (t.ManualFee ?? ui.DeliveryFeeForCart) is { } fe ? FeeField(fe) : "";
        var fee = Input(Id("pos-delivery-fee"), dl.FeeLabel, feeText,
            decimalInput: true, maxLength: 12);
        // `_pay` holds the method passed on save. It is seeded from the ticket before the payment
        // picker is mounted into `payHost`.
        _pay = t.PayMethod;
        payHost = new ContentControl { IsTabStop = false, Focusable = false };
        MountPayment();
        var content = Column(4,
            Labeled(dl.NameLabel, name), Labeled(dl.PhoneLabel, phone),
            Labeled(dl.AddressLabel, address), Labeled(dl.NotesPlaceholder, notes),
            Labeled(dl.FeeLabel, fee), Labeled(dl.PayLabel, payHost));
        var dlg = TestIdExtensions.TestId(new GarvoraDialog
            {
                Title = "🛵 " + dl.Title, Content = Scrolled(content, 520),
                PrimaryText = dl.Save, SecondaryText = dl.Cancel,
                PrimaryTestId = Id("pos-delivery-save"),
                SecondaryTestId = Id("pos-delivery-cancel")
            }, "pos-delivery-sheet");
        if (await GarvoraDialogs.ShowAsync(this, dlg))
        {
            // Details are saved only when the dialog returns true (Save).
            Ctl.SetDeliveryDetails(name.Text, phone.Text, address.Text, notes.Text, _pay, fee.Text,
                feeProvided: fee.Text.Trim() != feeText);
            QueueRender();
            // Quotes again after saving, but only if the controller says one is due.
            await QuoteDeliveryIfDueAsync();
        }
    }

    /// <summary>
    /// Uses invariant culture with up to two decimals: 4.5 gives "4.5", 4.567 gives "4.57", and
    /// zero or negative gives "0".
    /// </summary>
    private static string FeeField(double fee)
        => fee > 0 ? fee.ToString("0.##", System.Globalization.CultureInfo.InvariantCulture) : "0";

    private async Task SendToCourierAsync()
    {
        // Invalid delivery details stop the send with a flash before the controller is called.
        if (!_ui.DeliveryValid)
        {
            Session.ShowFlash(DlTexts.DetailsRequired);
            return;
        }
        var sent = await Ctl.SubmitTicketAsync(Session.Life, tableSheetChecked: false, voidPromptsBindDraft: false);
        // A null order id means the ticket was not created, so the current ticket is kept for the
        // user to retry.
        if (sent.OrderId is null)
        {
            return;
        }

        Session.ShowFlash(DlTexts.SentToCourier);
        // After a successful send a fresh ticket is started, clearing the sent one from the
        // screen.
        _taking.NewTicket();
    }

    private PosTicketDockTexts DockTexts => PosTicketDockTexts.For(Session.Locale);

    /// <summary>
    /// Maps dock command ids to labels; unknown ids give null.
    /// </summary>
    private string DockCommandLabel(string id) => id switch
    {
        "sendKitchen" => "🔥 " + PosAppStrings.PosSendToKitchen,
        "billQr" => "📲 " + DockTexts.BillQr,
        "payCash" => "💵 " + PosAppStrings.PosPaymentCash,
        "payCard" => "💳 " + DockTexts.PayCard,
        _ => null,
    };

    /// <summary>
    /// Returns whether the id was handled, letting the caller fall back for unknown commands.
    /// </summary>
    private bool RunDockCommand(string id)
    {
        switch (id)
        {
            case "sendKitchen":
                Session.ShowFlash(OrdersStrings.FlashSentToKitchen);
                return true;
            case "billQr":
                CloseTicketSheet();
                // The QR bill is shown without awaiting, after the ticket sheet is closed.
                _ = ShowBillQrAsync();
                return true;
            case "payCash":
            case "payCard":
                // Both pay ids share one path; `MethodOf` turns the dock id into the checkout
                // method.
                PayMethod(PosTicketDock.MethodOf(id));
                return true;
            default:
                return false;
        }
    }

    private void PayMethod(string method)
    {
        if (_shell.Checkout is not { } checkout)
        {
            return;
        }

        // In modes that send without paying, payment needs `CanPay`; otherwise the ticket must be
        // submittable now. `PayMoreEnabled` applies the same split.
        if (DravaTra.Host.TakingScreen.SendsWithoutPay(_ui, ServiceMode)
            ? !DravaTra.Host.TakingScreen.CanPay(_ui) : !CanSubmitNow)
        {
            return;
        }
        CloseTicketSheet();
        // The tip is armed before checkout starts, and the card terminal is armed only for the
        // "card" method.
        ArmTicketTip();
        if (method == "card")
        {
            PaymentView.ArmCardTerminal();
        }
        checkout.CheckoutWith(method);
    }

    private void PayMore()
    {
        ArmTicketTip();
        // The same mode split decides between paying and submitting.
        if (DravaTra.Host.TakingScreen.SendsWithoutPay(_ui, ServiceMode))
        {
            Pay();
        }
        else
        {
            Submit();
        }
    }

    private bool PayMoreEnabled =>
        DravaTra.Host.TakingScreen.SendsWithoutPay(_ui, ServiceMode)
            ? DravaTra.Host.TakingScreen.CanPay(_ui) : CanSubmitNow;

    /// <summary>
    /// The dock layout depends on whether the ticket is a delivery ticket.
    /// </summary>
    private PosTicketDockPlan DockPlan(PosCommandContext ctx) =>
        PosTicketDock.Plan(Scr, ctx, _ui.IsDeliveryTicket);
}
