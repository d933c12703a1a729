using DravaTra.Catalog;

namespace Garvora.Orders.Hall;

/// <summary>The category tree of a menu, built from the categories' parent links.</summary>
public static class CategoryTree
{
    /// <summary>
    /// The tree of <paramref name="categories"/>: a category whose parent is missing, itself, or part of a loop hangs
    /// under the root (""); children keep the list's order. Categories without an id are left out.
    /// </summary>
    public static CategoryTreeIndex BuildIndex(IReadOnlyList<CdnCategory> categories)
    {
        var declared = new Dictionary<string, string?>(StringComparer.Ordinal);
        foreach (var c in categories)
            if (c.Id is { Length: > 0 } id) declared.TryAdd(id, c.ParentId);
        var parents = new Dictionary<string, string>(StringComparer.Ordinal);
        var children = new Dictionary<string, List<string>>(StringComparer.Ordinal);
        foreach (var id in declared.Keys)
        {
            var parent = ReachesRoot(declared, id) ? declared[id]! : "";
            if (parent.Length > 0 && !declared.ContainsKey(parent)) parent = "";
            parents[id] = parent;
            (children.TryGetValue(parent, out var kids) ? kids : children[parent] = []).Add(id);
        }
        return new CategoryTreeIndex(parents, children.ToDictionary(k => k.Key, k => (IReadOnlyList<string>)k.Value, StringComparer.Ordinal));
    }

    /// <summary>Whether following the parents from <paramref name="id"/> ends at the root rather than in a loop.</summary>
    private static bool ReachesRoot(Dictionary<string, string?> declared, string id)
    {
        var seen = new HashSet<string>(StringComparer.Ordinal) { id };
        for (var at = declared[id]; !string.IsNullOrEmpty(at) && declared.TryGetValue(at, out var up); at = up)
            if (!seen.Add(at)) return false;
        return !string.IsNullOrEmpty(declared[id]);
    }
}
