namespace DravaTra.Catalog;

/// <summary>The tone of a body text on a sheet.</summary>
public enum UxTone
{
    Normal,
    Cashier,
    Warning,
}
