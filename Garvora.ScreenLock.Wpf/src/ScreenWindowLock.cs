/*
 * Applies a ScreenWindowPlan to one WPF window, covering fullscreen, topmost, a keep-awake hold,
 * automatic refocus and a close guard. Apply compares each new plan with the stored previous one
 * and changes only what differs. The Deactivated, Closing and SessionEnding handlers read that
 * stored plan later. A background dispatcher timer delays each refocus attempt by 400 ms. Dispose
 * unhooks the handlers and releases the awake hold but leaves the window's style as it is.
 */
using System;
using System.Linq;
using System.Runtime.Versioning;
using System.Windows;
using System.Windows.Threading;
using Garvora.Core.ScreenLock;
using Garvora.Platform.Power;

namespace Garvora.ScreenLock.Wpf;

/// <summary>
/// Egy ablak kepernyolevarto viselkedese a lock-plan szerint: teljes kepernyo, topmost,
/// ebren tartas, visszafokuszalas es bezaras-vedelem.
/// </summary>
[SupportedOSPlatform("windows")]
public sealed class ScreenWindowLock : IDisposable
{
    readonly Window _w;
    readonly string _awakeHolder;
    readonly DispatcherTimer _refocus;
    ScreenWindowPlan? _plan;
    IDisposable? _awake;
    bool _sessionEnding;
    (WindowStyle Style, ResizeMode Resize, WindowState State)? _before;

    public ScreenWindowLock(Window w, string awakeHolder)
    {
        _w = w;
        _awakeHolder = awakeHolder;
        _refocus = new DispatcherTimer(DispatcherPriority.Background, w.Dispatcher)
        {
            Interval = TimeSpan.FromMilliseconds(400)
        };
        // Stopping inside Tick makes the timer one-shot, so each Start yields at most one Refocus.
        _refocus.Tick += (_, _) => { _refocus.Stop(); Refocus(); };
        _w.Deactivated += OnDeactivated;
        _w.Closing += OnClosing;
        if (Application.Current is { } app)
        {
            app.SessionEnding += OnSessionEnding;
        }
    }

    public Func<Window, bool>? OwnWindow { get; set; }
    public bool RestoreWindowOnUnlock { get; init; }
    public Func<bool>? CloseAllowed { get; set; }

    /// <summary>
    /// A null CloseAllowed and one returning false both keep the guard on; only a true result lifts
    /// it.
    /// </summary>
    public bool CloseGuarded =>
        _plan is { CloseGuard: true }
        && !_sessionEnding
        && CloseAllowed?.Invoke() != true;

    public event Action? CloseBlocked;

    public void Apply(ScreenWindowPlan plan)
    {
        var prev = _plan;
        _plan = plan;

        // The first plan always applies its fullscreen setting; later plans apply it only when it
        // changes.
        if (prev == null || prev.Fullscreen != plan.Fullscreen)
        {
            ApplyFullscreen(plan.Fullscreen, first: prev == null);
        }
        if (_w.Topmost != plan.Topmost)
        {
            _w.Topmost = plan.Topmost;
        }
        // The hold is taken at most once and released as soon as a plan drops KeepAwake.
        if (plan.KeepAwake && _awake == null)
        {
            _awake = KeepAwake.Hold(_awakeHolder);
        }
        else if (!plan.KeepAwake && _awake != null)
        {
            _awake.Dispose();
            _awake = null;
        }

        if (!plan.Refocus)
        {
            _refocus.Stop();
        }
        else if (!_w.IsActive)
        {
            _refocus.Start();
        }
    }

    void ApplyFullscreen(bool on, bool first)
    {
        if (on)
        {
            if (RestoreWindowOnUnlock)
            {
                _before ??= (_w.WindowStyle, _w.ResizeMode, _w.WindowState);
            }
            // Dropping to Normal before changing the style and then maximizing again makes the
            // final maximize happen with no border and no resizing.
            _w.WindowState = WindowState.Normal;
            _w.WindowStyle = WindowStyle.None;
            _w.ResizeMode = ResizeMode.NoResize;
            _w.WindowState = WindowState.Maximized;
        }
        else if (_before is { } b)
        {
            _before = null;
            _w.WindowStyle = b.Style;
            _w.ResizeMode = b.Resize;
            // A window minimized before the lock comes back as Normal rather than staying hidden.
            _w.WindowState = b.State == WindowState.Minimized ? WindowState.Normal : b.State;
        }
        else if (!first)
        {
            _w.WindowStyle = WindowStyle.SingleBorderWindow;
            _w.ResizeMode = ResizeMode.CanResize;
            _w.WindowState = WindowState.Maximized;
        }
    }

    void OnDeactivated(object? sender, EventArgs e)
    {
        if (_plan is { Refocus: true })
        {
            _refocus.Start();
        }
    }

    void Refocus()
    {
        if (_plan is not { Refocus: true })
        {
            return;
        }
        // Ne tipornank felul, ha barmelyik sajat ablakunk mar megint fennvan.
        if (Application.Current is { } app
            && app.Windows.OfType<Window>().Any(x => x.IsActive
                                                     && (OwnWindow?.Invoke(x) ?? true)))
        {
            return;
        }

        if (_w.WindowState == WindowState.Minimized)
        {
            _w.WindowState = WindowState.Maximized;
        }
        if (_plan.Topmost)
        {
            _w.Topmost = false; // topmost ujraemeles, hogy fent biztosan eloreragadjon
            _w.Topmost = true;
        }
        _w.Activate();
    }

    void OnClosing(object? sender, System.ComponentModel.CancelEventArgs e)
    {
        if (!CloseGuarded)
        {
            return;
        }
        // Cancelling keeps the window open; CloseBlocked lets callers react, for example by
        // showing a message.
        e.Cancel = true;
        CloseBlocked?.Invoke();
    }

    void OnSessionEnding(object? sender, SessionEndingCancelEventArgs e)
    {
        // Never reset, so once the session starts ending the close guard stays off for this
        // instance.
        _sessionEnding = true;
    }

    public void Dispose()
    {
        _refocus.Stop();
        _w.Deactivated -= OnDeactivated;
        _w.Closing -= OnClosing;
        if (Application.Current is { } app)
        {
            app.SessionEnding -= OnSessionEnding;
        }
        _awake?.Dispose();
        _awake = null;
    }
}
