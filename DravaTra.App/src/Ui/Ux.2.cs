/*
 * Builds WPF elements in code for the app's screens, plus a few display-formatting helpers. Styles
 * and theme brushes are bound with SetResourceReference, so they follow resource changes at
 * runtime. Interactive factories set an automation name, and an automation id only when one is
 * passed. Click handlers wrap a caller's Action and discard the event arguments. Layout helpers
 * nest those elements, ChipButton hands toggling back to the caller, and RelayCommand adapts
 * delegates to ICommand.
 */
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using Garvora.Orders.Logic;
using Garvora.UI.Controls;

namespace DravaTra.App.Ui;

/// <summary>Shared low-level controls, themed off resource keys rather than hard-coded colors. Interactive controls
/// take an optional AutomationId and always get an accessible name; buttons keep a 48 px touch target.</summary>
public static class Ux
{
    /// <summary>
    /// Minimum size in device-independent units: buttons use it for height, and icon buttons for
    /// both width and height; chips use a smaller 40.
    /// </summary>
    public const double Touch = 48;

    /// <summary>Frozen solid brush for the few palette colors with no resource key (overlay tints, category swatches).</summary>
    public static Brush Argb(uint argb, double alpha = 1)
    {
        // Only the alpha byte is scaled: 0xFF112233 with alpha 0.16 gives round(255 × 0.16) = 41.
        // The byte casts keep the low 8 bits of each shifted channel. Freezing makes the brush
        // immutable so it can be shared.
        var brush = new SolidColorBrush(Color.FromArgb((byte)Math.Round(((argb >> 24) & 0xFF) * alpha), (byte)(argb >> 16), (byte)(argb >> 8), (byte)argb));
        brush.Freeze();
        return brush;
    }

    /// <summary>
    /// The OR forces an opaque top byte before scaling, so Rgb(0xDC2626, 0.5) yields alpha
    /// round(127.5) = 128.
    /// </summary>
    public static Brush Rgb(uint rgb, double alpha = 1) => Argb(0xFF000000 | rgb, alpha);

    /// <summary>A text block whose <see cref="FrameworkElement.Style"/> follows the named app style resource.</summary>
    public static TextBlock Text(string text, string style = "Garvora.Text.Body", Brush? color = null, bool bold = false, bool wrap = true)
    {
        var tb = new TextBlock
        {
            Text = text,
            TextWrapping = wrap ? TextWrapping.Wrap : TextWrapping.NoWrap,
            TextTrimming = TextTrimming.CharacterEllipsis,
        };
        // A resource reference is resolved dynamically. The Foreground and FontWeight set below
        // are local values and override any setters in the style.
        tb.SetResourceReference(FrameworkElement.StyleProperty, style);
        if (color != null) tb.Foreground = color;
        if (bold) tb.FontWeight = FontWeights.SemiBold;
        return tb;
    }

    public static TextBlock Title(string text) => Text(text, style: "Garvora.Text.Title");
    public static TextBlock Muted(string text) => Text(text, style: "Garvora.Text.Muted");
    public static TextBlock Caption(string text) => Text(text, style: "Garvora.Text.Caption");
    public static TextBlock Section(string text) => Text(text, style: "Garvora.Text.Section");

    public static Button Button(string label, string? testId, Action onClick, ButtonKind kind = ButtonKind.Normal, bool enabled = true)
    {
        // Normal kind gets no style reference and keeps the default button look; only Primary and
        // Danger are restyled by the switch.
        var b = new Button { Content = label, MinHeight = Touch, Padding = new Thickness(14, 6, 14, 6), IsEnabled = enabled };
        switch (kind)
        {
            case ButtonKind.Primary: b.SetResourceReference(FrameworkElement.StyleProperty, "Garvora.Style.PrimaryButton"); break;
            case ButtonKind.Danger: b.SetResourceReference(FrameworkElement.StyleProperty, "Garvora.Style.DangerButton"); break;
        }
        if (testId != null) AutomationProperties.SetAutomationId(b, testId);
        // The visible label is also the automation name, so the name always matches the text
        // shown.
        AutomationProperties.SetName(b, label);
        b.Click += (_, _) => onClick();
        return b;
    }

    public static Button IconButton(string glyph, string name, string? testId, Action onClick)
    {
        // The content is only a glyph, so the name goes into both the tooltip and the automation
        // name to give the button readable text.
        var b = new Button { Content = new GarvoraIcon { Glyph = glyph }, MinWidth = Touch, MinHeight = Touch, ToolTip = name };
        b.SetResourceReference(FrameworkElement.StyleProperty, "Garvora.Style.IconButton");
        if (testId != null) AutomationProperties.SetAutomationId(b, testId);
        AutomationProperties.SetName(b, name);
        b.Click += (_, _) => onClick();
        return b;
    }

