namespace Garvora.Orders.KitchenPaper;

/// <summary>A line of a kitchen ticket: the order line it stands for, what the cook reads, and how it prints.</summary>
public sealed record KitchenTicketLine
{
    public string LineId { get; init; } = "";
    public string Name { get; init; } = "";
    public double Qty { get; init; }
    /// <summary>Prints as a void (crossed out).</summary>
    public bool Cancelled { get; init; }
    /// <summary>On the order but not printed now (held until fired).</summary>
    public bool NoPrint { get; init; }
    /// <summary>The order line had no id; <see cref="LineId"/> was made up from its position.</summary>
    public bool UnstableId { get; init; }
    public string? CategoryId { get; init; }
    public string? ParentLineId { get; init; }
    /// <summary>Options, combo picks and typed values, one per row under the name.</summary>
    public IReadOnlyList<string>? Options { get; init; }
    public string? Note { get; init; }
    public int? Course { get; init; }
    public int? GuestNo { get; init; }
    public bool PrepAhead { get; init; }
    public IReadOnlyList<string>? Allergens { get; init; }
}
