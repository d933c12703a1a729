/*
 * Draws design mode's list of screen zones and lets the keyboard and buttons edit it through the
 * editor. Render turns the editor's rules into groups and flattens them into entries, one per
 * child of the row panel, so an entry's index is also the index of its visual. The key of the
 * focused line is kept in _focus across renders, which lets focus return to the same row or header
 * after every rebuild. Buttons and keys pass their ops to the editor through Apply, while folding
 * is local state that redraws at once.
 */
using System.Text.Json.Nodes;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using DravaTra.App.Design.Commands;
using DravaTra.App.Design.ListMode;
using DravaTra.App.Strings;
using DravaTra.App.Ui;

namespace DravaTra.Design.Model;

/// <summary>
/// Design mode's list view: the screen's zones as groups of rows (then the hidden elements), each row with its show
/// or hide toggle, its moves up and down and the way to find it on the screen. A group folds away on its header. The
/// keyboard walks the rows (arrows) and toggles (Enter) or folds (Space) the one in focus.
/// </summary>
public sealed class PosDesignListView : UserControl
{
    private readonly PosDesignViewState _state;
    private readonly StackPanel _rows = new();
    /// <summary>
    /// Zone ids of the folded groups; this set outlives each render, so a group stays folded while
    /// the design changes.
    /// </summary>
    private readonly HashSet<string> _collapsed = new(StringComparer.Ordinal);
    private IReadOnlyList<PosDesignListGroup> _groups = [];
    /// <summary>
    /// Replaced by every render; together with _groups it maps a focus key to a position in the row
    /// panel.
    /// </summary>
    private IReadOnlyList<PosDesignListEntry> _entries = [];
    /// <summary>
    /// An element id or "zone:" plus a zone id, kept even when no line currently has that key so a
    /// later render can focus it.
    /// </summary>
    private string? _focus;

    public PosDesignListView(PosDesignViewState state)
    {
        _state = state;
        Content = new ScrollViewer { Content = _rows, VerticalScrollBarVisibility = ScrollBarVisibility.Auto, Focusable = false };
        SetResourceReference(BackgroundProperty, "Pos.BgApp");
        AutomationProperties.SetAutomationId(this, "pos-dm-list");
        AutomationProperties.SetName(this, PosAppStrings.DesignModeListTitle);
    }

    /// <summary>Draws the list from the editor's rules as they are now.</summary>
    public void Render()
    {
        _rows.Children.Clear();
        // Without rules the list is left empty, and TryKey then declines every key.
        if (_state.Editor.Rules is not { } rules) return;
        _groups = PosDesignListRules.Build(rules, _state.OnScreen, _state.SizeOf, _state.Touch, _state.DipPerMm);
        _entries = PosDesignListRules.Entries(_groups, _collapsed);
        foreach (var entry in _entries)
            _rows.Children.Add(entry.Row is { } row ? Row(row) : Header(_groups[entry.Group]));
        if (_focus is not null) FocusKey(_focus);
    }

    /// <summary>Moves the keyboard focus to the row or group header with this key (an element id, or <c>zone:…</c>).</summary>
    public void FocusKey(string key)
    {
        _focus = key;
        var at = PosDesignListRules.IndexOf(_entries, _groups, key);
        if (at >= 0 && at < _rows.Children.Count && _rows.Children[at] is FrameworkElement fe)
        {
            fe.BringIntoView();
            (fe as Control ?? Focusable(fe))?.Focus();
        }
    }

    /// <summary>Handles a key chord while the list is shown; false leaves it to the screen.</summary>
    public bool TryKey(string chord)
    {
        if (_entries.Count == 0) return false;
        // Gives -1 when nothing is focused or the focused key is no longer shown.
        var at = PosDesignListRules.IndexOf(_entries, _groups, _focus);
        switch (chord)
        {
            case "ArrowDown" or "ArrowUp":
                // With at of -1 the step still picks a line; a negative result leaves focus as it
                // is, but the arrow counts as handled either way.
                var next = PosDesignListRules.Step(_entries.Count, at, chord == "ArrowDown" ? 1 : -1);
                if (next >= 0) FocusKey(PosDesignListRules.Key(_entries[next], _groups));
                return true;
            // Enter on a header or on a row with no toggle op matches no case, so it falls to
            // default and is left to the screen.
            case "Enter" when at >= 0 && _entries[at].Row is { } row && row.Toggle.Op is { } op:
                Apply(op, row.Id);
                return true;
            case "Space" when at >= 0:
                // Space folds the group of the focused line, whether that line is the header
                // itself or one of its rows.
                Fold(_groups[_entries[at].Group].Zone);
                return true;
            default:
                return false;
        }
    }

