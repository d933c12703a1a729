using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;
using DravaTra.Catalog;
using Garvora.UI.Controls;
using Garvora.UI.Input;
using Garvora.UI.Theme;
using UiButton = System.Windows.Controls.Button;
using UiTextBox = System.Windows.Controls.TextBox;

namespace DravaTra.App.Ui;

/// <summary>
/// The sheet builders of <see cref="Ux"/> beyond the basic roles: headings, body texts, placeholder fields, chip rows,
/// pick lists, keyed row lists and the retry prompt over a dialog. Visuals resolve from the same PosTheme tokens.
/// </summary>
public static partial class Ux
{
    /// <summary>The standard gap between the parts of a sheet.</summary>
    public const double Sp = 8;

    /// <summary>A heading of <paramref name="level"/>: 1 the sheet headline, 2 a title, 3 and below a section.</summary>
    public static TextBlock Heading(int level, string text, string? id = null) =>
        WithId(Text(text, level <= 1 ? "Garvora.Text.Headline" : level == 2 ? "Garvora.Text.Title" : "Garvora.Text.Section"), id);

    /// <summary>The element cut to its own bounds, so a part that grows (a long notice, a preview) never spills over its neighbours.</summary>
    public static FrameworkElement Clip(FrameworkElement element)
    {
        element.ClipToBounds = true;
        return element;
    }

    /// <summary>Body text in a sheet's tone: the cashier tone in the accent colour, a warning in the warning colour.</summary>
    public static TextBlock Body(string text, UxTone tone = UxTone.Normal)
    {
        var block = Text(text);
        if (tone != UxTone.Normal)
            block.SetResourceReference(TextBlock.ForegroundProperty, tone == UxTone.Warning ? "Pos.WarningText" : "Pos.AccentText");
        return block;
    }

    /// <summary>A secondary action button (no id of its own: the label names it).</summary>
    public static UiButton Secondary(string label, Action onClick) => Button(label, null, onClick);

    /// <summary>A themed text field whose <paramref name="placeholder"/> shows while it is empty and names it.</summary>
    public static UiTextBox TextBox(string text, string placeholder, string? testId, double width = double.NaN)
    {
        var box = new UiTextBox { Text = text, Width = width };
        box.SetResourceReference(FrameworkElement.StyleProperty, "Pos.TextBox");
        PosVisual.SetPlaceholder(box, placeholder);
        if (testId is not null) AutomationProperties.SetAutomationId(box, testId);
        if (placeholder.Length > 0) AutomationProperties.SetName(box, placeholder);
        return box;
    }

    /// <summary>A chip row of <paramref name="choices"/>, the checked one selected; a tap hands the choice to <paramref name="pick"/>.</summary>
    public static UserControl Chips<T>(string testId, IReadOnlyList<Choice<T>> choices, Action<Choice<T>> pick) =>
        Segmented(testId, testId, [.. choices.Select(c => (c.Label, c.Check, (Action)(() => pick(c))))]);

    /// <summary>
    /// A chip row over <paramref name="options"/> that keeps its own selection: a tap selects that chip and hands its
    /// index and text to <paramref name="pick"/>; <paramref name="ids"/> gives each chip its AutomationId.
    /// </summary>
    public static WrapPanel Choice(IReadOnlyList<string> options, int selected, Action<int, string> pick, IEnumerable<string?>? ids = null)
    {
        var panel = new WrapPanel();
        var idList = ids?.ToList();
        var chips = new List<ToggleButton>();
        for (var i = 0; i < options.Count; i++)
        {
            var index = i;
            var chip = Chip(options[i], i == selected, idList is not null && i < idList.Count ? idList[i] : null, () =>
            {
                for (var k = 0; k < chips.Count; k++) chips[k].IsChecked = k == index;
                pick(index, options[index]);
            });
            chips.Add(chip);
            panel.Children.Add(chip);
        }
        return panel;
    }

