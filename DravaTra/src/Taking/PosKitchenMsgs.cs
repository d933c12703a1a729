using System.Text.Json.Nodes;
using System.Text.RegularExpressions;
using DravaTra.Controller;

namespace DravaTra.Taking;

/// <summary>Messages to the kitchen: when they can be sent, the text as it goes, and the location's ready-made texts.</summary>
public static partial class PosKitchenMsgs
{
    /// <summary>The longest message.</summary>
    public const int MaxLength = 280;

    /// <summary>A message goes about an order already sent from a location (not a draft).</summary>
    public static bool Available(TakingUi ui) => ui.Location is not null && ui.TargetOrder is { } o && !ui.DraftMode && o.Status != "draft";

    /// <summary>The text as sent: spaces and line breaks collapsed to one space, trimmed, cut to <see cref="MaxLength"/>.</summary>
    public static string Normalize(string? text)
    {
        var t = Spaces().Replace(text ?? "", " ").Trim();
        return t.Length > MaxLength ? t[..MaxLength].TrimEnd() : t;
    }

    /// <summary>Where a location's ready-made texts are stored (the data bucket).</summary>
    public static string TemplatesPath(string ownerId, string locationId) => $"users/{ownerId}/locations/{locationId}/kitchen-messages.json";

    /// <summary>The ready-made texts of the stored file (<c>templates</c>, or the file as a list): normalized, non-empty, each once.</summary>
    public static IReadOnlyList<string> Templates(JsonNode? node) =>
        [.. ((node as JsonObject)?["templates"] as JsonArray ?? node as JsonArray ?? [])
            .Select(n => n is JsonValue v && v.TryGetValue<string>(out var s) ? Normalize(s) : "")
            .Where(s => s.Length > 0).Distinct(StringComparer.CurrentCultureIgnoreCase)];

    /// <summary>The location's own texts, else the built-in ones.</summary>
    public static IReadOnlyList<string> Effective(IReadOnlyList<string> templates, IReadOnlyList<string> defaults) =>
        templates.Count > 0 ? templates : defaults;

    [GeneratedRegex(@"\s+")]
    private static partial Regex Spaces();
}
