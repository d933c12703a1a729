/*
 * Builds the design-mode sheet for one service window. For each zone group from
 * PosWindowZoneRules.Build it adds a collapsible header button, then one bordered row per control,
 * and then a button that opens the list-view sheet when the window has a list. Render clears and
 * rebuilds the whole column from the editor's current rules. It runs once at construction, is
 * handed to PosDesignBlockSheets.Live, and runs again after collapse and menu toggles. The
 * collapsed zones and the ids of the open move or more menu live in fields, so they carry over
 * each rebuild, and row buttons funnel through Act.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Nodes;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using DravaTra.App.Design.Blocks;
using DravaTra.App.Design.Commands;
using DravaTra.App.Design.ListMode;
using DravaTra.App.Design.Shell;
using DravaTra.App.Strings;
using DravaTra.App.Ui;

namespace DravaTra.App.Design.ServiceWindows;

/// <summary>
/// One service window laid out like the hub: one block per zone, a literal
/// row per control.
/// </summary>
public sealed class PosServiceWindowSheet : UserControl, IPosSheet
{
    /// <summary>
    /// Used only by Act, to find the view state whose overlay shows refusal toasts.
    /// </summary>
    private readonly PosDesignMode _mode;
    private readonly PosDesignEditor _ed;
    /// <summary>
    /// Service-window id: it selects the zone rules and the attached list, and it is exposed as the
    /// sheet's automation item status.
    /// </summary>
    private readonly string _window;
    /// <summary>
    /// Scroll content that Render empties and refills on every pass.
    /// </summary>
    private readonly StackPanel _col = new();

    /// <summary>
    /// Zone names the user has folded, compared ordinally; keyed by zone rather than element, so
    /// folding survives each rebuild.
    /// </summary>
    private readonly HashSet<string> _collapsed = new(StringComparer.Ordinal);
    /// <summary>
    /// Row id whose move or more menu is open, or null; the row buttons clear one when they open
    /// the other, so at most one menu shows.
    /// </summary>
    private string? _moreOpen, _moveOpen;

    internal PosServiceWindowSheet(PosDesignMode mode, PosDesignEditor ed, string window)
    {
        _mode = mode;
        _ed = ed;
        _window = window;
        // Falls back to the raw window id when the names table has no display name.
        var title = ed.Names.WindowName(window) ?? window;
        Content = PosSheet.Frame($"{PosAppStrings.DesignModeWindow} · {title}", new ScrollViewer
        {
            Content = _col,
            VerticalScrollBarVisibility = ScrollBarVisibility.Auto,
        }, () => ed.Shell.Close(this), automationId: "pos-dm-window-sheet");
        // Exposes the window id to UI automation so tests can tell which window sheet is open.
        AutomationProperties.SetItemStatus(this, window);
        // Renders before registering with Live so the sheet has content as soon as it is built.
        Render();
        PosDesignBlockSheets.Live(this, ed, Render);
    }

    /// <summary>Closes an open menu first; otherwise reports nothing handled.</summary>
    public bool OnBack()
    {
        // With no menu open, returning false leaves the back press to the caller.
        if (_moreOpen == null && _moveOpen == null) return false;
        // Clears both menus and rebuilds so the open menu disappears.
        _moreOpen = _moveOpen = null;
        Render();
        return true;
    }

    /// <summary>
    /// Touch-target size: 9 mm in DIPs when the screen density is known and positive, never below
    /// 48. At 6 DIP/mm this gives 54; at 4 DIP/mm, 36 is raised to 48; a null or zero density gives
    /// 48.
    /// </summary>
    private double Min => Math.Max(48, (_ed.Shell.Session.ScreenDipPerMm ?? 0) > 0
        ? _ed.Shell.Session.ScreenDipPerMm!.Value * 9
        // 48 is only a floor; without screen geometry 9 mm cannot be measured.
        : 48);

    /// <summary>
    /// Prefers the window-specific name for the element, then the editor's general name.
    /// </summary>
    private string NameOf(string id) => PosWindowNames.Of(id, _ed.Shell) ?? _ed.NameOf(id);
    /// <summary>
    /// Zone and refusal lookups fall back to the raw code when no display text exists.
    /// </summary>
    private string ZoneName(string zone) => _ed.Names.ZoneName(zone) ?? zone;
    private string Refuse(string code) => _ed.Names.Refuse(code) ?? code;

    private void Render()
    {
        _col.Children.Clear();
        var rules = _ed.Rules;
        // Without rules, only a muted caption is shown and no zones are built.
        if (rules is null)
        {
            _col.Children.Add(Ux.Muted(PosAppStrings.DesignModeWindow));
            return;
        }
        // The business type may be null when there is no taking view; it is passed to Build as is.
        var type = _ed.Shell.TakingView?.DesignBusinessType;
        foreach (var g in PosWindowZoneRules.Build(rules, _window, type))
        {
            // A hidden group with no rows is skipped; a hidden group with rows gets a count-based
            // heading instead of a zone name.
            if (g.Hidden && g.Rows.Count == 0) continue;
            var head = g.Hidden ? PosAppStrings.DesignModeListHidden(g.Rows.Count) : ZoneName(g.Zone);
            var closed = _collapsed.Contains(g.Zone);
            // The header is a button about what a person sees: status is
            // collapsed or expanded, never the storage name folded into it.
            var header = Ux.Button((closed ? "▸ " : "▾ ") + head, g.AutomationId, () =>
            {
                // Remove returns false when the zone was absent, so this one line toggles
                // membership.
                if (!_collapsed.Remove(g.Zone)) _collapsed.Add(g.Zone);
                Render();
            }, ButtonKind.Quiet);
            header.HorizontalAlignment = System.Windows.HorizontalAlignment.Stretch;
            header.HorizontalContentAlignment = System.Windows.HorizontalAlignment.Left;
            header.MinHeight = Min;
            header.Margin = new Thickness(0, 8, 0, 2);
            AutomationProperties.SetName(header, head);
            AutomationProperties.SetItemStatus(header, closed ? "collapsed" : "expanded");
            _col.Children.Add(header);
            // A collapsed zone shows only its header.
            if (closed) continue;
            // The group's row count is passed so hidden rows can name the hidden-group heading
            // with its count.
            foreach (var row in g.Rows) _col.Children.Add(Row(row, g.Rows.Count));
        }

        // The list button appears only when this window maps to a list; it opens the list-view
        // sheet on the right at width 440.
        var list = PosServiceWindowLists.ListOf(_window);
        if (list != null)
        {
            var listName = _ed.Names.ListName(list) ?? list;
            var props = Ux.Button("☰ " + PosAppStrings.DesignModeListViewTitle + " · " + listName, "pos-dm-act-props", () =>
            {
                _ed.Shell.Open(new PosDesignListViewSheet(_ed, list), "design-listview", SheetPlacement.Right, 440);
            }, ButtonKind.Normal);
            props.HorizontalAlignment = System.Windows.HorizontalAlignment.Stretch;
            props.HorizontalContentAlignment = System.Windows.HorizontalAlignment.Left;
            props.MinHeight = Min;
            props.Margin = new Thickness(0, 12, 0, 2);
            AutomationProperties.SetName(props, PosAppStrings.DesignModeListViewTitle + " · " + listName);
            _col.Children.Add(props);
        }
    }

    /// <summary>
    /// Builds one control row: visibility toggle on the left, name in the middle, step/move/more
    /// buttons on the right, with any open menu stacked beneath it.
    /// </summary>
    private FrameworkElement Row(PosWindowRow row, int count)
    {
        // The row's tail makes every automation id in this row unique.
        var suffix = row.Tail;
        var labelText = NameOf(row.Id);
        var min = Min;

        // Glyph: a lock for a shown required row, a check for any other shown row, an empty box
        // when hidden; its enabled state comes from the toggle step.
        var eye = Ux.Button(
            row.Required && row.Shown ? "🔒" : row.Shown ? "☑" : "☐",
            $"pos-dm-row-show-{suffix}",
            () => Act(row.Toggle, row.Id), ButtonKind.Quiet, row.Toggle.Enabled);
        // The name announces the action the press performs, so a shown row reads as Hide.
        AutomationProperties.SetName(eye, (row.Shown ? PosAppStrings.DesignModeActHide : PosAppStrings.DesignModeActShow)
            + ": " + labelText);
        AutomationProperties.SetItemStatus(eye, row.Shown ? "shown" : "hidden");
        // A refusal reason takes precedence over the required hint; otherwise no tooltip.
        eye.ToolTip = row.Toggle.Refuse is not null ? Refuse(row.Toggle.Refuse!)
            : row.Required ? PosAppStrings.DesignModeFlagRequired : null;
        Square(eye, min);

        // The label takes whatever the row leaves between the toggle and the actions.
        var label = Ux.Text(labelText, "Garvora.Text.Body", null, false, true);
        label.VerticalAlignment = VerticalAlignment.Center;
        label.TextTrimming = TextTrimming.CharacterEllipsis;
        label.Margin = new Thickness(8, 0, 8, 0);

        var actions = new StackPanel
        {
            Orientation = System.Windows.Controls.Orientation.Horizontal,
            VerticalAlignment = VerticalAlignment.Center,
        };
        // Hidden rows get no actions, only the toggle.
        if (row.Shown)
        {
            // Vertical zones use up/down arrows; horizontal ones use previous/next arrows.
            actions.Children.Add(Step(row.Vertical ? "▲" : "◀",
                row.Vertical ? PosAppStrings.DesignModeActUp : PosAppStrings.DesignModeActPrev,
                $"pos-dm-row-up-{suffix}", row.Up, row.Id, min));
            actions.Children.Add(Step(row.Vertical ? "▼" : "▶",
                row.Vertical ? PosAppStrings.DesignModeActDown : PosAppStrings.DesignModeActNext,
                $"pos-dm-row-down-{suffix}", row.Down, row.Id, min));
            // The move button exists only when there are destination zones, and is enabled by
            // CanMove.
            if (row.Moves.Count > 0)
            {
                var move = Ux.Button("⇄", $"pos-dm-row-move-{suffix}", () =>
                {
                    // Pressing again on the same row closes its menu; opening it also closes any
                    // more menu.
                    _moveOpen = _moveOpen == row.Id ? null : row.Id;
                    _moreOpen = null;
                    Render();
                }, ButtonKind.Normal, row.CanMove);
                AutomationProperties.SetName(move, $"{PosAppStrings.DesignModeListOtherZone}: {labelText}");
                move.ToolTip = PosAppStrings.DesignModeListOtherZone;
                Square(move, min);
                actions.Children.Add(move);
            }
            if (row.HasLook)
            {
                var more = Ux.Button("⋯", $"pos-dm-row-more-{suffix}", () =>
                {
                    _moreOpen = _moreOpen == row.Id ? null : row.Id;
                    _moveOpen = null;
                    Render();
                }, ButtonKind.Quiet);
                AutomationProperties.SetName(more, $"{PosAppStrings.DesignModeMore}: {labelText}");
                more.ToolTip = PosAppStrings.DesignModeMore;
                Square(more, min);
                actions.Children.Add(more);
            }
        }
        // Uniform left spacing is applied after all action buttons are added.
        foreach (UIElement c in actions.Children)
            ((FrameworkElement)c).Margin = new Thickness(4, 0, 0, 0);

        // Two docked ends, not a grid — `Auto | * | Auto` gave the label a
        // zero-wide column on a wide window, so it dropped a line per
        // character. Here the label fills whatever the actions leave.
        var grid = new DockPanel { MinHeight = min, LastChildFill = true };
        // Order matters: with LastChildFill the label must be added last so it takes the remaining
        // width.
        DockPanel.SetDock(eye, Dock.Left);
        grid.Children.Add(eye);
        DockPanel.SetDock(actions, Dock.Right);
        grid.Children.Add(actions);
        grid.Children.Add(label);

        var block = new Border
        {
            Child = grid,
            Padding = new Thickness(4, 2, 4, 2),
            CornerRadius = new CornerRadius(8),
            BorderThickness = new Thickness(1),
        };
        block.SetResourceReference(Border.BackgroundProperty, "Pos.BgPanel");
        block.SetResourceReference(Border.BorderBrushProperty, "Pos.Divider");

        var stack = new StackPanel();
        stack.Children.Add(block);
        // Menus render under the bordered block inside the same wrapper, so they move with the
        // row.
        if (_moveOpen == row.Id) stack.Children.Add(MoveMenu(row, min));
        if (_moreOpen == row.Id) stack.Children.Add(MoreMenu(row, min));
        // The wrapper is not focusable, so tabbing lands on the row's buttons rather than the
        // container.
        var wrap = new UserControl { Content = stack, Focusable = false, IsTabStop = false, Margin = new Thickness(0, 2, 0, 2) };
        AutomationProperties.SetAutomationId(wrap, $"pos-dm-row-{suffix}");
        AutomationProperties.SetName(wrap, row.Shown
            ? $"{labelText} — {ZoneName(row.Zone)}"
            : $"{labelText} — {PosAppStrings.DesignModeListHidden(count)}");
        // Joins only the flags that apply, e.g. a shown required money row reads "shown required
        // money" and a plain hidden row reads "hidden".
        AutomationProperties.SetItemStatus(wrap, string.Join(" ",
            new[] { row.Shown ? "shown" : "hidden", row.Required ? "required" : null, row.Money ? "money" : null }
                .Where(x => x is not null)));
        return wrap;
    }

    /// <summary>
    /// Glyph-only step button; the tooltip shows the refusal reason when there is one, else the
    /// action name.
    /// </summary>
    private Button Step(string glyph, string name, string id, PosDesignStep step, string elementId, double min)
    {
        var b = Ux.Button(glyph, id, () => Act(step, elementId), ButtonKind.Quiet, step.Enabled);
        AutomationProperties.SetName(b, name);
        b.ToolTip = step.Refuse is not null ? Refuse(step.Refuse!) : name;
        Square(b, min);
        return b;
    }

    /// <summary>
    /// One button per destination zone, each applying that destination's step.
    /// </summary>
    private UIElement MoveMenu(PosWindowRow row, double min)
    {
        var panel = new WrapPanel { Margin = new Thickness(40, 4, 0, 6) };
        AutomationProperties.SetAutomationId(panel, "pos-dm-move-menu");
        foreach (var dest in row.Moves)
        {
            var b = Ux.Button(ZoneName(dest.Zone),
                $"pos-dm-move-to-{PosDesignEditRules.Kebab(dest.Zone)}",
                () =>
                {
                    // Clears the open menu before applying, so the next rebuild no longer shows
                    // it.
                    _moveOpen = null;
                    Act(dest.Step, row.Id);
                }, ButtonKind.Normal, dest.Step.Enabled);
            b.MinHeight = min;
            b.Margin = new Thickness(0, 0, 6, 6);
            if (dest.Step.Refuse is not null) b.ToolTip = Refuse(dest.Step.Refuse!);
            panel.Children.Add(b);
        }
        return panel;
    }

    /// <summary>
    /// Row extras: a size picker when the row offers sizes, then icon and label buttons.
    /// </summary>
    private UIElement MoreMenu(PosWindowRow row, double min)
    {
        var panel = new StackPanel { Margin = new Thickness(40, 4, 0, 6) };
        if (row.Sizes.Count > 0)
        {
            var sizes = new WrapPanel();
            foreach (var s in row.Sizes)
            {
                // Hub sizes: sm | md | lg | icon.
                var hub = s.Size switch
                {
                    "icon" => PosAppStrings.DesignModeSizeIcon,
                    "sm" => PosAppStrings.DesignModeSizeSm,
                    "lg" => PosAppStrings.DesignModeSizeLg,
                    _ => PosAppStrings.DesignModeSizeMd,
                };
                var b = Ux.Button((s.Current ? "● " : "") + hub,
                    $"pos-dm-size-{s.Size}",
                    () => Act(s.Step, row.Id),
                    s.Current ? ButtonKind.Primary : ButtonKind.Normal,
                    s.Step.Enabled || s.Current);
                b.MinHeight = min;
                b.Margin = new Thickness(0, 0, 6, 6);
                // Only the current size carries a status; the others get an empty string.
                AutomationProperties.SetItemStatus(b, s.Current ? "current" : "");
                if (s.Step.Refuse is not null) b.ToolTip = Refuse(s.Step.Refuse!);
                sizes.Children.Add(b);
            }
            panel.Children.Add(Ux.Caption(PosAppStrings.DesignModeActSize));
            panel.Children.Add(sizes);
        }
        var actions = new WrapPanel();
        var icon = Ux.Button(PosAppStrings.DesignModeActIcon, "pos-dm-act-icon", () =>
        {
            // Closes the menu before handing the element to the editor's icon flow.
            _moreOpen = null;
            _ed.OpenIcon(row.Id);
        }, ButtonKind.Normal, row.Icon.Enabled);
        icon.MinHeight = min;
        icon.Margin = new Thickness(0, 0, 6, 6);
        if (row.Icon.Refuse is not null) icon.ToolTip = Refuse(row.Icon.Refuse!);
        actions.Children.Add(icon);
        var label = Ux.Button(PosAppStrings.DesignModeActLabel, "pos-dm-act-label", () =>
        {
            // Same pattern for the label editor.
            _moreOpen = null;
            _ed.OpenLabel(row.Id);
        }, ButtonKind.Normal, row.Label.Enabled);
        label.MinHeight = min;
        label.Margin = new Thickness(0, 0, 6, 6);
        if (row.Label.Refuse is not null) label.ToolTip = Refuse(row.Label.Refuse!);
        actions.Children.Add(label);
        panel.Children.Add(actions);
        return panel;
    }

    /// <summary>
    /// Makes glyph buttons at least min by min with no padding, so each meets the touch-target
    /// size.
    /// </summary>
    private static void Square(Button b, double min)
    {
        b.MinWidth = min;
        b.MinHeight = min;
        b.Padding = new Thickness(0);
    }

    private void Act(PosDesignStep step, string id)
    {
        // A step with an op is applied; the moved flag is true only for "move" and "add", so an op
        // of "set" passes false.
        if (step.Op is JsonObject op)
        {
            // "move" and "add" already say on the route where they really
            // went; "set" never moves, so it keeps its place.
            _ed.Apply(op, id, moved: op["op"]?.GetValue<string>() is "move" or "add");
            return;
        }
        // With neither an op nor a refusal, the press does nothing.
        if (step.Refuse is not { } code) return;
        // The refusal text goes to the mode's overlay as a toast; if there is no view state, no
        // toast is shown.
        var state = PosDesignViewState.For(_mode);
        state?.Overlay.Toast(Refuse(code));
    }
}
