using Garvora.Core.Models;
using Garvora.Sync;

namespace Garvora.Orders.State;

/// <summary>
/// What the live orders feed shows now: the orders (those waiting to be accepted apart), the locations the person
/// sees, the location the feed is narrowed to ("" for all), the names of menu items and options, the marks of orders
/// whose changes are still on their way, and the last refresh error (null when the last refresh went through).
/// </summary>
public sealed record OrdersUi(
    IReadOnlyList<OrderSummary> Orders,
    IReadOnlyList<OrderSummary> AwaitingAcceptance,
    IReadOnlyList<LocationInfo> Locations,
    string LocationFilter,
    MenuNames MenuNames,
    IReadOnlyDictionary<string, OrderOverlayState> Pending,
    string? Error)
{
    public static OrdersUi Empty { get; } = new([], [], [], "", new MenuNames(), new Dictionary<string, OrderOverlayState>(), null);
}
