using System;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using System.Windows.Threading;
using DravaTra.App.Screens;
using DravaTra.App.Ui;
using DravaTra.Icons;
using Garvora.UI.Theme;

namespace DravaTra.App.Design.Save;

// The save-confirm sheets' shared look: the footer is a right-aligned wrap (never an equal-width
// grid: a one-button sheet stretched the button across the sheet), buttons carry their glyph beside
// their words, and a risky action takes a second press. Shared so a future decision sheet inherits
// the standard.
internal static class PosDesignSheetKit
{
    // The sheet's action row, a wrap, right-aligned so a one-button sheet does not stretch the
    // button across the sheet.
    public static UIElement Footer(params UIElement[] buttons)
    {
        var panel = new WrapPanel { HorizontalAlignment = HorizontalAlignment.Right };
        foreach (var button in buttons)
        {
            // Null entries are skipped, so a caller can pass a button that only some sheets have.
            if (button is null)
                continue;
            // Left and vertical gaps keep wrapped buttons apart. An element that is not a
            // FrameworkElement keeps its own spacing.
            if (button is FrameworkElement element)
                element.Margin = new Thickness(8, 4, 0, 4);
            panel.Children.Add(button);
        }
        return panel;
    }

    // Focus the sheet's face on open, the first field or the Save that works now, once the sheet
    // has loaded, and only while the sheet still holds the focus.
    public static void FocusOnOpen(FrameworkElement sheet, UIElement? target) =>
        sheet.Loaded += (_, _) =>
            sheet.Dispatcher.BeginInvoke(DispatcherPriority.Background, () =>
            {
                // The callback runs after layout at Background priority, so the sheet may already
                // be unloaded. Focus moves only while the sheet holds the keyboard, and never to a
                // missing, hidden or disabled target.
                if (sheet.IsLoaded && sheet.IsKeyboardFocusWithin
                    && target is { IsVisible: true, IsEnabled: true })
                    target.Focus();
            });

    // Put the glyph-only icon left of the button's own words, which wrap.
    public static T Icon<T>(T control, PosIconName name) where T : ContentControl
    {
        // Only plain string content gets the icon. Any other content is returned unchanged.
        if (control.Content is not string words)
            return control;
        var text = new TextBlock
        {
            Text = words,
            TextWrapping = TextWrapping.Wrap,
            VerticalAlignment = VerticalAlignment.Center,
        };
        var glyph = PosActionIcon.Glyph(name, text);
        var panel = new DockPanel();
        // The text is added last, so it fills the width left of the glyph and wraps there.
        DockPanel.SetDock(glyph, Dock.Left);
        panel.Children.Add(glyph);
        panel.Children.Add(text);
        control.Content = panel;
        return control;
    }

    // Change a button's words, inside its icon layout when it has one, and its automation name.
    public static void SetLabel(Button b, string label)
    {
        // This matches the two-child layout that Icon builds. Any other content is replaced
        // outright, which drops an icon.
        if (b.Content is Panel { Children.Count: 2 } panel && panel.Children[1] is TextBlock text)
            text.Text = label;
        else
            b.Content = label;
        AutomationProperties.SetName(b, label);
    }

    // A button that arms on the first press, showing the confirm words in the danger style, and
    // runs the action on the second.
    public static Button TwoStep(string label, string confirm, string testId, Action run, ButtonKind kind = ButtonKind.Danger)
    {
        var armed = false;
        // The click handler needs the button itself. The button is assigned before any press can
        // happen.
        Button b = null!;
        b = Ux.Button(label, Ux.Id(testId), () =>
        {
            // The button is never disarmed here, so every later press runs the action.
            if (armed)
            {
                run();
                return;
            }
            armed = true;
            SetLabel(b, confirm);
            // Arming always switches to the danger style, whatever kind the button started with.
            b.SetResourceReference(FrameworkElement.StyleProperty, Ux.RoleStyle(ButtonKind.Danger));
            GarvoraTheme.TouchTarget(b, "Pos.Size.Critical", false);
            AutomationProperties.SetItemStatus(b, "armed");
        }, kind, true);
        GarvoraTheme.TouchTarget(b, "Pos.Size.Target", false);
        return b;
    }
}
