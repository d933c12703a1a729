using System.Diagnostics;
using System.Globalization;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using Garvora.Core.Support;

namespace DravaTra.App.Ui;

/// <summary>Startup phase reporting: one <c>phase=… ms=…</c> line per critical phase, plus spans, on one shared
/// clock, so a slow session can be split into its phases. Best-effort and observe-only: it never alters
/// behaviour.</summary>
internal static class PosStartupProbe
{
    private static ICoreLog? _log;

    // The single clock the marks and spans all read, so their "ms" are one coherent timeline.
    private static PosPhaseClock? _clock;

    /// <summary>How long the input-latency watch runs after the menu is up.</summary>
    public const int InputWatchMs = 60000;

    /// <summary>How long the dispatcher-lag watch runs after the menu is up.</summary>
    public const int LagWatchMs = 30000;

    public const int HeartbeatMs = 10;

    // Every phase and span is reported once.
    private static readonly HashSet<string> Marked = new(StringComparer.Ordinal);
    /// <summary>
    /// Captured when the type is loaded; it is the fallback base when the process start time cannot
    /// be read.
    /// </summary>
    private static readonly long Loaded = Environment.TickCount64;
    private static bool _menuWatched;

    // Exactly one visible-photo watch is live at a time; a later visible screen replaces it.
    private static PosVisiblePhotos? _visible;
    private static long _visibleGen;
    private static bool _contentArmed;

    public const int VisiblePhotosWatchMs = 20_000;

    /// <summary>How long after the menu a new visible screen still starts a visible-photo watch.</summary>
    public const int VisibleScreensWindowMs = 60_000;

    // Visible screens seen since the menu was shown.
    private static int _visibleScreens;

    /// <summary>Bound on the frames waited for the menu content to be loaded; past this the mark goes out
    /// anyway, attributed to the cap.</summary>
    public const int ContentFramesMax = 600;

    // When the menu was shown, and the input timestamp of the last pointer press.
    private static long _menuMs = -1;
    private static int? _lastDownTick;

    // The element the content mark waits for; a later bind before that mark replaces it.
    private static FrameworkElement? _contentTarget;

    // Whether the content was loaded when the content mark was taken; the Sell fact reads this.
    private static bool _contentRendered;

    // How often the photo-file watch is stepped.
    public const int PhotoFilesStepMs = 1000;

    // The current photo-file watch, stepped by a single background loop until the set resolves.
    private static PosPhotoFilesWatch? _photoFiles;
    private static long _photoStartMs = -1;
    private static readonly object PhotoGate = new();
    private static bool _photoLoop;

    [DllImport("user32.dll")]
    private static extern int GetSystemMetrics(int index);

    public static void Attach(ICoreLog? log)
    {
        _log = log;
        // Created only on the first Attach, so a later Attach swaps the log but keeps the timeline
        // the earlier marks used.
        _clock ??= new PosPhaseClock(WallSinceStartMs(), null, 0);
        // A start of 0 makes durMs equal the time since process start. It is reported once, like
        // every span.
        Span("bootstrap", 0);
    }

    /// <summary>Milliseconds since process start, on the clock the marks and spans above share.</summary>
    public static long SinceStartMs() => _clock?.NowMs ?? WallSinceStartMs();

    /// <summary>Wall milliseconds since process start; if the process start time cannot be read, the time
    /// since this type was loaded.</summary>
    private static long WallSinceStartMs()
    {
        try
        {
            return (long)(DateTime.Now - Process.GetCurrentProcess().StartTime).TotalMilliseconds;
        }
        catch (Exception ex) when (ex is InvalidOperationException or System.ComponentModel.Win32Exception or NotSupportedException)
        {
            return Environment.TickCount64 - Loaded;
        }
    }

    /// <summary>Reports the next startup phase once.</summary>
    public static void Mark(string phase, string? extra = null)
    {
        // Without a log nothing is recorded and the phase is not consumed, so a phase marked
        // before Attach can still be reported after it.
        if (_log == null) return;
        lock (Marked)
        {
            // Phase names compare ordinally, so only an exact repeat is dropped. Logging happens
            // outside the lock.
            if (!Marked.Add(phase)) return;
        }
        _log.Info("startup", $"phase={phase} ms={SinceStartMs()}" + (extra == null ? "" : " " + extra));

        // Once a window exists, the renderer diagnostics attach to it.
        if (phase == "window") PosUiDiag.Attach(Application.Current?.MainWindow ?? Application.Current?.Windows.OfType<Window>().FirstOrDefault());
    }

