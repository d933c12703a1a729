namespace DravaTra.Catalog;

/// <summary>
/// The menu's category tree by id: each category's parent ("" for the root) and each parent's children in menu
/// order.
/// </summary>
public sealed record CategoryTreeIndex(
    IReadOnlyDictionary<string, string> Parents, IReadOnlyDictionary<string, IReadOnlyList<string>> Children)
{
    /// <summary>The category's parent id; "" for a top-level or unknown category.</summary>
    public string ParentOrRoot(string id) => Parents.GetValueOrDefault(id) ?? "";
}
