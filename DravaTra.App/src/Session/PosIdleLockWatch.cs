using DravaTra.Catalog;

namespace DravaTra.App.Session;

/// <summary>Таймер авто-блокировки оператора: по истечении интервала бездействия
/// вызывается <see cref="PosOperatorModel.Lock"/> (смена не закрывается), разблокировка — обычным вводом PIN.
/// Откладывается, пока идёт принятие оплаты или открыт запрос PIN.
/// </summary>
public sealed class PosIdleLockWatch
{
    private readonly PosPrefs _prefs;             // настройки: интервал блокировки
    private readonly PosOperatorModel _op;        // он же блокируется
    private readonly Func<bool> _paying;          // идёт ли принятие оплаты прямо сейчас — откладывает блокировку
    private readonly Func<long> _now;
    /// <summary>
    /// Milliseconds from TickCount64 by default, so wall-clock changes do not shift the countdown.
    /// </summary>
    private long _last;                           // отметка последней активности

    public PosIdleLockWatch(PosPrefs prefs, PosOperatorModel op, Func<bool> paying, Func<long>? clock = null)
    {
        _prefs = prefs;
        _op = op;
        _paying = paying;
        _now = clock ?? (() => Environment.TickCount64);
        _last = _now();
    }

    /// <summary>Текущий интервал авто-блокировки, минут (<c>0</c> — выключена); читается на каждом такте.</summary>
    public int Minutes => _prefs.WorkChoice.AutoLockMinutes.Value;

    /// <summary>Пользователь что-то сделал — отсчёт начинается заново.</summary>
    public void NoteActivity() => _last = _now();

    /// <summary>Такт таймера: истёк интервал бездействия — блокировка оператора. Выключено, идёт оплата,
    /// открыт запрос PIN или оператор уже заблокирован — отсчёт начинается заново.
    /// <c>true</c> — в этот такт произошла блокировка.</summary>
    public bool Tick()
    {
        var now = _now();
        int minutes;
        try { minutes = Minutes; }                    // настройка не читается — считать «выключено»
        catch (Exception) { minutes = 0; }
        // An open PIN request counts as busy, so locking never cuts into PIN entry.
        bool busy = SafeBusy() || _op.Pad.Value.Request != null;
        // _last is reset here, so a full interval starts after payment ends or after unlocking,
        // rather than locking at once.
        if (minutes <= 0 || busy || _op.IsLocked)     // нечего блокировать
        { _last = now; return false; }

        if (!PosIdleLock.ShouldLock(minutes, _last, now, _op.IsLocked, false)) return false; // рано ещё

        _op.Lock();                                   // оператор заблокирован, смена — нет
        _last = now;
        return true;
    }

    private bool SafeBusy()
    {
        // A failing payment check counts as busy, which delays the lock instead of locking
        // mid-payment.
        try { return _paying(); }
        catch (Exception) { return true; } // проверить не удалось — лучше отложить
    }
}
