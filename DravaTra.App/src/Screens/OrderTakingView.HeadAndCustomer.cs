/*
 * Builds the order-taking screen's header row, routes its keyboard input, dispatches submit and
 * pay, and hosts the customer attach and find sheet. RenderHead builds the header from current
 * state each time, then places it either in the screen's own head host or in the shell's bar,
 * depending on the shell's present size. OnKey tries its handlers in a fixed priority: Escape
 * unwinding, category arranging, the keypad, hotkeys, search-list movement, and finally Enter to
 * submit. OpenCustomerAsync fills a CustomerSheet with the sheet's controls and subscribes it to
 * controller change events while the dialog is open, then unsubscribes in a finally block. Small
 * static helpers bind text, pills, icons and dimmed keys to theme resource keys, so they follow
 * theme changes.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using DravaTra.App.Session;
using DravaTra.App.Strings;
using DravaTra.App.Ui;
using DravaTra.Catalog;
using DravaTra.Controller;
using DravaTra.Host;
using DravaTra.OrderLifecycle;
using DravaTra.Scan;
using DravaTra.Taking;
using Garvora.UI.Controls;
using Garvora.UI.Theme;
using Garvora.Sync;

namespace DravaTra.App.Screens;

// The order-TAKING screen: pick categories, pick products, build ticket lines.
public sealed partial class OrderTakingView : System.Windows.Controls.UserControl
{
    // The header line: title and status pills on the left, the tool buttons on the right.
    // On a merged head the line moves into the shell's own bar.
    private void RenderHead()
    {
        // TakingScreen.Title chooses the new-order text, the add-items text, or the draft-append
        // text built from a count n; NoWrap keeps the title on one line so it does not push the
        // tool buttons down.
        var title = Ux.Title(TakingScreen.Title(_ui, PosAppStrings.PosNewOrder, PosAppStrings.PosAddItems,
            n => PosAppStrings.PosTakingDraftAppendTitle(n)));
        title.VerticalAlignment = System.Windows.VerticalAlignment.Center;
        title.TextWrapping = TextWrapping.NoWrap;
        var left = Ux.Row(title);
        var badge = WorkspaceBadge();
        if (badge != null) left.Children.Add(badge);

        // OfflineIndicator returns null when there is nothing to show. Otherwise the pill shows
        // the queued count when Queued is above zero (for example 3 queued gives the queued text
        // with 3), else the plain badge; it uses Error tone when offline and Warning tone
        // otherwise.
        var offline = TakingScreen.OfflineIndicator(Session.Network.IsOnline(), Session.SyncStatus.Value.Waiting);
        if (offline != null)
        {
            var pill = Ux.Pill(
                offline.Queued > 0 ? PosAppStrings.PosOfflineQueued(offline.Queued) : PosAppStrings.PosOfflineBadge,
                offline.Offline ? BannerTone.Error : BannerTone.Warning,
                "pos-offline-indicator");
            pill.Margin = new Thickness(10, 0, 0, 0);
            left.Children.Add(pill);
        }

        // The source pill appears only when the LAN source is a bridge. AsOfMs is Unix
        // milliseconds shown as local HH:mm, or a dash when absent, and the tone drops from Info
        // to Warning when the cloud is unreachable.
        var source = Session.Lan.Source.Value;
        if (source != null && source.Bridge)
        {
            var asOf = source.AsOfMs is long ms
                ? DateTimeOffset.FromUnixTimeMilliseconds(ms).ToLocalTime().ToString("HH:mm")
                : "—";
            var bridge = Ux.Pill("🖧 " + (source.Name ?? "—") + " · " + asOf,
                source.CloudReachable ? BannerTone.Info : BannerTone.Warning,
                "pos-source-bridge");
            bridge.Margin = new Thickness(10, 0, 0, 0);
            left.Children.Add(bridge);
        }

        var qtyChip = ArmedQtyChip();
        if (qtyChip != null) left.Children.Add(qtyChip);

        var right = Ux.Row();
        // The table button sits in the header only when the ticket header is not drawn inside the
        // ticket, and it is skipped when TableHeadButton returns null.
        if (!TicketHeaderInTicket)
        {
            var table = TableHeadButton();
            if (table != null) right.Children.Add(table);
        }
        if (_ui.View.ShowCodeNumpad && !Scr.HasLayout)
        {
            right.Children.Add(Ux.IconButton("\uE75F", PosAppStrings.ServiceCodeEntryTitle,
                Ux.Id("pos-code-entry-open"), OpenCodeEntry));
        }
        if (TakingScreen.ShowsMenuPeriod(_ui))
        {
            var period = Ux.IconButton("\uE81C", PosAppStrings.ServiceMenuPeriodTitle,
                Ux.Id("pos-menu-period-open"), () => { _ = _shell.Models.MenuPeriod.OpenAsync(); });
            right.Children.Add(period);
        }
        if (O.Scan && Scr.Shows("scan"))
        {
            right.Children.Add(Ux.IconButton("\uED14", PosAppStrings.PosScanTitle,
                Ux.Id("pos-open-scan"), OpenScan));
        }
        if (O.MoveLines && _taking.MoveLines.CanOpen && !Scr.HasLayout)
        {
            right.Children.Add(Ux.IconButton("\uE8AB", PosAppStrings.MoveLinesOpen,
                Ux.Id("pos-move-lines-open"), () => { _ = _taking.MoveLines.OpenAsync(); }));
        }
        // When search is pinned it is already on screen, so the toggle is offered only for
        // unpinned search; its tooltip carries the search hotkey through PosHotkeys.Titled.
        if (!SearchPinned && Scr.Shows("search"))
        {
            right.Children.Add(Ux.IconButton("\uE721",
                PosHotkeys.Titled(PosAppStrings.PosSearch, PosHotkey.Search), null, ToggleSearch));
        }
        if (HotkeysOn)
        {
            right.Children.Add(HotkeysLegendButton());
        }

        var head = Ux.Split(left, right);
        // In merged mode the local host and head line collapse and the shell takes the row; the
        // early return skips local placement.
        if (HeadMergedNow)
        {
            head.Margin = new Thickness(12, 0, 0, 0);
            _head.Content = null;
            _head.Visibility = Visibility.Collapsed;
            if (_headLine != null) _headLine.Visibility = Visibility.Collapsed;
            _shell.MergeHead(head);
            return;
        }
        // If an earlier render merged the head into the shell, passing null takes it back, so the
        // header does not show in both places after the window grows.
        if (_shell.HeadMerged) _shell.MergeHead(null);
        _head.Visibility = Visibility.Visible;
        if (_headLine != null) _headLine.Visibility = Visibility.Visible;
        head.Margin = new Thickness(12, 4, 8, 4);
        _head.Content = head;
    }

    /// <summary>
    /// This is recomputed on every read from the shell's current actual size, so each render
    /// chooses placement for the size at that moment.
    /// </summary>
    private bool HeadMergedNow =>
        PosAdaptiveFit.MergedHead(_shell.ActualWidth, _shell.ActualHeight);

    /// <summary>
    /// Each scanned code goes to the taking's HandleScanAsync.
    /// </summary>
    private void OpenScan() => _shell.OpenScan(code => _taking.HandleScanAsync(code));

    private void OnKey(object sender, System.Windows.Input.KeyEventArgs e)
    {
        // While any sheet is open, the screen leaves keys alone. _keyTaken is reset for every key
        // and set only when the keypad or a hotkey consumes it.
        if (_shell.HasSheets) return;
        _keyTaken = false;
        var focused = Keyboard.FocusedElement;
        var mods = Keyboard.Modifiers;
        if (e.Key == Key.Escape && mods == ModifierKeys.None)
        {
            // Each Escape press undoes one level, in short-circuit order. Handled is true only if
            // one step acted, so an Escape with nothing to undo stays unhandled.
            e.Handled = UnpickCategory() || DisarmArrange() || DisarmQty() || Back();
            return;
        }
        if (mods == ModifierKeys.None && CategoryArrangeKey(e.Key, focused))
        {
            e.Handled = true;
            return;
        }
        if (KeypadKey(e))
        {
            e.Handled = _keyTaken = true;
            return;
        }
        if (HandleHotkey(e))
        {
            e.Handled = _keyTaken = true;
            return;
        }
        // Up and Down move the search pick only while the search box has focus. If MoveSearchPick
        // returns false, the key falls through to the later checks.
        if ((e.Key is Key.Up or Key.Down) && mods == ModifierKeys.None && ReferenceEquals(focused, _search))
        {
            if (MoveSearchPick(e.Key == Key.Down ? 1 : -1))
            {
                e.Handled = true;
                return;
            }
        }
        if (e.Key == Key.Enter && mods == ModifierKeys.None)
        {
            // A multi-line box or a focused button keeps Enter for itself.
            if (focused is System.Windows.Controls.TextBox { AcceptsReturn: true } || focused is ButtonBase) return;
            if (ReferenceEquals(focused, _search))
            {
                // Flushing first makes SearchActive reflect the latest typed text. When no search
                // is active, Enter falls through to Submit.
                FlushSearch();
                if (SearchActive)
                {
                    TakeSearchPick();
                    e.Handled = true;
                    return;
                }
            }
            else if (focused is System.Windows.Controls.TextBox)
            {
                // Enter in any other single-line text box is left unhandled for that box.
                return;
            }
            e.Handled = true;
            Submit();
        }
    }

    /// <summary>
    /// Steps back one level, in this order: clear search text, close unpinned search, drop focus
    /// from pinned search, then drill the category up. It returns false when none applies, so OnKey
    /// leaves Escape unhandled.
    /// </summary>
    private bool Back()
    {
        if (_search.Text.Length > 0)
        {
            _search.Text = "";
            return true;
        }
        if (_searchOpen && !SearchPinned)
        {
            ToggleSearch();
            return true;
        }
        if (SearchPinned && _search.IsFocused)
        {
            System.Windows.Input.Keyboard.ClearFocus();
            return true;
        }
        var area = _area;
        // Only acts while a category is active. DrillUp returns the parent category and its
        // drilled flag for SelectCategory.
        if (area != null && area.ActiveId != "")
        {
            var (category, drilled) = TakingScreen.DrillUp(area);
            SelectCategory(category, drilled);
            return true;
        }
        return false;
    }
    private void Submit()
    {
        // A delivery ticket that has lines goes to the courier without the CanSubmit check. The
        // ticket sheet is closed only when the delivery is valid; otherwise it stays open.
        if (_ui.IsDeliveryTicket && _ui.Lines.Count > 0 && !_ui.Submitting)
        {
            var sheetOpen = _ticketSheet;
            if (sheetOpen != null && _ui.DeliveryValid) _shell.Close(sheetOpen);
            _ = SendToCourierAsync();
            return;
        }
        // The Submitting check prevents a second send while one is running.
        if (!TakingScreen.CanSubmit(_ui) || _ui.Submitting) return;
        var sheet = _ticketSheet;
        if (sheet != null) _shell.Close(sheet);
        // The order of attempts is: a send without payment, the shell's checkout when it has one,
        // then a direct controller submit with both flags false.
        if (TakingScreen.SendsWithoutPay(_ui, ServiceMode))
        {
            _ = SendToKitchenAsync();
            return;
        }
        var checkout = _shell.Checkout;
        if (checkout != null)
        {
            checkout.Checkout();
            return;
        }
        _ = Ctl.SubmitTicketAsync(Session.Life, false, false);
    }

    private async Task SendToKitchenAsync()
    {
        // The context is captured before the save so AfterSharedSave can compare against it. The
        // flash appears only when an order id came back, but AfterSharedSave runs in either case.
        var before = SharedSaveContext();
        var result = await SharedSaveSubmitAsync();
        if (result.OrderId != null)
            Session.ShowFlash(OrdersStrings.FlashSentToKitchen);
        AfterSharedSave(result, before);
    }

    /// <summary>
    /// Mirrors Submit's sheet handling; when the shell has no checkout, nothing happens after the
    /// sheet closes.
    /// </summary>
    private void Pay()
    {
        if (!TakingScreen.CanPay(_ui)) return;
        var sheet = _ticketSheet;
        if (sheet != null) _shell.Close(sheet);
        _shell.Checkout?.Checkout();
    }

    private static System.Windows.Controls.TextBlock DangerText(
        string text, string style = "Pos.Text.Body") => Toned(Ux.Text(text, style, null, false, true), "Pos.DangerText");

    // A role colour that retints when the theme flips.
    private static System.Windows.Controls.TextBlock Toned(System.Windows.Controls.TextBlock t, string brushKey)
    {
        // A resource reference, not a fixed brush, is what lets the colour follow theme changes.
        t.SetResourceReference(System.Windows.Controls.TextBlock.ForegroundProperty, brushKey);
        return t;
    }

    // A Pos.Symbol.* Segoe MDL2 Assets glyph tinted with a theme role, not a literal colour.
    private static GarvoraIcon Glyph(string glyph, string sizeKey, string brushKey)
    {
        var icon = new GarvoraIcon
        {
            Glyph = glyph,
            FontFamily = GlyphFont,
            VerticalAlignment = System.Windows.VerticalAlignment.Center,
        };
        icon.SetResourceReference(System.Windows.Controls.TextBlock.FontSizeProperty, sizeKey);
        icon.SetResourceReference(System.Windows.Controls.TextBlock.ForegroundProperty, brushKey);
        return icon;
    }

    // The running-count pill: the palette's accent, with tabular numerals so the count
    // does not jitter as it changes.
    private static Border AccentPill(string text, string testId)
    {
        // Starts as an Info pill, and then the background is overridden. The text is restyled only
        // when the pill's child is a TextBlock.
        var pill = Ux.Pill(text, BannerTone.Info, testId);
        pill.SetResourceReference(System.Windows.Controls.Border.BackgroundProperty, "Pos.Accent");
        if (pill.Child is System.Windows.Controls.TextBlock count)
        {
            count.SetResourceReference(System.Windows.Controls.TextBlock.ForegroundProperty, "Pos.OnAccent");
            count.SetResourceReference(System.Windows.Controls.TextBlock.FontFamilyProperty, "Pos.Font.Numeric");
            System.Windows.Documents.Typography.SetNumeralAlignment(count, System.Windows.FontNumeralAlignment.Tabular);
        }
        return pill;
    }

    private static Border NeutralPill(string text, string? testId = null)
    {
        // Same pattern as AccentPill, with the chip background and the secondary text colour.
        var pill = Ux.Pill(text, BannerTone.Info, testId);
        pill.SetResourceReference(System.Windows.Controls.Border.BackgroundProperty, "Pos.ChipBg");
        if (pill.Child is System.Windows.Controls.TextBlock label)
        {
            label.SetResourceReference(System.Windows.Controls.TextBlock.ForegroundProperty, "Pos.TextSecondary");
        }
        return pill;
    }

    /// <summary>
    /// Changes appearance only; the control's IsEnabled is not touched, so its click handling stays
    /// as it was.
    /// </summary>
    private static void DisabledLook(System.Windows.Controls.Control b)
    {
        b.SetResourceReference(System.Windows.Controls.Control.BackgroundProperty, "Pos.DisabledBg");
        b.SetResourceReference(System.Windows.Controls.Control.BorderBrushProperty, "Pos.DisabledBorder");
        b.SetResourceReference(System.Windows.Controls.Control.ForegroundProperty, "Pos.DisabledText");
        // Setting the hover and pressed colours locally keeps a dimmed key dimmed under the
        // pointer and under a held press.
        b.SetResourceReference(PosVisual.HoverBackgroundProperty, "Pos.DisabledBg");
        b.SetResourceReference(PosVisual.HoverBorderBrushProperty, "Pos.DisabledBorder");
        b.SetResourceReference(PosVisual.HoverForegroundProperty, "Pos.DisabledText");
        b.SetResourceReference(PosVisual.PressedBackgroundProperty, "Pos.DisabledBg");
        b.SetResourceReference(PosVisual.PressedForegroundProperty, "Pos.DisabledText");
        // A dimmed key is drawn flat: local nulls clear the style's shadow effects.
        b.SetValue(PosVisual.EffectProperty, null);
        b.SetValue(PosVisual.HoverEffectProperty, null);
    }

    // ── Customer away from a table: second-chance attach + find / register ──────

    // The taking's customer texts for the UI language.
    private PosCustomerTexts CustomerTexts => PosCustomerTexts.ForLocale(Session.Locale);

    // The word the business type uses for its customer.
    private string? CustomerTerm => PosTerms.Of(_ui.Location?.BusinessType)?.Guest;

    // The signed-in operator, else the device's own staff identity.
    private string? OperatorSub => Session.Operator.Value.Operator?.Sub ?? Session.Me.Value?.Sub;

    /// <summary>
    /// An attached customer shows their name, or the masked phone when the name is blank. With no
    /// customer attached, the command text is filled with the business type's customer word.
    /// </summary>
    private string CustomerCommandLabel()
    {
        var st = CustomerTexts;
        var customer = _ui.Customer;
        if (customer != null)
        {
            return "👤 " + (string.IsNullOrWhiteSpace(customer.Name) ? PosCustomer.Mask(customer.Phone) : customer.Name);
        }
        return "👤 " + st.Fill(st.Command, CustomerTerm, null);
    }

    private string CustomerLastLabel() =>
        "↩ " + CustomerTexts.Fill(CustomerTexts.LastCommand, CustomerTerm, null);

    internal async Task AttachLastCustomerAsync()
    {
        var st = CustomerTexts;
        var term = CustomerTerm;
        // The last customer is looked up for the current operator identity. When there is none,
        // only a flash is shown.
        var last = Ctl.LastCustomer(OperatorSub);
        if (last == null)
        {
            Session.ShowFlash(st.Fill(st.LastNone, term, null));
            return;
        }
        var name = string.IsNullOrWhiteSpace(last.Name) ? PosCustomer.Mask(last.Phone) : last.Name;
        var dlg = new Garvora.UI.Controls.GarvoraDialog
        {
            Title = st.Fill(st.LastConfirmTitle, term, null),
            Content = Garvora.UI.Controls.GarvoraDialogs.Message(
                st.Fill(st.LastConfirm, term, new Dictionary<string, string> { ["name"] = name })),
            PrimaryTestId = Ux.Id("pos-customer-last-confirm"),
            SecondaryTestId = Ux.Id("pos-customer-last-cancel"),
            PrimaryText = st.Attach,
            SecondaryText = st.Close,
        }.TestId("pos-customer-last-sheet");
        // A dismissed confirmation returns before anything is attached.
        if (!await Garvora.UI.Controls.GarvoraDialogs.ShowAsync(this, dlg))
        {
            return;
        }
        var outcome = await Ctl.AttachCustomerAsync(last, OperatorSub);
        // A non-null outcome from AttachCustomerAsync is shown in place of the success message.
        Session.ShowFlash(outcome ?? st.Fill(st.Attached, term, new Dictionary<string, string> { ["name"] = name }));
        QueueRender();
    }

    internal async Task OpenCustomerAsync()
    {
        var sheet = new CustomerSheet { View = this };
        // The ticket sheet is closed, and Ctl.OpenCustomer called, before the sheet's controls are
        // built and first rendered.
        CloseTicketSheet();
        Ctl.OpenCustomer();
        sheet.St = CustomerTexts;
        sheet.Term = CustomerTerm;
        var content = new ContentControl();
        sheet.Search = Ux.Input(Ux.Id("pos-customer-search"), sheet.St.Placeholder, "", false, false, 60);
        sheet.NewPhone = Ux.Input(Ux.Id("pos-customer-new-phone"), "+995…", "", false, false, 20);
        sheet.NewName = Ux.Input(Ux.Id("pos-customer-new-name"), sheet.St.NewName, "", false, false, 80);
        sheet.DirHost = new ContentControl();
        sheet.HitsHost = new ContentControl();
        sheet.AttachHost = new ContentControl();
        sheet.LockedHost = new ContentControl();
        sheet.FindPanel = Ux.Column(6);
        sheet.FindPanel.Children.Add(sheet.Search);
        sheet.FindPanel.Children.Add(sheet.DirHost);
        sheet.FindPanel.Children.Add(sheet.HitsHost);
        var newTitle = Ux.Section(sheet.St.NewTitle);
        newTitle.Margin = new Thickness(0, 10, 0, 0);
        sheet.FindPanel.Children.Add(newTitle);
        sheet.FindPanel.Children.Add(sheet.NewPhone);
        sheet.FindPanel.Children.Add(sheet.NewName);
        sheet.FindPanel.Children.Add(sheet.AttachHost);
        sheet.FindPanel.Children.Add(sheet.LockedHost);
        sheet.TabsHost = new ContentControl();
        sheet.BodyHost = new ContentControl();
        // The body scrolls inside a fixed-height viewport, so the sheet does not grow with it.
        content.Content = new ScrollViewer
        {
            Content = Ux.Column(8, sheet.TabsHost, sheet.BodyHost),
            MaxHeight = ShortHeight,
            VerticalScrollBarVisibility = ScrollBarVisibility.Auto,
        };
        // Handlers are hooked before the first Render. Dialog is assigned only after that Render,
        // so Dialog is still null while the first Render runs.
        sheet.Search.TextChanged += sheet.OnSearchChanged;
        sheet.NewPhone.TextChanged += sheet.OnPhoneChanged;
        Ctl.CustomerUi.Changed += sheet.OnCustomerChanged;
        Ctl.Taking.Changed += sheet.OnTakingChanged;
        sheet.Render();
        sheet.Dialog = new Garvora.UI.Controls.GarvoraDialog
        {
            Title = sheet.St.Fill(sheet.St.Title, sheet.Term, null),
            Content = content,
            ShowSecondary = false,
            PrimaryTestId = Ux.Id("pos-customer-close"),
            PrimaryText = sheet.St.Close,
        }.TestId("pos-customer-sheet");
        // The finally block unsubscribes from the controller events, closes the customer state and
        // queues a render however the dialog ends, including when ShowAsync throws.
        try
        {
            await Garvora.UI.Controls.GarvoraDialogs.ShowAsync(this, sheet.Dialog);
        }
        finally
        {
            Ctl.CustomerUi.Changed -= sheet.OnCustomerChanged;
            Ctl.Taking.Changed -= sheet.OnTakingChanged;
            Ctl.CloseCustomer();
            QueueRender();
        }
    }

    // The customer sheet's controls and state, shared by its handlers.
    private sealed partial class CustomerSheet
    {
        /// <summary>
        /// All non-nullable fields are assigned in OpenCustomerAsync before Render runs; default!
        /// only satisfies the nullability checks until then.
        /// </summary>
        public OrderTakingView View = default!;
        public PosCustomerTexts St = default!;
        public string? Term;
        public System.Windows.Controls.TextBox Search = default!;
        public System.Windows.Controls.TextBox NewPhone = default!;
        public System.Windows.Controls.TextBox NewName = default!;
        public bool Busy;
        public Garvora.UI.Controls.GarvoraDialog? Dialog;
        public ContentControl DirHost = default!;
        public ContentControl HitsHost = default!;
        public ContentControl AttachHost = default!;
        public ContentControl LockedHost = default!;
        public System.Windows.Controls.Panel FindPanel = default!;
        public ContentControl TabsHost = default!;
        public ContentControl BodyHost = default!;
    }

    // A customer's last visit as a short local date, or null when it is missing or unreadable.
    private string? LastVisit(string? iso)
    {
        // AssumeUniversal reads a timestamp without an offset as UTC before it is converted to
        // local time.
        if (string.IsNullOrWhiteSpace(iso)
            || !DateTimeOffset.TryParse(iso, CultureInfo.InvariantCulture, DateTimeStyles.AssumeUniversal, out var at))
        {
            return null;
        }
        CultureInfo culture;
        try
        {
            culture = CultureInfo.GetCultureInfo(Session.Locale);
        }
        catch (CultureNotFoundException)
        {
            // An unknown locale name falls back to the invariant culture instead of failing the
            // label.
            culture = CultureInfo.InvariantCulture;
        }
        // The format gives the day without a leading zero, the abbreviated month name and the
        // four-digit year.
        return at.ToLocalTime().ToString("d MMM yyyy", culture);
    }

    private PosSaleTexts SaleTexts => PosSaleTexts.ForLocale(Session.Locale);

    // The symbol a formatted price carries after its amount, else the currency code itself.
    private static string CurrencySymbol(string currency)
    {
        // Formats zero in the currency and splits at the first space, at most two parts. Text
        // after that space is returned; if the formatted price has no space, the currency code is
        // returned.
        var parts = Ux.Price(0, currency).Split(' ', 2);
        if (parts != null && parts.Length == 2) return parts[1];
        return currency;
    }

    private string QtyMultiplierLabel()
    {
        if (_qtyArm.Pending is int n)
        {
            // When a quantity is armed, {n} is replaced by invariant digits; for example, Pending
            // 3 yields the armed text containing 3.
            return "✖ " + SaleTexts.QtyArmed.Replace("{n}", n.ToString(CultureInfo.InvariantCulture), StringComparison.Ordinal);
        }
        return "✖ " + SaleTexts.Qty;
    }
}
