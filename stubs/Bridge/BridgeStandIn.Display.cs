// Stand-in for the customer display attached to the bridge, used by tests only: POST /display keeps the frame.
using System.Collections.Concurrent;
using System.Text.Json.Nodes;

namespace DravaTra.Stubs.Bridge;

public sealed partial class BridgeStandIn
{
    /// <summary>The frames the customer display was given, in order.</summary>
    public ConcurrentQueue<JsonObject> DisplayFrames { get; } = new();

    private (int, JsonObject) Show(JsonObject frame)
    {
        DisplayFrames.Enqueue(frame);
        return (200, new JsonObject { ["ok"] = true });
    }
}
