/*
 * Turns a list of receipts into the "Today" figures, keeping no state between calls. Compute picks
 * the receipts of the venue day in the location's time zone and narrows them to the scope, then
 * derives sale and refund totals, an hourly series, best sellers and per-person shares. The access
 * helpers decide which scope a viewer gets and whether amounts are hidden. BarShare scales one
 * hour of Compute's series for drawing.
 */
using System.Globalization;
using DravaTra.Money;

namespace DravaTra.DaySummary;

/// <summary>
/// Counts "Today" from the location's receipts on this device: the venue day in its time zone,
/// voided receipts and cancellations left out, sales without tips as revenue, refunds apart.
/// </summary>
public static class DaySummaryCalc
{
    private static readonly HashSet<string> Managers = new(StringComparer.OrdinalIgnoreCase) { "owner", "admin", "manager", "director" };

    /// <summary>
    /// The role is trimmed before the case-insensitive lookup, so " Admin" counts; a null role is
    /// never a manager.
    /// </summary>
    public static bool IsManagerRole(string? role) => role is not null && Managers.Contains(role.Trim());

    /// <summary>Managers and people who may approve see the location; a blind close hides amounts from everyone else.</summary>
    public static DaySummaryAccess Access(bool isManager, bool canApprove, bool blindClose) =>
        new(isManager || canApprove, blindClose && !isManager && !canApprove);

    /// <summary>The tab shown: the whole location only with the right to it, else one's own.</summary>
    public static DaySummaryScope EffectiveScope(DaySummaryScope wanted, DaySummaryAccess access) =>
        wanted == DaySummaryScope.Location && access.CanLocation ? DaySummaryScope.Location : DaySummaryScope.Mine;

    /// <summary>The time zone by id (IANA or Windows); null when empty or unknown.</summary>
    public static TimeZoneInfo? Zone(string? id) =>
        !string.IsNullOrWhiteSpace(id) && TimeZoneInfo.TryFindSystemTimeZoneById(id, out var z) ? z : null;

    /// <summary>
    /// A string without an offset is read as UTC; null or unparsable text gives null, and Compute
    /// then leaves that receipt out of the day.
    /// </summary>
    public static DateTimeOffset? ParseAt(string? iso) =>
        DateTimeOffset.TryParse(iso, CultureInfo.InvariantCulture, DateTimeStyles.AssumeUniversal, out var t) ? t : null;

    public static string HourLabel(int hour) => hour.ToString("00", CultureInfo.InvariantCulture) + ":00";

    /// <summary>The bar's height as a share of the busiest hour: by sum, or by receipts while amounts are hidden.</summary>
    public static double BarShare(DaySummaryHour bar, IReadOnlyList<DaySummaryHour> hours, bool hideMoney)
    {
        // While amounts are hidden, the busiest hour is measured by receipt count: counts 2 and 8
        // give a bar of 2 the share 0.25.
        var max = hours.Count == 0 ? 0 : hideMoney ? hours.Max(h => h.Count) : hours.Max(h => h.Total);
        // An empty list or a maximum of zero gives 0 instead of dividing by zero.
        return max <= 0 ? 0 : Math.Clamp((hideMoney ? bar.Count : bar.Total) / max, 0, 1);
    }

