using System.Text.Json.Nodes;
using DravaTra.Design.Model;
using Garvora.UI.Controls;

namespace DravaTra.Design.Look;

/// <summary>The pinned style of a choice: the values pinned as chips, the rest behind "more", and the automatic table pick.</summary>
public static class PosChoiceStep2
{
    /// <summary>How many values stand pinned when the look names none.</summary>
    public const int DefaultPinned = 2;

    /// <summary>The values the look pins (<c>pinned</c>), in order and each once; null when it names none.</summary>
    public static IReadOnlyList<string>? PinnedOf(JsonNode? look) =>
        look?["pinned"] is JsonArray ? [.. PosDesignJson.Strings(look["pinned"]).Distinct(StringComparer.Ordinal)] : null;

    /// <summary>
    /// The pinned row: the pinned values the choice has (the first <see cref="DefaultPinned"/> when none are named),
    /// the others behind "more", and the current value when it is one of those.
    /// </summary>
    public static PosChoicePinnedView PinnedView(IReadOnlyList<string> values, IReadOnlyList<string>? pinned, string? current)
    {
        var shown = (pinned ?? values.Take(DefaultPinned)).Where(values.Contains).ToList();
        var more = values.Where(v => !shown.Contains(v)).ToList();
        return new PosChoicePinnedView(shown, more, current is not null && more.Contains(current) ? current : null);
    }

    /// <summary>Whether the pinned chips (each at least the target size, 4 DIPs apart) and the "more" button fit the room.</summary>
    public static bool PinnedFits(double room, double targetDip, IReadOnlyList<double> pinnedDips, double moreDip, bool hasMore, PosLookInput input)
    {
        var widths = pinnedDips.Select(w => Math.Max(w, targetDip)).ToList();
        if (hasMore) widths.Add(Math.Max(moreDip, Math.Max(targetDip, PosChoiceStyles.ArrowMinDip(input))));
        return widths.Sum() + 4 * Math.Max(0, widths.Count - 1) <= room;
    }

    /// <summary>The value whose pick opens the table picker by itself (<c>autoTable</c>), for the order-type choice only.</summary>
    public static string? AutoTableTarget(string id, JsonNode? look) => id == "orderType" ? PosDesignJson.Str(look?["autoTable"]) : null;
}
