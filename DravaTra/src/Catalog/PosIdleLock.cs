namespace DravaTra.Catalog;

/// <summary>The auto-lock rule: after how many idle minutes the operator is locked out.</summary>
public static class PosIdleLock
{
    /// <summary>The standard auto-lock intervals in minutes; 0 is "never".</summary>
    public static IReadOnlyList<int> Choices { get; } = [0, 1, 2, 5, 10, 15, 30, 60];

    /// <summary>
    /// True when <paramref name="minutes"/> (over 0) have passed since <paramref name="lastActivityMs"/> on a millisecond
    /// tick clock and the operator is neither locked already nor busy (a payment, a PIN prompt).
    /// </summary>
    public static bool ShouldLock(int minutes, long lastActivityMs, long nowMs, bool locked, bool busy) =>
        minutes > 0 && !locked && !busy && nowMs - lastActivityMs >= minutes * 60_000L;
}
