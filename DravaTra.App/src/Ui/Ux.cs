using System.Globalization;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using Garvora.Orders.Logic;
using Garvora.UI.Controls;
using Garvora.UI.Input;
using Garvora.UI.Theme;
using DravaTra.App.Strings;
using UiButton = System.Windows.Controls.Button;
using UiTextBox = System.Windows.Controls.TextBox;
using UiColor = System.Windows.Media.Color;
using UiRelayCommand = DravaTra.App.Ui.RelayCommand;
using UiChipButton = DravaTra.App.Ui.ChipButton;

namespace DravaTra.App.Ui;

/// <summary>
/// POS-UI1 presentation primitives: semantic visual roles, shared builders and
/// the AutomationId/Test-ID contract. Visuals are resolved solely from
/// DravaTra <c>PosTheme</c> tokens; windows are built from these roles so one
/// responsive layout serves every POS runtime.
/// </summary>
public static partial class Ux
{
    /// <summary>Minimum interactive target edge (48dp, contract-controlled).</summary>
    public const double Touch = 48;
    /// <summary>
    /// The comma list is a fallback order: Segoe MDL2 Assets is used where Segoe Fluent Icons is
    /// not installed.
    /// </summary>
    private static readonly FontFamily IconFont = new("Segoe Fluent Icons, Segoe MDL2 Assets");

    // Shared presentation roles route a Garvora sizing FAMILY to the POS token
    // its size resolves to in PosTheme — Garvora.UI's own styles only honour the
    // platform scale, so a POS Large role would otherwise fall through to
    // Normal. The contract maps Title->Headline, Header->Title, Body->Normal.
    private static (string Style, string? Weight, string? Role, Thickness? SectionMargin) TextStyle(string style) => style switch
    {
        "Garvora.Text.Headline" => ("Pos.Text.Title", null, null, null),
        "Garvora.Text.Title" => ("Pos.Text.Body", "Pos.Weight.Bold", null, null),
        "Garvora.Text.Body" => ("Pos.Text.Body", null, null, null),
        "Garvora.Text.Muted" => ("Pos.Text.Body", null, "Pos.TextSecondary", null),
        "Garvora.Text.Caption" => ("Pos.Text.Caption", null, null, null),
        "Garvora.Text.Section" => ("Pos.Text.Label", "Pos.Weight.Bold", null, new Thickness(0, 12, 0, 6)),
        _ => (style, null, null, null),
    };

    /// <summary>Frozen brush from a packed ARGB value, its alpha scaled by <paramref name="alpha"/>.</summary>
    public static Brush Argb(uint argb, double alpha = 1)
    {
        // Only the alpha byte is scaled and rounded; the colour bytes are taken from their 8 bits
        // unchanged. Example: 0x80FF0000 with alpha 0.16 gives alpha round(128 × 0.16) = 20, red
        // 0xFF. With alpha between 0 and 1 the product stays within a byte.
        var brush = new SolidColorBrush(UiColor.FromArgb(
            (byte)Math.Round(((argb >> 24) & 0xFF) * alpha), (byte)(argb >> 16), (byte)(argb >> 8), (byte)argb));
        // Freezing makes the brush immutable and usable from any thread; later changes to it
        // throw.
        brush.Freeze();
        return brush;
    }

    /// <summary>Frozen brush from a packed opaque RGB value.</summary>
    public static Brush Rgb(uint rgb, double alpha = 1) => Argb(0xFF000000u | rgb, alpha);

    /// <summary>
    /// Shared POS text presentation. Size and spacing resolve from theme tokens,
    /// so density and platform visual scale remain effective across every POS runtime.
    /// </summary>
    public static TextBlock Text(string text, string style = "Garvora.Text.Body", Brush? color = null,
        bool bold = false, bool wrap = true, bool numeric = false, bool label = false, bool selectable = false)
    {
        var block = new TextBlock { Text = text, TextWrapping = wrap ? TextWrapping.Wrap : TextWrapping.NoWrap, TextTrimming = TextTrimming.CharacterEllipsis };
        // Keys outside the map pass through unchanged as the style key. SheetTitle relies on this
        // by passing "Pos.Text.Title" directly.
        var (visual, weight, role, sectionMargin) = TextStyle(style);
        // The style is bound first, and the weight and role below are local values, which outrank
        // the style's setters. This is what lets Title and Section be bold on top of the body
        // style.
        block.SetResourceReference(FrameworkElement.StyleProperty, visual);
        if (weight is not null) block.SetResourceReference(TextBlock.FontWeightProperty, weight);
        if (role is not null) block.SetResourceReference(TextBlock.ForegroundProperty, role);
        if (sectionMargin is { } margin) block.Margin = margin;
        // An explicit colour replaces the role reference set above, because the later local value
        // wins.
        if (color is not null) block.Foreground = color;
        // bold replaces any weight reference from the style map; both point at the same key.
        if (bold) block.SetResourceReference(TextBlock.FontWeightProperty, "Pos.Weight.Bold");
        TextRoles(block, numeric, label, selectable);
        return block;
    }

