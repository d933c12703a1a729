/*
 * Runs the register window. It opens session stores in the background, restores sign-in, then
 * decides between the sign-in screen, a cloud session and station (PIN) mode, and puts the chosen
 * screen in the window through Navigate. ShowCurrentAsync is the central router: sign-in
 * completion, a dormant session, the one-minute station recheck and sign-out all lead back to it,
 * and a generation counter makes an older call drop out once a newer one has started. The fields
 * _session, _shell, _stationAccount, _signIn and _launchPlace are shared by all routes. Four
 * notice bars are built once and moved into each new screen.
 */
using System.IO;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using System.Windows.Threading;
using Garvora.Auth;
using Garvora.Auth.Screens;
using Garvora.Auth.UI;
using Garvora.Core.Platform;
using Garvora.Core.Support;
using Garvora.Core.Telemetry;
using Garvora.Core.Update;
using DravaTra.App.Companions;
using DravaTra.App.Screens;
using DravaTra.App.Session;
using DravaTra.App.Strings;
using DravaTra.App.Ui;
using DravaTra.Catalog;
using DravaTra.Display;
using DravaTra.Offline;
using Garvora.Sync;
using Garvora.UI.Controls;
using Garvora.UI.Preferences;
using Garvora.UI.Strings;
using Garvora.UI.Windowing;

namespace DravaTra.App;

/// <summary>Окно кассы. Экран входа (пароль или соцсеть), потом смена; выход возвращает на вход.
/// Всё, что знает о касании, живёт в <see cref="PosTouch"/>. Маршруты ставят экран в окно через
/// <see cref="Navigate"/>: экран кассы, крышка <see cref="LoadingBox"/> или вход; всё, что не
/// <see cref="ScreenScaffold"/>, оборачивается в него вместе с плашками уведомлений.</summary>
public sealed class PosWindow : Window
{
    /// <summary>
    /// Preferred start size passed to WindowStartupFit; the minimum of 720×560 is given separately
    /// at the call in the constructor.
    /// </summary>
    public const double PreferredWidth = 1280, PreferredHeight = 820;

    /// <summary>Имя файла границ окна: место на экране и развёрнут ли.</summary>
    public const string WindowBoundsFile = "pos-window.json";

    private readonly AuthServices _auth;
    private readonly AppDataLayout _layout;
    private readonly ErrorTelemetry _telemetry;
    private readonly ICoreLog _log;
    private readonly PosOptions _options;

    public static string AppTitle => PosAppStrings.AppAppTitle;

    private SignInHost? _signIn;
    private PosSession? _session;
    private PosStationAccount? _stationAccount;
    /// <summary>
    /// Runs only while the register works in station mode: ShowShell starts it when _stationAccount
    /// is set, and ShowSignIn and EndSessionAsync stop it. Each tick calls RecheckStationAsync.
    /// </summary>
    private readonly DispatcherTimer _stationCheck = new() { Interval = TimeSpan.FromMinutes(1) };
    /// <summary>
    /// A social sign-in return that arrived before the sign-in screen existed; StartAsync hands it
    /// to the sign-in flow once ShowCurrentAsync has shown that screen.
    /// </summary>
    public string? PendingCallback { get; set; }
    public Garvora.UI.Preferences.UiPreferencesStore UiPreferences { get; }
    public PosAppTheme AppTheme { get; }
    public PosPrefs Prefs { get; }
    public PosBridge Bridge { get; }
    public ErrorTelemetry Telemetry => _telemetry;

    public Garvora.Core.Telemetry.DeviceLogs? DeviceLogs { get; init; }
    public ICoreLog Log => _log;

    /// <summary>Обновления бинарников: установка наружу, чтобы крышка «Что нового» внутри кассы
    /// запустила её.</summary>
    public UpdateController Updates { get; }

    /// <summary>Свободна ли касса для обновления: нет открытых панелей, чека и внесения.</summary>
    public bool UpdateFree()
    {
        // With no shell (sign-in screen or still starting) the register counts as free. Otherwise
        // freedom comes from open sheets, the checkout and the taking value, which is passed only
        // when Taking is a PosTaking and is null otherwise.
        var shell = _shell;
        return shell == null || PosUpdateTexts.Activity(shell.HasSheets, shell.Checkout,
            (shell.Taking as PosTaking)?.Controller.Taking.Value).Free;
    }

