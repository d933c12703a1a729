namespace DravaTra.Money.FreePrice;

/// <summary>
/// The location's free-price settings: whether open amounts and price changes are on, whether a manager's
/// PIN is always asked, the largest amount, the default name of an open-amount line, the reason codes to
/// pick from (one must be picked when any are set) and the tax profile open-amount lines get.
/// </summary>
public sealed record PosFreePriceSettings
{
    public bool OpenAmount { get; init; }
    public bool PriceOverride { get; init; }
    public bool PinAlways { get; init; }
    public double? MaxAmount { get; init; }
    public string? OpenAmountName { get; init; }
    public IReadOnlyList<string> Reasons { get; init; } = [];
    public string? TaxProfile { get; init; }
}
