namespace Garvora.Orders.KitchenPaper;

/// <summary>An order line decoded for the kitchen: what <see cref="KitchenCanonLines.From"/> turns into ticket lines.</summary>
public sealed class KitchenCanonItem
{
    public string? LineId { get; init; }
    public string? ParentLineId { get; init; }
    public string ItemName { get; init; } = "";
    public double Quantity { get; init; }
    /// <summary><c>new</c>, <c>cooking</c>, <c>ready</c>, <c>cancelled</c>, <c>rejected</c>; null reads as new.</summary>
    public string? WorkflowStatus { get; init; }
    public bool Held { get; init; }
    public bool PrepAhead { get; init; }
    public List<string>? OptionNames { get; init; }
    public List<string>? ComboSelections { get; init; }
    public List<KitchenInput>? InputValues { get; init; }
    /// <summary>Weighed quantity in grams, when the line was weighed.</summary>
    public double? WeightGramsActual { get; init; }
    public IReadOnlyList<string>? Tags { get; init; }
    public IReadOnlyList<string>? AllergenCodes { get; init; }
    public string? Note { get; init; }
    public int? GuestNo { get; init; }
    public int? Course { get; init; }
    public string? CategoryId { get; init; }
}
