using System.Globalization;
using System.Text.Json.Nodes;
using Garvora.Core.Staff;
using Garvora.Core.Support;

namespace DravaTra.Money;

/// <summary>Declaring an employee's cash tips for their work shift through the staff API.</summary>
public static class ShiftTips
{
    /// <summary>
    /// The employee's shift on the local day of <paramref name="now"/> at the location
    /// (<c>GET staff/shifts</c>); when several, the one started, else the first. Null when none.
    /// </summary>
    public static async Task<WorkShift?> FindShiftAsync(StaffApi api, string locationId, string sub, DateTimeOffset now, CancellationToken ct)
    {
        var day = now.ToLocalTime().ToString("yyyy-MM-dd", CultureInfo.InvariantCulture);
        var reply = await api.GetAsync($"staff/shifts?locationId={Uri.EscapeDataString(locationId)}&sub={Uri.EscapeDataString(sub)}&date={day}", ct)
            .ConfigureAwait(false);
        var shifts = (reply as JsonArray ?? reply?["shifts"] as JsonArray ?? []).Select(WorkShift.Of).OfType<WorkShift>()
            .Where(s => s.Date.Length == 0 || s.Date == day).ToList();
        return shifts.FirstOrDefault(s => s.StartedAt is not null) ?? shifts.FirstOrDefault();
    }

    /// <summary>Declares <paramref name="minor"/> (0 clears) for the shift: <c>POST staff/shifts/{id}/tips</c>.</summary>
    public static Task DeclareAsync(StaffApi api, WorkShift shift, long minor, CancellationToken ct) =>
        api.PostAsync($"staff/shifts/{Uri.EscapeDataString(shift.Id)}/tips", new JsonObject { ["declaredCashMinor"] = minor }, ct);

    /// <summary>The failure of an error reply; null for one without its own text.</summary>
    public static TipDeclareFailure? FailureOf(int status, string? code) => (status, code) switch
    {
        (_, "payroll_locked") or (423, _) => TipDeclareFailure.PayrollLocked,
        (_, "not_present" or "no_shift") or (404, _) => TipDeclareFailure.NotPresent,
        (_, "forbidden") or (403, _) => TipDeclareFailure.Forbidden,
        _ => null,
    };

    /// <summary>Minor units as typed text: 1250 → "12.5".</summary>
    public static string MajorText(long minor) => (minor / 100m).ToString("0.##", CultureInfo.InvariantCulture);

    /// <summary>Typed tips to minor units (comma or dot, up to two decimals, zero or more); null otherwise.</summary>
    public static long? ParseMinor(string? text)
    {
        var t = (text ?? "").Trim().Replace(" ", "").Replace(',', '.');
        if (t.Length == 0 || !decimal.TryParse(t, NumberStyles.AllowDecimalPoint, CultureInfo.InvariantCulture, out var v)) return null;
        var minor = v * 100;
        return minor == decimal.Truncate(minor) ? (long)minor : null;
    }
}