    public static bool IsMarked(string phase)
    {
        lock (Marked)
        {
            return Marked.Contains(phase);
        }
    }

    public static void Span(string name, long startMs, string? extra = null)
    {
        if (_log == null) return;
        lock (Marked)
        {
            // Spans are emitted once each; a later navigation back to the menu must not re-report a closed span.
            if (!Marked.Add("span:" + name)) return;
        }
        var ms = SinceStartMs();
        // Clamped so a start later than now logs 0: start 1200 and now 1000 give durMs=0.
        _log.Info("startup", $"span={name} ms={ms} durMs={Math.Max(0, ms - startMs)}" + (extra == null ? "" : " " + extra));
    }

    public static void MenuShown(int items, int photos, long generation = 0)
    {
        Mark("menu", $"items={items} photos={photos}" + (generation > 0 ? $" gen={generation}" : ""));
        // The menu mark goes out first. The watches are armed at most once per process, and only
        // when a log and a dispatcher exist.
        if (_log == null || _menuWatched || Application.Current?.Dispatcher is not { } dispatcher) return;
        _menuWatched = true;
        _menuMs = SinceStartMs();

        // Once the dispatcher goes idle after the menu, input is ready; the frames are then probed for two
        // seconds.
        var since = Stopwatch.StartNew();
        // ApplicationIdle runs only after the higher-priority work already queued, so this marks
        // the first idle after the menu.
        dispatcher.BeginInvoke(DispatcherPriority.ApplicationIdle, new Action(() =>
        {
            Mark("input-ready", $"afterMenuMs={since.ElapsedMilliseconds}");
            CheckSellReady();
            PosUiDiag.ProbeFramesAsync(dispatcher, TimeSpan.FromSeconds(2), "menu");
        }));
        WatchInput(since);
        WatchHeartbeat(since);
    }

    /// <summary>The facts for the Sell decision that the probe does not own; set by the application.</summary>
    public static Func<(bool settings, bool session, int items, bool interactive, bool idle)>? SellFacts { get; set; }

    /// <summary>Records, once, whether the menu content is loaded on the frames after it was bound (bounded by
    /// <see cref="ContentFramesMax"/>), and closes the current visible-photo watch on that frame.</summary>
    public static void MenuContent(FrameworkElement content, long bindMs, Func<int> liveImages)
    {
        if (_log == null || !_menuWatched) return;
        var visible = _visible;
        var needContent = !IsMarked("content-rendered");
        // With the content already marked and no live visible watch, there is nothing left to
        // resolve.
        if (!needContent && visible == null) return;
        if (needContent)
        {
            _contentTarget = content;
            // startMs is now minus bindMs, so durMs comes out as bindMs: bindMs 120 logs
            // durMs=120.
            if (!_contentArmed) Span("menu-bind", SinceStartMs() - bindMs);
        }

        // Only the first content bind arms the frame watch; later binds just retarget it.
        if (needContent && _contentArmed && visible == null) return;
        if (needContent) _contentArmed = true;

        var frames = 0;
        CompositionTarget.Rendering += onRender;

        void onRender(object? sender, EventArgs e)
        {
            // The target is read on every frame so that a rebind after arming is honoured. Once it
            // is cleared, the bound content is used.
            var target = needContent ? _contentTarget ?? content : content;
            var ok = target.IsLoaded;
            // Only frames that are still not loaded count. After ContentFramesMax of them the mark
            // goes out with ok=false.
            if (!ok && ++frames < ContentFramesMax) return;
            CompositionTarget.Rendering -= onRender;
            if (needContent && !IsMarked("content-rendered"))
            {
                _contentTarget = null;
                _contentRendered = ok;
                Mark("content-rendered", $"ok={(ok ? "true" : "false")} afterMenuMs={(_menuMs < 0 ? -1 : SinceStartMs() - _menuMs)} images={liveImages()}");
                // A content mark with ok=false leaves _contentRendered false and does not trigger
                // the Sell check.
                if (ok) CheckSellReady();
            }

            // The watch captured at bind time is closed only if it is still current. A newer
            // visible screen has replaced it otherwise.
            if (visible != null && ReferenceEquals(_visible, visible))
            {
                CloseVisible(visible);
            }
        }
    }

