using System.Globalization;
using Garvora.Core.Models;
using Garvora.Orders.Hall;

namespace DravaTra.Service.Appointments;

/// <summary>Checking out an appointment: which locations book visits, today's visits in the location's time, search, the provider.</summary>
public static class PosAppointmentCheckout
{
    /// <summary>The staff member who provides the visit's services.</summary>
    public sealed record Provider(string Sub, string Name);

    private static readonly HashSet<string> Verticals = new(StringComparer.OrdinalIgnoreCase)
    {
        "salon", "beauty", "spa", "barber", "fitness", "services", "service", "clinic", "dental", "vet", "massage",
    };

    /// <summary>Whether the business type books visits with a provider (salons, clinics, fitness…).</summary>
    public static bool IsAppointmentVertical(string? businessType) =>
        !string.IsNullOrWhiteSpace(businessType) && Verticals.Contains(businessType.Trim());

    /// <summary>The location's time zone; this register's own when it is unknown.</summary>
    public static TimeZoneInfo Zone(string? timeZone)
    {
        if (string.IsNullOrWhiteSpace(timeZone)) return TimeZoneInfo.Local;
        try { return TimeZoneInfo.FindSystemTimeZoneById(timeZone); }
        catch (Exception e) when (e is TimeZoneNotFoundException or InvalidTimeZoneException) { return TimeZoneInfo.Local; }
    }

    /// <summary>The start as the location's clock shows it ("14:30").</summary>
    public static string Time(DateTimeOffset start, TimeZoneInfo zone) =>
        TimeZoneInfo.ConvertTime(start, zone).ToString("HH:mm", CultureInfo.InvariantCulture);

    /// <summary>
    /// The visits that start today on the location's clock, earliest first; cancelled visits and no-shows are left out,
    /// completed ones are marked done. Names come from the menu (service) and the staff (provider).
    /// </summary>
    public static IReadOnlyList<PosAppointmentRow> TodaysRows(IReadOnlyList<Reservation> visits, DateTimeOffset now, TimeZoneInfo zone,
        Func<string, string?> serviceName, Func<string, string?> providerName)
    {
        var today = TimeZoneInfo.ConvertTime(now, zone).Date;
        return
        [
            .. visits
                .Select(r => (r, at: DateTimeOffset.TryParse(r.Start, CultureInfo.InvariantCulture, DateTimeStyles.AssumeUniversal, out var t) ? t : (DateTimeOffset?)null))
                .Where(x => x.at is { } at && TimeZoneInfo.ConvertTime(at, zone).Date == today
                    && (x.r.Status ?? "") is not ("cancelled" or "no_show"))
                .OrderBy(x => x.at)
                .Select(x => new PosAppointmentRow(x.r.Id, x.at!.Value, x.r.Name?.Trim() ?? "",
                    x.r.ServiceId is { Length: > 0 } s ? serviceName(s) : null,
                    x.r.ResourceId is { Length: > 0 } p ? providerName(p) : null,
                    (x.r.Status ?? "") is "completed" or "paid")),
        ];
    }

    /// <summary>The rows whose client, service or provider contains the query (any case); all rows for a blank query.</summary>
    public static IReadOnlyList<PosAppointmentRow> Filter(IReadOnlyList<PosAppointmentRow> rows, string? query)
    {
        var q = (query ?? "").Trim();
        if (q.Length == 0) return rows;
        bool Has(string? s) => s?.Contains(q, StringComparison.CurrentCultureIgnoreCase) == true;
        return [.. rows.Where(r => Has(r.Name) || Has(r.Service) || Has(r.Provider))];
    }

    /// <summary>The provider the visit's lines are stamped with; null without a staff member (or one without an id).</summary>
    public static Provider? Offerings(EmployeeEntry? employee) =>
        employee is { Sub: { Length: > 0 } sub } ? new Provider(sub, employee.Name is { Length: > 0 } n ? n : employee.Employee) : null;
}
