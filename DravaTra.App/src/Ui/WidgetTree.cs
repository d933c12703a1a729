using System.Windows;
using System.Windows.Controls;

namespace DravaTra.App.Ui;

/// <summary>Helpers for screens composed as element trees.</summary>
public static class WidgetTree
{
    /// <summary>An element that takes no room and shows nothing: the empty branch of a conditional part.</summary>
    public static FrameworkElement None() => new Border { Visibility = Visibility.Collapsed, Focusable = false };
}
