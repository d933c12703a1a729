/*
 * Runs session work on a WPF dispatcher thread: posted actions are queued at normal priority, and
 * timers tick on the same dispatcher until the returned handle is disposed.
 */
using System;
using System.Windows.Threading;
using Garvora.RemoteSession.Platform;

namespace Garvora.RemoteSession.Wpf;

public sealed class WpfRemoteDispatcher(Dispatcher dispatcher) : IRemoteDispatcher
{
    private readonly Dispatcher _dispatcher = dispatcher;

    public void Post(Action action)
    {
        // Posts made after dispatcher shutdown has begun are dropped silently.
        if (_dispatcher.HasShutdownStarted)
        {
            return;
        }
        _ = _dispatcher.BeginInvoke(action, DispatcherPriority.Normal);
    }

    public IDisposable StartTimer(TimeSpan period, Action tick)
    {
        DispatcherTimer timer = new(DispatcherPriority.Normal, _dispatcher)
        {
            Interval = period,
        };
        timer.Tick += (_, _) => tick();
        timer.Start();
        return new Stop(timer);
    }

    private sealed class Stop(DispatcherTimer t) : IDisposable
    {
        public void Dispose() => t.Stop();
    }
}
