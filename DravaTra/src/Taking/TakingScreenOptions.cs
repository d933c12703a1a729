using DravaTra.Catalog;

namespace DravaTra.Taking;

/// <summary>Which parts of the taking screen this register offers: dish cards, notes, guests, order types, line moves, discard and the rest.</summary>
public sealed record TakingScreenOptions
{
    public bool DishCard { get; init; } = true;
    public bool SearchAlwaysVisible { get; init; }
    public bool OrderNotes { get; init; } = true;
    public bool LineNotes { get; init; } = true;
    public bool MoveLines { get; init; }
    public bool DiscardTicket { get; init; } = true;
    public bool RestoreLine { get; init; } = true;
    public bool Scan { get; init; } = true;
    public bool RetryMenu { get; init; } = true;
    public bool OrderType { get; init; } = true;
    public bool Guests { get; init; }

    /// <summary>The register's options at the counter.</summary>
    public static TakingScreenOptions Pos { get; } = new();

    /// <summary>At tables the register also counts guests and moves lines between bills; at the counter it does not.</summary>
    public static TakingScreenOptions PosFor(PosServiceMode mode) =>
        mode == PosServiceMode.Table ? Pos with { Guests = true, MoveLines = true } : Pos;
}
