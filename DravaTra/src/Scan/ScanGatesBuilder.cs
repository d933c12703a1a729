using Garvora.Orders.Hall;

namespace DravaTra.Scan;

/// <summary>Menu lookups the scan and line gates lean on.</summary>
public static class ScanGatesBuilder
{
    /// <summary>The menu item with <paramref name="id"/> in any category; null when the menu does not hold it.</summary>
    public static CdnMenuItem? MenuItemOf(IReadOnlyList<CdnCategory>? categories, string? id) =>
        string.IsNullOrEmpty(id) || categories is null ? null
            : categories.SelectMany(c => c.Items).FirstOrDefault(i => i.Id == id);
}
