using DravaTra.Catalog;
using Garvora.Orders.Hall;

namespace DravaTra.Host;

/// <summary>
/// What the menu side of the taking screen shows for a navigation state: the active category (and whether its whole
/// subtree is shown), the categories whose items are listed, the drill tiles, the category strip and the trail.
/// </summary>
public sealed record TakingMenuArea
{
    /// <summary>The active category; "" for all (the root).</summary>
    public string ActiveId { get; init; } = "";

    /// <summary>The active category's whole subtree is listed, not only its own items.</summary>
    public bool SubtreeOn { get; init; }
    public CategoryTreeIndex Tree { get; init; } = new(new Dictionary<string, string>(), new Dictionary<string, IReadOnlyList<string>>());
    public TakingMenuNav Nav { get; init; } = TakingMenuNav.Empty;
    public TakingMenuDrill Drill { get; init; } = TakingMenuDrill.None;

    /// <summary>The categories whose items are listed, each with only the items that pass the search.</summary>
    public IReadOnlyList<CdnCategory> Shown { get; init; } = [];

    /// <summary>Category headers are shown above the tiles (more than one category listed).</summary>
    public bool ShowHeaders { get; init; }
    public CategoryStripKind Strip { get; init; } = CategoryStripKind.None;

    /// <summary>The chip the flat strip selects; null for "all".</summary>
    public string? FlatCategoryId { get; init; }

    /// <summary>The trail bar (up, root, crumbs) stands above the menu: drilled below the root.</summary>
    public bool ShowTrail { get; init; }

    /// <summary>Nothing to show: no items, no tiles to drill into and no way back.</summary>
    public bool IsEmpty => Shown.All(c => c.Items.Count == 0) && Drill.Kids.Count == 0 && !Drill.ShowBack;
}

/// <summary>The category tree's nodes by id: children in order, trails and own item counts.</summary>
public sealed class TakingMenuNav(IReadOnlyDictionary<string, CdnCategory> nodes, CategoryTreeIndex tree)
{
    public static TakingMenuNav Empty { get; } = new(new Dictionary<string, CdnCategory>(), new(new Dictionary<string, string>(), new Dictionary<string, IReadOnlyList<string>>()));

    /// <summary>The category nodes by id.</summary>
    public IReadOnlyDictionary<string, CdnCategory> ById => nodes;

    /// <summary>The child categories of <paramref name="parent"/> ("" for the top level), in menu order.</summary>
    public IReadOnlyList<CdnCategory> Children(string parent) =>
        [.. (tree.Children.GetValueOrDefault(parent) ?? []).Select(id => nodes.GetValueOrDefault(id)).OfType<CdnCategory>()];

    public bool HasChildren(string id) => tree.Children.GetValueOrDefault(id) is { Count: > 0 };

    /// <summary>How many items the category holds itself (not counting its subcategories).</summary>
    public int OwnCountOf(string id) => nodes.GetValueOrDefault(id)?.Items.Count ?? 0;

    /// <summary>The level whose chips the strip shows: the category itself when it has children, else its parent.</summary>
    public string LevelIdFor(CategoryTreeIndex index, string id) =>
        id.Length == 0 || index.Children.GetValueOrDefault(id) is { Count: > 0 } ? id : index.ParentOrRoot(id);

    /// <summary>The chain from the top level down to <paramref name="id"/> (the root left out).</summary>
    public IReadOnlyList<CdnCategory> Trail(CategoryTreeIndex index, string id)
    {
        var chain = new List<CdnCategory>();
        var seen = new HashSet<string>(StringComparer.Ordinal);
        for (var at = id; at.Length > 0 && seen.Add(at); at = index.ParentOrRoot(at))
            if (nodes.GetValueOrDefault(at) is { } c) chain.Insert(0, c);
        return chain;
    }
}

/// <summary>The drill-down tiles above the items: back, the subcategories, and "all in this level" with its item count.</summary>
public sealed record TakingMenuDrill(bool ShowBack, IReadOnlyList<CdnCategory> Kids, int? AllInLevelCount)
{
    public static TakingMenuDrill None { get; } = new(false, [], null);
}
