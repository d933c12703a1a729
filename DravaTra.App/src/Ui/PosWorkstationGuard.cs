/*
 * Ties a point-of-sale workstation lock level to a window lock, a keyboard hook and a maintenance
 * timer, and writes a running log of the combined state. The constructor builds a
 * PosWorkstationState from the saved preference, subscribes Apply to its Changed event, then
 * applies the current level once. Apply turns the level into a plan, drives the window and the
 * hook from it, runs the timer only during maintenance, and finishes in Publish. The refresh,
 * enable and autostart methods also end in Publish, which logs a summary line only when it changes
 * and then raises Changed.
 */
using System.Windows;
using System.Windows.Interop;
using Garvora.Core.ScreenLock;
using Garvora.Core.Support;
using DravaTra.App.Session;
using Garvora.Platform;
using Garvora.ScreenLock.Wpf;

namespace DravaTra.App.Ui;

/// <summary>
/// Замок рабочего места POS: управляет <see cref="ScreenWindowLock"/> и
/// <see cref="ScreenKeyboardHook"/> по уровню <see cref="PosWorkstationState"/> и
/// ведёт сквозной журнал.
/// </summary>
[System.Runtime.Versioning.SupportedOSPlatform("windows10.0.19041.0")]
public sealed class PosWorkstationGuard : IDisposable
{
    /// <summary>Идентификаторы системных настроек POS: ключ реестра, задача и запись автозапуска, источник журнала.</summary>
    public static readonly ScreenSystemIds Ids = new(
        RegistryRoot: @"SOFTWARE\Garvora\Pos",
        TaskName: "DravaTraStartup",
        RunName: "DravaTra",
        ServiceName: null,
        LogSource: "pos-lock");

    private readonly PosPrefs _prefs;
    private readonly ICoreLog _log;
    private readonly ScreenWindowLock _window;
    private readonly ScreenKeyboardHook _hook = new();
    private readonly System.Windows.Threading.DispatcherTimer _tick;
    private readonly bool _packaged;
    private readonly string _exePath;
    private ScreenHookState _hookState;
    private string? _lastLine;

    public PosWorkstationGuard(Window window, PosPrefs prefs, ICoreLog log)
    {
        _prefs = prefs;
        _log = log;
        _packaged = WindowsAppPaths.Package().IsPackaged;
        _exePath = System.Environment.ProcessPath ?? "";

        // The starting level comes from the persisted preference, so a restart keeps the last
        // enabled or disabled choice.
        State = new PosWorkstationState(prefs.WorkstationLock);
        _window = new ScreenWindowLock(window, "pos-lock") { RestoreWindowOnUnlock = true };
        _window.CloseBlocked += () =>
            _log.Info("pos-lock", "закрытие окна отменено: рабочее место заперто (выход — Ctrl+Shift+F12 и PIN администратора)");
        // The handler reads MaintenanceRequested when the chord fires, so subscribers added after
        // construction are still called.
        _hook.ServiceChord += () => MaintenanceRequested?.Invoke();

        _tick = new System.Windows.Threading.DispatcherTimer(
            System.Windows.Threading.DispatcherPriority.Background,
            dispatcher: window.Dispatcher)
        { Interval = TimeSpan.FromSeconds(30) };
        _tick.Tick += (_, _) =>
        {
            // Every 30 seconds during maintenance, only a true result from Tick is logged here.
            if (State.Tick())
                _log.Info("pos-lock",
                    $"обслуживание дольше {PosWorkstationLock.MaintenanceLimit.TotalMinutes} мин — рабочее место заперто снова");
        };

        State.Changed += Apply;
        // Subscribing does not replay the current level, so Apply runs once by hand to bring the
        // window and hook in line at startup.
        Apply(State.Level);
    }

    /// <summary>Состояние рабочего места.</summary>
    public PosWorkstationState State { get; }

    /// <summary>Проверка закрытия окна: <see langword="false"/> запрещает закрытие.</summary>
    public Func<bool> CloseAllowed { get => _window.CloseAllowed; set => _window.CloseAllowed = value; }

    /// <summary>Состояние перехвата клавиш сейчас — для журнала и экрана настроек.</summary>
    public ScreenHookState Hook => _hookState;

    /// <summary>Состояние замка ОС.</summary>
    public ScreenOsLockMode OsLock { get; private set; }

    /// <summary>Состояние автозапуска входа в систему.</summary>
    public bool? Autostart { get; private set; }

    /// <summary>Нажата служебная комбинация — кассир открыл «обслуживание».</summary>
    public event Action? MaintenanceRequested;

    /// <summary>Состояние изменилось — перерисовать экран настроек.</summary>
    public event Action? Changed;

    /// <summary>Обновить состояние замка ОС и автозапуска (для экрана настроек).</summary>
    public async Task RefreshAsync()
    {
        (OsLock, Autostart) = await ScreenSystem.ReadAsync(Ids, _packaged, _exePath, _log);
        Publish();
    }

    /// <summary>Включить или выключить замок рабочего места из настроек.</summary>
    public void SetEnabled(bool on)
    {
        // The preference is written before the state changes, so the saved value matches what
        // State is given.
        _prefs.WorkstationLock = on;
        State.SetEnabled(on);
        _log.Info("pos-lock", on ? "рабочее место заперто (включено)" : "замок рабочего места выключен");
        Publish();
    }

    /// <summary>Включить или выключить запуск при входе в систему.</summary>
    public async Task<bool> SetAutostartAsync(bool on)
    {
        var ok = on
            ? await ScreenSystem.EnableAutostartAsync(Ids, _packaged, _exePath, _log)
            : await ScreenSystem.DisableAutostartAsync(Ids, _packaged, _log);
        // The system is read again after the change, so OsLock and Autostart show the real
        // outcome; the returned flag is only the enable or disable result.
        await RefreshAsync();
        return ok;
    }

    private void Apply(PosWorkstationLevel level)
    {
        var plan = PosWorkstationLock.Plan(level);
        _window.Apply(plan);

        if (plan.KeyHook)
        {
            try
            {
                _hook.Install();
                _hookState = ScreenHookState.Installed;
            }
            catch (Exception e)
            {
                // A failed install is caught and recorded as Failed, so the window lock from the
                // plan still applies without the hook.
                _log.Warn("pos-lock", "перехват клавиш не встал: " + e.Message);
                _hookState = ScreenHookState.Failed;
            }
        }
        else
        {
            _hook.Uninstall();
        }

        // The timer runs only in Maintenance; any other level stops it.
        if (level == PosWorkstationLevel.Maintenance)
            _tick.Start();
        else
            _tick.Stop();

        Publish();
    }

    private void Publish()
    {
        var line = PosWorkstationLock.Describe(State.Level, State.Plan, _hookState, OsLock, Autostart);
        // Identical summaries are logged once, e.g. two refreshes with unchanged values give one
        // log line, while Changed below still fires both times.
        if (line != _lastLine)
        {
            _lastLine = line;
            _log.Info("pos-lock", line);
        }
        Changed?.Invoke();
    }

    public void Dispose()
    {
        // Unsubscribing first keeps a late level change from calling Apply on the disposed hook
        // and window.
        State.Changed -= Apply;
        _tick.Stop();
        _hook.Dispose();
        _window.Dispose();
    }
}
