namespace DravaTra.Catalog;

/// <summary>The device class a screen layout is drawn for.</summary>
public enum PosFormFactor
{
    Desktop,
    Touch,
    Phone,
}