    public static ToggleButton Chip(string label, bool selected, string? testId, Action onClick)
    {
        // Clicking calls onClick through ChipButton.OnToggle without flipping IsChecked. The chip
        // keeps showing `selected` until the caller rebuilds it or sets IsChecked.
        var t = new ChipButton(onClick)
        {
            Content = label, IsChecked = selected, MinHeight = 40, Padding = new Thickness(12, 4, 12, 4), Margin = new Thickness(0, 0, 6, 6),
        };
        if (testId != null) AutomationProperties.SetAutomationId(t, testId);
        AutomationProperties.SetName(t, label);
        return t;
    }

    public static Border Pill(string text, Brush color, Brush background, string? testId = null)
    {
        var tb = new TextBlock { Text = text, Foreground = color, FontWeight = FontWeights.SemiBold, FontSize = 12 };
        var b = new Border { CornerRadius = new CornerRadius(12), Background = background, Padding = new Thickness(8, 2, 8, 2), Child = tb, VerticalAlignment = VerticalAlignment.Center };
        // The automation id and name go on the inner TextBlock, not the Border, and only when a
        // testId is given.
        if (testId != null) { AutomationProperties.SetAutomationId(tb, testId); AutomationProperties.SetName(tb, text); }
        return b;
    }

    /// <summary>
    /// One color is used twice: opaque for the text and at 16% alpha for the background, e.g.
    /// round(255 × 0.16) = 41.
    /// </summary>
    public static Border Pill(string text, uint argb, string? testId = null) => Pill(text, Argb(argb), Argb(argb, 0.16), testId);

    /// <summary>A whole card that is also a big tap target (the workspace / SKU tiles).</summary>
    public static Button CardButton(UIElement content, string? testId, string name, Action onClick, Brush? border = null, Brush? background = null, double borderWidth = 1)
    {
        var card = new Border { Child = content, CornerRadius = new CornerRadius(10), Padding = new Thickness(12), BorderThickness = new Thickness(borderWidth) };
        card.SetResourceReference(Border.BackgroundProperty, "Garvora.Brand.Surface.Brush");
        card.SetResourceReference(Border.BorderBrushProperty, "Garvora.Brand.Border.Brush");
        // Local values set after SetResourceReference replace the resource binding, so supplied
        // brushes win over the theme brushes.
        if (border != null) card.BorderBrush = border;
        if (background != null) card.Background = background;
        // The plain template removes the default button chrome, so only the card is drawn while
        // the button still handles clicks and keyboard activation.
        var b = new Button
        {
            Content = card, HorizontalContentAlignment = HorizontalAlignment.Stretch, VerticalContentAlignment = VerticalAlignment.Stretch,
            Padding = new Thickness(0), BorderThickness = new Thickness(0), Background = Brushes.Transparent,
            Cursor = System.Windows.Input.Cursors.Hand, Template = PlainTemplate(),
        };
        if (testId != null) AutomationProperties.SetAutomationId(b, testId);
        AutomationProperties.SetName(b, name);
        b.Click += (_, _) => onClick();
        return b;
    }

    private static ControlTemplate PlainTemplate()
    {
        // Returns a new template whose visual tree is a single ContentPresenter, with no border,
        // background or focus visuals.
        var t = new ControlTemplate(typeof(Button));
        var fe = new FrameworkElementFactory(typeof(ContentPresenter));
        t.VisualTree = fe;
        return t;
    }

    public static UserControl Group(string testId, UIElement content, string? name = null)
    {
        // Not focusable and not a tab stop, so keyboard navigation passes through it. It still
        // appears in the automation tree as an identifiable, optionally named node.
        var g = new UserControl { Content = content, IsTabStop = false, Focusable = false };
        AutomationProperties.SetAutomationId(g, testId);
        if (name != null) AutomationProperties.SetName(g, name);
        return g;
    }

    public static StackPanel Row(params UIElement[] children)
    {
        var p = new StackPanel { Orientation = Orientation.Horizontal };
        foreach (var c in children) p.Children.Add(c);
        return p;
    }

