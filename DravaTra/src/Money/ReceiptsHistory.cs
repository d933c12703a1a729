using System.Globalization;

namespace DravaTra.Money;

/// <summary>
/// A read snapshot of a location's receipt history, newest first. Pages are cut from it under a
/// filter (rows without their lines); details, refund contexts and lookups read the full receipts.
/// Disposing releases whatever the snapshot was read from.
/// </summary>
public sealed class ReceiptsHistory : IDisposable
{
    private readonly IReadOnlyList<Receipt> _all;
    private readonly Dictionary<string, Receipt> _byId = new(StringComparer.Ordinal);
    private readonly Action? _release;
    private ReceiptFilter _last = new();
    private int _disposed;

    public ReceiptsHistory(IEnumerable<Receipt> receipts, Action? release = null)
    {
        _all = receipts.OrderByDescending(r => At(r)).ThenByDescending(r => r.Number).ToList();
        foreach (var r in _all) _byId.TryAdd(r.Id, r);
        _release = release;
    }

    /// <summary>How many receipts pass the filter of the last page query (all when none was made).</summary>
    public int Count() => ReceiptSearch.Filter(_all, _last).Count;

    /// <summary>The pay modes met in the snapshot, the selected one included.</summary>
    public IReadOnlyList<string> PayModes(string selected) => ReceiptSearch.PayModes(_all, selected);

    /// <summary>Up to <paramref name="limit"/> rows passing <paramref name="filter"/>, from <paramref name="start"/> (0 when null).</summary>
    public ReceiptsPage QueryPage(ReceiptFilter filter, int? start, int limit)
    {
        _last = filter;
        var matched = ReceiptSearch.Filter(_all, filter);
        var from = Math.Clamp(start ?? 0, 0, matched.Count);
        var rows = matched.Skip(from).Take(Math.Max(0, limit))
            .Select(r => new ReceiptSummary(r with { Items = [] },
                r.Type == "sale" ? ReceiptsMath.RefundStateOf(r, _all) : null))
            .ToList();
        return new ReceiptsPage(rows, from, matched.Count);
    }

    /// <summary>The full receipt (with lines); null when the snapshot has no such id.</summary>
    public Receipt? Details(string id) => _byId.GetValueOrDefault(id);

    /// <summary>The sale with the refunds recorded against it; null when the sale is not here.</summary>
    public ReceiptRefundContext? RefundContext(string saleId) =>
        Details(saleId) is { Type: "sale" } sale
            ? new ReceiptRefundContext(sale, [sale, .. ReceiptsMath.RefundsOf(sale, _all)])
            : null;

    /// <summary>The sale receipt of an order (order ids compared without case).</summary>
    public Receipt? SaleOfOrder(string orderId) =>
        _all.FirstOrDefault(r => r.Type == "sale" && string.Equals(r.OrderId, orderId, StringComparison.OrdinalIgnoreCase));

    /// <summary>The newest receipt of a shift; with no shift, the newest receipt of all.</summary>
    public Receipt? LastOfShift(string? shiftId) =>
        _all.FirstOrDefault(r => r.Type == "sale" && (shiftId is null || r.ShiftId == shiftId));

    public void Dispose()
    {
        if (Interlocked.Exchange(ref _disposed, 1) == 0) _release?.Invoke();
    }

    private static DateTimeOffset At(Receipt r) =>
        DateTimeOffset.TryParse(r.IssuedAt, CultureInfo.InvariantCulture, DateTimeStyles.AssumeUniversal, out var at)
            ? at : DateTimeOffset.MinValue;
}

/// <summary>One page of the history: its rows, where it starts and how many rows the filter matched.</summary>
public sealed record ReceiptsPage(IReadOnlyList<ReceiptSummary> Items, int Start, int Total);
