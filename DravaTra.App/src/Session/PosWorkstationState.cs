/*
 * Decides the lock level of a POS workstation from four flags and keeps it current.
 * `PosWorkstationLock.Level` resolves the flags in a fixed priority. `PosWorkstationState` holds
 * the current input record and recomputes the level through `Set` on every change. It raises
 * `Changed` only when the level actually differs. Entering maintenance records a clock reading,
 * and the owner must call `Tick` periodically so that maintenance ends by itself after
 * `MaintenanceLimit`.
 */
using Garvora.Core.ScreenLock;
using DravaTra.Controller;

namespace DravaTra.App.Session;

/// <summary>Входы решения уровня блокировки кассового места.</summary>
/// <param name="Enabled">блокировка места включена.</param>
/// <param name="SignedIn">открыта смена: есть кассир, вход в смену пройден.</param>
/// <param name="Maintenance">идёт обслуживание.</param>
/// <param name="Closing">разрешено закрытие: логофф, выход, рестарт — локу управлять прекращается.</param>
public sealed record PosWorkstationInput(bool Enabled, bool SignedIn = false, bool Maintenance = false, bool Closing = false);

/// <summary>Правила уровня блокировки кассового места.</summary>
public static class PosWorkstationLock
{
    public const string MaintenanceChord = "Ctrl+Shift+F12";

    /// <summary>
    /// Maintenance length. `ShouldRelock` compares elapsed time against it in milliseconds
    /// (1,800,000 ms).
    /// </summary>
    public static readonly TimeSpan MaintenanceLimit = TimeSpan.FromMinutes(30);

    /// <summary>
    /// Closing or disabled wins over everything, so Maintenance plus Closing gives Off. Maintenance
    /// outranks the sign-in state. Example: Enabled=true, SignedIn=false, Maintenance=false gives
    /// SignIn.
    /// </summary>
    public static PosWorkstationLevel Level(PosWorkstationInput i)
    {
        if (i.Closing || !i.Enabled)
            return PosWorkstationLevel.Off;
        if (i.Maintenance)
            return PosWorkstationLevel.Maintenance;
        if (!i.SignedIn)
            return PosWorkstationLevel.SignIn;
        return PosWorkstationLevel.Locked;
    }

    /// <summary>
    /// Only SignIn and Locked get restrictive plans. Off and Maintenance both fall through to
    /// `ScreenWindowPlan.Open`.
    /// </summary>
    public static ScreenWindowPlan Plan(PosWorkstationLevel level) => level switch
    {
        PosWorkstationLevel.SignIn => new ScreenWindowPlan(true, false, true, false, false, true),
        PosWorkstationLevel.Locked => new ScreenWindowPlan(true, true, true, true, false, true),
        _ => ScreenWindowPlan.Open,
    };

    /// <summary>
    /// The comparison is inclusive. Example: since=1000 and now=1,801,000 give 1,800,000 elapsed,
    /// which is at least the limit, so the result is true. A now earlier than since yields a
    /// negative difference and false.
    /// </summary>
    public static bool ShouldRelock(long maintenanceSinceMs, long nowMs) =>
        nowMs - maintenanceSinceMs >= (long)MaintenanceLimit.TotalMilliseconds;

    /// <summary>
    /// Enable always needs admin, and Relock and AutostartOn never do. Every other action needs
    /// admin only while the lock is currently enabled.
    /// </summary>
    public static bool NeedsAdmin(PosWorkstationAction action, bool enabled) => action switch
    {
        PosWorkstationAction.Enable => true,
        PosWorkstationAction.Relock => false,
        PosWorkstationAction.AutostartOn => false,
        _ => enabled,
    };

