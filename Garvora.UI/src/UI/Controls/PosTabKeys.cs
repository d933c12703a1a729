using System.Windows;
using System.Windows.Input;

namespace Garvora.UI.Controls;

/// <summary>Arrow-key movement across a row of tabs, as in a tab strip.</summary>
public static class PosTabKeys
{
    private static readonly DependencyProperty TabsProperty = DependencyProperty.RegisterAttached(
        "Tabs", typeof(IReadOnlyList<FrameworkElement>), typeof(PosTabKeys));

    /// <summary>
    /// Left/Right (and Home/End) inside <paramref name="bar"/> move focus across
    /// <paramref name="tabs"/>, wrapping at the ends. Calling again replaces the tab list.
    /// </summary>
    public static void WatchTabBar(UIElement bar, IEnumerable<FrameworkElement> tabs)
    {
        var first = bar.GetValue(TabsProperty) is null;
        bar.SetValue(TabsProperty, tabs.Where(t => t.Focusable).ToList());
        if (first) bar.PreviewKeyDown += OnKey;
    }

    private static void OnKey(object sender, KeyEventArgs e)
    {
        if (sender is not UIElement bar || bar.GetValue(TabsProperty) is not IReadOnlyList<FrameworkElement> { Count: > 0 } tabs) return;
        var at = -1;
        for (var i = 0; i < tabs.Count; i++)
        {
            if (tabs[i].IsKeyboardFocusWithin) at = i;
        }
        if (at < 0) return;
        var next = e.Key switch
        {
            Key.Right => (at + 1) % tabs.Count,
            Key.Left => (at - 1 + tabs.Count) % tabs.Count,
            Key.Home => 0,
            Key.End => tabs.Count - 1,
            _ => -1,
        };
        if (next < 0) return;
        e.Handled = tabs[next].Focus();
    }
}
