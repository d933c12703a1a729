namespace DravaTra.App.Session;

// Single-flight, capped coalescing wrapper for a sync pass.  A pass reads
// the whole journal synchronously, ships over HTTP and writes back — the
// expensive bit is sender-shaped, so the trigger has to be capped rather
// than event-shaped.  Contract:
//   - at most one pass in flight; a request while one runs folds into a
//     single follow-up pass that starts after the minimum gap;
//   - the minimum gap is 2x the observed pass time, clamped to
//     [minGapMs, maxGapMs];
//   - urgent requests skip the delay.
// Callers get "I ran a pass at or after your request" semantics, which is
// what pump-until-empty and Done rely on.
internal sealed class SyncCoalescer
{
    private readonly Func<Task> _work;
    private readonly Action<Exception>? _onError;
    private readonly int _minGapMs;
    private readonly int _maxGapMs;
    private readonly Func<long> _clock;
    private readonly Func<int, Task> _delay;
    private readonly object _gate = new();
    private TaskCompletionSource? _pending;
    private bool _urgent;
    private bool _looping;
    /// <summary>
    /// Only the loop reads and writes this, and at most one loop runs at a time, so it needs no
    /// lock.
    /// </summary>
    private long _nextAllowedMs;
    private int _runs;

    public SyncCoalescer(
        Func<Task> work,
        Action<Exception>? onError = null,
        int minGapMs = 250,
        int maxGapMs = 1000,
        Func<long>? clock = null,
        Func<int, Task>? delay = null)
    {
        _work = work;
        _onError = onError;
        _minGapMs = minGapMs;
        // Math.Clamp throws when its min exceeds its max. A reversed pair therefore collapses to a
        // fixed gap of minGapMs.
        _maxGapMs = Math.Max(minGapMs, maxGapMs);
        _clock = clock ?? (() => Environment.TickCount64);
        _delay = delay ?? (ms => Task.Delay(ms));
    }

    // Observability / tests.
    public int Runs => Volatile.Read(ref _runs);

    public Task RequestAsync(bool urgent = false)
    {
        TaskCompletionSource tcs;
        bool start;
        lock (_gate)
        {
            // Continuations run off the loop's thread. A caller awaiting this task therefore
            // cannot run inline inside TrySetResult and hold up the next pass.
            _pending ??= new TaskCompletionSource(TaskCreationOptions.RunContinuationsAsynchronously);
            tcs = _pending;
            if (urgent) _urgent = true;
            // Only a request that finds no loop running starts one. Later requests share the
            // pending completion.
            start = !_looping;
            _looping = true;
        }
        if (start) _ = Task.Run(LoopAsync);
        return tcs.Task;
    }

    private async Task LoopAsync()
    {
        for (;;)
        {
            bool urgent;
            lock (_gate)
            {
                // _looping is cleared under the same lock as this check. A request landing just
                // after sees no loop and starts one, so no request is stranded.
                if (_pending == null)
                {
                    _looping = false;
                    return;
                }
                urgent = _urgent;
            }

            var now = _clock();
            long waitMs = urgent || _nextAllowedMs <= now ? 0 : _nextAllowedMs - now;
            if (waitMs > 0) await _delay((int)Math.Min(waitMs, int.MaxValue)).ConfigureAwait(false);

            TaskCompletionSource tcs;
            lock (_gate)
            {
                // The pending completion is taken only after the wait. Requests arriving during
                // the wait ride this pass, and later ones get a fresh completion and a follow-up
                // pass.
                tcs = _pending!;
                _pending = null;
                _urgent = false;
            }

            var t0 = _clock();
            try
            {
                await _work().ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                // The sync engine contains its own per-record failures; a
                // throw here is a boundary fault and must not wedge the
                // loop.  Observers get a copy and the callers get a normal
                // completion so press-Done cannot hang on a bad pass.
                try { _onError?.Invoke(ex); } catch { }
            }
            Interlocked.Increment(ref _runs);
            var dt = Math.Max(0L, _clock() - t0);
            // With the defaults, a 300 ms pass gives a 600 ms gap, a 50 ms pass gives 250 ms, and
            // an 800 ms pass gives 1000 ms.
            _nextAllowedMs = _clock() + Math.Clamp(2 * dt, _minGapMs, _maxGapMs);
            // This runs after _nextAllowedMs is set and is reached on failure too, so callers are
            // always released.
            tcs.TrySetResult();
        }
    }
}
