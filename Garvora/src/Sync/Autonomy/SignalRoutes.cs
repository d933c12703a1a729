namespace Garvora.Sync.Autonomy;

/// <summary>Reads a journal route ("signal:order", "rpc:cash-shift") into the kind of command it carries.</summary>
public static class SignalRoutes
{
    public enum Route { Other, Order, Rpc }

    public static Route Parse(string? route) => route switch
    {
        null => Route.Other,
        _ when route.StartsWith("signal:order", StringComparison.Ordinal) => Route.Order,
        _ when route.StartsWith("rpc:", StringComparison.Ordinal) => Route.Rpc,
        _ => Route.Other,
    };
}
