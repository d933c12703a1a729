/*
 * Four design-mode sheets: an icon picker, a caption editor, a function-pad shape editor and a pad
 * command picker. Each builds its controls once in its constructor and edits through the shared
 * PosDesignEditor. The icon, caption and assignment sheets close themselves through ed.Shell.Close
 * before calling ed.Apply with their op, so the sheet is gone when the design changes. The pad
 * sheet stays open instead: each change is applied and the sheet redraws from _ed.Rules, so it
 * shows the state the editor now holds.
 */
using System.Text.Json.Nodes;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using System.Windows.Input;
using DravaTra.App.Design.Commands;
using DravaTra.App.Design.TextInput;
using DravaTra.App.Screens;
using DravaTra.App.Strings;
using DravaTra.App.Ui;
using DravaTra.Catalog;
using DravaTra.Design.Keyboard;
using DravaTra.Design.Model;
using DravaTra.Icons;
using Garvora.UI.Input;

namespace DravaTra.App.Design.Inspector;

/// <summary>Icon picker: the catalogue grid, filtered by a search over the icon words
/// (<see cref="PosDesignIconSearch"/>). Search filters; the first match takes <c>Enter</c>.</summary>
public sealed class PosDesignIconSheet : UserControl, IPosSheet
{
    readonly PosDesignEditor _ed;
    readonly string _id;
    readonly TextBox _search;
    readonly string? _current;

    readonly WrapPanel _grid = new();
    readonly TextBlock _none = Ux.Muted(PosAppStrings.DesignModeNamesRefuseIcon);
    /// <summary>
    /// Last search result, kept apart from what the grid draws so that OnEnter picks from real
    /// matches only.
    /// </summary>
    IReadOnlyList<string> _found = Array.Empty<string>();

    public PosDesignIconSheet(PosDesignEditor ed, string id, string name, string? current)
    {
        _ed = ed;
        _id = id;
        _current = current;

        _search = Ux.Input("pos-dm-icon-search", PosAppStrings.DesignModeIconSearch);
        // Every keystroke rebuilds the whole grid.
        _search.TextChanged += (_, _) => Fill();
        PosDesignTextInput.Attach(_search, PosDesignFieldKind.Names, ed.Shell.Session.Locale);
        // Arrow keys cycle through the grid's buttons.
        KeyboardNavigation.SetDirectionalNavigation(_grid, KeyboardNavigationMode.Cycle);

        var panel = new StackPanel();
        panel.Children.Add(Ux.Wide(
            Ux.Button(PosAppStrings.DesignModeIconDefault, "pos-dm-icon-clear", () => Pick(null), ButtonKind.Normal, current is not null), 8));
        panel.Children.Add(Ux.Labeled(PosAppStrings.DesignModeIconSearch, _search));
        _none.Margin = new Thickness(0, 8, 0, 0);
        _none.Visibility = Visibility.Collapsed;
        panel.Children.Add(_none);
        _grid.Margin = new Thickness(0, 8, 0, 8);
        panel.Children.Add(_grid);

        Content = PosSheet.Frame(PosAppStrings.DesignModeActIcon + " · " + name, panel, () => ed.Shell.Close(this),
                                 automationId: "pos-dm-icon-sheet")!;
        // Fills the grid once, before any typing, with the list for an empty query.
        Fill();

        // Only on non-touch themes does the search box take focus once the sheet is loaded.
        if (!ed.Shell.Window.AppTheme.Touch) Loaded += (_, _) => _search.Focus();
    }