    public static TextBlock Title(string text) => Text(text, "Garvora.Text.Title");
    public static TextBlock SheetTitle(string text) => Text(text, "Pos.Text.Title");
    public static TextBlock Muted(string text) => Text(text, "Garvora.Text.Muted");
    public static TextBlock Caption(string text, string? testId = null) => WithId(Text(text, "Garvora.Text.Caption"), testId);
    /// <summary>Small bold section heading used above a group of controls.</summary>
    public static TextBlock Section(string text) => Text(text, "Garvora.Text.Section");

    /// <summary>Button style role per semantic kind (tokenised, role-only).</summary>
    public static string RoleStyle(ButtonKind kind) => kind switch
    {
        ButtonKind.Primary or ButtonKind.Critical => "Pos.Button.Primary",
        ButtonKind.Danger => "Pos.Button.Danger",
        ButtonKind.DangerSolid => "Pos.Button.DangerSolid",
        ButtonKind.Tonal => "Pos.Button.Tonal",
        ButtonKind.Quiet => "Pos.Button.Quiet",
        _ => "Pos.Button.Secondary",
    };

    /// <summary>
    /// Shared POS action button. Role styles resolve target-size, typography,
    /// padding and focus-safe endpoints from PosTheme; bindings and command IDs
    /// are unchanged.
    /// </summary>
    public static UiButton Button(string label, string? testId, Action onClick,
        ButtonKind kind = ButtonKind.Normal, bool enabled = true, bool compact = false, bool fill = false, bool outlined = false)
    {
        var button = new UiButton { Content = label, IsEnabled = enabled };
        button.SetResourceReference(FrameworkElement.StyleProperty, RoleStyle(kind));
        // Critical shares the Primary style in RoleStyle, but only Primary gets these target, font
        // and radius overrides.
        if (kind == ButtonKind.Primary)
        {
            button.SetResourceReference(FrameworkElement.MinHeightProperty, "Pos.Size.Target");
            button.SetResourceReference(Control.FontSizeProperty, "Pos.FontSize.Body");
            button.SetResourceReference(PosVisual.CornerRadiusProperty, "Pos.RadiusMd");
            button.SetResourceReference(PosVisual.FocusRadiusProperty, "Pos.Focus.RadiusMd");
        }
        if (testId is not null) AutomationProperties.SetAutomationId(button, testId);
        AutomationProperties.SetName(button, label);
        ButtonShape(button, compact, fill, outlined);
        // The handler is an anonymous lambda with no kept reference, so it cannot be detached
        // later.
        button.Click += (_, _) => onClick();
        return button;
    }

    /// <summary>
    /// Shared glyph-only action (clear input / copy sync code). Role Quiet.
    /// No text fallback — meaning is the tooltip + accessibility name.
    /// </summary>
    public static UiButton IconButton(string glyph, string name, string? testId, Action onClick)
    {
        var icon = new GarvoraIcon { Glyph = glyph, FontFamily = IconFont };
        icon.SetResourceReference(TextBlock.FontSizeProperty, "Pos.Size.Icon");
        var button = new UiButton
        {
            Content = icon, ToolTip = name, Padding = new Thickness(0),
        };
        button.SetResourceReference(FrameworkElement.StyleProperty, "Pos.Button.Quiet");
        // The min width and height keep the glyph-only button at the touch target size despite the
        // zero padding.
        button.SetResourceReference(FrameworkElement.MinWidthProperty, "Pos.Size.Target");
        button.SetResourceReference(FrameworkElement.MinHeightProperty, "Pos.Size.Target");
        button.SetResourceReference(Control.ForegroundProperty, "Pos.TextSecondary");
        if (testId is not null) AutomationProperties.SetAutomationId(button, testId);
        // The name doubles as the tooltip; it is the only text meaning the button carries.
        AutomationProperties.SetName(button, name);
        button.Click += (_, _) => onClick();
        return button;
    }

