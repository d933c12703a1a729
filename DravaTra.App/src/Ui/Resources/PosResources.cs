/*
 * Starts a background sampler that builds a resource profile for the Windows point-of-sale app,
 * then connects it to the window's power, display, DPI and visibility events. Start launches the
 * sampler asynchronously. When it finishes, the continuation publishes the sampler under Gate,
 * runs the callbacks queued by WhenReady, registers diagnostic gauges, and binds a
 * PosResourceEvents on the window's dispatcher. Stop can run at any point in this sequence: it
 * marks the state stopped and disposes whatever has been published, and any sampler that finishes
 * later disposes itself instead of being published.
 */
using Garvora.Core.Resources;
using Garvora.Core.Support;
using Garvora.Platform.Resources;
using SupportDiag = Garvora.Core.SupportDiag;

namespace DravaTra.App.Ui.Resources;

internal static class PosResources
{
    /// <summary>
    /// Start does nothing when this variable holds a value that Enabled treats as off.
    /// </summary>
    public const string OffEnv = "DRAVATRA_RESOURCE_PROFILE";

    private static WindowsResourceSampler? _sampler;
    private static WindowsNativeResourceSource? _source;
    private static PosResourceEvents? _events;
    private static IDisposable? _binding;
    /// <summary>
    /// Set to 1 by the first Start call and never reset, so Start runs at most once per process,
    /// even after Stop.
    /// </summary>
    private static int _started;
    /// <summary>
    /// Read and written only under Gate; after it is set, the continuation and the dispatcher
    /// callback refuse to publish or bind.
    /// </summary>
    private static bool _stopped;
    private static readonly object Gate = new();
    /// <summary>
    /// Callbacks waiting for the first profile; guarded by Gate, drained once by the Start
    /// continuation, and cleared by Stop.
    /// </summary>
    private static readonly List<Action<IResourceProfile>> ReadyWaiters = [];

    public static WindowsResourceSampler? Sampler => Volatile.Read(in _sampler);

    public static IResourceProfile? Profile => Sampler?.Profile;

    /// <summary>
    /// The profile is checked under the same lock that publishes the sampler, so a caller either
    /// sees a profile or is queued before the drain; none is lost. Queued callbacks run on a
    /// thread-pool thread, and after Stop they are dropped without being called.
    /// </summary>
    public static void WhenReady(Action<IResourceProfile> onReady)
    {
        IResourceProfile? profile;
        lock (Gate)
        {
            profile = Profile;
            if (profile is null)
            {
                if (!_stopped)
                {
                    ReadyWaiters.Add(onReady);
                }
                return;
            }
        }
        // Called outside the lock so a callback that reenters this class cannot deadlock on Gate.
        onReady(profile);
    }

    public static bool Enabled(string? value)
    {
        // Only "0", "false", "off" and "no" disable, ignoring case and surrounding spaces; null,
        // empty or any other value (for example "maybe") leaves profiling enabled.
        var normalized = value?.Trim().ToLowerInvariant();
        return normalized is not ("0" or "false" or "off" or "no");
    }

