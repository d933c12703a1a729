using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;

namespace DravaTra.App.Ui;

/// <summary>
/// Touch behaviour for the Windows touch terminal.
///
/// Design rule: the terminal may touch almost anything. Nothing that destroys work without an
/// explicit, deliberate confirmation is reachable by an accidental touch.
/// </summary>
internal static class PosTouch
{
    /// <summary>Touches that wander further than this are a scroll, not a hold.</summary>
    internal const double HoldSlop = 12;

    /// <summary>
    /// Both the touch timer and the mouse timer in LongPress use this delay.
    /// </summary>
    internal static readonly TimeSpan HoldDelay = TimeSpan.FromMilliseconds(550);

    // ---------- flicks & inertia: OFF ----------
    //
    // Stylus flicks make a list keep sliding after the finger lifts, and the manipulation
    // boundary feedback is the rubber-band bounce when a list hits its end. Both default to on,
    // so the window switches them off, and every ScrollViewer gets its panning mode once loaded.
    public static readonly DependencyProperty HoldOffProperty = DependencyProperty.RegisterAttached(
        "HoldOff", typeof(bool), typeof(PosTouch), new PropertyMetadata(false));

    /// <summary>
    /// Marks a button already wired by Hold. A second Hold call on the same button adds nothing,
    /// and its onHold is never called.
    /// </summary>
    private static readonly DependencyProperty HoldWiredProperty = DependencyProperty.RegisterAttached(
        "HoldWired", typeof(bool), typeof(PosTouch), new PropertyMetadata(false));

    public static void Install(Window window)
    {
        Stylus.SetIsFlicksEnabled(window, false);
        window.ManipulationBoundaryFeedback += static (_, e) => e.Handled = true;
        InstallPanning();
    }

    // ---------- panning ----------

    private static bool _panningInstalled;

    /// <summary>
    /// Installs the class handler for every ScrollViewer.Loaded, at most once. Idempotent so
    /// the target Windows need no coordination about which of them installs it first.
    /// </summary>
    private static void InstallPanning()
    {
        if (_panningInstalled) return;
        _panningInstalled = true;
        EventManager.RegisterClassHandler(typeof(ScrollViewer), FrameworkElement.LoadedEvent,
            new RoutedEventHandler(static (s, _) => { if (s is ScrollViewer sv) Pan(sv); }));
    }

    /// <summary>Sets the panning mode of a loaded ScrollViewer from its scroll bars.</summary>
    public static void Pan(ScrollViewer sv)
    {
        if (sv.TemplatedParent is TextBoxBase) return; // a template part; the text box relies on its own handling
        // Only a viewer whose PanningMode still has its default value gets one here. A value from
        // markup, a style or an initializer, as in MenuScroll, is kept.
        if (DependencyPropertyHelper.GetValueSource(sv, ScrollViewer.PanningModeProperty).BaseValueSource
            != BaseValueSource.Default) return;
        bool v = sv.VerticalScrollBarVisibility != ScrollBarVisibility.Disabled;
        bool h = sv.HorizontalScrollBarVisibility != ScrollBarVisibility.Disabled;
        // Pannable in the directions the scroll bars allow; None when neither scrolls.
        sv.PanningMode = v
            ? (h ? PanningMode.HorizontalFirst : PanningMode.VerticalOnly)
            : (h ? PanningMode.HorizontalOnly : PanningMode.None);
        // Flicks are switched off only where panning is on. A viewer left at None keeps the
        // default.
        if (sv.PanningMode != PanningMode.None) Stylus.SetIsFlicksEnabled(sv, false);
    }

    /// <summary>The menu's products list: vertically pannable under touch, without flicks or press-and-hold.</summary>
    public static ScrollViewer MenuScroll(UIElement content)
    {
        // PanningMode is set here, so its value source is no longer Default, and the Loaded class
        // handler's Pan leaves this viewer alone.
        var sv = new ScrollViewer
        {
            Content = content,
            VerticalScrollBarVisibility = ScrollBarVisibility.Auto,
            HorizontalScrollBarVisibility = ScrollBarVisibility.Disabled,
            PanningMode = PanningMode.VerticalOnly,
        };
        Stylus.SetIsFlicksEnabled(sv, false);
        // This stops the stylus press-and-hold gesture from competing with LongPress on the same
        // list.
        Stylus.SetIsPressAndHoldEnabled(sv, false);
        return sv;
    }

    public static void SetHoldOff(UIElement element, bool value) => element.SetValue(HoldOffProperty, value);

    public static bool GetHoldOff(UIElement element) => (bool)element.GetValue(HoldOffProperty);

