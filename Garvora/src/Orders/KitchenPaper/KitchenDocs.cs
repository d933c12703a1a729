using System.Globalization;

namespace Garvora.Orders.KitchenPaper;

/// <summary>Kitchen papers other than station tickets.</summary>
public static class KitchenDocs
{
    /// <summary>
    /// The expo slip: order header, then the lines grouped by station in routing order (lines no station cooks
    /// last, held lines marked), so the expediter sees what to collect from where.
    /// </summary>
    public static KitchenDocument BuildExpo(KitchenExpoData expo)
    {
        List<KitchenDocument.Row> rows = [new("EXPO", Bold: true, Big: true, Center: true)];
        if (expo.Rush) rows.Add(new("!!! RUSH !!!", Bold: true, Big: true, Center: true));
        rows.Add(new("#" + expo.OrderNumber, Bold: true, Big: true, Center: true));
        foreach (var h in new[] { expo.TableName, expo.TabName, expo.WaiterName })
            if (h is not null) rows.Add(new(h));
        var order = expo.StationOrder ?? [];
        foreach (var group in expo.Lines.GroupBy(l => l.Station)
                     .OrderBy(g => g.Key is null ? int.MaxValue : order.ToList().IndexOf(g.Key) is var i and >= 0 ? i : int.MaxValue - 1))
        {
            rows.Add(new(null));
            if (group.Key is { } st) rows.Add(new(st, Bold: true));
            foreach (var l in group)
                rows.Add(new((l.NoPrint ? "(…) " : "") + l.Line.Qty.ToString("0.###", CultureInfo.InvariantCulture) + " × " + l.Line.Name));
        }
        return new KitchenDocument("kitchen.expo", 42, null, expo.Paper?.Copies ?? 1, rows);
    }
}
