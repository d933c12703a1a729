using Garvora.Core.SupportDiag;

using Microsoft.Win32;

using System.Windows;
using System.Windows.Media;
using System.Windows.Threading;

namespace DravaTra.App.Ui;

/// <summary>
/// Wires the Core-side UI heartbeat and frame-rate probe to this host's main window: the
/// heartbeat closure holds the hosting <see cref="Dispatcher"/> Core references only abstractly,
/// and the foreground bit is recomputed from the window on every relevant change event.
/// </summary>
internal static class PosUiDiag
{
    private static DiagUiHeartbeat? _heartbeat;
    /// <summary>
    /// 1 while a frame probe runs and 0 otherwise, switched with Interlocked.
    /// </summary>
    private static int _probing;

    public static void Attach(Window? window)
    {
        // Only the first window that attaches gets the heartbeat. Later calls do nothing.
        if (window is null || !DiagJournal.Enabled || _heartbeat is not null) return;

        var dispatcher = window.Dispatcher;
        var heartbeat = new DiagUiHeartbeat(
            (period, tick) =>
            {
                // At Input priority the tick runs only when the dispatcher gets to input work, so
                // a busy UI thread delays the heartbeat.
                var t = new DispatcherTimer(period, DispatcherPriority.Input, OnHeartbeat, dispatcher);
                t.Start();
                // Disposing the returned handle stops the timer.
                return DiagUiHeartbeat.OnDispose(t.Stop);
                void OnHeartbeat(object? _, EventArgs __) => tick();
            });
        _heartbeat = heartbeat;

        void Recheck() => heartbeat.SetForeground(window.IsVisible && window.WindowState != WindowState.Minimized);
        window.StateChanged += OnStateChanged;
        window.IsVisibleChanged += OnVisibilityChanged;
        SystemEvents.PowerModeChanged += OnPower;
        window.Closed += OnClosed;
        // The change events fire only on a change, so the starting foreground state is set once
        // here.
        Recheck();
        return;

        void OnStateChanged(object? _, EventArgs __) => Recheck();
        void OnVisibilityChanged(object? _, DependencyPropertyChangedEventArgs __) => Recheck();

        // A suspend and the resume after it are noted in the journal, so the gap in the
        // heartbeat is not read as a hang.
        static void OnPower(object? _, PowerModeChangedEventArgs e)
        {
            if (e.Mode is PowerModes.Resume or PowerModes.Suspend)
                DiagJournal.NotifySleep();
        }

        // SystemEvents holds static subscribers until they are removed, so the handler is taken
        // off when the window closes.
        void OnClosed(object? _, EventArgs __) { SystemEvents.PowerModeChanged -= OnPower; heartbeat.Dispose(); }
    }

    /// <summary>
    /// Counts rendered frames on the hosting dispatcher for <paramref name="duration"/> and
    /// returns the tally, or null when diagnostics are off or another probe is still running.
    /// </summary>
    public static async Task<DiagFrameStats?> ProbeFramesAsync(Dispatcher dispatcher, TimeSpan duration, string why)
    {
        // Exchange returns the previous value, and 1 means another probe owns the flag. This
        // return sits outside the try, so the finally never clears a flag held by that other
        // probe.
        if (!DiagJournal.Enabled || Interlocked.Exchange(ref _probing, 1) == 1) return null;
        try
        {
            // The rendering subscription lives as long as the probe.
            EventHandler? handler = null;
            return await DiagFrameProbe.RunAsync(
                frame =>
                {
                    // The handler is kept so the stop callback removes the very delegate that was
                    // added.
                    handler = (_, _) => frame();
                    CompositionTarget.Rendering += handler;
                },
                _ =>
                {
                    var h = handler;
                    // Removal is marshalled to the dispatcher because the stop callback may run
                    // off the UI thread.
                    if (h is not null) dispatcher.Invoke(() => CompositionTarget.Rendering -= h);
                },
                duration,
                why);
        }
        catch (Exception e) when (e is TaskCanceledException or InvalidOperationException)
        {
            // A shutdown racing the probe: no verdict either way.
            return null;
        }
        finally
        {
            Volatile.Write(ref _probing, 0);
        }
    }
}
