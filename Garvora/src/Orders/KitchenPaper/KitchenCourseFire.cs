using System.Globalization;
using System.Text.Json.Nodes;

namespace Garvora.Orders.KitchenPaper;

/// <summary>
/// Firing a course: the waiter releases held lines (<c>itemChanges</c> with <c>held: false</c>), and the stations
/// get a "fire course" ticket instead of an addition when the <c>kitchen.course</c> paper is on.
/// </summary>
public static class KitchenCourseFire
{
    /// <summary>The line ids the signals released from hold; null when they released none.</summary>
    public static IReadOnlySet<string>? FiredLines(IEnumerable<JsonObject> payloads)
    {
        var ids = new HashSet<string>(StringComparer.Ordinal);
        foreach (var p in payloads)
            foreach (var ch in (p["itemChanges"] as JsonArray)?.OfType<JsonObject>() ?? [])
                if (ch["held"] is JsonValue h && h.TryGetValue(out bool held) && !held
                    && ch["lineId"] is JsonValue v && v.TryGetValue(out string? id) && !string.IsNullOrEmpty(id))
                    ids.Add(id);
        return ids.Count > 0 ? ids : null;
    }

    /// <summary>The course being fired: the lowest course among the released lines; null when they carry none.</summary>
    public static int? CourseOf(IReadOnlyList<KitchenTicketLine> lines, IReadOnlySet<string> fired) =>
        lines.Where(l => fired.Contains(l.LineId) && l.Course is not null).Select(l => l.Course).Min();

    /// <summary>Whether the location prints the course paper.</summary>
    public static bool On(KitchenPaperSettings paper) => paper.Enabled;

    /// <summary>Builds station tickets headed "fire course N" on the course paper's copies and rotation.</summary>
    public static Func<KitchenTicketData, KitchenDocument> Builder(int? course, KitchenPaperSettings paper) => data =>
    {
        var doc = KitchenTicket.Build(data with { Paper = paper });
        var title = data.Labels.FireCourse.Replace("{n}", course?.ToString(CultureInfo.InvariantCulture) ?? "", StringComparison.Ordinal).Trim();
        // Row 1 is the ticket's headline under the station name.
        var rows = doc.Rows.Select((r, i) => i == 1 ? r with { Text = title } : r).ToList();
        return new KitchenDocument("kitchen.course", doc.Width, doc.Codepage, doc.Copies, rows) { Rotate = doc.Rotate };
    };
}