    /// <summary>
    /// Shared selectable chip (filters, quantity presets, sync documents).
    /// Role style resolves the 48dp target, token colours and NeutralScale
    /// hover/pressed states from PosTheme; selection stays role-only.
    /// </summary>
    public static ToggleButton Chip(string label, bool selected, string? testId, Action onClick)
        => Chip(label, label, selected, testId, onClick);

    /// <summary>
    /// Chip with explicit content/name — the latter for icon-only chips whose
    /// visible content cannot serve as the accessibility name.
    /// </summary>
    public static ToggleButton Chip(object content, string name, bool selected, string? testId, Action onClick)
    {
        // The click reaches onClick through ChipButton.OnToggle, so this chip's IsChecked stays at
        // the selected value given here until the caller changes it.
        var chip = new UiChipButton(onClick)
        {
            Content = content,
            IsChecked = selected,
            Margin = new Thickness(0, 0, 6, 6),
        };
        chip.SetResourceReference(FrameworkElement.StyleProperty, "Pos.Chip");
        if (testId is not null) AutomationProperties.SetAutomationId(chip, testId);
        AutomationProperties.SetName(chip, name);
        return chip;
    }

    /// <summary>
    /// Shared list row (product search results, POS-UI1). Role
    /// style resolves the 48dp touch target and NeutralScale hover/pressed
    /// states from PosTheme.
    /// </summary>
    public static ToggleButton ListItem(string label, string? testId, Action onClick, bool selected = false)
    {
        var item = new UiChipButton(onClick)
        {
            Content = label,
            IsChecked = selected,
            HorizontalAlignment = HorizontalAlignment.Stretch,
            HorizontalContentAlignment = HorizontalAlignment.Left,
        };
        item.SetResourceReference(FrameworkElement.StyleProperty, "Pos.ListItem");
        if (testId is not null) AutomationProperties.SetAutomationId(item, testId);
        AutomationProperties.SetName(item, label);
        return item;
    }

    /// <summary>
    /// Shared tonal pill (quantity ±, counters, banners, destructive
    /// row actions). Caption text in the carried colour on its wash;
    /// pills are display targets, not focusable controls.
    /// </summary>
    public static Border Pill(string text, Brush color, Brush background, string? testId = null)
    {
        var caption = new TextBlock { Text = text, Foreground = color };
        caption.SetResourceReference(TextBlock.FontSizeProperty, "Pos.FontSize.Caption");
        caption.SetResourceReference(TextBlock.FontWeightProperty, "Pos.Weight.Bold");
        caption.SetResourceReference(TextBlock.FontFamilyProperty, "Pos.Font.Ui");
        // Centred so the pill does not stretch to the height of its row.
        var border = new Border { Background = background, Child = caption, VerticalAlignment = VerticalAlignment.Center };
        border.SetResourceReference(Border.CornerRadiusProperty, "Pos.Radius.Badge");
        border.SetResourceReference(Border.PaddingProperty, "Pos.Padding.Badge");
        if (testId is not null)
        {
            // The id and name go on the inner TextBlock, not the border, so a lookup by id finds
            // the text. Without a testId the pill gets no automation name.
            AutomationProperties.SetAutomationId(caption, testId);
            AutomationProperties.SetName(caption, text);
        }
        return border;
    }

    /// <summary>
    /// ARGB form of <see cref="Pill"/> for the order/discount palette. The
    /// wash is the colour at 16 % strength.
    /// </summary>
    public static Border Pill(string text, uint argb, string? testId = null)
        => Pill(text, Argb(argb), Argb(argb, 0.16), testId);

    /// <summary>
    /// Pill whose foreground and wash resolve to POS shared-status resources.
    /// The wash is held by the status resource pair; the pill only
    /// binds — pills stay display targets, not focusable controls.
    /// </summary>
    public static Border Pill(string text, BannerTone tone, string? testId = null)
    {
        var (textKey, washKey) = ToneKeys(tone);
        // The transparent brushes are only placeholders. The resource references set next replace
        // these local values, so the tone keys decide both colours.
        var pill = Pill(text, Brushes.Transparent, Brushes.Transparent, testId);
        pill.SetResourceReference(Border.BackgroundProperty, washKey);
        ((TextBlock)pill.Child).SetResourceReference(TextBlock.ForegroundProperty, textKey);
        return pill;
    }

