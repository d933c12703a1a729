using System.Globalization;

namespace DravaTra.App.Screens;

/// <summary>What one <see cref="TicketRowRecycler{TLine, TRow}.Sync"/> did.</summary>
internal readonly record struct TicketRowSync(int Created, int Updated, int Kept, int Dropped)
{
    /// <summary>
    /// Reads as created/updated/kept/dropped, e.g. "+1/~2/=5/-0".
    /// </summary>
    public override string ToString() => $"+{Created}/~{Updated}/={Kept}/-{Dropped}";
}

/// <summary>
/// Decides which rows of a list are recreated and which are updated in place, so that a refresh does not tear every
/// row out and build it again.
///
/// A row survives a Sync unless its identity is no longer in the list, or its *shape* changed — the shape being
/// what cannot be applied to a live row. Everything else is state, which is handed to the update callback.
/// </summary>
internal sealed class TicketRowRecycler<TLine, TRow> where TRow : class
{
    /// <summary>
    /// Row and Shape are fixed for an entry's life; a new shape gets a new entry, and only State
    /// changes in place.
    /// </summary>
    private sealed class Entry
    {
        public Entry(TRow row, string shape, object? state)
        {
            Row = row;
            Shape = shape;
            State = state;
        }

        public TRow Row { get; }
        public string Shape { get; }
        public object? State { get; set; }
    }

    private readonly Dictionary<string, Entry> _rows = new(StringComparer.Ordinal);
    private readonly Func<TLine, string> _idOf;
    private readonly Func<TLine, string> _shapeOf;
    private readonly Func<TLine, object?> _stateOf;
    private readonly Func<TLine, TRow> _create;
    private readonly Action<TRow, TLine> _update;

    /// <summary>
    /// <paramref name="shapeOf"/> picks what forces a rebuild. Keep it to values that decide which elements the
    /// row contains.
    /// </summary>
    public TicketRowRecycler(Func<TLine, string> idOf, Func<TLine, string> shapeOf, Func<TLine, object?> stateOf,
        Func<TLine, TRow> create, Action<TRow, TLine> update)
    {
        _idOf = idOf;
        _shapeOf = shapeOf;
        _stateOf = stateOf;
        _create = create;
        _update = update;
    }

    public int Count => _rows.Count;

    /// <summary>What the last <see cref="Sync"/> did.</summary>
    public TicketRowSync Last { get; private set; }
    /// <summary>Rows ever created.</summary>
    public long TotalCreated { get; private set; }

    /// <summary>
    /// Returns the rows for <paramref name="lines"/> in the same order: recreated when new or when the shape
    /// changed, updated when only the state did, kept untouched when neither did. Identities that vanish take
    /// their row with them.
    ///
    /// A second line with an identity already seen in this call gets a fresh row that is never recorded.
    /// </summary>
    public IReadOnlyList<TRow> Sync(IReadOnlyList<TLine> lines)
    {
        List<TRow> rows = new(lines.Count);
        HashSet<string> seen = new(StringComparer.Ordinal);
        int created = 0, updated = 0, kept = 0, dropped = 0;
        foreach (TLine line in lines)
        {
            string id = _idOf(line);
            // A duplicate identity gets a throwaway row on every Sync. Such a row is never kept or
            // updated and counts as created.
            if (!seen.Add(id))
            {
                rows.Add(_create(line));
                created++;
                continue;
            }
            string shape = _shapeOf(line);
            object? state = _stateOf(line);
            // On a changed shape this falls through, and the new entry replaces the old one under
            // the same id.
            if (_rows.TryGetValue(id, out Entry? e) && string.Equals(e.Shape, shape, StringComparison.Ordinal))
            {
                // Static Equals treats two nulls as equal. State without value equality compares
                // by reference, so its row is updated on every Sync.
                if (Equals(e.State, state))
                {
                    kept++;
                }
                else
                {
                    _update(e.Row, line);
                    e.State = state;
                    updated++;
                }
                rows.Add(e.Row);
                continue;
            }
            TRow next = _create(line);
            _rows[id] = new Entry(next, shape, state);
            created++;
            rows.Add(next);
        }
        int goneBefore = 0;
        // After the loop every seen id is in _rows, so equal counts mean nothing is stale and the
        // scan is skipped.
        if (_rows.Count > seen.Count)
        {
            // The keys are copied first because removing entries while enumerating them would
            // throw.
            foreach (string id in _rows.Keys.Where(k => !seen.Contains(k)).ToList())
            {
                _rows.Remove(id);
                goneBefore++;
            }
        }
        dropped = goneBefore;
        Last = new TicketRowSync(created, updated, kept, dropped);
        // Includes the unrecorded rows made for duplicate ids.
        TotalCreated += created;
        return rows;
    }

    /// <summary>Forget everything, so the next <see cref="Sync"/> starts from nothing.</summary>
    public void Clear()
    {
        // Last and TotalCreated are left as they are.
        _rows.Clear();
    }
}

/// <summary>Brings a child list into the desired order by reference, moving only what is out of place.</summary>
internal static class TicketChildOrder
{
    /// <summary>Returns the number of removals and insertions it made.</summary>
    public static int Apply<T>(Func<int> count, Func<int, T> at, Action<int, T> insert, Action<int> removeAt,
        IReadOnlyList<T> desired) where T : class
    {
        int changes = 0;
        // Compared by reference, so items that are equal but distinct count as different.
        HashSet<T> wanted = new(desired, ReferenceEqualityComparer.Instance);
        // Walks backwards so removals do not shift the indices still to be visited.
        for (int i = count() - 1; i >= 0; i--)
        {
            if (!wanted.Contains(at(i)))
            {
                removeAt(i);
                changes++;
            }
        }
        // Example: [A,B,C] to [C,A] removes B, then moves C from 1 to 0 by one removal and one
        // insertion, for 3 changes in all.
        for (int i = 0; i < desired.Count; i++)
        {
            T item = desired[i];
            if (i >= count() || !ReferenceEquals(at(i), item))
            {
                // Positions before i already match, so a misplaced item can only sit after i; an
                // item not found is simply inserted.
                for (int j = i + 1; j < count(); j++)
                {
                    if (ReferenceEquals(at(j), item))
                    {
                        removeAt(j);
                        changes++;
                        break;
                    }
                }
                insert(i, item);
                changes++;
            }
        }
        while (count() > desired.Count)
        {
            removeAt(count() - 1);
            changes++;
        }
        return changes;
    }

    public static int Apply<T>(IList<T> current, IReadOnlyList<T> desired) where T : class =>
        Apply(() => current.Count, i => current[i], current.Insert, current.RemoveAt, desired);
}

/// <summary>Builds shape keys for <see cref="TicketRowRecycler{TLine, TRow}"/>.</summary>
internal static class TicketRowKeys
{
    /// <summary>
    /// Parts are joined with U+001F so ("ab","c") and ("a","bc") differ. Null gets its own mark,
    /// bool becomes 1 or 0, and a double uses culture-free round-trip text, so Shape(true, 2.5)
    /// gives "1", U+001F, "2.5".
    /// </summary>
    public static string Shape(params object?[] parts) =>
        string.Join('\u001F', parts.Select(p => p switch
        {
            null => "␀",
            bool b => b ? "1" : "0",
            double d => d.ToString("R", CultureInfo.InvariantCulture),
            _ => p.ToString(),
        }));
}
