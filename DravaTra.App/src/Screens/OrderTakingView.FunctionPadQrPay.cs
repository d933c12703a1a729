/*
 * Builds the order-taking screen's function pad and its workspace header badge, and runs QR
 * payment for the target order. FunctionPad turns the "functionPad" commands into styled buttons,
 * placed either in command order in a UniformGrid or by row, column and span in a cell grid. QR
 * payment is exposed through QrPayCommands. Its context reports whether the location has QR
 * providers, which are cached in _qrProviders and refreshed in the background by
 * LoadQrProvidersAsync. Its "qrPay" action starts QrPayAsync, which shows the link and code,
 * mirrors them on the customer screen, polls the order every three seconds, closes a fully covered
 * order through CloseCoveredAsync, and can hand over to Pay for the remainder.
 */
namespace DravaTra.App.Screens;

using Garvora.Core.Models;
using Garvora.Core.Support;
using Garvora.Orders.Bill;
using Garvora.Orders.Pay;
using DravaTra.Controller;
using DravaTra.Display;
using DravaTra.Money;
using DravaTra.App.Session;
using DravaTra.App.Strings;
using DravaTra.App.Ui;
using DravaTra.Catalog;
using DravaTra.Design.Model;
using DravaTra.Design.Look;
using DravaTra.Icons;
using Garvora.UI.Controls;
using System;
using System.Linq;
using System.Collections.Generic;
using System.Globalization;
using System.Text.Json.Nodes;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