    /// <summary>Ставит обновление бинарников.</summary>
    public void InstallUpdate()
    {
        // Fire-and-forget. UpdateFree goes in as a delegate, so the controller can ask again at
        // its own moment. CheckUpdatesAsync and ReconcileUpdates instead pass a value computed
        // now.
        _ = Updates.InstallAsync(UpdateFree);
    }

    /// <summary>Проверяет сервер обновлений вручную.</summary>
    public Task CheckUpdatesAsync()
    {
        return Updates.CheckNowAsync(UpdateFree());
    }

    /// <summary>Пересчитывает состояние обновлений после закрытия панели.</summary>
    public void ReconcileUpdates()
    {
        Updates.Reconcile(UpdateFree());
    }

    /// <summary>
    /// The four notice bars are created once, and Navigate moves them into each wrapped screen.
    /// They are not focusable, so keyboard tab order passes over their hosts.
    /// </summary>
    private readonly ContentControl _screenNotice = new() { Focusable = false, IsTabStop = false };
    private readonly ContentControl _companionsBar = new() { Focusable = false, IsTabStop = false };
    /// <summary>
    /// Shared by OpenCompanionsAsync and OpenPhoneHandoffAsync, so only one of the two sheets can
    /// be open at a time; a second request while one is open returns at once.
    /// </summary>
    private bool _companionsOpen;
    /// <summary>Стража рабочего места: экран закрыт PIN-ом.</summary>
    public PosWorkstationGuard Workstation { get; }
    private readonly ContentControl _updateNotice = new() { Focusable = false, IsTabStop = false };
    /// <summary>
    /// Started on Loaded and stopped on Closed; each tick passes the current UpdateFree result to
    /// the update controller.
    /// </summary>
    private readonly DispatcherTimer _updateTick = new() { Interval = TimeSpan.FromSeconds(30) };

    private PosShell? _shell;

    /// <summary>Экран покупателя.</summary>
    public PosCustomerScreen? CustomerScreen { get; private set; }

    /// <summary>Полоска обслуживания рабочего места.</summary>
    private readonly ContentControl _lockNotice = new() { Focusable = false, IsTabStop = false };
    /// <summary>
    /// Outside maintenance the bar is emptied. In maintenance it holds a relock button and a
    /// warning banner. The banner text takes the maintenance limit in whole minutes, truncated by
    /// the int cast: a limit of 1.5 minutes shows as 1.
    /// </summary>
    private void ShowLockNotice()
    {
        if (Workstation.State.Level != PosWorkstationLevel.Maintenance)
        {
            _lockNotice.Content = null;
            return;
        }
        var relock = Ux.Button(
            PosAppStrings.WinWorkstationRelock,
            "pos-workstation-relock-bar",
            () => Workstation.State.Relock(),
            ButtonKind.Primary, compact: true);
        relock.Margin = new Thickness(12, 0, 0, 0);
        relock.VerticalAlignment = VerticalAlignment.Center;
        var bar = new DockPanel { Margin = new Thickness(12, 8, 12, 4) };
        // The button is added first and docked right, so the banner, added last, fills the
        // remaining width.
        DockPanel.SetDock(relock, Dock.Right);
        bar.Children.Add(relock);
        bar.Children.Add(Ux.Banner(
            PosAppStrings.WinWorkstationMaintenanceBar(
                ((int)PosWorkstationLock.MaintenanceLimit.TotalMinutes).ToString()),
            BannerTone.Warning, "pos-workstation-maintenance-bar"));
        _lockNotice.Content = bar;
    }
    /// <summary>
    /// Acts only while the workstation is locked. Before sign-in there is no operator to approve,
    /// so a dialog asks the user to sign in first. Otherwise the operator must approve the
    /// maintenance action. The result of EnterMaintenance decides only whether the entry is logged.
    /// </summary>
    public async Task RequestMaintenanceAsync()
    {
        if (!Workstation.State.Locked) return;
        if (_shell is null)                             // касса залочена, но входа ещё нет
        {
            // Иначе кнопка «Обслуживание» на экране закрытия молча не делала бы ничего.
            await GarvoraDialogs.ShowAsync(this, new GarvoraDialog
            {
                Title = PosAppStrings.WinWorkstationLockTitle,
                Content = GarvoraDialogs.Message(
                    PosAppStrings.WinWorkstationSignInFirst("Ctrl+Shift+F12")),
                PrimaryText = UiStrings.Ok,
                PrimaryTestId = "pos-workstation-signin-first-ok",
            }.TestId("pos-workstation-signin-first"));
            return;
        }
        if (!await PosWorkstationApproval.AskAsync(
            _shell.Models.Operator, PosWorkstationAction.Maintenance, enabled: true, _log)) return;
        if (Workstation.State.EnterMaintenance())
            _log.Info("pos-lock", "открыто для обслуживания (PIN администратора)");
    }

