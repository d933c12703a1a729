/*
 * Starts the point-of-sale client, or a standalone customer-screen preview when that argument is
 * given. On the main path it keeps a single running instance and hands arguments to an existing
 * one. It then loads preferences and language, wires file logging, auth, error telemetry and
 * device logs, applies the theme, sizes the window and runs the WPF application. Several settings
 * are static hooks set here before the window exists, such as language persistence, drag-scroll
 * mode and the safe-view flag.
 */
using System.Net.Http;
using System.Windows;
using Garvora.Auth.Social;
using Garvora.Auth.UI;
using Garvora.Core.Support;
using Garvora.Core.SupportDiag;
using Garvora.Core.Telemetry;
using Garvora.UI.Localization;
using Garvora.UI.Preferences;
using Garvora.UI.Theme;
using Garvora.Platform;
using DravaTra.App.Ui;
using DravaTra.App.Ui.Resources;
using DravaTra.App.Session;
using DravaTra.App.Design.Shell;
using DravaTra.Design.Session;

namespace DravaTra.App;

public static class Program
{
    /// <summary>
    /// Key shared by the single-instance lock, the app data paths and auth creation.
    /// </summary>
    public const string App = "Pos";
    public static readonly SocialAppConfig Social = new("win-pos", "dravatra");

    public static string Version { get; } = ReadVersion();

    /// <summary>COM STA: Windows-клиенту для буфера нужен STA (STAThread), иначе OLE падает CoInitializeEx.</summary>
    [STAThread]
    public static int Main(string[] args)
    {
        // Preview mode returns before the single-instance lock and app data setup, so a preview
        // can run beside the main client.
        if (ArgValue(args, "--customer-screen-preview") is string spec)
        {
            return RunPreview(spec, ArgValue(args, "--window"), ArgValue(args, "--customer-screen-video"),
                ArgValue(args, "--customer-screen-poster"));
        }

        // Одна копия приложения: повторный клик по ярлыку фокусирует открытое окно, не плодит второе.
        using var single = SingleInstance.Acquire(App);
        // A secondary instance forwards all its arguments, including any callback URL, to the
        // primary within 2000 ms and exits with 0; if forwarding fails it goes on as a full
        // instance.
        var callback = args.FirstOrDefault(a => a.StartsWith(Social.Scheme + "://", StringComparison.OrdinalIgnoreCase));
        if (!single.IsPrimary && single.Forward(args, 2000))
        {
            return 0;
        }

        var paths = WindowsAppPaths.For(App);
        var prefsStore = new UiPreferencesStore(Path.Combine(paths.Root, "ui-preferences.json"),
            new UiPreferences(ThemeChoice.Dark, UiDensity.Comfortable, null));
        var prefs = prefsStore.Load();
        // A --lang argument takes precedence over the stored language; if both are null, no
        // override is set.
        var lang = ArgValue(args, "--lang") ?? prefs.Language;
        if (lang is not null)
        {
            GarvoraLanguage.SetOverride(lang);
        }

        // Reloads the store before saving so only Language changes and other stored fields are
        // kept.
        GarvoraLanguage.Persist = code => prefsStore.Save(prefsStore.Load() with { Language = code });

        DiagJournal.Enable(null, true, null, null);
        // Must run before anything writes pos.log, because it reads that file's existence and
        // last-write time; otherwise every start would look like a returning one just after a
        // previous run.
        var startKind = StartKind(paths.Root);
        var log = new DiagJournalLog(new FileLog(Path.Combine(paths.Root, "pos.log")));
        PosStartupProbe.Attach(log);
        log.Info("start",
            $"v{Version} channel={InstallChannels.Classify(WindowsAppPaths.Package().FamilyName)} lang={GarvoraLanguage.Current} primary={single.IsPrimary}");
        var authStarted = PosStartupProbe.SinceStartMs();
        var auth = GarvoraAuthApp.Create(App, Social, log);
        PosStartupProbe.Span("auth-create", authStarted, null);

        // Brand is read through a delegate, so each report uses the session's current brand.
        var telemetry = new ErrorTelemetry(
            new ErrorTelemetryOptions("pos", Version, () => auth.Sessions.Brand, null, "production")
            {
                PendingDirectory = Path.Combine(paths.Root, "telemetry")
            },
            ErrorTelemetry.HttpSender(new HttpClient { Timeout = TimeSpan.FromSeconds(20) }), null, null, log);
        telemetry.InstallGlobalHandlers();
        // Not awaited: reports queued by earlier runs upload in the background while startup
        // continues.
        _ = telemetry.SendPendingAsync(CancellationToken.None);
        var deviceLogs = new DeviceLogs(telemetry, Path.Combine(paths.Root, "pos.log"),
            Path.Combine(paths.Root, "telemetry"), null, log);
        deviceLogs.Resume();
        PosStartupProbe.Mark("main", startKind);

        var app = new Application { ShutdownMode = ShutdownMode.OnMainWindowClose };
        DragScrolling.Mode = MouseDragScroll.Touch;
        DragScrolling.Log = msg => log.Info("pos.touch", msg);

        // Passes the effective language, so a --lang argument also reaches the theme preferences.
        GarvoraTheme.Install(app, prefs with { Language = lang }, GarvoraPalette.Dark, true);
        var theme = new PosAppTheme(paths.Root, log);
        theme.Apply();
        log.Info("render", $"tier={PosTheme.RenderTier} effects={(PosTheme.EffectsEnabled ? "on" : "off")}");
        app.DispatcherUnhandledException += (_, e) =>
        {
            telemetry.Capture(e.Exception, "wpf.dispatcher", true, "error", null);
            log.Error("dispatcher", "необработанное исключение интерфейса", e.Exception);
            // Marking it handled keeps the app running after a UI exception once it has been
            // reported and logged.
            e.Handled = true;
        };

        var options = new PosOptions(args.Contains("--sign-out"), args.Contains("--minimized"));
        PosSession.SafeViewAtLaunch = PosDesignSafeView.InArgs(args);
        if (PosSession.SafeViewAtLaunch)
        {
            log.Info("pos.design", PosDesignShellRules.SafeViewLog(true, "arg"));
        }

        var window = new PosWindow(auth, paths, prefsStore, telemetry, log, options, theme)
        {
            DeviceLogs = deviceLogs
        };
        // Only a valid --window value applies; minimum sizes are lowered so a smaller requested
        // size is not clamped, and the window is pinned to the top-left corner.
        if (WindowSize(ArgValue(args, "--window")) is (var width, var height))
        {
            window.MinWidth = Math.Min(window.MinWidth, width);
            window.MinHeight = Math.Min(window.MinHeight, height);
            window.WindowState = WindowState.Normal;
            window.WindowStartupLocation = WindowStartupLocation.Manual;
            window.Left = 0;
            window.Top = 0;
            window.Width = width;
            window.Height = height;
        }
        PosResources.Start(window, Path.Combine(paths.Root, "cache", "menu-photos"), log);
        app.Exit += (_, _) => PosResources.Stop();
        if (single.IsPrimary)
        {
            // Only the primary listens; forwarded arguments arrive off the UI thread and are
            // marshalled onto the window's dispatcher.
            single.Listen(cb => window.Dispatcher.BeginInvoke(() => window.OnActivated(cb)));
        }

        if (callback is not null)
        {
            window.PendingCallback = callback;
        }

        int result = app.Run(window);
        return result;
    }

