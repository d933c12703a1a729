using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;

namespace DravaTra.App.Screens;

public static class PosCommandExplain
{
    // Wraps a command button so that its reason stays visible, even while the
    // button is disabled. Clicking the wrapper calls show.
    public static FrameworkElement Wrap(Button b, string why, Action show)
    {
        b.ToolTip = why;
        // Without this, a disabled button shows no tooltip.
        ToolTipService.SetShowOnDisabled(b, true);
        AutomationProperties.SetHelpText(b, why);
        // The transparent background makes the border hit-testable, so a press over the disabled
        // button reaches it.
        var grip = new Border { Background = System.Windows.Media.Brushes.Transparent };
        grip.Child = b;
        // The button's margin and alignment move to the wrapper, so the layout does not change.
        grip.Margin = b.Margin;
        grip.HorizontalAlignment = b.HorizontalAlignment;
        grip.VerticalAlignment = b.VerticalAlignment;
        grip.ToolTip = why;
        b.Margin = new Thickness(0);
        grip.MouseLeftButtonUp += (_, e) => { e.Handled = true; show(); };
        return grip;
    }
}