    /// <summary>
    /// Order matters here. Prefs must exist before the theme reads its touch-screen setting and
    /// before Bridge is built. The workstation guard must exist before the minimized start, because
    /// that choice depends on its lock state.
    /// </summary>
    public PosWindow(AuthServices auth, AppDataLayout layout, UiPreferencesStore uiPrefs,
        ErrorTelemetry telemetry, ICoreLog log, PosOptions options, PosAppTheme? theme = null)
    {
        _auth = auth;
        _layout = layout;
        UiPreferences = uiPrefs;
        _telemetry = telemetry;
        _log = log;
        _options = options;
        Prefs = new PosPrefs(layout);
        AppTheme = theme ?? new PosAppTheme(layout.Root, log);
        AppTheme.Touch = PosDeviceClass.TouchInput(Prefs.TouchScreen);
        AppTheme.Attach(this);
        Bridge = new PosBridge(Prefs, SyncRuntime.LoadInstallationId(layout));
        Title = "DravaTra";
        PosTouch.Install(this);
        // Границы окна лежат рядом со сборкой (layout.Root); окно усаживается по рабочей
        // области монитора.
        var start = WindowStartupFit.Apply(this, PreferredWidth, PreferredHeight,
            minWidth: 720, minHeight: 560,
            Path.Combine(layout.Root, WindowBoundsFile));
        // The fit result may be missing or already maximized; only a normal-state start is checked
        // further. The work area is divided by the screen scale to get device-independent units.
        // For example, a 1920-pixel-wide area at scale 1.5 gives 1280 for the adaptive check.
        if (start is not null && !start.Maximized)
        {
            var s = start.Screen;
            if (PosAdaptiveFit.StartMaximized(AppTheme.Touch,
                workWidth: s.Work.Width / s.Scale, workHeight: s.Work.Height / s.Scale))
            {
                WindowState = WindowState.Maximized;
                log.Info("window", $"сенсорная касса на мониторе {s.Work.Width}×{s.Work.Height} px — окно развёрнуто (PC2)");
            }
        }
        Workstation = new PosWorkstationGuard(this, Prefs, log);
        // Workstation changes are queued onto the window's dispatcher before the lock bar is
        // rebuilt.
        Workstation.Changed += () => Dispatcher.BeginInvoke(() => ShowLockNotice());
        Workstation.MaintenanceRequested += () => _ = RequestMaintenanceAsync();
        // Запуск свёрнутым: окно ставим свёрнутым до показа, если рабочее место не заперто.
        if (options.StartMinimized && !Workstation.State.Locked)
            WindowState = WindowState.Minimized;
        // При отзыве сессии личность остаётся, если станция кассы прописана.
        _auth.Sessions.RetainIdentityOnRevoke = () =>
            PosStationMode.HasProvisionedStation(_auth.Secrets);
        _auth.UsePerAccountCache();
        // Read on each use, so per-account preferences follow whichever account key the session
        // cache holds at that moment.
        Prefs.Account = () => _auth.Sessions.CacheAccountKey;
        // Сессия уснула: решаем, переводить ли кассу в режим станции по PIN.
        _auth.Sessions.SessionDormant += () => Dispatcher.BeginInvoke(async () => await OnSessionDormantAsync());
        _stationCheck.Tick += async (_, _) => await RecheckStationAsync();
        Updates = PosUpdates.Create(this, auth, layout, log);
        Updates.Changed += () => Dispatcher.BeginInvoke(ShowUpdateNotice);
        // Two handlers: one rebuilds the update bar on the dispatcher; the other tells the session
        // current at event time, if any, to refresh its update report.
        Updates.Changed += () => _session?.NotifyUpdateReport();
        // The workstation state is closed first, then the window. The guard's CloseAllowed check
        // below is true only while the update stage is Offer.
        Updates.CloseRequested += () => Dispatcher.BeginInvoke(() =>
        {
            Workstation.State.Close();
            Close();
        });
        Workstation.CloseAllowed = () => Updates.State.Stage == UpdateStage.Offer;
        _updateTick.Tick += async (_, _) => await Updates.TickAsync(UpdateFree());

        // The customer screen is created only after load, and each of its changes rebuilds the
        // screen notice bar. RefreshAsync is not awaited. StartAsync runs last, so timers and the
        // customer screen exist before any session does.
        Loaded += async (_, _) =>
        {
            PosStartupProbe.Mark("window");
            PosStartupProbe.LogTouchInput();        // после Loaded: сенсор заведомо опрошен
            CustomerScreen = new PosCustomerScreen(this, Prefs, _log);
            CustomerScreen.Changed += () => Dispatcher.BeginInvoke(ShowScreenNotice);
            CustomerScreen.Refresh();
            _updateTick.Start();
            Workstation.RefreshAsync();
            await StartAsync();
        };
        // _closed is set first, so a ShowCurrentAsync still waiting on stores returns without
        // building a session. Stores still opening are disposed on the thread pool once they
        // finish successfully; a failed opening has nothing to dispose.
        Closed += async (_, _) =>
        {
            _closed = true;
            _updateTick.Stop();
            Workstation.Dispose();
            CustomerScreen?.Dispose();
            await EndSessionAsync();
            // Хранилища, открывавшиеся в фоне, закрываем, когда они достроятся.
            var opening = _storesOpening;
            if (opening is not null)
                _ = opening.ContinueWith(t =>
                {
                    if (t.IsCompletedSuccessfully) t.Result.Dispose();
                }, TaskScheduler.Default);
        };
        Activated += (_, _) =>
        {
            _session?.Sync.Kick();
            _session?.OnWindowActivated();
        };
    }

