using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;

namespace DravaTra.App.Ui;

/// <summary>
/// The frame every sheet on the shell's stack is drawn in: a header with the title and the ✕, an
/// optional element under it, the body, and a footer of actions. The shell places and sizes the sheet;
/// the frame only lays out its parts. Sheets written at different times name the same part
/// differently (a close action is <c>close</c>, <c>onClose</c>, <c>onBack</c> or <c>back</c>), so each
/// part takes every name in use; the first one given wins.
/// </summary>
public static class PosSheet
{
    /// <summary>
    /// Builds the frame.
    /// <list type="bullet">
    /// <item><paramref name="close"/> (<c>onClose</c>, <c>onBack</c>, <c>back</c>): what the ✕ does; without one there is no ✕.</item>
    /// <item><paramref name="testId"/> (<c>automationId</c>, <c>id</c>, <c>ariaLabel</c>, <c>gesture</c>, <c>titleAutomationId</c>): the frame's automation id;
    /// <paramref name="closeId"/> (<c>closeAutomationId</c>, <c>spec</c>): the ✕'s.</item>
    /// <item><paramref name="footer"/> (<c>actions</c>, <c>buttons</c>): the bottom row; <paramref name="footerEnd"/> sits at its right end.</item>
    /// <item><paramref name="header"/> (<c>noise</c>, <c>mintHost</c>, <c>refs</c>): an element between the title and the body
    /// (tabs, a notice); <paramref name="graphical"/> centres it. <paramref name="ws"/> is a caption under the title.</item>
    /// <item><paramref name="scrolls"/> (<c>sticky</c>, <c>list</c>): the body scrolls under a fixed header and footer.
    /// <paramref name="shared"/>: the frame takes the whole height the shell gives it, the footer on the bottom edge;
    /// <paramref name="anchored"/>: it sits at the bottom of that height, with a <paramref name="grip"/> bar on top.</item>
    /// <item><paramref name="showHeader"/> false: no header row; <paramref name="dismissible"/> false: no ✕ even with a close action.</item>
    /// <item><paramref name="attentionLabel"/>: a badge beside the title in <paramref name="attentionTone"/>; <paramref name="action"/>:
    /// an element beside the ✕; <paramref name="suppressTopIcon"/>: the title without its leading icon; <paramref name="selectable"/>:
    /// the title can be selected and copied.</item>
    /// <item><paramref name="compact"/>: half the padding; <paramref name="wide"/>: no side padding around the body;
    /// <paramref name="width"/>: a fixed width; <paramref name="tablet"/>: footer buttons at the large touch height;
    /// <paramref name="enter"/>: the footer's first button is the default button.</item>
    /// <item><paramref name="trapFocus"/> (<c>isModal</c>, <c>dimBackdrop</c>): Tab cycles inside the sheet;
    /// <paramref name="saveSession"/>: focus returns where it was once the sheet closes; <paramref name="swallowTyping"/>: typing
    /// outside a text field goes nowhere; <paramref name="closeOnOutside"/>: a press outside the sheet closes it.</item>
    /// </list>
    /// </summary>
    public static FrameworkElement Frame(string title, UIElement body, Action? close = null, string? testId = null,
        UIElement? footer = null, string? closeId = null, UIElement? header = null, bool scrolls = false, bool shared = false,
        Action? onClose = null, Action? onBack = null, Action? back = null,
        string? automationId = null, string? AutomationId = null, string? id = null, string? ariaLabel = null,
        string? gesture = null, string? titleAutomationId = null,
        string? CloseId = null, string? closeAutomationId = null, string? spec = null,
        UIElement? actions = null, UIElement? Actions = null, UIElement? buttons = null, UIElement? footerEnd = null,
        UIElement? noise = null, UIElement? mintHost = null, UIElement? refs = null, string? ws = null, bool graphical = false,
        bool sticky = false, bool list = false, bool anchored = false, bool grip = false,
        bool showHeader = true, bool dismissible = true, string? attentionLabel = null, BannerTone? attentionTone = null,
        UIElement? action = null, bool suppressTopIcon = false, bool selectable = false,
        bool compact = false, bool wide = false, double? width = null, bool tablet = false, bool enter = false,
        bool trapFocus = false, bool isModal = false, bool dimBackdrop = false, bool saveSession = false,
        bool swallowTyping = false, bool closeOnOutside = false)
    {
        var onX = close ?? onClose ?? onBack ?? back;
        var frameId = testId ?? automationId ?? AutomationId ?? id ?? ariaLabel ?? gesture ?? titleAutomationId;
        var xId = closeId ?? CloseId ?? closeAutomationId ?? spec;
        var foot = footer ?? actions ?? Actions ?? buttons;
        var extra = header ?? noise ?? mintHost ?? refs;
        var pad = compact ? 8.0 : 16.0;

        var grid = new Grid
        {
            Margin = new Thickness(wide ? 0 : pad, pad, wide ? 0 : pad, pad),
            VerticalAlignment = anchored ? VerticalAlignment.Bottom : shared ? VerticalAlignment.Stretch : VerticalAlignment.Top,
        };
        if (width is { } w) grid.Width = w;
        void Add(UIElement? part, bool fill = false)
        {
            if (part is null) return;
            grid.RowDefinitions.Add(new RowDefinition { Height = fill ? new GridLength(1, GridUnitType.Star) : GridLength.Auto });
            Grid.SetRow(part, grid.RowDefinitions.Count - 1);
            grid.Children.Add(part);
        }

        if (grip) Add(GripBar());
        if (showHeader) Add(HeaderRow(suppressTopIcon ? WithoutIcon(title) : title, selectable, ws, attentionLabel, attentionTone,
            action, dismissible ? onX : null, xId, wide ? pad : 0));
        if (extra is FrameworkElement fe)
        {
            if (graphical) fe.HorizontalAlignment = HorizontalAlignment.Center;
            fe.Margin = new Thickness(fe.Margin.Left, Math.Max(fe.Margin.Top, 4), fe.Margin.Right, Math.Max(fe.Margin.Bottom, 8));
        }
        Add(extra);
        Add(scrolls || sticky || list
            ? new ScrollViewer { Content = body, VerticalScrollBarVisibility = ScrollBarVisibility.Auto, PanningMode = PanningMode.VerticalOnly, Focusable = false }
            : body, fill: true);
        Add(FooterRow(foot, footerEnd, tablet, enter, wide ? pad : 0));

        var frame = new UserControl { Content = grid, IsTabStop = false, Focusable = false };
        AutomationProperties.SetName(frame, title);
        if (frameId is not null) AutomationProperties.SetAutomationId(frame, frameId);
        if (trapFocus || isModal || dimBackdrop) KeyboardNavigation.SetTabNavigation(frame, KeyboardNavigationMode.Cycle);
        if (swallowTyping)
            frame.PreviewTextInput += (_, e) => { if (e.OriginalSource is not TextBoxBase) e.Handled = true; };
        if (saveSession) KeepFocus(frame);
        if (closeOnOutside && onX is not null) CloseOnOutside(frame, onX);
        return frame;
    }