    /// <summary>
    /// Rebuilds the grid from the current search text. A non-blank query with no hits shows the
    /// refusal line and draws the empty-query list in its place, while _found stays empty. An empty
    /// query with a current icon moves that icon to the front; OrderBy is stable, so [a, star, b]
    /// with current star becomes [star, a, b].
    /// </summary>
    void Fill()
    {
        var text = _search.Text;
        _found = PosDesignIconSearch.Find(text, PosDesignIconWords.All);
        var nothing = !string.IsNullOrWhiteSpace(text) && _found.Count == 0;
        _none.Visibility = nothing ? Visibility.Visible : Visibility.Collapsed;

        IEnumerable<string> shown = nothing ? PosDesignIconSearch.Find("", PosDesignIconWords.All) : _found;
        if (string.IsNullOrWhiteSpace(text) && _current is not null)
            shown = shown.OrderBy(n => n == _current ? 0 : 1);

        // Buttons are recreated on every fill, so their handlers and styles never outlive one
        // query.
        _grid.Children.Clear();
        foreach (var name in shown)
        {
            // Names that do not parse as a PosIcons value get no button.
            if (!PosIcons.TryParse(name, out var icon)) continue;

            var caption = Ux.Text(name, "Garvora.Text.Caption");
            var art = PosActionIcon.Glyph(icon, caption)!;
            art.Width = art.Height = 28;
            var stack = new StackPanel { HorizontalAlignment = HorizontalAlignment.Center };
            stack.Children.Add(art);

            var button = new Button
            {
                Content = stack,
                Margin = new Thickness(0, 0, 6, 6),
                ToolTip = name,
            };
            // The current icon is drawn in the primary style so it stands out in the grid.
            button.SetResourceReference(FrameworkElement.StyleProperty,
                                        Ux.RoleStyle(name == _current ? ButtonKind.Primary : ButtonKind.Normal));
            button.SetResourceReference(FrameworkElement.MinWidthProperty, "Pos.Size.Target");
            button.SetResourceReference(FrameworkElement.MinHeightProperty, "Pos.Size.Target");
            // Ids and names come from the icon name, e.g. pos-dm-icon-star, for automation and
            // screen readers.
            System.Windows.Automation.AutomationProperties.SetAutomationId(button, "pos-dm-icon-" + name);
            System.Windows.Automation.AutomationProperties.SetName(button, name);
            // Marks the current icon for assistive tools as well, not by style alone.
            if (name == _current) System.Windows.Automation.AutomationProperties.SetItemStatus(button, "current");
            button.Click += (_, _) => Pick(name);
            _grid.Children.Add(button);
        }
    }

    /// <summary>
    /// A null icon comes from the reset button and clears the choice. The sheet closes before the
    /// op is applied.
    /// </summary>
    void Pick(string? icon)
    {
        _ed.Shell.Close(this);
        _ed.Apply(PosDesignOp.SetIcon(_id, icon), _id);
    }

    /// <summary>Keyboard <c>Enter</c> takes the first match.</summary>
    public bool OnEnter()
    {
        // With nothing found, Enter is left unhandled and false is returned.
        if (_found.Count == 0) return false;
        Pick(_found[0]);
        return true;
    }
}

/// <summary>A button's caption, capped in length, with a live preview. Left empty, the default name
/// stands.</summary>
public sealed class PosDesignLabelSheet : UserControl, IPosSheet
{
    readonly PosDesignEditor _ed;
    readonly string _id;
    readonly TextBox _field;
    readonly Button _preview;
    readonly TextBlock _count = Ux.Caption("");
    readonly string _defaultName;
    /// <summary>
    /// Trimmed starting caption, the baseline Dirty compares against.
    /// </summary>
    readonly string _initial;
    /// <summary>
    /// The discard-or-stay question, collapsed until a close is tried with changed text.
    /// </summary>
    readonly UIElement _ask;

    /// <summary>
    /// Set when typing was cut to the limit. It stays set while the length sits at 16 and clears
    /// only below it.
    /// </summary>
    bool _cut;