    /// <summary>
    /// Makes a button respond to a firm hold besides its normal click: a right-button click, a
    /// long press (see <see cref="LongPress"/>) or the context-menu key (Apps, Shift+F10).
    ///
    /// MouseRightButtonUp is raised on mouse-up rather than press, so dragging off the button
    /// first cancels it the same way releasing an ordinary click does.
    /// </summary>
    public static void Hold(ButtonBase target, Action onHold, Func<bool>? enabled = null)
    {
        if ((bool)target.GetValue(HoldWiredProperty)) return;
        target.SetValue(HoldWiredProperty, true);
        // LongPress owns the touch hold; the stylus press-and-hold would raise a second one as a
        // right click on lift.
        Stylus.SetIsPressAndHoldEnabled(target, false);

        // With no enabled callback, the hold is always allowed.
        bool HoldAllowed() => enabled?.Invoke() ?? true;

        target.MouseRightButtonUp += (_, e) =>
        {
            if (!HoldAllowed()) return;
            // Marking the right-button up handled stops it routing on once it has become the hold.
            e.Handled = true;
            onHold();
        };

        // A press means intent: read this touch as the hold only if the button is armed right
        // now, so a false condition turns the gesture back into the click the press alone means.
        target.PreviewTouchDown += delegate { SetHoldOff(target, !HoldAllowed()); };

        target.PreviewMouseLeftButtonDown += delegate { SetHoldOff(target, !HoldAllowed()); };

        // LongPress must be wired after the two press handlers above. Handlers on one element run
        // in the order they were added, so HoldOff is already updated for this press when
        // LongPress reads it.
        LongPress(target, onHold);

        target.PreviewKeyDown += (_, e) =>
        {
            // Shift+F10 arrives as Key.System with F10 in SystemKey. The modifiers must be exactly
            // Shift.
            if (e.Key != Key.Apps && !(e.Key == Key.System && e.SystemKey == Key.F10 && Keyboard.Modifiers == ModifierKeys.Shift))
                return;
            if (!HoldAllowed()) return;
            e.Handled = true;
            onHold();
        };
    }

    /// <summary>
    /// Removes the MouseLeftButtonUp WPF derived from a direct touch on a Button.
    /// One-shot, armed by a fired hold in <see cref="LongPress"/>.
    /// </summary>
    /// <remarks>
    /// Only a left-button PreviewMouseUp is cancelled. Any fresh press after it (MouseDown,
    /// TouchDown, Stylus down) disarms instead, so an unconsumed up can never swallow a later,
    /// unrelated click.
    /// </remarks>
    internal static void SwallowNextLeftUp()
    {
        if (_swallow is not null) return; // never arm over a pending swallow
        _swallow = (_, e) =>
        {
            var input = e.StagingItem.Input;
            if (input.RoutedEvent == Mouse.PreviewMouseUpEvent
                && input is MouseButtonEventArgs { ChangedButton: MouseButton.Left })
            {
                // Cancelling the up means the button never sees the release that would also click
                // it after the hold.
                e.Cancel();
                Unswallow();
            }
            else if (input.RoutedEvent == Mouse.PreviewMouseDownEvent
                     || input.RoutedEvent == UIElement.PreviewTouchDownEvent
                     || input.RoutedEvent == Stylus.PreviewStylusDownEvent)
            {
                // A new press disarms without cancelling anything, so the swallow never outlives
                // the gesture that armed it.
                Unswallow();
            }
        };
        // PreProcessInput sees every input event in the application before it is routed, whatever
        // element it targets.
        InputManager.Current.PreProcessInput += _swallow;
    }

    private static void Unswallow()
    {
        if (_swallow is null) return;
        InputManager.Current.PreProcessInput -= _swallow;
        _swallow = null;
    }

    /// <summary>The pending one-shot of <see cref="SwallowNextLeftUp"/>, or null.</summary>
    private static PreProcessInputEventHandler? _swallow;

    /// <summary>
    /// The search starts at the parent and returns the nearest ScrollViewer ancestor, or null when
    /// there is none.
    /// </summary>
    private static ScrollViewer? FindScroll(DependencyObject from)
    {
        for (var d = VisualTreeHelper.GetParent(from); d is not null; d = VisualTreeHelper.GetParent(d))
            if (d is ScrollViewer sv) return sv;
        return null;
    }