    /// <summary>
    /// Builds a one-line key=value status string. Enum names are lowercased, plan flags print as
    /// 1/0, and the close guard prints as guard/free.
    /// </summary>
    public static string Describe(PosWorkstationLevel level, ScreenWindowPlan plan, ScreenHookState hook,
        ScreenOsLockMode os, bool? autostart)
    {
        // A null autostart means unknown and prints as "?".
        var auto = autostart is { } on ? (on ? "1" : "0") : "?";
        return $"level={level.ToString().ToLowerInvariant()} full={(plan.Fullscreen ? 1 : 0)} top={(plan.Topmost ? 1 : 0)} hook={hook.ToString().ToLowerInvariant()} "
            + $"close={(plan.CloseGuard ? "guard" : "free")} os={ScreenOsLock.Wire(os)} autostart={auto}";
    }
}

/// <summary>
/// Кассовое место: решение уровня блокировки и его движок.
/// </summary>
public sealed class PosWorkstationState
{
    /// <summary>
    /// Millisecond clock used for maintenance timing. It can be injected through the constructor.
    /// </summary>
    private readonly Func<long> _now;

    public PosWorkstationState(bool enabled, Func<long>? clock = null)
    {
        // The default is `Environment.TickCount64`, milliseconds since system start.
        _now = clock ?? (() => Environment.TickCount64);
        // Starts with only Enabled set, so the initial level is either SignIn or Off.
        _in = new PosWorkstationInput(enabled);
        Level = PosWorkstationLock.Level(_in);
    }

    private PosWorkstationInput _in;
    /// <summary>
    /// Clock reading at the last successful `EnterMaintenance`. It is read only by `Tick`.
    /// </summary>
    private long _maintenanceSince;

    public PosWorkstationInput Input => _in;
    public PosWorkstationLevel Level { get; private set; }
    public ScreenWindowPlan Plan => PosWorkstationLock.Plan(Level);
    /// <summary>
    /// True for both SignIn and Locked, not only for the Locked level.
    /// </summary>
    public bool Locked => Level is PosWorkstationLevel.SignIn or PosWorkstationLevel.Locked;

    /// <summary>
    /// Receives the new level, and only when the computed level changes.
    /// </summary>
    public event Action<PosWorkstationLevel>? Changed;

    /// <summary>
    /// Any call to `SetEnabled` clears Maintenance, so re-enabling never returns straight to
    /// maintenance.
    /// </summary>
    public void SetEnabled(bool on) => Set(_in with { Enabled = on, Maintenance = false });

    public void SetSignedIn(bool signedIn) => Set(_in with { SignedIn = signedIn });

    /// <summary>Вход в обслуживание; недоступен, если место выключено или закрывается.</summary>
    public bool EnterMaintenance()
    {
        // Refused without touching state. Calling again while already in maintenance passes this
        // check and restarts the timer.
        if (!_in.Enabled || _in.Closing)
            return false;
        // The start time is stored before `Set`, so a `Changed` handler that calls `Tick` already
        // sees the new start.
        _maintenanceSince = _now();
        Set(_in with { Maintenance = true });
        return true;
    }

    /// <summary>Выход из обслуживания обратно в уровень блокировки.</summary>
    public void Relock() => Set(_in with { Maintenance = false });

    /// <summary>
    /// Таймаут автоматического закрытия обслуживания (<see cref="PosWorkstationLock.ShouldRelock(long,long)"/>).
    /// True — уровень сменился.
    /// </summary>
    public bool Tick()
    {
        // Measures time only while the level is Maintenance. If Closing has made the level Off,
        // the Maintenance flag is never timed out here.
        if (Level != PosWorkstationLevel.Maintenance
            || !PosWorkstationLock.ShouldRelock(_maintenanceSince, _now()))
            return false;
        Relock();
        return true;
    }

    /// <summary>
    /// Разрешённое закрытие: логофф, выход, перезагрузка. После этого уровень <see cref="PosWorkstationLevel.Off"/>.
    /// </summary>
    public void Close() => Set(_in with { Closing = true });

    /// <summary>
    /// The input is stored even when the level stays the same, so flags such as SignedIn are
    /// remembered during maintenance and apply after relocking.
    /// </summary>
    private void Set(PosWorkstationInput next)
    {
        _in = next;
        var level = PosWorkstationLock.Level(next);
        if (level == Level) return;
        Level = level;
        Changed?.Invoke(level);
    }
}