public sealed partial class OrderTakingView : UserControl
{
    // ---- функциональная панель кнопок ----
    private UIElement? FunctionPad(string slot)
    {
        var pad = Scr.Pad;
        // Returns null when the screen has no pad or the pad belongs to another slot, so a caller
        // asking for one slot never renders a pad meant for a different one.
        if (pad is null || pad.RenderSlot != slot) return null;
        var ctx = CommandContext();
        var commands = CommandsIn("functionPad", ctx);
        // An empty command list yields no group at all rather than an empty frame.
        if (commands.Count == 0) return null;
        // Ячейки с row/col/span — своя сетка; иначе сетка по порядку.
        var cells = PadSplit(ctx) is { HasSpans: true } split ? split.Cells : null;
        // The UniformGrid places buttons in command order with pad.Cols columns. The cell grid
        // only defines rows and columns, so each button is positioned with Grid.SetRow and
        // Grid.SetColumn further down.
        Panel grid = cells is null
            ? new UniformGrid { Columns = pad.Cols }
            : PadCellGrid(pad.Cols, cells);
        foreach (var cmd in commands)
        {
            var b = CommandButton(cmd);
            var label = CommandLabel(cmd.Id);
            // Only custom-button ids look up a design override. When one exists, the key look is
            // built from the override's icon instead of from pad.KeyLook.
            var override_ = PosCustomButtons.IsId(cmd.Id) ? DesignNow?.Actions.GetValueOrDefault(cmd.Id) : null;
            var look = override_ is not null ? new PosPadKeyLook(null, override_.Icon) : pad.KeyLook(cmd.Id);
            var display = look?.Label ?? label;
            // The badge is appended only when positive. For example, label "Split" with Badge 3
            // gives "Split · 3", while Badge 0 shows the label alone.
            var text = $"{display}{(cmd.Badge > 0 ? $" · {cmd.Badge}" : "")}";
            // Текст переносится внутри кнопки; иконка — перед текстом.
            var indicator = new TextBlock { Text = text, TextWrapping = TextWrapping.Wrap, TextAlignment = TextAlignment.Center };
            var hasIcon = false;
            // An icon name that PosIcons cannot parse falls back to plain text content, and
            // hasIcon stays false.
            if (look?.Icon is { } iconName && PosIcons.TryParse(iconName, out var iconKind))
            {
                hasIcon = true;
                var row = PosActionIcon.Row(iconKind, indicator);
                row.HorizontalAlignment = HorizontalAlignment.Center;
                b.Content = row;
            }
            else b.Content = indicator;
            // For custom buttons whose icon row is a StackPanel of exactly two children, the icon
            // is moved into a DockPanel, docked left, with the text filling the rest. The row is
            // cleared first because a WPF element can have only one parent.
            if (override_ is not null && b.Content is StackPanel customRow && customRow.Children.Count == 2
                && customRow.Children[0] is { } customIcon)
            {
                customRow.Children.Clear();
                var customContent = new DockPanel { HorizontalAlignment = HorizontalAlignment.Center, LastChildFill = true };
                DockPanel.SetDock(customIcon, Dock.Left);
                customContent.Children.Add(customIcon);
                customContent.Children.Add(indicator);
                b.Content = customContent;
            }
            if (look?.Label is { } customLabel)
            {
                // Своя надпись — в подсказке вместе с именем команды.
                var toolTip = $"{customLabel} — {label}";
                b.ToolTip = toolTip;
                AutomationProperties.SetName(b, toolTip);
            }
            else if (override_ is not null && override_.AccessibleName != label)
            {
                b.ToolTip = override_.AccessibleName;
                AutomationProperties.SetName(b, override_.AccessibleName);
            }
            b.SetResourceReference(FrameworkElement.StyleProperty, "Pos.Button.Key");
            b.SetResourceReference(Control.FontFamilyProperty, "Pos.Font.Ui");
            b.HorizontalAlignment = HorizontalAlignment.Stretch;
            // Large pads get the target height and body font size, and other pads get the chip
            // height and label font size. Resource references keep these values following theme
            // resource changes.
            b.SetResourceReference(FrameworkElement.MinHeightProperty,
                pad.Large ? "Pos.Size.Target" : "Pos.Size.Chip");
            b.SetResourceReference(Control.FontSizeProperty,
                pad.Large ? "Pos.FontSize.Body" : "Pos.FontSize.Label");
            b.Padding = new Thickness(8, 4, 8, 4);
            // Explain may return a wrapper around the button. The wrapper is what gets positioned
            // and added to the grid, while tooltips and item status stay on the button.
            var wrapped = Explain(cmd, b);
            // Теги для UI-автоматизации: своя кнопка и охват ячейки.
            var tags = new List<string>(2);
            // Example: a custom button with a parsed icon whose accessible name equals its label
            // is tagged "icon=<its icon>;label=command". Without a parsed icon the tag records
            // "glyph" instead.
            if (override_ is not null) tags.Add($"icon={(hasIcon ? override_.Icon : "glyph")};label={(override_.AccessibleName != override_.Label ? "own" : "command")}");
            // The cell is matched by command id. When cells is null (uniform grid), this block
            // never runs and no span tag is added.
            if (cells?.FirstOrDefault(x => x.Id == cmd.Id) is { } exCell)
            {
                Grid.SetRow(wrapped, exCell.Row);
                Grid.SetColumn(wrapped, exCell.Col);
                Grid.SetColumnSpan(wrapped, exCell.Span);
                // Only spans wider than one column are tagged, for example "span=2".
                if (exCell.Span > 1) tags.Add("span=" + exCell.Span.ToString(CultureInfo.InvariantCulture));
            }
            if (tags.Count > 0) AutomationProperties.SetItemStatus(b, string.Join(";", tags));
            grid.Children.Add(wrapped);
        }
        var group = Ux.Group("pos-function-pad", grid, PosAppStrings.WinFunctionPadName);
        // The pad above the ticket dock gets only a bottom gap; the other slots get margins on all
        // sides.
        group.Margin = slot == "aboveTicketDock" ? new Thickness(0, 0, 0, 4) : new Thickness(4, 2, 4, 2);
        return group;
    }

    /// <summary>Сетка по клеткам (row/col/span): колонки поровну, строки — авто.</summary>
    private static Grid PadCellGrid(int cols, IReadOnlyList<PosPadCell> cells)
    {
        var g = new Grid();
        // At least one star column is created, even when cols is zero or negative.
        for (var col = 0; col < Math.Max(1, cols); col++) g.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
        // The row count is the highest Row plus one. For example, cells on rows 0 and 2 give three
        // auto-height rows, and an empty list gives one.
        var rows = cells.Count == 0 ? 1 : cells.Max(c => c.Row) + 1;
        for (var row = 0; row < rows; row++) g.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
        return g;
    }

