namespace Garvora.Core.Models;

/// <summary>A line of an order file, as JSON stores it.</summary>
public sealed class OrderItem : WireModel
{
    public string LineId { get; init; } = "";
    public string? ParentLineId { get; init; }
    public string ItemId { get; init; } = "";
    public string? ItemName { get; init; }
    public double Quantity { get; init; }
    public double TotalPrice { get; init; }
    /// <summary><c>new</c>, <c>cooking</c>, <c>ready</c>, <c>cancelled</c>, ...; null reads as new.</summary>
    public string? WorkflowStatus { get; init; }
    public bool? Held { get; init; }
    public bool? PrepAhead { get; init; }
    public string? Note { get; init; }
    public int? GuestNo { get; init; }
    public int? Course { get; init; }
    /// <summary>Chosen variant option id per variant group.</summary>
    public Dictionary<string, string>? Variants { get; init; }
    /// <summary>Chosen add-on option ids.</summary>
    public List<string>? Addons { get; init; }
    public List<OrderComboPick>? ComboSelections { get; init; }
    public List<OrderInputValue>? InputValues { get; init; }
}

/// <summary>A combo slot's pick: the item chosen and its name.</summary>
public sealed record OrderComboPick(string? SlotId, string ItemId, string? Name);

/// <summary>A value the cashier typed for the item (engraving, name on the cake, ...).</summary>
public sealed record OrderInputValue(string Label, string Value);
