namespace DravaTra.App.Screens;

/// <summary>
/// Equality over data rather than references.
///
/// Live form parts are rebuilt when their data key differs, so the comparison
/// must be structural.
/// </summary>
internal sealed class LiveKey : IEquatable<LiveKey>
{
    private readonly object?[] _items;

    private LiveKey(object?[] items)
    {
        _items = items;
    }

    public static LiveKey Of(params object?[] items) => new(items);

    public bool Equals(LiveKey? other)
    {
        // Different lengths never match, so Of(1) and Of(1, null) are unequal.
        if (other is null || other._items.Length != _items.Length) return false;
        for (var i = 0; i < _items.Length; i++)
        {
            // Items use their own Equals, so an array item compares by reference.
            if (!Equals(_items[i], other._items[i])) return false;
        }
        return true;
    }

    public override bool Equals(object? obj) => obj is LiveKey other && Equals(other);

    public override int GetHashCode()
    {
        var hash = new HashCode();
        // Hashes the same items that Equals compares, so equal keys hash equally.
        foreach (var item in _items) hash.Add(item);
        return hash.ToHashCode();
    }

    public override string ToString() => string.Join('|', _items);
}
