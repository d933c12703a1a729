namespace DravaTra.Service.PrintQueue;

/// <summary>One read of the bridge's print queue: whether the bridge answered, whether it knows the queue at all (an
/// older bridge does not), and the waiting jobs, oldest first.</summary>
public sealed record BridgeJobsRead(bool Reachable, bool Unsupported, IReadOnlyList<BridgePrintJob> Jobs)
{
    public static BridgeJobsRead Unreachable { get; } = new(false, false, []);
}