    private void OnPadWidth()
    {
        // A width change queues a render only when the screen has a pad.
        if (_ui.View.Screen.Pad is not null) QueueRender();
    }

    // ---- бейдж рабочего места ----
    /// <summary>Кнопка рабочего места в шапке: тап открывает лист выбора; только когда
    /// переключение доступно.</summary>
    private UIElement? WorkspaceBadge()
    {
        // The badge is shown only when switching is allowed and a workspace is set; otherwise
        // nothing is returned.
        if (_ui.View.Workspace is not { CanSwitch: true, Workspace: { } workspace }) return null;
        var badge = Ux.Button(workspace.Label + " ▾", Ux.Id("pos-workspace-badge"),
            () => PosWorkspaceSheet.Open(_shell), ButtonKind.Normal, true);
        badge.Margin = new Thickness(ArrangeDragSlop, 0, 0, 0);
        badge.SetResourceReference(FrameworkElement.StyleProperty, "Pos.Chip");
        badge.SetResourceReference(FrameworkElement.MinHeightProperty, "Pos.Size.Chip");
        badge.ToolTip = PosAppStrings.WinWorkspaceTitle;
        AutomationProperties.SetName(badge, PosAppStrings.WinWorkspaceCurrent(workspace.Name));
        return badge;
    }

    // ---- оплата по QR ----
    private QrPayTexts Qr => QrPayTexts.ForLocale(Session.Locale);

    /// <summary>
    /// The context adds provider readiness and the amount due. Only the "qrPay" id gets a label and
    /// an action; any other id returns null or false. The action closes the ticket sheet and starts
    /// QrPayAsync without awaiting it.
    /// </summary>
    private PosCommandHandler QrPayCommands() => new PosCommandHandler(
        ctx => ctx.With("qr.providers", QrProvidersReady()).With("money.due", MoneyDue),
        id => id == "qrPay" ? "📱 " + Qr.Command : null,
        id =>
        {
            if (id != "qrPay") return false;
            CloseTicketSheet();
            _ = QrPayAsync();
            return true;
        },
        null);

    /// <summary>Есть ли у текущей точки провайдеры QR-оплаты; устаревший кэш обновляется в фоне.</summary>
    private bool QrProvidersReady()
    {
        var loc = Session.CurrentLocation;
        if (loc is null) return false;
        // _qrProviders is nullable, and GetValueOrDefault yields defaults when it is empty. That
        // is why `same` also checks HasValue before comparing the location id.
        var (cachedLocation, cachedProviders, cachedAt, cachedFetching) = _qrProviders.GetValueOrDefault();
        var same = _qrProviders.HasValue && cachedLocation == loc.Id;
        var fetching = same && cachedFetching;
        var fresh = same && DateTime.UtcNow - cachedAt <= QrProvidersTtl;
        // A load starts only when no fetch for this location is running, the cache is stale or
        // belongs to another location, and the network is online. The result reflects the current
        // cache, so the first call for a new location returns false until the load finishes.
        if (!fetching && !fresh && Session.Network.IsOnline()) _ = LoadQrProvidersAsync(loc);
        return same && cachedProviders.Count > 0;
    }

