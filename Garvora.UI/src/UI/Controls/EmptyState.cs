/*
 * A centred, muted, wrapping line of text for an empty list or area. It is kept out of focus and
 * the tab order.
 */
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;

namespace Garvora.UI.Controls;

/// <summary>A muted, centred line saying a list or area has nothing to show.</summary>
public sealed class EmptyState : ContentControl
{
    private readonly TextBlock _text = new() { TextWrapping = TextWrapping.Wrap, TextAlignment = TextAlignment.Center };

    public EmptyState()
    {
        _text.SetResourceReference(StyleProperty, "Garvora.Text.Muted");
        Content = _text;
        Margin = new Thickness(16, 32, 16, 32);
        HorizontalContentAlignment = HorizontalAlignment.Center;
        Focusable = false;
        IsTabStop = false;
    }

    public string Title
    {
        get => _text.Text;
        set
        {
            _text.Text = value;
            // The text doubles as the accessible name, so screen readers announce the same words.
            AutomationProperties.SetName(this, value);
        }
    }
}