    /// <summary>Starts a new visible-photo watch for a visible screen, within
    /// <see cref="VisibleScreensWindowMs"/> of the menu; a later screen replaces it.</summary>
    public static void VisibleScreen(long generation)
    {
        if (_log == null || !_menuWatched || IsMarked("visible-photos-ready")) return;
        // Example: a menu at 5000 and now at 66000 is 61000 after, past the window, so the screen
        // is ignored.
        if (_menuMs >= 0 && SinceStartMs() - _menuMs > VisibleScreensWindowMs) return;
        // Replacing the watch drops the previous one without a mark.
        _visible = new PosVisiblePhotos();
        _visibleGen = generation;
        _visibleScreens++;
    }

    // The content-rendered frame, the session settle and the input-ready mark happen in any order; the Sell
    // fact is decided exactly once, on whichever of them lands last.
    public static void CheckSellReady()
    {
        if (_log == null || IsMarked("sell-ready") || SellFacts is not { } facts) return;
        var (settings, session, items, interactive, idle) = facts();
        // A null result means the facts are not yet decidable. The next trigger asks again until
        // sell-ready is marked.
        if (PosSellReady.Decide(IsMarked("session-local"), settings, session, items, _contentRendered, IsMarked("input-ready"), interactive, idle) is not
            { } state) return;
        Mark(state.Ready ? "sell-ready" : "sell-blocked", $"{state.Format()} items={items}");
    }

    public static void VisibleImmediate() => _visible?.Immediate();

    /// <summary>Registers a visible image with the current watch; -1 when no watch is live.</summary>
    public static int VisibleRegister(Func<bool> inWindow) => _visible?.Register(inWindow) ?? -1;

    public static void VisibleShown(int token)
    {
        if (token < 0) return;
        // A local snapshot keeps the check and the call on the same watch if a new screen replaces
        // it in between.
        var visible = _visible;
        if (visible != null && visible.Shown(token)) MarkVisible(visible);
    }

    public static void VisibleLeft(int token)
    {
        if (token < 0) return;
        var visible = _visible;
        if (visible != null && visible.Left(token)) MarkVisible(visible);
    }

    // Closes the watch; images still pending are pruned once the dispatcher is idle, and the rest get the
    // visible-photo budget before the mark goes out.
    private static void CloseVisible(PosVisiblePhotos visible)
    {
        // A true result means nothing is pending, so the mark goes out at once.
        if (visible.Close())
        {
            MarkVisible(visible);
            return;
        }

        Application.Current?.Dispatcher.BeginInvoke(DispatcherPriority.ApplicationIdle, new Action(() =>
        {
            // Skipped when a newer screen has replaced this watch before the idle callback ran.
            if (!ReferenceEquals(_visible, visible)) return;
            if (visible.Prune())
            {
                MarkVisible(visible);
                return;
            }

            // After the budget runs out, the watch is pruned once more and marked whatever is
            // still pending.
            var timer = new DispatcherTimer(DispatcherPriority.Background) { Interval = TimeSpan.FromMilliseconds(VisiblePhotosWatchMs) };
            timer.Tick += (_, _) =>
            {
                timer.Stop();
                if (!ReferenceEquals(_visible, visible)) return;
                visible.Prune();
                MarkVisible(visible);
            };
            timer.Start();
        }));
    }

    private static void MarkVisible(PosVisiblePhotos visible)
    {
        var afterMenuMs = _menuMs >= 0 ? SinceStartMs() - _menuMs : -1;
        Mark("visible-photos-ready", visible.Format() + $" gen={_visibleGen} screens={_visibleScreens} afterMenuMs={afterMenuMs}");
        // Clearing the watch makes later Register calls return -1 and Shown or Left calls do
        // nothing.
        _visible = null;
    }

