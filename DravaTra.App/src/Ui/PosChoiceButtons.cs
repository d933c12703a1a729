/*
 * Builds point-of-sale choice groups: each public builder puts its buttons inside the wrapper from
 * Group, then gives every opening path the same OpenList closure. Those paths are click, touch
 * hold, Alt+Down and the button's Expand delegate. OpenList builds a fresh ContextMenu from the
 * spec's items each time and stores it in the wrapper's Tag. CloseList and the duplicate-open
 * guard both read that Tag. Because every path goes through OpenList, the enabled and write-gate
 * checks there apply to all of them.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using System.Windows.Input;
using DravaTra.Design.Session;
using DravaTra.Design.Texts;

namespace DravaTra.App.Ui;

// PRIMARY + MORE BUTTONS — the choice-group mechanics under one roof.
// Three shapes, all Role-styled:
//  • Split  → [primary-on-tap] + ▾: the primary acts on tap and may open the
//             list; the ▾ always opens it.
//  • Pinned → [pinned options…][more ▾]: the remaining options sit behind the
//             more button.
//  • Sheet  → the whole face opens a list.
// Automation: each button carries its own Id/Name and the group wraps it in the
// spec's group Id/Name; a split's ▾ is named by Texts.ChangeName(group).
// Keyboard: Alt+Down opens the list; a touch hold opens it too. A disabled or
// frozen group is fully dead.

internal static class PosChoiceButtons
{
    /// <summary>
    /// Floor for the width of arrow and more buttons. Each builder takes Math.Max with the spec's
    /// ArrowMinDip, so an ArrowMinDip of 24 gives 36 and one of 48 stays 48.
    /// </summary>
    internal const double MouseArrowDip = 36;
    /// <summary>
    /// Places the primary button and the arrow in two auto-sized columns. The primary callback runs
    /// first, and its true result asks for the list to open after its own action.
    /// </summary>
    public static System.Windows.Controls.UserControl Split(PosChoiceSpec s, PosChoiceTexts t,
        Func<bool> primary, Action<PosChoiceItem> pick)
    {
        var primaryButton = new Button { Content = s.CurrentLabel, IsEnabled = s.Enabled, HorizontalContentAlignment = System.Windows.HorizontalAlignment.Left };
        primaryButton.SetResourceReference(FrameworkElement.StyleProperty, Ux.RoleStyle(s.Accent ? ButtonKind.Primary : ButtonKind.Normal));
        primaryButton.MinHeight = s.MinHeight;
        AutomationProperties.SetAutomationId(primaryButton, s.CurrentTestId);
        AutomationProperties.SetName(primaryButton, t.CurrentName(s.GroupName, s.CurrentLabel));
        if (s.Accent) AutomationProperties.SetItemStatus(primaryButton, "accent");
        var more = new PosChoiceListButton
        {
            Content = "▾", IsEnabled = s.Enabled,
            ToolTip = t.ArrowTip,
            Padding = new Thickness(0),
        };
        more.SetResourceReference(FrameworkElement.StyleProperty, Ux.RoleStyle(s.Accent ? ButtonKind.Primary : ButtonKind.Normal));
        more.MinHeight = s.MinHeight;
        // With ArrowMinDip 20 the arrow is 36 wide; with 44 it is 44.
        more.MinWidth = Math.Max(s.ArrowMinDip, MouseArrowDip);
        more.Margin = new Thickness(2, 0, 0, 0);
        AutomationProperties.SetAutomationId(more, s.MoreTestId);
        AutomationProperties.SetName(more, t.ChangeName(s.GroupName));

        var row = new Grid { HorizontalAlignment = System.Windows.HorizontalAlignment.Left };
        row.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
        row.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
        Grid.SetColumn(more, 1);
        row.Children.Add(primaryButton);
        row.Children.Add(more);

        // The group must exist before the handlers below, because every closure passes it to
        // OpenList, which keeps the open menu in its Tag.
        var group = Group(s, row);
        more.Expand = () => OpenList(group, more, s, pick);
        more.Collapse = () => CloseList(group);
        more.Click += (_, _) => OpenList(group, more, s, pick);
        // The gate is checked here too, so primary() itself never runs on a disabled or frozen
        // screen, not just the list opening.
        primaryButton.Click += (_, _) => { if (!s.Enabled || PosWriteGate.Current.Frozen) return; if (primary()) OpenList(group, more, s, pick); };
        PosTouch.Hold(primaryButton, () => OpenList(group, more, s, pick), () => s.Enabled);
        WireAltDown(group, () => OpenList(group, more, s, pick), () => s.Enabled);
        return group;
    }
    /// <summary>
    /// One button is both the list trigger and the menu anchor. Its face shows the current label
    /// followed by the arrow.
    /// </summary>
    public static System.Windows.Controls.UserControl Sheet(PosChoiceSpec s, PosChoiceTexts t,
        Action<PosChoiceItem> pick)
    {
        var button = new PosChoiceListButton
        {
            Content = s.CurrentLabel + "  ▾", IsEnabled = s.Enabled,
            ToolTip = t.ArrowTip,
            HorizontalAlignment = System.Windows.HorizontalAlignment.Left,
        };
        button.SetResourceReference(FrameworkElement.StyleProperty, Ux.RoleStyle(s.Accent ? ButtonKind.Primary : ButtonKind.Normal));
        button.MinHeight = s.MinHeight;
        // Doubles ArrowMinDip because this face carries the label as well; 24 gives 48, while 10
        // gives 20 and is lifted to 36.
        button.MinWidth = Math.Max(s.ArrowMinDip * 2, MouseArrowDip);
        AutomationProperties.SetAutomationId(button, s.CurrentTestId);
        AutomationProperties.SetName(button, t.CurrentName(s.GroupName, s.CurrentLabel));
        if (s.Accent) AutomationProperties.SetItemStatus(button, "accent");
        var group = Group(s, button);
        button.Expand = () => OpenList(group, button, s, pick);
        button.Collapse = () => CloseList(group);
        button.Click += (_, _) => OpenList(group, button, s, pick);
        PosTouch.Hold(button, () => OpenList(group, button, s, pick), () => s.Enabled);
        WireAltDown(group, () => OpenList(group, button, s, pick), () => s.Enabled);
        return group;
    }
    /// <summary>
    /// Caller-built pinned elements go first, in their given order, and the more button is appended
    /// last.
    /// </summary>
    public static System.Windows.Controls.UserControl Pinned(PosChoiceSpec s, PosChoiceTexts t,
        IReadOnlyList<UIElement> pinned, string? moreLabel, Action<PosChoiceItem> pick)
    {
        var row = new StackPanel { Orientation = System.Windows.Controls.Orientation.Horizontal };
        foreach (var p in pinned) row.Children.Add(p);
        var group = Group(s, row);
        // With no items there is no more button and nothing is wired. The group then holds only
        // the pinned elements, and Alt+Down does nothing.
        if (s.Items.Count == 0) return group;
        // A non-null moreLabel marks a selected option that sits behind the more button. It is
        // shown on the face, styled Tonal unless Accent wins, and flagged as selected.
        var baseLabel = moreLabel ?? t.More;
        var more = new PosChoiceListButton
        {
            Content = baseLabel + "  ▾", IsEnabled = s.Enabled, ToolTip = t.ArrowTip,
            Margin = new Thickness(2, 0, 0, 0),
        };
        more.SetResourceReference(FrameworkElement.StyleProperty, Ux.RoleStyle(s.Accent ? ButtonKind.Primary : (moreLabel != null ? ButtonKind.Tonal : ButtonKind.Normal)));
        more.MinHeight = s.MinHeight;
        more.MinWidth = Math.Max(s.ArrowMinDip, MouseArrowDip);
        AutomationProperties.SetAutomationId(more, s.MoreTestId);
        var moreName = PosChoiceTexts.Fill(t.MoreName, "group", s.GroupName);
        // With moreLabel set, the name joins the filled MoreName text to CurrentName for that
        // label with an em dash.
        AutomationProperties.SetName(more, moreLabel == null ? moreName : moreName + " — " + t.CurrentName(s.GroupName, moreLabel));
        if (moreLabel != null) AutomationProperties.SetItemStatus(more, s.Accent ? "selected;accent" : "selected");
        row.Children.Add(more);
        more.Expand = () => OpenList(group, more, s, pick);
        more.Collapse = () => CloseList(group);
        more.Click += (_, _) => OpenList(group, more, s, pick);
        PosTouch.Hold(more, () => OpenList(group, more, s, pick), () => s.Enabled);
        WireAltDown(group, () => OpenList(group, more, s, pick), () => s.Enabled);
        return group;
    }
    /// <summary>
    /// Builds a label plus an undo button with fixed automation ids, outside the spec-driven
    /// groups. The undo callback runs on click with no enabled or write-gate check.
    /// </summary>
    public static FrameworkElement AutoMark(PosChoiceTexts t, string groupName, string value, double minHeight, Action undo)
    {
        var text = new System.Windows.Controls.TextBlock { Text = t.AutoMark, VerticalAlignment = System.Windows.VerticalAlignment.Center, Margin = new Thickness(6, 0, 6, 0) };
        var undoButton = new Button { Content = "↩ " + t.AutoUndo, MinHeight = minHeight, MinWidth = Math.Max(minHeight, MouseArrowDip) };
        undoButton.SetResourceReference(FrameworkElement.StyleProperty, Ux.RoleStyle(ButtonKind.Normal));
        AutomationProperties.SetAutomationId(undoButton, "pos-order-type-auto-undo");
        var value_name = PosChoiceTexts.Fill(t.AutoMarkName, "value", value);
        AutomationProperties.SetName(undoButton, $"{t.AutoUndo}: {value_name} ({groupName})");
        undoButton.Click += (_, _) => undo();
        var row = new StackPanel
        {
            Orientation = System.Windows.Controls.Orientation.Horizontal,
            Margin = new Thickness(4, 2, 4, 2),
            HorizontalAlignment = System.Windows.HorizontalAlignment.Left,
        };
        row.Children.Add(text);
        row.Children.Add(undoButton);
        // The wrapper is neither focusable nor a tab stop, so keyboard focus lands on the undo
        // button only.
        var whole = new UserControl { Content = row, IsTabStop = false };
        whole.Focusable = false;
        whole.ToolTip = value_name;
        AutomationProperties.SetAutomationId(whole, "pos-order-type-auto-mark");
        AutomationProperties.SetName(whole, value_name);
        return whole;
    }
    /// <summary>
    /// Shared non-focusable wrapper, so Tab goes straight to the inner buttons. Its Tag is later
    /// used by OpenList and CloseList to track the open menu.
    /// </summary>
    static System.Windows.Controls.UserControl Group(PosChoiceSpec s, UIElement content)
    {
        var group = new System.Windows.Controls.UserControl { Content = content, IsTabStop = false };
        group.Focusable = false;
        group.Margin = new Thickness(4, 2, 4, 2);
        group.HorizontalAlignment = System.Windows.HorizontalAlignment.Left;
        AutomationProperties.SetAutomationId(group, s.GroupTestId);
        AutomationProperties.SetName(group, s.GroupName);
        return group;
    }
    /// <summary>
    /// Listens on the group's PreviewKeyDown, so the key is seen while focus is on any child
    /// button, before that child handles it.
    /// </summary>
    static void WireAltDown(UIElement group, Action open, Func<bool> enabled) =>
        group.PreviewKeyDown += (_, e) =>
        {
            // With Alt held, WPF reports Down as Key.System, and the real key is in SystemKey.
            if (e.Key != Key.System || e.SystemKey != Key.Down || (Keyboard.Modifiers & ModifierKeys.Alt) == 0) return;
            if (!enabled() || PosWriteGate.Current.Frozen) return; // disabled = fully dead
            // Marks the key handled only when the list will actually open; otherwise Alt+Down
            // keeps its normal routing.
            e.Handled = true;
            open();
        };
    /// <summary>
    /// Closes only the menu recorded in the group's Tag. The Closed handler in OpenList then clears
    /// that Tag.
    /// </summary>
    static void CloseList(FrameworkElement group)
    {
        if (group.Tag is System.Windows.Controls.ContextMenu open && open.IsOpen) open.IsOpen = false;
    }
    static void OpenList(FrameworkElement group, PosChoiceListButton anchor, PosChoiceSpec s, Action<PosChoiceItem> pick)
    {
        // Every opening path passes through here, so this check alone makes a disabled or frozen
        // group ignore clicks, holds, keys and Expand.
        if (!s.Enabled || PosWriteGate.Current.Frozen) return; // read-only screen: dead controls
        // Stops a second menu while one is showing, for example when a touch hold and a click
        // arrive together.
        if (group.Tag is System.Windows.Controls.ContextMenu open && open.IsOpen) return;
        var menu = new System.Windows.Controls.ContextMenu
        {
            PlacementTarget = group,
            Placement = System.Windows.Controls.Primitives.PlacementMode.Bottom,
            MinWidth = Math.Max(group.ActualWidth, 160),
        };
        AutomationProperties.SetAutomationId(menu, s.ListTestId);
        AutomationProperties.SetName(menu, s.GroupName);
        foreach (var item in s.Items)
        {
            // Rows are rebuilt from s.Items on every open, so each opening shows the items as they
            // are at that moment.
            var line = new MenuItem { Header = item.Label, IsCheckable = false, IsChecked = item.Selected, IsEnabled = item.Enabled, MinHeight = s.MinHeight };
            line.VerticalContentAlignment = System.Windows.VerticalAlignment.Center;
            // Status flags the selected row.
            if (item.TestId != null) AutomationProperties.SetAutomationId(line, item.TestId);
            AutomationProperties.SetName(line, item.Label);
            if (item.Selected) AutomationProperties.SetItemStatus(line, "selected");
            var picked = item;
            line.Click += (_, _) => pick(picked);
            menu.Items.Add(line);
        }
        menu.Opened += (_, _) => anchor.Expanded = true;
        // Clears Tag only if it still points to this menu, so a menu stored later is not erased by
        // an older one closing.
        menu.Closed += (_, _) => { anchor.Expanded = false; if (ReferenceEquals(group.Tag, menu)) group.Tag = null; };
        // Tag is stored before opening, so the guard above and CloseList already see this menu
        // while it is open.
        group.Tag = menu;
        menu.IsOpen = true;
    }
}
