using System.Runtime.CompilerServices;
using DravaTra.Design.Write;

namespace DravaTra.Design.Session;

/// <summary>
/// Holds the register's outside writes (fiscal printing, drawer, kitchen printing, pairing) while the screen only
/// pretends to work, as in design mode. The gate in force is <see cref="Current"/>; an open one refuses nothing.
/// </summary>
public sealed class PosWriteGate
{
    private static PosWriteGate _current = new(false);

    private PosWriteGate(bool frozen) => Frozen = frozen;

    /// <summary>The gate in force now.</summary>
    public static PosWriteGate Current => Volatile.Read(ref _current);

    /// <summary>Whether this gate holds every write (and read-only screens go dead).</summary>
    public bool Frozen { get; }

    /// <summary>Raised on each write held.</summary>
    public event Action<PosWriteRefusal>? Refused;

    /// <summary>Whether the write at <paramref name="point"/> must not happen now; a held write is reported through <see cref="Refused"/>.</summary>
    public bool Refuses(PosWritePoint point, [CallerMemberName] string caller = "")
    {
        if (!Frozen) return false;
        Refused?.Invoke(new PosWriteRefusal(point, caller));
        return true;
    }

    /// <summary>A frozen gate put in force until the returned handle is disposed, which restores the gate before it.</summary>
    public static IDisposable Freeze(out PosWriteGate gate)
    {
        var frozen = gate = new PosWriteGate(true);
        var before = Interlocked.Exchange(ref _current, frozen);
        return new Release(() => Interlocked.CompareExchange(ref _current, before, frozen));
    }

    private sealed class Release(Action release) : IDisposable
    {
        private int _done;

        public void Dispose()
        {
            if (Interlocked.Exchange(ref _done, 1) == 0) release();
        }
    }
}
