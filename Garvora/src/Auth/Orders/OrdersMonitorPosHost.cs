using Garvora.Core.Models;
using Garvora.Orders.State;

namespace Garvora.Auth.Orders;

/// <summary>
/// The register's live orders feed as the order controller reaches it: the orders now, one found by
/// id, an order's folder, a fresh read after the controller changed an order, the order's file in the local copy, and a
/// signal when the feed changes.
/// </summary>
public sealed class OrdersMonitorPosHost
{
    private readonly OrdersMonitorController _monitor;

    public OrdersMonitorPosHost(OrdersMonitorController monitor)
    {
        _monitor = monitor;
        monitor.OrdersChanged += _ => Changed?.Invoke();
    }

    public event Action? Changed;

    public IReadOnlyList<OrderSummary> Orders => _monitor.Orders.Orders;

    /// <summary>The order with <paramref name="orderId"/> (any case); null when the feed does not hold it.</summary>
    public OrderSummary? Find(string orderId) =>
        _monitor.Orders.Orders.FirstOrDefault(o => string.Equals(o.OrderId, orderId, StringComparison.OrdinalIgnoreCase));

    public string FolderOf(string locationId) => _monitor.OrderFolder(locationId);

    public Task RefreshAsync() => _monitor.RefreshAsync();

    /// <summary>Reads the order's file into the local copy, so what reads the order there (kitchen printing) finds it as it now stands.</summary>
    public Task KeepOrderAsync(string folder, string orderId, CancellationToken ct) =>
        _monitor.OrdersRepository.FetchOrderCanonAsync(folder, orderId, ct);
}
