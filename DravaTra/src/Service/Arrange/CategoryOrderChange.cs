namespace DravaTra.Service.Arrange;

/// <summary>
/// One edit of a location's category order: the children of <see cref="Parent"/> ("" for the top level) set to
/// <see cref="Ids"/>, or a reset of the whole order (<see cref="TileOrder"/>: the tile order as well).
/// </summary>
public sealed record CategoryOrderChange(string Parent, IReadOnlyList<string> Ids, bool Reset, bool TileOrder)
{
    public static CategoryOrderChange Set(string parent, IReadOnlyList<string> ids) => new(parent, ids, false, false);

    public static CategoryOrderChange ResetAll(bool tiles) => new("", [], true, tiles);

    /// <summary>The order map after this edit: empty after a reset, else with the parent's children replaced.</summary>
    public IReadOnlyDictionary<string, IReadOnlyList<string>> ApplyTo(IReadOnlyDictionary<string, IReadOnlyList<string>> order)
    {
        var next = new Dictionary<string, IReadOnlyList<string>>(StringComparer.Ordinal);
        if (Reset) return next;
        foreach (var (k, v) in order) next[k] = v;
        next[Parent] = Ids;
        return next;
    }
}
