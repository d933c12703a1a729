using System;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using Garvora.Auth;
using Garvora.Core.Platform;
using Garvora.Core.Support;
using Garvora.Core.Telemetry;
using DravaTra;
using DravaTra.App.Screens;
using DravaTra.App.Session;
using DravaTra.App.Strings;
using DravaTra.App.Ui;
using DravaTra.Offline;
using Garvora.Sync;
using Garvora.UI.Controls;
using Garvora.UI.Preferences;

namespace DravaTra.App;

/// <summary>Окно кассы. Экран входа — <see cref="SignInHost"/>; «Выйти» закрывает смену, чистит сессию и показывает вход.</summary>
public sealed class PosWindow : Window
{
    private readonly AuthServices _auth;
    private readonly AppDataLayout _layout;
    private readonly ErrorTelemetry _telemetry;
    private readonly ICoreLog _log;
    private readonly PosOptions _options;
    private SignInHost? _signIn;
    private PosSession? _session;
    private PosStationAccount? _stationAccount; // не пусто = режим кассы по PIN станции
    private readonly System.Windows.Threading.DispatcherTimer _stationCheck = new(){Interval=TimeSpan.FromMinutes(1)};

    public PosWindow(
        AuthServices auth, AppDataLayout layout, UiPreferencesStore uiPrefs,
        ErrorTelemetry telemetry, ICoreLog log, PosOptions options)
    {
        _auth = auth;
        _layout = layout;
        UiPreferences = uiPrefs;
        _telemetry = telemetry;
        _log = log;
        _options = options;
        Prefs = new PosPrefs(layout);
        Bridge = new PosBridge(Prefs, SyncRuntime.LoadInstallationId(layout));

        Title = "DravaTra";
        Width = 1280;
        Height = 820;
        MinWidth = 720;
        MinHeight = 560;
        WindowStartupLocation = WindowStartupLocation.CenterScreen;
        if (options.StartMinimized) WindowState = WindowState.Minimized;

        // При отзыве входа личность сохраняется, если станция кассы выдана — для режима кассы.
        // Уснувшая сессия перерешает вход на главном потоке: колбэк может прийти не оттуда.
        _auth.Sessions.RetainIdentityOnRevoke = () =>
            PosStationMode.HasProvisionedStation(_auth.Secrets);
        _auth.Sessions.SessionDormant += () =>
            Dispatcher.BeginInvoke(() => OnSessionDormantAsync());
        _stationCheck.Tick += async (_, _) => await RecheckStationAsync();

        Loaded += async (_, _) => await StartAsync();
        Closed += async (_, _) => await EndSessionAsync();
        Activated += (_, _) => _session?.Sync.Kick();
    }

    /// <summary>Ссылка входа через соцсеть, пойманная до показа окна.</summary>
    public string? PendingCallback { get; set; }

    public UiPreferencesStore UiPreferences { get; }
    public PosPrefs Prefs { get; }
    public PosBridge Bridge { get; }
    public ErrorTelemetry Telemetry => _telemetry;
    public DeviceLogs? DeviceLogs { get; init; }
    public ICoreLog Log => _log;

    private async Task StartAsync()
    {
        // Опция запуска: выйти до восстановления сессии.
        if (_options.SignOutFirst) await _auth.Gateway.SignOutAsync();
        await _auth.Sessions.RestoreAsync();
        await ShowCurrentAsync();
        // A callback caught before the window was shown is completed only if startup ended on the
        // sign-in screen.
        if (PendingCallback is { } cb && _signIn is not null)
            await _signIn.Flow.CompleteSocialAsync(cb);
    }

    /// <summary>Второй запуск ссылки/ярлыка: передаём в запущенный экземпляр и не плодим второе окно.</summary>
    public async void OnActivated(string[] args)
    {
        if (WindowState == WindowState.Minimized) WindowState = WindowState.Normal;
        Activate();
        // Ссылка входа через соцсеть доводится только на экране входа.
        var callback = args.FirstOrDefault(a => a.StartsWith(
            Program.Social.Scheme + "://", StringComparison.OrdinalIgnoreCase));
        // Links other than the social sign-in scheme are ignored. So is a callback arriving when
        // no sign-in screen is shown.
        if (callback is not null && _signIn is not null)
            await _signIn.Flow.CompleteSocialAsync(callback);
    }

