using System.Windows;

namespace DravaTra.App.Ui;

/// <summary>Binding a property to a theme resource where a view is built.</summary>
public static class ViewResourceExtensions
{
    /// <summary>Points <paramref name="property"/> at the resource <paramref name="key"/> (following theme switches) and returns the element.</summary>
    public static T WithResource<T>(this T element, DependencyProperty property, object key) where T : FrameworkElement
    {
        element.SetResourceReference(property, key);
        return element;
    }
}
