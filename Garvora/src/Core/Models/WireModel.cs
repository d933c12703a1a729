using System.Text.Json;
using System.Text.Json.Serialization;

namespace Garvora.Core.Models;

/// <summary>Base of the cloud file models: fields the model does not know are kept, and written back unchanged.</summary>
public abstract class WireModel
{
    [JsonExtensionData]
    public Dictionary<string, JsonElement>? UnknownFields { get; set; }
}
