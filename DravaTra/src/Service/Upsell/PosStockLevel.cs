namespace DravaTra.Service.Upsell;

/// <summary>How much of an item is left: enough, running low, or none.</summary>
public enum PosStockLevel
{
    Ok,
    Low,
    Out,
}
