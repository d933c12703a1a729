using System.Globalization;

namespace DravaTra.Money;

/// <summary>
/// The refund form as typed: the quantities wanted per line checked against what is left, the
/// amount to pay back and whether it may be confirmed.
/// </summary>
public sealed class RefundForm
{
    private const double Eps = 1e-9;

    private RefundForm(IReadOnlyDictionary<int, double> remaining, IReadOnlyDictionary<int, double> wanted,
        int? exceeded, bool full, double total, bool restock, DravaTra.Sync.ReceiptPayMethod defaultMethod)
    {
        Remaining = remaining; Wanted = wanted; ExceededLine = exceeded; Full = full; Total = total; Restock = restock;
        DefaultMethod = defaultMethod;
    }

    /// <summary>Quantity left to refund per sale line.</summary>
    public IReadOnlyDictionary<int, double> Remaining { get; }
    /// <summary>The positive quantities typed, per line.</summary>
    public IReadOnlyDictionary<int, double> Wanted { get; }
    /// <summary>The first line whose wanted quantity is above what is left; null when none is.</summary>
    public int? ExceededLine { get; }
    /// <summary>True when every line with something left is wanted in full.</summary>
    public bool Full { get; }
    /// <summary>The amount paid back, positive.</summary>
    public double Total { get; }
    /// <summary>Put the goods back on stock: the cashier's choice, else yes.</summary>
    public bool Restock { get; }
    /// <summary>How the money goes back unless the cashier picks otherwise: to the card when the sale's largest tender was a card, else in cash.</summary>
    public DravaTra.Sync.ReceiptPayMethod DefaultMethod { get; }

    public static RefundForm Of(Receipt sale, IReadOnlyList<Receipt> basis,
        IReadOnlyDictionary<int, string> qtyText, bool? restockManual)
    {
        var remaining = ReceiptsMath.RemainingByLine(sale, basis);
        var wanted = new Dictionary<int, double>();
        int? exceeded = null;
        foreach (var it in sale.Items)
        {
            if (!qtyText.TryGetValue(it.Idx, out var text) || ParseQty(text) is not { } q || q <= Eps) continue;
            wanted[it.Idx] = q;
            if (exceeded is null && q > remaining.GetValueOrDefault(it.Idx) + Eps) exceeded = it.Idx;
        }
        var open = remaining.Where(kv => kv.Value > Eps).ToList();
        var full = open.Count > 0 && open.All(kv => Math.Abs(wanted.GetValueOrDefault(kv.Key) - kv.Value) <= Eps);
        var refunded = ReceiptsMath.RefundStateOf(sale, basis) != RefundState.None;
        var total = ReceiptsMath.RefundTotal(sale, wanted, full, refunded);
        var largest = sale.Payments.OrderByDescending(p => p.Amount).FirstOrDefault();
        var method = ReceiptPayment.ModeOf(largest?.Method) == "card" ? DravaTra.Sync.ReceiptPayMethod.Card : DravaTra.Sync.ReceiptPayMethod.Cash;
        return new RefundForm(remaining, wanted, exceeded, full, total, restockManual ?? true, method);
    }

    /// <summary>Confirmable when not busy, something is wanted, no line is over and there is money to return.</summary>
    public bool CanConfirm(bool busy) => !busy && Wanted.Count > 0 && ExceededLine is null && Total > 0;

    /// <summary>A typed quantity; a comma counts as the decimal point. Null when it does not parse.</summary>
    public static double? ParseQty(string? text) =>
        double.TryParse((text ?? "").Trim().Replace(',', '.'), NumberStyles.Float, CultureInfo.InvariantCulture, out var v)
            && double.IsFinite(v) ? v : null;
}
