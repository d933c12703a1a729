using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace DravaTra.Service;

/// <summary>JSON text as the register writes it into signals and files: compact, with letters of every language kept readable.</summary>
public static class PosJson
{
    private static readonly JsonSerializerOptions Options = new() { Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping };

    /// <summary>The node as compact JSON text; <c>null</c> for no node.</summary>
    public static string Stringify(JsonNode? node) => node?.ToJsonString(Options) ?? "null";
}