    public async Task ShowCurrentAsync()
    {
        var (start, dormant) = await ResolveStartAsync();
        if (start is PosStart.SignIn)
        {
            // EndSessionAsync also stops the station timer and clears the station account.
            await EndSessionAsync();   // экран входа — сессия закрывается целиком
            ShowSignIn();
            return;
        }
        _signIn = null;

        // Leaving station mode for cloud resumes the same session only when brand
        // (case-insensitive) and owner id both match the dormant account. Any mismatch locks the
        // till and drops the session, so line 131 rebuilds it.
        if (start is PosStart.Cloud && _stationAccount is { } was)
        {
            _stationAccount = null;
            if (_session is not null &&
                await PosStationMode.CurrentAccountAsync(_auth.Sessions) is { } now &&
                string.Equals(now.Brand, was.Brand, StringComparison.OrdinalIgnoreCase) && now.OwnerId == was.OwnerId)
                await _session.ResumeCloudAsync();   // возврат в облачный режим у того же владельца — без пересборки сессии
            else
            {
                _session?.Autonomy.Lock();   // сменился владелец или торговая марка — касса запирается, сессия пересобирается
                await EndSessionAsync();
            }
        }
        if (start is PosStart.Station)
            _stationAccount = dormant;
        if (_session is null)
        {
            _session = new PosSession(_auth, _layout, Prefs, Bridge, _log);
            _session.AttachDeviceLogs(DeviceLogs);   // до запуска — ловит устройства, что стартуют сразу
            // Station mode is set before StartAsync, so the session starts already knowing its
            // mode.
            _session.StationMode.Value = start is PosStart.Station;
            // A failed start is logged and reported, and the shell is still shown. Cancellation is
            // not caught and propagates.
            try { await _session.StartAsync(); }
            catch (Exception ex) when (ex is not OperationCanceledException)
            {
                _log.Error("session", "старт сессии", ex);
                _telemetry.Capture(ex, "pos.session-start", true, "error");
            }
        }
        else if (start is PosStart.Station)
            _session.StationMode.Value = true;
        ShowShell();
    }

    /// <summary>Решает, с чего стартовать: облачный вход, режим кассы по PIN станции или экран входа.
    /// Режим кассы возможен только для уснувшего аккаунта с действующей станцией.</summary>
    private async Task<(PosStart Start, PosStationAccount? Dormant)> ResolveStartAsync()
    {
        var signedIn = await _auth.Sessions.IsSignedInAsync();
        var dormant = signedIn ? null
            : await PosStationMode.DormantAccountAsync(_auth.Sessions);
        PosStationProbe? probe = null;
        if (dormant is not null)
        {
            // станция проверяется по живой сессии, а без неё — по временному окружению автономии
            if (_session is { } live) probe = PosStationMode.Probe(live.Autonomy.Station);
            else
            {
                // With no live session, a temporary autonomy is created just for the probe and
                // disposed right after. The probe runs off the UI thread.
                var autonomy = PosAutonomy.Create(_auth, SyncRuntime.LoadInstallationId(_layout), _log);
                probe = await Task.Run(() => PosStationMode.Probe(autonomy.Station));
                await autonomy.DisposeAsync();
            }
        }
        var start = PosStationMode.Decide(signedIn, dormant, probe, DateTimeOffset.UtcNow.ToUnixTimeSeconds());
        if (dormant is not null && start is PosStart.SignIn)
            _log.Warn("session", "вход отвергнут, станция кассы не действует для этого аккаунта — экран входа");
        // The dormant account is returned only for a Station start. Callers can assign it to
        // _stationAccount without checking the start kind again.
        return (start, start is PosStart.Station ? dormant : null);
    }

    private void ShowSignIn()
    {
        _stationAccount = null;
        _stationCheck.Stop();
        // Completing sign-in re-runs the full start decision, not a fixed transition.
        _signIn = new SignInHost(_auth, async () => await ShowCurrentAsync());
        Navigate(_signIn, "sign-in");
    }

    private void ShowShell()
    {
        if (_session is null) return;
        var shell = new PosShell(this, _session);
        // облачный режим — обычный экран кассы; режим кассы — под полосой повторного входа
        // и с минутной перепроверкой станции.
        if (_stationAccount is null)
        {
            _stationCheck.Stop();
            Navigate(shell, "pos");
        }
        else
        {
            _stationCheck.Start();
            var back = Ux.Button(PosAppStrings.AutonomyReauthAction, "autonomy-reauth-signin",
                ShowReauth, ButtonKind.Primary);
            back.Margin = new Thickness(12, 0, 0, 0);
            back.VerticalAlignment = VerticalAlignment.Center;
            var bar = new DockPanel { Margin = new Thickness(12, 8, 12, 4) };
            DockPanel.SetDock(back, Dock.Right);
            bar.Children.Add(back);
            bar.Children.Add(Ux.Banner(PosAppStrings.AutonomyReauthHint,
                BannerTone.Warning, "autonomy-reauth-chip"));
            var frame = new DockPanel();
            DockPanel.SetDock(bar, Dock.Top);
            frame.Children.Add(bar);
            frame.Children.Add(shell);
            // у станции нет открытой сессии — сразу открываем выбор автономного режима
            if (_session.Autonomy.Station?.Session is null)
                shell.Loaded += (_, _) => shell.OpenAutonomyPick();
            Navigate(frame, "pos-station");
        }
    }

