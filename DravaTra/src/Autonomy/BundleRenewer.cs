namespace DravaTra.Autonomy;

/// <summary>How one bundle renewal ended.</summary>
public enum RenewOutcome { Renewed, Rollback, NoSession, Other }

/// <summary>
/// Where the renewal stands: the last outcome and its error text, when it last tried and last
/// renewed, when it may try next, and how many failures in a row (times in Unix ms).
/// </summary>
public sealed record RenewerState(RenewOutcome? Last = null, string? LastError = null, long? LastAttemptMs = null,
    long? LastRenewedMs = null, long? NextAtMs = null, int Failures = 0);

/// <summary>
/// Renews the station's data bundle in the background while the register is online and signed in:
/// when there is none, when the sync deadline is near, or once a day. A failure backs off (5 min
/// doubling up to an hour), a missing sign-in waits for a kick, and a rollback answer stops
/// automatic tries for six hours. <see cref="Gate"/> keeps manual runs and renewals apart.
/// </summary>
public sealed class BundleRenewer(Func<BundleFacts?> facts, Func<CancellationToken, Task<(RenewOutcome, string?)>> renew,
    Func<bool> online, Func<ValueTask<bool>> liveSession, Func<long>? clockMs = null) : IAsyncDisposable
{
    public const long Minute = 60_000, Day = 86_400_000, RollbackHoldMs = 6 * 60 * Minute, TickMs = Minute;

    private readonly CancellationTokenSource _stop = new();
    private readonly SemaphoreSlim _wake = new(0, 1);
    private Task? _loop;

    /// <summary>One renewal or manual station operation at a time.</summary>
    public SemaphoreSlim Gate { get; } = new(1, 1);

    public RenewerState State { get; private set; } = new();

    public event Action? Changed;

    private long Now => clockMs?.Invoke() ?? DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();

    /// <summary>Whether a renewal is due for <paramref name="f"/> at <paramref name="nowMs"/>.</summary>
    public static bool Due(BundleFacts? f, RenewerState s, long nowMs)
    {
        if (f is null || !f.Renewable || s.NextAtMs > nowMs) return false;
        if (f.BundleVersion is null || s.LastRenewedMs is null || nowMs - s.LastRenewedMs >= Day) return true;
        var deadline = (f.BundleSyncUntil ?? f.BundleExp ?? 0) * 1000;
        var lead = Math.Max(Day, (f.AutonomyDays ?? 2) * Day / 2);
        return nowMs >= deadline - lead;
    }

    /// <summary>The state after an attempt ended with <paramref name="outcome"/>.</summary>
    public static RenewerState Next(RenewerState s, RenewOutcome outcome, string? error, long nowMs) => outcome switch
    {
        RenewOutcome.Renewed => new RenewerState(outcome, null, nowMs, nowMs, nowMs + 60 * Minute, 0),
        RenewOutcome.Rollback => s with { Last = outcome, LastError = null, LastAttemptMs = nowMs, NextAtMs = nowMs + RollbackHoldMs },
        RenewOutcome.NoSession => s with { Last = outcome, LastError = null, LastAttemptMs = nowMs, NextAtMs = nowMs + 15 * Minute },
        _ => s with
        {
            Last = outcome, LastError = error, LastAttemptMs = nowMs, Failures = s.Failures + 1,
            NextAtMs = nowMs + Math.Min(60 * Minute, 5 * Minute << Math.Min(s.Failures, 4)),
        },
    };

    /// <summary>Starts the background loop (once).</summary>
    public void Start() => _loop ??= Task.Run(() => LoopAsync(_stop.Token));

    /// <summary>Wakes the loop now, forgetting a back-off (not a rollback hold).</summary>
    public void Kick()
    {
        if (State.Last is not RenewOutcome.Rollback && State.NextAtMs is not null) Set(State with { NextAtMs = null });
        if (_wake.CurrentCount == 0) try { _wake.Release(); } catch (SemaphoreFullException) { }
    }

    /// <summary>Counts a manual renewal's outcome as if the loop had made it.</summary>
    public void NoteManual(RenewOutcome outcome) => Set(Next(State, outcome, null, Now));

    private async Task LoopAsync(CancellationToken ct)
    {
        while (!ct.IsCancellationRequested)
        {
            try
            {
                if (Due(facts(), State, Now) && online() && await liveSession().ConfigureAwait(false))
                {
                    await Gate.WaitAsync(ct).ConfigureAwait(false);
                    try
                    {
                        if (Due(facts(), State, Now))
                        {
                            var (outcome, error) = await renew(ct).ConfigureAwait(false);
                            Set(Next(State, outcome, error, Now));
                        }
                    }
                    finally { Gate.Release(); }
                }
            }
            catch (OperationCanceledException) when (ct.IsCancellationRequested) { return; }
            catch (Exception ex) { Set(Next(State, RenewOutcome.Other, ex.Message, Now)); }
            try { await _wake.WaitAsync(TimeSpan.FromMilliseconds(TickMs), ct).ConfigureAwait(false); }
            catch (OperationCanceledException) { return; }
        }
    }

    private void Set(RenewerState s)
    {
        State = s;
        Changed?.Invoke();
    }

    public async ValueTask DisposeAsync()
    {
        _stop.Cancel();
        if (_loop is { } loop) try { await loop.ConfigureAwait(false); } catch (OperationCanceledException) { }
        _stop.Dispose();
    }
}
