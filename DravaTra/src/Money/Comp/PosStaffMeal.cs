using System.Globalization;
using Garvora.Core.Models;
using Garvora.Orders.Taking;

namespace DravaTra.Money.Comp;

/// <summary>
/// The staff meal rules: the order closes without payment as a meal of an employee (within the
/// location's daily norm) or a guest the house treats; a note is always required, and a guest meal or
/// a meal past the norm needs a manager.
/// </summary>
public static class PosStaffMeal
{
    /// <summary>Today's staff meals in one figure and per person.</summary>
    public sealed record Day(int Count, double Amount, IReadOnlyList<DayRow> ByStaff);

    /// <summary>One person's meals of the day (the guest row gathers the guest meals).</summary>
    public sealed record DayRow(string Name, int Count, double Amount);

    private const int NoteMax = 200;

    /// <summary>The menu value of the lines: their gross, cancelled and rejected lines left out.</summary>
    public static double Subtotal(IEnumerable<TicketLine> lines) =>
        Math.Round(lines.Where(l => l.WorkflowStatus is not ("cancelled" or "rejected")).Sum(l => l.GrossTotal),
            2, MidpointRounding.AwayFromZero);

    /// <summary>
    /// The people who may be picked for the location's meal: those with a sign-in, once each, by name. The
    /// staff file is the account's, shared by all its locations.
    /// </summary>
    public static IReadOnlyList<EmployeeEntry> Staff(IEnumerable<EmployeeEntry> all, string locationId) =>
        [.. all.Where(e => !string.IsNullOrWhiteSpace(e.Sub))
            .DistinctBy(e => e.Sub!.Trim(), StringComparer.Ordinal)
            .OrderBy(e => string.IsNullOrWhiteSpace(e.Name) ? e.Sub : e.Name, StringComparer.CurrentCultureIgnoreCase)];

    /// <summary>The operator's own name: the shift operator's, else the fallback; null when both are blank.</summary>
    public static string? MeName(string? operatorName, string? fallback) =>
        !string.IsNullOrWhiteSpace(operatorName) ? operatorName.Trim()
        : !string.IsNullOrWhiteSpace(fallback) ? fallback.Trim() : null;

    /// <summary>The people whose name or id contains the text; all of them for a blank text.</summary>
    public static IReadOnlyList<EmployeeEntry> Search(IReadOnlyList<EmployeeEntry> staff, string? text)
    {
        var q = (text ?? "").Trim();
        if (q.Length == 0) return staff;
        return [.. staff.Where(e => (e.Name ?? "").Contains(q, StringComparison.CurrentCultureIgnoreCase)
                                    || (e.Sub ?? "").Contains(q, StringComparison.OrdinalIgnoreCase))];
    }

    /// <summary>The note trimmed, inner runs of spaces made one and cut to 200 characters; null when empty.</summary>
    public static string? NormalizedNote(string? note)
    {
        var n = string.Join(' ', (note ?? "").Split((char[]?)null, StringSplitOptions.RemoveEmptyEntries));
        return n.Length == 0 ? null : n.Length > NoteMax ? n[..NoteMax] : n;
    }

    public static StaffMealProblem Problem(StaffMealDraft draft) =>
        draft.Kind == "staff" && string.IsNullOrWhiteSpace(draft.StaffSub) ? StaffMealProblem.NoStaff
        : NormalizedNote(draft.Note) is null ? StaffMealProblem.NoNote
        : StaffMealProblem.None;

    /// <summary>One employee's meals of the day; nothing for no employee.</summary>
    public static StaffMealUsage Usage(IEnumerable<StaffMealEntry> day, string? staffSub)
    {
        if (string.IsNullOrEmpty(staffSub)) return new(0, 0);
        var mine = day.Where(e => e.Kind == "staff" && e.StaffSub == staffSub).ToList();
        return new(mine.Count, Math.Round(mine.Sum(e => e.Amount), 2, MidpointRounding.AwayFromZero));
    }

    /// <summary>
    /// The norms this meal would break (<c>count</c>, <c>amount</c>): one more meal than the count a day,
    /// or the day's value with this meal above the amount a day.
    /// </summary>
    public static IReadOnlyList<string> Breaches(StaffMealPolicy policy, StaffMealUsage usage, double subtotal)
    {
        var list = new List<string>();
        if (policy.PerDayCount > 0 && usage.Count + 1 > policy.PerDayCount) list.Add("count");
        if (policy.PerDayAmount > 0 && usage.Amount + subtotal > policy.PerDayAmount + 0.005) list.Add("amount");
        return list;
    }

    /// <summary>
    /// A manager's approval is needed for a guest meal and for a meal past the norm, unless the operator
    /// is a manager or may approve.
    /// </summary>
    public static bool NeedsApproval(StaffMealDraft draft, bool manager, RolePermissions? permissions) =>
        !manager && permissions?.CanApprove != true && (draft.Kind == "guest" || draft.OverLimit);

    /// <summary>The approval and journal line: "reason: who · note".</summary>
    public static string Detail(StaffMealDraft draft, string reasonLabel)
    {
        var who = draft.Kind == "staff" ? draft.StaffName ?? draft.StaffSub : null;
        var note = NormalizedNote(draft.Note);
        return reasonLabel + (who is null ? "" : ": " + who) + (note is null ? "" : " · " + note);
    }

    /// <summary>
    /// The norm as typed: a whole count from 0 to 99 and an amount of 0 or more (comma or point, two
    /// decimals); anything else is no limit.
    /// </summary>
    public static StaffMealPolicy ParseNorm(string? countText, string? amountText)
    {
        var count = int.TryParse((countText ?? "").Trim(), NumberStyles.None, CultureInfo.InvariantCulture, out var c)
            ? Math.Min(c, 99) : 0;
        var amount = double.TryParse((amountText ?? "").Trim().Replace(',', '.'), NumberStyles.Float,
            CultureInfo.InvariantCulture, out var a) && a > 0 && double.IsFinite(a)
            ? Math.Round(a, 2, MidpointRounding.AwayFromZero) : 0;
        return new(count, amount);
    }

    /// <summary>The day's meals: the total and one row per person (guests in one row), the largest first.</summary>
    public static Day DaySummary(IReadOnlyList<StaffMealEntry> day, string guestRow, Func<string, string> nameOf)
    {
        var rows = day.GroupBy(e => e.Kind == "staff" ? e.StaffSub ?? "" : null)
            .Select(g => new DayRow(g.Key is null ? guestRow : nameOf(g.Key), g.Count(),
                Math.Round(g.Sum(e => e.Amount), 2, MidpointRounding.AwayFromZero)))
            .OrderByDescending(r => r.Amount).ThenBy(r => r.Name, StringComparer.CurrentCulture)
            .ToList();
        return new(day.Count, Math.Round(day.Sum(e => e.Amount), 2, MidpointRounding.AwayFromZero), rows);
    }
}
