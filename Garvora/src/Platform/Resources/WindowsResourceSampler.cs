using Garvora.Core.Resources;
using Garvora.Core.Support;

namespace Garvora.Platform.Resources;

/// <summary>The last reading the sampler acted on, with the render facts and foreground state it knew then.</summary>
public sealed record WindowsResourceSample(WindowsResourceSnapshot Snapshot, WindowsRenderFacts? Render, bool Foreground, DateTimeOffset At);

/// <summary>
/// Reads the machine every 30 s (every 5 s while memory is under pressure) and publishes the
/// image budget the rules give (<see cref="Profile"/>); a new budget is published only when it
/// differs. The window binding (<see cref="WindowsResourceBinding"/>) adds render facts and the
/// foreground state, asks for a reading at once after a change and pauses during sleep.
/// </summary>
public sealed class WindowsResourceSampler : IDisposable
{
    private static readonly TimeSpan Normal = TimeSpan.FromSeconds(30);
    private static readonly TimeSpan Pressed = TimeSpan.FromSeconds(5);

    private readonly WindowsResourceProbe _probe;
    private readonly ICoreLog _log;
    private readonly LiveProfile _profile;
    private readonly object _gate = new();
    private readonly Timer _timer;
    private WindowsRenderFacts? _render;
    private bool _foreground = true;
    private bool _paused;
    private bool _disposed;

    private WindowsResourceSampler(WindowsResourceProbe probe, ICoreLog log, WindowsResourceSample first)
    {
        _probe = probe;
        _log = log;
        Last = first;
        _profile = new LiveProfile(WindowsResourceRules.Budget(first.Snapshot, null, true, 1));
        _timer = new Timer(_ => Sample(), null, Period(first), Timeout.InfiniteTimeSpan);
    }

    /// <summary>Takes the first reading off the calling thread and starts sampling.</summary>
    public static async Task<WindowsResourceSampler> StartAsync(WindowsResourceProbe probe, ICoreLog log)
    {
        var snapshot = await Task.Run(probe.Read).ConfigureAwait(false);
        return new WindowsResourceSampler(probe, log, new WindowsResourceSample(snapshot, null, true, DateTimeOffset.UtcNow));
    }

    public IResourceProfile Profile => _profile;

    public WindowsResourceSample Last { get; private set; }

    /// <summary>Takes a reading now (also with new render facts or foreground state when given).</summary>
    public void Sample(WindowsRenderFacts? render = null, bool? foreground = null)
    {
        lock (_gate)
        {
            if (_disposed) return;
            if (render is not null) _render = render;
            if (foreground is { } f) _foreground = f;
            if (_paused) return;
            WindowsResourceSnapshot snapshot;
            try { snapshot = _probe.Read(); }
            catch (Exception e) when (e is not OutOfMemoryException)
            {
                _log.Warn("resource", "замер ресурсов не удался", e);
                _timer.Change(Normal, Timeout.InfiniteTimeSpan);
                return;
            }
            Last = new WindowsResourceSample(snapshot, _render, _foreground, DateTimeOffset.UtcNow);
            _profile.Offer(WindowsResourceRules.Budget(snapshot, _render, _foreground, _profile.Current.Revision + 1));
            _timer.Change(Period(Last), Timeout.InfiniteTimeSpan);
        }
    }

    /// <summary>Stops reading (the machine is going to sleep) until <see cref="Resume"/>.</summary>
    public void Pause()
    {
        lock (_gate)
        {
            _paused = true;
            if (!_disposed) _timer.Change(Timeout.InfiniteTimeSpan, Timeout.InfiniteTimeSpan);
        }
    }

    public void Resume()
    {
        lock (_gate) _paused = false;
        Sample();
    }

    private static TimeSpan Period(WindowsResourceSample s) => s.Snapshot.Pressure == MemoryPressure.Normal ? Normal : Pressed;

    public void Dispose()
    {
        lock (_gate)
        {
            if (_disposed) return;
            _disposed = true;
            _timer.Dispose();
        }
    }

    private sealed class LiveProfile(ResourceBudget first) : IResourceProfile
    {
        public ResourceBudget Current { get; private set; } = first;

        public event EventHandler<ResourceProfileChangedEventArgs>? Changed;

        public void Offer(ResourceBudget next)
        {
            if (next with { Revision = Current.Revision } == Current) return;
            Current = next;
            Changed?.Invoke(this, new ResourceProfileChangedEventArgs(next));
        }
    }
}
