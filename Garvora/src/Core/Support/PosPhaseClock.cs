using System.Diagnostics;

namespace Garvora.Core.Support;

/// <summary>
/// Общие часы фаз запуска: миллисекунды от старта процесса, монотонно (не идут назад, даже если
/// источник тиков дёрнулся).
/// </summary>
public sealed class PosPhaseClock
{
    private readonly long _baseMs;
    private readonly Func<long> _ticksMs;
    private readonly long _origin;
    private long _last;

    /// <param name="sinceStartMs">Сколько прошло от старта процесса в момент создания.</param>
    /// <param name="ticksMs">Источник миллисекунд; null — монотонный счётчик процесса.</param>
    /// <param name="originTicksMs">Показание источника, соответствующее <paramref name="sinceStartMs"/>; 0 — текущее.</param>
    public PosPhaseClock(long sinceStartMs, Func<long>? ticksMs, long originTicksMs)
    {
        _baseMs = sinceStartMs;
        _ticksMs = ticksMs ?? (static () => Stopwatch.GetTimestamp() * 1000 / Stopwatch.Frequency);
        _origin = originTicksMs != 0 ? originTicksMs : _ticksMs();
        _last = sinceStartMs;
    }

    /// <summary>Миллисекунды от старта процесса.</summary>
    public long NowMs
    {
        get
        {
            var now = _baseMs + _ticksMs() - _origin;
            long last;
            do
            {
                last = Interlocked.Read(ref _last);
                if (now <= last) return last;
            } while (Interlocked.CompareExchange(ref _last, now, last) != last);
            return now;
        }
    }
}