    /// <summary>Text and wash resource keys of a status tone.</summary>
    private static (string Text, string Wash) ToneKeys(BannerTone tone) => tone switch
    {
        BannerTone.Error => ("Pos.DangerText", "Pos.DangerSoft"),
        BannerTone.Warning => ("Pos.WarningText", "Pos.WarningSoft"),
        BannerTone.Success => ("Pos.SuccessText", "Pos.SuccessSoft"),
        BannerTone.Neutral => ("Pos.TextSecondary", "Pos.BgSurfaceAlt"),
        _ => ("Pos.InfoText", "Pos.InfoSoft"),
    };

    /// <summary>
    /// Shared card button (print settings profile/paper selector):
    /// brand-role outline + wash give the selected card its colour treatment,
    /// and the role style resolves the NeutralScale control states from PosTheme.
    /// </summary>
    public static UiButton CardButton(UIElement content, string testId, string name, Action onClick,
        Brush? border = null, Brush? background = null, double borderWidth = 1)
    {
        var card = new UiButton
        {
            Content = content,
            HorizontalContentAlignment = HorizontalAlignment.Stretch,
            VerticalContentAlignment = VerticalAlignment.Stretch,
        };
        card.SetResourceReference(FrameworkElement.StyleProperty, "Pos.Button.Secondary");
        card.SetResourceReference(Control.PaddingProperty, "Pos.Padding.Tile");
        card.SetResourceReference(Control.FontWeightProperty, "Pos.Weight.Regular");
        card.SetResourceReference(PosVisual.CornerRadiusProperty, "Pos.RadiusLg");
        card.SetResourceReference(PosVisual.FocusRadiusProperty, "Pos.Focus.RadiusLg");
        // Local zero minimums override any minimum in the secondary style, so the card sizes to
        // its content instead of the touch target.
        card.MinHeight = 0;
        card.MinWidth = 0;
        // At the default width of 1 the style's BorderThickness stays in effect; only other widths
        // are set locally.
        if (borderWidth != 1) card.BorderThickness = new Thickness(borderWidth);
        if (border is not null)
        {
            card.BorderBrush = border;
            // The same brush is used for rest, hover and pressed, so the selected outline does not
            // change while the card is touched.
            PosVisual.SetHoverBorderBrush(card, border);
            card.SetValue(PosVisual.PressedBorderBrushProperty, border);
        }
        if (background is not null)
        {
            card.Background = background;
            // Only hover is pinned to the background; the pressed background still comes from the
            // style.
            PosVisual.SetHoverBackground(card, background);
        }
        if (testId is not null) AutomationProperties.SetAutomationId(card, testId);
        AutomationProperties.SetName(card, name);
        card.Click += (_, _) => onClick();
        return card;
    }

    /// <summary>
    /// A named panel for a group of related controls — a non-focusable
    /// <see cref="UserControl"/> carrying the AutomationId, its descendants
    /// keeping their own.
    /// </summary>
    public static UserControl Group(string testId, UIElement content, string? name = null)
    {
        // Neither a tab stop nor focusable, so Tab moves straight to the descendants, which keep
        // their own ids.
        var group = new UserControl { Content = content, IsTabStop = false, Focusable = false };
        AutomationProperties.SetAutomationId(group, testId);
        if (name is not null) AutomationProperties.SetName(group, name);
        return group;
    }

    /// <summary>Horizontal stack of controls in display order.</summary>
    public static StackPanel Row(params UIElement[] children)
    {
        var panel = new StackPanel { Orientation = System.Windows.Controls.Orientation.Horizontal };
        foreach (var child in children) panel.Children.Add(child);
        return panel;
    }

    /// <summary>Vertical stack of controls with a uniform spacing between rows.</summary>
    public static StackPanel Column(double spacing, params UIElement[] children)
    {
        var panel = new StackPanel();
        foreach (var child in children)
        {
            // Only second and later elements get the spacing, and only their top margin is
            // replaced; left, right and bottom are kept. With spacing 8 and three rows, the tops
            // are the first child's own, then 8 and 8. Children that are not FrameworkElements get
            // no spacing.
            if (child is FrameworkElement element && panel.Children.Count > 0)
                element.Margin = new Thickness(element.Margin.Left, spacing, element.Margin.Right, element.Margin.Bottom);
            panel.Children.Add(child);
        }
        return panel;
    }