    private static int RunPreview(string spec, string? window, string? video = null, string? poster = null)
    {
        var app = new Application { ShutdownMode = ShutdownMode.OnMainWindowClose };
        GarvoraTheme.Install(app,
            new UiPreferences(ThemeChoice.Dark, UiDensity.Comfortable, null) with { Language = "en" },
            GarvoraPalette.Dark, true);
        // Without a valid --window value the preview uses 1280x720.
        var (width, height) = WindowSize(window) ?? (1280d, 720d);
        (string Video, string? Poster)? media = video is null ? null : (video, poster);
        var preview = PosCustomerScreen.Preview(spec, width, height, media);
        if (preview is null)
        {
            // Exit code 2 signals that no preview could be built from the spec.
            return 2;
        }
        return app.Run(preview);
    }

    private static string? ArgValue(string[] args, string name)
    {
        // Takes the element after the first occurrence of the name: ["--lang", "de"] gives "de",
        // while a trailing "--lang" gives null.
        var index = Array.IndexOf(args, name);
        if (index < 0 || index + 1 >= args.Length)
        {
            return null;
        }
        return args[index + 1];
    }

    private static string StartKind(string root)
    {
        try
        {
            var logFile = new FileInfo(Path.Combine(root, "pos.log"));
            // Either pos.log or a pos-prefs.json file marks a returning start.
            var returning = logFile.Exists || File.Exists(Path.Combine(root, "pos-prefs.json"));
            TimeSpan? sinceLastRun = logFile.Exists ? DateTime.UtcNow - logFile.LastWriteTimeUtc : null;
            // TickCount64 is milliseconds since the system started, passed as uptime.
            var kind = PosStartKinds.Classify(returning, sinceLastRun, TimeSpan.FromMilliseconds(Environment.TickCount64));
            var photos = Path.Combine(root, "cache", "menu-photos");
            var photoCache = Directory.Exists(photos) && Directory.EnumerateFileSystemEntries(photos).Any()
                ? "present"
                : "empty";
            return "start=" + PosStartKinds.Name(kind) + " photoCache=" + photoCache;
        }
        catch (Exception e) when (e is IOException or UnauthorizedAccessException)
        {
            // File-access failures yield placeholders instead of stopping startup.
            return "start=? photoCache=?";
        }
    }

    internal static (double Width, double Height)? WindowSize(string? value)
    {
        // Accepts x, X or × as separator: "1920×1080" gives (1920, 1080), while "400x300" gives
        // null because it falls below 480x320.
        var parts = value?.Split('x', 'X', '×');
        if (parts is not { Length: 2 } || !int.TryParse(parts[0], out var width) || !int.TryParse(parts[1], out var height))
        {
            return null;
        }
        // Bounds run from 480x320 up to 7680x4320 inclusive.
        if (width < 480 || height < 320 || width > 7680 || height > 4320)
        {
            return null;
        }
        return (width, height);
    }

    private static string ReadVersion()
    {
        var version = typeof(Program).Assembly.GetName().Version;
        if (version is not null)
        {
            return $"{version.Major}.{version.Minor}.{version.Build}";
        }
        return "0.1.0";
    }
}

/// <summary>
/// Built from the --sign-out and --minimized flags.
/// </summary>
public sealed record PosOptions(bool SignOutFirst, bool StartMinimized);