    /// <summary>A drop-down of (label, value) options showing <paramref name="current"/>; a choice hands its value to <paramref name="pick"/>.</summary>
    public static ComboBox Combo(IReadOnlyList<(string label, string value)> options, string current, Action<string> pick)
    {
        var combo = new ComboBox { MinHeight = Touch, HorizontalAlignment = HorizontalAlignment.Stretch };
        foreach (var (label, value) in options) combo.Items.Add(new ComboBoxItem { Content = label, Tag = value });
        combo.SelectedIndex = options.ToList().FindIndex(o => o.value == current);
        combo.SelectionChanged += (_, _) => { if (combo.SelectedItem is ComboBoxItem { Tag: string v }) pick(v); };
        return combo;
    }

    /// <summary>A labelled choice of payment methods, (key, label) each, for a dialog's secondary area.</summary>
    public static UIElement Methods(string label, IReadOnlyList<(string Key, string Label)> methods, string current, Action<string> pick) =>
        Labeled(label, Segmented("pos-methods", label, [.. methods.Select(m => (m.Label, m.Key == current, (Action)(() => pick(m.Key))))]));

    /// <summary>
    /// Brings the rows of <paramref name="host"/> under <paramref name="prefix"/> in step with <paramref name="rows"/>
    /// by key: a row already shown (AutomationId prefix + key) is replaced in place, a new one is added, one gone is
    /// removed; with no rows an empty marker (<paramref name="emptyId"/>) stands instead.
    /// </summary>
    public static void Rows<T>(Panel host, string prefix, IReadOnlyList<T> rows, Func<T, string> key, Func<T, UIElement> build, string emptyId)
    {
        static string? IdOf(UIElement e) => AutomationProperties.GetAutomationId(e) is { Length: > 0 } id ? id : null;
        var wanted = rows.Select(r => prefix + key(r)).ToHashSet(StringComparer.Ordinal);
        foreach (var stale in host.Children.OfType<UIElement>()
                     .Where(e => IdOf(e) is { } id && (id == emptyId || id.StartsWith(prefix, StringComparison.Ordinal) && !wanted.Contains(id))).ToList())
            host.Children.Remove(stale);
        foreach (var row in rows)
        {
            var element = build(row);
            var id = prefix + key(row);
            var old = host.Children.OfType<UIElement>().FirstOrDefault(e => IdOf(e) == id);
            if (old is null) host.Children.Add(element);
            else host.Children[host.Children.IndexOf(old)] = element;
        }
        if (rows.Count == 0) host.Children.Add(Group(emptyId, Muted("—")));
    }

    /// <summary>
    /// Asks over <paramref name="dialog"/> whether to repeat a call that lost the network, once the current UI work is
    /// done: true when the cashier repeats it (<paramref name="same"/>), false for <paramref name="another"/>.
    /// </summary>
    public static Task<bool> QueueRetryAsync(GarvoraDialog dialog, string title, string text, string same, string another) =>
        dialog.Dispatcher.InvokeAsync(() => GarvoraDialogs.ShowAsync(dialog, new GarvoraDialog
        {
            Title = title, Content = GarvoraDialogs.Message(text), PrimaryText = same, SecondaryText = another,
            PrimaryTestId = "pos-retry-same", SecondaryTestId = "pos-retry-another",
        }.TestId("pos-retry"))).Task.Unwrap();

    /// <summary>
    /// A full-width row action (a list entry that adds or removes): the label reads from the left; with
    /// <paramref name="primary"/> Enter runs it.
    /// </summary>
    public static UiButton Action(string label, string? testId, Action onClick, ButtonKind kind = ButtonKind.Normal, bool primary = false)
    {
        var button = Button(label, testId, onClick, kind, fill: true);
        button.HorizontalContentAlignment = HorizontalAlignment.Left;
        button.IsDefault = primary;
        return button;
    }

