/*
 * Shows a borderless, always-on-top window on a chosen monitor so the customer can see the current
 * sale: ticket lines, the amount to pay, a timed thanks phase, and an idle screen with a logo,
 * slides or a looping video. Show stores the input, resolves the site configuration, advances the
 * `_stage` phase machine and calls Redraw. Redraw builds a `CustomerScreenPicture` with the
 * current POS theme, and the nested `ScreenBoard` turns it into a WPF tree. Refresh decides where
 * the window goes and is triggered by the poll timer, debounced POS window moves, display-settings
 * and resume events, and changes in site enablement. Refresh picks a monitor, creates, moves or
 * hides the window, and raises `Changed` only when the state, monitor or notice differs. Show and
 * the system event handlers post their work to the POS window's dispatcher. Only the
 * standalone-process probe runs on the thread pool, and its result is posted back. Static helpers
 * build previews and demo windows without an instance.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text.Json.Nodes;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using Garvora.Core.Support;
using Garvora.Core.SupportDiag;
using Garvora.Platform;
using DravaTra.App.Screens;
using DravaTra.App.Session;
using DravaTra.App.Ui.Resources;
using DravaTra.Display;
using DravaTra.Host;
using Garvora.Print.Render;
using Garvora.UI.Controls;
using Garvora.UI.Theme;
using Microsoft.Win32;
using WpfHA = System.Windows.HorizontalAlignment;

namespace DravaTra.App.Ui;

/// <summary>
/// Экран покупателя: отдельное окно на выбранном мониторе с чеком, суммой к оплате,
/// благодарностью и заставкой (логотип, картинки или видео).
/// </summary>
public sealed class PosCustomerScreen : DravaTra.App.Session.IPosCustomerScreen, IDisposable
{
    /// <summary>
    /// Process name that StandaloneRunning looks up. Its result reaches `Pick` only while the
    /// customer screen is enabled in preferences.
    /// </summary>
    public const string StandaloneProcess = "GarvoraDisplay";

    /// <summary>
    /// Log category shared by every message this class writes.
    /// </summary>
    private const string DisplayCat = "display";

    private readonly Window _pos;
    private readonly PosPrefs _prefs;
    private readonly ICoreLog _log;
    /// <summary>
    /// Background-priority timer at `CustomerScreenPoll.Tick` that drives PollTick; it is started
    /// in the constructor and stopped in Dispose.
    /// </summary>
    private readonly DispatcherTimer _poll;
    /// <summary>
    /// True while a process probe is in flight, so overlapping ticks do not start a second probe.
    /// It is cleared on the dispatcher when the probe result arrives.
    /// </summary>
    private bool _probing;
    /// <summary>
    /// Decides when a full Refresh is due. Refresh stamps it through FullDone, PollTick feeds it
    /// each probe result through NeedFull, and Refresh asks it for the standalone flag through
    /// StandaloneOr.
    /// </summary>
    private readonly CustomerScreenPoll _pollPlan = new();
    /// <summary>
    /// One-shot debounce timer: its tick stops itself and then refreshes, and OnPosMoved restarts
    /// it on every move.
    /// </summary>
    private readonly DispatcherTimer _moved;

    /// <summary>Окно экрана покупателя — на выбранном мониторе; null, пока показа нет.</summary>
    private Window? _window;

    /// <summary>
    /// Lives exactly as long as `_window`. Both are created together in Place and cleared together
    /// in Hide or in the window's Closed handler.
    /// </summary>
    private ScreenBoard? _board;
    /// <summary>
    /// One-shot timer for the end of the thanks phase; ArmThanks replaces it on every Show.
    /// </summary>
    private DispatcherTimer? _thanksTimer;
    /// <summary>
    /// Last Enabled value resolved from the site configuration; null until the first Show.
    /// Preferences read it through `CustomerScreenSiteDefault`, and a change triggers Refresh.
    /// </summary>
    private bool? _siteEnabled;
    private readonly CustomerScreenImageCache _images;
    /// <summary>
    /// Chooses what the idle screen shows from the picture's idle config, video and logo, using
    /// `_images` for local files. Its Changed results go through ShowIdle.
    /// </summary>
    private readonly CustomerScreenIdleHolder _idle;
    /// <summary>
    /// The latest idle result is kept here, so that a board created later in Place starts with the
    /// same slides, video and held mode.
    /// </summary>
    private (string? Video, string? Poster) _videoFiles;
    private string? _heldMode;
    private bool _disposed;
    /// <summary>
    /// Geometry key of the monitor the window was last placed on. Setting it to null forces the
    /// next Place to position the window again.
    /// </summary>
    private string? _placedKey;
    /// <summary>
    /// Monitor-layout key for which HomePos last ran. Extend and SwapMonitors set it to null so
    /// that the POS window is homed again.
    /// </summary>
    private string? _homedFor;
    /// <summary>
    /// Set when the user dismisses the Offer notice. It is reset only by a display-settings change
    /// that leaves more than one monitor.
    /// </summary>
    private bool _extendDismissed;
    /// <summary>
    /// Non-null while a test receipt is on screen. Show, the thanks timer and theme changes skip
    /// Redraw during that time, and the test timer's tick redraws at the end.
    /// </summary>
    private DispatcherTimer? _testTimer;
    private DispatcherTimer? _identifyTimer;
    /// <summary>
    /// Maximum milliseconds seen by Refresh since the last gauge read; -1 means no sample yet.
    /// </summary>
    private double _refreshMaxMs = -1;
    /// <summary>
    /// Maximum milliseconds of a process probe since the last gauge read; -1 means no sample yet.
    /// </summary>
    private double _standaloneMaxMs = -1;
    private IReadOnlyList<string> _lines = Array.Empty<string>();
    /// <summary>
    /// Phase machine: Next takes each input, Tick moves on by time, and Phase and ThanksUntil are
    /// read by Redraw and ArmThanks.
    /// </summary>
    private readonly CustomerScreenStage _stage = new();
    private IReadOnlyList<string> _slides = Array.Empty<string>();
    /// <summary>
    /// Slide interval in seconds, used until the idle holder reports its own.
    /// </summary>
    private int _slideInterval = 8;
    /// <summary>
    /// Numbered overlay windows created by Identify; CloseIdentify closes and clears them.
    /// </summary>
    private readonly List<Window> _identify = new();

    /// <summary>
    /// Monitor in use and placement state from the last Refresh. It starts as no monitor and Off.
    /// </summary>
    public (PosMonitor? Monitor, CustomerScreenState State) Status { get; private set; } = (null, CustomerScreenState.Off);

    /// <summary>
    /// Wires the caches, timers and event subscriptions, then starts polling at once. Dispose
    /// undoes all of this. The gauge lambdas capture only a weak reference, so once the instance is
    /// collected they report null.
    /// </summary>
    public PosCustomerScreen(Window pos, PosPrefs prefs, ICoreLog log)
    {
        _pos = pos;
        _prefs = prefs;
        _log = log;
        // Cached images live under the Pos app folder. Single-image downloads use ImageHttp with a
        // 20 s timeout, and range downloads for video use VideoHttp with a 10 min timeout.
        _images = new CustomerScreenImageCache(
            () => Path.Combine(WindowsAppPaths.For("Pos").Root, "customer-screen-images"),
            CustomerScreenImageCache.Http(ImageHttp), log,
            downloadRange: CustomerScreenImageCache.HttpRange(VideoHttp));
        _idle = new(_images, log);
        // The handler posts to the POS dispatcher so that ShowIdle always touches the board on the
        // UI thread.
        _idle.Changed += shown =>
            _pos.Dispatcher.BeginInvoke(() => ShowIdle(shown));

        _poll = new DispatcherTimer(DispatcherPriority.Background, pos.Dispatcher) { Interval = CustomerScreenPoll.Tick };
        _poll.Tick += (_, _) => PollTick();

        // Перетаскивание окна кассы по мониторам; короткий дебаунс — Windows шлёт
        // LocationChanged за каждый пиксель во время перетаскивания.
        _moved = new DispatcherTimer(DispatcherPriority.Background, pos.Dispatcher) { Interval = TimeSpan.FromMilliseconds(400) };
        // Because each move restarts the timer, Refresh runs once, 400 ms after the last
        // LocationChanged or StateChanged.
        _moved.Tick += (_, _) => { _moved.Stop(); Refresh(); };

        // Preferences read the site-resolved enabled value through this callback; Dispose sets it
        // back to null.
        _prefs.CustomerScreenSiteDefault = () => _siteEnabled;
        PosTheme.Changed += OnPosThemeChanged;
        SystemEvents.DisplaySettingsChanged += OnDisplaySettingsChanged;
        SystemEvents.PowerModeChanged += OnPowerModeChanged;
        // Both moves and window-state changes (maximise, restore) go through the same debounce.
        pos.LocationChanged += OnPosMoved;
        pos.StateChanged += OnPosMoved;

        _poll.Start();

        var self = new WeakReference<PosCustomerScreen>(this);
        // Each gauge read returns the maximum since the previous read and resets it, through
        // TakeMax.
        DiagJournal.Gauge("display.refreshMaxMs", () => self.TryGetTarget(out var me) ? me.TakeMax(ref me._refreshMaxMs) : null);
        DiagJournal.Gauge("display.standaloneMaxMs", () => self.TryGetTarget(out var me) ? me.TakeMax(ref me._standaloneMaxMs) : null);
        // Resident bytes converted to MiB; for example, 50,331,648 bytes reads as 48.0.
        DiagJournal.Gauge("display.imagesMiB", () => ScreenBoard.ImageUsage is { } u ? u.ResidentBytes / (1024.0 * 1024) : null);
        // Reported only once at least one decode has happened; otherwise the gauge reads null.
        DiagJournal.Gauge("display.imageDecodeMaxMs", () => ScreenBoard.ImageUsage is { } u && u.Decodes > 0 ? u.MaxDecodeMs : null);
    }

    /// <summary>
    /// Atomically swaps -1 in, so each sample is reported once. For example, a stored 12.3456 is
    /// returned as 12.35, and the next read gives null until Max records again.
    /// </summary>
    private double? TakeMax(ref double field)
    {
        var v = Interlocked.Exchange(ref field, -1);
        return v >= 0 ? Math.Round(v, 2) : null;
    }

    /// <summary>
    /// Lock-free maximum. It retries the compare-exchange only while v is still larger than the
    /// value just read. For example, cur 5 and v 7 tries to store 7; if another thread stored 9
    /// first, the loop rereads 9 and stops, because 7 &lt; 9. The initial -1 is beaten by any
    /// elapsed time.
    /// </summary>
    private static void Max(ref double field, double v)
    {
        double cur;
        do { cur = Volatile.Read(ref field); }
        while (v > cur && Interlocked.CompareExchange(ref field, v, cur) != cur);
    }

    /// <summary>
    /// While the screen is disabled there is no probe; NeedFull gets null and may still ask for a
    /// Refresh. While enabled, the process enumeration runs on the thread pool and its duration
    /// feeds the standalone gauge.
    /// </summary>
    private void PollTick()
    {
        if (_disposed) return;
        if (!_prefs.CustomerScreenEnabled)
        {
            if (_pollPlan.NeedFull(null, DateTimeOffset.UtcNow)) Refresh();
            return;
        }
        if (_probing) return;
        _probing = true;
        _ = Task.Run(() =>
        {
            var sw = Stopwatch.StartNew();
            var running = StandaloneRunning();
            Max(ref _standaloneMaxMs, sw.Elapsed.TotalMilliseconds);
            // `_probing` is cleared even after Dispose. `_disposed` is checked again because
            // disposal can happen while the probe runs.
            _pos.Dispatcher.BeginInvoke(DispatcherPriority.Background, () =>
            {
                _probing = false;
                if (!_disposed && _pollPlan.NeedFull(running, DateTimeOffset.UtcNow)) Refresh();
            });
        });
    }

    /// <summary>
    /// Returns every monitor plus the candidates for the customer screen, computed from that list
    /// and the monitor currently holding the POS window.
    /// </summary>
    public (IReadOnlyList<PosMonitor> All, IReadOnlyList<PosMonitor> Available) Monitors()
    {
        var all = Win32Monitors.All();
        var cur = Win32Monitors.Of(_pos);
        return (all, DravaTra.Display.CustomerScreen.Candidates(all, cur));
    }

    public event Action? Changed;

    public DravaTra.Display.CustomerScreenNotice Notice { get; private set; }

    public PosMonitor? TouchHome { get; private set; }

    /// <summary>
    /// Lines-only overload: site, workspace, place, locale and logo are carried over from the last
    /// input, so an earlier full Show keeps its configuration.
    /// </summary>
    public void Show(IReadOnlyList<string> lines) =>
        Show(CustomerScreenInput.Of(lines, false, false, _input.Site, _input.WorkspaceId, _input.PlaceName, _input.Locale, null, null, _input.LogoUrl));

    /// <summary>
    /// Posted to the POS dispatcher, so it can be called from any thread. The order matters: store
    /// the input, resolve the site configuration, advance the stage with its thanks settings (off
    /// and 5 s when absent), re-arm the thanks timer, refresh placement if site enablement changed,
    /// then redraw.
    /// </summary>
    public void Show(CustomerScreenInput input) => _pos.Dispatcher.BeginInvoke(() =>
        {
            if (_disposed) return;
            _input = input;
            _lines = input.Lines.ToArray();
            // A null site resolves through the Empty source.
            var res = (input.Site ?? CustomerScreenSiteSource.Empty).Resolve(
                input.WorkspaceId, CustomerScreenSupport.WindowsPos);
            var thanks = res.Config?.Thanks;
            _stage.Next(input, thanks?.On ?? false, thanks?.Seconds ?? 5, DateTimeOffset.UtcNow);
            ArmThanks();
            // `_siteEnabled` starts as null, so the first Show always differs and triggers one
            // Refresh.
            if (res.Enabled != _siteEnabled)
            {
                _siteEnabled = res.Enabled;
                Refresh();
            }

            // The stage and thanks timer are already updated here; the test timer's tick later
            // redraws from this latest input.
            if (_testTimer is not null) return;                 // идёт тестовый чек
            Redraw();
        });

    public bool Enabled => _prefs.CustomerScreenEnabled;

    public CustomerScreenPicture Picture => _picture;
    /// <summary>
    /// Starts as an empty legacy picture, so a board created before any Show shows the placeholder.
    /// </summary>
    private CustomerScreenPicture _picture = CustomerScreenPicture.LegacyOf(Array.Empty<string>());
    /// <summary>
    /// Input used by Redraw and by the lines-only Show overload; it starts as Idle.
    /// </summary>
    private CustomerScreenInput _input = CustomerScreenInput.Idle;

    /// <summary>
    /// Builds the picture with the current POS theme's id and base, a lookup from theme id to base,
    /// and the locale's thanks text. On any exception it logs and falls back to a legacy picture,
    /// which shows the raw lines only in the ticket and payment phases and nothing otherwise.
    /// </summary>
    private CustomerScreenPicture Build(CustomerScreenInput input, string phase)
    {
        try
        {
            var theme = PosTheme.Current;
            return CustomerScreenPictures.Build(input, phase, CustomerScreenSupport.WindowsPos,
                theme.Id, theme.Base, id => DravaTraThemes.ById(id)?.Base,
                CustomerScreenTexts.For(input.Locale).Thanks);
        }
        catch (Exception e)
        {
            _log.Warn(DisplayCat, "экран покупателя: настройка с сайта не разобрана — как раньше", e);
            return CustomerScreenPicture.LegacyOf(phase is "ticket" or "payment" ? input.Lines : Array.Empty<string>());
        }
    }

    /// <summary>
    /// Rebuilds the picture from `_input` and the stage phase, then renders it, syncs the window
    /// background and updates the idle holder.
    /// </summary>
    private void Redraw()
    {
        var prev = _picture;
        _picture = Build(_input, _stage.Phase);
        // Logs only when rev, legacy, theme or side changes, so repeated redraws of the same
        // configuration stay quiet.
        if (prev.View.Rev != _picture.View.Rev || prev.Legacy != _picture.Legacy ||
            prev.ThemeId != _picture.ThemeId || prev.View.Side != _picture.View.Side)
            _log.Info(DisplayCat, _picture.Legacy ? "экран покупателя: как раньше (раздела нет)"
                : $"экран покупателя по настройке: rev {_picture.View.Rev}, тема {_picture.ThemeId}, " +
                  $"сторона {_picture.View.Side}");
        _board?.Render(_picture, CustomerScreenTexts.For(_input.Locale));
        // A board that has no background of its own leaves the window on the default
        // `ScreenBoard.Bg`.
        if (_window is not null) _window.Background = _board?.Background ?? ScreenBoard.Bg;
        // For a legacy picture all three idle inputs are null, so the holder has nothing to show.
        _idle.Update(_picture.Legacy ? null : _picture.View.Config?.Idle,
            _picture.Legacy ? null : _picture.View.IdleVideo, _picture.Legacy ? null : _picture.View.LogoUrl);
    }

    /// <summary>
    /// Stores the holder's result before applying it, so that a board created later in Place gets
    /// the same state. With no board, nothing is drawn now.
    /// </summary>
    private void ShowIdle(CustomerScreenIdleShown shown)
    {
        if (_disposed) return;
        (_slides, _slideInterval, _videoFiles, _heldMode) = (shown.Slides, shown.IntervalSec, (shown.Video, shown.Poster), shown.HeldMode);
        _board?.SetHeld(_heldMode);
        _board?.SetSlides(_slides, _slideInterval);
        _board?.SetVideo(_videoFiles.Video, _videoFiles.Poster);
        _board?.SetLogo(shown.Logo);
        _log.Info(DisplayCat,
            $"экран покупателя: заставка — картинок {_slides.Count}, " +
            $"видео {(_videoFiles.Video is null ? "нет" : "есть")}, " +
            $"постер {(_videoFiles.Poster is null ? "нет" : "есть")}" +
            (_heldMode is null ? "" : $", прежняя ({_heldMode}) стоит, новая качается"));
    }

    /// <summary>
    /// Any previous timer is cancelled first. A timer is armed only when the stage has a thanks
    /// deadline. For example, a deadline 5 s ahead gives a 5 s interval, and a deadline already
    /// past gives 1 ms so the tick comes on the next pass.
    /// </summary>
    private void ArmThanks()
    {
        _thanksTimer?.Stop();
        _thanksTimer = null;
        if (_stage.ThanksUntil is not { } until) return;
        var wait = until - DateTimeOffset.UtcNow;
        _thanksTimer = new(DispatcherPriority.Normal, _pos.Dispatcher)
        {
            Interval = wait > TimeSpan.Zero ? wait : TimeSpan.FromMilliseconds(1)
        };
        _thanksTimer.Tick += (_, _) =>
        {
            _thanksTimer?.Stop();
            _thanksTimer = null;
            // Tick returns true when the phase moved on; the redraw is skipped while a test
            // receipt is shown.
            if (_stage.Tick(DateTimeOffset.UtcNow) && _testTimer is null) Redraw();
        };
        _thanksTimer.Start();
    }

    /// <summary>
    /// Posts the redraw to the POS dispatcher; it is skipped after Dispose and during a test
    /// receipt.
    /// </summary>
    private void OnPosThemeChanged(object? sender, EventArgs e)
    {
        _pos.Dispatcher.BeginInvoke(() => { if (!_disposed && _testTimer is null) Redraw(); });
    }

    /// <summary>
    /// Full placement pass: home the POS window, pick the monitor and state, place or hide the
    /// window, compute the notice, and raise Changed on any difference. FullDone is stamped before
    /// the work, so a failing pass still counts for the poll plan. The duration is recorded even
    /// when an exception is logged.
    /// </summary>
    public void Refresh()
    {
        if (_disposed) return;

        var sw = Stopwatch.StartNew();
        _pollPlan.FullDone(DateTimeOffset.UtcNow);
        try
        {
            var all = Win32Monitors.All();
            // Runs before Pick, because Pick reads the POS window's monitor and HomePos may just
            // have moved the window.
            HomePos(all);
            var cloned = Win32Displays.IsCloned();
            (PosMonitor? Monitor, CustomerScreenState State) now = DravaTra.Display.CustomerScreen.Pick(all, Win32Monitors.Of(_pos),
                _prefs.CustomerScreenEnabled, _prefs.CustomerScreenMonitor,
                _prefs.CustomerScreenEnabled && _pollPlan.StandaloneOr(StandaloneRunning), cloned);
            var prev = Status;
            Status = now;
            if (now.Monitor is { } m) Place(m);
            else Hide();

            var notice = NextNotice(now.State);
            // Monitor ids are compared through `?.`, so a change between none and some monitor
            // counts as a change.
            var changed = prev.State != now.State || prev.Monitor?.Id != now.Monitor?.Id || notice != Notice;
            Notice = notice;
            if (changed)
            {
                _log.Info(DisplayCat, now.Monitor is { } shown
                    ? $"экран покупателя на мониторе {shown.Id} ({shown.Width}×{shown.Height})"
                    : $"экран покупателя не показан: {now.State}");
                Changed?.Invoke();
            }
        }
        catch (Exception e) { _log.Warn(DisplayCat, "экран покупателя: мониторы", e); }

        // Recorded whether the pass succeeded or failed.
        Max(ref _refreshMaxMs, sw.Elapsed.TotalMilliseconds);
    }

    /// <summary>
    /// Priority order: the first-time detection hint, then keeping DetectionStopped while the state
    /// is ShowHere, then the extend Offer unless it was dismissed, then no notice. Because the
    /// shown flag is written to preferences, ShouldHint decides from it whether the hint comes
    /// again.
    /// </summary>
    private DravaTra.Display.CustomerScreenNotice NextNotice(CustomerScreenState state)
    {
        if (DravaTra.Display.CustomerScreen.ShouldHint(state, _prefs.CustomerScreenHintShown))
        {
            _prefs.CustomerScreenHintShown = true;
            return CustomerScreenNotice.DetectionStopped;
        }
        if (Notice == CustomerScreenNotice.DetectionStopped && state == CustomerScreenState.ShowHere)
            return Notice;
        if (DravaTra.Display.CustomerScreen.ShouldOfferExtend(state, _extendDismissed))
            return CustomerScreenNotice.Offer;
        return CustomerScreenNotice.None;
    }

    /// <summary>
    /// TouchHome is recomputed on every call. It is set only when no POS monitor is pinned in
    /// preferences and the home monitor is a touch one. The POS window is moved at most once per
    /// monitor layout. For example, a key might read
    /// "M1|0|0|1920|1080|True;M2|1920|0|1280|1024|False".
    /// </summary>
    private void HomePos(IReadOnlyList<PosMonitor> all)
    {
        var key = string.Join(";", all.Select(m => $"{m.Id}|{m.X}|{m.Y}|{m.Width}|{m.Height}|{m.Touch}"));
        var home = DravaTra.Display.CustomerScreen.PosHome(all, _prefs.PosMonitor);
        TouchHome = home is { Touch: true } && _prefs.PosMonitor is null ? home : null;
        // Before the POS window has a handle, the method returns without storing the key, so a
        // later Refresh tries again.
        if (key == _homedFor || new System.Windows.Interop.WindowInteropHelper(_pos).Handle == IntPtr.Zero) return;
        _homedFor = key;
        // The key is stored even when no move is needed. The monitor id comparison ignores case.
        if (home is null || string.Equals(Win32Monitors.Of(_pos), home.Id, StringComparison.OrdinalIgnoreCase)) return;
        MovePosTo(home);
    }

    /// <summary>
    /// A minimised window is left alone. The window is first set to Normal so the move applies to
    /// its restored bounds, then maximised again on the target monitor.
    /// </summary>
    private void MovePosTo(PosMonitor m)
    {
        if (_pos.WindowState == WindowState.Minimized) return;
        _log.Info(DisplayCat, $"окно кассы на мониторе {m.Id}{(m.Touch ? " (сенсорный)" : "")}");
        _pos.WindowState = WindowState.Normal;
        Win32Monitors.MoveInside(_pos, m);
        _pos.WindowState = WindowState.Maximized;
    }

    /// <summary>Расширяет рабочий стол на все мониторы (DisplaySwitch /extend);
    /// <c>false</c> — если процесс не стартовал.</summary>
    public bool Extend()
    {
        try
        {
            // Prefers the copy in the Windows system folder and falls back to the bare name when
            // that file is missing.
            var exe = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.System), "DisplaySwitch.exe");
            using var p = Process.Start(new ProcessStartInfo(File.Exists(exe) ? exe : "DisplaySwitch.exe", "/extend")
            { UseShellExecute = false, CreateNoWindow = true });
            _log.Info(DisplayCat, "расширить экраны: DisplaySwitch /extend");
            _homedFor = null;   // size could change — let the home move happen
            // True means only that a process was started, not that the display layout changed.
            return p is not null;
        }
        catch (Exception e) when (e is System.ComponentModel.Win32Exception or InvalidOperationException or IOException)
        { _log.Warn(DisplayCat, "расширить экраны", e); return false; }
    }

    /// <summary>
    /// Swap returns a (POS, screen) pair or null. Both ids are written to preferences so that
    /// Refresh honours them. The window is hidden before the POS window moves and is recreated by
    /// Refresh. Changed is raised explicitly because the notice may already have been cleared
    /// before Refresh compares it.
    /// </summary>
    public bool SwapMonitors()
    {
        if (DravaTra.Display.CustomerScreen.Swap(Win32Monitors.All(), Win32Monitors.Of(_pos), Status.Monitor?.Id) is not { } swap)
            return false;
        var (pos, screen) = swap;
        _prefs.PosMonitor = pos.Id;
        _prefs.CustomerScreenMonitor = screen.Id;
        if (Notice == CustomerScreenNotice.DetectionStopped) Notice = CustomerScreenNotice.None;
        Hide();
        MovePosTo(pos);
        _homedFor = null;
        Refresh();
        Changed?.Invoke();
        return true;
    }

    /// <summary>
    /// Persists the disabled setting and lets Refresh hide the window. Changed is raised here as
    /// well, because clearing the notice beforehand can hide the difference from Refresh.
    /// </summary>
    public void TurnOff()
    {
        _prefs.CustomerScreenEnabled = false;
        Notice = CustomerScreenNotice.None;
        Refresh();
        Changed?.Invoke();
    }

    /// <summary>
    /// Only dismissing the Offer notice is remembered. It stays dismissed until a display-settings
    /// change leaves more than one monitor.
    /// </summary>
    public void DismissNotice()
    {
        if (Notice == CustomerScreenNotice.Offer) _extendDismissed = true;
        Notice = CustomerScreenNotice.None;
        Changed?.Invoke();
    }

    /// <summary>
    /// Puts a large number on every monitor for 3 s; a second call first closes the previous
    /// overlays. A quarter of the shorter side becomes the margin around the digit. For example,
    /// 1920×1080 gives a 270 margin on each side, and the Viewbox scales the digit into the rest.
    /// </summary>
    public void Identify()
    {
        CloseIdentify();
        foreach (var (m, number) in DravaTra.Display.CustomerScreen.Identify(Win32Monitors.All()))
        {
            var size = Math.Min(m.Width, m.Height) / 4.0;
            var digit = new TextBlock
            {
                Text = number.ToString(System.Globalization.CultureInfo.InvariantCulture),
                Foreground = Brushes.White,
                FontWeight = FontWeights.Bold,
                HorizontalAlignment = System.Windows.HorizontalAlignment.Center,
                VerticalAlignment = System.Windows.VerticalAlignment.Center
            }.TestId("pos-monitor-number");
            var w = new Window
            {
                Title = $"DravaTra · {number}",
                WindowStyle = WindowStyle.None, ResizeMode = ResizeMode.NoResize,
                AllowsTransparency = true,
                Background = new SolidColorBrush(Color.FromArgb(176, 11, 13, 18)),
                ShowInTaskbar = false, ShowActivated = false, Topmost = true, Focusable = false,
                Content = new Viewbox { Child = digit, Margin = new Thickness(size) },
                WindowStartupLocation = WindowStartupLocation.Manual,
                Left = -32000, Top = -32000, Width = 10, Height = 10
            };
            // SourceInitialized is the first point where the window has a handle for
            // MakeNoActivate.
            w.SourceInitialized += (_, _) => Win32Monitors.MakeNoActivate(w);
            w.Show();
            Win32Monitors.PlaceTopmost(w, m);
            _identify.Add(w);
        }

        // A single timer closes every overlay of this call.
        _identifyTimer = new DispatcherTimer(DispatcherPriority.Normal, _pos.Dispatcher) { Interval = TimeSpan.FromSeconds(3) };
        _identifyTimer.Tick += (_, _) => CloseIdentify();
        _identifyTimer.Start();
    }

    /// <summary>
    /// Also used by Dispose, so overlays never outlive the instance.
    /// </summary>
    private void CloseIdentify()
    {
        _identifyTimer?.Stop();
        _identifyTimer = null;
        foreach (var w in _identify) w.Close();
        _identify.Clear();
    }

    /// <summary>Тестовый чек на экране на 10 секунд; нет окна экрана — <c>false</c>.</summary>
    public bool ShowTestReceipt(IReadOnlyList<string> lines)
    {
        // Draws straight onto the board, bypassing `_picture` and the stage, and returns false
        // when there is no window. A second call replaces the running test. After 10 s Redraw
        // restores the current picture. With no lines the phase is idle instead of ticket.
        if (_board is null) return false;
        _testTimer?.Stop();
        var input = _input with
        {
            Lines = lines,
            Ticket = CustomerDisplay.TicketOf(lines),
            Frozen = false
        };
        _board.Render(Build(input, lines.Count > 0 ? "ticket" : "idle"), CustomerScreenTexts.For(input.Locale));
        if (_window is not null) _window.Background = _board.Background;
        _testTimer = new DispatcherTimer(DispatcherPriority.Normal, _pos.Dispatcher) { Interval = TimeSpan.FromSeconds(10) };
        _testTimer.Tick += (_, _) =>
        {
            _testTimer?.Stop();
            _testTimer = null;
            Redraw();
        };
        _testTimer.Start();
        return true;
    }

    /// <summary>Запущена ли внешняя программа (процесс <c>GarvoraDisplay</c>).</summary>
    private static bool StandaloneRunning()
    {
        // Every `Process` object is disposed at once because only the count is needed. Any
        // enumeration failure counts as not running.
        try
        {
            var ps = Process.GetProcessesByName(StandaloneProcess);
            foreach (var p in ps) p.Dispose();
            return ps.Length > 0;
        }
        catch (Exception) { return false; }
    }

    /// <summary>Borderless window, positioned exactly on the target monitor.</summary>
    private void Place(PosMonitor m)
    {
        // The board and window are created lazily. The board is seeded with the held idle state
        // and the current picture before the window shows, so the first frame is already current.
        if (_window is null)
        {
            _board = new ScreenBoard();
            _board.SetHeld(_heldMode);
            _board.SetSlides(_slides, _slideInterval);
            _board.SetVideo(_videoFiles.Video, _videoFiles.Poster);
            // Video failures are only logged; the board itself switches to the poster.
            _board.VideoFailed = reason => _log.Warn(DisplayCat,
                "видео заставки не играет — постер: " + reason, null);
            _board.Render(_picture, CustomerScreenTexts.For(_input.Locale));
            _window = new Window
            {
                Title = "DravaTra · Customer",
                WindowStyle = WindowStyle.None, ResizeMode = ResizeMode.NoResize,
                ShowInTaskbar = false, ShowActivated = false, Topmost = true, Focusable = false,
                Cursor = Cursors.None,      // customer screen, nobody to click there
                Background = _board.Background ?? ScreenBoard.Bg,
                Content = _board,
                WindowStartupLocation = WindowStartupLocation.Manual,
                Left = -32000, Top = -32000, Width = 10, Height = 10
            };
            _window.SourceInitialized += (_, _) => Win32Monitors.MakeNoActivate(_window);
            // If the window is closed from outside, the fields are cleared so that the next Place
            // builds a new one. Hide clears `_window` before closing, so this handler then has
            // nothing left to undo.
            _window.Closed += (_, _) => { _window = null; _board = null; _placedKey = null; };
            _window.Show();
            _placedKey = null;          // new window — re-home even onto the same monitor
            // The display is kept awake only while the window exists; Hide releases it.
            KeepScreenOn(true);
        }

        // Unlike the HomePos key, this key leaves out the touch flag. For example,
        // "M2|1920|0|1280|1024" repositions the window only when one of these values changes.
        var key = $"{m.Id}|{m.X}|{m.Y}|{m.Width}|{m.Height}";
        if (key == _placedKey) return;
        _placedKey = key;
        Win32Monitors.PlaceTopmost(_window, m);
    }

    /// <summary>
    /// Clears the fields before closing, so the Closed handler and later calls see no window. The
    /// video is released explicitly, and keeping the screen on is switched off.
    /// </summary>
    private void Hide()
    {
        if (_window is null) return;
        var w = _window;
        _window = null;
        _board?.CloseVideo();
        _board = null;
        _placedKey = null;
        w.Close();
        KeepScreenOn(false);
    }

    /// <summary>
    /// Posted to the POS dispatcher. Clearing `_placedKey` forces re-placement even when the
    /// geometry key looks the same. The extend offer can come back only when more than one monitor
    /// remains.
    /// </summary>
    private void OnDisplaySettingsChanged(object? sender, EventArgs e)
    {
        _pos.Dispatcher.BeginInvoke(() =>
        {
            _placedKey = null;
            if (Win32Monitors.All().Count > 1) _extendDismissed = false;
            Refresh();
        });
    }

    /// <summary>
    /// Only a resume triggers work: the window is placed again and the layout refreshed.
    /// </summary>
    private void OnPowerModeChanged(object? sender, Microsoft.Win32.PowerModeChangedEventArgs e)
    {
        if (e.Mode != PowerModes.Resume) return;
        _pos.Dispatcher.BeginInvoke(() => { _placedKey = null; Refresh(); });
    }

    /// <summary>
    /// Stop then Start restarts the 400 ms countdown on every move.
    /// </summary>
    private void OnPosMoved(object? sender, EventArgs e)
    {
        _moved.Stop();
        _moved.Start();
    }

    /// <summary>
    /// Idempotent. `_disposed` is set first, so dispatcher callbacks already queued return early.
    /// Handlers on static events are removed, because those events would otherwise keep this
    /// instance reachable.
    /// </summary>
    public void Dispose()
    {
        if (_disposed) return;
        _disposed = true;
        PosTheme.Changed -= OnPosThemeChanged;
        _prefs.CustomerScreenSiteDefault = null;
        _thanksTimer?.Stop();
        _idle.Dispose();
        SystemEvents.DisplaySettingsChanged -= OnDisplaySettingsChanged;
        SystemEvents.PowerModeChanged -= OnPowerModeChanged;
        _pos.LocationChanged -= OnPosMoved;
        _pos.StateChanged -= OnPosMoved;
        _poll.Stop();
        _moved.Stop();
        _testTimer?.Stop();
        CloseIdentify();
        Hide();
    }

    /// <summary>
    /// Flags passed to the Windows SetThreadExecutionState call.
    /// </summary>
    [Flags]
    private enum ExecutionState : uint
    {
        SystemRequired = 0x1, DisplayRequired = 0x2, Continuous = 0x80000000
    }

    [DllImport("kernel32.dll", EntryPoint = "SetThreadExecutionState")]
    private static extern uint SetThreadExecutionState(ExecutionState flags);

    /// <summary>
    /// Continuous with System and Display required keeps the system and display awake until the
    /// next call; Continuous alone clears those requirements. Failures are swallowed, so the screen
    /// still works without this.
    /// </summary>
    private static void KeepScreenOn(bool on)
    {
        try
        {
            SetThreadExecutionState(on
                ? ExecutionState.Continuous | ExecutionState.SystemRequired | ExecutionState.DisplayRequired
                : ExecutionState.Continuous);
        }
        catch (Exception) { }
    }

    /// <summary>
    /// Static twin of Build for callers without an instance: the same theme inputs and the same
    /// legacy fallback, but no logging.
    /// </summary>
    public static CustomerScreenPicture PictureOf(CustomerScreenInput input, string phase)
    {
        try
        {
            var theme = PosTheme.Current;
            return CustomerScreenPictures.Build(input, phase, CustomerScreenSupport.WindowsPos,
                theme.Id, theme.Base, id => DravaTraThemes.ById(id)?.Base,
                CustomerScreenTexts.For(input.Locale).Thanks);
        }
        catch { return CustomerScreenPicture.LegacyOf(phase is "ticket" or "payment" ? input.Lines : Array.Empty<string>()); }
    }

    /// <summary>Картинка экрана покупателя 1280×720, вписанная в доступное место.</summary>
    public static FrameworkElement PreviewBoard(CustomerScreenPicture picture, string locale)
    {
        // A fixed 1280×720 board inside a Border of the same size, scaled uniformly by the
        // Viewbox. The Border repeats the board's background, with the default when the board sets
        // none.
        var board = new ScreenBoard { Width = 1280, Height = 720 };
        board.Render(picture, CustomerScreenTexts.For(locale));
        var frame = new Border
        {
            Child = board, Width = 1280, Height = 720,
            Background = board.Background ?? ScreenBoard.Bg
        };
        return new Viewbox { Child = frame, Stretch = Stretch.Uniform, StretchDirection = StretchDirection.Both };
    }

    /// <summary>Номер монитора, на котором сейчас показан экран покупателя; <c>null</c> — не показан.</summary>
    public int? ShownMonitorNumber()
    {
        // A number is returned only in the ShowHere state with a monitor; any failure while
        // numbering gives null.
        var (monitor, state) = Status;
        if (state != CustomerScreenState.ShowHere || monitor is null) return null;
        try { return DravaTra.Display.CustomerScreen.Number(Win32Monitors.All(), monitor); }
        catch { return null; }
    }

    /// <summary>Отдельное окно с демонстрационной картинкой экрана по описанию «тема · фаза»;
    /// <c>null</c> — описание не разобрано или тема неизвестна.</summary>
    public static Window? Preview(string spec, double width, double height, (string Video, string Poster)? video = null)
    {
        // Returns null when the spec does not parse into (theme, phase) or the theme id is
        // unknown.
        if (CustomerScreenDemo.ParseSpec(spec) is not { } parsed || DravaTraThemes.ById(parsed.Item1) is null)
            return null;
        var (theme, phase) = parsed;

        CustomerScreenPicture picture;
        // With a video pair, a demo site is built from a JSON idle config with mode "video" and
        // the two URLs, with the ticket side set to "right", and rendered on the dark theme.
        // Otherwise the demo picture for the parsed theme is used.
        if (video is { } v)
        {
            var idle = new JsonObject
            {
                ["mode"] = "video",
                ["video"] = new JsonObject { ["url"] = v.Video, ["posterUrl"] = v.Poster }
            };
            var input = CustomerScreenDemo.Input(CustomerScreenDemo.Site(theme, "right", idle.ToJsonString(), null), phase);
            picture = CustomerScreenPictures.Build(input, phase, CustomerScreenSupport.WindowsPos,
                "dark", ThemeBase("dark") ?? "dark", ThemeBase, "Thank you!");
        }
        else
            picture = CustomerScreenDemo.Picture(theme, phase, CustomerScreenSupport.WindowsPos, ThemeBase, "dark");

        var board = new ScreenBoard();
        board.Render(picture, CustomerScreenTexts.For("en"));
        // Separate cache in the temp folder, with no logger, so previews do not share the POS
        // image folder.
        var images = new CustomerScreenImageCache(
            () => Path.Combine(Path.GetTempPath(), "dravatra-preview-media"),
            CustomerScreenImageCache.Http(ImageHttp), null,
            downloadRange: CustomerScreenImageCache.HttpRange(VideoHttp));
        var holder = new CustomerScreenIdleHolder(images, null);
        // Captures the calling thread's dispatcher; holder updates are posted back to it.
        var dispatcher = Dispatcher.CurrentDispatcher;

        void Apply(CustomerScreenIdleShown shown)
        {
            board.SetHeld(shown.HeldMode);
            board.SetSlides(shown.Slides, shown.IntervalSec);
            board.SetVideo(shown.Video, shown.Poster);
            board.SetLogo(shown.Logo);
        }

        holder.Changed += shown => dispatcher.BeginInvoke(() => Apply(shown));
        holder.Update(picture.Legacy ? null : picture.View.Config?.Idle,
            picture.Legacy ? null : picture.View.IdleVideo, picture.Legacy ? null : picture.View.LogoUrl);
        // Applies the holder's current state at once, so the window opens with whatever is already
        // available before asynchronous updates arrive.
        Apply(holder.Shown);

        var window = new Window
        {
            Title = "DravaTra · customer screen · " + theme + " · " + phase,
            Width = width, Height = height,
            WindowStartupLocation = WindowStartupLocation.Manual, Left = 0, Top = 0,
            ResizeMode = ResizeMode.NoResize,
            Background = board.Background,
            Content = board
        };
        // The holder lives as long as the preview window.
        window.Closed += (_, _) => holder.Dispose();
        return window;
    }

    /// <summary>
    /// Static clients, shared by every instance and by previews.
    /// </summary>
    private static readonly System.Net.Http.HttpClient ImageHttp = new() { Timeout = TimeSpan.FromSeconds(20) };
    private static readonly System.Net.Http.HttpClient VideoHttp = new() { Timeout = TimeSpan.FromMinutes(10) };

    /// <summary>
    /// Returns null for an unknown theme id.
    /// </summary>
    internal static string? ThemeBase(string id) => DravaTraThemes.ById(id)?.Base;

    /// <summary>
    /// Rebuilds its whole Content on each Draw from the shown picture plus the idle state: slides,
    /// video, poster, logo and held mode. Each Draw tells the shared bitmap cache which image keys
    /// are in use. Images not yet decoded at the requested size are tracked in `_waiting`, and a
    /// redraw is queued when the cache reports them ready.
    /// </summary>
    private sealed class ScreenBoard : UserControl
    {
        /// <summary>
        /// Default background, also used by the outer window when a picture sets none.
        /// </summary>
        public static readonly Brush Bg = Ux.Argb(0xFF0B0D12);
        private static readonly Brush Fg = Ux.Argb(0xFFFFFFFF);
        private static readonly Brush IdleBrush = Ux.Argb(0xFF8B91A3);

        /// <summary>
        /// Exists only while more than one slide is set; its ticks redraw while slides are showing.
        /// </summary>
        private DispatcherTimer? _slideTimer;
        /// <summary>
        /// Coalesces image-ready callbacks into at most one queued redraw.
        /// </summary>
        private bool _redrawQueued;
        /// <summary>
        /// Last slide that rendered, together with its cache key; shown again while the next one is
        /// not ready.
        /// </summary>
        private (ImageSource Image, string Key)? _lastSlide;
        private string? _videoPath, _posterPath;
        private MediaElement? _media;
        /// <summary>
        /// `_mediaPlaced` is reset at the start of each DrawCore and set when the video is put into
        /// the tree; ParkVideo pauses the media when it stayed unset.
        /// </summary>
        private bool _videoOpened, _videoFailed, _mediaPlaced;
        /// <summary>
        /// While set, this mode replaces the picture's own idle mode.
        /// </summary>
        private string? _heldMode;

        public Action<string>? VideoFailed { get; set; }
        private CustomerScreenPicture _shown = CustomerScreenPicture.LegacyOf(Array.Empty<string>());
        /// <summary>
        /// Default texts used until the first Render supplies localised ones.
        /// </summary>
        private CustomerScreenTexts _texts = new("Thank you!", "You saved {amount}", "To pay");
        /// <summary>
        /// Starting at -1 guarantees that the first real size change triggers a redraw.
        /// </summary>
        private double _drawnHeight = -1, _drawnWidth = -1;
        private IReadOnlyList<string> _slides = Array.Empty<string>();
        private int _slideInterval = 8;
        /// <summary>
        /// Start time from which `SlideAt` computes the current slide index.
        /// </summary>
        private DateTimeOffset _slidesSince = DateTimeOffset.UtcNow;
        private string? _logoPath;
        /// <summary>
        /// One bitmap cache shared by every board, previews included. It is created on first
        /// access.
        /// </summary>
        private static CustomerScreenBitmaps<BitmapSource>? s_images;

        /// <summary>
        /// Keys of the images used by the last Draw, reported to the cache by Images.Show.
        /// </summary>
        private readonly HashSet<string> _drawKeys = new(StringComparer.Ordinal);

        /// <summary>
        /// Plan keys of images drawn at a size other than the one requested; only these trigger a
        /// redraw on Ready.
        /// </summary>
        private readonly HashSet<string> _waiting = new(StringComparer.Ordinal);

        /// <summary>Доля ширины окна, которую занимает заставка.</summary>
        private double _idleWidth = 1.0;

        /// <summary>
        /// Loaded subscribes to image readiness and restarts the slide timer. Unloaded unsubscribes
        /// and reports an empty key set to the cache. SizeChanged redraws only when the size moved
        /// more than 0.5 since the last draw. The constructor draws once, so the board has content
        /// before any Render.
        /// </summary>
        public ScreenBoard()
        {
            Focusable = false;
            this.TestId("pos-customer-screen");
            Loaded += (_, _) => { Images.Ready += OnImageReady; _slideTimer?.Start(); };
            Unloaded += (_, _) => { Images.Ready -= OnImageReady; Images.Show(this, Array.Empty<string>()); _slideTimer?.Stop(); };
            SizeChanged += (_, _) =>
            {
                if (Math.Abs(ActualHeight - _drawnHeight) <= 0.5 && Math.Abs(ActualWidth - _drawnWidth) <= 0.5) return;
                Draw();
            };
            Draw();
        }

        /// <summary>
        /// Does nothing when both the list and the interval are unchanged. A new list cancels cache
        /// warm-up, and an empty list drops the fallback slide. The interval is clamped to at least
        /// 1 s, so 0 becomes 1. The timer exists only for two or more slides, and SlideAt derives
        /// the index from elapsed time.
        /// </summary>
        public void SetSlides(IReadOnlyList<string> paths, int intervalSec)
        {
            if (paths.SequenceEqual(_slides) && intervalSec == _slideInterval) return;
            if (!paths.SequenceEqual(_slides)) Images.CancelWarm();
            if (paths.Count == 0) _lastSlide = null;
            (_slides, _slideInterval, _slidesSince) = (paths, Math.Max(1, intervalSec), DateTimeOffset.UtcNow);
            _slideTimer?.Stop();
            _slideTimer = null;
            if (paths.Count > 1)
            {
                _slideTimer = new DispatcherTimer(DispatcherPriority.Background, Dispatcher)
                {
                    Interval = TimeSpan.FromSeconds(_slideInterval)
                };
                _slideTimer.Tick += (_, _) => { if (ShowsSlides) Draw(); };
                // An unloaded board starts its timer when it is loaded again.
                if (IsLoaded) _slideTimer.Start();
            }
            Draw();
        }

        /// <summary>
        /// Slides show only for a themed picture in images mode, with slides present, outside the
        /// thanks phase.
        /// </summary>
        private bool ShowsSlides => !_shown.Legacy && IdleModeShown == "images" && _slides.Count > 0
            && _shown.Phase != "thanks";

        private string? IdleModeShown => _heldMode ?? _shown.View.IdleMode;

        public void SetHeld(string? mode)
        {
            if (mode == _heldMode) return;
            _heldMode = mode;
            Draw();
        }

        /// <summary>
        /// A new video path closes the current media and resets the opened and failed flags. A
        /// change of poster alone keeps the playback running.
        /// </summary>
        public void SetVideo(string? video, string? poster)
        {
            if (video == _videoPath && poster == _posterPath) return;
            if (video != _videoPath) { CloseVideo(); _videoOpened = false; _videoFailed = false; }
            _videoPath = video;
            _posterPath = poster;
            Draw();
        }

        public void SetLogo(string? path)
        {
            if (path == _logoPath) return;
            _logoPath = path;
            Draw();
        }

        /// <summary>
        /// Null for a legacy picture, when the picture has no logo URL, or while the local path is
        /// not yet known.
        /// </summary>
        private ImageSource? LogoImage(CustomerScreenPicture p, double w, double h) =>
            p.Legacy || p.View.LogoUrl is null || _logoPath is not { } path ? null : Img(path, Box(w, h), out _);

        /// <summary>
        /// `_media` is cleared first, so the identity checks in the Media handlers ignore late
        /// events from this element. It is then detached, stopped, closed and emptied.
        /// </summary>
        public void CloseVideo()
        {
            if (_media is not { } m) return;
            _media = null;
            Detach(m);
            m.Stop();
            m.Close();
            m.Source = null;
        }

        private bool PlaysVideo => _videoPath is not null && !_videoFailed;
        /// <summary>
        /// Video idle needs a themed picture in video mode outside the thanks phase, with either a
        /// playable video or a poster.
        /// </summary>
        private bool ShowsVideo => !_shown.Legacy && IdleModeShown == "video"
            && _shown.Phase != "thanks" && (PlaysVideo || _posterPath is not null);

        /// <summary>
        /// Creates at most one muted, manually controlled element. Its handlers act only while it
        /// is still `_media`. The video loops by seeking to zero at the end. On failure it marks
        /// the video failed, reports the exception type name, closes the media and redraws, so the
        /// poster takes over.
        /// </summary>
        private MediaElement Media()
        {
            if (_media is not null) return _media;
            var m = new MediaElement
            {
                Focusable = false,
                IsHitTestVisible = false,
                LoadedBehavior = MediaState.Manual,
                UnloadedBehavior = MediaState.Manual,
                IsMuted = true,
                Volume = 0,
                Stretch = Stretch.Uniform
            };
            m.MediaOpened += (_, _) => { if (_media == m) { _videoOpened = true; Draw(); } };
            m.MediaEnded += (_, _) => { if (_media == m) { m.Position = TimeSpan.Zero; m.Play(); } };
            m.MediaFailed += (_, e) =>
            {
                if (_media != m) return;
                _videoFailed = true;
                VideoFailed?.Invoke(e.ErrorException?.GetType().Name ?? "MediaFailed");
                CloseVideo();
                Draw();
            };
            // It is only called when PlaysVideo is true, so `_videoPath` is not null here.
            m.Source = new Uri(_videoPath!);
            return _media = m;
        }

        /// <summary>
        /// A WPF element has one parent, so the media element is removed from whichever panel,
        /// decorator or content host held it before it is added to a new grid.
        /// </summary>
        private static void Detach(FrameworkElement e)
        {
            switch (e.Parent)
            {
                case Panel p: p.Children.Remove(e); break;
                case Decorator d: d.Child = null; break;
                case ContentControl c: c.Content = null; break;
            }
        }

        /// <summary>
        /// The poster shows alone when there is no playable video, or under the video until
        /// MediaOpened. The video goes on top as the later child. Returns null when neither one is
        /// available.
        /// </summary>
        private FrameworkElement? VideoIdle()
        {
            var grid = new Grid { ClipToBounds = true };
            if (_posterPath is not null && (!PlaysVideo || !_videoOpened))
                if (Img(_posterPath, IdleBox(), out _) is { } poster)
                    grid.Children.Add(new Image { Source = poster, Stretch = Stretch.Uniform }.TestId("pos-customer-screen-idle-poster"));
            if (PlaysVideo)
            {
                var m = Media();
                Detach(m);
                grid.Children.Add(m.TestId("pos-customer-screen-idle-video"));
                _mediaPlaced = true;
                m.Play();
            }
            return grid.Children.Count == 0 ? null : grid;
        }

        /// <summary>
        /// Cost is estimated at 4 bytes per pixel, so 1920×1080 counts as 8,294,400 bytes against a
        /// budget of 48 MiB. Callbacks are posted at Background priority to the dispatcher of the
        /// thread that first used the cache.
        /// </summary>
        private static CustomerScreenBitmaps<BitmapSource> Images
        {
            get
            {
                if (s_images is not null) return s_images;
                var ui = Dispatcher.CurrentDispatcher;
                return s_images = new(Probe, DecodeFile, b => (long)b.PixelWidth * 4 * b.PixelHeight,
                    a => ui.BeginInvoke(DispatcherPriority.Background, a),
                    48L * 1024 * 1024);
            }
        }

        /// <summary>Снимок для журнала.</summary>
        public static CustomerScreenImageUsage? ImageUsage => s_images?.Usage();

        /// <summary>
        /// Reads only the header for width and height. The sharing flags let other code replace or
        /// delete the file while it is open.
        /// </summary>
        private static (int W, int H)? Probe(string path)
        {
            using var fs = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite | FileShare.Delete);
            return PhotoHeader.TryRead(fs);
        }

        /// <summary>
        /// OnLoad decodes fully during EndInit, so the stream can be closed afterwards. Setting
        /// only one decode dimension keeps the aspect ratio. Freezing makes the bitmap usable from
        /// other threads. Any failure returns null.
        /// </summary>
        private static BitmapSource? DecodeFile(string path, PhotoDecodePlan plan)
        {
            try
            {
                using var fs = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite | FileShare.Delete,
                    bufferSize: 64 * 1024, FileOptions.SequentialScan);
                var bi = new BitmapImage();
                bi.BeginInit();
                bi.CacheOption = BitmapCacheOption.OnLoad;
                if (plan.Known) bi.DecodePixelWidth = plan.Width;
                else bi.DecodePixelHeight = plan.Height;
                bi.StreamSource = fs;
                bi.EndInit();
                bi.Freeze();
                return bi;
            }
            catch (Exception) { return null; }
        }

        /// <summary>
        /// Converts a box in device-independent units to pixels with the horizontal DPI scale. It
        /// falls back to a scale of 1 when the DPI cannot be read.
        /// </summary>
        private (int W, int H) Box(double dipW, double dipH)
        {
            double s;
            try { s = VisualTreeHelper.GetDpi(this).DpiScaleX; }
            catch (Exception) { s = 1; }
            return CustomerScreenImagePlan.Box(dipW, dipH, s);
        }

        /// <summary>
        /// The idle area covers `_idleWidth` of the board's width. Before layout the box is empty.
        /// </summary>
        private (int W, int H) IdleBox() =>
            ActualWidth > 0 && ActualHeight > 0 ? Box(ActualWidth * _idleWidth, ActualHeight) : Box(0, 0);

        private ImageSource? Img(string path, (int W, int H) box, out bool failed) => Img(path, box, out failed, out _);

        /// <summary>
        /// Records the cache key for Images.Show. Inexact results that did not fail are remembered
        /// by the requested plan key, so that OnImageReady can match the later decode.
        /// </summary>
        private ImageSource? Img(string path, (int W, int H) box, out bool failed, out string? key)
        {
            var g = Images.Get(path, box.W, box.H, true);
            failed = g.Failed;
            key = g.Key;
            if (g.Key is { } k) _drawKeys.Add(k);
            if (!g.Exact && !g.Failed) _waiting.Add(CustomerScreenImagePlan.Key(path, box.W, box.H));
            return g.Image;
        }

        /// <summary>
        /// Ignores keys this board is not waiting for, and queues at most one redraw at a time.
        /// </summary>
        private void OnImageReady(string key, string path)
        {
            if (!_waiting.Contains(key) || _redrawQueued) return;
            _redrawQueued = true;
            Dispatcher.BeginInvoke(DispatcherPriority.Background, () => { _redrawQueued = false; Draw(); });
        }

        public void Render(CustomerScreenPicture picture, CustomerScreenTexts texts)
        {
            // Skipped only when the picture and texts are unchanged and content already exists.
            if (picture.Equals(_shown) && texts == _texts && Content is not null) return;
            (_shown, _texts) = (picture, texts);
            Draw();
        }

        /// <summary>
        /// The per-draw sets and the idle width are reset first, because DrawCore may narrow the
        /// idle width and fill the sets. The used keys are reported afterwards.
        /// </summary>
        private void Draw()
        {
            _drawKeys.Clear();
            _waiting.Clear();
            _idleWidth = 1;
            DrawCore();
            Images.Show(this, _drawKeys);
        }

        private void DrawCore()
        {
            _drawnHeight = ActualHeight;
            _drawnWidth = ActualWidth;
            var p = _shown;
            // The scale factor comes from the board's height times the picture's text scale; every
            // size below is multiplied by it.
            var k = CustomerScreen.Scale(ActualHeight) * p.View.TextScale;
            _mediaPlaced = false;
            // Legacy pictures, and pictures without a theme, use the plain line view on the
            // default colours.
            if (p.Legacy || p.ThemeId is null)
            {
                Background = Bg;
                Content = Legacy(p.View.Lines, k);
                ParkVideo();
                return;
            }
            var t = new Palette(DravaTraThemes.Resolve(p.ThemeId, p.ThemeBase));
            Background = t.Bg;
            var board = new Grid { Background = t.Bg };
            // Before layout the board assumes 1920 wide and 1080 high, so side selection still
            // gets a value.
            var w = ActualWidth > 0 ? ActualWidth : 1920;

            switch (p.Phase)
            {
                case "thanks":
                    board.Children.Add(Thanks(p, t, k));
                    break;
                case "ticket" or "payment":
                {
                    // The side is "full", "left" or "right". For "left" the ticket takes 45 star
                    // units in column 0 and the idle area 55 in column 1; "right" mirrors this.
                    var side = p.SideFor(w, ActualHeight > 0 ? ActualHeight : 1080);
                    var ticket = TicketColumn(p, t, k);
                    if (side == "full")
                    {
                        // In full mode the ticket is capped at 960 scaled units.
                        ticket.MaxWidth = 960 * k;
                        board.Children.Add(ticket);
                    }
                    else
                    {
                        board.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(side == "left" ? 45 : 55, GridUnitType.Star) });
                        board.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(side == "left" ? 55 : 45, GridUnitType.Star) });
                        var column = new Border { Background = t.Panel, BorderBrush = t.Divider, BorderThickness = side == "left" ? new Thickness(0, 0, 1, 0) : new Thickness(1, 0, 0, 0), Child = ticket };
                        _idleWidth = side == "left" ? 0.55 : 0.45;
                        // The idle content beside the ticket uses 0.8 of the scale.
                        var idle = Idle(p, t, k * 0.8);
                        Grid.SetColumn(column, side == "left" ? 0 : 1);
                        Grid.SetColumn(idle, side == "left" ? 1 : 0);
                        board.Children.Add(idle);
                        board.Children.Add(column.TestId("pos-customer-screen-side-" + side));
                    }
                    break;
                }
                default:
                    board.Children.Add(Idle(p, t, k));
                    break;
            }

            Content = board;
            ParkVideo();
        }

        /// <summary>
        /// When this draw did not place the video, the element is detached and paused, so it
        /// neither plays hidden nor loses its position.
        /// </summary>
        private void ParkVideo()
        {
            if (!_mediaPlaced && _media is { } m) { Detach(m); m.Pause(); }
        }

        /// <summary>
        /// With no lines, a placeholder brand text is shown; otherwise the lines are shown as they
        /// are.
        /// </summary>
        private static UIElement Legacy(IReadOnlyList<string> lines, double k)
        {
            var root = new Grid { Background = Bg };
            if (lines.Count == 0)
                root.Children.Add(new TextBlock
                {
                    Text = "Garvora", Foreground = IdleBrush, FontSize = 36 * k,
                    HorizontalAlignment = WpfHA.Center, VerticalAlignment = VerticalAlignment.Center
                }.TestId("pos-customer-screen-idle"));
            else
                root.Children.Add(LinesView(lines, Fg, k, null));
            return root;
        }

        /// <summary>
        /// The last line is treated as the total: larger, extra bold and in totalBrush when one is
        /// given. On load the view scrolls to the end, so the latest lines and the total stay
        /// visible on overflow.
        /// </summary>
        private static ScrollViewer LinesView(IReadOnlyList<string> lines, Brush fg, double k, Brush? totalBrush)
        {
            var panel = new StackPanel { HorizontalAlignment = WpfHA.Center };
            for (var i = 0; i < lines.Count; i++)
            {
                var total = i == lines.Count - 1;
                panel.Children.Add(new TextBlock
                {
                    Text = lines[i],
                    Foreground = total && totalBrush is not null ? totalBrush : fg,
                    TextAlignment = TextAlignment.Center,
                    TextWrapping = TextWrapping.Wrap,
                    HorizontalAlignment = WpfHA.Center,
                    FontSize = (total ? 56 : 26) * k,
                    FontWeight = total ? FontWeights.ExtraBold : FontWeights.Normal,
                    Margin = new Thickness(0, i == 0 ? 0 : 12 * k, 0, 0)
                }.TestId(total ? "pos-customer-screen-total" : $"pos-customer-screen-line-{i}"));
            }

            var scroll = new ScrollViewer
            {
                VerticalScrollBarVisibility = ScrollBarVisibility.Hidden,
                HorizontalScrollBarVisibility = ScrollBarVisibility.Disabled,
                VerticalAlignment = VerticalAlignment.Center,
                Padding = new Thickness(32, 24, 32, 24),
                Content = panel,
                Focusable = false
            };
            scroll.Loaded += (_, _) => scroll.ScrollToEnd();
            return scroll;
        }

        /// <summary>
        /// Precedence: video, then a slide, then logo and text. Text mode drops the logo and uses
        /// its own colour and size. The place name is added only in text mode, when it is non-empty
        /// and differs from the idle text.
        /// </summary>
        private FrameworkElement Idle(CustomerScreenPicture p, Palette t, double k)
        {
            if (ShowsVideo && VideoIdle() is { } video)
                return video;
            if (ShowsSlides && Slide() is { } slide)
                return new Image { Source = slide, Stretch = Stretch.Uniform, Margin = new Thickness(24 * k) }
                    .TestId("pos-customer-screen-idle-image");
            var box = new StackPanel { HorizontalAlignment = WpfHA.Center, VerticalAlignment = VerticalAlignment.Center, Margin = new Thickness(32 * k) };
            var text = p.View.IdleMode == "text";
            if (!text && LogoImage(p, 360 * k, 240 * k) is { } logo)
                box.Children.Add(new Image
                {
                    Source = logo, Stretch = Stretch.Uniform,
                    MaxWidth = 360 * k, MaxHeight = 240 * k, Margin = new Thickness(0, 0, 0, 16 * k)
                }.TestId("pos-customer-screen-idle-logo"));
            box.Children.Add(new TextBlock
            {
                Text = p.IdleText, Foreground = text ? t.Text : t.Secondary,
                FontSize = (text ? 48 : 50.4) * k, FontWeight = FontWeights.Bold,
                TextAlignment = TextAlignment.Center, TextWrapping = TextWrapping.Wrap,
                HorizontalAlignment = WpfHA.Center
            }.TestId("pos-customer-screen-idle"));
            if (text && p.PlaceName.Length > 0 && p.PlaceName != p.IdleText)
                box.Children.Add(new TextBlock
                {
                    Text = p.PlaceName, Foreground = t.Muted, FontSize = 26 * k, Margin = new Thickness(0, 16 * k, 0, 0),
                    TextAlignment = TextAlignment.Center, TextWrapping = TextWrapping.Wrap,
                    HorizontalAlignment = WpfHA.Center
                }.TestId("pos-customer-screen-idle-name"));
            return box;
        }

        /// <summary>
        /// Starts at the time-based index and tries each slide once, skipping failed ones. For
        /// example, 3 slides starting at 2 try 2, 0, 1. A slide that is not ready stops the search,
        /// and the last good slide is reused so the screen does not go blank. The next slide is
        /// prefetched.
        /// </summary>
        private ImageSource? Slide()
        {
            var box = IdleBox();
            var start = CustomerScreenImageCache.SlideAt(_slidesSince, DateTimeOffset.UtcNow, _slideInterval, _slides.Count);
            for (var i = 0; i < _slides.Count; i++)
            {
                var path = _slides[(start + i) % _slides.Count];
                var img = Img(path, box, out var failed, out var key);
                if (failed) continue;
                if (img is null || key is null) break;
                _lastSlide = (img, key);
                if (_slides.Count > 1)
                    Images.Prefetch(_slides[(start + i + 1) % _slides.Count], box.W, box.H);
                return img;
            }
            if (_lastSlide is { } last) { _drawKeys.Add(last.Key); return last.Image; }
            return null;
        }

        /// <summary>
        /// The change line comes first when the ticket has change. The thanks text comes from the
        /// picture, or the localised default when empty. The place name goes below.
        /// </summary>
        private FrameworkElement Thanks(CustomerScreenPicture p, Palette t, double k)
        {
            var root = new StackPanel
            {
                HorizontalAlignment = WpfHA.Center, VerticalAlignment = VerticalAlignment.Center,
                Margin = new Thickness(32 * k)
            };
            var change = p.View.Ticket?.Change;
            if (change is not null)
                root.Children.Add(new TextBlock
                {
                    Text = change.Line(), Foreground = t.Text, FontSize = 36 * k, FontWeight = FontWeights.Bold,
                    TextAlignment = TextAlignment.Center, TextWrapping = TextWrapping.Wrap,
                    HorizontalAlignment = WpfHA.Center, Margin = new Thickness(0, 0, 0, 24 * k)
                }.TestId("pos-customer-screen-change"));
            root.Children.Add(new TextBlock
            {
                Text = p.ThanksText.Length > 0 ? p.ThanksText : _texts.Thanks, Foreground = t.Accent,
                FontSize = 40 * 1.6 * k, FontWeight = FontWeights.ExtraBold,
                TextAlignment = TextAlignment.Center, TextWrapping = TextWrapping.Wrap,
                HorizontalAlignment = WpfHA.Center
            }.TestId("pos-customer-screen-thanks"));
            if (p.PlaceName.Length > 0)
                root.Children.Add(new TextBlock
                {
                    Text = p.PlaceName, Foreground = t.Muted, FontSize = 26 * k, Margin = new Thickness(0, 16 * k, 0, 0),
                    HorizontalAlignment = WpfHA.Center
                });
            return root;
        }

        private FrameworkElement TicketColumn(CustomerScreenPicture p, Palette t, double k)
        {
            var view = p.View;
            // Without ticket rendering or ticket data, the plain lines are shown with the total in
            // the accent colour.
            if (view.Render != "ticket" || view.Ticket is not { } ticket)
                return LinesView(view.Lines, t.Text, k, t.Accent);

            var panel = new StackPanel { Margin = new Thickness(40 * k, 32 * k, 40 * k, 32 * k), VerticalAlignment = VerticalAlignment.Center };
            // Blocks appear in the order of VisibleBlocks. Unknown names, and blocks that build
            // nothing, are skipped.
            foreach (var block in view.VisibleBlocks)
            {
                FrameworkElement? element = block switch
                {
                    "header" => Header(p, t, k),
                    "ticketLines" => Rows(ticket.Items.Select(r => (r.Qty + r.Name, r.Amount)), t.Text, t.Text, k, "pos-customer-screen-line-", view.ItemImages ? ticket.Items : null),
                    "savings" => Savings(ticket, t, k),
                    "fees" => Rows(ticket.Fees.Select(a => (a.Label, a.Amount)), t.Secondary, t.Secondary, k, "pos-customer-screen-fee-"),
                    "tips" => Rows(ticket.Tips.Select(a => (a.Label, a.Amount)), t.Secondary, t.Secondary, k, "pos-customer-screen-tip-"),
                    "total" => Total(ticket, view.Phase, t, k),
                    "payQr" => PayQr(ticket, t, k),
                    _ => null
                };
                if (element is not null)
                    panel.Children.Add(element.TestId("pos-customer-screen-block-" + block));
            }

            var scroll = new ScrollViewer { VerticalScrollBarVisibility = ScrollBarVisibility.Hidden, HorizontalScrollBarVisibility = ScrollBarVisibility.Disabled, VerticalAlignment = VerticalAlignment.Center, Content = panel, Focusable = false };
            scroll.Loaded += (_, _) => scroll.ScrollToEnd();
            return scroll;
        }

        /// <summary>
        /// The place name wins over the view's own name. Returns null when there is neither a name
        /// nor a logo.
        /// </summary>
        private FrameworkElement? Header(CustomerScreenPicture p, Palette t, double k)
        {
            var name = p.PlaceName.Length > 0 ? p.PlaceName : p.View.Name;
            var logo = LogoImage(p, 56 * k, 56 * k);
            if (name.Length == 0 && logo is null) return null;
            var row = new StackPanel { Orientation = System.Windows.Controls.Orientation.Horizontal, Margin = new Thickness(0, 0, 0, 20 * k) };
            if (logo is not null)
                row.Children.Add(new Image
                {
                    Source = logo, Stretch = Stretch.Uniform,
                    Width = 56 * k, Height = 56 * k, Margin = new Thickness(0, 0, 14 * k, 0)
                }.TestId("pos-customer-screen-header-logo"));
            if (name.Length > 0)
            {
                var title = Text(name, t.Secondary, 30 * k, FontWeights.Bold, default);
                title.VerticalAlignment = VerticalAlignment.Center;
                row.Children.Add(title);
            }
            return row;
        }

        private static TextBlock Text(string text, Brush fg, double size, FontWeight weight, Thickness margin) => new()
        {
            Text = text, Foreground = fg, FontSize = size, FontWeight = weight, Margin = margin, TextWrapping = TextWrapping.Wrap
        };

        /// <summary>
        /// Each row has three columns: photo (auto), label (star) and amount (auto). Photos match
        /// rows by index. Amounts do not wrap and use tabular digits, so they line up down the
        /// column.
        /// </summary>
        private static StackPanel Rows(IEnumerable<(string Left, string Right)> rows, Brush left, Brush right, double k,
            string testPrefix, IReadOnlyList<CustomerScreenRow>? photos = null)
        {
            var stack = new StackPanel();
            var n = 0;
            foreach (var (l, r) in rows)
            {
                var grid = new Grid { Margin = new Thickness(0, 6 * k, 0, 6 * k) };
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
                if (photos is not null && n < photos.Count && photos[n] is { } row && row.ImageUrl is { } url)
                {
                    var s = 26 * 1.8 * k;
                    // A 26×1.8 scaled square frame, with a monogram and a placeholder colour
                    // derived from the item name.
                    var picture = TakingPictures.Frame(url, s, s, TakingScreen.Monogram(row.Name),
                        TakingScreen.PlaceholderArgb(row.Name), 8 * k);
                    picture.Margin = new Thickness(0, 0, 14 * k, 0);
                    picture.VerticalAlignment = VerticalAlignment.Top;
                    grid.Children.Add(picture.TestId($"{testPrefix}photo-{n}"));
                }
                var right_t = Text(l, left, 26 * k, FontWeights.Normal, new Thickness(0, 0, 24 * k, 0));
                right_t.VerticalAlignment = VerticalAlignment.Center;
                var left_t = Text(r, right, 26 * k, FontWeights.SemiBold, default);
                left_t.TextWrapping = TextWrapping.NoWrap;
                left_t.VerticalAlignment = VerticalAlignment.Center;
                left_t.SetValue(Typography.NumeralAlignmentProperty, FontNumeralAlignment.Tabular);
                Grid.SetColumn(right_t, 1);
                Grid.SetColumn(left_t, 2);
                grid.Children.Add(right_t);
                grid.Children.Add(left_t);
                stack.Children.Add(grid.TestId(testPrefix + n));
                n++;
            }
            return stack;
        }

        /// <summary>
        /// Savings rows, followed by a summary line when the ticket reports a saved amount.
        /// </summary>
        private StackPanel Savings(CustomerScreenTicket t, Palette p, double k)
        {
            var stack = Rows(t.Savings.Select(a => (a.Label, a.Amount)), p.Success, p.Success, k, "pos-customer-screen-saving-");
            if (t.Saved.Length > 0)
                stack.Children.Add(Text(_texts.SavedLine(t.Saved), p.Success, 22.1 * k, FontWeights.SemiBold, new Thickness(0, 2 * k, 0, 6 * k)).TestId("pos-customer-screen-saved"));
            return stack;
        }

        /// <summary>
        /// Returns null without a QR. The hint is also set as the automation name of the box.
        /// </summary>
        private static FrameworkElement? PayQr(CustomerScreenTicket t, Palette p, double k)
        {
            if (t.PayQr is not { } qr) return null;
            var box = new StackPanel { HorizontalAlignment = WpfHA.Center, Margin = new Thickness(0, 24 * k, 0, 0) };
            box.Children.Add(new Border
            {
                Background = Brushes.White, Padding = new Thickness(8 * k), CornerRadius = new CornerRadius(8 * k),
                HorizontalAlignment = WpfHA.Center,
                Child = QrVisual(qr.Url, 180 * k)
            }.TestId("pos-customer-screen-pay-qr"));
            if (qr.Hint.Length > 0)
            {
                var hint = Text(qr.Hint, p.Secondary, 22.1 * k, FontWeights.Normal, new Thickness(0, 10 * k, 0, 0));
                hint.TextAlignment = TextAlignment.Center;
                box.Children.Add(hint);
            }
            AutomationProperties.SetName(box, qr.Hint);
            return box;
        }

        /// <summary>
        /// Draws one unit per dark module, offset by a 2-module quiet margin. For example, a
        /// 25-module code gives a 29×29 canvas, which the Viewbox scales to size. Aliased edges
        /// keep modules crisp. When encoding fails, an empty box of the same size keeps the layout.
        /// </summary>
        private static FrameworkElement QrVisual(string text, double size)
        {
            var qr = Barcodes.Qr(text, null);
            if (qr is null)
                return new Border { Width = size, Height = size };
            const int quiet = 2;
            var geo = new GeometryGroup { FillRule = FillRule.Nonzero };
            for (var y = 0; y < qr.Size; y++)
                for (var x = 0; x < qr.Size; x++)
                    if (qr[x, y]) geo.Children.Add(new RectangleGeometry(new Rect(x + quiet, y + quiet, 1, 1)));
            geo.Freeze();
            var canvas = new Canvas { Width = qr.Size + quiet * 2, Height = qr.Size + quiet * 2, Background = Brushes.White };
            canvas.Children.Add(new System.Windows.Shapes.Path { Data = geo, Fill = Brushes.Black });
            RenderOptions.SetEdgeMode(canvas, EdgeMode.Aliased);
            return new Viewbox { Width = size, Height = size, Stretch = Stretch.Uniform, Child = canvas };
        }

        /// <summary>
        /// During payment the label is the localised "to pay" text; otherwise it is the ticket's
        /// own total label. The amount sits in a DownOnly Viewbox, so a long amount shrinks to fit
        /// but is never enlarged.
        /// </summary>
        private Border Total(CustomerScreenTicket t, string phase, Palette p, double k)
        {
            var grid = new Grid();
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            var label = Text(phase == "payment" ? _texts.ToPay : t.Total?.Label ?? "", p.Text, 33.8 * k, FontWeights.Bold, new Thickness(0, 0, 16 * k, 0));
            label.VerticalAlignment = VerticalAlignment.Bottom;
            var right_t = Text(t.Total?.Amount ?? "", p.Accent, 56 * k, FontWeights.ExtraBold, default);
            right_t.TextWrapping = TextWrapping.NoWrap;
            right_t.SetValue(Typography.NumeralAlignmentProperty, FontNumeralAlignment.Tabular);
            right_t.TestId("pos-customer-screen-total");
            var right = new Viewbox { Child = right_t, Stretch = Stretch.Uniform, StretchDirection = StretchDirection.DownOnly, HorizontalAlignment = WpfHA.Right };
            Grid.SetColumn(right, 1);
            grid.Children.Add(label);
            grid.Children.Add(right);
            return new Border
            {
                BorderBrush = p.Divider, BorderThickness = new Thickness(0, 1, 0, 0),
                Padding = new Thickness(0, 16 * k, 0, 0), Margin = new Thickness(0, 16 * k, 0, 0),
                Child = grid
            };
        }

        /// <summary>
        /// Brushes built from one theme's colours. A new palette is made on each themed DrawCore.
        /// </summary>
        private sealed class Palette
        {
            public readonly Brush Bg;
            public readonly Brush Panel;
            public readonly Brush Text;
            public readonly Brush Secondary;
            public readonly Brush Muted;
            public readonly Brush Accent;
            public readonly Brush Success;
            public readonly Brush Divider;

            public Palette(DravaTraTheme t)
            {
                Bg = Ux.Argb(t.BgApp);
                Panel = Ux.Argb(t.BgPanel);
                Text = Ux.Argb(t.TextPrimary);
                Secondary = Ux.Argb(t.TextSecondary);
                Muted = Ux.Argb(t.TextMuted);
                Accent = Ux.Argb(t.AccentText);
                Success = Ux.Argb(t.SuccessText);
                Divider = Ux.Argb(t.Border);
            }
        }
    }
}
