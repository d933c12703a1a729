namespace Garvora.Orders.Hall;

/// <summary>A category of the published menu with its items; <see cref="ParentId"/> places it in the category tree.</summary>
public sealed class CdnCategory
{
    public string? Id { get; init; }
    public string Name { get; init; } = "";
    public string? ParentId { get; init; }
    public IReadOnlyList<CdnMenuItem> Items { get; init; } = [];
}
