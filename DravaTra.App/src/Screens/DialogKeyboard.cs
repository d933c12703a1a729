using System.Windows;
using System.Windows.Input;
using System.Windows.Media;

namespace DravaTra.App.Screens;

/// <summary>Keyboard facts the card dialogs read while a scanner types into them.</summary>
internal static class DialogKeyboard
{
    /// <summary>The key a scanner sends after a code: Enter or Tab.</summary>
    public static bool IsScanBoundary(Key key) => key is Key.Enter or Key.Return or Key.Tab;

    /// <summary>Whether <paramref name="element"/> sits inside <paramref name="ancestor"/> (visual or logical tree).</summary>
    public static bool IsDescendant(DependencyObject? ancestor, DependencyObject? element)
    {
        for (var node = element; node is not null; node = (node is Visual ? VisualTreeHelper.GetParent(node) : null) ?? LogicalTreeHelper.GetParent(node))
            if (ReferenceEquals(node, ancestor)) return true;
        return false;
    }
}