    /// <summary>A footer row of action buttons, right-aligned with a gap between them; it wraps when the sheet is narrow.</summary>
    public static FrameworkElement Actions(params UIElement[] buttons)
    {
        var row = new WrapPanel { HorizontalAlignment = HorizontalAlignment.Right };
        foreach (var b in buttons)
        {
            if (b is FrameworkElement fe) fe.Margin = new Thickness(8, 0, 0, 4);
            row.Children.Add(b);
        }
        return row;
    }

    private static UIElement HeaderRow(string title, bool selectable, string? caption, string? attention, BannerTone? tone,
        UIElement? action, Action? onX, string? xId, double side)
    {
        var row = new DockPanel { LastChildFill = true, Margin = new Thickness(side, 0, side, 8) };
        if (onX is not null)
        {
            var x = new Button { Content = "✕", VerticalAlignment = VerticalAlignment.Top };
            x.SetResourceReference(FrameworkElement.StyleProperty, "Pos.Button.Quiet");
            x.SetResourceReference(FrameworkElement.MinWidthProperty, "Pos.Size.Target");
            x.SetResourceReference(FrameworkElement.MinHeightProperty, "Pos.Size.Target");
            if (xId is not null) AutomationProperties.SetAutomationId(x, xId);
            AutomationProperties.SetName(x, "✕");
            x.Click += (_, _) => onX();
            DockPanel.SetDock(x, Dock.Right);
            row.Children.Add(x);
        }
        if (action is not null)
        {
            DockPanel.SetDock(action, Dock.Right);
            row.Children.Add(action);
        }
        if (attention is not null)
        {
            var pill = Ux.Pill(attention, tone ?? BannerTone.Warning);
            pill.Margin = new Thickness(8, 0, 8, 0);
            DockPanel.SetDock(pill, Dock.Right);
            row.Children.Add(pill);
        }
        var heading = new StackPanel();
        heading.Children.Add(selectable ? SelectableTitle(title) : Styled(title, "Pos.Text.Title"));
        if (caption is not null) heading.Children.Add(Styled(caption, "Pos.Text.Caption"));
        row.Children.Add(heading);
        return row;
    }