    private async Task LoadQrProvidersAsync(LocationInfo loc)
    {
        var (cachedLocation, cachedProviders, _, _) = _qrProviders.GetValueOrDefault();
        // While a refresh runs, the previous providers for the same location stay visible, so
        // readiness does not drop. A different location starts from an empty list.
        IReadOnlyList<string> prev = _qrProviders.HasValue && cachedLocation == loc.Id ? cachedProviders : Array.Empty<string>();
        // Setting the fetching flag first stops QrProvidersReady from starting a second load in
        // the meantime.
        _qrProviders = (loc.Id, prev, DateTime.UtcNow, true);
        // If the request fails, providers stays at prev. The timestamp below is still renewed, so
        // the next attempt waits for QrProvidersTtl.
        var providers = prev;
        try
        {
            var enabled = loc.OnlinePaymentEnabled;
            JsonObject statuses = await Session.Controller.PaymentStatusesAsync(loc.Id, Session.Life);
            providers = QrPayFlow.Providers(enabled, statuses);
        }
        catch (Exception ex) when (ex is not OperationCanceledException)
        {
            Session.Log.Warn("qr-pay", "провайдеры онлайн-оплаты точки", ex);
        }
        var hadAny = prev.Count > 0;
        _qrProviders = (loc.Id, providers, DateTime.UtcNow, false);
        // A render is queued only when availability flips. For example, going from no providers to
        // two triggers one; a refresh from two to three does not.
        if (hadAny != providers.Count > 0) QueueRender();
    }

