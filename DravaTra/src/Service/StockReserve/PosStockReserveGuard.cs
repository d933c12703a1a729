using DravaTra.Taking;

namespace DravaTra.Service.StockReserve;

/// <summary>
/// Keeps a sale from taking goods held for another customer. Before checkout it compares the ticket with the open
/// reservations whose stock lies here: when the ticket needs more than is free, the cashier either hands such a
/// reservation over with this sale (it is linked) or stops. After payment the linked reservations are marked
/// fulfilled. A failed check never blocks a sale; it is logged. One guard per register session.
/// </summary>
public sealed class PosStockReserveGuard(PosStockReserveClient client, Func<CancellationToken, Task<string>> owner, Action<string, Exception> warn)
{
    private readonly object _gate = new();
    private readonly Dictionary<string, PosReserveLink> _links = new(StringComparer.Ordinal);

    public PosStockReserveClient Client => client;

    /// <summary>Fires after a link is added or the links are cleared or fulfilled.</summary>
    public event Action? LinksChanged;

    public bool IsLinked(string reservationId) { lock (_gate) return _links.ContainsKey(reservationId); }

    public void Link(PosReserveLink link)
    {
        lock (_gate) _links[link.ReservationId] = link;
        LinksChanged?.Invoke();
    }

    /// <summary>Forgets every link (the ticket was emptied without a sale).</summary>
    public void Clear()
    {
        lock (_gate)
        {
            if (_links.Count == 0) return;
            _links.Clear();
        }
        LinksChanged?.Invoke();
    }

    /// <summary>True when the checkout may go on.</summary>
    public async Task<bool> GuardAsync(string locationId, IReadOnlyList<PosReserveGuardLine> lines, string? orderId, PosReserveGuardUi ui,
        PosStockReserveTexts t, Func<double, string> qty, Func<string, string> day, CancellationToken ct)
    {
        if (lines.Count == 0) return true;
        string ownerId;
        IReadOnlyList<PosReservation> open;
        try
        {
            ownerId = await owner(ct).ConfigureAwait(false);
            open = await client.ListAsync(ownerId, locationId, null, ct).ConfigureAwait(false);
        }
        catch (Exception e) when (e is not OperationCanceledException)
        {
            warn("guard: reservations of " + locationId + (orderId is null ? "" : " for " + orderId), e);
            return true;
        }
        foreach (var need in lines.GroupBy(l => l.Sku, StringComparer.Ordinal))
        {
            var held = open.Where(r => r.Sku == need.Key && Same(r.FromLocationId, locationId) && r.Transfer is not { Sent: true }).ToList();
            if (held.Count == 0) continue;
            double free;
            try
            {
                var stock = await client.AvailabilityAsync(ownerId, need.Key, ct).ConfigureAwait(false);
                if (!stock.Tracked) continue;
                free = stock.Locations.Where(l => Same(l.LocationId, locationId)).Select(PosStockReserve.AvailableQty).DefaultIfEmpty(0).Sum();
            }
            catch (Exception e) when (e is not OperationCanceledException)
            {
                warn("guard: stock of " + need.Key, e);
                continue;
            }
            var wanted = need.Sum(l => l.Quantity);
            var name = need.First().Name;
            free += held.Where(r => IsLinked(r.Id)).Sum(r => r.Qty);
            foreach (var r in held.Where(r => !IsLinked(r.Id)).OrderBy(r => r.Until, StringComparer.Ordinal))
            {
                if (wanted <= free + 1e-9) break;
                var ask = PosStockReserve.Fill(t.GuardAsk, ("item", name), ("qty", qty(r.Qty)), ("name", r.CustomerName), ("date", day(r.Until)));
                if (!await ui.Confirm(t.GuardTitle, ask, t.HandOver, t.GuardStop).ConfigureAwait(false)) return false;
                Link(new PosReserveLink(r.Id, r.AtLocationId, r.Sku, r.CustomerName));
                free += r.Qty;
            }
            if (wanted > free + 1e-9)
            {
                await ui.Alert(t.GuardTitle, PosStockReserve.Fill(t.GuardShort, ("item", name), ("qty", qty(Math.Max(0, free))))).ConfigureAwait(false);
                return false;
            }
        }
        return true;
    }

    /// <summary>Marks the linked reservations of the paid SKUs at the location fulfilled; false when any could not be.</summary>
    public async Task<bool> OnPaidAsync(string locationId, IReadOnlySet<string> skus, CancellationToken ct)
    {
        List<PosReserveLink> due;
        lock (_gate) due = [.. _links.Values.Where(l => skus.Contains(l.Sku))];
        if (due.Count == 0) return true;
        var ok = true;
        string ownerId;
        try { ownerId = await owner(ct).ConfigureAwait(false); }
        catch (Exception e) when (e is not OperationCanceledException)
        {
            warn("fulfil: account", e);
            return false;
        }
        foreach (var link in due)
        {
            try
            {
                await client.ActionAsync(ownerId, locationId, link.ReservationId, link.AtLocationId, "fulfil", ct).ConfigureAwait(false);
                lock (_gate) _links.Remove(link.ReservationId);
            }
            catch (Exception e) when (e is not OperationCanceledException)
            {
                warn("fulfil " + link.ReservationId, e);
                ok = false;
            }
        }
        LinksChanged?.Invoke();
        return ok;
    }

    private static bool Same(string? a, string? b) => !string.IsNullOrEmpty(a) && string.Equals(a, b, StringComparison.OrdinalIgnoreCase);
}
