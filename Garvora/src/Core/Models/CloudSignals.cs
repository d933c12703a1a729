using System.Text.Json;
using System.Text.Json.Nodes;

namespace Garvora.Core.Models;

/// <summary>Payloads of cloud signals.</summary>
public static class CloudSignals
{
    /// <summary>The payload object of a signal from its JSON text; anything but a JSON object is refused.</summary>
    public static JsonObject PayloadOf(string json) =>
        JsonNode.Parse(json) as JsonObject ?? throw new JsonException("signal payload must be a JSON object");
}