    private UIElement Header(PosDesignListGroup group)
    {
        var title = group.Hidden
            ? PosAppStrings.DesignModeListHidden(group.Rows.Count)
            : (_state.Mode.Names.ZoneName(group.Zone) ?? group.Zone) + " · " + PosAppStrings.DesignModeZoneCount(group.Fit.Shown, group.Fit.Total);
        // The arrow shows the fold state: ▸ folded, ▾ open.
        var header = Ux.Button((_collapsed.Contains(group.Zone) ? "▸ " : "▾ ") + title, group.AutomationId, () => Fold(group.Zone), ButtonKind.Quiet);
        header.HorizontalContentAlignment = HorizontalAlignment.Left;
        AutomationProperties.SetItemStatus(header, group.Fit.Warn ? "warn" : "");
        return header;
    }

    private UIElement Row(PosDesignListRow row)
    {
        var line = new DockPanel { Margin = new Thickness(12, 2, 8, 2) };
        var buttons = new StackPanel { Orientation = Orientation.Horizontal };
        buttons.Children.Add(Step(row.Shown ? PosAppStrings.DesignModeActHide : PosAppStrings.DesignModeActShow, "pos-dm-row-show-" + row.Tail, row.Toggle, row.Id));
        // Only shown rows get moves and locate; a hidden row offers just its show toggle.
        if (row.Shown)
        {
            buttons.Children.Add(Step("▲", "pos-dm-row-up-" + row.Tail, row.Up, row.Id, PosAppStrings.DesignModeActUp));
            buttons.Children.Add(Step("▼", "pos-dm-row-down-" + row.Tail, row.Down, row.Id, PosAppStrings.DesignModeActDown));
            // The locate button is the first focusable control in a shown row, so FocusKey lands
            // on the show/hide toggle instead.
            buttons.Children.Add(Ux.Button("⌖", "pos-dm-row-locate-" + row.Tail, () => _state.Locate(row.Id), ButtonKind.Quiet));
        }
        DockPanel.SetDock(buttons, Dock.Right);
        line.Children.Add(buttons);
        var flags = (row.Required ? "🔒 " : "") + (row.Overflow || row.OverflowPad ? "⚠ " : "");
        var name = Ux.Text(flags + _state.Editor.NameOf(row.Id));
        name.VerticalAlignment = VerticalAlignment.Center;
        line.Children.Add(name);
        AutomationProperties.SetAutomationId(line, "pos-dm-row-" + row.Tail);
        AutomationProperties.SetItemStatus(line, row.Shown ? "on" : "off");
        return line;
    }

    private Button Step(string text, string id, PosDesignStep step, string target, string? name = null)
    {
        var b = Ux.Button(text, id, () => { if (step.Op is { } op) Apply(op, target); }, ButtonKind.Normal, step.Enabled);
        if (name is not null) AutomationProperties.SetName(b, name);
        // ShowOnDisabled is what makes the refusal reason visible on a disabled button.
        if (!step.Enabled && step.Refuse is { } refuse && _state.Mode.Names.Refuse(refuse) is { } why)
        {
            b.ToolTip = why;
            ToolTipService.SetShowOnDisabled(b, true);
        }
        return b;
    }

    private void Apply(JsonObject op, string id)
    {
        // Set before applying so that, when the list is drawn again, focus returns to the row that
        // was acted on.
        _focus = id;
        _state.Editor.Apply(op, id);
    }

    private void Fold(string zone)
    {
        // Toggles membership: Remove fails only when the zone is unfolded, and then it is added.
        if (!_collapsed.Remove(zone)) _collapsed.Add(zone);
        // Focus moves to the header, because a folded group's rows have no line to keep focus on.
        _focus = "zone:" + zone;
        Render();
    }

    private static Control? Focusable(DependencyObject node)
    {
        // Depth-first, in child order; returns the first focusable Control met, or null when the
        // subtree has none.
        for (var i = 0; i < System.Windows.Media.VisualTreeHelper.GetChildrenCount(node); i++)
        {
            var child = System.Windows.Media.VisualTreeHelper.GetChild(node, i);
            if (child is Control { Focusable: true } c) return c;
            if (Focusable(child) is { } found) return found;
        }
        return null;
    }
}