    /// <summary>
    /// Store opening starts before the optional forced sign-out and the restore, so disk work
    /// overlaps authentication.
    /// </summary>
    private async Task StartAsync()
    {
        // Хранилища сессии открываются в фоне сразу с окном.
        StoresOpening();
        if (_options.SignOutFirst)
            await _auth.Gateway.SignOutAsync();
        var restoreAt = PosStartupProbe.SinceStartMs();
        await _auth.Sessions.RestoreAsync();
        PosStartupProbe.Span("auth-restore", restoreAt);
        await ShowCurrentAsync();
        // Возврат от сервиса входа пришёл раньше показа входа: завершаем его на экране входа.
        var cb = PendingCallback;
        if (cb is not null && _signIn is not null)
            await _signIn.Flow.CompleteSocialAsync(cb);
    }

    /// <summary>Повторный запуск: окно — синглтон, аргументы доезжают сюда. Аргумент со схемой
    /// соцвхода — возврат от сервиса входа: его получает экран входа.</summary>
    public async void OnActivated(string[] args)
    {
        if (WindowState == WindowState.Minimized) WindowState = WindowState.Normal;
        Activate();
        var url = args.FirstOrDefault(a =>
            a.StartsWith(Program.Social.Scheme + "://", StringComparison.OrdinalIgnoreCase));
        if (url is not null && _signIn is not null)
            await _signIn.Flow.CompleteSocialAsync(url);
    }