    /// <summary>Watches the complete set of photo files until every one resolves; a later set replaces the
    /// current one but keeps the first start time.</summary>
    public static void PhotoFiles(IReadOnlyList<string> urls, long generation, Func<string, string?> cached)
    {
        if (_log == null || IsMarked("all-photo-files-ready")) return;
        var now = SinceStartMs();
        lock (PhotoGate)
        {
            // The first start time survives replacements, so the final duration covers every set
            // since the first.
            if (_photoStartMs < 0) _photoStartMs = now;
            _photoFiles = new(urls, generation, cached, FileSize, _photoStartMs, now);
            // A running loop picks up the replacement watch on its next step. Only one loop is
            // ever started.
            if (_photoLoop) return;
            _photoLoop = true;
        }
        _ = Task.Run(PhotoFilesLoopAsync);
    }

    private static long FileSize(string path) => new FileInfo(path).Length;

    // One loop steps the current watch every PhotoFilesStepMs until it resolves.
    private static async Task PhotoFilesLoopAsync()
    {
        using var timer = new PeriodicTimer(TimeSpan.FromMilliseconds(PhotoFilesStepMs));
        while (true)
        {
            PosPhotoFilesResult? done;
            lock (PhotoGate)
            {
                // Stepped under PhotoGate so that PhotoFiles cannot swap the watch in the middle
                // of a step.
                done = _photoFiles?.Step(SinceStartMs());
            }
            if (done is { } result)
            {
                // Marked outside PhotoGate. Mark takes its own lock on Marked, because this runs
                // on a pool thread.
                Mark("all-photo-files-ready", result.Format());
                lock (PhotoGate)
                {
                    _photoFiles = null;
                }
                return;
            }
            // A false result ends the loop without a mark.
            if (!await timer.WaitForNextTickAsync().ConfigureAwait(false))
            {
                return;
            }
        }
    }

    // Tap timing: from a tap to the ticket it changes being presented, for the first few taps. The delay is
    // the time since the last pointer press, when that is plausible (under 10 s).
    private static readonly PosTapWatch Taps = new();

    public static void Tap(int lines, double qty)
    {
        // At most three taps are timed, and a new tap is ignored while one is still in flight.
        if (_log == null || Taps.Count >= 3 || Taps.Busy) return;
        int? delay = null;
        if (_lastDownTick is { } down)
        {
            // TickCount is an int. The range check drops negative and stale gaps: a press at 1000
            // and a tap at 1180 give delay 180.
            var sinceDown = Environment.TickCount - down;
            if (sinceDown is >= 0 and < 10_000) delay = sinceDown;
        }
        if (!Taps.Tap(SinceStartMs(), lines, qty, delay)) return;

        // A tap whose ticket is not presented in time expires and is reported as such.
        var timer = new DispatcherTimer(DispatcherPriority.Background) { Interval = TimeSpan.FromMilliseconds(1550) };
        timer.Tick += (_, _) =>
        {
            timer.Stop();
            if (Taps.Expire(SinceStartMs()) is { } note) _log?.Info("pos.tap", note);
        };
        timer.Start();
    }

    /// <summary>The ticket changed for the tap being timed; the next rendered frame presents it.</summary>
    public static void Ticket(int lines, double qty)
    {
        if (!Taps.Busy || !Taps.Lines(SinceStartMs(), lines, qty)) return;
        // This is a one-shot handler for the next rendered frame.
        CompositionTarget.Rendering += onTicketRendering;
    }

    internal static void onTicketRendering(object? _, EventArgs __)
    {
        // Unsubscribed first so the handler fires for a single frame only.
        CompositionTarget.Rendering -= onTicketRendering;
        if (Taps.Presented(SinceStartMs()) is { } note) _log?.Info("pos.tap", note);
    }