    /// <summary>Token-driven thin divider separating groups or keypad areas.</summary>
    public static Border Divider()
    {
        var border = new Border { Margin = new Thickness(0, 8, 0, 8) };
        border.SetResourceReference(FrameworkElement.StyleProperty, "Pos.Divider.Line");
        return border;
    }

    /// <summary>
    /// Split layout: the <paramref name="right"/> panel is docked to the right
    /// and the <paramref name="left"/> one fills the remaining space.
    /// </summary>
    public static DockPanel Split(UIElement left, UIElement right)
    {
        var panel = new DockPanel { LastChildFill = true };
        DockPanel.SetDock(right, Dock.Right);
        panel.Children.Add(right);
        // DockPanel fills its remaining space with the last child, so left must be added after the
        // docked right panel. Swapping these two adds would make right fill the space instead.
        panel.Children.Add(left);
        return panel;
    }

    /// <summary>Reflowing horizontal group (chips, command buttons): wraps to a new line when space runs out.</summary>
    public static WrapPanel Wrap(params UIElement[] children)
    {
        var panel = new WrapPanel();
        foreach (var child in children) panel.Children.Add(child);
        return panel;
    }

    /// <summary>Marker of the UI test-ID contract: the explicit id given at call site.</summary>
    public static string Id(string testId) => testId;

    /// <summary>Dialog action buttons: full-width as touch rows, spaced from the content above.</summary>
    public static T Wide<T>(T button, double bottom = 8) where T : FrameworkElement
    {
        button.HorizontalAlignment = HorizontalAlignment.Stretch;
        // The whole margin is replaced, not just the bottom.
        button.Margin = new Thickness(0, 0, 0, bottom);
        return button;
    }

    /// <summary>Local date and time of an ISO timestamp; unparsable input is shown as given.</summary>
    public static string IsoDateTime(string iso)
        => DateTimeOffset.TryParse(iso, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind, out var at)
            ? at.ToLocalTime().ToString("dd.MM.yyyy HH:mm", CultureInfo.InvariantCulture)
            : iso ?? "";

    /// <summary>"Copy from" label of a sync copy; the date is left out for today.</summary>
    public static string CopyFrom(long atMs)
    {
        var at = DateTimeOffset.FromUnixTimeMilliseconds(atMs).ToLocalTime();
        // Both sides are local dates. A copy at 09:15 today shows "09:15", and one from an earlier
        // day shows "dd.MM 09:15"; the year is never shown.
        var format = at.Date == DateTimeOffset.Now.Date ? "HH:mm" : "dd.MM HH:mm";
        return PosAppStrings.SyncCopyFrom(at.ToString(format, CultureInfo.InvariantCulture));
    }

    /// <summary>Shared price formatting of the order display.</summary>
    public static string Price(double amount, string currency) => OrderDisplay.FormatPrice(amount, currency);

    /// <summary>
    /// Shared touch field: a themed <see cref="UiTextBox"/>,
    /// optionally constrained to digits (and one optional decimal point).
    /// </summary>
    public static UiTextBox Input(string? testId, string label, string text = "", bool digits = false,
        bool decimalInput = false, int maxLength = 0, TextEntryKind? kind = null, bool enabled = true, double width = double.NaN)
    {
        // A MaxLength of 0 means no length limit on a WPF TextBox.
        var input = new UiTextBox { Text = text, MaxLength = maxLength, IsEnabled = enabled, Width = width };
        // POS-UI5/UI6: the TouchKeyboard switches its keypad per field scope.
        // The declared scope decides the keypad — numeric fields bring THEIR
        // keypad, email/code fields switch into their own layout. The digit
        // filter below stays: it also guards IME digit input.
        var effective = kind ?? TouchKeyboardRules.KindFor(digits, decimalInput);
        // The Default kind leaves the keyboard scope unset rather than setting it explicitly.
        if (effective != TextEntryKind.Default) TouchKeyboard.SetScope(input, effective);
        input.SetResourceReference(FrameworkElement.StyleProperty, "Pos.TextBox");
        if (testId is not null) AutomationProperties.SetAutomationId(input, testId);
        AutomationProperties.SetName(input, label);
        input.ToolTip = label;
        if (digits || decimalInput)
        {
            // An Email scope skips the numeric-field attachment even when digits is set, but the
            // character filter below still applies.
            if (effective != TextEntryKind.Email) PosNumericField.Set(input, decimalInput);
            // The check runs per character: a digit, or '.' or ',' when decimalInput is set.
            // char.IsDigit also admits non-ASCII decimal digits.
            input.PreviewTextInput += (_, e)
                => e.Handled = !e.Text.All(c => char.IsDigit(c) || (decimalInput && (c == '.' || c == ',')));
            DataObject.AddPastingHandler(input, (_, e) =>
            {
                // Pasted data with no string form is cancelled. An empty string passes, because
                // All is true on an empty sequence.
                var value = e.DataObject.GetData(typeof(string)) as string;
                if (value is null || !value.All(c => char.IsDigit(c) || (decimalInput && (c == '.' || c == ',')))) e.CancelCommand();
            });
        }
        return input;
    }