    /// <summary>Показывает текущее состояние: вход, если не вошли; иначе смена — с крышкой запуска,
    /// пока хранилища сессии не открыты.</summary>
    public async Task ShowCurrentAsync()
    {
        // Поколение показа: поздний показ уступает более новому.
        var generation = ++_showGen;
        var resolveAt = PosStartupProbe.SinceStartMs();
        var (start, stationAccount) = await ResolveStartAsync();
        PosStartupProbe.Span("resolve", resolveAt, $"start={start}");
        if (start == PosStart.SignIn)
        {
            await EndSessionAsync();
            ShowSignIn();
            return;
        }
        _signIn = null;
        // Returning from station mode to the cloud: the existing session resumes only if the
        // current account has the same brand (case-insensitive) and the same owner id. Otherwise
        // the autonomy is locked and the session ended, so a new session is built below for the
        // new account.
        if (start == PosStart.Cloud && _stationAccount is { } previous)
        {
            _stationAccount = null;                 // сеть вернула сессию
            if (_session != null && await PosStationMode.CurrentAccountAsync(_auth.Sessions) is { } account
                && string.Equals(account.Brand, previous.Brand, StringComparison.OrdinalIgnoreCase)
                && account.OwnerId == previous.OwnerId)
                await _session.ResumeCloudAsync();
            else
            {
                // Сеть вернулась с другим аккаунтом: хозяина кассы без входа не подменяем.
                _session?.Autonomy.Lock();
                await EndSessionAsync();
            }
        }
        if (start == PosStart.Station)
            _stationAccount = stationAccount;

        PosSession? started = null;
        // A new session is built only when none exists; an existing one keeps running, and station
        // mode is only ever switched on here, never off.
        if (_session == null)
        {
            var pending = StoresOpening();
            // The loading cover appears only if the stores are not ready yet, which avoids a brief
            // flash when they are.
            if (!pending.IsCompleted) ShowStarting();
            var storesAt = PosStartupProbe.SinceStartMs();
            var stores = await pending;
            PosStartupProbe.Span("session-stores", storesAt,
                $"{stores.Describe()} offUi={(stores.OpenedOnThread != Environment.CurrentManagedThreadId ? "yes" : "no")}");
            // Окно закрылось, показ устарел или сессию уже собрал другой показ.
            if (_closed || generation != _showGen || _session != null) return;
            var ctorAt = PosStartupProbe.SinceStartMs();
            _session = new PosSession(_auth, _layout, Prefs, Bridge, _log, stores);
            PosStartupProbe.Span("session-ctor", ctorAt, _session.CtorProfile);
            _log.Info("session", $"хранилища сессии открыты в фоне: {stores.Describe()}");
            _session.Companions.Changed += OnCompanionsChanged;
            _session.AttachDeviceLogs(DeviceLogs);
            _session.Telemetry = _telemetry;
            _session.CustomerScreen = CustomerScreen;
            _session.UpdateReport = () => Updates.Report();
            Updates.SessionStarted();
            _session.StationMode.Value = start == PosStart.Station;
            // The first call passes a pending launch place to the new session and clears it, so
            // the call before ShowShell does nothing on this path; that second call serves
            // sessions that already existed.
            HandLaunchPlace();

            try
            {
                var localAt = PosStartupProbe.SinceStartMs();
                await _session.StartLocalAsync();
                PosStartupProbe.Span("session-local", localAt);
                PosStartupProbe.Mark("session-local");
                started = _session;
            }
            catch (Exception e) when (e is not OperationCanceledException)
            {
                _log.Error("session", "старт сессии", e);
                _telemetry.Capture(e, "pos.session-start", true);
            }
        }
        else
        {
            if (start == PosStart.Station)
                _session.StationMode.Value = true;
        }
        HandLaunchPlace();
        ShowShell();
        // Сетевая часть старта идёт после показа кассы.
        if (started is not null) _ = FinishStartAsync(started);
    }

    /// <summary>
    /// Catch order matters. Cancellation is ignored, and so are errors from a session that is no
    /// longer current or whose lifetime was cancelled, since it was ended during start. Only errors
    /// from the live session are logged and captured.
    /// </summary>
    private async Task FinishStartAsync(PosSession session)
    {
        try
        {
            var networkAt = PosStartupProbe.SinceStartMs();
            await session.StartNetworkAsync();
            PosStartupProbe.Span("session-network", networkAt);
            PosStartupProbe.Mark("session-network");
        }
        catch (OperationCanceledException) { }
        catch (Exception e) when (!ReferenceEquals(session, _session) || session.Life.IsCancellationRequested)
        {
        }
        catch (Exception e)
        {
            _log.Error("session", "старт сессии (сеть)", e);
            _telemetry.Capture(e, "pos.session-start", true);
        }
    }

    /// <summary>
    /// A signed-in user skips the dormant lookup. A dormant account gets a station probe: a live
    /// session lends its own station. Otherwise a temporary autonomy is created, probed on the
    /// thread pool and disposed. Decide uses the current Unix time in seconds.
    /// </summary>
    private async Task<(PosStart Start, PosStationAccount? StationAccount)> ResolveStartAsync()
    {
        var signedIn = await _auth.Sessions.IsSignedInAsync();
        var dormant = signedIn ? null : await PosStationMode.DormantAccountAsync(_auth.Sessions);
        // Допуск станции проверяем, только когда есть уснувший аккаунт.
        PosStationProbe? probe = null;
        if (dormant is not null)
        {
            // Сессия жива — берём её станцию; иначе читаем станцию коротко и закрываем.
            if (_session is { } live) probe = PosStationMode.Probe(live.Autonomy.Station);
            else
            {
                var read = PosAutonomy.Create(_auth, SyncRuntime.LoadInstallationId(_layout), _log);
                probe = await Task.Run(() => PosStationMode.Probe(read.Station));
                await read.DisposeAsync();
            }
        }
        var decision = PosStationMode.Decide(
            signedIn, dormant, probe, DateTimeOffset.UtcNow.ToUnixTimeSeconds());
        if (dormant is not null && decision == PosStart.SignIn)
            _log.Warn("session", "вход отвергнут, станция кассы не действует для этого аккаунта — экран входа");
        // The dormant account is returned only for the Station decision, so callers store it only
        // in that case.
        return (decision, decision == PosStart.Station ? dormant : null);
    }

