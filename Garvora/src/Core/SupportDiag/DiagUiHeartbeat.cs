using System.Diagnostics;

namespace Garvora.Core.SupportDiag;

/// <summary>
/// Пульс потока интерфейса: хозяин окна ставит таймер на своём диспетчере, пульс меряет, насколько
/// поздно приходит каждый тик, и записывает зависания в <see cref="DiagJournal"/> — только пока окно
/// на переднем плане и без сна системы между тиками.
/// </summary>
public sealed class DiagUiHeartbeat : IDisposable
{
    /// <summary>Период тиков пульса.</summary>
    public static readonly TimeSpan Period = TimeSpan.FromSeconds(1);

    /// <summary>Опоздание тика, начиная с которого оно пишется как зависание.</summary>
    public static readonly TimeSpan StallAfter = TimeSpan.FromMilliseconds(500);

    private readonly IDisposable _timer;
    private readonly Stopwatch _clock = Stopwatch.StartNew();
    private TimeSpan _last;
    private int _sleeps = DiagJournal.Sleeps;
    private double _maxLagMs;
    private volatile bool _foreground;

    /// <param name="schedule">Ставит повторяющийся таймер с данным периодом и тиком; Dispose останавливает его.</param>
    public DiagUiHeartbeat(Func<TimeSpan, Action, IDisposable> schedule)
    {
        _last = _clock.Elapsed;
        DiagJournal.Gauge("ui.maxLagMs", () => Interlocked.Exchange(ref _maxLagMs, 0));
        _timer = schedule(Period, Tick);
    }

    /// <summary>Дескриптор, который при Dispose выполняет <paramref name="action"/> один раз.</summary>
    public static IDisposable OnDispose(Action action) => new Once(action);

    /// <summary>Окно на переднем плане: только тогда опоздания считаются.</summary>
    public void SetForeground(bool foreground)
    {
        _foreground = foreground;
        // The gap spent in the background is not a stall: the count restarts from now.
        _last = _clock.Elapsed;
    }

    private void Tick()
    {
        var now = _clock.Elapsed;
        var lag = now - _last - Period;
        _last = now;
        var sleeps = DiagJournal.Sleeps;
        var slept = sleeps != _sleeps;
        _sleeps = sleeps;
        if (!_foreground || slept || lag <= TimeSpan.Zero) return;
        var ms = lag.TotalMilliseconds;
        if (ms > Volatile.Read(ref _maxLagMs)) Volatile.Write(ref _maxLagMs, ms);
        if (lag >= StallAfter) DiagJournal.Log("ui", "warn", $"ui stall {ms:0} ms");
    }

    /// <inheritdoc/>
    public void Dispose() => _timer.Dispose();

    private sealed class Once(Action action) : IDisposable
    {
        private Action? _action = action;
        public void Dispose() => Interlocked.Exchange(ref _action, null)?.Invoke();
    }
}