    public static StackPanel Column(double spacing, params UIElement[] children)
    {
        var p = new StackPanel();
        foreach (var c in children)
        {
            // Every child after the first that is a FrameworkElement gets `spacing` as its top
            // margin, replacing any top margin it had and keeping left, right and bottom. With
            // spacing 8 and three children, the second and third get top 8 and the first is
            // unchanged.
            if (c is FrameworkElement fe && p.Children.Count > 0)
                fe.Margin = new Thickness(fe.Margin.Left, spacing, fe.Margin.Right, fe.Margin.Bottom);
            p.Children.Add(c);
        }
        return p;
    }

    /// <summary>A themed horizontal divider.</summary>
    public static Border Divider()
    {
        var b = new Border { Margin = new Thickness(0, 8, 0, 8) };
        b.SetResourceReference(FrameworkElement.StyleProperty, "Garvora.Divider");
        return b;
    }

    /// <summary>
    /// A right panel docked at its natural width beside a left panel that fills the rest — the cashier
    /// screen's cart-beside-the-SKU-grid.
    /// </summary>
    public static DockPanel Split(UIElement left, UIElement right)
    {
        var split = new DockPanel { LastChildFill = true };
        // The right panel is added first and docked right; with LastChildFill the left panel,
        // added last, takes the remaining width.
        DockPanel.SetDock(right, Dock.Right);
        split.Children.Add(right);
        split.Children.Add(left);
        return split;
    }

    public static WrapPanel Wrap(params UIElement[] children)
    {
        var p = new WrapPanel();
        foreach (var c in children) p.Children.Add(c);
        return p;
    }

    /// <summary>
    /// Returns the id unchanged.
    /// </summary>
    public static string? Id(string? testId) => testId;

    /// <summary>Stretches an element to full width with a bottom margin.</summary>
    public static T Wide<T>(T b, double bottom = 8) where T : FrameworkElement
    {
        b.HorizontalAlignment = HorizontalAlignment.Stretch;
        // Replaces the whole margin, so any existing left, top or right margin is reset to 0.
        b.Margin = new Thickness(0, 0, 0, bottom);
        return b;
    }

    /// <summary>
    /// Parses with the invariant culture and round-trip kind, converts to the local zone and
    /// formats day.month.year with a 24-hour time. Text that fails to parse is returned as given,
    /// and null becomes an empty string.
    /// </summary>
    public static string IsoDateTime(string iso)
        => DateTimeOffset.TryParse(iso, System.Globalization.CultureInfo.InvariantCulture,
               System.Globalization.DateTimeStyles.RoundtripKind, out var d)
            ? d.ToLocalTime().ToString("dd.MM.yyyy HH:mm", System.Globalization.CultureInfo.InvariantCulture) : iso ?? "";

    /// <summary>The sync bar's pull line on a 24 h clock, with the date added when it is not today.</summary>
    public static string CopyFrom(long atMs)
    {
        // Unix milliseconds become local time. If the local date equals today's local date, only
        // hours and minutes are shown; otherwise day and month are added.
        var local = DateTimeOffset.FromUnixTimeMilliseconds(atMs).ToLocalTime();
        var pattern = local.Date == DateTimeOffset.Now.Date ? "HH:mm" : "dd.MM HH:mm";
        return Strings.PosAppStrings.SyncCopyFrom(local.ToString(pattern, System.Globalization.CultureInfo.InvariantCulture));
    }

    public static string Price(double amount, string? currency) =>
        OrderDisplay.FormatPrice(amount, currency);

    /// <summary>
    /// A labelled, accessible text input. <paramref name="digits"/> / <paramref name="decimalInput"/> gate keystrokes
    /// and paste to digits (plus comma / dot for decimals).
    /// </summary>
    public static TextBox Input(string? testId, string label, string text = "", bool digits = false, bool decimalInput = false, int maxLength = 0)
    {
        // A MaxLength of 0 means no length limit on a WPF TextBox.
        var box = new TextBox { Text = text, MinHeight = 40, Padding = new Thickness(8, 6, 8, 6), MaxLength = maxLength };
        if (testId != null) AutomationProperties.SetAutomationId(box, testId);
        AutomationProperties.SetName(box, label);
        box.ToolTip = label;
        if (digits || decimalInput)
        {
            // Typed text is rejected unless every character is a digit, or, with decimalInput, a
            // '.' or ','. The number of separators is not limited.
            box.PreviewTextInput += (_, e) => e.Handled = !e.Text.All(c => char.IsDigit(c) || (decimalInput && (c == '.' || c == ',')));
            DataObject.AddPastingHandler(box, (_, e) =>
            {
                // A paste is cancelled when the clipboard holds no string, or when any character
                // fails the same test as typing.
                if (e.DataObject.GetData(typeof(string)) is not string pasted
                    || !pasted.All(c => char.IsDigit(c) || (decimalInput && (c == '.' || c == ','))))
                    e.CancelCommand();
            });
        }
        return box;
    }