    /// <summary>
    /// Fires onHold after a still touch or a held primary mouse button lasting
    /// <see cref="HoldDelay"/>. A touch or press that wanders beyond <see cref="HoldSlop"/>, or
    /// a scroll of the enclosing ScrollViewer, cancels the hold and stays an ordinary gesture.
    /// </summary>
    public static void LongPress(ButtonBase target, Action onHold)
    {
        // State shared by every handler below. Each button tracks only one gesture at a time,
        // touch or mouse.
        DispatcherTimer? timer = null;
        TouchDevice? device = null;
        bool mouse = false;
        Point start = default;
        ScrollViewer? scroll = null;
        double startOffset = 0;

        void Reset()
        {
            // The timer is stopped before it is dropped, so no tick from an abandoned gesture can
            // fire.
            timer?.Stop();
            timer = null;
            device = null;
            mouse = false;
        }

        bool Wandered(Point now)
            => Math.Abs(now.X - start.X) > HoldSlop || Math.Abs(now.Y - start.Y) > HoldSlop;

        void Arm(EventHandler? tick)
        {
            scroll = FindScroll(target);
            // Only the vertical offset is recorded. Panning treats more than 1 pixel of movement
            // from it as a scroll, and horizontal scrolling is not detected.
            startOffset = scroll?.VerticalOffset ?? 0;
            timer = new DispatcherTimer(DispatcherPriority.Input, target.Dispatcher) { Interval = HoldDelay };
            timer.Tick += tick;
            timer.Start();
        }

        // The enclosing list moved under the finger: the gesture is a scroll.
        bool Panning() =>
            scroll is not null && Math.Abs(scroll.VerticalOffset - startOffset) > 1;

        void Fire()
        {
            // Releasing capture ends the button's pressed state, so the coming release is not a
            // click.
            if (target.IsMouseCaptured) target.ReleaseMouseCapture();
            // The swallow is armed before onHold runs, so the release that follows the hold cannot
            // reach the button.
            SwallowNextLeftUp();
            onHold();
        }

        target.PreviewTouchDown += delegate(object? __, TouchEventArgs e)
        {
            // A new touch throws away any timer left from an earlier gesture.
            Reset();
            if (GetHoldOff(target)) return;
            device = e.TouchDevice;
            start = e.GetTouchPoint(target).Position;
            Arm(OnTick);
        };

        void OnTick(object? _, EventArgs __)
        {
            var held = device; // Reset clears the field
            Reset();
            // The hold is dropped if the finger has lifted or the button has been hidden while the
            // timer ran.
            if (held is null || !held.IsActive || !target.IsVisible) return;
            if (Wandered(held.GetTouchPoint(target).Position) || Panning()) return;
            Fire();
        }

        target.PreviewTouchMove += delegate(object? __, TouchEventArgs e)
        {
            // Only the touch that armed the timer counts. A second finger is ignored.
            if (device is null || e.TouchDevice != device) return;
            if (Wandered(e.GetTouchPoint(target).Position)) Reset();
        };

        target.PreviewTouchUp += delegate(object? __, TouchEventArgs e)
        {
            // Lifting before HoldDelay cancels the hold, and the touch stays an ordinary tap.
            if (e.TouchDevice == device) Reset();
        };

        target.PreviewMouseLeftButtonDown += delegate(object? __, MouseButtonEventArgs e)
        {
            if (e.StylusDevice is not null) return; // the touch's mouse emulation; the touch state owns the hold
            Reset();
            if (GetHoldOff(target)) return;
            mouse = true;
            start = e.GetPosition(target);
            Arm(OnMouseTick);
        };

        void OnMouseTick(object? _, EventArgs __)
        {
            bool armed = mouse;
            Reset();
            // The left button must still be down when the timer fires.
            if (!armed || !target.IsVisible || Mouse.LeftButton != MouseButtonState.Pressed) return;
            // IsPressed turns false while the captured pointer is outside the button, so dragging
            // off cancels the hold.
            if (!target.IsPressed) return;
            if (Wandered(Mouse.GetPosition(target)) || Panning()) return;
            Fire();
        }

        target.PreviewMouseMove += delegate(object? __, MouseEventArgs e)
        {
            // Mouse moves promoted from a stylus or touch are ignored, since the touch handlers
            // own that gesture.
            if (mouse && e.StylusDevice is null && Wandered(e.GetPosition(target))) Reset();
        };

        target.PreviewMouseLeftButtonUp += delegate(object? __, MouseButtonEventArgs e)
        {
            if (mouse && e.StylusDevice is null) Reset();
        };

        // Losing capture ends the press.
        target.LostMouseCapture += delegate(object? __, MouseEventArgs ___)
        {
            if (mouse) Reset();
        };

        // The timer is stopped so it never fires for a button that has left the tree.
        target.Unloaded += delegate { Reset(); };
    }
} // class PosTouch
