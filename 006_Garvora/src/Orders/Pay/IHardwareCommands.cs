using System.Text.Json.Nodes;

namespace Garvora.Orders.Pay;

/// <summary>Sends a hardware command (<c>fiscal.*</c>, <c>terminal.*</c>, <c>print</c>, ...) to a location's bridge and returns its reply.</summary>
public interface IHardwareCommands
{
    Task<JsonNode> SendAsync(string locationId, string command, JsonObject payload, TimeSpan timeout, CancellationToken ct = default);
}