    public PosDesignLabelSheet(PosDesignEditor ed, string id, string defaultName, string? current, bool iconOnly)
    {
        _ed = ed;
        _id = id;
        _defaultName = defaultName;
        _initial = (current ?? "").Trim();
        _field = Ux.Input("pos-dm-label-field", PosAppStrings.DesignModeLabelField, current ?? "", false, false, 32);
        _field.TextChanged += (_, _) => Update();
        PosDesignTextInput.Attach(_field, PosDesignFieldKind.DisplayLabel, ed.Shell.Session.Locale);
        AutomationProperties.SetAutomationId(_count, "pos-dm-label-count");

        // Always shown: the caption drawn in the buttons' own style, not something to press.
        _preview = new Button { Content = current ?? defaultName, IsHitTestVisible = false, Focusable = false,
                                IsTabStop = false, Margin = new Thickness(0, 8, 0, 8) };
        _preview.SetResourceReference(FrameworkElement.StyleProperty, Ux.RoleStyle(ButtonKind.Normal));
        _preview.HorizontalAlignment = HorizontalAlignment.Left;

        // Leaving with text typed gets asked about first.
        var discard = Ux.Button(PosAppStrings.DesignModeExitDiscard, "pos-dm-label-discard",
                                () => ed.Shell.Close(this), ButtonKind.Normal);
        var keep = Ux.Button(PosAppStrings.DesignModeExitStay, "pos-dm-label-stay",
                             () => Ask(false), ButtonKind.Normal);
        discard.Margin = new Thickness(0, 6, 6, 0);
        keep.Margin = new Thickness(0, 6, 0, 0);
        var askPanel = new StackPanel { Margin = new Thickness(0, 0, 0, 8) };
        askPanel.Children.Add(Ux.Banner(PosAppStrings.DesignModeExitTitle, BannerTone.Warning));
        askPanel.Children.Add(Ux.Row(discard, keep));
        _ask = Ux.Group("pos-dm-label-ask", askPanel, PosAppStrings.DesignModeExitTitle);
        _ask.Visibility = Visibility.Collapsed;

        var panel = new StackPanel();
        panel.Children.Add(_ask);
        panel.Children.Add(Ux.Labeled(PosAppStrings.DesignModeLabelField, _field));
        panel.Children.Add(_count);
        panel.Children.Add(_preview);
        panel.Children.Add(Ux.Wide(
            Ux.Button(PosAppStrings.DesignModeLabelDefault, "pos-dm-label-clear", () => Done(null), ButtonKind.Normal, current is not null),
            8));
        panel.Children.Add(Ux.Muted(PosAppStrings.DesignModeLabelNotTranslated));
        if (iconOnly) panel.Children.Add(Ux.Muted(PosAppStrings.DesignModeLabelIconOnly));

        var ok = Ux.Button(PosAppStrings.DesignModeLabelDone, "pos-dm-label-ok", () => Done(_field.Text), ButtonKind.Primary);
        var cancel = Ux.Button(PosAppStrings.DesignModeCancel, "pos-dm-label-cancel", () => ed.Shell.Close(this), ButtonKind.Normal);
        // The frame's close action is TryClose, not a plain close, so tapping away checks Dirty
        // first.
        Content = PosSheet.Frame(PosAppStrings.DesignModeActLabel + " · " + defaultName, panel, TryClose, "pos-dm-label-sheet",
                                 PosSheet.Actions(cancel, ok))!;
        // Runs once so the count and preview are filled before any typing.
        Update();

        // The whole text is selected on focus, so typing replaces the old caption.
        if (!ed.Shell.Window.AppTheme.Touch) Loaded += (_, _) => { _field.Focus(); _field.SelectAll(); };
    }

    /// <summary>
    /// Both sides are trimmed, so added spaces alone do not count as a change: "Pay" against "Pay
    /// " is clean.
    /// </summary>
    bool Dirty => (_field.Text ?? "").Trim() != _initial;

    void Ask(bool show) => _ask.Visibility = show ? Visibility.Visible : Visibility.Collapsed;

    /// <summary>Tap away. Untouched, it simply closes.</summary>
    void TryClose()
    {
        if (Dirty) Ask(true);
        else _ed.Shell.Close(this);
    }

    /// <summary>Escape. Again closes the question before it closes the sheet.</summary>
    public bool OnBack()
    {
        // The first Escape hides an open question and stays. A clean sheet returns false and
        // leaves the close to the caller. A dirty one shows the question.
        if (_ask.Visibility == Visibility.Visible) { Ask(false); return true; }
        if (!Dirty) return false;
        Ask(true);
        return true;
    }

