using System.Globalization;
using Garvora.Core.Models;

namespace DravaTra.Money;

/// <summary>Shift history filter helpers: the chips, the API query and the cashier list.</summary>
public static class ShiftHistoryFilters
{
    /// <summary>How many shifts the default (recent) view asks for.</summary>
    public const int RecentLimit = 30;

    public static IReadOnlyList<ShiftHistoryPeriod> All { get; } = Enum.GetValues<ShiftHistoryPeriod>();

    /// <summary>The test-id part of a period: "recent", "today", "lastweek", ...</summary>
    public static string Id(ShiftHistoryPeriod p) => p.ToString().ToLowerInvariant();

    public static string Query(ShiftHistoryFilter f) => Query(f, DateOnly.FromDateTime(DateTime.Now));

    /// <summary>
    /// The history API query: a closed-date range for a period (weeks start on Monday), else a
    /// limit; plus the cashier when one is chosen. E.g. "from=2024-05-06&amp;to=2024-05-12&amp;cashier=u1".
    /// </summary>
    public static string Query(ShiftHistoryFilter f, DateOnly today)
    {
        var monday = today.AddDays(-(((int)today.DayOfWeek + 6) % 7));
        (DateOnly From, DateOnly To)? range = f.Period switch
        {
            ShiftHistoryPeriod.Today => (today, today),
            ShiftHistoryPeriod.Yesterday => (today.AddDays(-1), today.AddDays(-1)),
            ShiftHistoryPeriod.Week => (monday, today),
            ShiftHistoryPeriod.LastWeek => (monday.AddDays(-7), monday.AddDays(-1)),
            ShiftHistoryPeriod.Month => (new DateOnly(today.Year, today.Month, 1), today),
            _ => null,
        };
        var q = range is { } r
            ? $"from={r.From.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture)}&to={r.To.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture)}"
            : "limit=" + RecentLimit.ToString(CultureInfo.InvariantCulture);
        return f.CashierSub.Length > 0 ? q + "&cashier=" + Uri.EscapeDataString(f.CashierSub) : q;
    }

    /// <summary>
    /// The cashier chips: every cashier seen so far and in the new rows, the chosen one kept even
    /// when the rows no longer show them, sorted by name.
    /// </summary>
    public static IReadOnlyList<StaffIdentity> Cashiers(IReadOnlyList<StaffIdentity> seen,
        IReadOnlyList<CashShiftRecord> rows, StaffIdentity? current)
    {
        var bySub = new Dictionary<string, StaffIdentity>(StringComparer.Ordinal);
        foreach (var c in seen.Concat(rows.Select(r => r.Cashier)).Append(current))
            if (c is { Sub.Length: > 0 })
                bySub[c.Sub] = c with { Name = string.IsNullOrWhiteSpace(c.Name) ? bySub.GetValueOrDefault(c.Sub)?.Name ?? c.Sub : c.Name };
        return bySub.Values.OrderBy(c => c.Name, StringComparer.CurrentCultureIgnoreCase).ToList();
    }
}
