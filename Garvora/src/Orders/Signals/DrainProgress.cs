using DravaTra.Autonomy;

namespace Garvora.Orders.Signals;

/// <summary>
/// Watches the journal's waiting count to tell how fast the queue drains after the network comes back: the rate
/// over the last ten minutes, the time left at that rate, and a stall (online, waiting, nothing sent for two minutes).
/// </summary>
public sealed class DrainProgress
{
    public const long WindowMs = 10 * 60_000;
    public const long StallMs = 2 * 60_000;

    private readonly Lock _gate = new();
    private readonly List<(long At, int Waiting)> _samples = [];
    private long _lastDropAt;

    public void Observe(long nowMs, int waiting)
    {
        lock (_gate)
        {
            if (_samples.Count == 0 || waiting < _samples[^1].Waiting || waiting > 0 && _samples[^1].Waiting == 0) _lastDropAt = nowMs;
            _samples.Add((nowMs, waiting));
            _samples.RemoveAll(s => nowMs - s.At > WindowMs);
        }
    }

    public DrainView View(long nowMs, bool online)
    {
        lock (_gate)
        {
            if (_samples.Count == 0) return new DrainView(0, null, null, false);
            var waiting = _samples[^1].Waiting;
            // Only drops count as drained; new commands written meanwhile do not slow the rate down.
            var drained = _samples.Zip(_samples.Skip(1), (a, b) => Math.Max(0, a.Waiting - b.Waiting)).Sum();
            var minutes = (nowMs - _samples[0].At) / 60_000.0;
            double? rate = drained > 0 && minutes > 0 ? drained / minutes : null;
            long? eta = waiting == 0 ? 0 : rate is { } r ? (long)(waiting / r * 60_000) : null;
            return new DrainView(waiting, rate, eta, online && waiting > 0 && nowMs - _lastDropAt >= StallMs);
        }
    }
}
