namespace Garvora.Core.Resources;

/// <summary>What a <see cref="DecodedBudgetLedger"/> holds: its budget, the resident bytes (of which pinned), and the bytes of decodes in flight.</summary>
public readonly record struct DecodedBudgetUsage(long BudgetBytes, long ResidentBytes, long PinnedBytes, long InflightBytes);

/// <summary>
/// The byte account of decoded images against one budget. A decode first reserves its estimated
/// bytes (<see cref="TryReserve"/>), then commits the real bytes under its key or cancels. A
/// pinned entry is on screen and is never offered for eviction; the others leave oldest-used
/// first. A required reservation (an image on screen) fits when the budget minus pinned and
/// in-flight bytes holds it, as unpinned entries can be evicted for it; any other reservation
/// must fit beside everything resident.
/// </summary>
public sealed class DecodedBudgetLedger(long budgetBytes)
{
    private sealed class Entry(long bytes)
    {
        public long Bytes = bytes;
        public int Pins;
        public LinkedListNode<string>? Node;
    }

    private readonly object _gate = new();
    private readonly Dictionary<string, Entry> _entries = new(StringComparer.Ordinal);
    private readonly LinkedList<string> _lru = new();
    private long _budget = Math.Max(0, budgetBytes);
    private long _resident, _pinned, _inflight;

    public DecodedBudgetUsage Usage()
    {
        lock (_gate) return new(_budget, _resident, _pinned, _inflight);
    }

    public void SetBudget(long budgetBytes)
    {
        lock (_gate) _budget = Math.Max(0, budgetBytes);
    }

    /// <summary>Holds <paramref name="bytes"/> for a decode; null when they do not fit.</summary>
    public DecodeReservation? TryReserve(long bytes, bool required)
    {
        bytes = Math.Max(0, bytes);
        lock (_gate)
        {
            var used = required ? Sum(_pinned, _inflight) : Sum(_resident, _inflight);
            if (bytes > _budget - Math.Min(used, _budget)) return null;
            _inflight += bytes;
            return new DecodeReservation(bytes, required);
        }
    }

    /// <summary>Releases a reservation that will not be committed; a closed one is ignored.</summary>
    public void Cancel(DecodeReservation reservation)
    {
        lock (_gate) Close(reservation);
    }

    /// <summary>
    /// Turns the reservation into a resident entry of <paramref name="actualBytes"/> under
    /// <paramref name="key"/> (replacing an earlier one, whose pins stay), pinned once more when
    /// <paramref name="pin"/>. False when the reservation is already closed or the real bytes no
    /// longer fit as the reservation's kind requires; the reservation is closed either way.
    /// </summary>
    public bool Commit(DecodeReservation reservation, string key, long actualBytes, bool pin)
    {
        actualBytes = Math.Max(0, actualBytes);
        lock (_gate)
        {
            if (!reservation.Open) return false;
            Close(reservation);
            _entries.TryGetValue(key, out var old);
            var oldBytes = old?.Bytes ?? 0;
            var oldPinned = old is { Pins: > 0 } ? oldBytes : 0;
            var used = reservation.Required ? Sum(_pinned - oldPinned, _inflight) : Sum(_resident - oldBytes, _inflight);
            if (actualBytes > _budget - Math.Min(used, _budget)) return false;
            var e = old ?? new Entry(0);
            _resident += actualBytes - oldBytes;
            if (e.Pins > 0) _pinned += actualBytes - oldBytes;
            e.Bytes = actualBytes;
            if (old is null) _entries[key] = e;
            if (pin && e.Pins++ == 0) _pinned += e.Bytes;
            MoveToNewest(key, e);
            return true;
        }
    }

    /// <summary>Marks the entry as just used.</summary>
    public void Touch(string key)
    {
        lock (_gate)
            if (_entries.TryGetValue(key, out var e)) MoveToNewest(key, e);
    }

    /// <summary>Pins a resident entry once more (it is on screen); false when there is none.</summary>
    public bool Pin(string key)
    {
        lock (_gate)
        {
            if (!_entries.TryGetValue(key, out var e)) return false;
            if (e.Pins++ == 0) _pinned += e.Bytes;
            MoveToNewest(key, e);
            return true;
        }
    }

    public void Unpin(string key)
    {
        lock (_gate)
            if (_entries.TryGetValue(key, out var e) && e.Pins > 0 && --e.Pins == 0) _pinned -= e.Bytes;
    }

    public bool IsPinned(string key)
    {
        lock (_gate) return _entries.TryGetValue(key, out var e) && e.Pins > 0;
    }

    /// <summary>Drops the entry and its bytes, pinned or not.</summary>
    public void Remove(string key)
    {
        lock (_gate)
        {
            if (!_entries.Remove(key, out var e)) return;
            _resident -= e.Bytes;
            if (e.Pins > 0) _pinned -= e.Bytes;
            if (e.Node is not null) _lru.Remove(e.Node);
        }
    }

    /// <summary>
    /// Unpinned keys, oldest-used first: only as many as bring resident plus in-flight bytes back
    /// within the budget, or all of them when <paramref name="all"/>. The ledger itself is not
    /// changed; the caller removes what it evicts.
    /// </summary>
    public IReadOnlyList<string> EvictionCandidates(bool all = false)
    {
        lock (_gate)
        {
            var res = new List<string>();
            var over = Sum(_resident, _inflight) - _budget;
            for (var n = _lru.First; n is not null && (all || over > 0); n = n.Next)
            {
                var e = _entries[n.Value];
                if (e.Pins > 0) continue;
                res.Add(n.Value);
                over -= e.Bytes;
            }
            return res;
        }
    }

    private void Close(DecodeReservation r)
    {
        if (!r.Open) return;
        r.Open = false;
        _inflight -= r.EstimateBytes;
    }

    private void MoveToNewest(string key, Entry e)
    {
        if (e.Node is not null) _lru.Remove(e.Node);
        e.Node = _lru.AddLast(key);
    }

    private static long Sum(long a, long b) => a > long.MaxValue - b ? long.MaxValue : a + b;
}
