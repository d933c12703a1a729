/*
 * Builds the order-taking screen's menu tiles and list rows, opens its side sheets, routes scan
 * and code lookups to items, and applies a per-screen color theme. Tile and ItemRow each build one
 * item's control, show the current ticket quantity, and register a Refresh callback through
 * OnQtyChange so later quantity changes update it. They also attach the long-press, right-click
 * and keyboard menu handlers. Taps, scans and typed codes all end in TapItem, after a check that
 * the item is not disabled. ApplyScreenStyle writes theme colors into this control's Resources
 * through Set, which records each key in _styleKeys so the next apply removes exactly those keys.
 * It skips the work when theme, dark mode and high contrast are unchanged.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using Garvora.Auth.UI;
using Garvora.Device;
using Garvora.Orders.Hall;
using DravaTra.App.Ui;
using Garvora.Core.Models;
using DravaTra.App.Session;
using DravaTra.App.Services;
using DravaTra.App.Strings;
using DravaTra.Catalog;
using DravaTra.Host;
using DravaTra.Controller;
using DravaTra;
using DravaTra.Scan;
using Garvora.RemoteSession.Wpf;
using Garvora.UI.Controls;
using Garvora.UI.Input;
using Garvora.UI.Theme;
using static DravaTra.App.Services.OrderFormatting;
using static DravaTra.App.Ui.Ux;
using Grid = System.Windows.Controls.Grid;
using MouseButtonEventArgs = System.Windows.Input.MouseButtonEventArgs;
using Typography = System.Windows.Documents.Typography;

namespace DravaTra.App.Screens;

public sealed partial class OrderTakingView : UserControl
{
    /// <summary>
    /// Builds one grid tile: an optional photo with the quantity badge and code pill laid over it
    /// and a text band below, or, without images, the band, badge and pill sharing one grid cell.
    /// </summary>
    private Button Tile(CdnMenuItem item, double ticketQty, string categoryId)
    {
        var look = Look;
        var showImages = look.ShowImages;
        var disabled = TakingScreen.IsDisabled(item, _ui);
        var retro = look.Density == PosTileDensity.Retro;
        // Retro tiles use 8 of padding and the others 12; pad sets the photo width, the band's
        // minimum height without images, and the button padding (retro only).
        var pad = retro ? 8 : 12;
        var center = look.TextAlign == PosTileTextAlign.Center;
        var tint = look.CategoryTint(categoryId) && !disabled;

        var media = new Grid();

        if (look.ShowImages)
        {
            // Used only by the default placeholder arm below: when tiles are colored by category
            // and a category is known, the frame gets the category background and text colors.
            var misses = look.ColorMode == PosTileColorMode.ByCategory && !string.IsNullOrEmpty(categoryId);

            var frameLook = look.Placeholder switch
            {
                PosTilePlaceholder.Categoria or PosTilePlaceholder.Ilustratie => new TileFrameLook(
                    look.RadiusDip, look.ImageFit == PosImageFit.Padded, null, true,
                    TakingScreen.PlaceholderArgb(item.Id)),
                _ when misses => new TileFrameLook(
                    look.RadiusDip, look.ImageFit == PosImageFit.Padded,
                    Catalog.PosTileLook.CategoryArgb(categoryId!, _tileDark),
                    false, Catalog.PosTileLook.CategoryTextArgb(_tileDark)),
                _ => new TileFrameLook(
                    look.RadiusDip, look.ImageFit == PosImageFit.Padded,
                    null, false, TakingScreen.PlaceholderArgb(item.Id)),
            };
            // Ilustratie placeholders show a plate glyph; every other mode shows the initials
            // taken from the item name.
            var fallback = look.Placeholder == PosTilePlaceholder.Ilustratie ? "🍽️" : PosTileLook.Initials(item.Name);
            
            // Photo height follows the tile's inner width, e.g. a tile width of 160 with pad 12
            // passes 136; PhotoUrl returns null when there is no image to load.
            var photo = TakingPictures.Frame(PhotoUrl(item), null, look.PhotoHeight(_tileW - 2 * pad), fallback,
                TakingScreen.PlaceholderArgb(item.Id), 0d, frameLook, true);

            AutomationProperties.SetAutomationId(photo, "pos-tile-media-" + item.Id);
            // Placeholder and fit modes are exposed as text codes so automation can check the
            // tile's look without reading colors.
            AutomationProperties.SetItemStatus(photo,
                "placeholder=" + PosLookCodes.Code(look.Placeholder) + " fit=" + PosLookCodes.Code(look.ImageFit));
            media.Children.Add(photo);
        }
        
        // Tabular numerals keep each digit the same width, so the badge does not shift as the
        // quantity changes.
        var count = new TextBlock { HorizontalAlignment = System.Windows.HorizontalAlignment.Center }
            .WithResource(FontFamilyProperty, "Pos.Font.Numeric");
        Typography.SetNumeralAlignment(count, FontNumeralAlignment.Tabular);
        var badge = new Border { Margin = new Thickness(6), HorizontalAlignment = System.Windows.HorizontalAlignment.Right, VerticalAlignment = VerticalAlignment.Top, Child = count }
            .WithResource(StyleProperty, "Pos.Badge");
        badge.HorizontalAlignment = System.Windows.HorizontalAlignment.Right;
        badge.WithResource(MinWidthProperty, "Pos.Size.Icon");
        AutomationProperties.SetAutomationId(badge, "pos-tile-badge-" + item.Id);
        // Shows the badge only for a positive quantity with badges enabled, e.g. v=0 collapses it
        // and v=2 shows the formatted 2.
        void Refresh(double v)
        {
            count.Text = Qty(v);
            var active = v > 0 && look.ShowCartBadge;
            badge.Visibility = active ? Visibility.Visible : Visibility.Collapsed;
            // Stare în TEXT: automatizarea vede starea curenta, nu doar randul creat la rebuild.
            AutomationProperties.SetItemStatus(badge, active ? "1" : "0");
        }

        // Runs once with the current ticket quantity, then is registered by item id so later
        // quantity changes update this tile in place.
        Refresh(ticketQty);
        OnQtyChange(item.Id, Refresh);

        // Numai cand ecranul cere codurile; badge-ul de cantitate sta dreapta sus, codul sta la polul opus.
        var showCode = _ui.View.ShowCodeNumpad && !string.IsNullOrWhiteSpace(item.PosCode);
        // Stays null when codes are hidden, and the layout below adds it only when set.
        FrameworkElement? codeTag = null;
        if (showCode)
        {
            var codeText = Text(item.PosCode!, "Pos.Text.Caption", null, false, false).WithResource(TextBlock.ForegroundProperty, "Pos.TextPrimary");
            var codePill = new Border
            {
                Padding = new Thickness(4, 1, 4, 1), Margin = new Thickness(6),
                HorizontalAlignment = System.Windows.HorizontalAlignment.Left, VerticalAlignment = VerticalAlignment.Top, Child = codeText,
            }.WithResource(Border.BackgroundProperty, "Pos.BgSurface").WithResource(Border.BorderBrushProperty, "Pos.Border")
             .WithResource(Border.BorderThicknessProperty, "Pos.BorderThickness").WithResource(Border.CornerRadiusProperty, "Pos.RadiusSm");
            // The pill is wrapped by Group under the id pos-tile-code- plus the item id, together
            // with the code text.
            codeTag = Group("pos-tile-code-" + item.Id, codePill, item.PosCode!);
        }

        var name = Text(item.Name, "Pos.Text.Body", null, true, true);
        // Tinted tiles skip this because the tint loop below recolors every text block in the
        // band.
        if (!tint) Toned(name, disabled ? "Pos.DisabledText" : "Pos.TileText");
        name.TextTrimming = TextTrimming.CharacterEllipsis;
        if (look.FontScale != 1) Scale(name, "Pos.FontSize.Body", look.FontScale);
        // A fixed block line height times NameLines reserves the same name height on every tile
        // whatever the text length, so tiles stay aligned; e.g. line height 22 with 2 lines gives
        // 44.
        var lineH = TileNameLineHeight(look.FontScale);
        name.LineStackingStrategy = LineStackingStrategy.BlockLineHeight;
        name.LineHeight = lineH;
        name.Height = lineH * look.NameLines;
        name.TextAlignment = center ? TextAlignment.Center : TextAlignment.Left;
        AutomationProperties.SetAutomationId(name, "pos-tile-name-" + item.Id);

        // With images, only a top gap (4 retro, 8 otherwise) is set. Without images, the band
        // shares the grid cell with the pill and badge, so it keeps 28 clear on the left when the
        // code is shown and 28 on the right when badges are enabled.
        var band = new StackPanel { Margin = new Thickness(showImages ? 0 : showCode ? 28 : 0, showImages ? retro ? 4 : 8 : 0, !showImages && look.ShowCartBadge ? 28 : 0, 0) };
        band.Children.Add(name);
        
        if (disabled)
            band.Children.Add(DangerText(DisabledLabel(item), "Pos.Text.Caption")
                .With(t => t.TextAlignment = name.TextAlignment));
        
        if (look.ShowPrices)
        {
            var price = Text(Ux.Price(item.Price, _ui.Currency), "Pos.Text.Price", null, false, false);
            if (look.FontScale != 1) Scale(price, "Pos.FontSize.Price", look.FontScale);
            if (disabled) Toned(price, "Pos.DisabledText");
            price.TextAlignment = name.TextAlignment;
            price.HorizontalAlignment = center ? System.Windows.HorizontalAlignment.Center : System.Windows.HorizontalAlignment.Left;
            AutomationProperties.SetAutomationId(price, "pos-tile-price-" + item.Id);
            band.Children.Add(price);
        }
        
        // Runs after the name, disabled label and price are added, so all of them take the
        // category text color; the stock badge is added after this loop and keeps its own color.
        if (tint)
            foreach (var t in band.Children.OfType<TextBlock>())
                t.Foreground = Ux.Argb(Catalog.PosTileLook.CategoryTextArgb(_tileDark));
        
        if (StockBadge(item, name.TextAlignment) is { } stock) band.Children.Add(stock);

        var body = new StackPanel();
        // With images, the photo, badge and code pill overlap in one grid and the band stacks
        // underneath.
        if (showImages)
        {
            media.Children.Add(badge);
            if (codeTag is not null) media.Children.Add(codeTag);
            body.Children.Add(media);
            body.Children.Add(band);
        }
        else
        {
            // The band fills the tile without a photo; e.g. _tileK 1 with pad 12 gives a minimum
            // height of 48. The badge and pill margins are zeroed because the band's own margins
            // leave room for them.
            band.MinHeight = 72 * _tileK - 2 * pad;
            band.VerticalAlignment = VerticalAlignment.Center;
            media.Children.Add(band);
            badge.Margin = new Thickness(0);
            media.Children.Add(badge);
            if (codeTag is not null) { codeTag.Margin = new Thickness(0); media.Children.Add(codeTag); }
            body.Children.Add(media);
        }

        // Width and MinWidth are both pinned to _tileW, and half the gap on each side places
        // neighbouring tiles one full Gap apart.
        var button = new Button
        {
            Content = body, Width = _tileW, Margin = new Thickness(look.Gap / 2)
        }.WithResource(StyleProperty, "Pos.Button.Tile").With(b => b.MinWidth = _tileW);
        if (retro) button.Padding = new Thickness(pad);
        if (look.Style == PosTileStyle.Raised) button.WithResource(PosVisual.EffectProperty, "Pos.Effect.RaisedHover");
        // categoryId is non-null here because tint requires CategoryTint to accept it.
        if (tint) button.Background = Ux.Argb(Catalog.PosTileLook.CategoryArgb(categoryId!, _tileDark));
        AutomationProperties.SetAutomationId(button, Id("pos-tile-" + item.Id));
        AutomationName(button, item.Name);
        // Stare lizibila, nu dedusa din culoarea palcii: densitatea, stilul, culoarea si dimensiunea deschise pe card.
        AutomationProperties.SetItemStatus(button, TileStatus(look, tint));
        // The tap is deferred through SendPick, because picking re-renders the grid that contains
        // this button.
        button.Click += (s, a) => SendPick(s, () => { OnTileClick(); TapItem(item); });
        if (disabled) DisabledLook(button);
        // Long-press, right-click and menu-key handling, then search and arrange behaviour, are
        // attached after the visual state is final.
        WireDishCard(button, item);
        WireSearchPick(button, item);
        WireArrange(button, item);
        return button;
    }

    /// <summary>A tile's tap is handed on once its Click has finished routing: the pick re-renders the grid, and the
    /// tile that raised the click must not be pulled from the tree while its own event is still running.</summary>
    private void SendPick(object? sender, Action pick) =>
        ((sender as DispatcherObject)?.Dispatcher ?? Dispatcher).BeginInvoke(DispatcherPriority.Input, pick);

    /// <summary>
    /// Invariant culture keeps numbers in the same form on every locale; flags are written as 0 or
    /// 1, and a missing radius is written as "theme".
    /// </summary>
    private string TileStatus(PosTileLook look, bool tint) => $"density={PosLookCodes.Code(look.Density)}" +
        $" size={PosLookCodes.Code(look.Size)} images={(look.ShowImages ? 1 : 0)} prices={(look.ShowPrices ? 1 : 0)}" +
        $" badge={(look.ShowCartBadge ? 1 : 0)} lines={look.NameLines} align={PosLookCodes.Code(look.TextAlign)}" +
        $" style={PosLookCodes.Code(look.Style)} tint={(tint ? 1 : 0)}" +
        $" radius={look.RadiusDip?.ToString(System.Globalization.CultureInfo.InvariantCulture) ?? "theme"}" +
        $" width={_tileW.ToString(System.Globalization.CultureInfo.InvariantCulture)}";

    /// <summary>
    /// Takes the body font size from resources, or 16 × _tileK when it is missing, scales and
    /// rounds it, then applies TileNameLeading and rounds up; e.g. size 16 at scale 1.25 gives 20,
    /// which is then multiplied by the leading.
    /// </summary>
    private double TileNameLineHeight(double fontScale)
    {
        var line = TryFindResource("Pos.FontSize.Body") is double d ? d : 16 * _tileK;
        return Math.Ceiling(Math.Round(line * fontScale) * TileNameLeading);
    }

    /// <summary>
    /// Rounds the same way as TileNameLineHeight, so scaled text matches the line height computed
    /// for it; it does nothing when the resource is absent or not a double.
    /// </summary>
    private void Scale(TextBlock t, string sizeKey, double k)
    {
        if (TryFindResource(sizeKey) is double size)
            t.FontSize = Math.Round(size * k);
    }

    /// <summary>
    /// Uses the Rec. 709 luminance weights on the tile brush; e.g. 0x1F2937 gives about 39.9/255 ≈
    /// 0.16, below 0.5, so the tile counts as dark. When the brush is not a solid color, it falls
    /// back to the theme's dark flag.
    /// </summary>
    private bool TileIsDark()
    {
        if (TryFindResource("Pos.TileBg") is not SolidColorBrush b) return GarvoraTheme.IsDark;
        var c = b.Color;
        return (0.2126 * c.R + 0.7152 * c.G + 0.0722 * c.B) / 255 < 0.5;
    }
    
    // ─── item rows ───────────────────────────────────────────────

    private Button ItemRow(CdnMenuItem item, double ticketQty)
    {
        var disabled = TakingScreen.IsDisabled(item, _ui);
        var plain = TakingScreen.IsPlain(item);

        var left = new StackPanel { VerticalAlignment = VerticalAlignment.Center, Margin = new Thickness(0, 4, 8, 4) };
        left.Children.Add(Text(item.Name, "Pos.Text.Body", null, true, true));
        if (_ui.View.ShowCodeNumpad && !string.IsNullOrWhiteSpace(item.PosCode))
            left.Children.Add(Group("pos-row-code-" + item.Id, Caption(item.PosCode!), item.PosCode!));
        if (disabled) left.Children.Add(DangerText(DisabledLabel(item), "Pos.Text.Caption"));
        else if (!plain) left.Children.Add(Caption(PosAppStrings.PosHasOptions));
        if (StockBadge(item, TextAlignment.Left) is { } stock) left.Children.Add(stock);

        var price = Text(Ux.Price(item.Price, _ui.Currency), "Pos.Text.Price", null, false, false);
        price.VerticalAlignment = VerticalAlignment.Center;
        var right = Row(price);
        
        // Sets the first text block in the right row whose Name starts with "q"; when none is
        // present, the call changes nothing.
        void Refresh(double v) => right.Children.OfType<TextBlock>().FirstOrDefault(x => x.Name.StartsWith("q"))?.SetValue(TextBlock.TextProperty, Qty(v));
        Refresh(ticketQty);
        OnQtyChange(item.Id, Refresh);

        // Here the tap action is handed to CardButton, which receives the row's automation id and
        // the item name.
        var button = CardButton(Split(left, right), Id("menu-item-" + item.Id), item.Name, () => { OnTileClick(); TapItem(item); }, null)
            .With(x => x.Margin = new Thickness(0, 2, 0, 2));
        button.Padding = new Thickness(12, 4, 4, 4);
        button.WithResource(MinHeightProperty, "Pos.Size.Target");
        if (disabled) DisabledLook(button);
        WireDishCard(button, item);
        WireSearchPick(button, item);
        return button;
    }

    /// <summary>
    /// Marks Click as handled so handlers further up the tree do not also react to the step; the
    /// name serves as both tooltip and automation name.
    /// </summary>
    private static Button StepButton(string label, string name, Action onClick, string? testId = null)
    {
        var button = new Button { Content = label, ToolTip = name }.WithResource(StyleProperty, "Pos.Button.Key")
            .WithResource(MinWidthProperty, "Pos.Size.Step").WithResource(MinHeightProperty, "Pos.Size.Step")
            .WithResource(FontSizeProperty, "Pos.FontSize.LineTotal").With(x => x.Padding = new Thickness(0));
        if (testId != null) AutomationProperties.SetAutomationId(button, testId);
        AutomationName(button, name);
        button.Click += (_, e) => { e.Handled = true; onClick(); };
        return button;
    }

    /// <summary>
    /// Opens the tile menu by right-click, long-press (ignored while arrange mode is on), or the
    /// Apps key or Shift+F10, which WPF reports as Key.System with SystemKey F10. The dish-card or
    /// edit action is chosen once, when the handlers are attached.
    /// </summary>
    private void WireDishCard(Button b, CdnMenuItem item)
    {
        var open = O.DishCard ? (Action<CdnMenuItem>)OpenDishCard : OpenItemEdit;
        b.MouseRightButtonUp += (_, e) => { e.Handled = true; OpenTileMenu(b, item, open); };
        PosTouch.LongPress(b, () => { if (!_arrangeOn) OpenTileMenu(b, item, open); });
        b.PreviewKeyDown += (_, e) =>
        {
            if (e.Key == Key.Apps || (e.Key == Key.System && e.SystemKey == Key.F10 && Keyboard.Modifiers == ModifierKeys.Shift))
            { e.Handled = true; OpenTileMenu(b, item, open); }
        };
    }

    private string? PhotoUrl(CdnMenuItem item)
    {
        // Returns null when the item has no image or the location has no non-empty prefix;
        // otherwise it builds base/prefix/menu-photos/{id}/medium.webp, with any trailing slash
        // trimmed from the base.
        if (!item.HasImage || _ui.Location?.S3Prefix is not { Length: > 0 } prefix) return null;
        return $"{Session.Auth.Sessions.Brand.ImagesBase.TrimEnd('/')}/{prefix}/menu-photos/{item.Id}/medium.webp";
    }

    /// <summary>
    /// Keeps the options sheet in step with the controller's Editing item: a sheet for another
    /// item, or for no item, is closed, and a new one opens only when an item is being edited and
    /// none is open.
    /// </summary>
    private void SyncItemOptions()
    {
        var editing = _ui.Editing;
        if (_options is { } open && (editing == null || editing.Id != open.Item.Id))
        {
            // Cleared before closing, so the field never refers to a sheet that is being closed.
            _options = null;
            _shell.Close(open);
        }
        if (editing == null || _options != null) return;
        _options = new ItemOptionsView(this, editing, _ui.Currency, _ui.Locale,
            O.DishCard ? () => OpenDishCard(editing) : null,
            (variants, addons, modifiers, prefixes, qty) => Ctl.AddLine(editing, variants, addons, qty, false, null, false, null, modifiers, prefixes), () =>
        {
            _options = null;
            // The controller is told to close only if it still edits this same item, so a newer
            // edit is not cancelled by an old sheet closing.
            if (Ctl.Taking.Value.Editing?.Id == editing.Id) Ctl.CloseItemOptions();
        }, _ui.EditingPreset);
        _shell.Open(_options, "item-options", SheetPlacement.Right, 520d);
    }

    internal void CloseSheet(UIElement sheet) => _shell.Close(sheet);

    private void OpenDishCard(CdnMenuItem item)
    {
        // Declared first so the callbacks below can close the card they belong to; add and edit
        // close the card before acting.
        DishCardView card = null!;
        card = new DishCardView(item, _ui.Currency, _ui.Locale, PhotoUrl(item),
            close: () => _shell.Close(card),
            add: () => { _shell.Close(card); TapItem(item); },
            edit: () => { _shell.Close(card); OpenItemEdit(item); },
            offSchedule: _ui.OffSchedule(item), allergenDisclaimer: _ui.Location?.MenuDisplay?.AllergenDisclaimerFor(_ui.Locale));
        _shell.Open(card, "dish-card");
    }

    private void OpenItemEdit(CdnMenuItem item)
    {
        // Started without awaiting; the sheet host handles the result.
        _ = _shell.Models.ItemEdit.OpenAsync(item);
    }

    private void OnScanFeedback(ScanFeedback fb)
    {
        // An unknown code offers barcode binding only when no sheet is open and checkout is not
        // paying; when TryOpen accepts the code, no toast is shown.
        if (fb.NotFoundCode is { } unknown && !_shell.HasSheets
            && _shell.Checkout?.IsPaying != true
            && _shell.Models.BarcodeBind.TryOpen(unknown, AddBoundItem, SellScannedByPrice)) return;
        GarvoraToasts.Show(this, fb.Text);
    }

    private void SellScannedByPrice(string code) => _ = OpenAmountAsync(code);

    /// <summary>
    /// Alegerea a ajuns pe articol (cautare, catalog sau cod): un articol indisponibil nu se deschide, cu mesajul lui.
    /// </summary>
    private void AddBoundItem(CdnMenuItem picked)
    {
        // Prefers the matching item from the current catalog so the disabled check sees its
        // current state, and falls back to the picked instance.
        var item = Ctl.Taking.Value.Categories.SelectMany(c => c.Items).FirstOrDefault(i => i.Id == picked.Id) ?? picked;
        if (TakingScreen.IsDisabled(item, _ui)) { Session.Flash.Value = item.Name + ": " + PosAppStrings.PosStoplist; return; }
        TapItem(item);
    }
    
    private void OpenCodeEntry()
    {
        PosCodeEntryView view = null!;
        // The view is closed before the code is submitted, so any sheet the lookup opens is not
        // stacked on top of it.
        view = new PosCodeEntryView(Ctl.Taking.Value.Categories, () => _shell.Close(view), c =>
        {
            _shell.Close(view);
            _ = SubmitCodeAsync(c);
        });
        _shell.Open(view, "code-entry", SheetPlacement.Center, 420d);
    }
    
    private async Task SubmitCodeAsync(string code)
    {
        // A code with no menu match is passed to the scan handler, and its feedback text is
        // flashed; a disabled match flashes its reason instead of being added.
        var item = PosItemCode.Find(Ctl.Taking.Value.Categories, code);
        if (item == null)
        {
            Session.Flash.Value = (await _taking.HandleScanAsync(code)).Text;
        }
        else if (TakingScreen.IsDisabled(item, _ui)) Session.Flash.Value = item.Name + ": " + DisabledLabel(item);
        else TapItem(item);
    }
    
    private bool SearchInPanel => TakingMenuPanel.SearchField(_ui.View, Scr);
    
    /// <summary>
    /// Search stays pinned when the option forces it or when the panel already hosts the search
    /// field.
    /// </summary>
    private bool SearchPinned => O.SearchAlwaysVisible || SearchInPanel;

    /// <summary>
    /// Runs the chip, stock and tap setup, then returns whichever of the command row and panel row
    /// exists, or both in one toolbar with a search minimum of 160 × _tileK.
    /// </summary>
    private UIElement MenuTopRow()
    {
        ApplyChipTarget();
        EnsureTileStock();
        WarmSkuTap();
        var row = CommandRow("menuBar", "menuMore", Id("pos-cmd-menu-more"));
        if (MenuPanelRow() is not { } panels) return row;
        if (row is null) return panels;
        return new PosMenuToolbarPanel { SearchMin = 160 * _tileK, Children = { panels, row } };
    }

    /// <summary>
    /// Every key written through Set, so the next apply removes exactly those keys and leaves
    /// inherited ones untouched.
    /// </summary>
    private readonly List<object> _styleKeys = new();
    // What the resources above were resolved for. The apply runs on
    // every taking change; rebuilding the brushes each time is wasted churn.
    (PosScreenTheme? Theme, bool Dark, bool Contrast)? _styleApplied;

    // Screen theme: alias the brand brushes and the accent ramp in this
    // control's resources. The resources depend only on the theme, dark
    // mode and high contrast, so re-applying with the same signature is a
    // no-op.
    private void ApplyScreenStyle()
    {
        var theme = _ui.View.ActiveTheme;
        var dark = GarvoraTheme.IsDark;
        bool contrast = SystemParameters.HighContrast;
        var signature = (theme, dark, contrast);
        // The first call always applies, because _styleApplied starts null.
        if (_styleApplied is { } applied
            && applied.Theme == signature.theme && applied.Dark == signature.dark
            && applied.Contrast == signature.contrast) return;
        // Recorded before the early exit below, so with no theme or in high contrast the old keys
        // are removed once and the control falls back to inherited resources.
        _styleApplied = signature;
        foreach (var key in _styleKeys) Resources.Remove(key);
        _styleKeys.Clear();
        if (theme is null || contrast) return;
        var p = theme.PaletteFor(dark);
        if (p is not null)
        {
            Alias("Garvora.Brand.Surface", p.Surface);
            Alias("Garvora.Brand.Bg", p.Panel);
            Alias("Garvora.Brand.SurfaceAlt", p.StripBg);
            Alias("Garvora.Brand.Border", p.Border);
            Alias("Garvora.Brand.TextPrimary", p.Text);
            Alias("Garvora.Brand.TextMuted", p.Muted);
        }
        // Surface comes from the palette, then from a resource color, then defaults to 0x1F2937 in
        // dark mode or white.
        uint surface = p?.Surface
            ?? (TryFindResource("Garvora.Brand.Surface.Color") is Color c ? RgbOf(c) : dark ? 0x1F2937U : 0xFFFFFFU);
        uint accent = PosScreenTheme.ReadableAccent(theme.Accent, surface);
        Alias("Garvora.Brand.Brand", accent);
        Alias("Garvora.Brand.AccentSoft", PosScreenTheme.Mix(accent, surface, 0.85)); // 15% accent over the surface
        // Following the Mix weight used above (0.85 means 15% accent), the light steps are the
        // accent with 25%, 50% and 70% white, Dark1 is the accent itself, and the dark steps add
        // 20% and 40% black.
        var ramp = new AccentRamp(accent, PosScreenTheme.Mix(accent, 0xFFFFFF, 0.25), PosScreenTheme.Mix(accent, 0xFFFFFF, 0.5),
            PosScreenTheme.Mix(accent, 0xFFFFFF, 0.7), accent,
            PosScreenTheme.Mix(accent, 0, 0.2), PosScreenTheme.Mix(accent, 0, 0.4));
        var fluentMap = FluentAccentMap.For(ramp, dark);
        foreach (var (key, value, opacity) in fluentMap)
        {
            var brush = new SolidColorBrush(ToColor(value)) { Opacity = opacity };
            Set(key, brush);
        }
        // Foreground on the accent fill: pick the ink that reads against
        // the brand fill rather than a mode-dependent resource.
        var onAccent = new SolidColorBrush(ToColor(PosScreenTheme.OnAccent(dark ? ramp.Light2 : ramp.Dark1)));
        foreach (var key in new[] { "AccentButtonForeground", "AccentButtonForegroundPointerOver", "AccentButtonForegroundPressed", "TextOnAccentFillColorPrimaryBrush" })
            Set(key, onAccent);
        // Writes both the Color and the Brush key for each system accent step, so lookups of
        // either kind inside this control resolve to the ramp.
        foreach (var (key, brushKey, value) in new (object key, object brushKey, uint value)[]
        {
            (SystemColors.AccentColorKey, SystemColors.AccentColorBrushKey, ramp.Accent), (SystemColors.AccentColorLight1Key, SystemColors.AccentColorLight1BrushKey, ramp.Light1),
            (SystemColors.AccentColorLight2Key, SystemColors.AccentColorLight2BrushKey, ramp.Light2), (SystemColors.AccentColorLight3Key, SystemColors.AccentColorLight3BrushKey, ramp.Light3),
            (SystemColors.AccentColorDark1Key, SystemColors.AccentColorDark1BrushKey, ramp.Dark1), (SystemColors.AccentColorDark2Key, SystemColors.AccentColorDark2BrushKey, ramp.Dark2),
            (SystemColors.AccentColorDark3Key, SystemColors.AccentColorDark3BrushKey, ramp.Dark3),
        })
        {
            Set(key, ToColor(value)); Set(brushKey, new SolidColorBrush(ToColor(value)));
        }
    }

    /// <summary>
    /// Each alias writes a .Color and a .Brush entry from one RGB value.
    /// </summary>
    private void Alias(string key, uint rgb)
    {
        Set(key + ".Color", ToColor(rgb));
        Set(key + ".Brush", new SolidColorBrush(ToColor(rgb)));
    }

    // Only keys this screen added (never the global default
    // dictionary's).
    private void Set(object key, object value)
    {
        // Values are frozen before they are stored, and every key is recorded so the next apply
        // can remove it.
        if (value is Freezable f && f.CanFreeze) f.Freeze();
        Resources[key] = value;
        _styleKeys.Add(key);
    }

    /// <summary>
    /// Reads 0xRRGGBB and ignores the top byte; e.g. 0x1F2937 gives R 0x1F, G 0x29, B 0x37, with
    /// full alpha.
    /// </summary>
    private static Color ToColor(uint rgb) => Color.FromRgb((byte)(rgb >> 16), (byte)(rgb >> 8), (byte)rgb);

    /// <summary>
    /// The inverse of ToColor; alpha is dropped.
    /// </summary>
    private static uint RgbOf(Color c) => ((uint)c.R << 16) | ((uint)c.G << 8) | c.B;
}
