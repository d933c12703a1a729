using System.Globalization;

namespace Garvora.Orders.KitchenPaper;

/// <summary>Composes kitchen tickets: a station's batch, a reprint, and the "also in order" block.</summary>
public static class KitchenTicket
{
    /// <summary>An order line as the "also in order" block sees it.</summary>
    public sealed record AlsoSource(string Name, double Qty, string? CategoryId, bool Cancelled);

    /// <summary>
    /// The order's active lines that another station cooks (their category is not this station's), merged by
    /// name. None for a station that takes the whole order.
    /// </summary>
    public static List<KitchenAlsoLine> AlsoInOrderLines(IEnumerable<AlsoSource> lines, KitchenStation station,
        IReadOnlyList<KitchenStation> all)
    {
        if (station.CategoryIds.Count == 0) return [];
        var result = new List<KitchenAlsoLine>();
        foreach (var l in lines.Where(l => !l.Cancelled && l.Qty > 0 && !(l.CategoryId is { } c && station.CategoryIds.Contains(c))))
        {
            var i = result.FindIndex(a => a.Name == l.Name);
            if (i >= 0) result[i] = result[i] with { Qty = KitchenJs.Round3(result[i].Qty + l.Qty) };
            else result.Add(new KitchenAlsoLine(l.Name, l.Qty));
        }
        return result;
    }

    /// <summary>
    /// A station's ticket for the batch in <paramref name="data"/>: header (station, addition mark from the second
    /// batch on, rush, order number, table, tab, waiter, guests), the lines grouped by course with their options,
    /// notes and allergens, the voids, the item count, and the "also in order" block.
    /// </summary>
    public static KitchenDocument Build(KitchenTicketData data)
    {
        var l = data.Labels;
        var rows = Header(data, data.Headline == "changes" ? l.ChangesOrder
            : data.BatchNo > 1 ? l.Addition : l.Ticket);
        var print = data.Lines.Where(x => !x.NoPrint && !x.Cancelled && x.Qty > 0).ToList();
        var voids = data.Voids.Concat(data.Lines.Where(x => x.Cancelled && !x.NoPrint && x.Qty > 0)).ToList();
        Body(rows, data, print);
        if (voids.Count > 0)
        {
            rows.Add(new(null));
            rows.Add(new(l.Void, Bold: true, Big: true, Center: true));
            foreach (var v in voids) rows.Add(new("-" + Qty(v.Qty) + " × " + v.Name, Bold: true));
        }
        Footer(rows, data, print);
        return new KitchenDocument(data.Headline == "changes" ? "kitchen.order-copy" : "kitchen.ticket",
            data.Width, data.Codepage, data.Paper?.Copies ?? 1, rows) { Rotate = data.Paper?.Rotate ?? 0 };
    }

    /// <summary>A repeat of everything the station has cooking (active, printable lines), marked as a reprint; null when there is nothing.</summary>
    public static KitchenDocument? BuildReprint(KitchenTicketData data, IReadOnlyList<KitchenTicketLine> lines)
    {
        var print = lines.Where(x => !x.NoPrint && !x.Cancelled && x.Qty > 0).ToList();
        if (print.Count == 0) return null;
        var rows = Header(data, data.Labels.Reprint);
        Body(rows, data, print);
        Footer(rows, data, print);
        return new KitchenDocument("kitchen.reprint", data.Width, data.Codepage, data.Paper?.Copies ?? 1, rows) { Rotate = data.Paper?.Rotate ?? 0 };
    }

    /// <summary>The op id of the <paramref name="n"/>-th reprint of an order at a station; repeating it does not print twice.</summary>
    public static string ReprintOpId(string orderId, int n, string stationId) =>
        "kr:" + orderId + ":" + stationId + ":" + n.ToString(CultureInfo.InvariantCulture);

    private static List<KitchenDocument.Row> Header(KitchenTicketData d, string title)
    {
        var l = d.Labels;
        List<KitchenDocument.Row> rows = [new(d.StationName ?? l.Kitchen, Bold: true, Center: true), new(title, Bold: true, Big: true, Center: true)];
        if (d.Rush) rows.Add(new("!!! RUSH !!!", Bold: true, Big: true, Center: true));
        rows.Add(new("#" + d.OrderNumber, Bold: true, Big: true, Center: true));
        if (d.TableName is { } t) rows.Add(new(l.Table + ": " + t, Bold: true));
        if (d.TabName is { } tab) rows.Add(new(tab));
        if (d.WaiterName is { } w) rows.Add(new(l.Waiter + ": " + w));
        if (d.GuestCount is { } g) rows.Add(new(l.Guest + ": " + g.ToString(CultureInfo.InvariantCulture)));
        rows.Add(new(null));
        return rows;
    }

    private static void Body(List<KitchenDocument.Row> rows, KitchenTicketData d, List<KitchenTicketLine> print)
    {
        var l = d.Labels;
        foreach (var course in print.GroupBy(x => x.Course).OrderBy(g => g.Key ?? int.MaxValue))
        {
            if (course.Key is { } c && print.Any(x => x.Course != c))
                rows.Add(new("— " + l.Course + " " + c.ToString(CultureInfo.InvariantCulture) + " —", Center: true));
            foreach (var x in course)
            {
                var indent = x.ParentLineId is null ? "" : "  ";
                rows.Add(new(indent + Qty(x.Qty) + " × " + x.Name, Bold: x.ParentLineId is null, Big: x.ParentLineId is null));
                foreach (var o in x.Options ?? []) rows.Add(new(indent + "  - " + o));
                if (x.GuestNo is { } gn) rows.Add(new(indent + "  " + l.Guest + " " + gn.ToString(CultureInfo.InvariantCulture)));
                if (x.PrepAhead) rows.Add(new(indent + "  " + l.Prep));
                if (x.Allergens is { Count: > 0 } a) rows.Add(new(indent + "  " + l.Allergens + ": " + string.Join(", ", a), Bold: true));
                if (x.Note is { } n) rows.Add(new(indent + "  ! " + n, Bold: true));
            }
        }
    }

    private static void Footer(List<KitchenDocument.Row> rows, KitchenTicketData d, List<KitchenTicketLine> print)
    {
        var l = d.Labels;
        rows.Add(new(null));
        var count = KitchenJs.Round3(print.Where(x => x.ParentLineId is null).Sum(x => x.Qty));
        rows.Add(new(l.ItemsTotal.Replace("{n}", Qty(count), StringComparison.Ordinal)));
        if (d.AlsoInOrder is { Count: > 0 } also)
        {
            rows.Add(new(l.AlsoInOrder + ":"));
            foreach (var a in also) rows.Add(new("  " + Qty(a.Qty) + " × " + a.Name));
        }
    }

    private static string Qty(double q) => q.ToString("0.###", CultureInfo.InvariantCulture);
}
