using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using System.Windows.Threading;

namespace DravaTra.Controller;

/// <summary>A short message that floats over the bottom of the window for a moment and goes by itself (read out by screen readers).</summary>
public static class GarvoraToasts
{
    /// <summary>How long a toast stays.</summary>
    public static readonly TimeSpan Duration = TimeSpan.FromSeconds(2.5);

    private static Popup? _open;

    /// <summary>Shows <paramref name="text"/> over the bottom centre of <paramref name="anchor"/>'s window; a new toast replaces the one shown.</summary>
    public static void Show(FrameworkElement anchor, string text)
    {
        if (string.IsNullOrWhiteSpace(text)) return;
        var target = Window.GetWindow(anchor)?.Content as UIElement ?? anchor;
        if (_open is not null) _open.IsOpen = false;
        var label = new TextBlock { Text = text, TextWrapping = TextWrapping.Wrap, MaxWidth = 480, Foreground = Brushes.White };
        AutomationProperties.SetLiveSetting(label, AutomationLiveSetting.Polite);
        AutomationProperties.SetAutomationId(label, "garvora-toast");
        var popup = new Popup
        {
            PlacementTarget = target,
            Placement = PlacementMode.Center,
            AllowsTransparency = true,
            StaysOpen = true,
            IsHitTestVisible = false,
            Child = new Border
            {
                Background = new SolidColorBrush(Color.FromArgb(0xE6, 0x1F, 0x24, 0x30)),
                CornerRadius = new CornerRadius(10),
                Padding = new Thickness(16, 10, 16, 10),
                Child = label,
            },
        };
        popup.Opened += (_, _) =>
        {
            var height = (target as FrameworkElement)?.ActualHeight ?? 0;
            popup.VerticalOffset = height / 2 - 64;
        };
        _open = popup;
        popup.IsOpen = true;
        var timer = new DispatcherTimer(DispatcherPriority.Normal, anchor.Dispatcher) { Interval = Duration };
        timer.Tick += (_, _) =>
        {
            timer.Stop();
            popup.IsOpen = false;
            if (ReferenceEquals(_open, popup)) _open = null;
        };
        timer.Start();
    }
}