    /// <summary>Окно оплаты по QR: ссылка и код, опрос статуса счёта, закрытие счёта при полной
    /// оплате; частичная оплата позволяет принять остаток обычной оплатой.</summary>
    private async Task QrPayAsync(IReadOnlyList<string>? bnplMethods = null)
    {
        var t = Qr;
        var bnpl = bnplMethods is null ? null : BnplPayTexts.ForLocale(Session.Locale);
        var order = _ui.TargetOrder;
        if (order is null) return;
        // The following checks run in order: unsent new items, offline state, the checkout pay
        // guard, then the fiscal check. Any of them can end the flow before the dialog opens.
        if (QrPayFlow.UnsentNew(_ui)) { Session.ShowFlash(t.Unsent); return; }
        if (!Session.Network.IsOnline()) { Session.ShowFlash(t.Offline); return; }
        var checkout = _shell.Checkout as PosCheckout;
        if (checkout is not null && !await checkout.PayGuardAsync()) return;
        var fiscal = _shell.Checkout as PosCheckout;
        if (fiscal is not null && !await fiscal.FiscalFirstEntryAsync(PrecheckEntry.CheckOpen, order)) return;
        var ctl = Session.Controller;
        var currency = ctl.QrPayCurrency(order);
        var dueGroup = Ux.Group("pos-qr-pay-due",
            Ux.Text(Ux.Price(order.TotalAmount, currency), "Garvora.Text.Title", null, true, true), null);
        var status = Toned(Ux.Text(t.Preparing), "Pos.InfoText");
        var statusGroup = Ux.Group("pos-qr-pay-status", status, null);
        // This slot stays empty until a link arrives, and then receives the QR image.
        var slot = new ContentControl { IsTabStop = false, Focusable = false, HorizontalAlignment = HorizontalAlignment.Center };
        var qrHost = slot;
        var error = Ux.Group("pos-qr-pay-error", Toned(Ux.Text(""), "Pos.DangerText"), null);
        error.Visibility = Visibility.Collapsed;
        void ShowQrError(string message)
        {
            ((TextBlock)error.Content).Text = message;
            error.Visibility = Visibility.Visible;
        }
        var hint = Ux.Caption(bnpl?.ScanHint ?? t.ScanHint);
        hint.TextWrapping = TextWrapping.Wrap;
        // The real click handler is attached once the dialog exists, because it must close that
        // dialog.
        var takeRest = Ux.Button(t.TakeRest, Ux.Id("pos-qr-pay-take-rest"), () => { }, ButtonKind.Normal, true);
        takeRest.Visibility = Visibility.Collapsed;
        var body = Ux.Column(8, Ux.Caption(t.DueLabel), dueGroup, error, qrHost, statusGroup, takeRest, hint);
        // The BNPL methods line is inserted directly after the amount due.
        if (bnpl is not null && bnplMethods!.Count > 0)
            body.Children.Insert(body.Children.IndexOf(dueGroup) + 1,
                Ux.Group("pos-qr-pay-bnpl", Toned(Ux.Text(BnplPayTexts.Fill(
                    bnpl.MethodsLine, "methods", string.Join(", ", bnplMethods))), "Pos.InfoText"), null));
        var dlg = new GarvoraDialog
        {
            Title = bnpl?.Title ?? t.Title,
            Content = body,
            PrimaryText = t.Close,
            PrimaryTestId = Ux.Id("pos-qr-pay-close"),
            ShowSecondary = false,
            CloseTestId = Ux.Id("pos-qr-pay-dismiss"),
        }.TestId("pos-qr-pay-dialog");
        var takeRestPicked = false;
        // Picking "take rest" only records the choice and closes the dialog. Pay runs at the end,
        // after customer-screen cleanup.
        takeRest.Click += (_, _) => { takeRestPicked = true; dlg.RequestClose(true); };
        var open = true;
        var shown = GarvoraDialogs.ShowAsync(this, dlg);
        // `open` is cleared on the UI thread when the dialog finishes. Every step after an await
        // checks it, so a dialog that has already closed is never updated.
        _ = shown.ContinueWith(_ => Dispatcher.Invoke(() => open = false), TaskScheduler.FromCurrentSynchronizationContext());
        string? closedFlash = null;
        try
        {
            var orderPaper = await ctl.FetchCanonAsync(order, Session.Life);
            // These are the ids of online partial payments already on the order before the link is
            // shown, passed to QrPayFlow.Of as its baseline. A null id is stored as "".
            var known = new HashSet<string>(
                (orderPaper?.PosPayment?.Partials ?? []).Where(QrPay.IsOnlinePart).Select(p => p.Id ?? ""), StringComparer.Ordinal);
            var link = await ctl.QrPayLinkAsync(order, Session.Locale, Session.Life);
            if (bnpl is not null && link is not null)
                link = link with { Url = BnplPay.BillUrl(link.Url) };
            // If the dialog was closed while the link was being fetched, nothing more is shown.
            if (!open) return;
            if (link is null)
            {
                ShowQrError(t.LinkError);
                status.Text = "";
                // After a link failure, the dialog stays open with the error until the user closes
                // it.
                await shown;
                return;
            }
            qrHost.Content = QrCode(link.Url, 240, "pos-qr-pay-img");
            var copyButton = Ux.Button(t.CopyLink, Ux.Id("pos-qr-pay-copy"), () => Clipboard.SetText(link.Url),
                ButtonKind.Normal, true);
            copyButton.HorizontalAlignment = HorizontalAlignment.Center;
            body.Children.Insert(body.Children.IndexOf(qrHost) + 1, copyButton);
            status.Text = t.Waiting;
            await ShowQrOnCustomerScreenAsync(order, link.Url, t);
            var closing = false;
            while (open)
            {
                // When offline, the fetch is skipped and "offline" is shown, but polling
                // continues.
                var orderPaper2 = Session.Network.IsOnline() ? await ctl.FetchCanonAsync(order, Session.Life) : null;
                // Окно могло закрыться, пока шёл сетевой вызов.
                if (!open) break;
                if (orderPaper2 is null) status.Text = t.Offline;
                else
                {
                    var view = QrPayFlow.Of(orderPaper2, currency, known, orderPaper2.Status);
                    ((TextBlock)dueGroup.Content).Text = Ux.Price(view.DueMinor / 100.0, currency);
                    takeRest.Visibility = view.Phase == QrPayPhase.Partial ? Visibility.Visible : Visibility.Collapsed;
                    // An order closed elsewhere stops polling, but the dialog still waits for the
                    // user to close it.
                    if (view.ClosedElsewhere) { status.Text = t.ClosedElsewhere; break; }
                    status.Text = view.Phase switch
                    {
                        QrPayPhase.Partial =>
                            QrPayTexts.Fill(QrPayTexts.Fill(t.Partial, "paid", Ux.Price(view.OnlineSinceOpenMinor / 100.0, currency)),
                                "due", Ux.Price(view.DueMinor / 100.0, currency)),
                        QrPayPhase.Covered => "✓ " + t.Covered,
                        _ => t.Waiting,
                    };
                    // The `closing` guard prevents a second close attempt. On failure it is reset,
                    // so a later poll that still sees Covered retries the close.
                    if (view.Phase == QrPayPhase.Covered && !closing)
                    {
                        closing = true;
                        if (await CloseCoveredAsync(order)) { closedFlash = "✓ " + t.Covered; dlg.RequestClose(true); break; }
                        ShowQrError(t.CloseFailed);
                        closing = false;
                    }
                }
                // Session.Life cancellation ends the wait with OperationCanceledException, which
                // exits silently through the empty catch.
                await Task.Delay(3000, Session.Life);
            }
            await shown;
        }
        catch (OperationCanceledException)
        {
        }
        catch (Exception ex)
        {
            Session.Log.Error("qr-pay", "окно QR на оплату", ex);
            // The error is shown only if the dialog is still open, and the method then waits for
            // it to close.
            if (open) ShowQrError(t.LinkError);
            await shown;
        }
        finally
        {
            try
            {
                // The customer screen is released through the checkout when there is one;
                // otherwise it is cleared directly. Failures here are only logged.
                if (_shell.Checkout is { } releaseable) releaseable.ReleaseCustomerScreen();
                else Session.CustomerScreen?.Show(Array.Empty<string>());
            }
            catch (Exception ex) { Session.Log.Warn("qr-pay", "экран покупателя", ex); }
        }
        if (closedFlash is not null) Session.ShowFlash(closedFlash);
        if (takeRestPicked) Pay();
    }

