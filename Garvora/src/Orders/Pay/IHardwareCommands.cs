using System.Text.Json.Nodes;

namespace Garvora.Orders.Pay;

/// <summary>Sends a hardware command (<c>fiscal.*</c>, <c>terminal.*</c>, <c>print</c>, ...) to a location's bridge and returns its reply.</summary>
public interface IHardwareCommands
{
    Task<JsonNode> SendAsync(string locationId, string command, JsonObject payload, TimeSpan timeout, CancellationToken ct = default);

    /// <summary>
    /// As <see cref="SendAsync"/>, addressed to one bridge of the location (a location can run several); a channel that
    /// cannot address a bridge sends it to the location's bridge.
    /// </summary>
    Task<JsonNode> SendToBridgeAsync(string locationId, string bridgeId, string command, JsonObject payload, TimeSpan timeout,
        CancellationToken ct = default) => SendAsync(locationId, command, payload, timeout, ct);
}
