namespace DravaTra.Catalog;

/// <summary>How the table picker shows tables: the hall scheme or a list.</summary>
public enum PosTablePickView
{
    Scheme,
    List,
}
