namespace Garvora.Core.Orders;

/// <summary>
/// A modifier group of a menu item as the menu file gives it: its options, how many may be picked
/// (<see cref="Min"/>, <see cref="Max"/>), how many picks are free, and the prefixes
/// ("no", "extra", ...) a picked option may carry.
/// </summary>
public sealed class CdnModifierGroup
{
    public string Id { get; init; } = "";
    public string Name { get; init; } = "";
    public IReadOnlyList<CdnModifierOption> Options { get; init; } = [];
    /// <summary>Fewest picks; a <see cref="Required"/> group needs at least one.</summary>
    public int Min { get; init; }
    /// <summary>Most picks; 0 or less means no cap.</summary>
    public int Max { get; init; }
    public bool Required { get; init; }
    /// <summary>How many picks cost nothing, in pick order.</summary>
    public int Free { get; init; }
    public IReadOnlyList<ModifierGroups.PrefixRule> Prefixes { get; init; } = [];
}
