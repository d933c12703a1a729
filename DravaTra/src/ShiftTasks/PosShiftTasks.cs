using System.Globalization;
using DravaTra.Catalog;

namespace DravaTra.ShiftTasks;

/// <summary>Rules of the shift checklist: today's tasks, what is overdue, the open count and the chip.</summary>
public static class PosShiftTasks
{
    /// <summary>The chip stands on the taking screen unless the screen's settings switch the <c>shiftTasks</c> block off.</summary>
    public static bool ChipShown(PosViewSettings view) => view.ScreenFlags.Values.GetValueOrDefault("shiftTasks", true);

    public static DateOnly? DueOf(string? dueDate) =>
        DateOnly.TryParseExact((dueDate ?? "").Trim() is { Length: >= 10 } s ? s[..10] : "", "yyyy-MM-dd", CultureInfo.InvariantCulture, DateTimeStyles.None, out var d)
            ? d : null;

    public static bool IsOverdue(ShiftTaskItem t, DateOnly today) => !t.IsDone && DueOf(t.DueDate) is { } due && due < today;

    /// <summary>The day in <paramref name="zone"/> a done task was done; null when unknown.</summary>
    private static DateTimeOffset? DoneAt(ShiftTaskItem t, TimeZoneInfo zone) =>
        DateTimeOffset.TryParse(t.DoneAt, CultureInfo.InvariantCulture, DateTimeStyles.AssumeUniversal, out var at) ? TimeZoneInfo.ConvertTime(at, zone) : null;

    /// <summary>
    /// Today's list: open tasks due today, overdue or without a due day, and tasks done today; open
    /// ones first (high priority, then overdue, then by due day), done ones last.
    /// </summary>
    public static IReadOnlyList<ShiftTaskItem> Today(ShiftTaskBoard board, DateOnly today, TimeZoneInfo zone) =>
        board.Items
            .Where(t => t.IsDone ? DoneAt(t, zone) is { } at && DateOnly.FromDateTime(at.DateTime) == today : DueOf(t.DueDate) is not { } due || due <= today)
            .OrderBy(t => t.IsDone).ThenByDescending(t => t.IsHigh).ThenByDescending(t => IsOverdue(t, today))
            .ThenBy(t => DueOf(t.DueDate) ?? today).ThenBy(t => t.Title, StringComparer.CurrentCulture).ToList();

    /// <summary>How many of today's tasks are still open; 0 without a board.</summary>
    public static int OpenCount(ShiftTaskBoard? board, DateOnly today, TimeZoneInfo zone) =>
        board is null ? 0 : Today(board, today, zone).Count(t => !t.IsDone);

    public static IReadOnlyList<ShiftTaskTag> TagsOf(ShiftTaskItem t, IReadOnlyList<ShiftTaskTag> tags) =>
        tags.Where(tag => t.TagIds.Contains(tag.Id)).ToList();

    /// <summary>When the task was done, "HH:mm" in the location's zone; null when unknown.</summary>
    public static string? DoneTime(ShiftTaskItem t, TimeZoneInfo zone) => DoneAt(t, zone)?.ToString("HH:mm", CultureInfo.InvariantCulture);
}
