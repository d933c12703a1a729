using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;

namespace Garvora.Auth.Social;

/// <summary>Which mouse drags scroll a list the way a finger does.</summary>
public enum MouseDragScroll
{
    /// <summary>None: only the wheel and the scroll bars scroll.</summary>
    Off,
    /// <summary>Drags that come from a touch screen (promoted to the mouse), so any list pans under the finger.</summary>
    Touch,
    /// <summary>Every mouse drag.</summary>
    Mouse,
}

/// <summary>
/// Drag-to-scroll for every <see cref="ScrollViewer"/> of the app: a press that moves more than
/// <see cref="Threshold"/> pans the list instead of clicking, and the click under it is swallowed.
/// Text fields, sliders and scroll bars keep their own drags.
/// </summary>
public static class DragScrolling
{
    public const double Threshold = 10;
    private static MouseDragScroll _mode;
    private static bool _installed;
    private static ScrollViewer? _viewer;
    private static Point _start;
    private static double _h0, _v0;
    private static bool _dragging;

    /// <summary>Which drags scroll; setting a mode other than Off installs the handlers once for the app.</summary>
    public static MouseDragScroll Mode
    {
        get => _mode;
        set
        {
            _mode = value;
            Log?.Invoke("drag scrolling: " + value);
            if (value == MouseDragScroll.Off || _installed) return;
            _installed = true;
            EventManager.RegisterClassHandler(typeof(ScrollViewer), UIElement.PreviewMouseLeftButtonDownEvent, new MouseButtonEventHandler(OnDown));
            EventManager.RegisterClassHandler(typeof(ScrollViewer), UIElement.PreviewMouseMoveEvent, new MouseEventHandler(OnMove));
            EventManager.RegisterClassHandler(typeof(ScrollViewer), UIElement.PreviewMouseLeftButtonUpEvent, new MouseButtonEventHandler(OnUp));
        }
    }

    /// <summary>Where drag scrolling reports what it does.</summary>
    public static Action<string>? Log { get; set; }

    private static void OnDown(object sender, MouseButtonEventArgs e)
    {
        // The press tunnels from the outer viewer in, so the innermost viewer under it is the last to take it.
        if (sender is not ScrollViewer sv || !Applies(e) || OwnsDrag(e.OriginalSource as DependencyObject, sv)) return;
        (_viewer, _start, _h0, _v0, _dragging) = (sv, e.GetPosition(sv), sv.HorizontalOffset, sv.VerticalOffset, false);
    }

    private static void OnMove(object sender, MouseEventArgs e)
    {
        if (!ReferenceEquals(sender, _viewer) || _viewer is not { } sv) return;
        if (e.LeftButton != MouseButtonState.Pressed) { _viewer = null; return; }
        var d = _start - e.GetPosition(sv);
        if (!_dragging)
        {
            if (Math.Abs(d.X) < Threshold && Math.Abs(d.Y) < Threshold) return;
            _dragging = sv.CaptureMouse();
            if (!_dragging) { _viewer = null; return; }
        }
        sv.ScrollToHorizontalOffset(_h0 + d.X);
        sv.ScrollToVerticalOffset(_v0 + d.Y);
        e.Handled = true;
    }

    private static void OnUp(object sender, MouseButtonEventArgs e)
    {
        if (!ReferenceEquals(sender, _viewer) || _viewer is not { } sv) return;
        _viewer = null;
        if (!_dragging) return;
        sv.ReleaseMouseCapture();
        e.Handled = true;
    }

    private static bool Applies(MouseEventArgs e) =>
        _mode == MouseDragScroll.Mouse || _mode == MouseDragScroll.Touch && e.StylusDevice is not null;

    private static bool OwnsDrag(DependencyObject? source, ScrollViewer sv)
    {
        for (var d = source; d is not null && !ReferenceEquals(d, sv); d = d is System.Windows.Media.Visual or System.Windows.Media.Media3D.Visual3D
                 ? System.Windows.Media.VisualTreeHelper.GetParent(d) : LogicalTreeHelper.GetParent(d))
            if (d is TextBoxBase or PasswordBox or Slider or ScrollBar or Thumb) return true;
        return false;
    }
}