    /// <summary>Закрывает счёт, полностью оплаченный онлайн, в текущей смене.</summary>
    private async Task<bool> CloseCoveredAsync(OrderSummary order)
    {
        var ok = false;
        string? refused = null;
        try
        {
            // The order is closed with a zero-amount "online" payment in the current shift of its
            // location, carrying the cashier and the operator audit.
            var shift = await Session.Controller.CurrentShiftAsync(order.LocationId, Session.Life);
            await Session.Controller.PayOrderAsync(
                new PosPayRequest(order, 0, "online", shift?.Id, shift?.Cashier?.Sub, _shell.Models.Operator.BuildAudit(null),
                    null, null, null, null, null, null, null),
                null, () => ok = true, r => refused = r, Session.Life);
        }
        catch (Exception ex) when (ex is not OperationCanceledException)
        {
            Session.Log.Error("qr-pay", "закрыть счёт, оплаченный онлайн", ex);
        }
        // A refusal message is flashed, and false is returned so the caller also shows its
        // close-failed error.
        if (refused is not null) Session.ShowFlash(refused);
        // The checkout is told about a payment that did not go through its sheet, but only on
        // success.
        if (ok && _shell.Checkout is PosCheckout checkout) checkout.NotifyPaidOutsideSheet();
        return ok;
    }

    /// <summary>Показывает счёт с QR-кодом на экране покупателя.</summary>
    private async Task ShowQrOnCustomerScreenAsync(OrderSummary order, string url, QrPayTexts t)
    {
        var pay = _shell.Checkout;
        // With neither a checkout nor a customer screen, there is nowhere to show the bill.
        if (pay is null && Session.CustomerScreen is null) return;
        try
        {
            var bill = await Session.Controller.TableBillAsync(order, Session.Life, null, null);
            if (bill is null) return;
            var taking = Session.Controller.Taking.Value;
            // Fixed bill rows use English labels, while the amount-due label and the hint come
            // from the localized QR texts.
            var input = BillCustomerScreen.QrPayInput(bill,
                new BillCustomerScreen.Labels("Discount", "Service charge", "Delivery", "Packaging", "Tip", "TOTAL", t.DueLabel, t.DisplayHint),
                url, t.DisplayHint, taking.View.CustomerScreen, taking.View.Workspace.Workspace?.Id,
                taking.Location?.DisplayName, Session.Locale);
            // When a checkout exists, it holds the screen content until QrPayAsync releases it in
            // its finally block. Otherwise the bill is shown on the customer screen directly.
            if (pay is not null)
            {
                pay.HoldCustomerScreen(input);
                return;
            }
            Session.CustomerScreen!.Show(input);
        }
        catch (Exception ex) when (ex is not OperationCanceledException)
        {
            Session.Log.Warn("qr-pay", "QR на экране покупателя", ex);
        }
    }
}