    /// <summary>
    /// At most one opening is kept; StoresOpening decides when to reuse it or start a new one.
    /// </summary>
    private Task<PosSessionStores>? _storesOpening;
    private bool _closed;                      // окно уходит — крышка старта не нужна
    private int _showGen;                      // поколение показа: новый показ отменяет прошлый

    /// <summary>Хранилища сессии открываются в фоне с первого же тика. Открытие, которое
    /// оборвалось или уже забрано сессией, начинается заново.</summary>
    private Task<PosSessionStores> StoresOpening()
    {
        // Cases: null starts a new opening; one still running is reused; one finished and not
        // claimed is reused; one finished and claimed, faulted or cancelled is replaced by a new
        // opening.
        var o = _storesOpening;
        if (o is { IsFaulted: false, IsCanceled: false }
            && (!o.IsCompletedSuccessfully || !o.Result.Claimed)) return o;
        return _storesOpening = PosSessionStores.OpenAsync(_layout, _log);
    }

    private void ShowStarting()
    {
        var loading = new LoadingBox();
        AutomationProperties.SetAutomationId(loading, "pos-session-starting");
        Navigate(loading, "pos-starting");
    }

    /// <summary>Точка входа устройства: назначенная точка записывается в настройки кассы до
    /// сессии. Только вход с устройства её несёт.</summary>
    private void RememberLaunchPlace(SignedInEvent e)
    {
        _launchPlace = null;
        if (e.Via != SignInVia.Device || PosLaunchPlace.From(e.Device) is not { } place) return;
        place.Apply(
            loc => Prefs.ShiftLocationId = loc,
            Prefs.SetWorkspaceChoice);
        _launchPlace = place;
        _log.Info("session", $"вход кодом с устройства: точка {place.LocationId}, экран кассы {place.WorkspaceId ?? "по маршрутизации"}");
    }

    private PosLaunchPlace? _launchPlace;

    /// <summary>Передаёт запомненную точку входа сессии.</summary>
    private void HandLaunchPlace()
    {
        if (_launchPlace is not { } place || _session is not { } sess) return;
        _launchPlace = null;
        sess.ExpectLaunchPlace(place);
    }

    /// <summary>
    /// Resets station state, stops the recheck and releases the shell before the sign-in host is
    /// shown. A successful sign-in records the launch place and routes again through
    /// ShowCurrentAsync.
    /// </summary>
    private void ShowSignIn()
    {
        _launchPlace = null;
        Workstation.State.SetSignedIn(false);
        _stationAccount = null;
        _stationCheck.Stop();
        ReleaseShell();
        _signIn = new SignInHost(_auth, async e =>
        {
            RememberLaunchPlace(e);
            await ShowCurrentAsync();
        });
        Navigate(_signIn, "sign-in");
        PosStartupProbe.Mark("sign-in");
        PosStartupProbe.Mark("sell-blocked", "ok=false reason=sign-in gate=none");
    }

    /// <summary>
    /// Without a session nothing changes. The new shell is built before the old one is released.
    /// Without a station account the shell fills the screen; in station mode a re-sign-in bar sits
    /// above it and the one-minute recheck runs.
    /// </summary>
    private void ShowShell()
    {
        if (_session is not { } session) return;
        var shellAt = PosStartupProbe.SinceStartMs();
        var shell = new PosShell(this, session);
        ReleaseShell();
        _shell = shell;
        Workstation.State.SetSignedIn(true);
        PosStartupProbe.Span("shell", shellAt, $"station={(_stationAccount is null ? "no" : "yes")}");
        PosStartupProbe.Mark("shell");
        if (_stationAccount is null)
        {
            _stationCheck.Stop();
            Navigate(shell, "pos");
            return;
        }
        // Касса работает по станции: полоска с просьбой войти заново.
        _stationCheck.Start();
        var reauth = Ux.Button(PosAppStrings.AutonomyReauthAction, "autonomy-reauth-signin",
            ShowReauth, ButtonKind.Primary, compact: true);
        reauth.Margin = new Thickness(12, 0, 0, 0);
        reauth.VerticalAlignment = VerticalAlignment.Center;
        var bar = new DockPanel { Margin = new Thickness(12, 8, 12, 4) };
        DockPanel.SetDock(reauth, Dock.Right);
        bar.Children.Add(reauth);
        bar.Children.Add(Ux.Banner(
            PosAppStrings.AutonomyReauthHint, BannerTone.Warning, "autonomy-reauth-chip"));
        var content = new DockPanel();
        DockPanel.SetDock(bar, Dock.Top);
        content.Children.Add(bar);
        content.Children.Add(shell);
        // Смены станции ещё нет — после загрузки открываем выбор.
        if (session.Autonomy.Station?.Session is null)
            shell.Loaded += (_, _) => shell.OpenAutonomyPick();
        Navigate(content, "pos-station");
    }

