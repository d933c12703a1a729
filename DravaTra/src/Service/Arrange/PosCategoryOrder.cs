using System.Text.Json.Nodes;
using DravaTra.Catalog;

namespace DravaTra.Service.Arrange;

/// <summary>
/// Hand-set category orders: maps of parent id ("" for the top level) to child ids. Several layers apply in turn (the
/// location's settings, then the workspace design, then this register's own order), each later one winning for the
/// parents it names; children a layer does not name keep their menu order after the named ones.
/// </summary>
public static class PosCategoryOrder
{
    /// <summary>No order.</summary>
    public static IReadOnlyDictionary<string, IReadOnlyList<string>> None { get; } = new Dictionary<string, IReadOnlyList<string>>();

    /// <summary>An order from JSON (<c>{"parent": ["id", …]}</c>); anything else is <see cref="None"/>.</summary>
    public static IReadOnlyDictionary<string, IReadOnlyList<string>> Read(JsonNode? node) =>
        node is JsonObject o
            ? o.Where(p => p.Value is JsonArray).ToDictionary(p => p.Key,
                p => (IReadOnlyList<string>)[.. ((JsonArray)p.Value!).OfType<JsonValue>().Select(v => v.TryGetValue(out string? s) ? s : null).OfType<string>()],
                StringComparer.Ordinal)
            : None;

    /// <summary>The order with the parent's children set to <paramref name="ids"/>.</summary>
    public static IReadOnlyDictionary<string, IReadOnlyList<string>> SetParent(IReadOnlyDictionary<string, IReadOnlyList<string>> order,
        string parent, IReadOnlyList<string> ids) =>
        new Dictionary<string, IReadOnlyList<string>>(order, StringComparer.Ordinal) { [parent] = [.. ids] };

    /// <summary>
    /// The layers in the order they apply: the location's (<paramref name="point"/>), the workspace design's
    /// (<paramref name="place"/>), then the register's own unless the person publishes to the location. Empty layers are left out.
    /// </summary>
    public static IReadOnlyList<IReadOnlyDictionary<string, IReadOnlyList<string>>> Layers(
        IReadOnlyDictionary<string, IReadOnlyList<string>> point, IReadOnlyDictionary<string, IReadOnlyList<string>> place,
        IReadOnlyDictionary<string, IReadOnlyList<string>>? own, bool publishes) =>
        [.. new[] { point, place, publishes ? null : own }.OfType<IReadOnlyDictionary<string, IReadOnlyList<string>>>().Where(l => l.Count > 0)];

    public static bool AnyLayer(IReadOnlyList<IReadOnlyDictionary<string, IReadOnlyList<string>>>? layers) =>
        layers?.Any(l => l.Count > 0) == true;

    /// <summary>The tree with every layer applied to each parent's children; the same index when nothing moves.</summary>
    public static CategoryTreeIndex ApplyToIndex(CategoryTreeIndex tree, IReadOnlyList<IReadOnlyDictionary<string, IReadOnlyList<string>>> layers)
    {
        Dictionary<string, IReadOnlyList<string>>? changed = null;
        foreach (var (parent, kids) in tree.Children)
        {
            var next = layers.Aggregate(kids, (cur, l) => l.TryGetValue(parent, out var ids) ? Sort(cur, s => s, ids) : cur);
            if (next.SequenceEqual(kids)) continue;
            changed ??= new(tree.Children, StringComparer.Ordinal);
            changed[parent] = next;
        }
        return changed is null ? tree : tree with { Children = changed };
    }

    /// <summary>Every category id, depth first from the top level, each parent before its children.</summary>
    public static IReadOnlyList<string> Preorder(CategoryTreeIndex tree)
    {
        var list = new List<string>();
        var seen = new HashSet<string>(StringComparer.Ordinal);
        void Walk(string parent)
        {
            foreach (var id in tree.Children.GetValueOrDefault(parent) ?? [])
                if (seen.Add(id)) { list.Add(id); Walk(id); }
        }
        Walk("");
        return list;
    }

    /// <summary>The items in the order's sequence; items it does not name follow in the order they came (stable).</summary>
    public static IReadOnlyList<T> Sort<T>(IReadOnlyList<T> items, Func<T, string> key, IReadOnlyList<string> order)
    {
        var rank = new Dictionary<string, int>(StringComparer.Ordinal);
        for (var i = 0; i < order.Count; i++) rank.TryAdd(order[i], i);
        return [.. items.Select((x, i) => (x, i, r: rank.TryGetValue(key(x), out var r) ? r : int.MaxValue))
            .OrderBy(t => t.r).ThenBy(t => t.i).Select(t => t.x)];
    }

    /// <summary>The siblings with <paramref name="id"/> moved (<paramref name="index"/> for <see cref="CategoryMoveKind.Set"/>/<see cref="CategoryMoveKind.Here"/>); null when it is not among them.</summary>
    public static IReadOnlyList<string>? Move(IReadOnlyList<string> ids, string id, CategoryMoveKind kind, int index)
    {
        var from = ids.ToList().IndexOf(id);
        if (from < 0) return null;
        var to = kind switch
        {
            CategoryMoveKind.Up => from - 1,
            CategoryMoveKind.Down => from + 1,
            CategoryMoveKind.Top => 0,
            CategoryMoveKind.Reset => ids.Count - 1,
            _ => index,
        };
        var next = ids.ToList();
        next.RemoveAt(from);
        next.Insert(Math.Clamp(to, 0, next.Count), id);
        return next;
    }
}
