using System.Windows;
using System.Windows.Automation;

namespace Garvora.UI.Controls;

/// <summary>Sets the automation id UI tests find an element by.</summary>
public static class TestIdExtensions
{
    /// <summary>Gives <paramref name="element"/> the automation id (none for null) and returns it.</summary>
    public static T TestId<T>(this T element, string? id) where T : DependencyObject
    {
        if (id is not null) AutomationProperties.SetAutomationId(element, id);
        return element;
    }
}