    public static void Start(System.Windows.Window window, string cacheDirectory, ICoreLog log)
    {
        if (!Enabled(Environment.GetEnvironmentVariable(OffEnv)) || Interlocked.Exchange(ref _started, 1) == 1)
        {
            return;
        }
        var dispatcher = window.Dispatcher;
        var source = WindowsNativeResourceSource.Create();
        WindowsResourceSampler.StartAsync(new WindowsResourceProbe(source, cacheDirectory), log)
            .ContinueWith(t =>
            {
                // On failure the native source is disposed here because it was never handed to the
                // static fields.
                if (t.Exception is { } failed)
                {
                    log.Warn("resource", $"профиль ресурсов не запущен: {failed.GetBaseException().Message}");
                    source.Dispose();
                    return;
                }
                var sampler = t.Result;
                // Publication is conditional: if Stop already ran, the fields stay null.
                lock (Gate)
                {
                    if (!_stopped)
                    {
                        _source = source;
                        Volatile.Write(ref _sampler, sampler);
                    }
                }
                // Catches the case where Stop ran before publication, or between publication and
                // this check; either way, nothing else owns this sampler and source any more.
                if (!ReferenceEquals(Sampler, sampler))
                {
                    sampler.Dispose();
                    source.Dispose();
                    return;
                }
                log.Info("resource", WindowsResourceRules.Describe(sampler.Profile.Current, sampler.Last));
                Action<IResourceProfile>[] waiters;
                lock (Gate)
                {
                    // Copied and cleared under the lock, then invoked outside it, so each waiter
                    // runs once and a slow waiter does not block WhenReady.
                    waiters = [.. ReadyWaiters];
                    ReadyWaiters.Clear();
                }
                foreach (var waiter in waiters)
                {
                    try
                    {
                        waiter(sampler.Profile);
                    }
                    catch (Exception ex) when (ex is not OutOfMemoryException)
                    {
                        log.Warn("resource", $"потребитель профиля не подключился: {ex.Message}");
                    }
                }
                sampler.Profile.Changed += (_, e) => log.Info("resource", WindowsResourceRules.Describe(e.Current, sampler.Last));
                // The gauge lambdas read the static Sampler instead of capturing sampler, so they
                // report null once Stop clears it. Byte counts are divided by 1048576 (1024×1024)
                // to give MiB; for example, 536870912 bytes reads as 512.0.
                SupportDiag.DiagJournal.Gauge("res.rev", static () => Sampler?.Profile.Current.Revision);
                SupportDiag.DiagJournal.Gauge("res.decodedMiB", static () => Sampler?.Profile.Current.DecodedTotalBytes / 1048576.0);
                SupportDiag.DiagJournal.Gauge("res.diskTargetMiB", static () => Sampler?.Profile.Current.DiskPhotoTargetBytes / 1048576.0);
                // Uses the effective limit when one is reported and otherwise falls back to
                // physical memory.
                SupportDiag.DiagJournal.Gauge("res.memEffMiB", static () => Sampler?.Last.Snapshot is { } s && (s.EffectiveLimitBytes ?? s.PhysicalBytes) is { } x ? x / 1048576.0 : null);
                SupportDiag.DiagJournal.Gauge("res.memAvailMiB", static () => Sampler?.Last.Snapshot.AvailableBytes is { } x ? x / 1048576.0 : null);
                SupportDiag.DiagJournal.Gauge("res.diskFreeMiB", static () => Sampler?.Last.Snapshot.DiskFreeBytes is { } x ? x / 1048576.0 : null);
                SupportDiag.DiagJournal.Gauge("res.pressure", static () => Sampler?.Last.Snapshot.Pressure is { } p ? (int)p : null);
                // The events object subscribes to window events, so it is created on the window's
                // dispatcher thread; stop and identity are checked again because Stop may run
                // before this callback does.
                dispatcher.BeginInvoke(() =>
                {
                    lock (Gate)
                    {
                        if (_stopped || !ReferenceEquals(Sampler, sampler))
                        {
                            return;
                        }
                        _events = new PosResourceEvents(window);
                        _binding = WindowsResourceBinding.Bind(sampler, _events);
                    }
                });
            }, TaskScheduler.Default);
    }

    /// <summary>
    /// Fields are detached under the lock and disposed outside it, in the order binding, events,
    /// sampler, source. Calling Stop twice disposes nothing the second time.
    /// </summary>
    public static void Stop()
    {
        IDisposable? binding;
        PosResourceEvents? events;
        WindowsResourceSampler? sampler;
        WindowsNativeResourceSource? source;
        lock (Gate)
        {
            _stopped = true;
            ReadyWaiters.Clear();
            binding = _binding;
            events = _events;
            sampler = _sampler;
            source = _source;
            _binding = null;
            _events = null;
            _source = null;
            Volatile.Write(ref _sampler, null);
        }
        binding?.Dispose();
        events?.Dispose();
        sampler?.Dispose();
        source?.Dispose();
    }
}

/// <summary>
/// Turns system power, display and render-tier notifications, plus the window's DPI, state and
/// visibility changes, into the plain events that WindowsResourceBinding consumes.
/// </summary>
internal sealed class PosResourceEvents : IWindowsResourceEvents, IDisposable
{
    private readonly System.Windows.Window _window;
    private bool _disposed;

    public PosResourceEvents(System.Windows.Window window)
    {
        _window = window;
        // SystemEvents and RenderCapability are static, so these handlers keep this object and the
        // window reachable until Dispose removes them.
        Microsoft.Win32.SystemEvents.PowerModeChanged += OnPower;
        Microsoft.Win32.SystemEvents.DisplaySettingsChanged += OnDisplay;
        System.Windows.Media.RenderCapability.TierChanged += OnTier;
        window.DpiChanged += OnDpi;
        window.StateChanged += OnWindowState;
        window.IsVisibleChanged += OnVisible;
    }

