using System.Diagnostics;

namespace Garvora.Core.SupportDiag;

/// <summary>Итог замера кадров: число кадров, частота и самый длинный разрыв.</summary>
public sealed record DiagFrameStats(int Frames, double Fps, double MaxGapMs, double DurationMs, string Why);

/// <summary>Замер частоты кадров: подписывается на кадры хозяина на заданное время и считает их.</summary>
public static class DiagFrameProbe
{
    /// <summary>
    /// Подписывает счётчик через <paramref name="subscribe"/>, ждёт <paramref name="duration"/>, снимает
    /// подписку через <paramref name="unsubscribe"/> и пишет итог в <see cref="DiagJournal"/>.
    /// </summary>
    public static async Task<DiagFrameStats> RunAsync(Action<Action> subscribe, Action<Action> unsubscribe,
        TimeSpan duration, string why, CancellationToken ct = default)
    {
        var clock = Stopwatch.StartNew();
        var gate = new Lock();
        int frames = 0;
        double last = 0, maxGap = 0;
        void OnFrame()
        {
            lock (gate)
            {
                var now = clock.Elapsed.TotalMilliseconds;
                maxGap = Math.Max(maxGap, now - last);
                last = now;
                frames++;
            }
        }
        subscribe(OnFrame);
        try { await Task.Delay(duration, ct).ConfigureAwait(false); }
        finally { unsubscribe(OnFrame); }
        DiagFrameStats stats;
        lock (gate)
        {
            var ms = clock.Elapsed.TotalMilliseconds;
            maxGap = Math.Max(maxGap, ms - last);
            stats = new DiagFrameStats(frames, ms > 0 ? Math.Round(frames * 1000 / ms, 1) : 0, Math.Round(maxGap, 1),
                Math.Round(ms), why);
        }
        DiagJournal.Log("ui", "info", $"frames why={why} n={stats.Frames} fps={stats.Fps} maxGapMs={stats.MaxGapMs}");
        return stats;
    }
}