    /// <summary>With text typed, dismissing is refused and the question shown.</summary>
    public bool CanDismiss
    {
        get
        {
            // The getter has a side effect: refusing also shows the question.
            if (!Dirty) return true;
            Ask(true);
            return false;
        }
    }

    /// <summary>
    /// Keeps the caption at 16 code points and refreshes the count, the cut mark and the preview.
    /// Writing the cut text back raises TextChanged, so Update runs again at length 16; that pass
    /// skips the cut, keeps _cut, and draws the count with the scissors mark. Pasting 20 characters
    /// gives 16 and "✂", and deleting one more clears the mark.
    /// </summary>
    void Update()
    {
        var length = PosDesignEditRules.LabelLength(_field.Text);
        if (length > 16)
        {
            _cut = true;
            _field.Text = PosDesignJson.TakeCodePoints(_field.Text, 16);
            // Assigning Text moves the caret, so it is put back at the end for further typing.
            _field.CaretIndex = _field.Text.Length;
            return;
        }
        if (length < 16) _cut = false;

        _count.Text = (_cut ? "✂ " : "") + PosAppStrings.DesignModeLabelCount(length);
        // A cut is marked by bold and by the item status, not by colour alone.
        _count.FontWeight = _cut ? FontWeights.Bold : FontWeights.Normal;
        AutomationProperties.SetItemStatus(_count, _cut ? "cut" : "");
        // A blank field previews the default name; otherwise the trimmed text, as it would show on
        // the button.
        _preview.Content = string.IsNullOrWhiteSpace(_field.Text) ? _defaultName : _field.Text.Trim();
    }

    /// <summary>
    /// Null comes from the reset button. OK and Enter pass the raw field text, and LabelOp turns it
    /// into the op.
    /// </summary>
    void Done(string? text)
    {
        _ed.Shell.Close(this);
        _ed.Apply(PosDesignEditRules.LabelOp(_id, text), _id);
    }

    /// <summary>Keyboard <c>Enter</c> is this sheet's OK.</summary>
    public bool OnEnter()
    {
        // Enter always counts as handled here.
        Done(_field.Text);
        return true;
    }
}

/// <summary>The pad's own shape: which slot it goes in, how many columns, how many rows, which size
/// its buttons are.</summary>
public sealed class PosDesignPadSheet : UserControl, IPosSheet
{
    readonly PosDesignEditor _ed;
    readonly StackPanel _col = new();
    public PosDesignPadSheet(PosDesignEditor ed)
    {
        _ed = ed;
        Content = PosSheet.Frame(PosAppStrings.DesignModePadTitle, _col, () => ed.Shell.Close(this), automationId: "pos-dm-pad")!;
        Render();
    }

    /// <summary>
    /// Falls back to the layout's default pad when the rules or their pad are missing.
    /// </summary>
    JsonObject Pad() => _ed.Rules?.Design.Pad?.Pad ?? PosDesignLayout.DefaultPad();

    /// <summary>
    /// Each change sends a setPad op with a single key and no target id, then redraws from the
    /// updated rules.
    /// </summary>
    void Set(string key, JsonNode value)
    {
        _ed.Apply(new JsonObject { ["op"] = "setPad", [key] = value }, null);
        Render();
    }

