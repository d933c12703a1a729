using DravaTra.Controller;
using Garvora.Orders.Taking;

namespace DravaTra.OrderLifecycle;

/// <summary>"Fire the next course": which held lines of the order the kitchen should start now.</summary>
public static class PosFireCourse
{
    /// <summary>A course to fire: its number, its name when the location names courses, and the lines it releases.</summary>
    public sealed record Step(int Course, string? Name, IReadOnlyList<string> LineIds);

    /// <summary>The order's lines as they stand: the saved lines of a parked order, else those sent to the kitchen.</summary>
    public static IReadOnlyList<TicketLine> OrderLines(TakingUi ui) => ui.DraftMode ? ui.SavedLines : ui.SentLines;

    /// <summary>The lowest course that still has held lines, with all its held lines; null when nothing is held.</summary>
    public static Step? Next(IReadOnlyList<TicketLine> lines)
    {
        var held = lines.Where(l => l.Held && !l.IsCompanion).ToList();
        if (held.Count == 0) return null;
        var course = held.Min(l => l.CourseNo);
        var mine = held.Where(l => l.CourseNo == course).ToList();
        return new Step(course, mine.Select(l => l.CourseName).FirstOrDefault(n => !string.IsNullOrWhiteSpace(n)),
            [.. mine.Select(l => l.LineId)]);
    }
}
