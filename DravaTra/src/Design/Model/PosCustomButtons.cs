using System.Globalization;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;

namespace DravaTra.Design.Model;

/// <summary>
/// The custom buttons of a design (<c>design.buttons</c>, keyed by an id <c>cb-N</c>): their kinds, where they may
/// stand, how a stored entry is checked and cleaned.
/// </summary>
public static class PosCustomButtons
{
    public const string IdPrefix = "cb-";

    /// <summary>How many custom buttons a design may hold.</summary>
    public const int Max = 40;

    public static IReadOnlyList<string> Kinds { get; } = ["dish", "category", "quickSet", "link"];

    /// <summary>The zones a custom button may stand in: the command zones.</summary>
    public static IReadOnlyList<string> Zones => PosDesignCatalog.CommandZones;

    public static bool IsId(string? id) => id is not null && IdPattern.IsMatch(id);

    /// <summary>The stored entries whose key is a custom-button id and whose value is an object, in document order.</summary>
    public static IEnumerable<KeyValuePair<string, JsonObject>> Raw(JsonNode? design) =>
        design?["buttons"] is JsonObject buttons
            ? buttons.Where(p => IsId(p.Key) && p.Value is JsonObject).Select(p => KeyValuePair.Create(p.Key, (JsonObject)p.Value!)).ToList()
            : [];

    /// <summary>Whether a reference has the shape a kind accepts: a known kind and a short id without spaces or control characters.</summary>
    public static bool RefValid(JsonNode? kind, JsonNode? reference) =>
        PosDesignJson.Str(kind) is { } k && Kinds.Contains(k)
        && PosDesignJson.Str(reference) is { Length: > 0 and <= 64 } r && !r.Any(c => char.IsWhiteSpace(c) || char.IsControl(c));

    /// <summary>
    /// What is wrong with a stored button: <c>invalid</c> (unknown kind, bad reference, label or icon) or
    /// <c>refMissing</c> (the targets of its kind are known and none has its id); null when it is usable.
    /// </summary>
    public static string? Problem(JsonObject button, IReadOnlyDictionary<string, IReadOnlySet<string>>? refs)
    {
        if (!RefValid(button["kind"], button["ref"])) return "invalid";
        if (button["label"] is { } label && PosDesignJson.Label(label) is null) return "invalid";
        if (button["icon"] is { } icon && !IconValid(PosDesignJson.Str(icon))) return "invalid";
        var kind = PosDesignJson.Str(button["kind"])!;
        return refs?.GetValueOrDefault(kind) is { } known && !known.Contains(PosDesignJson.Str(button["ref"])!) ? "refMissing" : null;
    }

    /// <summary>The button as a record, label normalised and an unusable icon dropped.</summary>
    public static PosCustomButton Sanitize(JsonObject button) =>
        new(PosDesignJson.Str(button["kind"]) ?? "", PosDesignJson.Str(button["ref"]) ?? "", PosDesignJson.Label(button["label"]),
            PosDesignJson.Str(button["icon"]) is { } i && IconValid(i) ? i : null);

    /// <summary>An icon name as the icon set spells it: lower-case words joined by hyphens.</summary>
    public static bool IconValid(string? icon) => icon is { Length: <= 40 } && IconPattern.IsMatch(icon);

    /// <summary>The id the next new button takes: one past the highest number in use.</summary>
    public static string NextId(IEnumerable<string> ids) =>
        IdPrefix + (ids.Where(IsId).Select(id => int.TryParse(id[IdPrefix.Length..], NumberStyles.None, CultureInfo.InvariantCulture, out var n) ? n : 0)
            .DefaultIfEmpty(0).Max() + 1).ToString(CultureInfo.InvariantCulture);

    private static readonly Regex IdPattern = new("^cb-[0-9a-z]{1,24}$", RegexOptions.CultureInvariant);

    private static readonly Regex IconPattern = new("^[a-z0-9]+(-[a-z0-9]+)*$", RegexOptions.CultureInvariant);
}
