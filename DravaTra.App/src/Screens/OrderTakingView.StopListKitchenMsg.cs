/*
 * Backs part of the order-taking screen: the stop-list sheet for menu items, fitting the function
 * pad to its column, the template commands the pad offers, a per-guest split-bill dialog, a
 * kitchen-message dialog and a favourites dock row. A stop toggle runs from the sheet through
 * SetStopFromList and StopFromListAsync into StopCoreAsync. StopCoreAsync writes the stop and only
 * then patches the local menu. Template command ids map to a label in TemplateCommandLabel and to
 * an action in RunTemplateCommand, and the two switches must list the same ids. The pad fit is
 * cached in _scrFit, the row-collapse state in _rowsFit, and the stop sheet's busy state in
 * _stopUi.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using DravaTra.App.Ui;
using DravaTra.App.Design.Blocks;
using Garvora.Orders.Hall;
using DravaTra.App.Strings;
using Garvora.Core.Models;
using DravaTra.App.Session;
using DravaTra.Catalog;
using DravaTra.Controller;
using DravaTra.OrderLifecycle;
using DravaTra.Taking;
using Garvora.Orders.Taking;
using Garvora.UI.Input;
using Garvora.UI.Controls;

namespace DravaTra.App.Screens;

/// <summary>Экран "Сделать заказ".</summary>
public sealed partial class OrderTakingView : UserControl
{
    /// <summary>
    /// Checks run in order: no location, then a store that cannot be written, then offline. A
    /// missing location returns an empty message, not a localized one. Each result other than Saved
    /// becomes a failed tuple whose message is shown by the caller.
    /// </summary>
    private async Task<(bool ok, string message)> StopCoreAsync(CdnMenuItem item, PosStopMode mode)
    {
        if (_ui.Location is not { } loc) return (false, "");
        if (!StopWriter.Writable) return (false, PosAppStrings.ServiceItemStopUnsupported);
        if (!Session.Network.IsOnline()) return (false, PosAppStrings.ServiceItemEditOffline);
        var (result, warning) = await StopWriter.SetAsync(item.Id, PosItemStop.CategoryOf(_ui, item.Id),
            loc.Id, mode, loc.PointRules?.Timezone, Session.Life);
        switch (result)
        {
            case PosStopWrite.Saved:
                // Every mode except Resume counts as a stop, so the menu patch marks the item
                // stopped. Resume clears it.
                var stop = mode != PosStopMode.Resume;
                // The local taking state is patched only after the write reports Saved, so the
                // menu never shows a stop that was not stored.
                Ctl.Taking.Update(t => PosItemStop.PatchMenu(t, item.Id, stop));
                {
                    var pinName = Session.Operator.Value.Operator?.Name;
                    // The PIN suffix is added only when the operator has a non-empty name.
                    // Otherwise the risk detail carries no suffix.
                    var pinNote = pinName is { Length: > 0 } ? " · PIN: " + pinName : "";
                Ctl.RecordRisk("menu_item_edit", loc.Id, 0,
                    PosItemStop.RiskDetail(item.Name, mode, warning) + pinNote);
                }
                return (true, stop ? PosAppStrings.ServiceItemStopSaved(item.Name)
                                   : PosAppStrings.ServiceItemUnstopSaved(item.Name));
            case PosStopWrite.Offline: return (false, PosAppStrings.ServiceItemEditOffline);
            case PosStopWrite.Unsupported: return (false, PosAppStrings.ServiceItemStopUnsupported);
            default: return (false, PosAppStrings.ServiceItemStopFailed);
        }
    }

    /// <summary>
    /// Returns the screen view with the function pad refitted to its current column width. The
    /// result is cached by the source screen, the width and the row-collapse flag.
    /// </summary>
    private PosScreenView Scr
    {
        get
        {
            var full = _ui.View.Screen;
            // Функц. панель — самовписывание размера под ширину; ширина и сворачивание строк входят в ключ кэша.
            var pad = full.Pad;
            // With no pad there is nothing to fit, and the screen is returned unchanged and
            // uncached.
            if (pad is null) return full;
            var W = PadWidth(pad.RenderSlot);
            // && binds tighter than ||. Rows collapse on a narrow layout whose measured height is
            // between 0 and 480, or whenever the pad would cost ticket rows.
            var rows = !_wide && ActualHeight is > 0 and < 480 || PadYieldsRows(pad);
            // The source screen is compared by reference. Any new screen object forces a refit,
            // even one with equal content.
            if (_scrFit is (var bf, var wf, var rf, _) sf && ReferenceEquals(bf, full) && wf == W && rf == rows) return sf.Item4;
            // Only commands allowed in the "functionPad" zone for the current context are counted
            // and kept, compared by ordinal id.
            var allowed = PosScreenCommands.Zone(full, "functionPad", CommandContext()).Select(s => s.Id)
                .ToHashSet(StringComparer.Ordinal);
            var slot = PosAdaptiveFit.FitPad(pad, allowed.Count, W,
                full.FormFactor ?? PosFormFactor.Desktop, Gap);
            var fitted = full.WithPad(slot, allowed.Contains, rows);
            _scrFit = (full, W, rows, fitted);
            return fitted;
        }
    }

    /// <summary>
    /// Before the side border is measured its height is 0, so the whole control height is used
    /// instead. Without a side ticket the height is 0.
    /// </summary>
    private double TicketColumnHeight => TicketBeside
        ? (_sideBorder.ActualHeight > 0 ? _sideBorder.ActualHeight : ActualHeight)
        : 0;

    /// <summary>
    /// Applies only to a touch theme with the pad docked above the ticket.
    /// </summary>
    private bool PadYieldsRows(PosFunctionPad pad) =>
        _shell.Window.AppTheme.Touch && pad.RenderSlot == "aboveTicketDock"
        && PosAdaptiveFit.PadCostsTicketRows(TicketColumnHeight, pad, Session.ScreenSize.Class);

    private bool TicketCompactNow => TicketBeside && _lay?.TicketCompact == true;

    private double? CompactKeyHeight()
    {
        // Returns null unless the side ticket is compact and the screen's DIPs per millimetre are
        // known.
        if (!TicketCompactNow || Session.ScreenDipPerMm is not { } perMm) return null;
        // The floor comes from the "Pos.Size.Critical" resource when it is a double; otherwise it
        // is 72 on touch and 48 elsewhere.
        var floor = TryFindResource("Pos.Size.Critical") is double c ? c
            : _shell.Window.AppTheme.Touch ? 72 : 48;
        return PosAdaptiveFit.CompactKeyHeight(perMm, floor);
    }

    // Узкий билет — сворачивание строк функц. панели.
    private void CheckRowsFit()
    {
        // The state tuple holds pad row collapse, compact ticket and the screen-size id, and a
        // change in any of them forces a redraw.
        var want = (_ui.View.Screen.Pad is { } pad && PadYieldsRows(pad),
            TicketCompactNow, Session.ScreenSize.Id);
        if (_rowsFit == want) return;
        // The first call only records the state, because the initial render has not used it yet.
        // Later changes queue a render.
        var first = _rowsFit is null;
        _rowsFit = want;
        if (!first) QueueRender();
    }

    /// <summary>
    /// Width available to the pad in its slot, less 24, rounded down.
    /// </summary>
    private double PadWidth(string slot)
    {
        var side = TicketBeside ? _sideBorder.ActualWidth : 0;
        // For example, with ActualWidth 1200 and a 400-wide side ticket, a slot other than
        // "aboveTicketDock" gets floor(800 − 24) = 776. "aboveTicketDock" gets the ticket width,
        // or the full width when there is no side ticket.
        var col = slot == "aboveTicketDock"
            ? (TicketBeside ? side : ActualWidth)
            : ActualWidth - side;
        return Math.Floor(col - 24);
    }
    /// <summary>
    /// Queues ApplyScreenStyle on the control's dispatcher instead of running it inside the event
    /// raise.
    /// </summary>
    private void OnUiTheme(object? sender, EventArgs e) =>
        Dispatcher.BeginInvoke(ApplyScreenStyle);

    private static PosViewSettings WithDesignGeometry(PosViewSettings view) =>
        PosDesignGeometryRules.WithDesign(view);

    internal PosTakingGeometry DesignGeometryNow()
    {
        // Design geometry rules are applied to the current view before preferences resolve the
        // taking geometry.
        return Session.Prefs.TakingGeometry(WithDesignGeometry(Ctl.Taking.Value.View).Geometry);
    }

    internal string DesignAutoReason()
    {
        var geometry = DesignGeometryNow();
        var tile = Ctl.Taking.Value.View.TileLook;
        var ui = PosTakingLayouts.TokenScale(geometry.UiScale);
        // The smallest tile width at the scaled UI, plus the tile gap, is passed with the current
        // size as the fitting threshold.
        return PosDesignGeometryRules.AutoReason(geometry, ActualWidth, ActualHeight,
            tile.MinTileWidth(ui) + tile.Gap);
    }

    internal IEnumerable<(string BlockId, FrameworkElement Host)> DesignBlockHosts()
    {
        // Только catalogGrid.
        yield return ("catalogGrid", _menu);
    }

    private PosTemplateCommandTexts Tpl => PosTemplateCommandTexts.ForLocale(Session.Locale);
    private PosKitchenMsgTexts KmTexts => PosKitchenMsgTexts.ForLocale(Session.Locale);

    private PosCommandContext WithTemplateFacts(PosCommandContext c)
    {
        // The with-expression copies the context, so the caller's instance is never changed by the
        // lines below.
        var o = c with { OpenBillsCount = Ctl.OpenBills(_ui.Location?.Id).Count,
            TipAfterOpen = _shell.Models.TipAfter.State.Value.Target != null };
        // Fast checkout counts only when the screen shows the element, the catalog defines it and
        // its screen flag is on.
        o.FastCheckout = _ui.View.Screen.Shows("fastCheckout")
            && PosScreenCatalog.Element("fastCheckout") is { } f
            && _ui.View.ScreenFlags.On(f);
        return o;
    }

    /// <summary>
    /// Returns null for unknown ids. The fireCourse label names the next course to fire, computed
    /// from the current order lines.
    /// </summary>
    private string? TemplateCommandLabel(string id) => id switch
    {
        "openOrders" => "📂 " + OrdersStrings.OpenBillsTitle,
        "fastCheckout" =>
            "⚡ " + PosAppStrings.PosPaymentCash + " · " + PosAppStrings.CashTenderExact,
        "repeat" => "↻ " + Tpl.Repeat,
        "printReceipt" => "🖨 " + Tpl.PrintReceipt,
        "stopList" => "🛑 " + Tpl.StopList,
        "fireCourse" => "⏭ " + PosTemplateCommandLabels.FireCourseLabel(Tpl,
            PosFireCourse.Next(PosFireCourse.OrderLines(_ui))),
        "splitBill" => "🧾 " + Tpl.SplitBill,
        "kitchenMsg" => "💬 " + KmTexts.Command,
        "tipAfter" => "＋ " + PosAppStrings.TipAfterOpen,
        _ => null
    };

    /// <summary>
    /// Returns true when the id is handled. Commands that open another surface close the ticket
    /// sheet first. Async commands are started without being awaited.
    /// </summary>
    private bool RunTemplateCommand(string id)
    {
        switch (id)
        {
            case "openOrders":
                CloseTicketSheet();
                _shell.OpenOpenBills();
                return true;
            case "fastCheckout":
                PayKey("cash");
                return true;
            case "repeat":
                RepeatLine();
                return true;
            case "printReceipt":
                CloseTicketSheet();
                _ = PrintReceiptCommandAsync();
                return true;
            case "stopList":
                CloseTicketSheet();
                OpenStopList();
                return true;
            case "fireCourse":
                _ = FireNextCourseAsync();
                return true;
            case "splitBill":
                CloseTicketSheet();
                _ = ShowSplitBillAsync();
                return true;
            case "kitchenMsg":
                CloseTicketSheet();
                _ = OpenKitchenMsgAsync();
                return true;
            case "tipAfter":
                CloseTicketSheet();
                _shell.Models.TipAfter.OpenSheet();
                return true;
            default:
                return false;
        }
    }

    /// <summary>«повтор» выделенной строки.</summary>
    private void RepeatLine()
    {
        // A flash is shown only when the repeat returns a block to describe.
        if (Ctl.RepeatLine(_selectedLineId) is { } block)
            Session.ShowFlash(PosRepeatLine.BlockText(Tpl, block));
    }

    /// <summary>«печать чека»: БЕЗ открытого заказа — печать ПОСЛЕДНЕГО закрытого; с заказом — пречек стола.</summary>
    private Task PrintReceiptCommandAsync()
    {
        // With no lines and no target order the last closed receipt is reprinted; otherwise the
        // table pre-bill is printed.
        return _ui.Lines.Count == 0 && _ui.TargetOrder == null
            ? _shell.Models.Receipts.PrintLastAsync()
            : PrintTableBillAsync(false);
    }

    /// <summary>«след. курс»: отправка следующего курса, если он есть; тост с ответом.</summary>
    private async Task FireNextCourseAsync()
    {
        var next = PosFireCourse.Next(PosFireCourse.OrderLines(_ui));
        // When no course is left to fire, a flash says so and nothing is sent.
        if (next == null) { Session.ShowFlash(Tpl.FireCourseNone); return; }
        var resp = await Ctl.FireCourseAsync(next, Session.Life);
        // A null response ends the command without any flash.
        if (resp == null) return;
        // On success {n} becomes the number of lines fired. On failure the server error is shown,
        // or a generic text if it is blank.
        Session.ShowFlash(resp.Success
            ? Tpl.FireCourseLines.Replace("{n}", next.LineIds.Count.ToString(System.Globalization.CultureInfo.CurrentCulture))
            : string.IsNullOrWhiteSpace(resp.Error) ? Tpl.StopToastError : resp.Error);
    }

    /// <summary>Сплит по гостям: пречек и оплата каждого гостя.</summary>
    private async Task ShowSplitBillAsync()
    {
        // Without a target order there is nothing to split, and no dialog opens.
        if (_ui.TargetOrder is not { } order) return;
        var st = PosSplitBillTexts.ForLocale(Session.Locale);
        var guests = PosSplitBill.Guests(_ui);
        var col = Ux.Column(4);
        var dlg = new GarvoraDialog { Title = Tpl.SplitBill, Content = col,
            PrimaryText = PosAppStrings.PosCancel, ShowSecondary = false }.TestId("pos-split-bill");
        // Checkout is deferred in this delegate and run only after the dialog has closed.
        var after = default(Func<Task>?);
        if (guests.Count == 0) col.Children.Add(Ux.Group("pos-split-bill-no-guests",
            Ux.Text(st.NoGuests, "Garvora.Text.Body")));
        foreach (var guest in guests)
        {
            // A guest with any line that has no id yet is marked unsent, and that flag is passed
            // to the guest pre-bill print.
            bool unsent = _ui.Lines.Any(l => l.GuestNo == guest.GuestNo && l.Id == null);
            var body = Ux.Column(0, Ux.Text(PosAppStrings.ServiceGuestBillBanner(guest.GuestNo.ToString(
                    CultureInfo.CurrentCulture)), "Garvora.Text.Body", null, true),
                Ux.Caption(Ux.Price(guest.Total, _ui.Currency)));
            var acts = Ux.Row(
                Ux.Button("🧾", Ux.Id($"pos-split-bill-precheck-{guest.GuestNo}"),
                    () => _ = PrintGuestBillAsync(guest.GuestNo, unsent)),
                Ux.Button(PosAppStrings.ServiceGuestPay, Ux.Id($"pos-split-bill-pay-{guest.GuestNo}"),
                    () => { after = () => BeginCheckoutAsync(true, guest.GuestNo); dlg.Close(true); },
                    ButtonKind.Primary));
            col.Children.Add(Ux.Group($"pos-split-bill-guest-{guest.GuestNo}", Ux.Split(body, acts)));
            col.Children.Add(Ux.Divider());
        }
        // The caption for shared items is added only when there are guests.
        if (guests.Count > 0)
        {
            var shared = Ux.Caption(st.Shared);
            shared.Margin = new Thickness(0, 8, 0, 0);
            col.Children.Add(shared);
        }
        await GarvoraDialogs.ShowAsync(this, dlg);
        if (after != null) await after();
    }

    /// <summary>«сообщ на кухню»: только у внесённого заказа с точкой.</summary>
    private async Task OpenKitchenMsgAsync()
    {
        var st = KmTexts;
        // The command needs an order that kitchen messages accept, a target order and a location.
        // Otherwise a flash explains that.
        if (!PosKitchenMsgs.Available(_ui) || _ui.TargetOrder is not { } order || _ui.Location is not { } loc)
        { Session.ShowFlash(st.CommandNoOrder); return; }
        var templates = await KitchenMsgTemplatesAsync(loc.Id, st.DefaultTemplates);
        var history = await Ctl.KitchenMsgsAsync(Session.Life);
        var text = Ux.Input(Ux.Id("pos-kitchen-msg-text"), st.TextPlaceholder, "", false, false, 280);
        var counter = Ux.Caption("");
        var dlg = new GarvoraDialog { Title = $"{st.Title} · {st.OrderN.Replace("{n}", order.OrderNumber.ToString(System.Globalization.CultureInfo.CurrentCulture))}" + (string.IsNullOrWhiteSpace(order.QrCodeName) ? "" : $" · {order.QrCodeName}"),
            PrimaryText = st.Send, SecondaryText = st.Close,
            PrimaryTestId = Ux.Id("pos-kitchen-msg-send"), SecondaryTestId = Ux.Id("pos-kitchen-msg-close"),
            IsPrimaryEnabled = false }.TestId("pos-kitchen-msg");
        // Счётчик и доступность Send — по видимому тексту.
        void Sync()
        {
            counter.Text = $"{text.Text.Trim().Length} / 280";
            // Send is enabled only when the trimmed text is non-empty, so whitespace alone cannot
            // be sent.
            dlg.IsPrimaryEnabled = text.Text.Trim().Length > 0;
        }
        text.TextChanged += (_, _) => Sync();
        var col = Ux.Column(6);
        if (templates.Count > 0)
        {
            col.Children.Add(Ux.Caption(st.Templates));
            var wrap = new WrapPanel();
            for (int i = 0; i < templates.Count; i++)
            {
                var t = templates[i];
                // Chip ids use the template's index. A click replaces the whole text and puts the
                // caret at its end.
                var chip = Ux.Chip(t, false, Ux.Id("pos-kitchen-msg-template-" + i),
                    () => { text.Text = t; text.CaretIndex = text.Text.Length; });
                chip.Margin = new Thickness(0, 0, 6, 6);
                wrap.Children.Add(chip);
            }
            col.Children.Add(Ux.Group("pos-kitchen-msg-templates", wrap));
        }
        col.Children.Add(text);
        col.Children.Add(counter);
        col.Children.Add(Ux.Section(st.History));
        if (history.Count == 0)
            col.Children.Add(Ux.Group("pos-kitchen-msg-history-empty", Ux.Caption(st.HistoryEmpty)));
        // Each history row shows time, author if known, and read state. Read by a named person is
        // shown first, then read with a time only, then unread.
        foreach (var m in history)
        {
            var time = KitchenMsgTime(m.At);
            var meta = (m.ReadAt != null
                ? (m.ReadBy is { } by ? st.ReadBy.Replace("{who}", by).Replace("{t}", KitchenMsgTime(m.ReadAt)) : st.Read.Replace("{t}", KitchenMsgTime(m.ReadAt)))
                : st.Unread);
            col.Children.Add(Ux.Group("pos-kitchen-msg-history-" + m.Id, Ux.Column(0,
                Ux.Text(m.Text, "Garvora.Text.Body"),
                Ux.Caption($"{time}{(m.ByName is { } n ? " · " + n : "")} · {meta}"))));
        }
        dlg.Content = col;
        // Sync sets the counter and the Send state once, before any text change has fired.
        Sync();
        // Пока диалог открыт, история перечитывается и колонка дорисовывается.
        void Draw(IReadOnlyList<PosKitchenMsg> rows)
        {
            // Rows are matched by message id under the history prefix. The empty-history
            // placeholder id is passed so it can be handled when rows arrive.
            Ux.Rows(col, "pos-kitchen-msg-history-", rows, m => m.Id,
                m => Ux.Group("pos-kitchen-msg-history-" + m.Id, Ux.Column(0,
                    Ux.Text(m.Text, "Garvora.Text.Body"),
                    Ux.Caption($"{KitchenMsgTime(m.At)}{(m.ByName is { } by ? " · " + by : "")}" +
                        (m.ReadAt != null
                            ? $" · {(m.ReadBy is { } who ? st.ReadBy.Replace("{who}", who).Replace("{t}", KitchenMsgTime(m.ReadAt)) : st.Read.Replace("{t}", KitchenMsgTime(m.ReadAt)))}"
                            : $" · {st.Unread}")))), "pos-kitchen-msg-history-empty");
            dlg.Layout();
        }
        dlg.Loaded += async (_, _) =>
        {
            // History is polled every 5 seconds while the dialog is visible. Visibility is checked
            // again after the wait, because the dialog may close during it. Errors stop the
            // polling without reaching the async void handler.
            try { while (dlg.IsVisible)
                {
                    await Task.Delay(5000);
                    if (dlg.IsVisible) Draw(await Ctl.KitchenMsgsAsync(Session.Life));
                } }
            catch (OperationCanceledException) { }
            catch { }
        };
        // Closing without Send ends the command and nothing is sent.
        if (!await GarvoraDialogs.ShowAsync(this, dlg)) return;
        var sent = await Ctl.SendKitchenMsgAsync(text.Text, Session.Life);
        // A null send result counts as failure.
        Session.ShowFlash(sent != null ? st.Sent : st.SendError);
    }

    /// <summary>
    /// Times without an offset are read as UTC and shown as local HH:mm, so a UTC 14:05 at offset
    /// +3 shows as 17:05. Text that will not parse is returned unchanged.
    /// </summary>
    private static string KitchenMsgTime(string iso) =>
        DateTimeOffset.TryParse(iso, System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.AssumeUniversal, out var d) ? d.ToLocalTime().ToString("HH:mm", System.Globalization.CultureInfo.InvariantCulture) : iso;

    /// <summary>Шаблоны сообщений точки из хранилища; без владельца или при ошибке — дефолтные.</summary>
    private async Task<IReadOnlyList<string>> KitchenMsgTemplatesAsync(string locationId,
        IReadOnlyList<string> defaults)
    {
        try
        {
            var ownerId = await Session.Auth.Sessions.CurrentOwnerIdAsync(Session.Life);
            // Without an owner id there is no storage path, so the defaults are used.
            if (string.IsNullOrWhiteSpace(ownerId)) return defaults;
            var node = System.Text.Json.Nodes.JsonNode.Parse(await Session.Storage.DownloadTextAsync(
                Session.Auth.Sessions.Brand.DataBucket,
                PosKitchenMsgs.TemplatesPath(ownerId, locationId), Session.Life));
            // The stored templates are merged with the defaults by PosKitchenMsgs.Effective.
            return PosKitchenMsgs.Effective(PosKitchenMsgs.Templates(node), defaults);
        }
        catch (Exception ex) when (ex is not OperationCanceledException) { return defaults; }
    }

    private void OpenStopList()
    {
        _stopUi = _stopUi.Opened();
        // The sheet is declared before construction so the close callback can compare against it.
        PosStopListSheet? sheet = null;
        sheet = new PosStopListSheet(_shell, Tpl, () => Ctl.Taking.Value.Categories, () => _stopUi,
            SetStopFromList, () =>
            {
                _stopUi = _stopUi.Closed();
                // _stopSheet is cleared only if it still holds this sheet, so a newer sheet is not
                // dropped when an older one closes.
                if (ReferenceEquals(_stopSheet, sheet)) _stopSheet = null;
            }, StopListPrint(), Session.Locale);
        _stopSheet = sheet;
        _shell.Open(sheet, "pos-stop-list", SheetPlacement.Right, 520);
    }

    private Action? StopListPrint()
    {
        var loc = _ui.Location?.Id;
        // Without a location id, or with stop-list printing off for it, the sheet gets no print
        // action.
        if (loc is not { Length: > 0 } || !PosPaperDocs.StopListOn(Session, loc)) return null;
        return () => PosPaperDocs.StopListAsync(Session, loc, Ctl.Taking.Value.Categories);
    }

    private async void SetStopFromList(PosStopRow row, PosStopMode mode)
    {
        // Only one item is written at a time. Taps are ignored while another item is busy.
        if (_stopUi.BusyItemId != null) return;
        _stopUi = _stopUi.Started(row.Item.Id);
        // The refresh shows the busy state before the write starts.
        _stopSheet?.Refresh();
        string? error;
        try
        {
            error = await StopFromListAsync(row, mode);
        }
        catch (Exception ex) when (ex is not OperationCanceledException)
        {
            // A failed write becomes an error message for Finished. Cancellation is not caught
            // here.
            error = ex.Message;
        }
        // Finished returns the next sheet state and an optional toast built from the error.
        var (ui, toast) = _stopUi.Finished(error);
        _stopUi = ui;
        if (toast != null) Session.ShowFlash(toast);
        _stopSheet?.Refresh();
    }

    private async Task<string?> StopFromListAsync(PosStopRow row, PosStopMode mode)
    {
        var (ok, message) = await StopCoreAsync(row.Item, mode);
        // Success is announced here. A failure message is returned as the error for
        // SetStopFromList.
        if (ok) Session.ShowFlash(message);
        return ok ? null : message;
    }

    private UIElement? FavoriteDockRow()
    {
        // Returns null when the favourites dock block is hidden on this view.
        if (!PosFavorites.BlockShown(_ui.View, "favoriteDock")) return null;
        var (tab, items) = PosFavorites.Dock(_ui.View.QuickMenuTabs, PosFavorites.Resolver(_ui.Categories), 6,
            _ui.View.QuickTiles, Ctl.QuickTileNames);
        // A negative tab or an empty item list means there is nothing to show.
        if (tab < 0 || items.Count == 0) return null;
        // {n} is replaced with the tab number counted from 1, so tab 0 is shown as 1.
        var caption = Ux.Caption(Tpl.Favorites.Replace("{n}", (tab + 1).ToString(CultureInfo.CurrentCulture)));
        return Ux.Group("pos-favorite-dock", Ux.Column(2, caption,
            FavoriteButtons(items, key => Ux.Id("pos-favorite-dock-item-" + key))));
    }
}