    /// <summary>
    /// _shell is cleared before Release runs, so UpdateFree already treats the register as free at
    /// that point.
    /// </summary>
    private void ReleaseShell()
    {
        var shell = _shell;
        _shell = null;
        shell?.Release();
    }

    /// <summary>
    /// Companion changes are queued onto the dispatcher before the bar is rebuilt.
    /// </summary>
    private void OnCompanionsChanged(StationHubView v) =>
        Dispatcher.BeginInvoke(() => ShowCompanionsBar(v));

    /// <summary>
    /// With no session the bar is emptied. Otherwise it uses texts for the session locale and two
    /// actions that open the companions sheet or the phone handoff.
    /// </summary>
    private void ShowCompanionsBar(StationHubView v)
    {
        if (_session is not { } session) { _companionsBar.Content = null; return; }
        _companionsBar.Content = CompanionsBar.Build(v,
            PosStationTexts.ForLocale(session.Locale),
            () => _ = OpenCompanionsAsync(),
            () => _ = OpenPhoneHandoffAsync());
    }

    public async Task OpenCompanionsAsync()
    {
        if (_session is not { } session || _companionsOpen) return;
        _companionsOpen = true;
        try { await CompanionsSheet.ShowAsync(_companionsBar, session); }
        catch (InvalidOperationException e) { _log.Warn("station", "окно «Телефоны станции»", e); }
        finally { _companionsOpen = false; }
    }

    public async Task OpenPhoneHandoffAsync()
    {
        if (_session is not { } session || _companionsOpen) return;
        _companionsOpen = true;
        try { await PhoneHandoffSheet.ShowAsync(_companionsBar, session, "pos"); }
        catch (InvalidOperationException e) { _log.Warn("station", "окно «Взять кассу на телефон»", e); }
        finally { _companionsOpen = false; }
    }

    /// <summary>Повторный вход из режима станции; кнопка «назад» возвращает к кассе.</summary>
    private void ShowReauth()
    {
        Workstation.State.SetSignedIn(false);
        _signIn = new SignInHost(_auth, async e =>
        {
            RememberLaunchPlace(e);
            await ShowCurrentAsync();
        });
        var back = Ux.Button("← " + PosAppStrings.AutonomyReauthBack,
            "autonomy-reauth-back", () =>
            {
                _signIn = null;
                ShowShell();
            }, ButtonKind.Normal, compact: true);
        back.HorizontalAlignment = HorizontalAlignment.Left;
        back.Margin = new Thickness(8);
        var panel = new DockPanel();
        DockPanel.SetDock(back, Dock.Top);
        panel.Children.Add(back);
        panel.Children.Add(_signIn);
        Navigate(Ux.Group("autonomy-reauth-screen", panel, PosAppStrings.AutonomyReauthAction),
            "pos-station-reauth");
    }

    /// <summary>
    /// Ignored without a session or when already in station mode. Station switches the running
    /// session to PIN mode, and the shell is rebuilt only if no sign-in host is on screen. SignIn
    /// routes to the sign-in screen. A cloud result changes nothing.
    /// </summary>
    private async Task OnSessionDormantAsync()
    {
        if (_session == null || _stationAccount is not null) return;
        var (start, account) = await ResolveStartAsync();
        if (start == PosStart.Station)
        {
            _log.Info("session", "вход отвергнут посреди работы — режим кассы по PIN станции");
            _stationAccount = account;
            _session.StationMode.Value = true;
            if (_signIn is null) ShowShell();
            return;
        }
        if (start == PosStart.SignIn) await ShowCurrentAsync();
    }

