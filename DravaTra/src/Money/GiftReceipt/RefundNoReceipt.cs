using System.Globalization;
using Garvora.Orders.Bill;
using Garvora.Orders.Hall;

namespace DravaTra.Money.GiftReceipt;

/// <summary>The edits of a refund without a receipt: the menu it picks from, finding and adding lines, and the total.</summary>
public static class RefundNoReceipt
{
    /// <summary>The menu as picking rows: each active item, and each variant of an item with variants (its price added).</summary>
    public static IReadOnlyList<NoReceiptCatalogItem> Catalog(IEnumerable<CdnCategory> menu) =>
        [.. menu.SelectMany(c => c.Items).Where(i => i.Status is null or "active").DistinctBy(i => i.Id)
            .SelectMany(i => i.VariantGroups.Count == 0
                ? [new NoReceiptCatalogItem(i.Id, null, i.Name, i.Price, i.PosCode)]
                : i.VariantGroups[0].Variants.Select(v => new NoReceiptCatalogItem(i.Id, v.Id, i.Name + " · " + v.Name, i.Price + v.Price, i.PosCode)))];

    /// <summary>Up to <paramref name="max"/> items whose name contains the query or whose code is it; none for a blank query.</summary>
    public static IReadOnlyList<NoReceiptCatalogItem> Search(IReadOnlyList<NoReceiptCatalogItem> catalog, string query, int max)
    {
        var q = query.Trim();
        if (q.Length == 0) return [];
        return [.. catalog.Where(c => string.Equals(c.Code, q, StringComparison.OrdinalIgnoreCase)
                                      || c.Name.Contains(q, StringComparison.CurrentCultureIgnoreCase)).Take(max)];
    }

    /// <summary>Adds the item: one more of it when it is on the form already, else a new line at its price.</summary>
    public static NoReceiptRefundForm Pick(NoReceiptRefundForm f, NoReceiptCatalogItem item)
    {
        var key = "i:" + item.Id + (item.VariantId is null ? "" : "~" + item.VariantId);
        if (f.Lines.FirstOrDefault(l => l.Key == key) is { } had)
            return SetQty(f, key, Num(double.IsNaN(had.Qty) ? 1 : had.Qty + 1));
        return f with
        {
            Lines = [.. f.Lines, new NoReceiptLine(key, item.Name, "1", Num(item.Price), false, item.Id, item.VariantId)],
            Query = "",
        };
    }

    /// <summary>Adds a free-amount line: one piece, the price to type.</summary>
    public static NoReceiptRefundForm AddFree(NoReceiptRefundForm f, string name)
    {
        var n = f.Lines.Where(l => l.Free).Select(l => int.TryParse(l.Key.AsSpan(2), out var k) ? k : 0).DefaultIfEmpty(0).Max() + 1;
        return f with { Lines = [.. f.Lines, new NoReceiptLine("f:" + n.ToString(CultureInfo.InvariantCulture), name, "1", "", true)] };
    }

    public static NoReceiptRefundForm Remove(NoReceiptRefundForm f, string key) =>
        f with { Lines = [.. f.Lines.Where(l => l.Key != key)] };

    public static NoReceiptRefundForm SetQty(NoReceiptRefundForm f, string key, string text) => Set(f, key, l => l with { QtyText = text.Trim() });

    public static NoReceiptRefundForm SetPrice(NoReceiptRefundForm f, string key, string text) => Set(f, key, l => l with { PriceText = text.Trim() });

    /// <summary>Renames a free-amount line; a menu line keeps its name.</summary>
    public static NoReceiptRefundForm SetName(NoReceiptRefundForm f, string key, string text) => Set(f, key, l => l.Free ? l with { Name = text } : l);

    /// <summary>The refund total: quantity × price of the valid lines, rounded to the currency's minor unit.</summary>
    public static double Total(IEnumerable<NoReceiptLine> lines, string? currency) =>
        Math.Round(lines.Where(l => l.Valid).Sum(l => l.Qty * l.Price), BillMoney.Exponent(currency), MidpointRounding.AwayFromZero);

    private static NoReceiptRefundForm Set(NoReceiptRefundForm f, string key, Func<NoReceiptLine, NoReceiptLine> edit) =>
        f with { Lines = [.. f.Lines.Select(l => l.Key == key ? edit(l) : l)] };

    private static string Num(double v) => v.ToString("0.###", CultureInfo.InvariantCulture);
}
