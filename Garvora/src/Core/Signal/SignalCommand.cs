using System.Text.Json.Nodes;

namespace Garvora.Core.Signal;

/// <summary>One command of the public signal log: its target, the location it belongs to and its JSON payload.</summary>
public sealed class SignalCommand(SignalTarget target, string locationId, JsonObject payload)
{
    public SignalTarget Target { get; } = target;
    public string LocationId { get; } = locationId;
    public JsonObject Payload { get; } = payload;
}
