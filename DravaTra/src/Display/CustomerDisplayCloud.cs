using System.Text.Json.Nodes;

namespace DravaTra.Display;

/// <summary>The customer display's frame as a message on the location's cloud channel, for a display not attached to this computer.</summary>
public static class CustomerDisplayCloud
{
    public const string Type = "pos.customerDisplay";

    public static JsonObject Message(string locationId, JsonObject frame) => new()
    {
        ["type"] = Type,
        ["data"] = new JsonObject { ["locationId"] = locationId, ["frame"] = frame.DeepClone() },
    };
}
