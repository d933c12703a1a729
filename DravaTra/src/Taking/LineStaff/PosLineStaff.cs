using System.Globalization;
using Garvora.Core.Models;
using Garvora.Orders.Taking;

namespace DravaTra.Taking.LineStaff;

/// <summary>
/// Naming the staff member on ticket lines: the provider of a service line, the seller of any other; which lines a
/// pick applies to, what they hold now, and the staff offered.
/// </summary>
public static class PosLineStaff
{
    /// <summary>A line that takes a staff member: sold, not a companion.</summary>
    public static bool IsActive(TicketLine line) => !line.IsCompanion && line.Quantity > 0;

    /// <summary>Provider for a service (or a line that names its provider), seller otherwise.</summary>
    public static LineStaffRole Role(TicketLine line, string? itemType) =>
        string.Equals(itemType, "service", StringComparison.OrdinalIgnoreCase) || !string.IsNullOrWhiteSpace(line.ProviderSub)
            ? LineStaffRole.Provider : LineStaffRole.Performer;

    /// <summary>The staff member named on the line; null when none.</summary>
    public static string? SubOf(TicketLine line) => string.IsNullOrWhiteSpace(line.ProviderSub) ? null : line.ProviderSub;

    /// <summary>The line ids a pick applies to: every active line for "all", else the scoped line while active.</summary>
    public static IReadOnlySet<string> Targets(IReadOnlyList<TicketLine> lines, string scope, Func<TicketLine, bool> isActive) =>
        lines.Where(isActive).Where(l => scope == "all" || l.LineId == scope).Select(l => l.LineId).ToHashSet(StringComparer.Ordinal);

    /// <summary>What the targeted lines hold: their count, provider and seller lines, and the staff named on them.</summary>
    public static LineStaffSummary Summary(IReadOnlyList<TicketLine> lines, IReadOnlySet<string> targets, Func<TicketLine, LineStaffRole> role)
    {
        var hit = lines.Where(l => targets.Contains(l.LineId)).ToList();
        var providers = hit.Count(l => role(l) == LineStaffRole.Provider);
        return new LineStaffSummary(hit.Count, providers, hit.Count - providers,
            hit.Select(SubOf).OfType<string>().ToHashSet(StringComparer.Ordinal));
    }

    /// <summary>
    /// The staff offered: the roster's members (one entry per sub, name or the sub), plus those already on the lines
    /// even when the roster lacks them, who are marked; sorted by name in the culture.
    /// </summary>
    public static IReadOnlyList<LineStaffCandidate> Candidates(IReadOnlyList<EmployeeEntry> employees, string? locationId, CultureInfo culture,
        IEnumerable<(string Sub, string? Name)> holders)
    {
        var held = holders.Where(h => !string.IsNullOrEmpty(h.Sub)).GroupBy(h => h.Sub).ToDictionary(g => g.Key, g => g.First().Name, StringComparer.Ordinal);
        var list = employees.Where(e => !string.IsNullOrEmpty(e.Sub)).GroupBy(e => e.Sub!, StringComparer.Ordinal)
            .Select(g => new LineStaffCandidate(g.Key, g.First().Name is { Length: > 0 } n ? n : g.Key, held.ContainsKey(g.Key))).ToList();
        list.AddRange(held.Where(h => list.All(c => c.Sub != h.Key)).Select(h => new LineStaffCandidate(h.Key, h.Value ?? h.Key, true)));
        var cmp = StringComparer.Create(culture, true);
        return [.. list.OrderBy(c => c.Name, cmp)];
    }

    /// <summary>The candidates whose name or sub contains the search (case ignored).</summary>
    public static IReadOnlyList<LineStaffCandidate> Filter(IReadOnlyList<LineStaffCandidate> candidates, string? search)
    {
        var q = (search ?? "").Trim();
        return q.Length == 0 ? candidates
            : [.. candidates.Where(c => c.Name.Contains(q, StringComparison.CurrentCultureIgnoreCase) || c.Sub.Contains(q, StringComparison.OrdinalIgnoreCase))];
    }
}
