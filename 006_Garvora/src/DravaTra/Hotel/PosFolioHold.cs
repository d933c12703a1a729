namespace DravaTra.Hotel;

/// <summary>Холд (pre-auth) карты на счёте гостя.</summary>
public sealed record PosFolioHold
{
    /// <summary>Сумма холда на карте в минорных единицах.</summary>
    public long AmountMinor { get; init; }
}