    /// <summary>
    /// Shows the <see cref="PosChoiceItem"/>s of <paramref name="items"/> as a row of chips (label, selected and enabled
    /// from each item, its test id as AutomationId).
    /// </summary>
    internal static ItemsControl ChoiceChips(ItemsControl items)
    {
        var panel = new FrameworkElementFactory(typeof(WrapPanel));
        items.ItemsPanel = new ItemsPanelTemplate(panel);
        var chip = new FrameworkElementFactory(typeof(ToggleButton));
        chip.SetResourceReference(FrameworkElement.StyleProperty, "Pos.Chip");
        chip.SetBinding(ContentControl.ContentProperty, new Binding(nameof(PosChoiceItem.Label)));
        chip.SetBinding(ToggleButton.IsCheckedProperty, new Binding(nameof(PosChoiceItem.Selected)) { Mode = BindingMode.OneWay });
        chip.SetBinding(UIElement.IsEnabledProperty, new Binding(nameof(PosChoiceItem.Enabled)));
        chip.SetBinding(AutomationProperties.AutomationIdProperty, new Binding(nameof(PosChoiceItem.TestId)));
        chip.SetBinding(AutomationProperties.NameProperty, new Binding(nameof(PosChoiceItem.Label)));
        items.ItemTemplate = new DataTemplate { VisualTree = chip };
        items.IsTabStop = false;
        items.Focusable = false;
        return items;
    }

    /// <summary>
    /// Gives <paramref name="element"/> its automation anchor in <paramref name="host"/>: <paramref name="id"/>, else the
    /// host's id followed by the kebab form of <paramref name="name"/>; the name becomes its accessible name when it
    /// has none.
    /// </summary>
    public static void AnchorAuto(Panel host, FrameworkElement element, string? id, Func<string> name)
    {
        var text = name();
        var anchor = id ?? (AutomationProperties.GetAutomationId(host) is { Length: > 0 } hostId ? hostId + "-" : "")
            + string.Join("-", text.ToLowerInvariant().Split(' ', StringSplitOptions.RemoveEmptyEntries));
        AutomationProperties.SetAutomationId(element, anchor);
        if (string.IsNullOrEmpty(AutomationProperties.GetName(element))) AutomationProperties.SetName(element, text);
    }

    /// <summary>A row split into equal parts, one per element (choice buttons side by side).</summary>
    public static UniformGrid Split(params UIElement[] parts)
    {
        var grid = new UniformGrid { Rows = 1 };
        foreach (var part in parts) grid.Children.Add(part);
        return grid;
    }

    private static T WithId<T>(T element, string? testId) where T : FrameworkElement
    {
        if (testId is not null) AutomationProperties.SetAutomationId(element, testId);
        return element;
    }

    /// <summary>
    /// Text roles: numeric figures in the tabular numeric font; a label names itself to assistive tech; selectable
    /// text takes focus and copies itself with Ctrl+C.
    /// </summary>
    private static void TextRoles(TextBlock block, bool numeric, bool label, bool selectable)
    {
        if (numeric) block.SetResourceReference(TextBlock.FontFamilyProperty, "Pos.Font.Numeric");
        if (label || selectable) AutomationProperties.SetName(block, block.Text);
        if (!selectable) return;
        block.Focusable = true;
        block.Cursor = Cursors.IBeam;
        block.CommandBindings.Add(new CommandBinding(ApplicationCommands.Copy, (_, _) => Clipboard.SetText(block.Text)));
        block.InputBindings.Add(new KeyBinding(ApplicationCommands.Copy, Key.C, ModifierKeys.Control));
        block.MouseLeftButtonDown += (_, _) => block.Focus();
    }

    /// <summary>Button shapes: compact for bars (chip height, badge padding), filling its row, or outlined.</summary>
    private static void ButtonShape(UiButton button, bool compact, bool fill, bool outlined)
    {
        if (compact)
        {
            button.SetResourceReference(FrameworkElement.MinHeightProperty, "Pos.Size.Chip");
            button.SetResourceReference(Control.PaddingProperty, "Pos.Padding.Badge");
        }
        if (fill) button.HorizontalAlignment = HorizontalAlignment.Stretch;
        if (outlined)
        {
            button.BorderThickness = new Thickness(1);
            button.SetResourceReference(Control.BorderBrushProperty, "Pos.Border");
        }
    }

    /// <summary>The neutral banner: the muted surface and secondary text over the info banner's shape.</summary>
    private static void Neutral(Border border, TextBlock block)
    {
        border.SetResourceReference(Border.BackgroundProperty, "Pos.BgSurfaceAlt");
        border.SetResourceReference(Border.BorderBrushProperty, "Pos.Border");
        block.SetResourceReference(TextBlock.ForegroundProperty, "Pos.TextSecondary");
    }
}
