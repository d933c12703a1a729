using System.Text.Json.Nodes;

namespace Garvora.Core.Models;

/// <summary>What the fiscal register can do with a buyer's contact: send the receipt without paper.</summary>
public sealed record ReceiptContactCaps(bool PaperlessSupported)
{
    public static ReceiptContactCaps None { get; } = new(false);

    /// <summary>Read from the bridge's <c>/fiscal/status</c> reply (<c>paperless</c>, top level or under <c>capabilities</c>).</summary>
    public static ReceiptContactCaps Of(JsonNode? status) =>
        (status?["paperless"] ?? status?["capabilities"]?["paperless"]) is JsonValue v && v.TryGetValue<bool>(out var b) && b
            ? new ReceiptContactCaps(true) : None;
}
