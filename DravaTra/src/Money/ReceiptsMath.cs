namespace DravaTra.Money;

/// <summary>Refund arithmetic over a sale and the refunds recorded against it.</summary>
public static class ReceiptsMath
{
    private const double Eps = 1e-9;

    /// <summary>The refunds among <paramref name="basis"/> that belong to <paramref name="sale"/>.</summary>
    public static IEnumerable<Receipt> RefundsOf(Receipt sale, IEnumerable<Receipt> basis) =>
        basis.Where(r => r.Type == "refund" && r.OriginalReceiptId == sale.Id && r.Void is null);

    /// <summary>Quantity still refundable per sale line (index → quantity, never below zero).</summary>
    public static IReadOnlyDictionary<int, double> RemainingByLine(Receipt sale, IEnumerable<Receipt> basis)
    {
        var left = new Dictionary<int, double>();
        foreach (var it in sale.Items) left[it.Idx] = left.GetValueOrDefault(it.Idx) + Math.Abs(it.Qty);
        foreach (var r in RefundsOf(sale, basis))
            foreach (var it in r.Items)
                if (left.TryGetValue(it.Idx, out var q)) left[it.Idx] = Math.Max(0, q - Math.Abs(it.Qty));
        return left;
    }

    /// <summary>
    /// None when nothing was refunded; Complete when no line has anything left (or the refunds
    /// already cover the whole total); Partial otherwise.
    /// </summary>
    public static RefundState RefundStateOf(Receipt sale, IEnumerable<Receipt> basis)
    {
        var refunds = RefundsOf(sale, basis).ToList();
        if (refunds.Count == 0) return RefundState.None;
        var refunded = refunds.Sum(r => Math.Abs(r.Total));
        if (refunded + 0.005 >= Math.Abs(sale.Total) && Math.Abs(sale.Total) > 0) return RefundState.Complete;
        var left = RemainingByLine(sale, refunds);
        return left.Count > 0 && left.Values.All(q => q <= Eps) ? RefundState.Complete : RefundState.Partial;
    }

    /// <summary>
    /// The amount a refund pays back (positive, rounded to cents). A full refund of a sale that was
    /// never refunded returns its whole total, service and tip included; otherwise each wanted
    /// quantity is priced at its line's own share (line total over quantity), so line discounts stay.
    /// </summary>
    public static double RefundTotal(Receipt sale, IReadOnlyDictionary<int, double> qtyByIdx, bool full, bool refunded)
    {
        if (full && !refunded) return CashShiftMath.Round2(Math.Abs(sale.Total));
        double sum = 0;
        foreach (var it in sale.Items)
        {
            if (!qtyByIdx.TryGetValue(it.Idx, out var q) || q <= 0) continue;
            var qty = Math.Abs(it.Qty);
            var unit = qty > Eps ? Math.Abs(it.LineTotal) / qty : Math.Abs(it.UnitPrice);
            sum += unit * Math.Min(q, qty);
        }
        return CashShiftMath.Round2(sum);
    }
}
