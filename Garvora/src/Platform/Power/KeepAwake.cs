using System.Runtime.InteropServices;

namespace Garvora.Platform.Power;

/// <summary>
/// Keeps the system and the display from sleeping while at least one holder holds it. On Windows
/// this is SetThreadExecutionState; elsewhere the OS offers no such call and holding only counts.
/// </summary>
public static class KeepAwake
{
    const uint EsContinuous = 0x80000000, EsSystemRequired = 0x00000001, EsDisplayRequired = 0x00000002;

    static readonly object Gate = new();
    static readonly Dictionary<string, int> Holders = new(StringComparer.Ordinal);

    /// <summary>
    /// Starts holding the machine awake for <paramref name="holder"/>. Disposing the result
    /// releases this hold; the machine may sleep again once no holder is left. Execution state is
    /// per thread on Windows, so hold and release on the same (UI) thread.
    /// </summary>
    public static IDisposable Hold(string holder)
    {
        ArgumentNullException.ThrowIfNull(holder);
        lock (Gate)
        {
            if (Holders.Count == 0) Set(EsContinuous | EsSystemRequired | EsDisplayRequired);
            Holders[holder] = Holders.GetValueOrDefault(holder) + 1;
        }
        return new Release(holder);
    }

    static void Drop(string holder)
    {
        lock (Gate)
        {
            if (!Holders.TryGetValue(holder, out var n)) return;
            if (n > 1) Holders[holder] = n - 1;
            else Holders.Remove(holder);
            if (Holders.Count == 0) Set(EsContinuous);
        }
    }

    static void Set(uint flags)
    {
        if (OperatingSystem.IsWindows()) SetThreadExecutionState(flags);
    }

    [DllImport("kernel32.dll")]
    static extern uint SetThreadExecutionState(uint flags);

    sealed class Release(string holder) : IDisposable
    {
        int _done;

        public void Dispose()
        {
            if (Interlocked.Exchange(ref _done, 1) == 0) Drop(holder);
        }
    }
}