    /// <summary>Явный повторный вход посреди работы в режиме кассы; «назад» возвращает к кассе.</summary>
    private void ShowReauth()
    {
        _signIn = new SignInHost(_auth, async () => await ShowCurrentAsync());
        var back = Ux.Button("← " + PosAppStrings.AutonomyReauthBack, "autonomy-reauth-back", () =>
        {
            // Clearing the sign-in host lets later dormant signals show the shell again.
            _signIn = null;
            ShowShell();
        });
        back.HorizontalAlignment = HorizontalAlignment.Left;
        back.Margin = new Thickness(8);
        var frame = new DockPanel();
        DockPanel.SetDock(back, Dock.Top);
        frame.Children.Add(back);
        frame.Children.Add(_signIn);
        Navigate(Ux.Group("autonomy-reauth-screen", frame, PosAppStrings.AutonomyReauthAction),
            "pos-station-reauth");
    }

    /// <summary>Вход ушёл посреди работы: касса переходит в режим кассы по PIN станции, если станция действует,
    /// иначе показывается экран входа.</summary>
    private async Task OnSessionDormantAsync()
    {
        // A dormant signal with no session has nothing to switch. One arriving while already in
        // station mode is ignored.
        if (_session is null || _stationAccount is not null) return;   // повторный сигнал в режиме кассы
        var (start, dormant) = await ResolveStartAsync();
        if (start is PosStart.Station)
        {
            _log.Info("session", "вход отвергнут посреди работы — режим кассы по PIN станции");
            _stationAccount = dormant;
            _session.StationMode.Value = true;
            // While the re-sign-in screen is open, station mode is recorded but the shell is not
            // shown, so that screen stays in place.
            if (_signIn is null) ShowShell();
        }
        else if (start is PosStart.SignIn)
            await ShowCurrentAsync();
    }

    /// <summary>Минутная перепроверка режима кассы: если станция больше не действует, касса запирается
    /// и показывается экран входа; вернувшийся облачный вход снимает режим кассы.</summary>
    private async Task RecheckStationAsync()
    {
        // A tick can still arrive after station mode ended, so it does nothing then.
        if (_stationAccount is null || _session is null) return;
        var start = (await ResolveStartAsync()).Start;
        if (start is PosStart.Station) return;
        // The till is locked before ShowCurrentAsync, which then ends the session and shows
        // sign-in. A Cloud result goes straight to ShowCurrentAsync to resume or rebuild.
        if (start is PosStart.SignIn)
        {
            _log.Warn("session", "режим кассы: допуск станции больше не действует — касса заперта, экран входа");
            _session.Autonomy.Lock();
        }
        await ShowCurrentAsync();
    }

    public async Task SignOutAsync()
    {
        // Order matters: pending work is drained, then the shift and session are closed, and only
        // then is the gateway signed out. ShowCurrentAsync then resolves the screen again.
        if (_session is not null)
            await _session.DrainBeforeSignOutAsync();
        await EndSessionAsync();   // закрываем смену и сессию до возврата ко входу
        await _auth.Gateway.SignOutAsync();
        await ShowCurrentAsync();
    }

    /// <summary>Ставит экран в единую рамку окна, если он ещё не в ней, и отмечает переход.</summary>
    private void Navigate(UIElement screen, string route)
    {
        // A screen that is already a scaffold is used as is, so it is never wrapped twice.
        Content = screen is ScreenScaffold ? screen : new ScreenScaffold { ShowHeader = false, Content = screen };
        _telemetry.AddBreadcrumb("navigation", route);
        _log.Info("nav", route);
    }

    private async Task EndSessionAsync()
    {
        // The field is cleared before the await, so a re-entrant call during disposal finds no
        // session and does not dispose it twice, and ShowCurrentAsync can build a fresh one
        // afterwards.
        var session = _session;
        _session = null;
        _stationAccount = null;
        _stationCheck.Stop();
        if (session is not null)
        {
            try { await session.DisposeAsync(); }
            catch (Exception ex) when (ex is not OperationCanceledException)
            { _log.Warn("session", "остановка сессии", ex); }
        }
    }

    /// <summary>Название приложения из строк кассы.</summary>
    public static string AppTitle => PosAppStrings.AppAppTitle;
}
