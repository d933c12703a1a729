using System.Windows;
using System.Windows.Input;

namespace Garvora.UI.Theme;

/// <summary>
/// Marks an element that handles touch itself (pan, pinch, drag): an enclosing scroll viewer does
/// not start a touch pan from inside it and leaves its manipulation alone.
/// </summary>
public static class TouchScrolling
{
    public static readonly DependencyProperty OwnsTouchProperty = DependencyProperty.RegisterAttached(
        "OwnsTouch", typeof(bool), typeof(TouchScrolling), new FrameworkPropertyMetadata(false, OnOwnsTouch));

    public static void SetOwnsTouch(UIElement element, bool value) => element.SetValue(OwnsTouchProperty, value);

    private static void OnOwnsTouch(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        if (d is not UIElement el) return;
        // Manipulation goes to the nearest element that enables it, so the owner takes it before the
        // scroll viewer can.
        el.IsManipulationEnabled = (bool)e.NewValue;
        el.ManipulationStarting -= Refuse;
        if ((bool)e.NewValue) el.ManipulationStarting += Refuse;
    }

    // The enclosing scroll viewer pans through manipulation; cancelling it here leaves the raw touch
    // events (and the taps promoted to mouse clicks) to the owner.
    private static void Refuse(object? sender, ManipulationStartingEventArgs e)
    {
        e.Cancel();
        e.Handled = true;
    }
}