    /// <summary>Shared label-above-field row role (build forms, PLU chooser).</summary>
    public static StackPanel Labeled(string label, UIElement field)
    {
        var block = new StackPanel { Margin = new Thickness(0, 4, 0, 4), Children = { Caption(label) } };
        // Replaces the field's margin so it sits 2 below the caption.
        if (field is FrameworkElement element) element.Margin = new Thickness(0, 2, 0, 0);
        block.Children.Add(field);
        return block;
    }

    /// <summary>
    /// Status banner: tone-resolved banner style from the shared
    /// semantic palette (Garvora.UI.Theme). An AutomationId wraps it in a
    /// <see cref="UserControl"/> — the tree then carries automation id AND the
    /// English text, so a fallback exporter reports it; the element itself is
    /// never focusable (a notice must not take focus from inputs).
    /// </summary>
    public static UIElement Banner(string text, BannerTone tone, string? testId = null)
    {
        var block = new TextBlock { Text = text, TextWrapping = TextWrapping.Wrap };
        var border = new Border { Child = block };
        border.SetResourceReference(FrameworkElement.StyleProperty, tone switch
        {
            BannerTone.Error => "Pos.Banner.Danger",
            BannerTone.Warning => "Pos.Banner.Warning",
            BannerTone.Success => "Pos.Banner.Success",
            _ => "Pos.Banner.Info",
        });
        if (tone == BannerTone.Neutral) Neutral(border, block);
        // A wrapper is only added when there is an id; its automation name is the banner text.
        return testId is null ? border : Group(testId, border, text);
    }

    /// <summary>
    /// Segmented toggle of several options — a non-focusable <see cref="UserControl"/> carrying the
    /// AutomationId container over selectable Chip options (every option keeps its own
    /// internal role + English Name for scans/assistive tech).
    /// </summary>
    public static UserControl Segmented(string testId, string name,
        params IReadOnlyList<(string Label, bool Selected, Action Select)> options)
    {
        var panel = new WrapPanel();
        // Options get no id of their own; only the container carries testId.
        foreach (var (label, selected, select) in options) panel.Children.Add(Chip(label, selected, null, select));
        var container = new UserControl { Content = panel, IsTabStop = false, Focusable = false };
        if (testId is not null) AutomationProperties.SetAutomationId(container, testId);
        AutomationProperties.SetName(container, name);
        return container;
    }
}

/// <summary>Toggle button that hands each toggle to a callback (chips, list rows).</summary>
public sealed class ChipButton : ToggleButton
{
    private readonly Action _onToggle;

    public ChipButton(Action onToggle) => _onToggle = onToggle;

    /// <summary>
    /// Does not call the base toggle, so a click never flips IsChecked by itself. The callback runs
    /// instead, and IsChecked keeps whatever the caller last set. Selection is shown only when the
    /// caller passes it back in, for example by rebuilding the chip.
    /// </summary>
    protected override void OnToggle() => _onToggle();
}

/// <summary>ICommand adapter for keyboard-reachable POS commands.</summary>
public sealed class RelayCommand(Action run, Func<bool>? canRun = null) : ICommand
{
    public event EventHandler? CanExecuteChanged
    {
        // Binding to RequerySuggested makes WPF re-ask CanExecute after input and focus changes.
        // CommandManager holds these handlers weakly.
        add => CommandManager.RequerySuggested += value;
        remove => CommandManager.RequerySuggested -= value;
    }

    /// <summary>
    /// Without canRun the command is always executable; the parameter is ignored in both methods.
    /// </summary>
    public bool CanExecute(object? parameter) => canRun?.Invoke() ?? true;
    public void Execute(object? parameter) => run();
}