    public static DaySummaryResult Compute(DaySummaryInput input)
    {
        // A missing or unknown zone falls back to the machine's local zone.
        var zone = Zone(input.TimeZone) ?? TimeZoneInfo.Local;
        var day = TimeZoneInfo.ConvertTime(input.At, zone).Date;
        // The viewer, when given, replaces the signed-in person; with both null the Mine scope
        // keeps no receipts.
        var me = input.ViewerSub ?? input.SessionSub;
        var today = input.Receipts
            .Select(r => (R: r, At: ParseAt(r.IssuedAt) is { } t ? TimeZoneInfo.ConvertTime(t, zone) : (DateTimeOffset?)null))
            .Where(x => x.R.Void is null && x.R.Type != "cancel" && x.At?.Date == day)
            .Where(x => input.Scope == DaySummaryScope.Location
                || me is not null && (x.R.Cashier.Sub == me || x.R.Items.Any(i => i.Staff?.Sub == me)))
            .ToList();
        var sales = today.Where(x => x.R.Type == "sale").ToList();
        var refunds = today.Where(x => x.R.Type == "refund").Select(x => x.R).ToList();
        var prepay = today.Where(x => x.R.Type is "prepayment" or "deposit").Select(x => x.R).ToList();
        var revenue = sales.Sum(x => x.R.Total - x.R.Tip);
        // Absolute values make refunds subtract the same whichever sign they are stored with:
        // total -50 and tip -5 give 45.
        var refunded = refunds.Sum(r => Math.Abs(r.Total) - Math.Abs(r.Tip));

        var byHour = sales.GroupBy(x => x.At!.Value.Hour).ToDictionary(g => g.Key, g => (Total: g.Sum(x => x.R.Total - x.R.Tip), Count: g.Count()));
        // Gaps between the first and last selling hour are filled with zero bars, so sales at 9
        // and 12 give the hours 9, 10, 11 and 12.
        var hours = byHour.Count == 0 ? new List<DaySummaryHour>()
            : Enumerable.Range(byHour.Keys.Min(), byHour.Keys.Max() - byHour.Keys.Min() + 1)
                .Select(h => byHour.TryGetValue(h, out var v) ? new DaySummaryHour(h, v.Total, v.Count) : new DaySummaryHour(h, 0, 0)).ToList();
        // Ties for the peak go to the earlier hour.
        int? peak = hours.Count == 0 ? null : hours.OrderByDescending(h => h.Total).ThenBy(h => h.Hour).First().Hour;

        // Items group by id, or by name when the id is null; the group takes its first item's
        // name.
        var top = sales.SelectMany(x => x.R.Items).GroupBy(i => i.ItemId ?? i.Name)
            .Select(g => new DaySummaryTop(g.First().Name, g.Sum(i => i.Qty), g.Sum(i => i.LineTotal)))
            .OrderByDescending(t => t.Qty).ThenByDescending(t => t.Total).Take(input.TopCount).ToList();

        var staff = new Dictionary<string, DaySummaryStaff>(StringComparer.Ordinal);
        void Credit(string sub, string? name, double services, double goods, double till)
        {
            var s = staff.GetValueOrDefault(sub) ?? new DaySummaryStaff(sub, name ?? "", 0, 0, 0, 0);
            staff[sub] = s with
            {
                Name = s.Name.Length > 0 ? s.Name : name ?? "", Services = s.Services + services, Goods = s.Goods + goods,
                Till = s.Till + till, Total = s.Total + services + goods + till,
            };
        }
        // Items with staff credit that person as services or goods; what is left of the sale
        // without tip goes to the cashier as till. Total 100, tip 10 and staffed items of 60 give
        // the cashier 30. A rest under a millionth is skipped.
        foreach (var (r, _) in sales)
        {
            var credited = 0d;
            foreach (var i in r.Items.Where(i => i.Staff is { Sub.Length: > 0 }))
            {
                var service = i.Kind == "service";
                Credit(i.Staff!.Sub, i.Staff.Name, service ? i.LineTotal : 0, service ? 0 : i.LineTotal, 0);
                credited += i.LineTotal;
            }
            var rest = r.Total - r.Tip - credited;
            if (r.Cashier.Sub.Length > 0 && Math.Abs(rest) > 0.000001) Credit(r.Cashier.Sub, r.Cashier.Name, 0, 0, rest);
        }
        // In the Mine scope only the person's own share is kept.
        var shares = staff.Values.Where(s => input.Scope == DaySummaryScope.Location || s.Sub == me)
            .OrderByDescending(s => s.Total).ToList();

        // The latest receipt of any kept type, by its local time.
        var last = today.Where(x => x.At is not null).OrderByDescending(x => x.At).Select(x => x.R.IssuedAt).FirstOrDefault();
        // The average is null without sales, and tips are sale tips less refund tips.
        return new DaySummaryResult(new(sales.Count, revenue), new(refunds.Count, refunded), revenue - refunded,
            sales.Count > 0 ? revenue / sales.Count : null, sales.Sum(x => x.R.Tip) - refunds.Sum(r => Math.Abs(r.Tip)),
            new(prepay.Count, prepay.Sum(r => r.Total)), hours, peak, top, shares,
            sales.Any(x => x.R.Items.Any(i => i.Staff is not null)), today.Count(x => x.R.Pending == true), last);
    }
}
