namespace DravaTra.Hotel;

/// <summary>Открытый счёт (фолио) гостя гостиницы.</summary>
public sealed record PosFolio
{
    public string Id { get; init; } = "";
    /// <summary>Подпись счёта: имя гостя или название счёта.</summary>
    public string? Label { get; init; }
}
