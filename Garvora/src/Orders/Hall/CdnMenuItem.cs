using System.Text.Json.Nodes;

namespace Garvora.Orders.Hall;

/// <summary>A menu item as the published (CDN) menu carries it.</summary>
public sealed class CdnMenuItem
{
    public string Id { get; init; } = "";
    public string Name { get; init; } = "";
    public string? Description { get; init; }
    public double Price { get; init; }
    /// <summary><c>active</c>, <c>hidden</c>, <c>archived</c>.</summary>
    public string? Status { get; init; }
    /// <summary><c>dish</c>, <c>combo</c>, <c>weight</c>, <c>open</c>, ...</summary>
    public string? ItemType { get; init; }
    /// <summary>The cashier's short code for keying the item in.</summary>
    public string? PosCode { get; init; }
    public bool SoldByWeight { get; init; }
    /// <summary>Whether a fractional quantity may be keyed (null: yes).</summary>
    public bool? AllowDecimalQty { get; init; }
    /// <summary>On the stop list: not sold now.</summary>
    public bool Stoplist { get; init; }
    public bool HasImage { get; init; }
    public IReadOnlyList<string> Allergens { get; init; } = [];
    public double? Calories { get; init; }
    public double? Proteins { get; init; }
    public double? Fats { get; init; }
    public double? Carbs { get; init; }
    /// <summary>Cooking time in seconds.</summary>
    public double? CookingTime { get; init; }
    public IReadOnlyList<CdnSpec> Specs { get; init; } = [];
    public IReadOnlyList<CdnComboInclude> ComboIncludes { get; init; } = [];
    /// <summary>A combo's slots as the menu stores them.</summary>
    public JsonArray? ComboSlots { get; init; }
    public IReadOnlyList<Garvora.Core.Orders.CdnVariantGroup> VariantGroups { get; init; } = [];
    public IReadOnlyList<Garvora.Core.Orders.CdnAddon> Addons { get; init; } = [];
    public IReadOnlyList<Garvora.Core.Orders.CdnModifierGroup> Modifiers { get; init; } = [];
}