    // Input latency of presses and key downs after the menu, and the last pointer press for tap timing.
    private static void WatchInput(Stopwatch since)
    {
        InputManager im;
        try
        {
            im = InputManager.Current;
        }
        catch (InvalidOperationException)
        {
            return; // no registered input manager
        }

        var done = false;
        var stats = new PosLatencyStats(500);
        // Either the stop timer or an input event can get here first. The done flag makes the
        // summary log only once.
        void finish()
        {
            if (done) return;
            done = true;
            im.PostProcessInput -= onInput;
            // Cleared so taps after the watch ends get no press-based delay.
            _lastDownTick = null;
            _log?.Info("pos.input", "latency " + stats.Summary(50));
        }

        // PostProcessInput: the input is read after the framework has processed it.
        im.PostProcessInput += onInput;
        void onInput(object? _, ProcessInputEventArgs e)
        {
            // Checked per event. With no further input, the stop timer ends the watch instead.
            if (since.ElapsedMilliseconds > InputWatchMs || stats.Full)
            {
                finish();
                return;
            }

            var ev = e.StagingItem.Input;
            var route = ev.RoutedEvent;
            if (route != Mouse.PreviewMouseDownEvent && route != UIElement.PreviewTouchDownEvent
                && route != Stylus.PreviewStylusDownEvent && route != Keyboard.PreviewKeyDownEvent) return;

            // Lag is the gap between when the input was stamped and when it was processed. Values
            // outside 0 to 10 s are discarded.
            var lag = Environment.TickCount - ev.Timestamp;
            if (lag is >= 0 and < 10_000) stats.Add(lag);

            // Keyboard references no press; the baseline must keep the last POINTER tick.
            if (route != Keyboard.PreviewKeyDownEvent) _lastDownTick = ev.Timestamp;
        }

        var stop = new DispatcherTimer(DispatcherPriority.Background) { Interval = TimeSpan.FromMilliseconds(InputWatchMs) };
        stop.Tick += (_, _) =>
        {
            stop.Stop();
            finish();
        };
        stop.Start();
    }

    // Dispatcher lag: how much later than its interval each heartbeat tick arrives, for LagWatchMs after the
    // menu or until the distribution is full; one line per session.
    private static void WatchHeartbeat(Stopwatch since)
    {
        var distribution = new PosLatencyStats(3016);
        var last = since.Elapsed.TotalMilliseconds;

        // Input priority makes each tick wait behind any queued higher-priority work, so late
        // ticks show UI-thread lag.
        var timer =
            new DispatcherTimer(DispatcherPriority.Input)
            {
                Interval = TimeSpan.FromMilliseconds(HeartbeatMs),
            };

        timer.Tick += (_, _) =>
        {
            var now = since.Elapsed.TotalMilliseconds;
            // Example: a tick at 27 ms after the last one at 10 ms is 27 - 10 - 10 = 7 ms late.
            distribution.Add(now - last - HeartbeatMs);
            last = now;
            if (now < LagWatchMs && !distribution.Full) { return; }
            timer.Stop();
            _log?.Info("pos.input", $"lag every={HeartbeatMs}ms " + distribution.Summary(50));
        };

        timer.Start();
    }

    /// <summary>Logs the digitizer capabilities (<c>SM_DIGITIZER</c>), the hardware touch ceiling
    /// (<c>SM_MAXIMUMTOUCHES</c>) and the WPF tablet devices.</summary>
    public static void LogTouchInput()
    {
        if (_log == null) return;
        string digitizer, maxTouches;
        try
        {
            // "x2" pads to at least two hex digits, so 10 logs as 0x0a.
            digitizer = "0x" + GetSystemMetrics(94).ToString("x2");
            maxTouches = GetSystemMetrics(95).ToString(CultureInfo.InvariantCulture);
        }
        catch (Exception ex) when (ex is DllNotFoundException or EntryPointNotFoundException)
        {
            digitizer = maxTouches = "?";
        }

        var tablets = new List<string>();
        try
        {
            foreach (TabletDevice device in Tablet.TabletDevices) tablets.Add($"{device.Type}");
        }
        catch (Exception ex) when (ex is not OutOfMemoryException)
        {
            tablets.Add("err:" + ex.GetType().Name);
        }

        _log.Info("pos.touch", $"input digitizer={digitizer} maxTouches={maxTouches} wpfTablets=[{string.Join(",", tablets)}]");
    }
}
