namespace Garvora.Print.Bridge;

/// <summary>
/// Route choice: the local bridge when one runs and serves the request, else a paired LAN bridge,
/// else none.
/// </summary>
public static class BridgeRoutePolicy
{
    public static BridgeRoute Pick(bool hasLocal, bool localMatches, bool hasLan) =>
        hasLocal && localMatches ? BridgeRoute.Loopback
        : hasLan ? BridgeRoute.Lan
        : BridgeRoute.None;
}
