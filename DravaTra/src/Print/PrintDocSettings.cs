using System.Text.Json.Nodes;

namespace DravaTra.Print;

/// <summary>The settings one level keeps for a document, as its JSON object.</summary>
public sealed record PrintDocSettings(JsonObject Json)
{
    public static PrintDocSettings Empty { get; } = new(new JsonObject());

    public JsonObject ToJson() => (JsonObject)Json.DeepClone();
}