    /// <summary>A captioned input stacked above its control.</summary>
    public static StackPanel Labeled(string label, UIElement field)
    {
        var p = new StackPanel { Margin = new Thickness(0, 4, 0, 4) };
        p.Children.Add(Caption(label));
        // The field's margin is replaced with a 2-unit top gap below the caption.
        if (field is FrameworkElement fe) fe.Margin = new Thickness(0, 2, 0, 0);
        p.Children.Add(field);
        return p;
    }

    /// <summary>
    /// A tinted status banner: <paramref name="tone"/> picks the text and border tint. With a
    /// <paramref name="testId"/> the banner is wrapped in a named <see cref="Group"/>.
    /// </summary>
    public static UIElement Banner(string text, BannerTone tone, string? testId = null)
    {
        // Each tone maps to a pair: the text color and the border color. Any tone without its own
        // case falls to the last arm.
        var (tint, border) = tone switch
        {
            BannerTone.Error => (0xB91C1Cu, 0xDC2626u),
            BannerTone.Warning => (0x92400Eu, 0xD97706u),
            BannerTone.Success => (0x047857u, 0x10B981u),
            _ => (0x1E40AFu, 0x2563EBu),
        };
        var tb = new TextBlock { Text = text, TextWrapping = TextWrapping.Wrap, Foreground = Rgb(tint) };
        tb.SetResourceReference(FrameworkElement.StyleProperty, "Garvora.Text.Body");
        tb.Foreground = Rgb(tint);
        // The background is the border color at 14% alpha, round(35.7) = 36. The outline is the
        // same color at 50%, which gives 128.
        var banner = new Border { Child = tb, CornerRadius = new CornerRadius(8), Padding = new Thickness(12, 8, 12, 8), Background = Rgb(border, 0.14), BorderBrush = Rgb(border, 0.50), BorderThickness = new Thickness(1) };
        // When wrapped, the banner text becomes the group's automation name, so assistive tools
        // can read the message from the named node.
        return testId == null ? banner : Group(testId, banner, text);
    }

    /// <summary>A single/multi select "segmented" control — a wrapped row of <see cref="ChipButton"/>s.</summary>
    public static UserControl Segmented(string testId, string name, IReadOnlyList<(string Label, bool Selected, Action Select)> options)
    {
        var wrap = new WrapPanel();
        // Option chips get no automation id. Each chip's Select action runs through ChipButton
        // when it is clicked.
        foreach (var (label, selected, select) in options) wrap.Children.Add(Chip(label, selected, null, select));
        var group = new UserControl { Content = wrap, IsTabStop = false, Focusable = false };
        if (testId != null) AutomationProperties.SetAutomationId(group, testId);
        AutomationProperties.SetName(group, name);
        return group;
    }
}

/// <summary>A select chip: toggling runs the callback instead of flipping its own checked state.</summary>
public sealed class ChipButton : ToggleButton
{
    private readonly Action _onToggle;
    public ChipButton(Action onToggle) => _onToggle = onToggle;
    /// <summary>
    /// The base ToggleButton logic is skipped, so IsChecked never changes on click; only the
    /// callback runs.
    /// </summary>
    protected override void OnToggle() => _onToggle();
}

/// <summary>Minimal <see cref="System.Windows.Input.ICommand"/> over a delegate.
/// <see cref="CanExecuteChanged"/> rides WPF's global <see cref="System.Windows.Input.CommandManager.RequerySuggested"/>.</summary>
public sealed class RelayCommand(Action run, Func<bool>? canRun = null) : System.Windows.Input.ICommand
{
    public event EventHandler? CanExecuteChanged
    {
        // Handlers are attached to CommandManager.RequerySuggested, so WPF re-polls CanExecute on
        // its own triggers such as input and focus changes.
        add => System.Windows.Input.CommandManager.RequerySuggested += value;
        remove => System.Windows.Input.CommandManager.RequerySuggested -= value;
    }

    /// <summary>
    /// Without a canRun delegate the command is always executable. Both methods ignore the
    /// parameter.
    /// </summary>
    public bool CanExecute(object? parameter) => canRun?.Invoke() ?? true;
    public void Execute(object? parameter) => run();
}