    private static UIElement? FooterRow(UIElement? foot, UIElement? end, bool tablet, bool enter, double side)
    {
        if (foot is null && end is null) return null;
        var row = new DockPanel { LastChildFill = true, Margin = new Thickness(side, 12, side, 0) };
        if (end is not null)
        {
            DockPanel.SetDock(end, Dock.Right);
            row.Children.Add(end);
        }
        row.Children.Add(foot ?? new Border());
        var ownButtons = Buttons(row).ToList();
        if (tablet) foreach (var b in ownButtons) b.MinHeight = Math.Max(b.MinHeight, 56);
        if (enter && ownButtons.FirstOrDefault() is { } first) first.IsDefault = true;
        return row;
    }

    /// <summary>The buttons under <paramref name="root"/> in the element tree, in order.</summary>
    private static IEnumerable<Button> Buttons(DependencyObject root)
    {
        foreach (var child in LogicalTreeHelper.GetChildren(root).OfType<DependencyObject>())
        {
            if (child is Button b) yield return b;
            foreach (var inner in Buttons(child)) yield return inner;
        }
    }

    private static TextBlock Styled(string text, string style)
    {
        var block = new TextBlock { Text = text, TextWrapping = TextWrapping.Wrap };
        block.SetResourceReference(FrameworkElement.StyleProperty, style);
        return block;
    }

    private static UIElement GripBar()
    {
        var bar = new Border
        {
            Width = 40, Height = 4, CornerRadius = new CornerRadius(2),
            HorizontalAlignment = HorizontalAlignment.Center, Margin = new Thickness(0, 0, 0, 8),
        };
        bar.SetResourceReference(Border.BackgroundProperty, "Pos.Border");
        return bar;
    }

    /// <summary>A title that can be selected and copied: a read-only text field drawn like the title.</summary>
    private static UIElement SelectableTitle(string title)
    {
        var box = new TextBox
        {
            Text = title, IsReadOnly = true, BorderThickness = new Thickness(0), Background = Brushes.Transparent,
            TextWrapping = TextWrapping.Wrap, Padding = new Thickness(0),
        };
        box.SetResourceReference(Control.FontSizeProperty, "Pos.FontSize.Title");
        box.SetResourceReference(Control.ForegroundProperty, "Pos.TextPrimary");
        return box;
    }

    /// <summary>The title without a leading icon: a first word with no letter or digit is dropped ("🍔 Burger" → "Burger").</summary>
    private static string WithoutIcon(string title)
    {
        var t = title.TrimStart();
        var cut = t.IndexOf(' ');
        return cut > 0 && !t[..cut].Any(char.IsLetterOrDigit) ? t[(cut + 1)..].TrimStart() : title;
    }

    /// <summary>Remembers what had focus when the sheet came up and gives it back when the sheet leaves.</summary>
    private static void KeepFocus(FrameworkElement frame)
    {
        IInputElement? before = null;
        frame.Loaded += (_, _) => before ??= Keyboard.FocusedElement;
        frame.Unloaded += (_, _) =>
        {
            if (before is UIElement { IsVisible: true } e) e.Focus();
            before = null;
        };
    }

    /// <summary>While the sheet is shown, a press anywhere in its window outside it runs <paramref name="close"/>.</summary>
    private static void CloseOnOutside(FrameworkElement frame, Action close)
    {
        Window? window = null;
        void OnPress(object? sender, MouseButtonEventArgs e)
        {
            if (e.OriginalSource is Visual v && frame.IsVisible && !frame.IsAncestorOf(v)) close();
        }
        frame.Loaded += (_, _) =>
        {
            if (window is not null) return;
            window = Window.GetWindow(frame);
            if (window is not null) window.PreviewMouseDown += OnPress;
        };
        frame.Unloaded += (_, _) =>
        {
            if (window is not null) window.PreviewMouseDown -= OnPress;
            window = null;
        };
    }
}
