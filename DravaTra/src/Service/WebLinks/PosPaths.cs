namespace DravaTra.Service.WebLinks;

/// <summary>Ids of entries the register adds to stored lists.</summary>
public static class PosPaths
{
    /// <summary>A fresh entry id: 12 lowercase hex digits, unique enough within one list.</summary>
    public static string NewItemId() => Guid.NewGuid().ToString("N")[..12];
}
