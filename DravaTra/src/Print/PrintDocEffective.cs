using System.Text.Json.Nodes;

namespace DravaTra.Print;

/// <summary>
/// A document's settings in force after its levels were merged over the catalog defaults, read as typed values.
/// </summary>
public sealed class PrintDocEffective(JsonObject json)
{
    public bool Enabled => Bool(json["enabled"]) ?? true;

    public int Copies => Math.Clamp(Int(json["copies"]) ?? 1, 1, 5);

    public int Rotate => Int(json["rotate"]) == 90 ? 90 : 0;

    public int? FeedBottom => Int(json["feedBottom"]);

    public FontSettings Font => new(Str(json["font"]?["size"]) ?? "normal", Str(json["font"]?["face"]) ?? "a", Str(json["font"]?["items"]) ?? "normal");

    public LangSettings Lang => new(Str(json["lang"]?["primary"]) ?? "location", Str(json["lang"]?["second"]) ?? "none");

    public ImageSettings Images => new(Str(json["images"]?["top"]), Str(json["images"]?["bottom"]));

    public PrintDocPrinter Printer => json["printer"] is JsonObject p && Str(p["mode"]) is { } mode
        ? new PrintDocPrinter(mode, Str(p["deviceId"]), Str(p["bridgeId"]), Str(p["groupId"]), Str(p["name"]))
        : PrintDocPrinter.Role;

    /// <summary>The events that print the document by themselves.</summary>
    public IReadOnlySet<string> AutoOn => (json["auto"] as JsonObject)?.Where(p => Bool(p.Value) == true).Select(p => p.Key).ToHashSet()
                                          ?? new HashSet<string>();

    public PrintDocV2Settings V2Fields => new(
        json["fallback"] is JsonObject f && Str(f["deviceId"]) is { } fd ? new PrintDocFallback(fd, Str(f["bridgeId"]), Str(f["name"])) : null,
        Bool(json["beep"]), Bool(json["drawer"]), Str(json["cut"]), Int(json["feedTop"]), Bool(json["markup"]), Int(json["prepLead"]));

    /// <summary>Whether block <paramref name="id"/> prints; a block the settings do not name prints.</summary>
    public bool Block(string id) => Bool(json["blocks"]?[id]) ?? true;

    public JsonObject ToJson() => (JsonObject)json.DeepClone();

    public sealed record FontSettings(string Size, string Face, string Items);

    /// <summary>The paper's first language (<c>location</c> or <c>ui</c>) and second (<c>guest</c> or <c>none</c>).</summary>
    public sealed record LangSettings(string Primary, string Second);

    public sealed record ImageSettings(string? Top, string? Bottom);

    internal static string? Str(JsonNode? n) => n is JsonValue v && v.TryGetValue<string>(out var s) && s.Length > 0 ? s : null;

    internal static bool? Bool(JsonNode? n) => n is JsonValue v && v.TryGetValue<bool>(out var b) ? b : null;

    internal static int? Int(JsonNode? n) =>
        n is JsonValue v && (v.TryGetValue<int>(out var i) || v.TryGetValue<double>(out var d) && double.IsFinite(d) && (i = (int)d) == i) ? i : null;
}
