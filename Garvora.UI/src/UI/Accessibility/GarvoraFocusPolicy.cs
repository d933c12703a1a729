using System.Windows;
using System.Windows.Automation.Peers;
using System.Windows.Input;

namespace Garvora.UI.Accessibility;

/// <summary>Moving focus to something a screen reader must announce (an error, an explanation).</summary>
public static class GarvoraFocusPolicy
{
    /// <summary>
    /// Focuses <paramref name="element"/>, making it focusable (but not a tab stop) when it was not,
    /// scrolls it into view and tells UI Automation focus moved there.
    /// </summary>
    public static void Focus(FrameworkElement element)
    {
        if (!element.Focusable)
        {
            element.Focusable = true;
            KeyboardNavigation.SetIsTabStop(element, false);
        }
        Keyboard.Focus(element);
        element.BringIntoView();
        (UIElementAutomationPeer.FromElement(element) ?? UIElementAutomationPeer.CreatePeerForElement(element))
            ?.RaiseAutomationEvent(AutomationEvents.AutomationFocusChanged);
    }
}
