namespace Garvora.Orders.Hall;

/// <summary>Why a combo slot's item cannot be picked.</summary>
public enum PosComboBlock
{
    /// <summary>The item is not in the menu any more.</summary>
    Missing,
    /// <summary>The item is stopped or out of stock.</summary>
    Unavailable,
    /// <summary>Alcohol that Russian rules do not allow to sell now.</summary>
    RuAlcohol,
}