    /// <summary>
    /// Clears and rebuilds the whole sheet. Missing keys fall back to slot aboveTicketDock, 3
    /// columns, 2 rows and size lg.
    /// </summary>
    void Render()
    {
        _col.Children.Clear();
        var pad = Pad();
        var slot = PosDesignJson.Str(pad["slot"]) ?? "aboveTicketDock";
        var cols = PosDesignJson.Int(pad["cols"]) ?? 3;
        var rows = PosDesignJson.Int(pad["rows"]) ?? 2;
        var size = PosDesignJson.Str(pad["buttonSize"]) ?? "lg";
        var locale = _ed.Shell.Session.Locale;

        _col.Children.Add(Ux.Section(PosAppStrings.DesignModePadSlot));
        // One column of slots, each a picture and a name.
        var slots = new StackPanel { Margin = new Thickness(0, 4, 0, 8) };
        foreach (var option in PosFunctionPad.Slots)
        {
            var chosen = option;
            var caption = PosDesignPadSlotWords.Name(option, locale);
            // Where the pad goes, drawn the way the screen is, beside its name.
            var label = Ux.Text(caption, "Garvora.Text.Body");
            label.TextAlignment = TextAlignment.Left;
            label.VerticalAlignment = VerticalAlignment.Center;
            label.Margin = new Thickness(10, 0, 0, 0);
            var content = new DockPanel();
            var map = SlotPicture(option);
            DockPanel.SetDock(map, Dock.Left);
            content.Children.Add(map);
            content.Children.Add(label);

            // Each chip holds its slot picture and name; the one matching the current slot is
            // marked chosen, and its id is e.g. pos-dm-pad-slot-belowCategories.
            var chip = Ux.Chip(content, caption, option == slot,
                               "pos-dm-pad-slot-" + option, () => Set("slot", chosen));
            chip.Margin = new Thickness(0, 0, 0, 4);
            chip.HorizontalAlignment = HorizontalAlignment.Stretch;
            chip.HorizontalContentAlignment = HorizontalAlignment.Left;
            slots.Children.Add(chip);
        }
        _col.Children.Add(slots);
        // Columns run from 2 to 6 and rows from 1 to 3, and both rows are rebuilt on each Render.
        _col.Children.Add(Numbers(PosAppStrings.DesignModePadCols, cols, 2, 6, "pos-dm-pad-cols", n => Set("cols", n)));
        _col.Children.Add(Numbers(PosAppStrings.DesignModePadRows, rows, 1, 3, "pos-dm-pad-rows", n => Set("rows", n)));

        // Button sizes, one chip each.
        _col.Children.Add(Ux.Section(PosAppStrings.DesignModePadButtonSize));
        var buttonSizes = new WrapPanel { Margin = new Thickness(0, 4, 0, 0) };
        // Only two sizes are offered, md and lg, each written under the buttonSize key.
        foreach (var (key, name) in new[] { ("md", PosAppStrings.DesignModeSizeMd), ("lg", PosAppStrings.DesignModeSizeLg) })
        {
            var chosen = key;
            buttonSizes.Children.Add(Ux.Chip(name, key == size, "pos-dm-pad-btnsize-" + key, () => Set("buttonSize", chosen)));
        }
        _col.Children.Add(buttonSizes);
    }

    /// <summary>Where the pad attaches, drawn as a small map of the menu rather than named. One
    /// picture per slot.</summary>
    static UIElement SlotPicture(string slot)
    {
        // One canvas: every bar's position is written once.
        var map = new Canvas { Width = 44, Height = 30, VerticalAlignment = VerticalAlignment.Center };
        var aboveLabels = slot == "aboveCatalog";
        var belowBar = slot == "belowCategories";
        double y = 1;
        // y walks down the left column. For aboveCatalog: accent at 1 (height 5), grey at 8
        // (height 3), and the fill from 13 with height 16, ending at 29.
        if (aboveLabels) { Bar(1, y, 27, 5, "Pos.Accent"); y += 7; }
        Bar(1, y, 27, 3, "Pos.TextSecondary", 0.55); y += 5;
        if (belowBar) { Bar(1, y, 27, 5, "Pos.Accent"); y += 7; }
        // Height 29 − y stretches the last bar to the same bottom edge whichever bars came before.
        Bar(1, y, 27, 29 - y, "Pos.TextSecondary", 0.22);

        // Among the buttons in every slot that is neither above nor below the categories.
        var between = !aboveLabels && !belowBar;
        // When neither left-hand slot is chosen, the upper right block shrinks to 14 and the
        // accent sits at 17. Otherwise the block runs 21 tall, down to 22.
        Bar(31, 1, 12, between ? 14 : 21, "Pos.TextSecondary", 0.22);
        if (between) Bar(31, 17, 12, 5, "Pos.Accent");
        Bar(31, 24, 12, 5, "Pos.TextSecondary", 0.55);
        return map;

        // Inactive bars sit at reduced opacity rather than a third theme colour.
        void Bar(double x, double y, double w, double h, string brush, double opacity = 1)
        {
            var bar = new Border { Width = w, Height = h, CornerRadius = new CornerRadius(1), Opacity = opacity };
            bar.SetResourceReference(Border.BackgroundProperty, brush);
            Canvas.SetLeft(bar, x);
            Canvas.SetTop(bar, y);
            map.Children.Add(bar);
        }
    }