    /// <summary>Касса в режиме станции раз в минуту перепроверяет допуск станции.</summary>
    private async Task RecheckStationAsync()
    {
        if (_stationAccount is null || _session is null) return;
        var (start, _) = await ResolveStartAsync();
        if (start == PosStart.Station) return;
        if (start == PosStart.SignIn)
        {
            _log.Warn("session", "режим кассы: допуск станции больше не действует — касса заперта, экран входа");
            _session.Autonomy.Lock();
        }
        await ShowCurrentAsync();
    }

    /// <summary>Выход с экрана кассы: сессия сперва сливает несохранённое, потом вход.</summary>
    public async Task SignOutAsync()
    {
        if (_session is not null) await _session.DrainBeforeSignOutAsync();
        await EndSessionAsync();
        await _auth.Gateway.SignOutAsync();
        await ShowCurrentAsync();
    }

    /// <summary>Выход с забыванием пользователя на этой кассе.</summary>
    public async Task ForgetMeAndSignOutAsync()
    {
        if (_session is { } forgetSession)
        {
            await forgetSession.DrainBeforeSignOutAsync();
            forgetSession.ForgetMeOnThisRegister();
        }
        await EndSessionAsync();
        await _auth.Gateway.SignOutAsync();
        await ShowCurrentAsync();
    }

    /// <summary>
    /// A WPF element can have only one logical parent, so each bar is removed from its old panel
    /// before it is added to the new layout.
    /// </summary>
    private void Navigate(UIElement screen, string route)
    {
        // Плашки переходят из старого экрана в новый: сперва отрываем их от прежнего родителя.
        if (LogicalTreeHelper.GetParent(_screenNotice) is Panel noticeHost)
            noticeHost.Children.Remove(_screenNotice);
        if (LogicalTreeHelper.GetParent(_updateNotice) is Panel updateHost)
            updateHost.Children.Remove(_updateNotice);
        if (LogicalTreeHelper.GetParent(_companionsBar) is Panel companionsHost)
            companionsHost.Children.Remove(_companionsBar);
        if (LogicalTreeHelper.GetParent(_lockNotice) is Panel lockHost)
            lockHost.Children.Remove(_lockNotice);

        // A screen that is already a ScreenScaffold is shown as it is, without the bars. Any other
        // screen gets the bars docked at the top in this order: lock, customer screen, update,
        // companions. The screen, added last, fills the rest.
        if (screen is ScreenScaffold)
        {
            Content = screen;
        }
        else
        {
            var formation = new DockPanel();
            DockPanel.SetDock(_lockNotice, Dock.Top);
            formation.Children.Add(_lockNotice);
            DockPanel.SetDock(_screenNotice, Dock.Top);
            formation.Children.Add(_screenNotice);
            DockPanel.SetDock(_updateNotice, Dock.Top);
            formation.Children.Add(_updateNotice);
            DockPanel.SetDock(_companionsBar, Dock.Top);
            formation.Children.Add(_companionsBar);
            formation.Children.Add(screen);
            var host = new ScreenScaffold { ShowHeader = false };
            host.Content = formation;
            Content = host;
        }
        _telemetry.AddBreadcrumb("navigation", route);
        _log.Info("nav", route);
    }

    /// <summary>
    /// Rebuilt on each update change; the bar's install action calls InstallUpdate.
    /// </summary>
    private void ShowUpdateNotice() => _updateNotice.Content =
        PosUpdateBar.Build(Updates, () => InstallUpdate());

    private void ShowScreenNotice()
    {
        var screen = CustomerScreen;
        _screenNotice.Content = screen != null ? PosScreenNoticeBar.Build(screen) : null;
    }

    /// <summary>
    /// Fields are cleared and the shell is released before the await, so calls made during disposal
    /// see no session. The old session is unhooked from the companions bar and the customer screen,
    /// and the customer screen goes idle. Disposal errors are only logged; cancellation passes to
    /// the caller.
    /// </summary>
    private async Task EndSessionAsync()
    {
        var session = _session;
        _session = null;
        ReleaseShell();
        _stationAccount = null;
        _stationCheck.Stop();
        if (session is null) return;
        session.Companions.Changed -= OnCompanionsChanged;
        _companionsBar.Content = null;
        session.CustomerScreen = null;
        CustomerScreen?.Show(CustomerScreenInput.Idle);
        try
        {
            await session.DisposeAsync();
        }
        catch (Exception e) when (e is not OperationCanceledException)
        {
            _log.Warn("session", "остановка сессии", e);
        }
    }
}
