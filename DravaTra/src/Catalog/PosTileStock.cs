using System.Globalization;
using DravaTra.Money;
using DravaTra.Service.Upsell;

namespace DravaTra.Catalog;

/// <summary>The stock badge of a menu tile: how many are left, coloured by level, and whether the count is old.</summary>
public sealed record PosTileStockBadge(string Text, string Title, PosStockLevel Level, bool Stale);

/// <summary>
/// The stock badges on menu tiles: an item's count comes from its inventory item, or from its SKUs together; the screen
/// shows every count or only the low and the gone ones. A count is stale when the read failed or the snapshot is older
/// than <see cref="StaleAfter"/>.
/// </summary>
public static class PosTileStock
{
    /// <summary>How often the tiles re-read the stock snapshot.</summary>
    public static readonly TimeSpan Refresh = TimeSpan.FromMinutes(2);

    /// <summary>A snapshot older than this is marked stale.</summary>
    public static readonly TimeSpan StaleAfter = TimeSpan.FromMinutes(30);

    private sealed record Texts(string Left, string Out, string InStock, string AsOf, string Old)
    {
        public static readonly Texts En = new("left", "Out", "In stock", "as of", "may be out of date");
        public static readonly Texts Ru = new("ост.", "Нет", "Остаток", "на", "может быть устаревшим");
    }

    /// <summary>
    /// The badge of <paramref name="itemId"/>; null when badges are off, the snapshot does not count the item, or only
    /// low stock is shown and there is enough.
    /// </summary>
    public static PosTileStockBadge? BadgeOf(PosViewSettings.Extras extras, PosStockSnapshot snapshot, bool failed, string itemId,
        string? inventoryId, IReadOnlyList<string>? skus, string? locale, DateTime now, long nowMs)
    {
        if (extras.StockOnTile == PosStockOnTileMode.Off) return null;
        var ids = inventoryId is { Length: > 0 } ? [inventoryId] : (skus ?? []).Where(s => s.Length > 0).ToList();
        var counted = ids.Where(snapshot.Items.ContainsKey).ToList();
        if (counted.Count == 0) return null;
        var levels = counted.Select(id => snapshot.Level(id)!.Value).ToList();
        var level = levels.All(l => l == PosStockLevel.Out) ? PosStockLevel.Out
            : levels.Any(l => l != PosStockLevel.Ok) ? PosStockLevel.Low
            : PosStockLevel.Ok;
        if (extras.StockOnTile == PosStockOnTileMode.Low && level == PosStockLevel.Ok) return null;
        var t = MoneyTexts.IsRu(locale) ? Texts.Ru : Texts.En;
        var qty = counted.Sum(id => Math.Max(0, snapshot.Items[id].Qty)).ToString("0.##", CultureInfo.InvariantCulture);
        var stale = failed || snapshot.TakenAtMs > 0 && nowMs - snapshot.TakenAtMs > StaleAfter.TotalMilliseconds;
        var title = $"{t.InStock}: {qty}";
        if (snapshot.TakenAtMs > 0)
        {
            var at = DateTimeOffset.FromUnixTimeMilliseconds(snapshot.TakenAtMs).LocalDateTime;
            title += $" · {t.AsOf} " + at.ToString(at.Date == now.Date ? "HH:mm" : "dd.MM HH:mm", CultureInfo.InvariantCulture);
        }
        if (stale) title += $" ({t.Old})";
        var text = (stale ? "≈" : "") + (level == PosStockLevel.Out ? t.Out : $"{qty} {t.Left}");
        return new PosTileStockBadge(text, title, level, stale);
    }
}
