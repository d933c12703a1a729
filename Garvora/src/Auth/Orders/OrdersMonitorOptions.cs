namespace Garvora.Auth.Orders;

/// <summary>
/// How the orders monitor runs on a device: as a kitchen screen, whether it may accept and complete
/// orders, whether new orders sound, and whether it only looks (no writes at all).
/// </summary>
public sealed record OrdersMonitorOptions(bool KitchenMode, bool CanAccept, bool CanComplete, bool Sound, bool ReadOnly);