    /// <summary>A labelled row: a minus button, one chip per number from the least to the most, and a
    /// plus button.</summary>
    static UIElement Numbers(string label, int value, int min, int max, string id, Action<int> set)
    {
        // Stepping at both ends, each named for a screen reader.
        var down = Ux.Button("−", id + "-minus", () => set(value - 1), ButtonKind.Normal, value > min);
        var up = Ux.Button("+", id + "-plus", () => set(value + 1), ButtonKind.Normal, value < max);
        AutomationProperties.SetName(down, label + " −");
        AutomationProperties.SetName(up, label + " +");
        down.SetResourceReference(FrameworkElement.MinWidthProperty, "Pos.Size.Target");
        up.SetResourceReference(FrameworkElement.MinWidthProperty, "Pos.Size.Target");
        down.Margin = up.Margin = new Thickness(0, 0, 4, 4);

        // Every number in order, all of one size.
        var row = new WrapPanel { Margin = new Thickness(0, 4, 0, 8) };
        row.Children.Add(down);
        // One chip per value, min to max inclusive: cols 3 gives chips 2 to 6 with ids such as
        // pos-dm-pad-cols-4.
        for (var n = min; n <= max; n++)
        {
            var pick = n;
            // Invariant culture keeps the digits and the ids the same in every locale.
            var text = n.ToString(System.Globalization.CultureInfo.InvariantCulture);
            // Tapping the chip already chosen applies nothing.
            var chip = Ux.Chip(text, n == value, id + "-" + text, () => { if (pick != value) set(pick); });
            chip.MinWidth = 44; chip.Margin = new Thickness(0, 0, 4, 4);
            AutomationProperties.SetName(chip, label + " " + text);
            row.Children.Add(chip);
        }
        row.Children.Add(up);
        return new StackPanel { Children = { Ux.Section(label), row } };
    }
}

/// <summary>Assigns a command to a pad slot: the commands a pad button can hold, one per row.</summary>
public sealed class PosDesignAssignSheet : UserControl, IPosSheet
{
    public PosDesignAssignSheet(PosDesignEditor ed, int slot)
    {
        var col = new StackPanel();
        // Without rules there are no candidates, and the sheet shows the empty message.
        foreach (var command in ed.Rules?.PadCandidates() ?? [])
        {
            var cmd = command;
            // Ids are built from the kebab form of the command name.
            var b = Ux.Button(ed.NameOf(command), "pos-dm-lib-item-" + PosDesignEditRules.Kebab(command), () =>
            {
                ed.Shell.Close(this);
                // Closes before applying. The command is passed as the target together with true.
                ed.Apply(PosDesignOp.PadAssign(cmd, slot), cmd, true);
            }, ButtonKind.Normal);
            b.HorizontalContentAlignment = HorizontalAlignment.Left;
            col.Children.Add(Ux.Wide(b, 6));
        }
        if (col.Children.Count == 0) col.Children.Add(Ux.Muted(PosAppStrings.DesignModeLibEmpty));

        Content = PosSheet.Frame(PosAppStrings.DesignModePadAssign, col, () => ed.Shell.Close(this), automationId: "pos-dm-lib")!;
    }
}
