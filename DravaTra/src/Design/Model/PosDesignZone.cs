namespace DravaTra.Design.Model;

/// <summary>
/// A zone a design lays elements in: what it holds (<c>command</c>, <c>block</c>, <c>chip</c>), how it draws them
/// (<c>row</c>, <c>menu</c>, <c>stack</c>, <c>grid</c>), how its order is kept (<c>full</c>: any order; <c>rows</c>:
/// per row block, <see cref="Rows"/>; <c>fixed</c>: never reordered), the window it belongs to (null: the sale screen)
/// and the operations it allows (null: all).
/// </summary>
public sealed record PosDesignZone(string Id, string Kind, string Render, string Order,
    IReadOnlyDictionary<string, IReadOnlyList<string>>? Rows = null, string? Window = null, IReadOnlyList<string>? Ops = null);
