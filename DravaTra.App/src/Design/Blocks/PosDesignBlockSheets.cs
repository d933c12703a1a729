/*
 * Builds the shared parts of the design-mode side sheets: it opens a sheet of the chosen kind,
 * makes chip rows, toggles and a reset button that each hand one JSON op to the design draft, and
 * adds a footer with undo and save. Every such control sends its tap through Step, so a null op
 * does nothing. Live ties an open sheet to the draft's Changed event between Loaded and Unloaded.
 * On each change it re-renders the sheet and puts keyboard focus back on the control with the same
 * automation id. Target sizes every control from the layout's minimum target, or from the theme
 * resource when the layout sets none.
 */
using System.Text.Json.Nodes;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using DravaTra.App.Design.Commands;
using DravaTra.App.Design.Fit;
using DravaTra.App.Design.ListMode;
using DravaTra.App.Strings;
using DravaTra.App.Ui;

namespace DravaTra.App.Design.Blocks;

public static class PosDesignBlockSheets
{
    /// <summary>
    /// Any kind other than Catalog or ListView falls back to the screen label.
    /// </summary>
    public static string ActText(PosDesignSheetKind k, PosDesignBlockStrings st) => k switch
    {
        PosDesignSheetKind.Catalog => st.ActCatalog,
        PosDesignSheetKind.ListView => st.ActList,
        _ => st.ActScreen,
    };

    public static void Open(PosDesignEditor ed, PosDesignSheetKind k)
    {
        // The list view sheet is always opened for the "ticketLines" list, and any kind not
        // matched here gets the geometry sheet.
        UserControl sheet = k switch
        {
            PosDesignSheetKind.Catalog => new PosDesignCatalogSheet(ed),
            PosDesignSheetKind.ListView => new PosDesignListViewSheet(ed, "ticketLines"),
            _ => new PosDesignGeometrySheet(ed),
        };
        // The sheet id is "design-" plus the lowercased kind name, so Catalog gives
        // "design-catalog".
        ed.Shell.Open(sheet, "design-" + k.ToString().ToLowerInvariant(), SheetPlacement.Right, 440);
    }

    internal static PosDesignBlockStrings Strings(PosDesignEditor ed) => PosDesignBlockStrings.For(ed.Shell.Session.Locale);

    internal static void Target(FrameworkElement fe, PosDesignEditor ed)
    {
        // The design layout's target floor where it sets one, else the theme's.
        var level = PosDesignViewState.For(ed.Shell.Design);
        // A MinTargetDip of zero or less counts as unset and falls through to the theme resource.
        if (level?.Layout is { MinTargetDip: > 0 } layout)
        {
            fe.MinHeight = level.Layout.MinTargetDip;
            fe.MinWidth = level.Layout.MinTargetDip;
            return;
        }
        // A resource reference keeps the minimum size in step with the theme's "Pos.Size.Target"
        // if that resource changes while the control is shown.
        fe.SetResourceReference(FrameworkElement.MinHeightProperty, "Pos.Size.Target");
        fe.SetResourceReference(FrameworkElement.MinWidthProperty, "Pos.Size.Target");
    }

    internal static WrapPanel Choices(PosDesignEditor ed, IEnumerable<PosDesignChoice> choices,
        string idPrefix, Func<string, string> label, string toast)
    {
        // Each chip gets the automation id idPrefix plus the choice's Tail, so a prefix "p-" and a
        // tail "x" give "p-x". That id is what Live uses to find the chip again after a redraw.
        var panel = new WrapPanel { Margin = new Thickness(0, 2, 0, 8) };
        foreach (var choice in choices)
        {
            // The op is copied into a local so each chip's click handler captures its own choice's
            // op.
            var op = choice.Op;
            var b = Ux.Chip(label(choice.Tail), choice.Current, idPrefix + choice.Tail,
                () => Step(ed, op, toast));
            b.Margin = new Thickness(0, 0, 6, 6);
            Target(b, ed);
            // Only the current choice carries an item status; the other chips leave it unset.
            if (choice.Current) AutomationProperties.SetItemStatus(b, "current");
            panel.Children.Add(b);
        }
        return panel;
    }

    internal static ToggleButton Toggle(PosDesignEditor ed, string text, bool on, string id, JsonObject? op, string toast)
    {
        var b = Ux.Chip(text, on, id, () => Step(ed, op, toast));
        b.Margin = new Thickness(0, 0, 6, 6);
        // A toggle with no op is disabled, and its item status still reports "on" or "off" from
        // the state passed in.
        b.IsEnabled = op != null;
        Target(b, ed);
        AutomationProperties.SetItemStatus(b, on ? "on" : "off");
        return b;
    }

    // A control with nothing behind it says so on its face: enabled with no `op` would
    // accept the tap and change nothing.
    internal static void Step(PosDesignEditor ed, JsonObject? op, string toast)
    {
        if (op == null) return;
        // The toast text is handed to Apply together with the op.
        ed.Shell.Design.Apply(op, toast);
    }

