namespace Garvora.Platform.Resources;

/// <summary>
/// Connects a sampler to the window's events: sleep pauses it and waking resumes it; power,
/// display and render changes take a fresh reading with the window's render facts; the window
/// leaving or regaining the foreground re-reads with that state (the background budget is halved).
/// </summary>
public static class WindowsResourceBinding
{
    /// <summary>Binds and takes a first reading with the window's facts; disposing the result unbinds.</summary>
    public static IDisposable Bind(WindowsResourceSampler sampler, IWindowsResourceEvents events)
    {
        Action suspending = sampler.Pause;
        Action resumed = sampler.Resume;
        Action changed = () => sampler.Sample(events.Render(), events.Foreground);
        Action<bool> foreground = f => sampler.Sample(foreground: f);
        events.Suspending += suspending;
        events.Resumed += resumed;
        events.PowerChanged += changed;
        events.DisplayChanged += changed;
        events.RenderChanged += changed;
        events.ForegroundChanged += foreground;
        changed();
        return new Unbind(() =>
        {
            events.Suspending -= suspending;
            events.Resumed -= resumed;
            events.PowerChanged -= changed;
            events.DisplayChanged -= changed;
            events.RenderChanged -= changed;
            events.ForegroundChanged -= foreground;
        });
    }

    private sealed class Unbind(Action undo) : IDisposable
    {
        private Action? _undo = undo;

        public void Dispose() => Interlocked.Exchange(ref _undo, null)?.Invoke();
    }
}
