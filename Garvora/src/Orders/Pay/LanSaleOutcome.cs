using System.Text.Json.Nodes;

namespace Garvora.Orders.Pay;

/// <summary>The bridge's answer to a fiscal sale or fiscal document sent over the LAN.</summary>
public abstract record LanSaleOutcome
{
    private LanSaleOutcome() { }

    /// <summary>The register took it; <paramref name="Receipt"/> is what the bridge answered (fiscal sign, numbers).</summary>
    public sealed record Success(JsonObject? Receipt) : LanSaleOutcome;
    /// <summary>The bridge or the register refused it.</summary>
    public sealed record Failed(string? Reason) : LanSaleOutcome;
    /// <summary>The bridge was not reached.</summary>
    public sealed record Unreachable(string? Reason) : LanSaleOutcome;
}