    // A sheet table mounts on the first layout and lists the draft on entry only, so a step is
    // invisible. Keep it current from `Changed` while open, and hand the keyboard back afterwards.
    internal static void Live(UserControl sheet, PosDesignEditor ed, Action render, bool anyButton = false)
    {
        // Focus is set at ContextIdle, once the sheet has been laid out. It goes to the checked
        // toggle, or else to the first enabled toggle.
        sheet.Loaded += (_, _) =>
        {
            ed.Shell.Design.Changed += Redraw;
            sheet.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.ContextIdle,
                () => (Find(sheet, t => t.IsChecked == true) ?? Find(sheet, _ => true))?.Focus());
        };
        // Removing the handler works because the delegates made from the same local function and
        // closure compare equal.
        sheet.Unloaded += (_, _) => ed.Shell.Design.Changed -= Redraw;
        return;

        void Redraw()
        {
            // The focused control's automation id is recorded before render runs, but only if that
            // control sits inside this sheet. The control that carries the same id after the
            // redraw can then take focus.
            sheet.Dispatcher.BeginInvoke(() =>
            {
                var focused = Keyboard.FocusedElement as FrameworkElement;
                var id = focused != null && sheet.IsAncestorOf(focused) ? AutomationProperties.GetAutomationId(focused) : null;
                render();
                // Focus is restored at Input priority, after render's changes. With anyButton set,
                // a button of any kind with that id is looked for, and the checked toggle is the
                // fallback. Without it, only toggles are matched by id.
                if (!string.IsNullOrEmpty(id))
                    sheet.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Input,
                        () => { var m = anyButton ? FindButton(sheet, b => AutomationProperties.GetAutomationId(b) == id)
                            : Find(sheet, t => AutomationProperties.GetAutomationId(t) == id);
                            if (m == null && anyButton) m = Find(sheet, t => t.IsChecked == true);
                            m?.Focus(); });
            });
        }
    }

    // First enabled toggle under the root that matches; other buttons are passed over.
    private static ToggleButton? Find(DependencyObject root, Func<ToggleButton, bool> match)
        => FindButton(root, b => b is ToggleButton t && match(t)) as ToggleButton;

    // First enabled button under the root that matches, depth first.
    private static ButtonBase? FindButton(DependencyObject root, Func<ButtonBase, bool> match)
    {
        // The search is depth first in child order. A disabled button is skipped, but its children
        // are still searched.
        for (int n = VisualTreeHelper.GetChildrenCount(root), i = 0; i < n; i++)
        {
            var child = VisualTreeHelper.GetChild(root, i);
            if (child is ButtonBase b && b.IsEnabled && match(b)) return b;
            var found = FindButton(child, match);
            if (found != null) return found;
        }
        return null;
    }

    internal static UIElement ResetButton(PosDesignEditor ed, string id, JsonObject op, string toast)
    {
        var reset = Ux.Button(PosAppStrings.DesignModeListViewReset, id, () => Step(ed, op, toast));
        reset.Margin = new Thickness(0, 8, 0, 0);
        return Ux.Wide(reset);
    }

    internal static int Steps(PosDesignEditor ed)
    {
        var drafting = ed.Shell.Design.Session;
        // With no draft, or a closed one, the count is 0.
        return drafting == null || drafting.Closed ? 0 : drafting.Ops.Count;
    }

    /// <summary>
    /// openedAt is the step count when the sheet opened. The undo button is enabled only while the
    /// draft is open, can undo, and holds more ops than at that point. With openedAt 3 and 5 ops it
    /// is enabled; at 3 ops it is not.
    /// </summary>
    internal static UIElement Footer(PosDesignEditor ed, int openedAt)
    {
        var st = Strings(ed);
        var drafting = ed.Shell.Design.Session;
        var open = drafting is { Closed: false };
        // open is true only for a non-null draft, so the ! after drafting holds here.
        var dirty = open && drafting!.Dirty;
        // The sheet's own undo: it steps back only what was done since the sheet opened.
        var undo = Ux.Button("↶", "pos-dm-sheet-undo", () => ed.Shell.Design.Undo(), enabled: open
            && drafting!.CanUndo && Steps(ed) > openedAt);
        AutomationProperties.SetName(undo, PosAppStrings.DesignModeUndo);
        undo.ToolTip = PosAppStrings.DesignModeUndo;
        undo.Padding = new Thickness(0);
        Target(undo, ed);

        // Save is enabled only when the draft is dirty. It closes every open sheet before opening
        // the save flow.
        var save = Ux.Button(PosAppStrings.DesignModeExitSave, "pos-dm-sheet-save", () =>
        {
            ed.Shell.CloseAll<UserControl>();
            ed.Shell.Design.OpenSave();
        }, ButtonKind.Primary, dirty);
        Target(save, ed);
        save.Margin = new Thickness(8, 0, 0, 0);

        // Says whether the draft holds unsaved steps.
        var status = Ux.Caption(dirty ? st.Unsaved : "");
        status.VerticalAlignment = VerticalAlignment.Center;
        status.TextWrapping = TextWrapping.Wrap;

        // The status sits in column 0, which takes the remaining width, while undo and save are
        // sized to their content on the right.
        var grid = new Grid();
        grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
        grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
        grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
        Grid.SetColumn(undo, 1);
        Grid.SetColumn(save, 2);
        grid.Children.Add(status);
        grid.Children.Add(undo);
        grid.Children.Add(save);
        return grid;
    }
}