    public event Action? Suspending;
    public event Action? Resumed;
    public event Action? PowerChanged;
    public event Action? DisplayChanged;
    public event Action? RenderChanged;
    public event Action<bool>? ForegroundChanged;

    /// <summary>
    /// True only while the window is visible and not minimized.
    /// </summary>
    public bool Foreground => _window.IsVisible && _window.WindowState != System.Windows.WindowState.Minimized;

    public WindowsRenderFacts Render()
    {
        if (!_window.Dispatcher.CheckAccess())
        {
            // Callers off the UI thread block until the dispatcher computes the same result.
            return _window.Dispatcher.Invoke(Render);
        }
        double? scale = null;
        long? framePixels = null;
        if (System.Windows.PresentationSource.FromVisual(_window) is { CompositionTarget: { } target })
        {
            // M11 is the horizontal device scale; for example, it is 1.5 at 144 DPI.
            scale = target.TransformToDevice.M11;
            var width = _window.ActualWidth * target.TransformToDevice.M11;
            var height = _window.ActualHeight * target.TransformToDevice.M22;
            if (width > 0 && height > 0)
            {
                // Device pixels of the window; for example, 1280×720 units at scale 1.5 give
                // 1920×1080 = 2073600.
                framePixels = (long)Math.Round(width) * (long)Math.Round(height);
            }
        }
        var softwareOnly = System.Windows.Media.RenderOptions.ProcessRenderMode
            == System.Windows.Interop.RenderMode.SoftwareOnly;
        // RenderCapability.Tier keeps the tier level in its high 16 bits, so the shift yields 0, 1
        // or 2.
        return WindowsResourceRules.ClassifyRender(
            System.Windows.Media.RenderCapability.Tier >> 16,
            softwareOnly,
            scale,
            null,
            framePixels);
    }

    /// <summary>
    /// Resume and Suspend get their own events; every other power mode is reported as PowerChanged.
    /// </summary>
    private void OnPower(object? sender, Microsoft.Win32.PowerModeChangedEventArgs e)
    {
        if (e.Mode == Microsoft.Win32.PowerModes.Resume)
        {
            Resumed?.Invoke();
        }
        else if (e.Mode == Microsoft.Win32.PowerModes.Suspend)
        {
            Suspending?.Invoke();
        }
        else
        {
            PowerChanged?.Invoke();
        }
    }

    /// <summary>
    /// Marshalled to the dispatcher, and _disposed is checked there because Dispose may run between
    /// posting and execution.
    /// </summary>
    private void OnDisplay(object? sender, EventArgs e) => _window.Dispatcher.BeginInvoke(() =>
    {
        if (!_disposed)
        {
            DisplayChanged?.Invoke();
        }
    });

    private void OnTier(object? sender, EventArgs e) => _window.Dispatcher.BeginInvoke(() =>
    {
        if (!_disposed)
        {
            RenderChanged?.Invoke();
        }
    });

    /// <summary>
    /// The window's own events are raised on its thread and are forwarded directly.
    /// </summary>
    private void OnDpi(object sender, System.Windows.DpiChangedEventArgs e) => RenderChanged?.Invoke();

    private void OnWindowState(object? sender, EventArgs e) => ForegroundChanged?.Invoke(Foreground);

    /// <summary>
    /// A visibility change affects both foreground state and render facts, so both events are
    /// raised.
    /// </summary>
    private void OnVisible(object sender, System.Windows.DependencyPropertyChangedEventArgs e)
    {
        ForegroundChanged?.Invoke(Foreground);
        RenderChanged?.Invoke();
    }

    public void Dispose()
    {
        // Repeated calls return early, so the static handlers are removed only once.
        if (_disposed)
        {
            return;
        }
        _disposed = true;
        Microsoft.Win32.SystemEvents.PowerModeChanged -= OnPower;
        Microsoft.Win32.SystemEvents.DisplaySettingsChanged -= OnDisplay;
        System.Windows.Media.RenderCapability.TierChanged -= OnTier;
        _window.DpiChanged -= OnDpi;
        _window.StateChanged -= OnWindowState;
        _window.IsVisibleChanged -= OnVisible;
        // Clearing the events releases subscribers, so any late dispatcher callback finds nothing
        // to call.
        Suspending = Resumed = PowerChanged = DisplayChanged = RenderChanged = null;
        ForegroundChanged = null;
    }
}
