using Garvora.Orders.Hall;

namespace DravaTra.Catalog;

/// <summary>Items keyed in by their short cashier code (<see cref="CdnMenuItem.PosCode"/>).</summary>
public static class PosItemCode
{
    /// <summary>Code → item over all categories; codes are trimmed and compared case-insensitively; the first item with a code keeps it.</summary>
    public static Dictionary<string, CdnMenuItem> CodeMap(IEnumerable<CdnCategory> categories)
    {
        var map = new Dictionary<string, CdnMenuItem>(StringComparer.OrdinalIgnoreCase);
        foreach (var item in categories.SelectMany(c => c.Items))
            if (item.PosCode?.Trim() is { Length: > 0 } code) map.TryAdd(code, item);
        return map;
    }

    /// <summary>The item with this code; null for a blank or unknown code.</summary>
    public static CdnMenuItem? Find(IEnumerable<CdnCategory> categories, string? code) =>
        code?.Trim() is { Length: > 0 } c ? CodeMap(categories).GetValueOrDefault(c) : null;
}
