using System;
using System.Diagnostics;
using System.Threading;

namespace DravaTra.App.Session;

/// <summary>
/// How long the last print touch took to reach the bridge — click of the
/// cashier to the HTTP call leaving. Travels with the request, so the
/// bridge's <c>tookMs</c> line shows the whole path: here + there. Without
/// it one number cannot say where the wait is — in WPF, in the network,
/// or in printer discovery.
/// </summary>
/// <remarks>
/// Everything touching this context is synchronous between <see cref="Begin"/>
/// and reading <see cref="Suffix"/>. If a real <c>await</c> is ever added
/// between them, the timing will quietly start measuring time the cashier
/// did not wait — worth moving to an integer the caller passes along.
/// </remarks>
public static class PosPrintTouch
{
    // AsyncLocal, not [ThreadStatic]: the touch shows up among sign-in and
    // heartbeat calls, so the value cannot bleed across an await hop.
    private static readonly AsyncLocal<long?> At = new();

    /// <summary>Starts the clock for the touch about to be sent.</summary>
    /// <param name="ticks">The moment the event arrived — the caller may be far from WPF.</param>
    public static IDisposable Begin(long? ticks = null)
    {
        var prev = At.Value;
        // Ticks passed by the caller must be a Stopwatch timestamp, because ElapsedMs reads them
        // with Stopwatch.GetElapsedTime.
        At.Value = ticks ?? Stopwatch.GetTimestamp();
        // Returning the previous value lets a nested Begin hand back the outer touch when it is
        // disposed.
        return new Scope(prev);
    }

    /// <summary>Whole milliseconds from <paramref name="ticks"/> to now.</summary>
    public static long ElapsedMs(long ticks) =>
        (long)Stopwatch.GetElapsedTime(ticks).TotalMilliseconds;

    /// <summary>The header part for the current touch, or empty when no touch is in flight.</summary>
    public static string Suffix() => At.Value is { } t
        ? $" · touch→bridge {ElapsedMs(t)} ms"
        : "";

    private sealed class Scope(long? prev) : IDisposable
    {
        /// <summary>
        /// AsyncLocal changes made inside an awaited child flow do not flow back to the caller, so
        /// Dispose has to run in the same flow as Begin.
        /// </summary>
        public void Dispose() => PosPrintTouch.At.Value = prev;
    }
}
